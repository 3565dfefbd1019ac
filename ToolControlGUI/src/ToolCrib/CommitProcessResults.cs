/*
 * Holds a signature string, a condition result and a list of tool change updates together as
 * public fields.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ToolCrib
{
    public class CommitProcessResults
    {
        public string SignatureString;
        public ConditionInfo Result;
        public List<WcfToolChangeUpdate> UpdateList;
    }
}
