using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.StatusTypes;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.Locations.Templates;
using ToolControlGUI.Employees.Certifications;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlGUI.Locations.AuditTypes;
using ToolControlGUI.MasterTools.Units;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// XAML view model to support editing of system objects.
    /// </summary>
    public class SystemObjectsEditorVM : AbstractMainEditorVM
    {
        #region Constructors

        /// <summary>
        /// Constructs the XAML view model to support editing of system objects.
        /// </summary>
        public SystemObjectsEditorVM(IDisplayManagerInfo info)
            : base(info, 0, true)
        {
            // Initialize the GUI command(s) that are available
            EditTemplatesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ExecutingEditTemplates, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => EditTemplatesCommandCanExecute(),
                ExecuteDelegate = x => EditTemplatesCommandExecute()
            };

            // Initialize the GUI command(s) that are available
            EditVerificationsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ExecutingEditVerifications, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => EditVerificationsCommandCanExecute(),
                ExecuteDelegate = x => EditVerificationsCommandExecute()
            };
            // Initialize the GUI command(s) that are available
            EditMaintenanceTypesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ExecutingEditMaintenanceTypes, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => EditMaintenanceTypesCommandCanExecute(),
                ExecuteDelegate = x => EditMaintenanceTypesCommandExecute()
            };
            // Each editor command below uses the same shape: a predicate that is always true and
            // an action that opens one reference-data manager in an overlay, so adding an editor
            // means one command, one predicate pair and one property.
            EditUnitsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ExecutingEditUnits, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => EditUnitsCommandCanExecute(),
                ExecuteDelegate = x => EditUnitsCommandExecute()
            };

            // Errors raised while this command runs are reported under its own condition location,
            // so the error handler can tell the editors apart.
            EditCertificationsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ExecutingEditCertifications, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => EditCertificationsCommandCanExecute(),
                ExecuteDelegate = x => EditCertificationsCommandExecute()
            };
            EditStatusTypesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ExecutingEditStatusTypes, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => EditStatusTypesCommandCanExecute(),
                ExecuteDelegate = x => EditStatusTypesCommandExecute()
            };
            EditAuditTypesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ExecutingEditAuditTypes, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => EditAuditTypesCommandCanExecute(),
                ExecuteDelegate = x => EditAuditTypesCommandExecute()
            };
            
        }

        #endregion Constructors

        #region Editor Commands

        /// <summary>
        /// Command that begins editing Templates.
        /// </summary>
        public System.Windows.Input.ICommand EditTemplatesCommand { get; }

        /// <summary>
        /// Command that begins editing Verifications.
        /// </summary>
        public System.Windows.Input.ICommand EditVerificationsCommand { get; }
        /// <summary>
        /// Command that begins editing Maintenance Types.
        /// </summary>
        public System.Windows.Input.ICommand EditMaintenanceTypesCommand { get; }            
        /// <summary>
        /// Command that begins editing Units.
        /// </summary>
        public System.Windows.Input.ICommand EditUnitsCommand { get; }
        /// <summary>
        /// Command that begins editing Certifications.
        /// </summary>
        public System.Windows.Input.ICommand EditCertificationsCommand { get; }
        /// <summary>
        /// Command that begins editing Status Types.
        /// </summary>
        public System.Windows.Input.ICommand EditStatusTypesCommand { get; }
        /// <summary>
        /// Command that begins editing Audit Types.
        /// </summary>
        public System.Windows.Input.ICommand EditAuditTypesCommand { get; }
        

        #endregion Editor Commands

        #region Command predicates

        /// <summary>
        /// Predicate for <see cref="EditTemplatesCommand"/>.
        /// </summary>
        private bool EditTemplatesCommandCanExecute()
        {
            // Always enabled; access to the template data itself is not checked here.
            return true;
        }

        /// <summary>
        /// <see cref="System.Action"/> which will be executed when <see cref="EditTemplatesCommand"/> is executed.
        /// </summary>
        private void EditTemplatesCommandExecute()
        {
            // A new manager is built on every execution, so each overlay starts from freshly
            // loaded data rather than a shared instance.
            LaunchObjectEditorInOverlay(LocalizedText.GUIStrings.WorkLocationTemplates, new TemplatesManager(Info));
        }

        /// <summary>
        /// Predicate for <see cref="EditVerificationsCommand"/>.
        /// </summary>
        private bool EditVerificationsCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// <see cref="System.Action"/> which will be executed when <see cref="EditVerificationsCommand"/> is executed.
        /// </summary>
        private void EditVerificationsCommandExecute()
        {
            // The overlay label comes from localized text, so its wording follows the current
            // culture.
            LaunchObjectEditorInOverlay(LocalizedText.GUIStrings.Verifications, new VerificationsManager(Info));
        }

        /// <summary>
        /// Predicate for <see cref="EditMaintenanceTypesCommand"/>.
        /// </summary>
        private bool EditMaintenanceTypesCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// <see cref="System.Action"/> which will be executed when <see cref="EditMaintenanceTypesCommand"/> is executed.
        /// </summary>
        private void EditMaintenanceTypesCommandExecute()
        {

            // Same overlay pattern as the other editors; only the label and manager type differ.
            LaunchObjectEditorInOverlay(LocalizedText.GUIStrings.MaintenanceTypes, new MaintenanceTypesManager(Info));
        }

        /// <summary>
        /// Predicate for <see cref="EditUnitsCommand"/>.
        /// </summary>
        private bool EditUnitsCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// <see cref="System.Action"/> which will be executed when <see cref="EditUnitsCommand"/> is executed.
        /// </summary>
        private void EditUnitsCommandExecute()
        {

            // A fresh UnitsManager per launch; nothing is cached between openings.
            LaunchObjectEditorInOverlay(LocalizedText.GUIStrings.Units, new UnitsManager(Info));
        }

        /// <summary>
        /// Predicate for <see cref="EditCertificationsCommand"/>.
        /// </summary>
        private bool EditCertificationsCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// <see cref="System.Action"/> which will be executed when <see cref="EditCertificationsCommand"/> is executed.
        /// </summary>
        private void EditCertificationsCommandExecute()
        {
            // Opens certifications in an overlay on top of the settings screen.
            LaunchObjectEditorInOverlay(LocalizedText.GUIStrings.Certifications, new CertificationsManager(Info));
        }

        /// <summary>
        /// Predicate for <see cref="EditStatusTypesCommand"/>.
        /// </summary>
        private bool EditStatusTypesCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// <see cref="System.Action"/> which will be executed when <see cref="EditStatusTypesCommand"/> is executed.
        /// </summary>
        private void EditStatusTypesCommandExecute()
        {
            // Status types open the same way as the other reference data editors.
            LaunchObjectEditorInOverlay(LocalizedText.GUIStrings.StatusTypes, new StatusTypesManager(Info));
        }

        /// <summary>
        /// Predicate for <see cref="EditAuditTypesCommand"/>.
        /// </summary>
        private bool EditAuditTypesCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// <see cref="System.Action"/> which will be executed when <see cref="EditAuditTypesCommand"/> is executed.
        /// </summary>
        private void EditAuditTypesCommandExecute()
        {
            // Audit types use the same overlay launch as the other editors.
            LaunchObjectEditorInOverlay(LocalizedText.GUIStrings.AuditTypes, new AuditTypesManager(Info));
        }


        /// <summary>
        /// Launches the specified manager in an overlay, using the specified overlay label.
        /// </summary>
        private void LaunchObjectEditorInOverlay(System.String userPrompt, AbstractAdminDisplayManager manager)
        {
            // The overlay view model receives the manager and the shared display info, so the
            // manager runs with the same connection and employee context as this screen.
            ScreenManagerOverlayVM vm = new ScreenManagerOverlayVM(userPrompt, manager, Info);

            // Launch shows the overlay; this method does not wait for or read any result from it.
            vm.Launch();
        }

        #endregion Command predicates

        #region Methods/Helpers

        /// <summary>
        /// This editor has no selectable objects of its own (it is built with ObjectType.None), so
        /// location lookup is not supported.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adding items is not supported here; callers must not offer a create action for this
        /// editor.
        /// </summary>
        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotImplementedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // Reports "no update" by passing null, so callers must accept a null updater manager.
            callback.Invoke(null);
        }

        /// <summary>
        /// Delete and restore do not apply to this screen.
        /// </summary>
        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotImplementedException();
        }



        #endregion Methods/Helpers
    }
}
