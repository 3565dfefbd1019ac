using System;
using System.Windows.Input;
using Common;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    /// <summary>
    /// One button of a choice list: a screen object with the command its button runs. The command
    /// is handed this display as its parameter; a callback given instead of a command receives
    /// this display (its Id and DisplayName are the screen object's). With an error handler factory
    /// the callback runs through it, as an AdvancedCommand does.
    /// </summary>
    public class ScreenObjectSelectorDisplay : NotifyPropertyChangedBase, IScreenObject
    {
        /// <param name="engOnly">The button is shown only in engineering mode.</param>
        /// <param name="desc">The group the button is shown in.</param>
        /// <param name="help">The button's help text.</param>
        /// <param name="content">Text shown on the button when hasName is set.</param>
        /// <param name="focusContent">Text shown while the button has the focus.</param>
        public ScreenObjectSelectorDisplay(IScreenObject screenObject, ICommand command, IErrorHandlerFactory errorHandlerFactory = null, bool engOnly = false,
            string desc = null, string help = null, string content = null, string focusContent = null, bool hasName = false)
        {
            ScreenObject = screenObject;
            Command = command;
            EngOnly = engOnly;
            Grouping = desc;
            Help = help;
            Content = content;
            FocusContent = focusContent;
            HasName = hasName;
        }

        /// <param name="background">The button's colour, as a colour name or #code.</param>
        /// <param name="hasName">The button shows its name.</param>
        public ScreenObjectSelectorDisplay(IScreenObject screenObject, Action<IScreenObject> callback, IErrorHandlerFactory errorHandlerFactory = null,
            string background = null, bool hasName = false)
            : this(screenObject, (ICommand)null, errorHandlerFactory, hasName: hasName)
        {
            Background = background;
            Command = MakeCommand(errorHandlerFactory, x => callback?.Invoke(this));
        }

        /// <summary>
        /// A button with only a text, whose callback takes nothing.
        /// </summary>
        public ScreenObjectSelectorDisplay(string displayName, Action callback, IErrorHandlerFactory errorHandlerFactory = null)
            : this(new NameId(-1, displayName), x => callback?.Invoke(), errorHandlerFactory)
        {
        }

        private bool mIsVisible = true;

        private static ICommand MakeCommand(IErrorHandlerFactory errorHandlerFactory, Action<object> execute)
        {
            SimpleCommand command = errorHandlerFactory == null
                ? new SimpleCommand()
                : new AdvancedCommand(errorHandlerFactory, ConditionLocations.DisplayOverlay_Background);
            command.CanExecuteDelegate = x => true;
            command.ExecuteDelegate = execute;
            return command;
        }

        public IScreenObject ScreenObject { get; }

        public int Id => ScreenObject.Id;

        public string DisplayName => ScreenObject.DisplayName;

        public ICommand Command { get; private set; }

        public string Background { get; }

        public bool EngOnly { get; }

        public string Grouping { get; }

        public string Help { get; }

        public string Content { get; }

        public string FocusContent { get; }

        public bool HasName { get; }

        public bool IsVisible
        {
            get => mIsVisible;
            set
            {
                mIsVisible = value;
                OnPropertyChanged();
            }
        }
    }
}
