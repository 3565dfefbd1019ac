/*
 * Edits the device banner as an on/off switch plus its text, both loaded from and sent back as the
 * single DeviceBanner string of the service parameters. An empty or missing banner reads as
 * disabled, and disabling sends an empty string.
 */
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    public class DeviceBannerEditorVM : AbstractServiceParametersEditorVM
    {
        private string mBannerText;
        private bool mBannerEnabled;

        protected override ToolControlSystem.Enums.Permissions CanEditPermission
        {
            get { return ToolControlSystem.Enums.Permissions.GUI_EditDeviceInfo; }
        }

        protected override bool DiscardUserEditsOnUpdate
        {
            get { return false; }
        }

        public DeviceBannerEditorVM(IDisplayManagerInfo info, System.Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            RefreshDisplay();
        }

        public string BannerText
        {
            get { return mBannerText; }
            set
            {
                // Every assignment marks the editor changed, even one that repeats the current
                // text.
                mBannerText = value; IsChanged = true; OnPropertyChanged("BannerText");
            }
        }
        public bool BannerEnabled
        {
            get { return mBannerEnabled; }
            set { mBannerEnabled = value; IsChanged = true; OnPropertyChanged("BannerEnabled"); }
        }
        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            // Enabled is derived from the text: null or "" gives a disabled banner with an empty
            // text box. Fields are set directly, so no notification is raised here.
            mBannerEnabled = !string.IsNullOrEmpty(serviceParams.DeviceBanner);
            if(mBannerEnabled)
            {
                mBannerText = serviceParams.DeviceBanner;
            }
            else
            {
                mBannerText = string.Empty;
            }
        }
        protected override WcfServiceParameters GetUpdate()
        {
            WcfServiceParameters toRet = new WcfServiceParameters();
            // When the banner is disabled the typed text is not sent; an empty DeviceBanner stands
            // for disabled, which matches how RefreshDisplay reads it.
            if (BannerEnabled)
            {
                toRet.DeviceBanner = BannerText;
            }
            else
            {
                toRet.DeviceBanner = string.Empty;
            }
            return toRet;
        }
    }
}
