using System.Windows;
using System.Windows.Media;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.PersonalTools
{
    /// <summary>
    /// ID card for a personal tool: its part number, description and the tool picture (a personal
    /// tool has no photo of its own).
    /// </summary>
    public class PersonalToolIdCardVM : AbstractIdCard
    {
        private WcfPersonalTool mPersonalTool;

        public WcfPersonalTool PersonalTool
        {
            get { return mPersonalTool; }
            set
            {
                mPersonalTool = value;
                OnPropertyChanged(nameof(PersonalTool));
            }
        }

        public PersonalToolIdCardVM(IDisplayManagerInfo info) : base(info)
        {
        }

        public override string DisplayName { get { return PersonalTool?.PartNumber; } }
        public override string SubName { get { return PersonalTool?.Description; } }

        protected override ImageSource GetImage()
        {
            return GetMiniImage();
        }

        protected override ImageSource GetMiniImage()
        {
            return Application.Current?.TryFindResource("Tool_Image") as ImageSource;
        }

        /// <summary>
        /// Sets the tool without a database round trip, for callers that already hold it.
        /// </summary>
        public void ChangeSelection(WcfPersonalTool personalTool, string additionalInfo)
        {
            PersonalTool = personalTool;
            AdditionalInfo = additionalInfo;
            Refresh();
        }

        protected override void ChangeSelection(int id)
        {
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                PersonalTool = new WcfPersonalToolGetter(conn).GetByPrimaryKey(id);
            }
        }

        protected override void CreateNew(int homeLocationId)
        {
            PersonalTool = new WcfPersonalTool();
        }
    }
}
