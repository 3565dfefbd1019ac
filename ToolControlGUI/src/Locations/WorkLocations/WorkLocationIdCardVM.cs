/*
 * Backs an ID card that shows a work location and an optional generic sub-location, with the work
 * order as additional info. ChangeSelection loads both records over one short-lived connection and
 * then calls Refresh to redraw. CreateNew shows an unsaved work-location record with the other
 * fields cleared. Both images use the WorkLocation_Image resource.
 */
using System.Windows;
using System.Windows.Media;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkLocationIdCardVM : AbstractIdCard
    {
        public WcfLocation Location { get; private set; }
        public WcfLocationGeneric Generic { get; private set; }
        public WorkLocationIdCardVM(IDisplayManagerInfo info) : base(info)
        {
        }

        /// <summary>
        /// A null genericId clears Generic instead of looking it up. Both records are assigned
        /// before AdditionalInfo and Refresh, so the redraw sees the new values together.
        /// </summary>
        public void ChangeSelection(int id, int? genericId, string workOrder)
        {
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                Location = new WcfLocationGetter(conn).GetByPrimaryKey(id);
                Generic = genericId.HasValue ? new LocationGenericDb(conn).GetById(genericId.Value) : null;
            }

            AdditionalInfo = workOrder;
            Refresh();
        }
        
        public override string DisplayName => Location?.Name;
        public override string SubName => Generic?.Name;

        protected override ImageSource GetImage() => Application.Current.FindResource("WorkLocation_Image") as System.Windows.Media.Imaging.BitmapImage;

        protected override ImageSource GetMiniImage() => Application.Current.FindResource("WorkLocation_Image") as System.Windows.Media.Imaging.BitmapImage;

        /// <summary>
        /// The base-class entry point carries only an id, so the generic and work order are
        /// cleared.
        /// </summary>
        protected override void ChangeSelection(int id) => ChangeSelection(id, null, null);

        /// <summary>
        /// homeLocationId is not used here. The new record is typed WorkLocation, and Generic and
        /// AdditionalInfo are reset so nothing from the previous selection remains.
        /// </summary>
        protected override void CreateNew(int homeLocationId)
        {
            var rec = new WcfLocation(LocationTypes.WorkLocation);
            Location = rec;
            Generic = null;
            AdditionalInfo = null;
            Refresh();
        }
    }
}
