/*
 * Supplies the default check and repair behaviour: both return a passing ChkMsg with an empty
 * message until a subclass overrides them.
 */
namespace IPCCheckServer.CheckBizlogic
{
    public class CheckBase : ICheck
    {
        public virtual ChkMsg Check(object obj)
        {
            ChkMsg chkMsg = new ChkMsg();
            chkMsg.rtnResut = true;
            chkMsg.rtnMsg = "";
            return chkMsg;
        }

        public virtual ChkMsg Repair(object obj)
        {
            ChkMsg chkMsg = new ChkMsg();
            chkMsg.rtnResut = true;
            chkMsg.rtnMsg = "";
            return chkMsg;
        }
    }
}
