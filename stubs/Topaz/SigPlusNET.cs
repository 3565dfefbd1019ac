// Stand-in for SigPlusNET of the Topaz signature pad SDK (namespace Topaz, assembly SigPlusNET),
// which no package registry serves. A device is not rebuilt: this behaves as the SDK's control
// does with no pad attached. The tablet cannot be enabled (its state stays 0) and no pen points
// arrive. A signature string set on it is kept and read back. Only the members the tool-control
// parts call are here.
using System.Windows.Forms;

namespace Topaz
{
    public class SigPlusNET : Control
    {
        private string mSigString = "";

        /// <summary>
        /// 1 asks to enable the tablet, 0 to disable it. No pad answers, so it stays disabled.
        /// </summary>
        public void SetTabletState(int state)
        {
        }

        /// <summary>
        /// 1 while a pad is enabled; always 0 here, where no pad is attached.
        /// </summary>
        public int GetTabletState()
        {
            return 0;
        }

        public void ClearTablet()
        {
            mSigString = "";
        }

        /// <summary>
        /// The pen points captured from the pad; none arrive without a pad.
        /// </summary>
        public int NumberOfTabletPoints()
        {
            return 0;
        }

        public string GetSigString()
        {
            return mSigString;
        }

        public void SetSigString(string sigString)
        {
            mSigString = sigString ?? "";
        }
    }
}
