/*
 * Assembles the master tool editor from nine child editors registered with the base editor and
 * turns their pending edits into one MasterToolGuiUpdater. GetUpdate reads the parent editor and
 * the info editor first and merges the kit parent settings into the master tool. It then attaches
 * maintenances, kit template, quantity monitors and, only when changed, signature constants before
 * passing the updater to the callback. Delete and restore build an updater from the current master
 * tool with only its Deactivated flag set. MasterToolImageGetter describes which stored inventory
 * image to fetch for a master tool and falls back to a resource image.
 */
using System;
using System.Collections.Generic;
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using ToolControlGUI.MasterTools.MasterMaintenances;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Images;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlGUI.Tools.Pockets;
using ToolControlGUI.Locations.ToolQuantityMonitors;


namespace ToolControlGUI.MasterTools
{
    public class MasterToolMainEditorVM : AbstractMainEditorVM
    {
        public MasterToolMainEditorVM(IDisplayManagerInfo info, bool allowEdits = true)
            : base(info, 0, allowEdits)
        {
            IdCard = new MasterToolIdCardVM(info);
            AddChildEditor( IdCard );

            InfoEditor = new MasterToolInfoEditorVM(info);
            AddChildEditor( InfoEditor );

            MaintenanceEditor = new MasterToolMaintenanceEditorVM(info);
            AddChildEditor( MaintenanceEditor );

            ParentEditor = new ToolControlGUI.MasterTools.ParentChild.ParentEditorVM(info);
            AddChildEditor(ParentEditor);

            ChildEditor = new ToolControlGUI.MasterTools.ParentChild.ChildEditorVM(info);
            AddChildEditor(ChildEditor);

            // The lambda reads ParentEditor.IsChanged each time it is invoked, so the instances
            // editor sees the parent editor's current state rather than a value fixed at
            // construction.
            InstanceEditor = new MasterToolInstancesVM(info, () => ParentEditor.IsChanged);
            AddChildEditor(InstanceEditor);

            QuantityMonitorEditor = new ToolControlGUI.Locations.ToolQuantityMonitors.MasterToolQuantityMonitorEditorVM(info);
            AddChildEditor(QuantityMonitorEditor);

            AttachmentsVM = new AttachmentsVM(info, WcfAttachmentInfoTransferRequest.ObjectTypes.MasterTool, Permissions.MasterTools_Edit);
            AddChildEditor(AttachmentsVM);

            SignatureConstantsVM = new PocketSignatureConstantsVM(info);
            AddChildEditor(SignatureConstantsVM);
        }

        public MasterToolIdCardVM IdCard{ get; }
        public MasterToolInfoEditorVM InfoEditor { get; }
        public MasterToolInstancesVM InstanceEditor { get; }
        public MasterToolMaintenanceEditorVM MaintenanceEditor { get; }
        public ToolControlGUI.MasterTools.ParentChild.ParentEditorVM ParentEditor { get; }
        public ToolControlGUI.MasterTools.ParentChild.ChildEditorVM ChildEditor { get; }
        public MasterToolQuantityMonitorEditorVM QuantityMonitorEditor { get; }
        public AttachmentsVM AttachmentsVM { get; }
        public PocketSignatureConstantsVM SignatureConstantsVM { get; }

        bool mMaintenanceSubTabSelected;
        public bool MaintenanceSubTabSelected 
        {
            get 
            {
                return mMaintenanceSubTabSelected; 
            }

            set
            {
                mMaintenanceSubTabSelected = value;
                OnPropertyChanged( "MaintenanceSubTabSelected" );
            }
        }

