using System;

namespace IPCCheckServer.Helpers
{
   public class IWebOAHelper
    {
        /// <summary>
        /// 判断PIN是否匹配
        /// </summary>
        /// <returns></returns>
        public static bool CheckUserPin(string pin)
        {
            // The control is hosted on a form that is never shown, so that it is initialised
            // before its method is called.
            AxIWEBOALib.AxDocEdit axDocEdit = new AxIWEBOALib.AxDocEdit();
            System.Windows.Forms.Form frm = new System.Windows.Forms.Form();
            ((System.ComponentModel.ISupportInitialize)(axDocEdit)).BeginInit();
            frm.Controls.Add(axDocEdit);
            ((System.ComponentModel.ISupportInitialize)(axDocEdit)).EndInit();

            string keytype = MessageObject.DetectionContext.Instance.KeyType;
            string csp = MessageObject.DetectionContext.Instance.CSPName;          
            // KeyType must parse as an integer or Convert throws. Only a return value of 1 counts
            // as a PIN match. The form, and the control on it, are disposed either way.
            int result;
            try
            {
                result = axDocEdit.CheckUserPin(Convert.ToInt32(keytype), pin, csp);
            }
            finally
            {
                frm.Dispose();
            }
            if (result == 1)
            {
                return true;
            }
            return false;
        }
    }
}
