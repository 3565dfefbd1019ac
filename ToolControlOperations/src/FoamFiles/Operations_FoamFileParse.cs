/*
 * Declares the conditions a foam file parse can report and the kinds of foam object it can
 * produce.
 */
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace ToolControlOperations.FoamFiles
{
    #region FoamFileParseConditions

    public enum FoamFileParseConditionTypes
    {
        MissingToken,
        ParsingError,
        InvalidWindow,
        RunCodeExceedsWindow,
        RunCodeParsingError,
        DuplicatePositionCode,
        ParentIdNotAPallet,
        WindowExceedsAuditImage,
        DuplicateToken,
        PalletContainsNoChildren,
        InsidePalletButNotChild,
        ChildOutsidePallet,
        NoDescription,
    }
    #endregion

    #region FoamObject

    public enum FoamObjectTypes
    {
        Silhouette = 0,
        Pallet = 1,
        /// <summary>
        /// These take 2, 3 and 4 by following Pallet = 1, which keeps them clear of Error = 5;
        /// adding a member here would push one onto 5.
        /// </summary>
        Notch, Channel, Hole,
        Error = 5,
    }
    #endregion

}
