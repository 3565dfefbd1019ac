/*
 * Editor view model for employees' API tokens. On construction it sets CanEditInfo from whether
 * the current employee holds SecurityEditUsers at the root location, loads the token list and
 * wires four commands. Add and refresh share one chain: an employee id (picked in a selector, or
 * taken from the token), then a validity range from TokenValidDatePickerVM, then a new
 * WcfEmployeeToken sent to the service. Delete asks for confirmation first. After every
 * date-picker result or delete answer, the list is reloaded through DbSyncer and rebuilt on the UI
 * thread, keeping the current sort.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Tokens
{
    public class ApiTokenEditorVM : AbstractMainEditorVM
    {
        private bool mCanEditInfo;

        private CollectionViewSource mTokensCollection;

        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set
            {
                mCanEditInfo = value;
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        public ApiTokenEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            using (var db = DalFactory.GetDbConnection(this.Info.DbConnectionString))
            {
                db.Open();
                // Combined permissions are read for the current employee at the event log root
                // location and indexed by the Permissions enum value.
                this.CanEditInfo = new ProfileDb(db, false).GetEmployeeCombinedPermissions(this.Info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID)[(int)Permissions.SecurityEditUsers];
            }

            // The list is loaded before the commands are created. The view itself is swapped
            // through ThreadHelper on the UI thread.
            this.UpdateCollectionView();
            
            ViewCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ViewTokenCommandExecute1_E_2, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x => ViewCommandExecute((WcfEmployeeToken)x),
                CanExecuteDelegate = x => true
            };
            
            AddCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AddTokenCommandExecute_E_2, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x => AddCommandExecute(),
                CanExecuteDelegate = x => true
            };
            
            RefreshCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.RefreshTokenCommandExecute1_E_2, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x => RefreshCommandExecute((WcfEmployeeToken)x),
                CanExecuteDelegate = x => true
            };
            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DeleteTokenCommandExecute_E_2, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x => DeleteCommandExecute((WcfEmployeeToken)x),
                CanExecuteDelegate = x => true
            };
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotImplementedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            throw new NotImplementedException();
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotImplementedException();
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotImplementedException();
        }

        public ICollectionView TokensView { get; private set; }

        private void UpdateCollectionView()
        {
            List<WcfEmployeeToken> items;

            using (var connection = DalFactory.GetDbConnection(this.Info.DbConnectionString))
            {
                connection.Open();
                // The token list is fetched on the calling thread before the UI-thread work is
                // queued.
                items = new DbSyncer(this.Info).SyncEmployeeTokens();
            }

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // The first existing sort is captured before the view is replaced, because the new
                // CollectionViewSource view starts without it. On the first load TokensView is
                // null, so the sort falls back to EmployeeName ascending.
                var sortDesc = this.TokensView?.SortDescriptions.FirstOrDefault();
                
                this.mTokensCollection = new CollectionViewSource { Source = items };

                this.TokensView = this.mTokensCollection.View;

                this.OnPropertyChanged(nameof(TokensView));
                if (sortDesc.HasValue)
                {
                    this.TokensView.SortDescriptions.Add(sortDesc.Value);
                }
                else
                {
                    this.TokensView.SortDescriptions.Add(new SortDescription("EmployeeName", ListSortDirection.Ascending));
                }
            });
        }

        public ICommand ViewCommand { get; set; }

        private void ViewCommandExecute(WcfEmployeeToken token)
        {
            ToolControlGUI.ServiceInterface.ServiceOperationWrapper.TryServiceOp_Exception(this.Info, ConditionLocations.ViewTokenCommandExecute1_E_2, () =>
                {
                    new MessageOverlayVM(this.Info.ServiceInterface.GetEmployeeToken(token), this.Info).Launch();
                });
        }

        public ICommand AddCommand { get; set; }

        private void AddCommandExecute()
        {
            new EmployeeSelectorOverlayVM(this.Info, this.Info.ErrorHandlerFactory.Get<IScreenObject>(x =>
            {
                // If the selector returns no item, the id is null and OnEmployeePicked opens no
                // date picker.
                this.OnEmployeePicked(x?.Id);
            }, ConditionLocations.AddTokenCommandExecute)).Launch();
        }

        public ICommand RefreshCommand { get; set; }

        private void RefreshCommandExecute(WcfEmployeeToken token)
        {
            // Refresh builds a new WcfEmployeeToken for the token's employee with newly picked
            // dates; it does not alter the selected token object.
            this.OnEmployeePicked(token?.EmployeeId);
        }

        private void OnEmployeePicked(int? id)
        {
            Log.Write($"User picked emp Id {id}");
            if (id != null)
            {
                new TokenValidDatePickerVM(this.Info, this.Info.ErrorHandlerFactory.Get<DateTime?, DateTime?>((validFrom, validTo) =>
                {
                    this.OnValidDatesPicked(id.Value, validFrom, validTo);
                }, ConditionLocations.DateRangePickedTokenCommandExecute_E_2)).Launch();
            }
        }

        private void OnValidDatesPicked(int id, DateTime? validFrom, DateTime? validTo)
        {
            Log.Write($"User picked {validFrom?.ToUniversalTime()} to {validTo?.ToUniversalTime()} (UTC)");
            // The picker's cancel passes two nulls, so no token is sent, yet the list below is
            // still reloaded.
            if (validFrom != null && validTo != null)
            {
                ToolControlGUI.ServiceInterface.ServiceOperationWrapper.TryServiceOp_Exception(this.Info, ConditionLocations.DateRangePickedTokenCommandExecute_E_2, () =>
                    {
                        // The current UTC time goes first, followed by the two picked bounds,
                        // which the picker has already converted to UTC. All three are turned into
                        // epoch values by ToEpoch.
                        WcfEmployeeToken token = new WcfEmployeeToken(id, DateTime.UtcNow.ToEpoch(), validFrom.Value.ToEpoch(), validTo.Value.ToEpoch());
                        this.Info.ServiceInterface.EmployeeTokenUpdate(token);
                    });
            }

            this.UpdateCollectionView();
        }

        public ICommand DeleteCommand { get; set; }

        private void DeleteCommandExecute(WcfEmployeeToken token)
        {
            new DialogOverlayVM(GUIStrings.AreYouSureDeleteSelectedItem, this.Info, this.Info.ErrorHandlerFactory.Get<bool>(x =>
            {
                // The list reloads whether or not deletion was confirmed, because DeleteIfTrue
                // calls UpdateCollectionView in both cases.
                this.DeleteIfTrue(x, token);
            }, ConditionLocations.DeleteTokenCommandExecute_2)).Launch();
        }

        private void DeleteIfTrue(bool delete, WcfEmployeeToken token)
        {
            if (delete)
            {
                ToolControlGUI.ServiceInterface.ServiceOperationWrapper.TryServiceOp_Exception(this.Info, ConditionLocations.DeleteTokenCommandExecute_E_2, () =>
                    {
                        // Delete is called on the token before it is sent through the same
                        // EmployeeTokenUpdate call that adding uses.
                        token.Delete();
                        this.Info.ServiceInterface.EmployeeTokenUpdate(token);
                    });
            }

            this.UpdateCollectionView();
        }

        public bool Expired { get; }
    }
}
