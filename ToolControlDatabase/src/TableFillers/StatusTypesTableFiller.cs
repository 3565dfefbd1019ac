/*
 * Makes sure each default status type exists in the database and keeps existing protected defaults
 * in step with the defaults. A missing default is added. On a non-service database, its name and
 * abbreviation texts first get new ids counted up from the current highest custom text id. On a
 * service database, a pending update is queued for active devices instead. A protected default
 * that already exists is rewritten from the default, but its current text ids, background, andon
 * light behavior, suppress flag and, in most cases, behavior are kept.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using ToolControlDatabase.Constants;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.TableFillers
{
    public static class StatusTypesTableFiller
    {
        public static void CreateDefaultStatusTypes(DbConnection dbConnection, bool isServiceDb, StringBuilder? logs = null)
        {
            StatusTypeDb dbStatusTypeUpdater = new StatusTypeDb(dbConnection, isServiceDb);
            // Each added type takes two consecutive ids. For example, with a max of 40, the first
            // added type gets 41 and 42 and the next gets 43 and 44.
            int customTextId = new WcfCustomTextGetter(dbConnection).GetMaxId() + 1;
            List<WcfStatusType> existingStatusTypes = new WcfStatusTypeGetter(dbConnection).GetAll();
            foreach (WcfStatusType defaultStatusType in StatusTypeDefaults.GetDefaults())
            {
                // Defaults are matched to existing rows by Id only, so a renamed default still
                // counts as existing.
                if (existingStatusTypes.Count == 0 || existingStatusTypes.All(st => st.Id != defaultStatusType.Id))
                {
                    if (!isServiceDb)
                    {
                        defaultStatusType.NameText.Id = customTextId++;
                        defaultStatusType.AbbrevText.Id = customTextId++;
                    }
                    logs?.AppendLine("Adding: " + defaultStatusType.LogInfo());
                    dbStatusTypeUpdater.Add(defaultStatusType);
                    if (isServiceDb)
                    {
                        new PendingUpdateDb(dbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.StatusType, defaultStatusType.Id, DateTime.UtcNow));
                    }
                }
                else if (defaultStatusType.Protected)
                {
                    // A match always exists here, because the earlier test found an existing type
                    // with this Id.
                    WcfStatusType currentStatusType = existingStatusTypes.First(st => st.Id == defaultStatusType.Id);
                    //Protected types should ignore the custom text id in the dataTransfer to prevent degrading translations from repeatedly occuring
                    defaultStatusType.NameText.Id = currentStatusType.NameText.Id;
                    defaultStatusType.AbbrevText.Id = currentStatusType.AbbrevText.Id;
                    defaultStatusType.Background = currentStatusType.Background;
                    defaultStatusType.AndonLightBehavior = currentStatusType.AndonLightBehavior;

                    defaultStatusType.SuppressCustomBehavior = currentStatusType.SuppressCustomBehavior;

                    //The builtin status types might have been modified by the install script with the new Behavior wheras the defaults may not match them and might reset it
                    if (currentStatusType.Behavior!=StatusTypeBehaviors.InfoOnly)
                    {
                        defaultStatusType.Behavior = currentStatusType.Behavior;
                    }
                    
                    // Both the rebuilt default and the current row are passed, so the update can
                    // compare them.
                    dbStatusTypeUpdater.UpdateSpecial(defaultStatusType, currentStatusType);
                }
            }
        }
    }
}
