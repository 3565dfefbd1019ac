using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools;
using ToolControlGUI.ToolCrib;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    public partial class ToolControlGUITests
    {
        // ---- master tools, tool crib, printers ----

        [Fact]
        public void ToolLabelIsBuiltFromItsTemplateAndItsPrintStopsWhereNoPrinterTakesIt()
        {
            var info = new DeviceInfo(null) { Printers = new List<PrinterConfig>() };
            info.ErrorHandlerFactory = new ErrorHandlerFactory(info);
            var overlays = new List<AbstractOverlayVM>();
            info.EventManager.GetEvent<OverlayRequestEvent>().Subscribe(overlays.Add, true);
            var wrench = new WcfMasterTool { Id = 3, PartNumber = "W-100", Tag = "T4711" };

            FieldTypes? headerType = null;
            List<(WcfTool tool, WcfMasterTool masterTool, string headerData)> labels = null;
            BarcodeLabelMaker.HandleUserPrompts(info, new List<(WcfTool, WcfMasterTool)> { (new WcfTool(12) { MasterToolID = 3 }, wrench) },
                new string[2], (type, data) => { headerType = type; labels = data; });

            // A tool without a tag of its own asks nothing: its label carries the template's tag
            // under the template's part number.
            Assert.Empty(overlays);
            Assert.Equal(FieldTypes.PartNumber, headerType);
            var label = Assert.Single(labels);
            Assert.Equal("W-100", label.headerData);
            Assert.Equal("T4711", label.tool.GetTag(label.masterTool));

            // No label printer configured: the print says so and sends nothing.
            BarcodeLabelMaker.Print(info, labels.Select(l => (l.tool.GetTag(l.masterTool), l.headerData)).ToList(), headerType);
            Assert.Contains(nameof(ConditionCodes.PrinterNotConfigured), Assert.IsType<ErrorMessageOverlayVM>(Assert.Single(overlays)).TechInfo);

            // A label printer configured: a tag longer than the printer's barcode takes is refused
            // before anything is sent.
            info.Printers.Add(new PrinterConfig { Name = "Zebra", Type = SupportedPrinterTypes.Label_Zebra });
            BarcodeLabelMaker.Print(info, "T47110000001", FieldTypes.PartNumber, "W-100");
            Assert.Contains(nameof(ConditionCodes.ValidationFailure), Assert.IsType<ErrorMessageOverlayVM>(overlays.Last()).TechInfo);
        }

        [Fact]
        public void CribSessionChangesAreTotalledAsTheSessionSummaryShowsThem()
        {
            var info = new DeviceInfo(NewPeopleDatabase()) { EventInfo = new EventLogInfo() };
            var baker = new WcfEmployee { Id = 7, FirstName = "Ann", LastName = "Baker" };
            ToolDisplayCache cache;
            using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                cache = new ToolDisplayCache(connection, null);
            }
            var wrench = new WcfMasterTool { Id = 1, PartNumber = "W-100", IssueBehavior = IssueBehavior.Durable };
            var gloves = new WcfMasterTool { Id = 2, PartNumber = "G-7", IssueBehavior = IssueBehavior.Consumable };
            ToolDisplay Tool(int id, WcfMasterTool masterTool, decimal quantity, WcfIssuedTool issued = null) =>
                ToolDisplayFactory.CreateToolDisplay(new WcfTool(id) { MasterToolID = masterTool.Id, Quantity = quantity }, masterTool, null, null, null,
                    StatusTypeSupportedDevices.ToolCribTool, cache, issued == null ? null : new IssuedToolDisplay(issued, baker, null, null));

            // One row of two wrenches, the second already issued to the employee; one row of a box
            // of gloves.
            var wrenches = new SessionToolDisplay(new List<ToolDisplay> { Tool(10, wrench, 1), Tool(11, wrench, 1,
                new WcfIssuedTool { ToolId = 11, EmployeeId = baker.Id, Quantity = 1, IssueBehavior = IssueBehavior.Durable }) }, baker, info, cache);
            var box = new SessionToolDisplay(Tool(20, gloves, 50), baker, info, cache);

            Assert.True(wrenches.Issue(baker));
            Assert.True(wrenches.Return(baker));
            Assert.True(box.Issue(baker));
            Assert.True(box.Issue(baker));
            Assert.Equal(1, wrenches.QuantityIssuing);
            Assert.Equal(1, wrenches.QuantityReturning);
            Assert.Equal(2, box.QuantityIssuing);

            // The commit sends one update per changed tool; the summary counts those lines.
            var updates = wrenches.Tools.Concat(box.Tools).Where(t => t.IsChanged).Select(t => t.WcfUpdate(DateTime.UtcNow, baker)).ToList();
            SessionSummaryOverlayVM summary = SessionSummaryFactory.CreateToolIssueSessionSummaryVM(updates, info);

            var issued = summary.SummaryBlocks[0];
            var returned = summary.SummaryBlocks[1];
            Assert.Equal((2, 1, 1), (issued.TotalCount, issued.DurableCount, issued.ConsumableCount));
            Assert.Equal((1, 1, 0), (returned.TotalCount, returned.DurableCount, returned.ConsumableCount));
        }

        [Fact]
        public void MaintenanceTypeIsSavedThroughItsUpdaterAndRefusedWithoutAName()
        {
            DbConnectionStringBuilder connectionString = NewPeopleDatabase();
            var events = new EventAggregator();
            var published = new List<int>();
            events.GetEvent<MaintenanceTypeUpdateEvent>().Subscribe(published.Add, true);

            // As the admin screen checks it before sending, and as the device applies it when the
            // service hands it on.
            var calibration = new MaintenanceTypeGuiUpdater(new WcfMaintenanceType { Id = 4, CustomText = new WcfCustomText("Calibration") });
            calibration.ValidateUpdate(connectionString);
            calibration.ManageUpdate(new LogInfo(connectionString, -1, DateTime.UtcNow), events);

            var unnamed = new MaintenanceTypeGuiUpdater(new WcfMaintenanceType { Id = 5 });
            var refused = Assert.Throws<ToolControlValidationException>(() => unnamed.ValidateUpdate(connectionString));

            Assert.Equal(FieldTypes.Name, Assert.Single(refused.ValidationErrors).Field);
            Assert.Equal(new[] { 4 }, published);
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                var getter = new WcfMaintenanceTypeGetter(connection);
                Assert.Equal("Calibration", getter.GetByPrimaryKey(4).DisplayName);
                Assert.Null(getter.GetByPrimaryKey(5));
            }
        }
    }
}
