/*
 * Edits the authentication part of the service parameters: the mode, the list of user domains, and
 * the credentials that must accompany a change. RefreshDisplay copies the server's
 * AuthenticationParams into private fields and resets pending edits. Mode changes and domain edits
 * go through UpdateIsChanged, which may open a credentials overlay; its callback OnLoginSupplied
 * stores the user name and password and marks the editor changed, or reverts when nothing had
 * changed yet. GetUpdate builds AuthenticationParameters with the mode, the credentials in the
 * form that mode needs, and the domains only if they were edited.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;
using System.Security;
using System.Security.Principal;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Enums;
using Common;
using ToolControlDatabase;
using ToolControlGUI.Shared;
using ToolControlOperations;

namespace ToolControlGUI.Parameters
{
    public class AuthenticationEditorVM : AbstractServiceParametersEditorVM
    {
        /// <summary>
        /// Set by adding or deleting a domain and cleared by RefreshDisplay; GetUpdate sends
        /// UserDomains only while this is true.
        /// </summary>
        private bool mDomainsChanged;
        /// <summary>
        /// True once OnLoginSupplied received both a password and a user name; later edits then
        /// skip the credentials prompt, and GetUpdate attaches the credentials.
        /// </summary>
        private bool mCredentialsEntered;

        private string mNewDomainName = string.Empty;
        /// <summary>
        /// Filled only by OnLoginSupplied and reset to null by every RefreshDisplay, so GetUpdate
        /// reads the values from the latest credentials overlay.
        /// </summary>
        private SecureString mNewPassword;
        private string mNewUserName;

        private AuthenticationMode mSelectedMode;
        private string mSelectedDomain;

        
        public bool CredentialsEntered
        {
            get { return mCredentialsEntered; }
            set { mCredentialsEntered = value; OnPropertyChanged("CredentialsEntered"); }
        }

        protected override ToolControlSystem.Enums.Permissions CanEditPermission
        {
            get
            {
                return ToolControlSystem.Enums.Permissions.GUI_EditDeviceManagerSettings;
            }
        }

        public AuthenticationEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            DeleteDomainCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.GUI_AuthenticationEditorExceptionHandlingWhileDeletingDomain,
                HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => DeleteDomainCanExecute(),
                ExecuteDelegate = x => DeleteDomainExecute()
            };
            AddDomainCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.GUI_AuthenticationEditorExceptionHandlingWhileAddingDomain,
                HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => AddDomainCanExecute(),
                ExecuteDelegate = x => AddDomainExecute()
            };
            UpdateCredentialsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.GUI_AuthenticationEditorExceptionHandlingWhileUpdatingCredentials,
                HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => UpdateCredentialsCanExecute(),
                ExecuteDelegate = x => UpdateCredentialsExecute()
            };
            // Domains and its default CollectionView are created through ThreadHelper so both are
            // made on the UI thread; Domains must exist before RefreshDisplay on the next line,
            // which fills it.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                Domains = new ObservableCollectionRange<string>();
                DomainsCollectionView = CollectionViewSource.GetDefaultView(Domains);
            });
            RefreshDisplay();
        }
        
        protected override void OnSettingsUpdate(WcfServiceParameters update)
        {
            // Updates without AuthenticationParams are not passed to the base handling, because
            // RefreshDisplay(serviceParams) reads AuthenticationParams without a null check.
            if (update.AuthenticationParams != null)
            {
                base.OnSettingsUpdate(update);
            }
        }
        protected override bool DiscardUserEditsOnUpdate
        {
            get { return true; }
        }
        /// <summary>
        /// Fields are assigned directly, so no property change is raised here; SelectedDomain keeps
        /// its value, and a null UserDomains array shows as an empty list.
        /// </summary>
        protected override void RefreshDisplay(ToolControlSystem.Wcf.WcfServiceParameters serviceParams)
        {
            AuthenticationParameters authenticationParams = serviceParams.AuthenticationParams;
            mSelectedMode = authenticationParams.Mode;
            // Reset stuff
            mDomainsChanged = false;
            mNewDomainName = string.Empty;
            mNewUserName = null;
            mNewPassword = null;
            mCredentialsEntered = false;
            // Domains
            Domains.ClearAndAddRange(authenticationParams.UserDomains?.ToList() ?? new List<string>());
        }
        public AuthenticationMode SelectedMode
        {
            get { return mSelectedMode; }
            set
            {
                mSelectedMode = value;
                OnPropertyChanged("SelectedMode");
                if (value == AuthenticationMode.CurrentWindowsUser)
                {
                    new MessageOverlayVM(GUIStrings.CurrentWindowsUserChangePrompt, Info).Launch();
                }
                // Passing true forces the credentials prompt on every mode change, even when
                // credentials were already entered; for CurrentWindowsUser the editor is marked
                // changed without a prompt.
                UpdateIsChanged(true);
            }
        }
        public ICollectionView DomainsCollectionView { get; private set; }
        public string SelectedDomain
        {
            get { return mSelectedDomain; }
            set
            {
                if (mSelectedDomain != value)
                {
                    mSelectedDomain = value;
                    OnPropertyChanged("SelectedDomain");
                }
            }
        }

        public ObservableCollectionRange<string> Domains { get; private set; }
        public string NewDomainName
        {
            get { return mNewDomainName; }
            set
            {
                mNewDomainName = value;
                OnPropertyChanged("NewDomainName");
            }
        }

        public ICommand DeleteDomainCommand { get; }
        public ICommand AddDomainCommand { get; }
        public ICommand UpdateCredentialsCommand { get; }

        private bool DeleteDomainCanExecute()
        {
            return CanEditInfo && SelectedDomain != null;
        }
        private void DeleteDomainExecute()
        {
            mDomainsChanged = true;
            Domains.Remove(SelectedDomain);
            // Set the selected domain to null, since it no longer exists
            SelectedDomain = null;
            // Passing false prompts only if no credentials have been entered yet.
            UpdateIsChanged(false);
        }

        private bool AddDomainCanExecute()
        {
            return CanEditInfo && !string.IsNullOrEmpty(mNewDomainName);
        }
        private void AddDomainExecute()
        {
            mDomainsChanged = true;
            // A name already in the list is not added; mDomainsChanged is still set above, and
            // NewDomainName keeps the typed text so the user can correct it.
            if(Domains.Contains(mNewDomainName))
            {
                Log.Write("Domain " + mNewDomainName + " already exists, informing user");
                new MessageOverlayVM(EnumStrings.ValidationErrorTypes_NotUnique, Info).Launch();
                return;
            }
            Domains.Add(mNewDomainName);
            // The new domain becomes the selection, and the input box is cleared only after a
            // successful add.
            SelectedDomain = mNewDomainName;
            UpdateIsChanged(false);
            NewDomainName = string.Empty;
        }

        protected override ToolControlSystem.Wcf.WcfServiceParameters GetUpdate()
        {
            WcfServiceParameters toRet = new WcfServiceParameters()
            {
                AuthenticationParams = new AuthenticationParameters()
                {
                    Mode = SelectedMode
                }
            };
            
            // Credentials are attached only once entered, or in CurrentWindowsUser mode where no
            // prompt is made; otherwise the update carries just Mode and, if edited, the domains.
            if (mCredentialsEntered || SelectedMode == AuthenticationMode.CurrentWindowsUser)
            {
                toRet.AuthenticationParams.EmployeeId = Info.CurrentEmployee.Id;
                toRet.AuthenticationParams.EmployeeUserName = mNewUserName;

                if (SelectedMode == AuthenticationMode.CurrentWindowsUser)
                {
                    string windowsUser;
                    string windowsDomain;
                    // Authenticator splits the current Windows identity name into user and domain;
                    // the domain is sent as Login in place of a password.
                    Authenticator.GetCurrentWindowsUserNameAndDomain(WindowsIdentity.GetCurrent().Name, out windowsUser, out windowsDomain);
                    toRet.AuthenticationParams.EmployeeUserName = windowsUser;
                    toRet.AuthenticationParams.Login = windowsDomain;
                }
                else
                {
                    // Both remaining modes need the password as text, so the SecureString is
                    // converted here.
                    string userPass = SecureStringConverter.SecureStringToString(mNewPassword);
                    if (SelectedMode == AuthenticationMode.SelfContained)
                    {
                        // SelfContained mode sends only a salted hash of the password as Login.
                        toRet.AuthenticationParams.Login = SaltedHasher.GetHash(userPass, "HASH_SALT_PLACEHOLDER");
                    }
                    else if (SelectedMode == AuthenticationMode.DomainBased)
                    {
                        // DomainBased mode sends the password text itself as Login; for any other
                        // mode Login stays unset.
                        toRet.AuthenticationParams.Login = userPass;
                    }
                }
            }

            // Only update domains if they have changed
            if(mDomainsChanged)
            {
                // The whole current list is copied, so deleted domains show by their absence; when
                // the domains were not edited, UserDomains is left unassigned.
                toRet.AuthenticationParams.UserDomains = Domains.ToArray();
            }
            return toRet;
            
        }

        /// <summary>
        /// For example, deleting a domain before any credentials were entered opens the overlay,
        /// and IsChanged is set only when OnLoginSupplied gets them; after that, deleting another
        /// domain just sets IsChanged.
        /// </summary>
        private void UpdateIsChanged(bool forceReprompt)
        {
            // Criteria for updating Is Changed field
            // If already in CredentialsEntered mode, then allow editing without a password prompt
            // Credentials Entered will not be true if user clicked back button when prompted for new password
            if (!CredentialsEntered || forceReprompt)
            {
                if (SelectedMode != AuthenticationMode.CurrentWindowsUser)
                {
                    UpdateCredentialsExecute();
                }
                else
                {
                    // The current windows user is supplied automatically, no prompt is needed
                    IsChanged = true;
                }
            }
            else
            {
                IsChanged = true;
            }
        }

        private bool UpdateCredentialsCanExecute()
        {
            // Re-entering credentials is offered only after a first set was entered, and never in
            // CurrentWindowsUser mode, which needs none.
            return CanEditInfo && CredentialsEntered && SelectedMode != AuthenticationMode.CurrentWindowsUser;
        }

        private void UpdateCredentialsExecute()
        {
            // The overlay calls back into OnLoginSupplied; the last argument is true only in
            // SelfContained mode.
            new PasswordChangeOverlayVM(Info, GUIStrings.ProvideValidLoginCredentialsToChangePrompt, true, OnLoginSupplied, SelectedMode == AuthenticationMode.SelfContained).Launch();
        }
        
        private void OnLoginSupplied(SecureString result, string userName)
        {
            // Both a password and a user name are required; if either is null the prompt counts as
            // cancelled.
            if(result != null && userName != null)
            {
                mNewPassword = result;
                mNewUserName = userName;
                CredentialsEntered = true;
                IsChanged = true;
                return;
            }
            Log.Write("User did not provide credentials");
            // User did not provide credentials, so if nothing is modified yet, revert
            if(!IsChanged)
            {
                Log.Write("Reverting changes");
                RefreshDisplay();
            }
            
        }

    }
}
