/*
 * Runs the certificate checks in group b证书检测, numbered Xh 2 to 5. Each check calls the static
 * EPointCA wrapper and turns its answer into a ChkMsg whose rtnResut is pass or fail, sometimes
 * with an "errcode" entry in rtnExtends. The CA type comes from DetectionContext.Instance.CAType
 * and is parsed with int.Parse before CAInit. A non-numeric value throws there, and only
 * CheckInitCheck catches it. CheckSignData and CheckEncrypt never call CAInit themselves, and
 * CheckEncrypt ends the device session with EpCAClose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EpointCaDotNet;
using MessageObject;

namespace IPCCheckServer.CheckBizlogic
{
	[CheckMethod(Des_CN = "证书控件初始化检测", GName = CheckGroup.b证书检测, Xh = 2, AreaFlag = "nomoralCA")]
	public class CheckUnitInit : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			// Passes only when CAInit returns exactly 1. Any other return code, including 0, fails
			// without an errcode.
			if (EPointCA.CAInit(int.Parse(DetectionContext.Instance.CAType)) == 1)
			{
				return new ChkMsg
				{
					rtnResut = true
				};
			}
			return new ChkMsg
			{
				rtnResut = false
			};
		}
	}

	[CheckMethod(Des_CN = "证书初始化检测", GName = CheckGroup.b证书检测, Xh = 3, AreaFlag = "nomoralCA")]
	public class CheckInitCheck : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			string empty = string.Empty;
			bool rtnResut;
			try
			{
				// rtnResut becomes true only if CAInit returns 1 and EpCertInit(0, empty, empty)
				// then also returns 1. EpCertInit is skipped when CAInit fails.
				rtnResut = (EPointCA.CAInit(int.Parse(DetectionContext.Instance.CAType)) == 1);
				if (rtnResut)
				{
					rtnResut = (EPointCA.EpCertInit(0, string.Empty, string.Empty) == 1);
				}
				// For CA type "1" only, the encryption and signing certificates are parsed and
				// compared. This runs whether or not initialisation succeeded, and a mismatch or a
				// parse error returns early with an errcode and no serial number.
				if (DetectionContext.Instance.CAType == "1")
				{
					try
					{
						string certEncrypt = EPointCA.GetCertEncrypt();
						string certConext = EPointCA.GetCertConext();
						// The certificate text goes to X509Certificate2 as UTF-8 bytes, so any
						// text that constructor cannot parse throws into the catch below.
						byte[] encBytes = System.Text.Encoding.UTF8.GetBytes(certEncrypt);
						System.Security.Cryptography.X509Certificates.X509Certificate2 encCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(encBytes);
						byte[] signBytes = System.Text.Encoding.UTF8.GetBytes(certConext);
						System.Security.Cryptography.X509Certificates.X509Certificate2 signCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(signBytes);
						// CompareTo is a culture-sensitive compare of the whole Subject string, so
						// any non-zero result counts as a mismatched pair.
						if (encCert.Subject.CompareTo(signCert.Subject) != 0)
						{
							return new ChkMsg
							{
								rtnResut = false,
								rtnExtends = new Dictionary<string, string>
								{
									{
										"errcode",
										"两张证书由于不是同一对，导致加密证书序列号获取错误"
									}
								}
							};
						}
					}
					catch (Exception)
					{
						return new ChkMsg
						{
							rtnResut = false,
							rtnExtends = new Dictionary<string, string>
							{
								{
									"errcode",
									"获取加密证书序列号出错"
								}
							}
						};
					}
				}
				// The serial number is read in both outcomes and returned under the key
				// QmlExBPhetHSppJQI. A failed initialisation therefore still reports whatever
				// GetCertSN returns.
				string certSN = EPointCA.GetCertSN();
				if (rtnResut)
				{
					return new ChkMsg
					{
						rtnResut = true,
						rtnExtends = new Dictionary<string, string>
						{
							{
								"QmlExBPhetHSppJQI",
								certSN
							}
						}
					};
				}
				return new ChkMsg
				{
					rtnResut = false,
					rtnExtends = new Dictionary<string, string>
					{
						{
							"QmlExBPhetHSppJQI",
							certSN
						}
					}
				};
			}
			catch (Exception)
			{
			}
			// Reached only when something in the outer try threw, such as int.Parse or an EPointCA
			// call. The same key is returned with an empty value.
			return new ChkMsg
			{
				rtnResut = false,
				rtnExtends = new Dictionary<string, string>
				{
					{
						"QmlExBPhetHSppJQI",
						empty
					}
				}
			};
		}
	}

	[CheckMethod(Des_CN = "签名验签检测", GName = CheckGroup.b证书检测, Xh = 4, AreaFlag = "nomoralCA")]
	public class CheckSignData : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			string data = "签名验签成功";
			// Signs the fixed text with mode 0. An empty signature counts as a signing failure and
			// is reported before any verification is tried.
			string signature = EPointCA.EpSignData(data, 0);
			if (signature != string.Empty)
			{
				// Verification gets the same text, the signing certificate from GetCertConext and
				// the signature. It passes only when the reply equals this exact string, so any
				// other wording fails.
				if (EPointCA.EpDataVerify(data, EPointCA.GetCertConext(), signature, 0, string.Empty, 0, 0) == "签名验证成功")
				{
					return new ChkMsg
					{
						rtnResut = true
					};
				}
				return new ChkMsg
				{
					rtnResut = false,
					rtnExtends = new Dictionary<string, string>
					{
						{
							"errcode",
							"签名验签失败"
						}
					}
				};
			}
			else
			{
				return new ChkMsg
				{
					rtnResut = false,
					rtnExtends = new Dictionary<string, string>
					{
						{
							"errcode",
							"签名失败"
						}
					}
				};
			}
		}
	}

	[CheckMethod(Des_CN = "加密解密检测", GName = CheckGroup.b证书检测, Xh = 5, AreaFlag = "nomoralCA")]
	public class CheckEncrypt : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			// Round trip: EncryptData is encrypted with an empty second argument, then decrypted,
			// and must come back identical under an ordinal comparison.
			string encrypted = EPointCA.GetEncryptSK(this.EncryptData, string.Empty);
			string decryptSK = EPointCA.GetDecryptSK(encrypted);
			// The session is closed before the comparison, so it closes on both pass and fail. It
			// is not reached if either call above throws.
			EPointCA.EpCAClose();
			if (this.EncryptData.Equals(decryptSK))
			{
				return new ChkMsg
				{
					rtnResut = true
				};
			}
			return new ChkMsg
			{
				rtnResut = false,
				rtnExtends = new Dictionary<string, string>
				{
					{
						"errcode",
						"加密解密失败"
					}
				}
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CheckEncrypt()
		{
			// The fixed sample mixes ASCII symbols with Chinese text, so the round trip also
			// covers non-ASCII characters.
			this.EncryptData = "EncryptData=12345678987654321==8789dff@!#$^&*(&&fasdf!@#4sen=加解密字符串";
		}

		private string EncryptData;
	}
}
