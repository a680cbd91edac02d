/*
 * Holds two checks. One rewrites each configured address as a trusted site. The other confirms the
 * device certificate is inside its validity window. The validity check opens the EPointCA session
 * with CAInit and EpCertInit before reading any dates. It takes the later NotBefore of the signing
 * and encryption certificates as the start.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using IPCCheckServer.Controls;
using EpointCaDotNet;
using MessageObject;
using MessageObject.Helpers;

namespace IPCCheckServer.CheckBizlogic
{
	[CheckMethod(Des_CN = "可信站点检测", GName = CheckGroup.h系统检测, Xh = 4, AreaFlag = "nomoralsys")]
	public class CheckAddWebSite : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			// Every address is removed in a first pass and added in a second, so entries already
			// present are rewritten rather than duplicated.
			foreach (string hostUrl in DetectionContext.Instance.AddressList)
			{
				TrustSiteHelper.deleteTrustSite(hostUrl);
			}
			foreach (string hostUrl in DetectionContext.Instance.AddressList)
			{
				TrustSiteHelper.addTrustSite(hostUrl);
			}
			// The check still passes while IEXPLORE processes are running; it only attaches an
			// errcode message.
			if (System.Diagnostics.Process.GetProcessesByName("IEXPLORE").Length != 0)
			{
				return new ChkMsg
				{
					rtnResut = true,
					rtnExtends = new Dictionary<string, string>
					{
						{
							"errcode",
							"浏览器未关闭"
						}
					}
				};
			}
			return new ChkMsg
			{
				rtnResut = true
			};
		}
	}

	[CheckMethod(Des_CN = "证书有效期检测", GName = CheckGroup.b证书检测, Xh = 6, AreaFlag = "nomoralCA")]
	public class CheckCertValidDate : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			if (EPointCA.CAInit(int.Parse(DetectionContext.Instance.CAType)) == 1 && EPointCA.EpCertInit(0, string.Empty, string.Empty) == 1)
			{
				string certValidDate = EPointCA.GetCertValidDate();
				if (!string.IsNullOrEmpty(certValidDate))
				{
					DateTime now = DateTime.Now;
					// Convert.ToDateTime parses with the current culture and throws on text it
					// cannot read. Nothing here catches that.
					DateTime validDate = Convert.ToDateTime(certValidDate);
					// Start is the later of the two NotBefore values. For example, day 10 and day
					// 15 give day 15, and an empty certificate gives DateTime.MinValue so the
					// other one wins.
					DateTime startTime = (DateTime.Compare(this.GetStartTime(EPointCA.GetCertConext()), this.GetStartTime(EPointCA.GetCertEncrypt())) > 0) ? this.GetStartTime(EPointCA.GetCertConext()) : this.GetStartTime(EPointCA.GetCertEncrypt());
					// Fails when now is after the end date or before the start. Equal instants at
					// either bound still pass.
					if (DateTime.Compare(now, validDate) > 0 || DateTime.Compare(startTime, now) > 0)
					{
						return new ChkMsg
						{
							rtnResut = false,
							rtnExtends = new Dictionary<string, string>
							{
								{
									"errcode",
									"证书不在有效期内,证书开始时间为：" + startTime.ToString() + ",证书有效期为:" + validDate.ToString() + ",当前系统时间为:"
								}
							}
						};
					}
					return new ChkMsg
					{
						rtnResut = true
					};
				}
			}
			// Reached when initialisation fails or the end date is empty. Only this path closes
			// the session.
			EPointCA.EpCAClose();
			return new ChkMsg
			{
				rtnResut = false
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private DateTime GetStartTime(string cert)
		{
			// A null or empty certificate returns DateTime.MinValue so it never wins the
			// later-date choice above.
			if (string.IsNullOrEmpty(cert) || cert.Equals(""))
			{
				return DateTime.MinValue;
			}
			// Encoding.Default is the system ANSI code page, unlike the UTF-8 used in the
			// initialisation check.
			byte[] bytes = Encoding.Default.GetBytes(cert);
			return new X509Certificate2(bytes).NotBefore;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool StartTimeIsTrue(string cert)
		{
			if (string.IsNullOrEmpty(cert) || cert.Equals(""))
			{
				return true;
			}
			byte[] bytes = Encoding.Default.GetBytes(cert);
			return (DateTime.Now - new X509Certificate2(bytes).NotBefore).TotalDays >= 0.0;
		}
	}
}
