/*
 * Names the three key layouts an on-screen keyboard can show.
 */
namespace ToolControlGUI.Shared
{
    public enum TouchScreenKeyboardKeySets
    {
        SerialNumberEntry, FullKeyboard, TenKey
    }
}
