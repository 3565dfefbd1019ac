/*
 * Holds the editable list of master maintenances for the selected master tool and tracks whether
 * it has been edited. ChangeSelection and CreateNew set the selected id and reload the list from
 * the database through RefreshDisplay. The add command opens a maintenance type picker whose
 * choice becomes a new entry, and the delete command removes the entry passed as its parameter.
 * Adding, deleting and edits inside loaded or added items all set mIsChanged, and GetUpdate hands
 * back the whole list only while mIsChanged is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using System.ComponentModel;
using System.Windows.Data;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;


namespace ToolControlGUI.MasterTools.MasterMaintenances
{
    public class MasterToolMaintenanceEditorVM : Common.NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        private bool mIsChanged = false;

        private bool mCanEdit;
        public bool CanEdit
        {
            get { return mCanEdit; }
            set
            {
                if (value != mCanEdit)
                {
                    mCanEdit = value;
                    OnPropertyChanged("CanEdit");
                }
            }
        }

        /// <summary>
        /// Starts at -2 before any selection; CreateNew sets -1, and new entries copy this value
        /// into MasterToolId.
        /// </summary>
        int mSelectedId = -2;

        CollectionViewSource mToolCollection;

        public ObservableCollectionRange<WcfMasterMaintenance> Items { get; private set; }
        public ICollectionView MaintenanceCollectionView { get; private set; }
        public ICommand AddMaintCommand { get; }
        public ICommand DeleteMaintCommand { get; }

        public MasterToolMaintenanceEditorVM(IDisplayManagerInfo info)
        {            
            this.mInfo = info;     
            
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                this.Items = new ObservableCollectionRange<WcfMasterMaintenance>();

                // The view is taken from a CollectionViewSource over Items, so adds, removes and
                // ClearAndAddRange on Items show up in MaintenanceCollectionView.
                mToolCollection = new CollectionViewSource { Source = this.Items };
                MaintenanceCollectionView = mToolCollection.View;
            });

            AddMaintCommand = new AdvancedCommand( info.ErrorHandlerFactory, ConditionLocations.AddMasterToolMaintenance, HandlerType.DisplayOverlay_Background)                
            {
                CanExecuteDelegate = x => AddMaintCommandCanExecute(),
                ExecuteDelegate = x => AddMaintCommandExecute(),
            };

            DeleteMaintCommand = new AdvancedCommand( info.ErrorHandlerFactory, ConditionLocations.DeleteMasterToolMaintenance, HandlerType.DisplayOverlay_Background)                
            {
                CanExecuteDelegate = x => DeleteMaintCommandCanExecute(),
                ExecuteDelegate = x => DeleteMaintCommandExecute( ( WcfMasterMaintenance )x )
            };
        }

        public event Action Changed;
        public event Action ConflictingUpdate;

        /// <summary>
        /// Returns every current entry, unchanged ones included; null means there has been no edit
        /// since the last ChangeSelection.
        /// </summary>
        public WcfMasterMaintenance [] GetUpdate()
        {
            if( mIsChanged )
                return Items.ToArray();
            else
                return null;
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            this.mSelectedId = id;

            mIsChanged = false;

            // A null permissions array disables editing; otherwise the flag at the
            // MasterTools_Edit index decides.
            this.CanEdit = permissions == null? false : permissions[ (int)Permissions.MasterTools_Edit ];

            RefreshDisplay();
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // A new tool is always editable whatever permissions are passed, and it starts marked
            // changed, so GetUpdate returns a list even if it stays empty.
            mSelectedId = -1;
            mIsChanged = true;

            this.CanEdit = true;

            RefreshDisplay();
        }
 
        private void RefreshDisplay()
        {
            List<WcfMasterMaintenance> list;
            using( var dbConnection = DalFactory.GetDbConnection( mInfo.DbConnectionString ) )
            {
                dbConnection.Open();
                list = new MasterMaintenanceDb( dbConnection ).GetListForMasterToolId( mSelectedId );

                // Each loaded entry gets the change callback, so an edit made inside it marks this
                // editor as changed.
                list.ForEach( mm => mm.ChangedCallback = OnMasterMaintenanceChanged );
            }

            this.Items.ClearAndAddRange( list );
        }
        
        private  bool AddMaintCommandCanExecute()
        {
            return CanEdit == true;
        }
        
        private void AddMaintCommandExecute()
        {
            new ScreenManagerOverlayVM( 
                        ToolControlSystem.LocalizedText.GUIStrings.NewItemTypeSelectPrompt,
                        new MaintenanceTypes.MaintenanceTypesManager( mInfo ),
                        initialSelectedId: null,
                        callback: OnMaintTypePicked,
                        info: mInfo ).Launch();
        }

        void OnMaintTypePicked(IScreenObject selection )
        {
            if ( selection != null )
            {
                Common.Log.Write( "User input : " + selection.DisplayName );

                // New entries use Id -1 and take the picked type's id and display name.
                var update = new WcfMasterMaintenance()
                {
                    Id = -1,
                    MaintenanceTypeId = selection.Id,
                    CustomText = new WcfCustomText( selection.DisplayName ),
                    MasterToolId = mSelectedId,
                    ChangedCallback = OnMasterMaintenanceChanged,
                };

                this.Items.Add( update );

                this.mIsChanged = true;
                this.Changed?.Invoke();
            }
            else
                Common.Log.Write("Selection was null");
        }

        private bool DeleteMaintCommandCanExecute()
        {
            return CanEdit == true;
        }
        
        public void DeleteMaintCommandExecute(WcfMasterMaintenance masterMaint)
        {
            this.Items.Remove(masterMaint);

            this.mIsChanged = true;
            this.Changed?.Invoke();
        }

        public void OnMasterMaintenanceChanged()
        {
            // Only the first change after a reload raises Changed here, and later item edits stay
            // silent, whereas add and delete raise it every time.
            if( !mIsChanged )
            {
                this.mIsChanged = true;
                this.Changed?.Invoke();
            }
        }

        public void Dispose()
        {
        }
    }
}
