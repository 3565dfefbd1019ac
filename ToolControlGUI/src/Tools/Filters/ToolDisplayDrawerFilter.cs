/*
 * Filters tool displays by drawer number, letting the user pick any of drawers 1 through 16 from a
 * multi-select dialog. The chosen drawer ids are kept in mDrawers. The selection callback replaces
 * them and registers FilterDelegate with the filter manager under the drawer key, or removes it
 * when nothing is chosen. A drawer passed to the constructor goes through the same callback, so
 * the filter can start out active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayDrawerFilter : AbstractFilterCandidate
    {
        #region Fields

        private readonly IDisplayManagerInfo mInfo;
        private List<int> mDrawers = new List<int>();

        #endregion

        #region Constructor

        public ToolDisplayDrawerFilter(IFilterManager boss, IDisplayManagerInfo info, int? initialDrawer) : base(boss, info, FilterKeys.Drawer, GUIStrings.Drawer, Brushes.White, @"Drawer_Image")
        {
            mInfo = info;
            if (initialDrawer != null)
            {
                // The initial drawer is wrapped in a NameId whose name is its number; for example,
                // 3 becomes id 3 named "3".
                OnDrawersSelectedCallback(new List<IScreenObject> {new NameId(initialDrawer.Value, initialDrawer.Value.ToString())});
            }
        }

        #endregion

        #region Overrides

        protected override void ModifyCommandExecute()
        {
            const int maxNumDrawers = 16;

            using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbCon.Open();
            }

            var selectableDrawers = new List<SelectableScreenObject>();
            // Drawers already in mDrawers are pre-checked, so reopening the dialog shows the
            // current selection.
            for (var i = 1; i <= maxNumDrawers; i++)
            {
                selectableDrawers.Add(new SelectableScreenObject(new NameId(i, i.ToString()), mDrawers.Contains(i)));
            }
            // The dialog reports the user's choice back through OnDrawersSelectedCallback.
            new MultiItemSelectVM(mInfo, $"{GUIStrings.FilterBy} {GUIStrings.Drawer}", selectableDrawers, OnDrawersSelectedCallback, false, true, false, 4, 3, true, null, HorizontalAlignment.Center, VerticalAlignment.Center).Launch();
        }

        protected override void ClearCommandExecute()
        {
            mDrawers.Clear();
            base.ClearCommandExecute();
        }

        #endregion

        #region Private Methods

        private void OnDrawersSelectedCallback(List<IScreenObject> selectedItems)
        {
            // A null or empty selection deactivates the filter; a non-empty one replaces the
            // previous drawer list rather than adding to it.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                mDrawers.Clear();
                IsActive = false;
            }
            else
            {
                IsActive = true;
                mDrawers = selectedItems.Select(t => t.Id).ToList();
            }
            if (IsActive)
                mBoss.AddFilter(mKey, FilterDelegate);
            else
                mBoss.RemoveFilter(mKey);
        }

        protected override bool FilterDelegate(object item)
        {
            // Items that are not ToolDisplay never pass; a tool passes when its Drawer equals any
            // selected drawer.
            var tool = item as ToolDisplay;
            return tool != null && mDrawers.Any(dwr => tool.Drawer == dwr);
        }

        #endregion
    }
}
