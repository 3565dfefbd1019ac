/*
 * Declares an overlay contract whose content view model is exposed only as object.
 */
namespace ToolControlGUI.Shared {
    public interface IStandardOverlay {
        object ContentVM { get; }
    }
}
