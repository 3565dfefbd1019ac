/*
 * Id-card view model for one verification: it holds the current WcfVerification, raises change
 * notification when it is replaced, and derives the display name, sub-name and full image from it,
 * with a fixed application resource as the mini image. ChangeSelection loads the verification by
 * primary key over a newly opened connection, and CreateNew sets a blank one.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationIdCardVM : AbstractIdCard
    {
        private WcfVerification mVerification;
        public WcfVerification Verification
        {
            get { return mVerification; }
            set
            {
                mVerification = value;
                OnPropertyChanged(nameof(Verification));
            }
        }

        public VerificationIdCardVM(IDisplayManagerInfo info)
            : base(info)
        { }

        /// <summary>
        /// Null-conditional, so with no verification loaded the display name is null; SubName below
        /// behaves the same way.
        /// </summary>
        public override string DisplayName => mVerification?.DisplayName;

        // Override this so shown on selection of Verification editor.
        public override string SubName => mVerification?.Description;

        protected override ImageSource GetImage()
        {
            return new VerificationImageGetter(Verification, mInfo.StreamInterface).ImageSource;
        }

        protected override ImageSource GetMiniImage()
        {
            // The as cast yields null if the resource is not a BitmapImage.
            return Application.Current.FindResource("Verification_Image") as BitmapImage;
        }
        protected override void ChangeSelection(int id)
        {
            // The connection is disposed when the using block ends, after the getter has returned
            // the verification.
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                Verification = new WcfVerificationGetter(dbConnection).GetByPrimaryKey(id);
            }
        }

        protected override void CreateNew(int homeLocationId)
        {
            Verification = new WcfVerification();
        }
    }
}
