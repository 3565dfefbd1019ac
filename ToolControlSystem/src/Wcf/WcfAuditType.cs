/*
 * Holds one audit type's settings for transfer and for screen binding, and each settable property
 * raises a change notification so bound views refresh. CanAssumeConfirm is worked out from
 * ToolType and ConfirmationType. When AssumeConfirm is read, it is masked by that value. LogInfo
 * gathers the fields into one log line and includes the nested custom text's own log text when
 * there is one.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfAuditType : NotifyPropertyChangedBase, ILoggable, IScreenObject, I_IdObject
    {
        #region public properties

        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        private string mName;
        [DataMember]
        public string Name
        {
            get { return mName; }
            set
            {
                if (mName != value)
                {
                    mName = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private WcfCustomText mCustomText;
        [DataMember]
        public WcfCustomText CustomText
        {
            get { return mCustomText; }
            set
            {
                // Unlike Name, this setter raises the notification on every assignment, even when
                // the value has not changed.
                mCustomText = value;
                OnPropertyChanged("CustomText");
            }
        }

        private AuditConfirmationTypes mConfirmationType;
        [DataMember]
        public AuditConfirmationTypes ConfirmationType
        {
            get { return mConfirmationType; }
            set
            {
                mConfirmationType = value;
                OnPropertyChanged("ConfirmationType");
                // CanAssumeConfirm is computed partly from this property, so bindings are told to
                // re-read it as well.
                OnPropertyChanged("CanAssumeConfirm");
            }
        }

        private bool mDualUser;
        [DataMember]
        public bool DualUser
        {
            get { return mDualUser; }
            set
            {
                if (mDualUser != value)
                {
                    mDualUser = value;
                    OnPropertyChanged("DualUser");
                }
            }
        }

        private bool mAssumeConfirm;
        [DataMember]
        public bool AssumeConfirm
        {
            // The stored flag is kept exactly as set, but it reads as false while CanAssumeConfirm
            // is false. For example, a true assigned on a non-online type whose confirmation type
            // does not support assuming reads false. It reads true again once ToolType becomes
            // Online.
            get { return CanAssumeConfirm && mAssumeConfirm; }
            set
            {
                // Compares against the stored field, not the masked getter, so setting true while
                // masked still stores the flag and notifies.
                if (mAssumeConfirm != value)
                {
                    mAssumeConfirm = value;
                    OnPropertyChanged("AssumeConfirm");
                }
            }
        }

        /// <summary>
        /// Has no DataMember, so it is not serialized; it is recomputed from the two serialized
        /// properties on every read.
        /// </summary>
        [ExcludeFromUpdateTest]
        public bool CanAssumeConfirm
        {
            get
            {
                // Audit type must be online audit (with no confirmation method) or support assume confirm.
                return (ToolType == AuditToolTypes.Online) || ConfirmationType.SupportsAssumeConfirm();
            }
        }

        private AuditToolTypes mToolType;
        [DataMember]
        public AuditToolTypes ToolType
        {
            get
            {
                return mToolType;
            }
            set
            {
                mToolType = value;
                OnPropertyChanged("ToolType");
                OnPropertyChanged("CanAssumeConfirm");
            }
        }

        #endregion

        #region IScreenObject Members

        public string DisplayName
        {
            get { return Name; }
        }

        #endregion

        #region ILoggable Members

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append(@"Name = " + Name + "; ");
            if (CustomText != null)
            {
                sb.Append(@"CustomText = " + CustomText.LogInfo() + "; ");
            }

            sb.Append($"{nameof(ConfirmationType)} = {ConfirmationType}; ");
            sb.Append($"{nameof(ToolType)} = {ToolType}; ");
            sb.Append($"{nameof(DualUser)} = {DualUser}; ");
            // Logs the masked value returned by the getter, not the stored field.
            sb.Append($"{nameof(AssumeConfirm)} = {AssumeConfirm}; ");
            return sb.ToString();
        }

        #endregion
    }
}
