using System.Collections.Generic;
using System.Linq;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer
{
    /// <summary>
    /// Makes the kit template of each kit an import built match the kit as imported, so the kits
    /// do not come out incomplete against an empty or older template. The tools are saved right
    /// after <see cref="Start"/>; the kits are compared on the next tool update, which for an
    /// import into this device's own database is the import's own save (its updates then carry the
    /// tools' new ids). Each template that differs is saved after the user agrees, or at once
    /// when the dialogs are suppressed.
    /// </summary>
    public class KitTemplateUpdateHandler
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly List<WcfToolChangeUpdate> mKitUpdates;
        private readonly int? mTopLevelParentId;
        private readonly bool mSuppressDialogs;

        public KitTemplateUpdateHandler(IDisplayManagerInfo info, List<WcfToolChangeUpdate> toolUpdates, int? topLevelParentId, bool suppressDialogs = false)
        {
            mInfo = info;
            mKitUpdates = toolUpdates.Where(u => u.KitTools != null).ToList();
            mTopLevelParentId = topLevelParentId;
            mSuppressDialogs = suppressDialogs;
        }

        public void Start()
        {
            if (mKitUpdates.Count == 0)
            {
                return;
            }
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdateEvent, ThreadOption.BackgroundThread, true);
        }

        /// <summary>
        /// Runs once: the first tool update after the start either holds the imported kits or
        /// comes from elsewhere, in which case the kits (saved through the service) are left to
        /// the service.
        /// </summary>
        private void OnToolUpdateEvent(List<int> toolIds)
        {
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);

            var kitIds = mKitUpdates.Select(u => u.Id).Where(toolIds.Contains).ToList();
            if (mTopLevelParentId.HasValue && toolIds.Contains(mTopLevelParentId.Value) && !kitIds.Contains(mTopLevelParentId.Value))
            {
                kitIds.Add(mTopLevelParentId.Value);
            }

            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolImporterExecuteImport, mInfo, () =>
            {
                foreach (var kitId in kitIds)
                {
                    CompareKitToTemplate(kitId);
                }
            });
        }

        /// <summary>
        /// The template a kit's children give: one row per child master tool and location, whose
        /// minimum quantity is the number of durable children there, or the quantity of the
        /// consumable ones.
        /// </summary>
        private void CompareKitToTemplate(int kitId)
        {
            WcfMasterTool kitMasterTool;
            List<WcfMasterToolParentChild> importedTemplate;
            List<WcfMasterToolParentChild> currentTemplate;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                var masterToolGetter = new WcfMasterToolGetter(connection, mInfo.UserDefinedFieldCache);
                var toolGetter = new WcfToolGetter(connection);
                kitMasterTool = masterToolGetter.GetByToolId(kitId);
                if (kitMasterTool == null)
                {
                    return;
                }

                importedTemplate = new WcfToolsParentChildGetter(connection).FilterByParentId(kitId)
                    .Where(pc => pc.ChildId.HasValue)
                    .Select(pc => (link: pc, tool: toolGetter.GetByPrimaryKey(pc.ChildId.Value)))
                    .GroupBy(c => (c.tool.MasterToolID, c.link.LocationGenericsId))
                    .Select(g => new WcfMasterToolParentChild(kitMasterTool.Id, g.Key.MasterToolID, g.Key.LocationGenericsId,
                        masterToolGetter.GetByPrimaryKey(g.Key.MasterToolID).IssueBehavior.IsDurable() ? g.Count() : g.Sum(c => c.tool.Quantity)))
                    .ToList();
                currentTemplate = new WcfMasterToolParentChildGetter(connection).FilterByParentId(kitMasterTool.Id);
            }

            bool matches = importedTemplate.Count == currentTemplate.Count
                           && importedTemplate.All(it => currentTemplate.Any(ct => !ct.IsUnique(it) && ct.MinQuantity == it.MinQuantity));
            if (matches)
            {
                return;
            }

            Log.Write($"Kit {kitId} does not match the kit template of master tool {kitMasterTool.Id}");
            if (mSuppressDialogs)
            {
                SaveTemplate(kitMasterTool, importedTemplate);
                return;
            }

            new DialogOverlayVM($"{GUIStrings.Update}: {GUIStrings.MasterToolKitTemplates} ({kitMasterTool.PartNumber})?", mInfo, update =>
            {
                if (update)
                {
                    ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolImporterExecuteImport, mInfo, () => SaveTemplate(kitMasterTool, importedTemplate));
                }
            }).Launch();
        }

        private void SaveTemplate(WcfMasterTool kitMasterTool, List<WcfMasterToolParentChild> template)
        {
            var update = new WcfMasterToolUpdate(kitMasterTool.Id) { KitTemplate = template.ToArray() };
            new MasterToolGuiUpdater(new List<WcfMasterToolUpdate> { update },
                mInfo.GuiType.HasDeviceDb() ? mInfo.EventInfo.DeviceLocationId : (int?)null,
                mInfo.UserDefinedFieldCache).Execute(mInfo);
        }
    }
}
