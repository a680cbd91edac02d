/*
 * A check that always passes with no message, overriding Check without any test.
 */
namespace IPCCheckServer.CheckBizlogic
{
    public class OcxVersionCheck : CheckBase
    {
        public override ChkMsg Check(object param)
        {
            ChkMsg chkMsg = new ChkMsg();
            chkMsg.rtnResut = true;
            return chkMsg;
        }
    }
}
