/*
 * Overlay view model for editing one CustomTextVM in place. Its DoneCommand can always execute; it
 * rewrites the text's DisplayName from its composed result and then calls OnFinished.
 */
using System.Windows.Controls;
using ToolControlGUI.Shared;

namespace ToolControlGUI.CustomText
{
    public class CustomTextOverlayVM : AbstractOverlayVM
    {
        public CustomTextVM CustomText { get; }

        public CustomTextOverlayVM(IDisplayManagerInfo info, CustomTextVM customText) : base(info, 0, null)
        {
            this.CustomText = customText;
            DoneCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.CustomField_OK, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x =>
                {
                    Answered();
                }
            };
        }

        public System.Windows.Input.ICommand DoneCommand { get; }

        private void Answered()
        {
            // Rebuilding DisplayName from GetResult keeps it in step with the language fields when
            // Localized is true.
            CustomText.DisplayName = CustomText.GetResult().ToString();
            OnFinished();
        }
    }
}
