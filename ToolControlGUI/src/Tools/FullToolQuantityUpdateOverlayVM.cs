/*
 * Loads one tool by id from the database, shows an error message if it is not found, and otherwise
 * opens a quantity-editing overlay whose result comes back through OnNewQuantitySet. That callback
 * writes the new quantity into the loaded tool's info and pushes a change update through the
 * updater factory, together with the tool's device location and the local location id passed to
 * the constructor. All work starts in the constructor, and the callback relies on the tool it
 * loaded.
 */
using System.Data.Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
	public class FullToolQuantityUpdateOverlayVM
	{
		#region Data Members
		private IDisplayManagerInfo mInfo;
		private ToolDisplay mTool;
		private int mLocalLocationId;
		#endregion

		#region Constructor(s)
		public FullToolQuantityUpdateOverlayVM( IDisplayManagerInfo info, int toolId, int localLocationId = -1 )
		{
			mInfo = info;
			mLocalLocationId = localLocationId;

			using ( DbConnection dbConnection = DalFactory.GetDbConnection( info.DbConnectionString ) )
			{
				dbConnection.Open();
				mTool = new ToolDisplayGetter( dbConnection, info.UserDefinedFieldCache ).GetByPrimaryKey( toolId );
			}

			// When the lookup fails, no quantity overlay is opened, so OnNewQuantitySet never runs
			// for a null tool.
			if ( mTool == null )
			{
				new MessageOverlayVM( GUIStrings.Error + ": " + GUIStrings.Tool + " (" + GUIStrings.NotAvailable + ")", info ).Launch();
				return;
			}

			new ToolQuantityUpdateOverlayVM( info, mTool, OnNewQuantitySet, true ).Launch();
		}
		#endregion

		#region Private Functions
		private void OnNewQuantitySet(decimal newQuantity)
		{
			mInfo.ErrorHandlerFactory.Invoke( delegate
			{
				// Don't worry about updating xml dal or database changes if user didn't make changes.
				if ( newQuantity == mTool.ToolInfo.Quantity )
				{
					Common.Log.Write( "User did not make a change to the quantity so we are done.");
					return;
				}

				Common.Log.Write(string.Format("FullToolQuantityUpdateOverlayVM got a new quantity back from the child VM: {0}", newQuantity));

				// The in-memory tool info is changed first so that the update built next carries
				// the whole tool info with the new quantity.
				mTool.ToolInfo.Quantity = newQuantity;

				WcfToolChangeUpdate lUpdate = new WcfToolChangeUpdate( mTool.Id, mTool.ToolInfo );
				ToolChangeUpdaterFactory.ExecuteUpdater( mInfo, lUpdate, mTool.ToolInfo.DeviceLocationID, mLocalLocationId );

			}, ConditionLocations.FullToolQuantityUpdateOverlayVM_OnNewQuantitySet );
		}
		#endregion
	}
}
