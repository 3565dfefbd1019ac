using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Asks, pocket by pocket, which of a set's return candidates is the tool found in an
    /// unconfirmed pocket: the pocket is outlined on the trained drawer image and each candidate is
    /// a button. The chosen candidate's tool is moved into the pocket (a pocket's own tool needs no
    /// move) and the pocket confirmed by hand. Once every pocket is answered the callback gets
    /// true; a cancel gives false.
    /// </summary>
    public class PickPocketFromReturnCandidatesVM : AbstractStandardDeviceOverlayVM
    {
        private readonly ToolDetectionMonitor.ToolConfirmSet mSet;
        private readonly IDeviceInfo mInfo;
        private readonly Action<bool> mCallback;
        private int mPocketIndex = 0;

        public PickPocketFromReturnCandidatesVM(ToolDetectionMonitor.ToolConfirmSet set, ImageSource drawerImage, IDeviceInfo info, Action<bool> callback)
            : base(GUIStrings.ReturnedToolWasNotConfirmed, info)
        {
            mSet = set;
            mInfo = info;
            mCallback = callback;
            DrawerImageSource = drawerImage;
            ShowPocket();
        }

        public ImageSource DrawerImageSource { get; }

        /// <summary>
        /// The region of the pocket being asked about, in drawer image pixels.
        /// </summary>
        public WcfRoi PocketRoi { get; private set; }

        public List<ScreenObjectSelectorDisplay> Candidates { get; private set; }

        private void ShowPocket()
        {
            ToolDetectData pocket = mSet.PocketsNeedingConfirm[mPocketIndex];
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                PocketRoi = new RoiDb(connection).GetById(pocket.ToolData.PocketInfo.ROIID);
            }
            Candidates = mSet.ReturnCandidates.Select((candidate, index) => new ScreenObjectSelectorDisplay(
                new NameId(index, candidate.DisplayName), x => OnCandidatePicked(candidate), mInfo.ErrorHandlerFactory)).ToList();
            OnPropertyChanged(nameof(PocketRoi));
            OnPropertyChanged(nameof(Candidates));
        }

        private void OnCandidatePicked(ToolDetectData candidate)
        {
            ToolDetectData pocket = mSet.PocketsNeedingConfirm[mPocketIndex];
            if (candidate != pocket)
            {
                pocket.SwapPockets(candidate);
            }
            pocket.Issued = false;
            pocket.Confirmed = true;
            pocket.ManuallyConfirmed = true;
            mSet.ReturnCandidates.Remove(candidate);

            mPocketIndex++;
            if (mPocketIndex < mSet.PocketsNeedingConfirm.Count)
            {
                ShowPocket();
            }
            else
            {
                OnFinished();
                mCallback?.Invoke(true);
            }
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(false);
        }
    }
}