        bool mInstanceSubTabSelected;
        public bool InstanceSubTabSelected
        {
            get
            {
                return mInstanceSubTabSelected;
            }

            set
            {
                mInstanceSubTabSelected = value;
                OnPropertyChanged("InstanceSubTabSelected");
            }
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            var kitParentData = ParentEditor.GetUpdate();
            var masterTool = InfoEditor.GetUpdate();
            // Without kit parent data, the master tool keeps its own RecordChildEvents and
            // StatusOnTemplateMismatch, and KitTemplate below is null.
            if (kitParentData != null)
            {
                masterTool.RecordChildEvents = kitParentData.RecordChildEvents;
                masterTool.StatusOnTemplateMismatch = kitParentData.StatusOnTemplateMismatch;
            }

            // MasterMaintenances is null when the maintenance editor has no edits.
            var update = new WcfMasterToolUpdate( masterTool, InfoEditor.GetUdfIndecesArray() )
            {
                MasterMaintenances = MaintenanceEditor.GetUpdate(),
                KitTemplate = kitParentData != null ? kitParentData.ChildList : null,
                ToolQuantityMonitors = QuantityMonitorEditor.GetUpdate(),
            };

            if (SignatureConstantsVM.IsChanged)
            {
                // update.Id supplies MasterToolId, which ties the signature constants to the tool
                // being saved.
                update.MasterToolData = new WcfMasterToolData()
                {
                    MasterToolId = update.Id,
                    SignatureConstants = SignatureConstantsVM.GetUpdate(),
                };
            }

            // The device location id is passed only when the GUI type has a device database;
            // otherwise null is passed.
            callback( new MasterToolGuiUpdater( new List<WcfMasterToolUpdate> { update }, Info.GuiType.HasDeviceDb() ? Info.EventInfo.DeviceLocationId : (int?)null, Info.UserDefinedFieldCache, InfoEditor.NewImageFilePath ) );
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            var masterTool = new WcfMasterToolUpdate( 
                                    InfoEditor.MasterTool, 
                                    InfoEditor.GetUdfIndecesArray() );
            // A restore value of true clears Deactivated and false sets it; this update carries no
            // maintenances, kit template or quantity monitors.
            masterTool.MasterTool.Deactivated = !restore;

            var updates = new List<WcfMasterToolUpdate> { masterTool };
            return new MasterToolGuiUpdater( updates, Info.GuiType.HasDeviceDb() ? Info.EventInfo.DeviceLocationId : (int?)null, Info.UserDefinedFieldCache, InfoEditor.NewImageFilePath );
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            // Any master tool maps to location 1, the same value CreateNewItem uses; any other
            // selection gives -1.
            if( !( newSelection is WcfMasterTool ) ) return -1;

            return 1;
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            // The result callback always receives true.
            CreateNewItem(1);
            OnCreateNewResult(true);
        }

        public override bool CanAddRemoveSelectedItem()
        {
            // A null permissions array means the item cannot be added or removed.
            return mPermissions != null && mPermissions[ (int)Permissions.MasterTools_Edit ];
        }
    }

    public class MasterToolImageGetter : AbstractImageGetter
    {
        public MasterToolImageGetter(WcfMasterTool masterTool, IFileStreamService streamInterface, string filePathOverride = null )
            : base( streamInterface, filePathOverride )
        {
            // FileInfo stays unset when there is no tool, or when the tool has neither an image
            // timestamp nor an override path; with an override but no ImageUpdated, TimeStampTicks
            // is 0.
            if ( masterTool != null && ( masterTool.ImageUpdated != null || filePathOverride != null ) )
            {
                this.FileInfo = new WcfFileTransferRequest
                {
                    Type = FileTypes.InventoryImage,
                    TypeIndex = masterTool.Id,
                    TimeStampTicks = masterTool.ImageUpdated == null? 0 : masterTool.ImageUpdated.Value.Ticks,
                };
            }
        }

        protected override System.Windows.Media.ImageSource DefaultImage
        {
            get
            {
                // FindResource throws if no Tool_Image resource exists, and the as cast yields
                // null if the resource is not a BitmapImage.
                return System.Windows.Application.Current.FindResource("Tool_Image") as System.Windows.Media.Imaging.BitmapImage;
            }
        }
    }
}
