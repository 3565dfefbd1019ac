/*
 * Supplies the id-card header for a group: the group's display name, an empty sub-name, and the
 * "Group_Image" resource as both the large and the mini image. A selection loads the group from
 * the database by id, while creating one shows a blank WcfGroup. Setting Group raises a property
 * change for Group only.
 */
using System.Data.Common;
using System.Windows.Media;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupIdCardVM : AbstractIdCard
    {
        private WcfGroup mGroup;

        public WcfGroup Group
        {
            get => mGroup;
            set
            {                
                mGroup = value;
                OnPropertyChanged(nameof(Group));
            }
        }

        public override string DisplayName => Group?.DisplayName;

        public override string SubName => string.Empty;

        public GroupIdCardVM(IDisplayManagerInfo info) : base(info)
        {

        }

        protected override ImageSource GetImage()
        {
            var bigImage = System.Windows.Application.Current.FindResource("Group_Image") as System.Windows.Media.Imaging.BitmapImage;
            // Freezing makes the bitmap immutable so it can be read from threads other than the
            // one that created it.
            bigImage.Freeze(); // make readable from all threads
            return bigImage;
        }

        protected override ImageSource GetMiniImage()
        {
            // Same resource as the large image, returned without freezing it here.
            return System.Windows.Application.Current.FindResource("Group_Image") as System.Windows.Media.Imaging.BitmapImage;
        }

        protected override void ChangeSelection(int id)
        {
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var getter = new WcfGroupGetter(conn);
                // If no group is found and Group ends up null, DisplayName yields null through the
                // ?. access.
                Group = getter.GetByPrimaryKey(id);
            }
        }

        protected override void CreateNew(int homeLocationId)
        {
            // The home location id is not used; the new card starts from an empty WcfGroup.
            Group = new WcfGroup();
        }
    }
}
