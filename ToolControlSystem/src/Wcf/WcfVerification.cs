/*
 * Holds a serializable data-contract record for a verification step: its identity, text, optional
 * custom text, image and sound update times, and a dual-user flag. Name, Description, ImageUpdated
 * and DualUserVerify raise change notifications through the base class, while Id, CustomText and
 * SoundUpdated do not. LogInfo flattens the state into one semicolon-separated line, and
 * GetImageFileTransferInfo builds an image transfer request from Id and the image timestamp.
 */
namespace ToolControlSystem.Wcf
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;
    using Common;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Interfaces;

    [DataContract]
    [Serializable]
    public class WcfVerification : NotifyPropertyChangedBase, ILoggable, IScreenObject, 
                                   I_IdObject, IImagePusherInfo
    {
        #region Properties

        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        private string mName;
        [DataMember]
        public string Name
        {
            get => mName;
            set { mName = value; OnPropertyChanged("Name"); }
        }

        private string mDescription;
        [DataMember]
        public string Description
        {
            get => mDescription;
            set { mDescription = value; OnPropertyChanged("Description"); }
        }

        [DataMember]
        public WcfCustomText CustomText { get; set; }

        private DateTime? mImageUpdated;
        [DataMember]
        public DateTime? ImageUpdated
        {
            get => mImageUpdated;
            set { mImageUpdated = value; OnPropertyChanged("ImageUpdated"); }
        }

        [DataMember]
        public DateTime? SoundUpdated { get; set; }

        private bool mDualUserVerify;
        [DataMember]
        public bool DualUserVerify
        {
            get => mDualUserVerify;
            set { mDualUserVerify = value; OnPropertyChanged("DualUserVerify"); }
        }

        /// <summary>
        /// Name's setter raises only "Name", so bindings to DisplayName get no change notification
        /// of their own.
        /// </summary>
        public string DisplayName => Name;

        #endregion // Properties

        #region Methods

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("{0} = {1}; ", nameof(Id), Id));
            sb.Append("Name = " + Name + "; ");
            sb.Append("Description = " + Description + "; ");
            sb.Append(string.Format("{0} = {1}; ", nameof(DualUserVerify), DualUserVerify));

            // The optional parts are appended only when present, so with no custom text and no
            // times the result is "Id = 5; Name = X; Description = ; DualUserVerify = False; ",
            // since concatenating a null string yields empty text.
            if (CustomText != null)
                sb.Append("CustomText = " + CustomText.LogInfo() + "; ");

            if (ImageUpdated.HasValue)
                sb.Append("ImageUpdated = " + ImageUpdated.ToString() + "; ");

            if (SoundUpdated.HasValue)
                sb.Append("SoundUpdated = " + SoundUpdated.ToString() + "; ");

            return sb.ToString();
        }

        /// <summary>
        /// ImageUpdated.Value throws InvalidOperationException when ImageUpdated is null, so call
        /// this only after an image time is set.
        /// </summary>
        public WcfFileTransferRequest GetImageFileTransferInfo()
        {
            return new WcfFileTransferRequest()
            {
                Type = FileTypes.VerificationImage,
                TypeIndex = Id,
                TimeStampTicks = ImageUpdated.Value.Ticks,
            };
        }

        #endregion // Methods
    }
}
