/*
 * Shows an overlay where the user picks which retraining steps to run for one drawer, then reports
 * the choice to a callback as DrawerRetrainModes flags. The overlay publishes itself as soon as it
 * is constructed. Checking FullTraining also checks the other three options. Finish is enabled
 * once any option is checked. Cancel reports None.
 */
using System;
using System.Runtime.CompilerServices;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Shared;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class DrawerRetrainOptionsSelectVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Called with the chosen modes and the drawer number on both finish and cancel; if it is
        /// null, nothing is reported.
        /// </summary>
        private readonly Action<DrawerRetrainSelectorMenuVM.DrawerRetrainModes, int> mCallback;
        private readonly int mDrawerNumber;
        private bool mFullTraining = false;
        private bool mTrainAbsent = false;
        private bool mTrainPresent = false;
        private bool mUpdateTrainingImage = false;

        public DrawerRetrainOptionsSelectVM(int drawerNumber, IDeviceInfo info, Action<DrawerRetrainSelectorMenuVM.DrawerRetrainModes, int> callback)
            : base($"Select options for retraining drawer {drawerNumber}", info)
        {
            mCallback = callback;
            mDrawerNumber = drawerNumber;
            // The overlay shows itself here, so callers need not keep a reference to it.
            info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }

        public bool FullTraining
        {
            get { return mFullTraining; }
            set
            {
                mFullTraining = value;
                // Only checking the box cascades to the other options; unchecking FullTraining
                // leaves them as they were.
                if (value)
                {
                    TrainAbsent = true;
                    TrainPresent = true;
                    UpdateTrainingImage = true;
                }
                OnPropertyChanged("FullTraining");
            }
        }

        public bool TrainAbsent
        {
            get { return mTrainAbsent; }
            set
            {
                mTrainAbsent = value;
                OnPropertyChanged("TrainAbsent");
            }
        }

        public bool TrainPresent
        {
            get { return mTrainPresent; }
            set
            {
                mTrainPresent = value;
                OnPropertyChanged("TrainPresent");
            }
        }

        public bool UpdateTrainingImage
        {
            get { return mUpdateTrainingImage; }
            set
            {
                mUpdateTrainingImage = value;
                OnPropertyChanged("UpdateTrainingImage");
            }
        }

        protected override bool FinishCommandCanExecute()
        {
            // Finish stays disabled until at least one option is checked.
            return (FullTraining || TrainAbsent || TrainPresent || UpdateTrainingImage);
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            // None tells the receiver that the user cancelled.
            mCallback?.Invoke(DrawerRetrainSelectorMenuVM.DrawerRetrainModes.None, mDrawerNumber);
        }

        protected override void FinishCommandExecute()
        {
            var selectedMode = DrawerRetrainSelectorMenuVM.DrawerRetrainModes.None;
            // FullTraining takes priority and the result is Cameras (16) alone; without it, Absent
            // plus TrainingImage gives 2 | 8 = 10.
            if (FullTraining)
            {
                selectedMode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.Cameras;  // Includes absent and present
            }
            else 
            { 
                if (TrainAbsent) { selectedMode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.Absent; }
                if (TrainPresent) { selectedMode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.Present; }
                if (UpdateTrainingImage) { selectedMode |= DrawerRetrainSelectorMenuVM.DrawerRetrainModes.TrainingImage; }
            }
            
            // The base finish runs first, so the callback acts after this overlay's own finish
            // handling.
            base.FinishCommandExecute();
            mCallback?.Invoke(selectedMode, mDrawerNumber);
        }
    }
}
