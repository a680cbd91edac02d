// Stand-in for the ActiveX wrapper AxIWEBOALib.AxDocEdit (the seal document control). There is no
// COM here: it is a plain Windows Forms control whose CheckUserPin answers from the stand-in key.
using System.ComponentModel;
using System.Windows.Forms;
using EpointCaDotNet;

namespace AxIWEBOALib
{
    public class AxDocEdit : Control, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>1 when the PIN matches the key, as the control answers.</summary>
        public int CheckUserPin(int keyType, string pin, string cspName)
        {
            return EPointCA.Ep_CheckUserPin(pin);
        }
    }
}
