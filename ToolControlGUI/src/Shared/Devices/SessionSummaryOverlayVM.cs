/*
 * Builds the end-of-session summary overlay. On activation it announces each summary block with a
 * positive total by publishing a sound request, then runs the base activation. The base overlay
 * gets an empty title, no help key and the given timeout, and its finish callback calls the
 * optional caller callback and ignores its argument. A print-receipt command can run once when a
 * print callback is supplied, and running it finishes the overlay. Two optional side commands are
 * enabled only by a non-null label, and their callbacks decide whether to close the overlay
 * through the cancel path, which records the finish type as Timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.Devices
{
    public class SessionSummaryOverlayVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// When null, PrintReceiptCommand can never execute.
        /// </summary>
        private readonly Action mPrintReceiptCallback;
        /// <summary>
        /// Becomes true on the first print, so CanExecute reports false from then on.
        /// </summary>
        private bool mReceiptPrinted;

        /// <summary>
        /// Both callbacks default to a function returning true, so a side command with a label but
        /// no callback always closes the overlay.
        /// </summary>
        private readonly Func<bool> mOptionalLeftCommandCallback;
        private readonly Func<bool> mOptionalRightCommandCallback;

        public override bool AllowClickThrough { get; } = true;

        /// <summary>
        /// One line of the summary: a title, a total, optional breakdown counts, the two sounds
        /// that bound a range of count-specific sounds, and the format of the spoken text.
        /// </summary>
        public class SummaryBlockInfo
        {
            private string mSoundCustomFormat;
            /// <summary>
            /// The breakdown counts stay null when not given, and a null soundCustomFormat makes
            /// SoundCustomFormat fall back to the title.
            /// </summary>
            public SummaryBlockInfo(string title, SoundFiles soundOne, SoundFiles soundMore, int totalCount, int? durableCount = null, int? consumableCount = null, int? personalCount = null, string soundCustomFormat = null)
            {
                Title = title;
                SoundOne = soundOne;
                SoundMore = soundMore;
                TotalCount = totalCount;
                DurableCount = durableCount;
                ConsumableCount = consumableCount;
                PersonalCount = personalCount;
                SoundCustomFormat = soundCustomFormat;
            }
            public string Title { get; }
            public int TotalCount { get; }

            public int? DurableCount { get; }
            public int? ConsumableCount { get; }
            public int? PersonalCount { get; }

            public SoundFiles SoundOne { get; }
            public SoundFiles SoundMore { get; }

            /// <summary>
            /// Falls back to the title plus a count placeholder. For example, Title "Returned"
            /// gives "Returned {0}", which PlaySummaryDetail formats with a total of 3 into
            /// "Returned 3".
            /// </summary>
            public string SoundCustomFormat
            {
                get { return mSoundCustomFormat ?? Title + " {0}"; }
                set { mSoundCustomFormat = value; }
            }
        }
        /// <summary>
        /// Filled once by the constructor; its order is the order in which Activate announces the
        /// blocks.
        /// </summary>
        public List<SummaryBlockInfo> SummaryBlocks { get;} = new List<SummaryBlockInfo>();

        /// <summary>
        /// List.AddRange throws ArgumentNullException when blocks is null. The callback passed to
        /// the base ignores the value it receives.
        /// </summary>
        public SessionSummaryOverlayVM(List<SummaryBlockInfo> blocks, IDisplayManagerInfo info, int statusChangeCount = 0, int maintenanceChangeCount = 0, int timeoutSeconds = 5, Action callback = null, Action printReceiptCallback = null,
                                       string optionalLeftCommandLabel = null, Func<bool> optionalLeftCommandCallback = null, string optionalRightCommandLabel = null, Func<bool> optionalRightCommandCallback = null) :
            base(string.Empty, info, HelpMenuKey.Undefined, false, timeoutSeconds, false, x => callback?.Invoke())
        {
            mPrintReceiptCallback = printReceiptCallback;

            SummaryBlocks.AddRange(blocks);
            StatusChangeCount = statusChangeCount;
            MaintenanceChangeCount = maintenanceChangeCount;

            // The CanExecute delegates read the fields each time they are queried, so the print
            // command is disabled as soon as mReceiptPrinted changes.
            PrintReceiptCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.DI_V2_SessionSummaryOverlay_Print, HandlerType.DisplayOverlay_Background, true) {CanExecuteDelegate = x => PrintReceiptCommandCanExecute(), ExecuteDelegate = x => PrintReceiptCommandExecute()};

            OptionalLeftCommandLabel = optionalLeftCommandLabel;
            // The default stands in for a missing callback, so OptionalLeftCommandExecute can
            // always call it without a null check.
            mOptionalLeftCommandCallback = optionalLeftCommandCallback ?? (() => true);
            OptionalLeftCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.DI_V2_OptionalLeftCommand_SessionSummary, HandlerType.DisplayOverlay_Background, true) {CanExecuteDelegate = x => OptionalLeftCommandCanExecute(), ExecuteDelegate = x => OptionalLeftCommandExecute()};

            OptionalRightCommandLabel = optionalRightCommandLabel;
            mOptionalRightCommandCallback = optionalRightCommandCallback ?? (() => true);
            OptionalRightCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.DI_V2_OptionalRightCommand_SessionSummary, HandlerType.DisplayOverlay_Background, true) {CanExecuteDelegate = x => OptionalRightCommandCanExecute(), ExecuteDelegate = x => OptionalRightCommandExecute()};
        }

        /// <summary>
        /// Requires both a print callback and no earlier print.
        /// </summary>
        private bool PrintReceiptCommandCanExecute()
        {
            return (mPrintReceiptCallback != null) && !mReceiptPrinted;
        }

        /// <summary>
        /// The flag is set before the callback runs, so the command reads as disabled even if the
        /// callback throws. OnFinished then closes the overlay after printing.
        /// </summary>
        private void PrintReceiptCommandExecute()
        {
            mReceiptPrinted = true;
            mPrintReceiptCallback?.Invoke();
            OnFinished();
        }

        public ICommand PrintReceiptCommand { get; }

        public ICommand OptionalLeftCommand { get; }
        public string OptionalLeftCommandLabel { get; }

        /// <summary>
        /// Only a null label disables the command; an empty string still enables it.
        /// </summary>
        private bool OptionalLeftCommandCanExecute()
        {
            return OptionalLeftCommandLabel != null;
        }
        /// <summary>
        /// If the callback returns true, the overlay closes with finish type Timeout; if it returns
        /// false, the overlay stays open.
        /// </summary>
        private void OptionalLeftCommandExecute()
        {
            if (mOptionalLeftCommandCallback())
            {
                CancelCommandExecute();
            }
        }

        public ICommand OptionalRightCommand { get; }
        public string OptionalRightCommandLabel { get; }

        private bool OptionalRightCommandCanExecute()
        {
            return OptionalRightCommandLabel != null;
        }
        private void OptionalRightCommandExecute()
        {
            if (mOptionalRightCommandCallback())
            {
                CancelCommandExecute();
            }
        }

        public int StatusChangeCount { get; }
        public int MaintenanceChangeCount { get; }

        /// <summary>
        /// Blocks with a total of zero or less are skipped. The sounds are requested in list order
        /// before base activation runs.
        /// </summary>
        public override void Activate()
        {
            SummaryBlocks.ForEach(sb =>
                                  {
                                      if (sb.TotalCount > 0)
                                      {
                                          PlaySummaryDetail(sb.SoundCustomFormat, sb.TotalCount, sb.SoundOne, sb.SoundMore);
                                      }
                                  });

            base.Activate();
        }

        /// <summary>
        /// Used by both side commands and the base cancel path, so each of them finishes with
        /// FinishType Timeout.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            FinishType = OverlayFinishTypes.Timeout;
            OnFinished();
        }

        /// <summary>
        /// Activate only calls this with num of at least 1, so the offset from soundOne is never
        /// negative, and num 1 always selects soundOne itself.
        /// </summary>
        private void PlaySummaryDetail(string soundFormat, int num, SoundFiles soundOne, SoundFiles soundMore)
        {
            // Picks the sound by enum offset: soundOne plus (num - 1), but never beyond soundMore.
            // For example, with soundOne at 10, soundMore at 12 and num 2, the result is min(11,
            // 12) = 11. This relies on the enum values of SoundFiles being laid out in that order.
            SoundFiles sound = (SoundFiles) Math.Min((int) soundOne + num - 1, (int) soundMore);
            // The spoken text is soundFormat with num filled in, and the sound is published to
            // play once.
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(sound, string.Format(soundFormat, num), SoundInfo.PlayOptions.Once));
        }
    }
}
