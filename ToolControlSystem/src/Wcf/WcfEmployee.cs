/*
 * Represents an employee record for WCF transfer and screen binding, raising change notifications
 * as properties are set. Name parts, customer id, user name and ImageUpdated notify only when the
 * value really changes. Home location, contact details, badges and language notify on every
 * assignment. DisplayName is a plain stored value that stays stale after a name part changes until
 * DisplayNameRefresh rebuilds it, and ToString returns it. The remaining methods derive a badge to
 * use, an image transfer request, a log line and hot link options from the stored fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;
using Common;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfEmployee : NotifyPropertyChangedBase, ILoggable, IActiveScreenObject, IScreenObject, I_IdObject, IHotLinkListProvider, IImagePusherInfo
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public bool Deactivated { get; set; }

        private string mLastName;
        [DataMember]
        public string LastName
        {
            get { return mLastName; }
            set
            {
                // String != compares ordinally, so a case-only change such as "smith" to "Smith"
                // still notifies, while reassigning the same text does not. Changing a name part
                // does not refresh DisplayName.
                if (mLastName != value)
                {
                    mLastName = value;
                    OnPropertyChanged(nameof(LastName));
                }
            }
        }

        private string mFirstName;
        [DataMember]
        public string FirstName
        {
            get { return mFirstName; }
            set
            {
                if (mFirstName != value)
                {
                    mFirstName = value;
                    OnPropertyChanged(nameof(FirstName));
                }
            }
        }

        private string mMiddleInitial;
        [DataMember]
        public string MiddleInitial
        {
            get { return mMiddleInitial; }
            set
            {
                if (mMiddleInitial != value)
                {
                    mMiddleInitial = value;
                    OnPropertyChanged(nameof(MiddleInitial));
                }
            }
        }

        private string mTitle;
        [DataMember]
        public string Title
        {
            get { return mTitle; }
            set
            {
                if (mTitle != value)
                {
                    mTitle = value;
                    OnPropertyChanged(nameof(Title));
                }

            }
        }

        /// <summary>
        /// Unlike the name parts, this auto-property raises no PropertyChanged of its own. Id,
        /// Deactivated and ShiftId likewise do not notify.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        private string mCustomerId;
        [DataMember]
        [IsDbNullable]
        public string CustomerId
        {
            get { return mCustomerId; }
            set
            {
                if (mCustomerId != value)
                {
                    mCustomerId = value;
                    OnPropertyChanged(nameof(CustomerId));
                }
            }
        }

        private string mUserName;
        [DataMember]
        [IsDbNullable]
        public string UserName
        {
            get { return mUserName; }
            set
            {
                if (mUserName != value)
                {
                    mUserName = value;
                    OnPropertyChanged(nameof(UserName));
                }
            }
        }

        private int mHomeLocationId;
        [DataMember]
        [IsDbForeignKey]
        public int HomeLocationId
        {
            get { return mHomeLocationId; }
            set
            {
                // There is no equality check here, so assigning the current value again still
                // raises PropertyChanged. The same holds for Email, CellPhone, Carrier, Badge,
                // TemporaryBadge and Language.
                mHomeLocationId = value;
                OnPropertyChanged(nameof(HomeLocationId));
            }
        }

        [DataMember]
        [IsDbNullable]
        public int? ShiftId { get; set; }

        private DateTime? mImageUpdated;
        [DataMember]
        [IsDbNullable]
        public DateTime? ImageUpdated
        {
            get { return mImageUpdated; }
            set
            {
                // This compare does Timestamp.Ticks so can be read to
                // milliseconds precision.
                if (mImageUpdated != value)
                {
                    // This is reached when exactly one side is null or the two hold different
                    // ticks. Two nulls count as equal and skip the notification.
                    mImageUpdated = value;
                    OnPropertyChanged(nameof(ImageUpdated));
                }
            }
        }

        private string mEmail;
        [DataMember]
        [IsDbNullable]
        public string Email
        {
            get { return mEmail; }
            set
            {
                mEmail = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        private string mCellPhone;
        [DataMember]
        [IsDbNullable]
        public string CellPhone
        {
            get { return mCellPhone; }
            set
            {
                mCellPhone = value;
                OnPropertyChanged(nameof(CellPhone));
            }
        }

        private int? mCarrier;
        [DataMember]
        [IsDbNullable]
        public int? Carrier
        {
            get { return mCarrier; }
            set
            {
                mCarrier = value;
                OnPropertyChanged(nameof(Carrier));
            }
        }

        private string mBadge;
        [DataMember]
        [IsDbNullable]
        public string Badge
        {
            get { return mBadge; }
            set
            {
                mBadge = value;
                OnPropertyChanged(nameof(Badge));
            }
        }

        /// <summary>
        /// Return the regular badge or temporary badge if the regular badge is empty.
        /// </summary>
        public string GetBadge()
        {
            // Empty and null both count as missing. With Badge empty and a temporary badge holding
            // "T1", the result is "T1". With no temporary badge, ?. yields null.
            return string.IsNullOrEmpty(Badge) ? TemporaryBadge?.Badge : Badge;
        }

        private WcfTemporaryBadge mTemporaryBadge;
        [DataMember]
        [IsDbNullable]
        public WcfTemporaryBadge TemporaryBadge
        {
            get { return mTemporaryBadge; }
            set
            {
                mTemporaryBadge = value;
                OnPropertyChanged(nameof(TemporaryBadge));
            }
        }

        private Languages? mLanguage;
        [DataMember]
        [IsDbNullable]
        public Languages? Language
        {
            get { return mLanguage; }
            set
            {
                mLanguage = value;
                OnPropertyChanged(nameof(Language));
            }
        }

        /// <summary>
        /// Call when we need to refresh the DisplayName when a part of the name changed.
        /// </summary>
        public void DisplayNameRefresh()
        {
            // The assignment goes through an auto-property that notifies nothing. The explicit
            // OnPropertyChanged is what tells bound views that the name changed.
            // EmployeeNameFormatter decides how the parts are laid out.
            DisplayName = EmployeeNameFormatter.FormatEmployeeName(FirstName, MiddleInitial, LastName, Title);
            OnPropertyChanged(nameof(DisplayName));
        }

        /// <summary>
        /// String form for this class.
        /// </summary>
        /// <returns>A string containing this class's display values.</returns>
        public override string ToString()
        {
            // Returns null when DisplayName was never set or refreshed.
            return DisplayName;
        }

        /// <summary>
        /// Returns a log string that provides the value for each property in the object.
        /// </summary>
        /// <returns>The log info.</returns>
        public string LogInfo()
        {
            // Plain strings are concatenated, so a null name or contact field shows as an empty
            // value. The nullable Language, ImageUpdated and Carrier are omitted when null. A
            // temporary badge contributes its own LogInfo nested inside this line.
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0} = {1}; ", nameof(Id), Id));
            sb.Append(string.Format("{0} = {1}; ", nameof(Deactivated), Deactivated));
            sb.Append("LastName = " + LastName + "; ");
            sb.Append("FirstName = " + FirstName + "; ");
            sb.Append("MiddleInitial = " + MiddleInitial + "; ");
            sb.Append("Title = " + Title + "; ");
            sb.Append(string.Format("{0} = {1}; ", nameof(HomeLocationId), HomeLocationId));
            sb.Append("CustomerId = " + CustomerId + "; ");
            sb.Append("UserName = " + UserName + "; ");
            if (Language.HasValue)
                sb.Append(string.Format("{0} = {1}; ", nameof(Language), (Language.Value)));
            if (ImageUpdated.HasValue)
                sb.Append(string.Format("{0} = {1}; ", nameof(ImageUpdated), ImageUpdated));
            sb.Append("Email = " + Email + "; ");
            sb.Append("CellPhone = " + CellPhone + "; ");
            if (Carrier.HasValue)
                sb.Append(string.Format("{0} = {1}; ", nameof(Carrier), Carrier.Value));
            sb.Append("Badge = " + Badge + "; ");
            if (TemporaryBadge != null)
                sb.Append("TemporaryBadge = " + TemporaryBadge.LogInfo() + "; ");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the file transfer request for this employee's image.
        /// </summary>
        /// <returns>The image file transfer request.</returns>
        public WcfFileTransferRequest GetImageFileTransferInfo()
        {
            // ImageUpdated must have a value before this is called, because Nullable.Value throws
            // InvalidOperationException on null. The employee Id goes into TypeIndex, and the
            // image time goes in as ticks.
            return new WcfFileTransferRequest
            {
                Type = FileTypes.EmployeeImage,
                TypeIndex = Id,
                TimeStampTicks = ImageUpdated.Value.Ticks
            };
        }

        /// <summary>
        /// Returns a list of all valid options for this model.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            // A multi-selection call returns an empty list. A single selection yields one jump
            // link to this employee, built from Id and HomeLocationId with -1 for the last two
            // arguments.
            List<HotLinkOption> Options = new List<HotLinkOption>();

            if(isSingleSelection)
            {
                Options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink,
                                                  HotLinkObjectTypes.Employee,
                                                  Id,
                                                  HomeLocationId,
                                                  -1,
                                                  -1));
            }


            return Options;
        }

    }
}
