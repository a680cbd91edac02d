/*
 * Each class asks SysUtils or the file system one yes-or-no question about the installed
 * environment and maps the answer straight to rtnResut without an errcode. Questions include a
 * running service, a registered component, an Office feature and a library version. The two
 * version checks compare a DLL in the application's startup folder against a minimum from
 * DetectionContext.Instance.Versions. Unlike the certificate checks, these classes carry no
 * CheckMethod attribute.
 */
using System;
using System.Runtime.CompilerServices;
using IPCCheckServer.Bizlogic;
using IPCCheckServer.Controls;
using MessageObject;
using MessageObject.Helpers;

namespace IPCCheckServer.CheckBizlogic
{
	public class CheckPaintService : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			// The service is looked up by this exact name, and the result depends entirely on
			// SysUtils.IsServiceStart.
			if (SysUtils.IsServiceStart("CaOCX Helper Service"))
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

	public class CheckSoapSDK : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			if (SysUtils.IsSoapSDK())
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

	public class CheckAccess : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			if (SysUtils.IsRegedAccdb())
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

	public class CheckNSRgeistered : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			if (SysUtils.IsRegistered("DevTrAx.OCXCtrl"))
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

	/// <summary>
	/// Compares the installed AlvorioCaDotNet.dll version in the startup folder against the
	/// configured minimum. A missing file or an empty version fails the check.
	/// </summary>
	public class CheckAlvorioCaDotNetVersion : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			// Throws if "AlvorioCaDotNet" is absent from Versions, and new Version throws on a
			// malformed string.
			string minVersion = DetectionContext.Instance.Versions["AlvorioCaDotNet"];
			// The path is built from the startup folder, so a copy of the DLL anywhere else is not
			// considered.
			string fileVersion = SysUtils.GetFileVersion(System.Windows.Forms.Application.StartupPath + "\\AlvorioCaDotNet.dll");
			// Version compares part by part, so file 3.2.10 passes a minimum of 3.2.9. File 3.2
			// fails against 3.2.0 because a missing part ranks lower. The empty test
			// short-circuits, so an unread version fails before parsing.
			if (string.IsNullOrEmpty(fileVersion) || new Version(fileVersion) < new Version(minVersion))
			{
				return new ChkMsg
				{
					rtnResut = false
				};
			}
			return new ChkMsg
			{
				rtnResut = true
			};
		}
	}

	/// <summary>
	/// Same rule as the AlvorioCaDotNet check, applied to AlvorioCA.dll and the "AlvorioCA"
	/// entry.
	/// </summary>
	public class CheckAlvorioCAVersion : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			string minVersion = DetectionContext.Instance.Versions["AlvorioCA"];
			string fileVersion = SysUtils.GetFileVersion(System.Windows.Forms.Application.StartupPath + "\\AlvorioCA.dll");
			if (string.IsNullOrEmpty(fileVersion) || new Version(fileVersion) < new Version(minVersion))
			{
				return new ChkMsg
				{
					rtnResut = false
				};
			}
			return new ChkMsg
			{
				rtnResut = true
			};
		}
	}

	public class CheckWord2Pdf : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			if (SysUtils.IsWordSaveAsPdf())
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

	/// <summary>
	/// Fails when the Office version is empty or is the "未知" marker returned by SysUtils.
	/// </summary>
	public class CheckOfficeVersion : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			string officeVersion = SysUtils.GetOfficeVersion();
			if (string.IsNullOrEmpty(officeVersion))
			{
				return new ChkMsg
				{
					rtnResut = false
				};
			}
			// Equals is ordinal and case-sensitive, so only this exact marker fails and any other
			// non-empty text passes.
			if (officeVersion.Equals("未知"))
			{
				return new ChkMsg
				{
					rtnResut = false
				};
			}
			return new ChkMsg
			{
				rtnResut = true
			};
		}
	}

	public class CheckFramework : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			// In a 32-bit process on 64-bit Windows, WOW64 file redirection makes this System32
			// lookup read SysWOW64 instead.
			if (System.IO.File.Exists(Environment.SystemDirectory + "\\PacUqxAeKrwMybiFuXTz4.dll"))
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
}
