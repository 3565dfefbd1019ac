/*
 * Edits the two tool display format strings, primary and details, each through a
 * FormattingEditorDisplay that offers either free text or a simple mode of chained field picks.
 * Simple items rebuild the text as braced field references joined by a semicolon and space. Loaded
 * text is split back into items only when it has exactly that shape; otherwise the display stays
 * in advanced mode. User edits set the base IsChanged flag through a callback, while loading from
 * the database does not, and incoming parameter updates are acted on only when they carry
 * formatting values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    public class ToolDisplayFormattingEditorVM : AbstractServiceParametersEditorVM
    {
        /// <summary>
        /// Primary formatting offers one simple item and details three; FormattingEditorDisplay
        /// caps either at three.
        /// </summary>
        public const int PRIMARY_FORMATTING_DISPLAY_MAX_SIMPLE_ITEMS = 1;
        public const int DETAILS_FORMATTING_DISPLAY_MAX_SIMPLE_ITEMS = 3;

        protected override Permissions CanEditPermission
            => Permissions.EditDisplayFormatting;

        internal ToolDisplayFormattingEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback)
            : base(info, isChangedCallback)
        {
            // Both displays share one choice list built from the master tool user-defined fields;
            // its first entry becomes the default pick for new simple items, so the list must not
            // be empty.
            var fieldChoices = ToolDisplayFormatting.GetFieldChoices(info.UserDefinedFieldCache.GetUserDefinedFieldCache(UserDefinedFieldTargets.MasterTool));
            PrimaryFormattingDisplay = new FormattingEditorDisplay(info, GUIStrings.Primary, GUIStrings.ToolDisplayFormattingPrimaryExplanation,
                PRIMARY_FORMATTING_DISPLAY_MAX_SIMPLE_ITEMS, fieldChoices, ToolDisplayFormatting.GetPrimaryFormattingDefault(), () => { IsChanged = true; });
            DetailsFormattingDisplay = new FormattingEditorDisplay(info, GUIStrings.Details, GUIStrings.ToolDisplayFormattingDetailsExplanation,
                DETAILS_FORMATTING_DISPLAY_MAX_SIMPLE_ITEMS, fieldChoices, ToolDisplayFormatting.GetDetailsFormattingDefault(), () => { IsChanged = true; });
            // Called here rather than in the base constructor because it needs both displays to
            // exist.
            RefreshDisplay();
        }

        public FormattingEditorDisplay PrimaryFormattingDisplay { get; }
        public FormattingEditorDisplay DetailsFormattingDisplay { get; }

        protected override void OnSettingsUpdate(WcfServiceParameters update)
        {
            // A null field means the update did not touch that formatting, so unrelated parameter
            // changes do not reload this view.
            if (update.ToolDisplayFormattingPrimary != null || update.ToolDisplayFormattingDetails != null)
            {
                base.OnSettingsUpdate(update);
            }
        }

        /// <summary>
        /// A matching update reloads even over local edits, after telling the user they are lost.
        /// </summary>
        protected override bool DiscardUserEditsOnUpdate => true;

        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            PrimaryFormattingDisplay.Update(serviceParams.ToolDisplayFormattingPrimary);
            DetailsFormattingDisplay.Update(serviceParams.ToolDisplayFormattingDetails);
        }

        protected override WcfServiceParameters GetUpdate()
        {
            // Only the two formatting fields are set; other parameters keep their defaults in the
            // object sent.
            return new WcfServiceParameters
            {
                ToolDisplayFormattingPrimary = PrimaryFormattingDisplay.AdvancedFormatting,
                ToolDisplayFormattingDetails = DetailsFormattingDisplay.AdvancedFormatting
            };
        }

        public class FormattingEditorDisplay : Common.NotifyPropertyChangedBase
        {
            private readonly int mMaxSimpleItems;
            private readonly string mFormattingDefault;
            private readonly Action mIsChangedCallback;

            public string FormattingTitle { get; }
            public string FormattingExplanation { get; }
            public List<ToolDisplayFormatting.FieldChoice> FieldChoices { get; }

            private string mAdvancedFormatting;
            /// <summary>
            /// Serialises rebuilding of the text, since simple item changes call
            /// UpdateAdvancedFormatting from background tasks.
            /// </summary>
            private readonly object mUpdateAdvancedFormattingLock = new object();

            private bool mAdvancedMode;

            private readonly List<SimpleFormattingItem> mSimpleFormattingItems;
            private const string SIMPLE_FORMATTING_DELIMITER = "; ";

            public FormattingEditorDisplay(IDisplayManagerInfo info, string formattingTitle, string formattingExplanation, int maxSimpleItems, List<ToolDisplayFormatting.FieldChoice> fieldChoices,
                string formattingDefault, Action isChangedCallback)
            {
                FormattingTitle = formattingTitle;
                FormattingExplanation = formattingExplanation;
                // Clamped to three because only three SimpleFormatting_* properties expose items.
                mMaxSimpleItems = Math.Min(3, maxSimpleItems);
                FieldChoices = fieldChoices;
                mFormattingDefault = formattingDefault;
                mIsChangedCallback = isChangedCallback;

                // The tooltip starts with the literal characters \n, listed as a new line, then
                // one line per field in the form {Reference} - DisplayName.
                AdvancedFormattingToolTip = "\\n - New Line" + Environment.NewLine + string.Join(Environment.NewLine, fieldChoices.Select(c => "{" + c.Reference + "} - " + c.DisplayName));

                // The add and clear conditions read mSimpleFormattingItems lazily, so they work
                // only after this assignment. Index 0 can never be added or cleared by command;
                // item i can be added when item i-1 is set, and cleared when it is the last item
                // or item i+1 is empty, which keeps filled items at the front. With three items,
                // clearing the middle one is blocked while the third is set.
                mSimpleFormattingItems = Enumerable.Range(0, mMaxSimpleItems)
                    .Select(idx => new SimpleFormattingItem(info, UpdateAdvancedFormatting, FieldChoices[0], () => idx > 0 && mSimpleFormattingItems[idx - 1].SimpleFormatting != null,
                    () => idx > 0 && (mMaxSimpleItems == idx + 1 || mSimpleFormattingItems[idx + 1].SimpleFormatting == null))).ToList();

                RestoreDefaultCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayOverlay_RestoreDefault, HandlerType.DisplayOverlay_Background, true)
                {
                    CanExecuteDelegate = _ => true,
                    ExecuteDelegate = _ => RestoreDefaultCommandExecute()
                };
                SimpleModeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayOverlay_SimpleMode, HandlerType.DisplayOverlay_Background, true)
                {
                    CanExecuteDelegate = _ => SimpleModeCommandCanExecute(),
                    ExecuteDelegate = _ => SimpleModeCommandExecute()
                };
                AdvancedModeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayOverlay_AdvancedMode, HandlerType.DisplayOverlay_Background, true)
                {
                    CanExecuteDelegate = _ => !AdvancedMode,
                    ExecuteDelegate = _ => AdvancedModeCommandExecute()
                };
            }

            /// <summary>
            /// Writes the backing field directly so loading from the database does not raise the
            /// change callback, then re-derives the simple items.
            /// </summary>
            public void Update(string displayFormatting)
            {
                mAdvancedFormatting = displayFormatting;
                OnPropertyChanged(nameof(AdvancedFormatting));
                RefreshDisplay();
            }

            private void RefreshDisplay()
            {
                RefreshSimpleFormatting();
            }

            public ICommand RestoreDefaultCommand { get; }

            private void RestoreDefaultCommandExecute()
            {
                // Goes through the setter, so restoring counts as a user edit when the text
                // differs.
                AdvancedFormatting = mFormattingDefault;
                RefreshDisplay();
            }

            public string AdvancedFormatting
            {
                get => mAdvancedFormatting;
                set
                {
                    // Unchanged text neither marks the view changed nor raises a notification.
                    if (mAdvancedFormatting != value)
                    {
                        mAdvancedFormatting = value;
                        mIsChangedCallback?.Invoke();
                        OnPropertyChanged();
                    }
                }
            }
            public string AdvancedFormattingToolTip { get; }

            private void UpdateAdvancedFormatting()
            {
                lock (mUpdateAdvancedFormattingLock)
                {
                    // Example: items A, B and an empty third give {A}; {B}, which
                    // GetSimpleFormattings can split back into the same two items.
                    AdvancedFormatting = string.Join(SIMPLE_FORMATTING_DELIMITER,
                        mSimpleFormattingItems.Select(item => item?.SimpleFormatting).Where(f => f != null).Select(f => "{" + f.Reference + "}"));
                }
            }

            public bool AdvancedMode
            {
                get => mAdvancedMode;
                set
                {
                    if (mAdvancedMode != value)
                    {
                        mAdvancedMode = value;
                        OnPropertyChanged();
                    }
                }
            }
            public ICommand AdvancedModeCommand { get; }
            private void AdvancedModeCommandExecute() { AdvancedMode = true; }
            public ICommand SimpleModeCommand { get; }
            /// <summary>
            /// Simple mode is offered only while in advanced mode and only when the current text
            /// can be shown as simple items.
            /// </summary>
            private bool SimpleModeCommandCanExecute() { return AdvancedMode && GetSimpleFormattings(mAdvancedFormatting) != null; }
            private void SimpleModeCommandExecute() { RefreshSimpleFormatting(); }

            public SimpleFormattingItem SimpleFormatting_First => mSimpleFormattingItems[0];
            /// <summary>
            /// Second and third are null when fewer items were built, as for primary formatting
            /// with its single item.
            /// </summary>
            public SimpleFormattingItem SimpleFormatting_Second => mSimpleFormattingItems.Skip(1).FirstOrDefault();
            public SimpleFormattingItem SimpleFormatting_Third => mSimpleFormattingItems.Skip(2).FirstOrDefault();

            private void RefreshSimpleFormatting()
            {
                // When the text parses, item i gets the i-th field and later items are emptied;
                // otherwise the editor falls back to advanced mode.
                var simpleFormattings = GetSimpleFormattings(mAdvancedFormatting);
                if (simpleFormattings != null)
                {
                    for (int i = 0; i < mSimpleFormattingItems.Count; ++i)
                    {
                        // SimpleFormattingUpdate skips the change callback, so filling items from
                        // loaded text is not counted as an edit.
                        mSimpleFormattingItems[i].SimpleFormattingUpdate(simpleFormattings.Count > i ? simpleFormattings[i] : null);
                    }
                    AdvancedMode = false;
                }
                else
                {
                    AdvancedMode = true;
                }
            }

            private List<ToolDisplayFormatting.FieldChoice> GetSimpleFormattings(string formatting)
            {
                var formatItems = ToolDisplayFormatting.GetFormatItems(mAdvancedFormatting).ToList();
                // The text qualifies only with between one and mMaxSimpleItems references.
                if (formatItems.Count > mMaxSimpleItems || formatItems.Count == 0)
                {
                    return null;
                }

                // The text must consist of exactly those references, each in braces, separated by
                // a semicolon and space. Example: if the references are A and B, then {A}, {B}
                // splits into one piece against two references, so null is returned.
                var providedFormatItems = formatting.Split(new string[] { SIMPLE_FORMATTING_DELIMITER }, StringSplitOptions.None);
                if (providedFormatItems.Length != formatItems.Count || formatItems.Zip(providedFormatItems, (item, format) => (item, format)).Any(x => x.format != "{" + x.item + "}"))
                {
                    return null;
                }
                // A reference not found among FieldChoices becomes a null entry, which empties
                // that simple item.
                return formatItems.Select(item => FieldChoices.FirstOrDefault(fc => fc.Reference == item)).ToList();
            }

            public class SimpleFormattingItem : Common.NotifyPropertyChangedBase
            {
                /// <summary>
                /// Invoked after each user change to rebuild the owning display's text.
                /// </summary>
                private Action mChangedCallback;

                public SimpleFormattingItem(IDisplayManagerInfo info, Action changedCallback, ToolDisplayFormatting.FieldChoice defaultChoice, Func<bool> allowAdd, Func<bool> allowClear)
                {
                    mChangedCallback = changedCallback;
                    SimpleFormattingAddCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayOverlay_SimpleAdd, HandlerType.DisplayOverlay_Background, true)
                    {
                        CanExecuteDelegate = _ => allowAdd() && SimpleFormatting == null,
                        ExecuteDelegate = _ => SimpleFormatting = defaultChoice
                    };
                    SimpleFormattingClearCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayOverlay_SimpleClear, HandlerType.DisplayOverlay_Background, true)
                    {
                        CanExecuteDelegate = _ => allowClear() && SimpleFormatting != null,
                        ExecuteDelegate = _ => SimpleFormatting = null
                    };
                }

                public ICommand SimpleFormattingAddCommand { get; }
                public ICommand SimpleFormattingClearCommand { get; }

                private ToolDisplayFormatting.FieldChoice mSimpleFormatting;
                public ToolDisplayFormatting.FieldChoice SimpleFormatting
                {
                    get => mSimpleFormatting;
                    set
                    {
                        if (mSimpleFormatting != value)
                        {
                            SimpleFormattingUpdate(value);
                            // The value and its notification apply at once, but the text rebuild
                            // runs as a background task, so the text briefly lags behind the
                            // items.
                            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                            {
                                // slightly delay notification in case the user is changing multiple sub-formatting items quickly
                                mChangedCallback?.Invoke();
                            });
                        }
                    }
                }
                /// <summary>
                /// Sets the choice without the change callback; RefreshSimpleFormatting uses this
                /// when loading text, so loading is not counted as an edit.
                /// </summary>
                public void SimpleFormattingUpdate(ToolDisplayFormatting.FieldChoice choice)
                {
                    mSimpleFormatting = choice;
                    OnPropertyChanged(nameof(SimpleFormatting));
                    // The add and clear conditions of neighbouring items read this value, so
                    // command availability is refreshed after every change.
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }
    }
}
