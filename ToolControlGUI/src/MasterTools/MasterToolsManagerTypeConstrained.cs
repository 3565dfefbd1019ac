/*
 * Restricts the master tool list to a given set of issue behaviors, with editing turned off. After
 * the base constructor, the collection view filter is replaced by one that rejects master tools
 * with Id below 100000 or with a behavior outside the allowed set, and then defers to the base
 * filter for the remaining checks. The Issue Behavior selector lists only the allowed behaviors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    public class MasterToolsManagerTypeConstrained : MasterToolsManager
    {
        private readonly List<IssueBehavior> mAllowedIssueBehaviors;

        public MasterToolsManagerTypeConstrained(IDisplayManagerInfo info, List<IssueBehavior> allowedBehaviors)
            : base(info, false)
        {
            // A null argument becomes an empty list, in which case every master tool is rejected.
            mAllowedIssueBehaviors = allowedBehaviors ?? new List<IssueBehavior>();

            // Replaces the filter that the base constructor installed, so the base filter runs
            // only through the call at the end.
            ScreenObjectCollectionView.Filter = MasterToolsListViewFilterConstrained;
        }

        protected bool MasterToolsListViewFilterConstrained(object item)
        {
            WcfMasterTool masterTool = item as WcfMasterTool;
            // Items that are not master tools skip these checks, but the base filter rejects them
            // anyway.
            if (masterTool != null)
            {
                // For example, Id 99999 is rejected and Id 100000 continues to the behavior check.
                if (masterTool.Id < 100000) // We don't want general tools
                {
                    return false;
                }

                if (!mAllowedIssueBehaviors.Contains(masterTool.IssueBehavior))
                {
                    return false;
                }
            }

            return MasterToolsListViewFilter(item);
        }

        protected override List<NameId> GetSelectableIssueBehaviors()
        {
            List<NameId> nameIds = new List<NameId>();
            // The converter gives each behavior's text in the current UI culture. Its integer
            // value becomes the Id, which OnBehaviorsSelectedCallback casts back to IssueBehavior.
            TypeConverter tc = TypeDescriptor.GetConverter(typeof(IssueBehavior));
            foreach (IssueBehavior b in mAllowedIssueBehaviors)
            {
                nameIds.Add(new NameId((int)b, tc.ConvertToString(null, CultureInfo.CurrentUICulture, b)));
            }

            return nameIds;
        }
    }
}
