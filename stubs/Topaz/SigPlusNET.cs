// Stand-in for SigPlusNET of the Topaz signature pad SDK (namespace Topaz, assembly SigPlusNET),
// which no package registry serves. A device is not rebuilt: this behaves as the SDK's control
// does with a pad attached that nobody signs on. The tablet state is the one last set (so the pad
// is found once enabled) and no pen points arrive. A signature string set on it is kept and read
// back. Only the members the tool-control parts call are here.
using System.Windows.Forms;

namespace Topaz
{
    public class SigPlusNET : Control
    {
        private string mSigString = "";
        private int mTabletState;

        /// <summary>
        /// 1 enables the tablet, 0 disables it.
        /// </summary>
        public void SetTabletState(int state)
        {
            mTabletState = state;
        }

        /// <summary>
        /// 1 while the pad is enabled.
        /// </summary>
        public int GetTabletState()
        {
            return mTabletState;
        }

        public void ClearTablet()
        {
            mSigString = "";
        }

        /// <summary>
        /// The pen points captured from the pad; none arrive, since nobody signs on it.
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
