/*
 * Edits the service's SMTP settings and builds the update that saves them. Settings arrive from
 * service updates and are held in EmailParameters. Edits to that object set IsChanged through a
 * property change handler. A new password is kept apart in mUpdatedSmtpPassword and reset to null
 * on each refresh. GetUpdate packages the parameters and that password into a
 * ServiceParameterGuiUpdater. The test email command is enabled only while the settings are
 * enabled, saved and the current employee has an email address.
 */
using System;
using System.Security;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
   public class SmtpMailServerConfigurationVM : AbstractServiceParametersEditorVM
   {
      private SmtpParameters mEmailParameters;

      public SmtpParameters EmailParameters
      {
         get { return mEmailParameters; }
         // The handler is moved from the old object to the new one, so only the current parameters
         // can mark the editor changed and a replaced object no longer does.
         set
         {
            if (value != mEmailParameters)
            {
               if (mEmailParameters != null) RemovePropertyChangeHandler(mEmailParameters);

               mEmailParameters = value;

               if (mEmailParameters != null)
                  AddPropertyChangeHandler(mEmailParameters, () => IsChanged = true);

               OnPropertyChanged(nameof(EmailParameters));
            }
         }
      }

      /// <inheritdoc/>
      protected override Permissions CanEditPermission { get { return Permissions.Parameters_SmtpServer_Admin; } }

      /// <summary>
      /// Plain text of a password entered in this session; null means none is pending, and
      /// GetUpdate sends it alongside the parameters.
      /// </summary>
      private string mUpdatedSmtpPassword;

      public SmtpMailServerConfigurationVM(IDisplayManagerInfo info, Func<bool> isChangedCallback)
         :base(info, isChangedCallback)
      {
         // Runs before the commands are created, so the parameters are loaded before any
         // CanExecute check reads them.
         RefreshDisplay();

         // setup commands
         ChangePasswordCommand = new AdvancedCommand(
            info.ErrorHandlerFactory,
            ConditionLocations.SmtpMailServerConfigurationVM_ChangePasswordCommand,
            HandlerType.DisplayOverlay_Background)
         {
            CanExecuteDelegate = x => ChangePasswordCanExecute(),
            ExecuteDelegate = x => ChangePasswordExecute()
         };

         SendTestEmailCommand = new AdvancedCommand(
            info.ErrorHandlerFactory,
            ConditionLocations.SmtpMailServerConfigurationVM_SendTestEmail,
            HandlerType.DisplayOverlay_Background)
         {
            CanExecuteDelegate = x => SendTestEmailCommandCanExecute(),
            ExecuteDelegate = x => SendTestEmailCommandExecute()
         };
      }

      /// <inheritdoc/>
      public override void Dispose()
      {
         // Detaches the change handler so the parameters object no longer calls back into this
         // editor after disposal.
         if (mEmailParameters != null) RemovePropertyChangeHandler(mEmailParameters);

         base.Dispose();
      }

      /// <inheritdoc/>
      protected override void OnSettingsUpdate(WcfServiceParameters update)
      {
         // Service updates without SMTP parameters are ignored, so changes to other settings leave
         // this editor as it is.
         if (update.SmtpParams != null) base.OnSettingsUpdate(update);
      }

      /// <inheritdoc/>
      protected override bool DiscardUserEditsOnUpdate
      {
         get { return true; }
      }

      /// <inheritdoc/>
      protected override void RefreshDisplay(WcfServiceParameters serviceParams)
      {
         EmailParameters = serviceParams.SmtpParams;

         // A refresh drops any pending password, so a new one must be entered again after settings
         // reload.
         mUpdatedSmtpPassword = null;
      }

      #region Commands

      // vm facing
      public System.Windows.Input.ICommand ChangePasswordCommand { get; }

      private bool ChangePasswordCanExecute()
      {
         return CanEditInfo;
      }

      private void ChangePasswordExecute()
      {
         // The third argument is true when no user name is set yet, and OnPasswordChanged receives
         // the result.
         new PasswordChangeOverlayVM(Info, GUIStrings.NewPassword, string.IsNullOrWhiteSpace(EmailParameters.UserName), OnPasswordChanged, false, true).Launch();
      }

      private void OnPasswordChanged(SecureString result, string userName)
      {
         // A null result means no password came back; this is only logged and nothing changes.
         if (result != null)
         {
            if (string.IsNullOrWhiteSpace(EmailParameters.UserName))
            {
               // dont overwrite a username that already exists
               EmailParameters.UserName = userName;
            }

            // Only a non-empty password is kept and marks the editor changed; an empty one clears
            // the pending password and reports a blank-field error.
            if (result.Length > 0)
            {
               mUpdatedSmtpPassword = SecureStringConverter.SecureStringToString(result);
               IsChanged = true;
            }
            else
            {
               mUpdatedSmtpPassword = null;

               // Get wraps the throwing lambda and the trailing () runs it at once, so the
               // validation error goes through the handler for that location and does not reach
               // the caller.
               Info.ErrorHandlerFactory.Get(() =>
                  {
                     throw new ToolControlValidationException(
                        location: ConditionLocations.SmtpMailServerConfigurationVM_OnPasswordChanged_BlankPassword,
                        errors: new System.Collections.Generic.List<ValidationError>()
                        {
                        new ValidationError(
                                   itemId: -1,
                                   type: ValidationErrorTypes.FieldCannotBeBlank,
                                   field: FieldTypes.Password)
                        });
                  },
                  ConditionLocations.SmtpMailServerConfigurationVM_OnPasswordChanged_BlankPassword)();
            }
         }
         else
         {
            Common.Log.Write("Null username or password");
         }
      }

      // vm facing
      public System.Windows.Input.ICommand SendTestEmailCommand { get; }

      private bool SendTestEmailCommandCanExecute()
      {
         // Unsaved edits disable the test, as does having SMTP disabled or no email address for
         // the current employee.
         return EmailParameters.Enable
            && !IsChanged
            && !string.IsNullOrWhiteSpace(Info.CurrentEmployee.Email);
      }

      private void SendTestEmailCommandExecute()
      {
         // Without a service interface no request is sent and a no-connection exception is thrown
         // instead.
         if (Info.ServiceInterface != null)
         {
            ServiceOperationWrapper.TryServiceOp_Exception(
               Info,
               ConditionLocations.SmtpMailServerConfigurationVM_SendTestEmail,
               () =>
               {
                  Info.ServiceInterface.SendEmail(
                     $"{Info.ServiceInfo?.ServiceName}-{GUIStrings.Test}",
                     $"{GUIStrings.SendTestEmail}{Environment.NewLine}{GUIStrings.From}: {Info.CurrentEmployee.DisplayName}",
                     new[] { Info.CurrentEmployee.Email });
               },
               throwIfNoInterface: true);

            // Shown only after the service call returns, so it confirms the request was made, not
            // that the email arrived.
            new MessageOverlayVM(GUIStrings.TestEmailRequested, Info).Launch();
         }
         else
         {
            throw new ToolControlException(
               new ConditionInfo(
                  ConditionCodes.NoServiceConnection,
                  ConditionLocations.SmtpMailServerConfigurationVM_SendTestEmail,
                  GUIStrings.ServiceConnectionError));
         }
      }

      #endregion Commands

      /// <inheritdoc/>
      protected override WcfServiceParameters GetUpdate()
      {
         // Not supported here because the update also carries the password; callers must use the
         // callback overload below.
         throw new NotSupportedException();
      }

      /// <inheritdoc/>
      public override void GetUpdate(Action<IGuiUpdaterManager> callback)
      {
         WcfServiceParameters wcfUpdate = new WcfServiceParameters();

         // When SMTP is disabled, fresh empty SmtpParameters are sent in place of the edited ones,
         // and the password is set to an empty string rather than null.
         if (EmailParameters.Enable)
         {
            wcfUpdate.SmtpParams = EmailParameters;
         }
         else
         {
            wcfUpdate.SmtpParams = new SmtpParameters();
            mUpdatedSmtpPassword = string.Empty;
         }
         
         // The password goes into the updater as its own argument next to the parameters.
         callback.Invoke(new ServiceParameterGuiUpdater(wcfUpdate, mUpdatedSmtpPassword));
      }
   }
}
