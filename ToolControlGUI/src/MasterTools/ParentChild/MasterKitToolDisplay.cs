/*
 * Wraps one parent/child link together with the master tool it shows, that tool's issue unit name
 * and its location, as bindable properties for the editor grid. The three constructors fill these
 * fields in different ways: from values already in hand, from an open connection shared by rows
 * loaded from the database, or from a new connection for a link being created. Units falls back to
 * an error text when the unit id does not resolve, and stays null when the tool has no issue unit.
 */
using System.Data.Common;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.ParentChild
{
    public class MasterKitToolDisplay : NotifyPropertyChangedBase
    {
        private WcfMasterTool mMasterTool;
        private WcfMasterToolParentChild mKitTool;
        private string mUnits;
        private WcfLocationGeneric mLocationGeneric;

        public WcfMasterTool MasterTool
        {
            get { return mMasterTool; }
            set
            {
                if (mMasterTool != value)
                {
                    mMasterTool = value;
                    OnPropertyChanged("MasterTool");
                }
            }
        }

        public WcfMasterToolParentChild KitTool
        {
            get { return mKitTool; }
            set
            {
                if (mKitTool != value)
                {
                    mKitTool = value;
                    OnPropertyChanged("KitTool");
                }
            }
        }

        public string Units
        {
            get { return mUnits; }
            set
            {
                if (mUnits != value)
                {
                    mUnits = value;
                    OnPropertyChanged("Units");
                }
            }
        }

        public WcfLocationGeneric LocationGeneric
        {
            get { return mLocationGeneric; }
            set
            {
                // Unlike the other setters, this one raises the change notice even when the same
                // value is assigned again.
                mLocationGeneric = value;
                OnPropertyChanged("LocationGeneric");
            }
        }

        public MasterKitToolDisplay(WcfMasterTool masterTool, WcfMasterToolParentChild kitTemplateTool, string units, WcfLocationGeneric locationGeneric)
        {
            mMasterTool = masterTool;
            mKitTool = kitTemplateTool;
            mUnits = units;
            mLocationGeneric = locationGeneric;
        }

        /// <summary>
        /// Expects an open connection from the caller. useChildMaster chooses whether the displayed
        /// tool is the link's child or its parent, so the same link can be shown from either side.
        /// </summary>
        public MasterKitToolDisplay(WcfMasterToolParentChild kitTemplateTool, DbConnection dbConnection, bool useChildMaster, IUserDefinedFieldCacheProvider udfCache)
        {
            mKitTool = kitTemplateTool;
            mMasterTool = new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(useChildMaster ? kitTemplateTool.ChildId : kitTemplateTool.ParentId);

            // The unit lookup happens only when IssueUnit has a value; a missing unit row gives
            // the error text rather than null.
            mUnits = mMasterTool.IssueUnit.HasValue ? new WcfUnitGetter(dbConnection).GetByPrimaryKey(mMasterTool.IssueUnit.Value)?.DisplayName ?? GUIStrings.Error : null;
            mLocationGeneric = kitTemplateTool.LocationGenericsId.HasValue
                ? new ToolControlDatabase.Update.LocationGenericDb(dbConnection, false).GetById(kitTemplateTool.LocationGenericsId.Value)
                : null;
        }

        public MasterKitToolDisplay(int parentMasterToolId, int childMasterToolId, WcfMasterTool masterTool, WcfLocationGeneric locationGeneric, DbConnectionStringBuilder dbConnectionString)
        {
            // Builds a new link record from the two ids and the location's id, with a null
            // location id when no location is given.
            mKitTool = new WcfMasterToolParentChild(parentMasterToolId, childMasterToolId, locationGeneric == null ? (int?)null : locationGeneric.Id);

            mMasterTool = masterTool;
            // Opens its own short-lived connection only for the unit name; with no issue unit,
            // Units stays null and no connection is made.
            if (masterTool.IssueUnit != null)
            {
                using (DbConnection dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                {
                    dbConnection.Open();
                    mUnits = new WcfUnitGetter(dbConnection).GetByPrimaryKey(masterTool.IssueUnit.Value)?.DisplayName ?? GUIStrings.Error;
                }
            }
            mLocationGeneric = locationGeneric;
        }
    }
}
