/*
 * Checks a PIN supplied by the caller against the certificate device. EPointCA's return code maps
 * to a pass, a plain failure, a failure that suggests checking services and drivers, or an
 * exception for any other code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EpointCaDotNet;
using MessageObject;

namespace IPCCheckServer.CheckBizlogic
{
	/// <summary>
	/// Checks the user PIN on the certificate device through EPointCA after initialising it for
	/// the configured CA type.
	/// </summary>
	public class CheckUserPin : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object obj)
		{
			return this.CheckWithTimeOut(obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ChkMsg CheckWithTimeOut(object obj)
		{
			// param must be a Dictionary<string, string> holding the CheckItems.INPUTUSERPIN key.
			// Any other type throws InvalidCastException, and a missing key throws
			// KeyNotFoundException.
			string pin = ((Dictionary<string, string>)obj)[CheckItems.INPUTUSERPIN];
			// The CAInit return code is ignored, so a failed init shows only through the PIN
			// call's code.
			EPointCA.CAInit(int.Parse(DetectionContext.Instance.CAType));
			int code = EPointCA.Ep_CheckUserPin(pin);
			if (code == 1)
			{
				return new ChkMsg
				{
					rtnResut = true
				};
			}
			if (code == 0)
			{
				return new ChkMsg
				{
					rtnResut = false
				};
			}
			if (code == 2)
			{
				return new ChkMsg
				{
					rtnResut = false,
					rtnMsg = "[请先检测服务和驱动安装情况]用户验证码失败！"
				};
			}
			// Any code other than 0, 1 or 2, for example -1, is thrown with the code in its
			// message instead of being returned as a ChkMsg.
			throw new Exception("用户验证码失败！错误码=" + code);
		}
	}
}
