/*
 * Keeps only the tool displays whose tool info has the given parent ID, returning them as a new
 * list in their original order.
 */
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDatabase.DisplayClasses
{
    public static class AbstractToolDisplayExtensions
    {
        public static List<T_TOOLDISPLAY> FilterByParent<T_TOOLDISPLAY>(this IEnumerable<T_TOOLDISPLAY> tools, int parentId) where T_TOOLDISPLAY : AbstractToolDisplay
        {
            return tools.Where(t =>
            {
                var tool = t.ToolInfo;
                // Displays without tool info are excluded instead of throwing.
                if (tool == null)
                {
                    return false;
                }
                return tool.ParentToolID == parentId;
            }).ToList();
        }
    }
}
