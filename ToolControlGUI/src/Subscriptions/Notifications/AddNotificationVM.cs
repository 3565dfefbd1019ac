/*
 * Dialog view model that lets the user pick an employee and/or a group to notify about one source
 * location, then returns a new notification through a callback. The constructor resolves the
 * source location (the given one, or the current location when null), loads both pick lists from
 * the database sorted by display name, and wraps them in WPF collection views. AnswerCommand
 * carries a bool parameter: true builds a WcfNotificationUpdate from the checkboxes and selections
 * and passes it to the callback, false only closes. Either way the overlay finishes through
 * OnFinished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public class AddNotificationVM : AbstractOverlayVM
    {
        public ICommand AnswerCommand { get; }

        /// <summary>
        /// Receives the built notification. It may be null, in which case confirming only closes
        /// the overlay.
        /// </summary>
        private readonly Action<WcfNotificationUpdate> mCallback;
        /// <summary>
        /// Null means the source location is Info.CurrentLocation, both for the displayed name and
        /// for the saved SourceLocationId.
        /// </summary>
        private readonly WcfLocation mSourceLocation;
        private string mSourceLocationName;
        private bool mSendToEmployee;
        private bool mSendToGroup;
        
        public string SourceLocationName
        {
            get { return mSourceLocationName; }
            set
            {
                mSourceLocationName = value;
                OnPropertyChanged();
            }
        }
        public bool SendToEmployee
        {
            get { return mSendToEmployee; }
            set
            {
                // Raises a change only on a real change, so the command's CanExecute and any
                // bindings are not re-evaluated for a no-op set.
                if (value != mSendToEmployee)
                {
                    mSendToEmployee = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool SendToGroup
        {
            get { return mSendToGroup; }
            set
            {
                if (value != mSendToGroup)
                {
                    mSendToGroup = value;
                    OnPropertyChanged();
                }
            }
        }

        #region EmployeesView

        private System.Windows.Data.CollectionViewSource mDestEmployeesCollection;
        public ICollectionView DestEmployeesView { get; private set; }

        private ObjectProfilePicker mSelectedEmployee;
        public ObjectProfilePicker SelectedEmployee
        {
            get { return mSelectedEmployee; }
            set { mSelectedEmployee = value; OnPropertyChanged(); }
        }

        #endregion

        #region GroupsView

        private System.Windows.Data.CollectionViewSource mDestGroupsCollection;
        public ICollectionView DestGroupsView { get; private set; }

        private ObjectProfilePicker mSelectedGroup;
        public ObjectProfilePicker SelectedGroup
        {
            get { return mSelectedGroup; }
            set { mSelectedGroup = value; OnPropertyChanged(); }
        }

        #endregion

        /// <summary>
        /// The base is constructed with a second argument of 0. Employee and group lists are scoped
        /// both to the location and to Info.CurrentEmployee.Id.
        /// </summary>
        public AddNotificationVM(IDisplayManagerInfo info, Action<WcfNotificationUpdate> callback, WcfLocation location) : base(info, 0)
        {
            mCallback = callback;
            mSourceLocation = location;
            int locationId = location == null ? Info.CurrentLocation.Id : location.Id;
            SourceLocationName = location == null ? Info.CurrentLocation.Name : location.Name;
            // Employee delivery starts checked and group delivery unchecked, so a fresh dialog
            // needs an employee selection before it can be confirmed.
            SendToEmployee = true;

            List<ObjectProfilePicker> employees;
            List<ObjectProfilePicker> groups;

            using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                connection.Open();
                employees = new EmployeeLocationProfilesDb(connection).GetEmployeesProfilePickerForLocation(locationId, Info.CurrentEmployee.Id, null).OrderBy(e => e.DisplayName).ToList();
                groups = new GroupsLocationsProfilesDb(connection).GetGroupsProfilePickerForLocation(locationId, Info.CurrentEmployee.Id, null).OrderBy(g => g.DisplayName).ToList();
            }

            // WPF CollectionViewSource objects belong to the thread that creates them, so they are
            // built inside this UI-thread delegate. The explicit change notifications are needed
            // because the view properties are only assigned here, after the binding may already
            // have read null.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mDestEmployeesCollection = new System.Windows.Data.CollectionViewSource {Source = employees};
                DestEmployeesView = mDestEmployeesCollection.View;
                OnPropertyChanged(nameof(DestEmployeesView));

                mDestGroupsCollection = new System.Windows.Data.CollectionViewSource { Source = groups };
                DestGroupsView = mDestGroupsCollection.View;
                OnPropertyChanged(nameof(DestGroupsView));
            });

            // CanExecute is true for any parameter other than boolean true, so cancel is always
            // allowed. With true, each checked target needs a selection. For example,
            // SendToEmployee true with SelectedEmployee null gives false, while SendToGroup false
            // ignores SelectedGroup.
            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AddNotificationVM_AnswerCommand_Execute, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => !(x is bool && (bool)x) || ((!SendToEmployee || SelectedEmployee != null) && (!SendToGroup || SelectedGroup != null)),
                ExecuteDelegate = x =>
                {
                    Answered((bool)x);
                }
            };
        }

        /// <summary>
        /// The CanExecute rule guarantees a selected employee or group for each checked target,
        /// which keeps the ObjectId reads below from hitting null. Event arrays start empty, so the
        /// new notification subscribes to no statuses until edited.
        /// </summary>
        private void Answered(bool saveNotification)
        {
            if (saveNotification)
            {
                WcfNotificationUpdate notification = new WcfNotificationUpdate()
                {
                    SourceLocationId = mSourceLocation == null ? Info.CurrentLocation.Id : mSourceLocation.Id,
                    DestEmployeeId = SendToEmployee ? (int?)SelectedEmployee.ObjectId : null,
                    DestGroupId = SendToGroup ? (int?)SelectedGroup.ObjectId : null,
                    EmailEvents = new ToolStatuses[] {},
                    TextEvents = new ToolStatuses[] {},
                };

                mCallback?.Invoke(notification);
            }

            OnFinished();
        }

        /// <summary>
        /// Reports the overlay as always changed, whatever the user has or has not touched.
        /// </summary>
        public override bool IsChanged => true;
    }
}
