/*
 * Prints barcode labels for tools on the first configured label printer and runs the prompts that
 * decide what goes on them. HandleUserPrompts chains two steps: the user picks a header field,
 * then resolves duplicate tags. Only after both steps does the caller's callback get a list of
 * tool, master tool and header text, and it can pass that list on to Print. Print checks the
 * printer and the barcode lengths before it sends anything, then sends each label as its own ZPL
 * job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Printer
{
    public static class BarcodeLabelMaker
    {
        /// <summary>
        /// Print rejects the whole batch if any barcode is longer than this many characters, so a
        /// 10-character barcode stops every label from printing.
        /// </summary>
        public const int MAX_BARCODE_CHARACTER_LENGTH = 9;

        /// <summary>
        /// Returns false when no printer has a label type, including when the list is empty,
        /// because the name is then null.
        /// </summary>
        public static bool IsPrintSupported(List<PrinterConfig> printers, out string printerName)
        {
            printerName = GetPrinterName(printers);
            return !string.IsNullOrWhiteSpace(printerName);
        }

        private static string GetPrinterName(List<PrinterConfig> printers)
        {
            // Only the first matching printer is used, even if several are label printers.
            return printers.FirstOrDefault(p => p.Type.IsLabel())?.Name;
        }

        /// <summary>
        /// A null headerData gives null, and a missing headerType gives the raw text; for example,
        /// PartNumber with "ABC" gives the part-number abbreviation, then ": ABC".
        /// </summary>
        private static string FormatHeader(FieldTypes? headerType, string headerData)
        {
            if(headerData is null)
            {
                return null;
            }
            if(!headerType.HasValue)
            {
                return headerData;
            }
            var typeDisplay =
                (
                    headerType == FieldTypes.ToolId ? GUIStrings.IdentificationAbbreviation :
                    headerType == FieldTypes.PartNumber ? GUIStrings.PartNumberAbbreviation :
                    headerType == FieldTypes.CustomerId ? GUIStrings.CustomerIdAbbreviation :
                    headerType == FieldTypes.SerialNumber ? GUIStrings.SerialNumberAbbreviation :
                    throw new NotSupportedException(headerType.ToString())
                );
            return $"{typeDisplay}: {headerData}";
        }

        /// <summary>
        /// Wraps one barcode and its header in a single-item list so both overloads share the same
        /// checks and error handling.
        /// </summary>
        public static void Print(IDisplayManagerInfo info, string barcode, FieldTypes? headerType = null, string headerData = null)
        {
            Print(info, new List<(string barcode, string headerData)>{ (barcode, headerData) }, headerType);
        }
        public static void Print
        (
            IDisplayManagerInfo info,
            List<(string barcode, string headerData)> labelData,
            FieldTypes? headerType = null
        )
        {
            // The checks and sending run inside the error handler with this location, so the
            // exceptions thrown below are reported through it.
            info.ErrorHandlerFactory.Invoke
            (
                () =>
                {
                    if(!IsPrintSupported(info.Printers, out string printerName))
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.PrinterNotConfigured, ConditionLocations.WCF_BarcodeLabelMaker));
                    }

                    // Length is checked for every label before any is sent, so a single long
                    // barcode means nothing prints.
                    if(labelData.Any(ld => ld.barcode.Length > MAX_BARCODE_CHARACTER_LENGTH))
                    {
                        throw new ToolControlValidationException
                        (
                            ConditionLocations.WCF_BarcodeLabelMaker,
                            new List<ValidationError>
                            {
                                new ValidationError
                                (
                                    -1,
                                    ValidationErrorTypes.Invalid,
                                    FieldTypes.Tag,
                                    labelData[0].barcode,
                                    $"Barcode(s) too long to print (Max = {MAX_BARCODE_CHARACTER_LENGTH}) "
                                )
                            }
                        );
                    }

                    var zpl = new ZplManager(printerName);

                    // The fields are cleared after each send so one label's text and barcode do
                    // not carry into the next.
                    foreach(var (barcode, headerData) in labelData)
                    {
                        // Labels with blank header text get only the barcode, placed at the same
                        // position as when a header is present.
                        if(!string.IsNullOrWhiteSpace(headerData))
                        {
                            zpl.AddText(25, 25, 32, FormatHeader(headerType, headerData));
                        }
                        zpl.AddBarcode(25, 75, 100, barcode);
                        // If a send fails, the rest of the labels are not sent, but labels already
                        // sent stay printed.
                        if(!zpl.SendCmdAndClearFields())
                        {
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.PrinterCommunicationError, ConditionLocations.WCF_BarcodeLabelMaker));
                        }
                    }
                },
                ConditionLocations.WCF_BarcodeLabelMaker
            );
        }

        /// <summary>
        /// The same cancelledCallback is given to both dialogs, so cancelling at either prompt ends
        /// the flow.
        /// </summary>
        public static void HandleUserPrompts
        (
            IDisplayManagerInfo info,
            List<(WcfTool tool, WcfMasterTool masterTool)> tools,
            string[] userDefinedFieldTitles,
            Action<FieldTypes?, List<(WcfTool tool, WcfMasterTool masterTool, string headerData)>> callback,
            Action cancelledCallback = null
        )
        {
            SelectAndGetToolHeaderField
            (
                info,
                tools,
                userDefinedFieldTitles,
                (fieldType, labelData) =>
                {
                    HandleDuplicateTags
                    (
                        info,
                        labelData,
                        labelsToPrint =>
                        {
                            // Exceptions from the caller's callback are caught and logged here,
                            // because it runs from a dialog button handler rather than from this
                            // method's caller.
                            BaseExceptionHelper.ExceptionCatchAndLog(() =>
                            {
                                callback(fieldType, labelsToPrint);
                            });
                        },
                        cancelledCallback
                    );
                },
                cancelledCallback
            );
        }

        private static void SelectAndGetToolHeaderField
        (
            IDisplayManagerInfo info,
            List<(WcfTool tool, WcfMasterTool masterTool)> tools,
            string[] userDefinedFieldTitles,
            Action<FieldTypes?, List<(WcfTool tool, WcfMasterTool masterTool, string headerData)>> callback,
            Action cancelledCallback = null
        )
        {
            // If any tool has no tag, no dialog is shown and part numbers are used as the header
            // at once.
            if(tools.Any(t => t.tool.Tag == null))
            {
                GetNoHeaderSelected(FieldTypes.PartNumber);
                return;
            }

            // Tool ID and part number are always offered; the options below are added only when
            // every tool has a value for them.
            var headerTypes = new List<ScreenObjectSelectorDisplay>
            {
                new ScreenObjectSelectorDisplay
                (
                    new NameId(-1, GUIStrings.ToolID),
                    _ => GetNoHeaderSelected(FieldTypes.ToolId),
                    info.ErrorHandlerFactory
                ),
                new ScreenObjectSelectorDisplay
                (
                    new NameId(-1, GUIStrings.PartNumber),
                    _ => GetNoHeaderSelected(FieldTypes.PartNumber),
                    info.ErrorHandlerFactory
                )
            };
            
            if(tools.All(t => t.tool.CustomerID != null))
            {
                headerTypes.Add
                (
                    new ScreenObjectSelectorDisplay
                    (
                        new NameId(-1, GUIStrings.CustomerId),
                        _ => GetNoHeaderSelected(FieldTypes.CustomerId),
                        info.ErrorHandlerFactory
                    )
                );
            }
            if(tools.All(t => t.tool.SerialNumber != null))
            {
                headerTypes.Add
                (
                    new ScreenObjectSelectorDisplay
                    (
                        new NameId(-1, GUIStrings.SerialNumber),
                        _ => GetNoHeaderSelected(FieldTypes.SerialNumber),
                        info.ErrorHandlerFactory
                    )
                );
            }
            // userDefinedFieldTitles needs at least two entries. A null title hides that field.
            if(userDefinedFieldTitles[0] is not null && tools.All(t => t.tool.User01 != null))
            {
                headerTypes.Add
                (
                    new ScreenObjectSelectorDisplay
                    (
                        new NameId(-1, userDefinedFieldTitles[0]),
                        _ => GetAndSendAllNoHeader((t, mt) => t.User01),
                        info.ErrorHandlerFactory
                    )
                );
            }
            if(userDefinedFieldTitles[1] is not null && tools.All(t => t.tool.User02 != null))
            {
                headerTypes.Add
                (
                    new ScreenObjectSelectorDisplay
                    (
                        new NameId(-1, userDefinedFieldTitles[1]),
                        _ => GetAndSendAllNoHeader((t, mt) => t.User02),
                        info.ErrorHandlerFactory
                    )
                );
            }

            // The callback runs only when a button is chosen, so this method returns before the
            // header choice is made.
            new DialogMultiButtonVM
            (
                info,
                $"{GUIStrings.Select}: {GUIStrings.Header}",
                headerTypes,
                true,
                cancelledCallback
            ).Launch();

            // Looks up each tool's value for the chosen field type and passes that type on, so the
            // printed header gets its abbreviation.
            void GetNoHeaderSelected(FieldTypes headerType)
            {
                GetAndSendAllNoHeader((tool, masterTool) => GetBarcode(tool, masterTool, headerType), headerType);
            }

            void GetAndSendAllNoHeader(Func<WcfTool, WcfMasterTool, string> headerDataGetter, FieldTypes? fieldType = null)
            {
                // Builds one entry per tool, in the input order, with the header text from the
                // chosen getter.
                callback(fieldType, tools.Select(t => (t.tool, t.masterTool, headerDataGetter(t.tool, t.masterTool))).ToList());
            }
        }
        /// <summary>
        /// Part number comes from the master tool, and the other field types come from the tool
        /// itself. Tool ID is turned into text.
        /// </summary>
        private static string GetBarcode(WcfTool tool, WcfMasterTool masterTool, FieldTypes headerType)
        {
            return
            (
                headerType == FieldTypes.PartNumber ? masterTool.PartNumber :
                headerType == FieldTypes.CustomerId ? tool.CustomerID :
                headerType == FieldTypes.SerialNumber ? tool.SerialNumber :
                headerType == FieldTypes.ToolId ? tool.ID.ToString() :
                throw new NotImplementedException(headerType.ToString())
            );
        }

        private static void HandleDuplicateTags
        (
            IDisplayManagerInfo info,
            List<(WcfTool tool, WcfMasterTool masterTool, string headerData)> labelData,
            Action<List<(WcfTool tool, WcfMasterTool masterTool, string headerData)>> callback,
            Action cancelledCallback = null
        )
        {
            // Tools are grouped by the tag from GetTag, and a count smaller than the list size
            // means two or more tools share a tag.
            var distinctTags = labelData.GroupBy(ld => ld.tool.GetTag(ld.masterTool)).ToList();
            // For example, three tools where two share a tag give three entries but two groups, so
            // the user is asked whether to print three labels or two.
            if(distinctTags.Count != labelData.Count)
            {
                new DialogMultiButtonVM
                (
                    info,
                    GUIStrings.PrintDuplicateToolTagPrompt,
                    new List<ScreenObjectSelectorDisplay>
                    {
                        new ScreenObjectSelectorDisplay
                        (
                            $"{GUIStrings.PrintMultipleIdenticalLabels}\n{GUIStrings.LabelCount} = {labelData.Count}",
                            () => { callback(labelData); },
                            info.ErrorHandlerFactory
                        ),
                        new ScreenObjectSelectorDisplay
                        (
                            $"{GUIStrings.PrintEachLabelOnce}\n{GUIStrings.LabelCount} = {distinctTags.Count}",
                            () => { callback(distinctTags.Select(dt => dt.First()).ToList()); },
                            info.ErrorHandlerFactory
                        ),
                        new ScreenObjectSelectorDisplay
                        (
                            GUIStrings.Cancel,
                            cancelledCallback,
                            info.ErrorHandlerFactory
                        )
                    }
                ).Launch();
            }
            else
            {
                // With no duplicate tags the list passes straight through, without a prompt.
                callback(labelData);
            }
        }
    }
}
