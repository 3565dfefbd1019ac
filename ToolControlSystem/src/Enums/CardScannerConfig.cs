/*
 * Lists the two card scanner configurations: All and SdkDisabled.
 */
namespace ToolControlSystem.Enums;

public enum CardScannerConfig
{
    All,
    SdkDisabled
}
