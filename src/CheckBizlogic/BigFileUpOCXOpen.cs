/*
 * Invokes RegHelper.OpenBigFileUpOCX and wraps the outcome in a ChkMsg. rtnResut is true whether
 * or not the call throws; an exception only adds its message and stack trace to rtnMsg.
 */
using MessageObject;
using MessageObject.Bizlogic;
using System;

namespace IPCCheckServer.CheckBizlogic
{
    public class BigFileUpOCXOpen : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            try
            {
                RegHelper.OpenBigFileUpOCX();
                return new ChkMsg { rtnResut = true };
            }
            catch (Exception exception)
            {
                return new ChkMsg { 
                    rtnResut = true,
                    rtnMsg = "打开从网上大文件控件出错：" + exception.Message + exception.StackTrace
                };
            }
        }
    }
}
