/*
 * Imports DataTable rows: Fields lists the target fields, and Import maps columns to them from a
 * starting row, then invokes a callback.
 */
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using System;
using System.Collections.Generic;
using System.Data;

namespace ToolControlGUI.Shared.Importers
{
    public interface ISpreadsheetImporter
    {
        List<NameId> Fields
        { get; }
        void Import(DataTable table, int startingRow, NameId[] mappedColumns, Action callback);

        ConditionLocations SelectHeaderRowCommandLocation { get; }
        ConditionLocations HeaderChoiceChangeCommandLocation { get; }
    }
}
