/*
 * Runs a handler delegate asynchronously and waits for it up to a time limit, turning a timeout or
 * an exception into a failed ChkMsg. The callback stores the result in a shared field and signals
 * the event that DoWithTimeOut waits on.
 */
using System;
using System.Threading;
using IPCCheckServer.CheckBizlogic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;

namespace IPCCheckServer.Bizlogic
{
    public class CheckHandle
    {

        public CheckHandle()
        {
            this.CheckTimeOut = new ManualResetEvent(true);
        }

        private ChkMsg chkMsg;

        private ManualResetEvent CheckTimeOut;


        public DoHandler doHandler;

        /// <summary>
        /// 异步委托检测超时执行
        /// </summary>
        public ChkMsg DoWithTimeOut(object obj,TimeSpan timeSpan)
        {
            if (doHandler == null)
            {
                ChkMsg defaultChkMsg = new ChkMsg();
                defaultChkMsg.rtnResut = true;
                return defaultChkMsg;
            }

            // The event starts signaled, so it must be reset before each run, or the wait would
            // return at once.
            CheckTimeOut.Reset();
            doHandler.BeginInvoke(obj, new AsyncCallback(DoAsyncCallBack), null);
            if (!CheckTimeOut.WaitOne(timeSpan, false))
            {
                // A late callback can still overwrite chkMsg after this returns.
                this.chkMsg = new ChkMsg()
                { rtnResut = false, rtnMsg = "此项检测超时！" };
            }
            return this.chkMsg;
        }

        /// <summary>
        /// 异步委托回调函数
        /// </summary>
        private void DoAsyncCallBack(IAsyncResult result)
        {
            try
            {
                this.chkMsg = doHandler.EndInvoke(result);
            }
            catch (Exception err)
            { this.chkMsg = new ChkMsg() { rtnResut = false, rtnMsg = err.Message + err.StackTrace }; }
            finally
            {
                // This is set in finally, so the waiting call is released even when EndInvoke
                // throws.
                CheckTimeOut.Set();
            }
        }
    }
}
