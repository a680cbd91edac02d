/*
 * Reports the number of signature images for the license key as the message text, unless this
 * check is listed as excluded.
 */
using IPCCheckServer.SignCheck;
using System;

namespace IPCCheckServer.CheckBizlogic
{
    public class CountOfSignature : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            try
            {
                // When NoCheckDes_CN contains this check's description, the check passes at once
                // with an empty message and no count is read.
                if (MessageObject.DetectionContext.Instance.NoCheckDes_CN.Contains("签章数量检测"))
                {
                    ChkMsg un = new ChkMsg();
                    un.rtnResut = true;
                    un.rtnMsg = "";
                    return un;
                }

                int imgCnt = SignControl.Instance.GetImgCnt(MessageObject.DetectionContext.Instance.LicenseKey);

                ChkMsg chkMsg = new ChkMsg();
                chkMsg.rtnResut = true;
                chkMsg.rtnMsg = imgCnt.ToString();
                return chkMsg;
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading the count, fails the check with the
                // exception's message and stack trace appended to a fixed prefix.
                ChkMsg chkMsg = new ChkMsg();
                chkMsg.rtnResut = false;
                chkMsg.rtnMsg = "前置机已坏：" + ex.Message + ex.StackTrace;
                return chkMsg;
            }
        }
    }
}
