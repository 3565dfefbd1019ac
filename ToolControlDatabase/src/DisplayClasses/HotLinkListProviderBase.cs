/*
 * Builds jump-link menu options that lead from one object to one or more tabs. A subclass supplies
 * the target types, object id, name and home id through one of the two constructors.
 * GetHotLinkOptions then turns each target type into a JumpLink option for the matching object
 * type.
 */
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlDatabase.DisplayClasses
{
    public abstract class HotLinkListProviderBase : IHotLinkListProvider
    {
        private readonly List<HotLinkTargetTypes> mTargetTypes;

        /// <summary>
        /// Single-target form; wraps the type in a one-element list.
        /// </summary>
        protected HotLinkListProviderBase(HotLinkTargetTypes type, int objectId, string objectName, int objectHomeId) : this(new List<HotLinkTargetTypes>() {type}, objectId, objectName, objectHomeId)
        {
        }

        protected HotLinkListProviderBase(List<HotLinkTargetTypes> types, int objectId, string objectName, int objectHomeId)
        {
            // The list reference is kept as given, not copied, so later changes made by the caller
            // show up in the options; it must not be null, or a single-selection call fails in the
            // loop.
            mTargetTypes = types;
            ObjectId = objectId;
            ObjectName = objectName;
            ObjectHomeId = objectHomeId;
        }

        public int ObjectId { get; }
        public string ObjectName { get; }
        public int ObjectHomeId { get; }

        /// <summary>
        /// Options are offered only for a single selection; a multi-selection gets an empty list.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var options = new List<HotLinkOption>();
            if (isSingleSelection)
            {
                // Options follow the list order, and a type listed twice yields two identical
                // options.
                foreach (var targetType in mTargetTypes)
                {
                    // Target types without a case add nothing, so an unhandled type yields no
                    // option rather than an error.
                    switch (targetType)
                    {
                        case HotLinkTargetTypes.ToolsTab:
                            // Every option carries the same ObjectId and ObjectHomeId; only the
                            // object type differs from tab to tab.
                            options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, ObjectId, ObjectHomeId));
                            break;
                        case HotLinkTargetTypes.LocationsTab:
                            options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location, ObjectId, ObjectHomeId));
                            break;
                        case HotLinkTargetTypes.EmployeesTab:
                            options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, ObjectId, ObjectHomeId));
                            break;
                        case HotLinkTargetTypes.GroupsTab:
                            options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Group, ObjectId, ObjectHomeId));
                            break;
                    }
                }
            }
            // An empty target list also gives an empty result.
            return options;
        }
    }
}
