/*
 * Edits one existing subscription. The constructor reads the source location name, the destination
 * name and every status type through one connection. It copies the four flags and builds separate
 * e-mail and text tick lists, which are wrapped in collection views on the UI thread.
 * AnswerCommand passes a bool to Answered: true reads the ticks back from those same lists,
 * validates the rebuilt update through a new connection, then calls back and closes; false only
 * closes. The views must exist before a save, because Answered dereferences their Source lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Validators;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.Notifications
{
    /// <summary>
    /// Overlay for editing one subscription's e-mail and text settings. Source and destination are
    /// fixed; only flags and status ticks change.
    /// </summary>
    public class EditNotificationVM : AbstractOverlayVM
    {
        public ICommand AnswerCommand { get; }

        /// <summary>
        /// Receives the update only after it passes validation; when null, nothing is handed on but
        /// the overlay still closes.
        /// </summary>
        private readonly Action<WcfNotificationUpdate> mCallback;
        /// <summary>
        /// These ids are copied from the incoming update once and never reassigned, so the saved
        /// update always keeps the original source and destination.
        /// </summary>
        private readonly int mSourceLocationId;
        private readonly int? mDestEmployeeId;
        private readonly int? mDestGroupId;
        private string mSourceLocationName;
        private string mDestinationLabel;
        private string mDestinationName;
        /// <summary>
        /// Backing fields for the four bindable flags; the constructor seeds them and Answered
        /// copies them unchanged into the new update.
        /// </summary>
        private bool mEmailAllStatuses;
        private bool mEmailAlerts;
        private bool mTextAllStatuses;
        private bool mTextAlerts;

        public EditNotificationVM(IDisplayManagerInfo info, Action<WcfNotificationUpdate> callback, WcfNotificationUpdate update) : base(info, 0)
        {
            mCallback = callback;
            mSourceLocationId = update.SourceLocationId;
            mDestEmployeeId = update.DestEmployeeId;
            mDestGroupId = update.DestGroupId;

            List<WcfStatusType> statusTypes;
            
            using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                connection.Open();
                WcfLocationGetter locationGetter = new WcfLocationGetter(connection);
                SourceLocationName = locationGetter.GetByPrimaryKey(update.SourceLocationId).DisplayName;
                // An employee destination wins; otherwise DestGroupId must hold a value or Value
                // throws.
                if (update.DestEmployeeId != null)
                {
                    // The two localized strings are joined with no separator between them.
                    DestinationLabel = GUIStrings.Destination + GUIStrings.Employee;
                    WcfEmployeeGetter employeeGetter = new WcfEmployeeGetter(connection);
                    DestinationName = employeeGetter.GetByPrimaryKey(update.DestEmployeeId.Value).DisplayName;
                }
                else
                {
                    DestinationLabel = GUIStrings.Destination + GUIStrings.Group;
                    WcfGroupGetter groupGetter = new WcfGroupGetter(connection);
                    DestinationName = groupGetter.GetByPrimaryKey(update.DestGroupId.Value).DisplayName;
                }

                // Status types are read before the connection is disposed; the list is used after
                // the using block to build the tick items.
                statusTypes = new WcfStatusTypeGetter(connection).GetAll();
            }

            // Assigned through the properties rather than the fields, so each raises
            // PropertyChanged.
            EmailAllStatuses = update.EmailAllStatuses;
            EmailAlerts = update.EmailAlerts;
            TextAllStatuses = update.TextAllStatuses;
            TextAlerts = update.TextAlerts;


            // Two separate item lists so e-mail and text ticks are independent. Both are sorted by
            // display name and start ticked when the status id is in the matching array; those
            // arrays must not be null.
            List<StatusListItem> emailStatusItems = new List<StatusListItem>();
            List<StatusListItem> textStatusItems = new List<StatusListItem>();
            foreach (WcfStatusType st in statusTypes.OrderBy(st => st.DisplayName))
            {
                // Each status type's Id doubles as the ToolStatuses value. For example, a type
                // with Id 3 starts ticked when EmailEvents contains (ToolStatuses)3. Rows are
                // ordered by DisplayName but show NameText.
                emailStatusItems.Add(new StatusListItem() {Id = st.Id, DisplayName = st.NameText.ToString(), IsChecked = update.EmailEvents.Contains((ToolStatuses)st.Id)});
                textStatusItems.Add(new StatusListItem() {Id = st.Id, DisplayName = st.NameText.ToString(), IsChecked = update.TextEvents.Contains((ToolStatuses)st.Id)});
            }

            // Collection views are made on the UI thread, and their Source lists are read back
            // there when saving.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Each view wraps the list built above, and Answered later reads the ticks from
                // that same list object.
                mEmailEventsCollection = new System.Windows.Data.CollectionViewSource {Source = emailStatusItems};
                EmailEventsView = mEmailEventsCollection.View;

                mTextEventsCollection = new System.Windows.Data.CollectionViewSource { Source = textStatusItems };
                TextEventsView = mTextEventsCollection.View;
            });


            // CanExecute always returns true, so the command is never disabled, unlike a guard
            // that checks the current input.
            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EditNotificationVM_AnswerCommand_Execute, HandlerType.DisplayOverlay_Background, false)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x =>
                {
                    // The parameter is unboxed directly, so anything other than a bool throws an
                    // InvalidCastException.
                    Answered((bool)x);
                }
            };
        }

        public string SourceLocationName
        {
            get { return mSourceLocationName; }
            set
            {
                mSourceLocationName = value;
                OnPropertyChanged();
            }
        }
        public string DestinationLabel
        {
            get { return mDestinationLabel; }
            set
            {
                mDestinationLabel = value;
                OnPropertyChanged();
            }
        }
        public string DestinationName
        {
            get { return mDestinationName; }
            set
            {
                mDestinationName = value;
                OnPropertyChanged();
            }
        }
        public bool EmailAllStatuses
        {
            get { return mEmailAllStatuses; }
            set
            {
                mEmailAllStatuses = value;
                OnPropertyChanged();
            }
        }
        public bool EmailAlerts
        {
            get { return mEmailAlerts; }
            set
            {
                mEmailAlerts = value;
                OnPropertyChanged();
            }
        }

        #region EmailEventsView

        private System.Windows.Data.CollectionViewSource mEmailEventsCollection;
        public ICollectionView EmailEventsView { get; private set; }

        #endregion

        public bool TextAllStatuses
        {
            get { return mTextAllStatuses; }
            set
            {
                mTextAllStatuses = value;
                OnPropertyChanged();
            }
        }
        public bool TextAlerts
        {
            get { return mTextAlerts; }
            set
            {
                mTextAlerts = value;
                OnPropertyChanged();
            }
        }

        #region TextEventsView

        private System.Windows.Data.CollectionViewSource mTextEventsCollection;
        public ICollectionView TextEventsView { get; private set; }

        #endregion

        /// <summary>
        /// Builds the update from the current ticks, validates it against the database and only
        /// then passes it on and closes. On validation errors the overlay stays open and the
        /// handler reports them.
        /// </summary>
        private void Answered(bool saveNotification)
        {
            // Logged first, so both the save path and the cancel path are recorded.
            Log.Write($"User input: {nameof(saveNotification)}: {saveNotification}");

            if (saveNotification)
            {
                WcfNotificationUpdate notification = null;
                // Building, validating, the callback and closing all run inside this handler. An
                // exception at any step, including the validation exception below, is handled
                // there and skips OnFinished.
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.UpdateGUI_Worker, Info, () =>
                {
                    // Assigned inside the lambda, so the outer variable stays null if building the
                    // update throws.
                    notification = new WcfNotificationUpdate()
                    {
                        SourceLocationId = mSourceLocationId,
                        DestEmployeeId = mDestEmployeeId,
                        DestGroupId = mDestGroupId,
                        EmailAllStatuses = EmailAllStatuses,
                        EmailAlerts = EmailAlerts,
                        EmailEvents = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                        {
                            // The cast assumes Source is still the list assigned in the
                            // constructor; anything else gives null and Where throws.
                            return mEmailEventsCollection.Source as List<StatusListItem>;
                        }).Where(x => x.IsChecked).Select(x => (ToolStatuses) x.Id).ToArray(),
                        TextAllStatuses = TextAllStatuses,
                        TextAlerts = TextAlerts,
                        TextEvents = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                        {
                            // Only ticked items are kept, in display-name order. For example,
                            // ticking the items with Ids 2 and 5 gives TextEvents of
                            // (ToolStatuses)2 and (ToolStatuses)5.
                            return mTextEventsCollection.Source as List<StatusListItem>;
                        }).Where(x => x.IsChecked).Select(x => (ToolStatuses) x.Id).ToArray()
                    };

                    List<ValidationError> validationErrors;
                    // A fresh connection is opened here, because the constructor's connection was
                    // disposed when its using block ended.
                    using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
                    {
                        connection.Open();
                        validationErrors = WcfNotificationUpdateValidator.Validate(notification, connection, false);
                    }

                    // The returned list is dereferenced for Count; any entry at all blocks the
                    // save.
                    if (validationErrors.Count > 0)
                    {
                        throw new ToolControlValidationException(ConditionLocations.UpdateGUI_Worker, validationErrors);
                    }

                    mCallback?.Invoke(notification);
                    // Closing happens inside the handler, so a failed callback also leaves the
                    // overlay open.
                    OnFinished();
                });
            }
            else
            {
                // A cancel skips validation and the callback entirely.
                OnFinished();
            }
        }

        /// <summary>
        /// Always reports a change, whether or not any flag or tick was altered.
        /// </summary>
        public override bool IsChanged => true;
    }
}
