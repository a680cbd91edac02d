/*
 * Confirms the configured root certificates are installed. When the CheckControls entry
 * "defaultClsid" equals "1", it returns false without checking anything.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using IPCCheckServer.Controls;
using MessageObject;

namespace IPCCheckServer.CheckBizlogic
{
	public class CheckControl : CheckBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override ChkMsg Check(object param)
		{
			bool rtnResut = false;
			Dictionary<string, string> checkControls = DetectionContext.Instance.CheckControls;
			// A missing defaultClsid key counts as not set, so the root lookup runs.
			if (!checkControls.ContainsKey("defaultClsid") || !(checkControls["defaultClsid"] == "1"))
			{
				string rootCA = DetectionContext.Instance.RootCA;
				char[] separator = new char[]
				{
					','
				};
				// Only the first two comma-separated entries are checked, and both must be found.
				string[] rootNames = rootCA.Split(separator);
				// Splitting an empty RootCA yields one empty entry, which is passed to CheckRoot
				// as it is.
				if (IPCCheckServer.Controls.CheckControl.Instance.CheckRoot(rootNames[0]))
				{
					rtnResut = true;
				}
				else
				{
					rtnResut = false;
				}
				// For example, "A,B" passes only if A and B are both found, while "A" depends on A
				// alone.
				if (rtnResut && rootNames.Length > 1)
				{
					if (IPCCheckServer.Controls.CheckControl.Instance.CheckRoot(rootNames[1]))
					{
						rtnResut = true;
					}
					else
					{
						rtnResut = false;
					}
				}
			}
			return new ChkMsg
			{
				rtnResut = rtnResut
			};
		}
	}
}
