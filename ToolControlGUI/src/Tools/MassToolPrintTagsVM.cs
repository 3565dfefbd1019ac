/*
 * Prints barcode tags for a batch of tools through the shared mass-edit flow. For each target,
 * ConstructMassEditItem loads the tool and its master tool and wraps them in an item that is
 * flagged unsupported when the tool has no tag or the tag is too long.
 * PerformAdditionalProcessingToListOfUpdates then passes the valid items to BarcodeLabelMaker's
 * prompts and blocks until a callback answers. On confirmation it swaps those items for the
 * returned label data and stores the chosen field type in mFieldType. SendUpdate reads mFieldType
 * as the print header, so it only gets the chosen header if the prompt step ran first.
 */
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Printer;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ToolControlGUI.Tools
{
    public class MassToolPrintTagsVM : AbstractMassToolEditVM
    {
        private WcfToolGetter mToolGetter;
        private WcfMasterToolGetter mMasterToolGetter;
        private FieldTypes? mFieldType;

        public MassToolPrintTagsVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
            : base(editRequest, info, localDeviceId)
        {
        }

        /// <summary>
        /// Builds the same hot-link entry the menu would use for these IDs and takes its edit
        /// operation, so both constructors share one request shape.
        /// </summary>
        public MassToolPrintTagsVM(List<int> toolIds, IDisplayManagerInfo info, int localDeviceId = -1)
            : this(GetHotLinkMenuItem(toolIds).CommandData.EditOperation, info, localDeviceId)
        {
        }

        protected override IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, System.Data.Common.DbConnection dbConnection)
        {
            // Both getters are created once, from the connection passed with the first target, and
            // reused for every later target.
            if (mToolGetter == null)
            {
                mToolGetter = new WcfToolGetter(dbConnection);
            }
            var tool = mToolGetter.GetByPrimaryKey(target.Id);

            if (mMasterToolGetter == null)
            {
                mMasterToolGetter = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache);
            }
            var masterTool = mMasterToolGetter.GetByPrimaryKey(tool.MasterToolID);

            return new PrintTagMassEditItem(tool, masterTool);
        }
        protected override bool PerformAdditionalProcessingToListOfUpdates(List<IMassEditItem> massEditItems)
        {
            // The Cast holds because ConstructMassEditItem creates only PrintTagMassEditItem
            // instances, and unsupported items are filtered out first.
            var validMassEditItems = massEditItems.Where(item => !item.IsUnsupportedRequest).Cast<PrintTagMassEditItem>().ToList();
            if (validMassEditItems.Count == 0)
            {
                // With nothing printable, no prompt is shown and the step reports success at once.
                return true;
            }

            string[] userDefinedFieldTitles = null;
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                userDefinedFieldTitles = new ServiceParametersDb(dbConnection).GetUserDefinedFieldTitles();
            }

            bool success = false;
            // The event blocks this thread until one of the two callbacks sets it. If the second
            // callback fires instead of the first, success stays false.
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                BarcodeLabelMaker.HandleUserPrompts(
                    mInfo,
                    validMassEditItems.Select(item =>
                        (item.Update.Item1, item.Update.Item2)).ToList(),
                    userDefinedFieldTitles,
                    (fieldType, labelData) =>
                {
                    ExceptionHelper.ExceptionDisplayHandler(
                        ConditionLocations.ToolMassEditPrintTags,
                        mInfo,
                        () =>
                        {
                            // Setting the event in finally means WaitOne still returns if building
                            // the new items throws.
                            try
                            {
                                mFieldType = fieldType;
                                // Only supported items are replaced, so unsupported ones stay
                                // listed. For example, three valid items and one unsupported item
                                // become the unsupported one plus one item per returned label
                                // entry.
                                massEditItems.RemoveAll(item => !item.IsUnsupportedRequest);
                                massEditItems.AddRange(labelData.Select(ld => new PrintTagMassEditItem(ld.Item1, ld.Item2, ld.Item3)));
                                success = true;
                            }
                            finally
                            {
                                resetEvent.Set();
                            }
                        },
                        null);
                },
                () =>
                {
                    resetEvent.Set();
                });
                resetEvent.WaitOne();
                
            }
            return success;
        }
        protected override void SendUpdate(int deviceLocationId, List<IMassEditItem> updates)
        {
            BarcodeLabelMaker.Print(
                mInfo,
                labelData: updates.Cast<PrintTagMassEditItem>().Select(item => (item.GetTag(), item.Update.Item3)).ToList(),
                headerType: mFieldType);
        }
        protected override string GetUserPromptToConfirm()
        {
            return GUIStrings.PrintTags + base.GetUserPromptToConfirm();
        }

        private class PrintTagMassEditItem : MassEditItem<(WcfTool, WcfMasterTool, string)>
        {
            /// <summary>
            /// A null reason from IsTagValid marks the item as printable.
            /// </summary>
            public PrintTagMassEditItem(WcfTool tool, WcfMasterTool masterTool, string headerData = null)
                : base((tool, masterTool, headerData), IsTagValid(tool, masterTool))
            {
            }
            private static ChangeProhibitedReasons? IsTagValid(WcfTool tool, WcfMasterTool masterTool)
            {
                var tag = tool.GetTag(masterTool);
                if (tag == null)
                {
                    return ChangeProhibitedReasons.NoTagFound;
                }
                // A nine-character tag passes; a ten-character one is rejected as too long.
                if (tag.Length > 9)
                {
                    return ChangeProhibitedReasons.TagTooLong;
                }
                return null;
            }
            public string GetTag()
            {
                return Update.Item1.GetTag(Update.Item2);
            }
        }
        public static HotLinkMenuItemVM GetHotLinkMenuItem(WcfTool tool, WcfMasterTool masterTool)
        {
            // A tool without a tag gets no menu entry at all.
            string tag = tool.GetTag(masterTool);
            if (tag == null)
            {
                return null;
            }
            // The single-tool entry keeps the tool's home location and shows its tag in the menu
            // text.
            return GetHotLinkMenuItem(new List<(int,int)>() { (tool.ID, tool.HomeLocationID) }, GUIStrings.PrintTag + " " + tag);
        }
        public static HotLinkMenuItemVM GetHotLinkMenuItem(List<HotLinkOption> hotLinkOptions)
        {
            return GetHotLinkMenuItem(hotLinkOptions.Select(hl => (hl.Id, hl.HomeLocationId)).ToList());
        }
        public static HotLinkMenuItemVM GetHotLinkMenuItem(List<int> toolIds)
        {
            // Plain IDs carry no home location, so -1 is passed in its place.
            return GetHotLinkMenuItem(toolIds.Select(id => (id, -1)).ToList());
        }
        private static HotLinkMenuItemVM GetHotLinkMenuItem(List<(int, int)> toolInfo, string displayText = null)
        {
            // Without caller text, the label counts the targets, for example five tools give
            // PrintTags followed by "(5" and the Tools text.
            displayText = displayText ?? $"{GUIStrings.PrintTags}: ({toolInfo.Count} {GUIStrings.Tools})";
            return new HotLinkMenuItemVM(
                    displayText,
                    HotLinkMenuGroupTypes.PrintTag,
                    -1,
                    toolInfo.Select(ti => new MassEditTarget(ti.Item1, ti.Item2, -1)).ToList(),
                    true);
        }
    }
}
