/*
 * Base for diagnostics menu screens that list DiagnosticTestMonitor entries. ProcessActive gates
 * the menu options and Cancel, and Finish also needs Successful to be set by the derived class.
 * Each change of ProcessActive asks the command system to re-evaluate CanExecute, so the buttons
 * update at once.
 */
using ToolControlGUI.Shared;
using ToolControlSystem;

namespace ToolControlGUI.Diagnostics
{
    public abstract class AbstractDiagnosticsVM : AbstractMenuVM
    {
        public ObservableCollectionRange<DiagnosticTestMonitor> TestItems { get; }
            = new ObservableCollectionRange<DiagnosticTestMonitor>();
        /// <summary>
        /// Null unless an override was given; it is passed as-is to IdAndTimeStamp.
        /// </summary>
        protected readonly string mSystemIdentifier;
        private bool mProcessActive;
        protected bool Successful;
        
        protected AbstractDiagnosticsVM(string title, IDisplayManagerInfo info, string systemIdentifierOverride = null) 
            : base(info, title)
        {
            mSystemIdentifier = systemIdentifierOverride;
        }

        public string TestInfo { get; private set; }

        /// <summary>
        /// Call this when a new run starts so the header shows a fresh identifier and time stamp.
        /// </summary>
        protected void UpdateTestInfo()
        {
            TestInfo = Info.IdAndTimeStamp(true, mSystemIdentifier);
            OnPropertyChanged(nameof(TestInfo));
        }

        protected override bool MenuOptionSelectCommandCanExecute(IMenuButtonProvider option)
        {
            return !ProcessActive;
        }

        protected override bool CancelCommandCanExecute()
        {
            return !ProcessActive;
        }

        protected override bool FinishCommandCanExecute()
        {
            return !ProcessActive && Successful;
        }

        public bool ProcessActive
        {
            get { return mProcessActive; }
            set
            {
                mProcessActive = value;
                OnPropertyChanged(nameof(ProcessActive));
                ThreadHelper.RefreshCommandCanExecute();
            }
        }

        protected void AddTestItem(DiagnosticTestMonitor testItem)
        {
            // Null entries are skipped, so callers can pass a factory result without checking it.
            if (testItem == null) { return; }
            TestItems.Add(testItem, false);
        }

        protected void ClearTestItems()
        {
            TestItems.Clear();
        }
    }
}
