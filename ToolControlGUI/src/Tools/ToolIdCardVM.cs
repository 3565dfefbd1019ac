/*
 * Supplies an ID card view model for a master tool, where the shown name is the part number and
 * the subtitle is the description, both null while no tool is set. Setting MasterTool raises
 * change notifications for itself and for both derived names. Each way of changing the tool (a new
 * empty tool, a database lookup by tool id, or a caller-supplied tool with extra info) goes
 * through that setter, so the card refreshes in every case.
 */
using System.Windows.Media;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolIdCardVM : AbstractIdCard, IObjectEditorSubUI
    {
        private WcfMasterTool mMasterTool;
        public WcfMasterTool MasterTool
        {
            get { return mMasterTool; }
            set
            {
                mMasterTool = value;
                OnPropertyChanged("MasterTool");
                OnPropertyChanged("DisplayName");
                OnPropertyChanged("SubName");
            }
        }

        public ToolIdCardVM(IDisplayManagerInfo info) : base(info) 
        {

        }

        public override string DisplayName { get { return MasterTool?.PartNumber; } }
        public override string SubName { get { return MasterTool?.Description; } }

        protected override ImageSource GetImage()
        {
            return new MasterToolImageGetter(MasterTool, mInfo.StreamInterface).ImageSource;
        }
        protected override ImageSource GetMiniImage()
        {
            // The mini image is one shared application resource, the same for every tool; the
            // as-cast gives null if that resource is not a BitmapImage.
            return System.Windows.Application.Current.FindResource("Tool_Image") as System.Windows.Media.Imaging.BitmapImage;
        }

        protected override void CreateNew(int homeLocationId)
        {
            var masterTool = new WcfMasterTool();

            MasterTool = masterTool;
        }
        protected override void ChangeSelection(int id)
        {
            using (var dbConn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConn.Open();
                // The connection is opened here and disposed when the using block ends, after the
                // getter has returned the tool.
                MasterTool = new WcfMasterToolGetter(dbConn, mInfo.UserDefinedFieldCache).GetByToolId(id);
            }
        }
        public void ChangeSelection(WcfMasterTool masterTool, string additionalInfo)
        {
            MasterTool = masterTool;
            AdditionalInfo = additionalInfo;
        }
    }
}
