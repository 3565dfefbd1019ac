using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MigrationLegacy;
using MigrationLegacy.LegacyClasses;
using Xunit;

namespace Tests
{
    public class MigrationLegacyTests
    {
        [Fact]
        public void Serializer_WritesLegacyDataToFilesAndReadsItBack()
        {
            var dir = Path.Combine(Path.GetTempPath(), "MigrationLegacyTests_" + Guid.NewGuid().ToString("N"));
            try
            {
                var data = new LegacyData
                {
                    ColorList = new List<Color> { new Color { ColorID = 1, Hue = 10, Saturation = null, Type = 2, ToolRegionId = 7 } },
                    DrawerTrainedDataList = new List<DrawerTrainedData> { new DrawerTrainedData { DrawerID = 3, CamerasTrained = true, PresentSigTrained = true, NumTools = 5 } },
                    PalletList = new List<Pallet> { new Pallet { ChildPalletID = 4, ParentPalletID = 1 } },
                    PocketList = new List<Pocket> { new Pocket { PocketID = 301, Drawer = 3, Width = 50, Height = 20, Tolerance = 25 } },
                    ToolList = new List<Tool> { new Tool { ToolID = 9, ToolName = "Wrench", PartNumber = "W-1", PocketID = 301, ColorTag = null, ImageTimeStamp = new DateTime(2020, 1, 2) } },
                    RegionList = new List<ToolRegion> { new ToolRegion { CameraID = 7, Camera = 0, PixelCount = 400, PocketID = 301 } },
                    MaintenanceList = new List<CombinedMaintenance> { new CombinedMaintenance { ToolId = 9, Type = 1, Uses = 12 } },
                    SerialNumber = "Z99AA000"
                };

                Serializer.WriteToFiles(data, dir);
                var read = Serializer.ReadFromFiles(dir);

                Assert.Equal("Z99AA000", read.SerialNumber);
                Assert.Equal(10, read.ColorList[0].Hue);
                Assert.Null(read.ColorList[0].Saturation);
                Assert.Equal(3, read.DrawerTrainedDataList[0].DrawerID);
                Assert.Equal(4, read.PalletList[0].ChildPalletID);
                Assert.Equal(25, read.PocketList[0].Tolerance);
                Assert.Equal("Wrench", read.ToolList[0].ToolName);
                Assert.Equal(new DateTime(2020, 1, 2), read.ToolList[0].ImageTimeStamp);
                Assert.Equal(301, read.RegionList[0].PocketID);
                Assert.Equal(12, read.MaintenanceList[0].Uses);
            }
            finally
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>
        /// A type of another assembly than the migration's, that a list of colors can hold.
        /// </summary>
        [Serializable]
        private class OtherColor : Color
        {
        }

        [Fact]
        public void Serializer_RefusesAFileNamingATypeThatIsNotMigrationData()
        {
            var dir = Path.Combine(Path.GetTempPath(), "MigrationLegacyTests_" + Guid.NewGuid().ToString("N"));
            try
            {
                var data = new LegacyData
                {
                    ColorList = new List<Color> { new OtherColor() },
                    DrawerTrainedDataList = new List<DrawerTrainedData>(),
                    PalletList = new List<Pallet>(),
                    PocketList = new List<Pocket>(),
                    ToolList = new List<Tool>(),
                    RegionList = new List<ToolRegion>(),
                    MaintenanceList = new List<CombinedMaintenance>(),
                    SerialNumber = "Z99AA000"
                };

                Serializer.WriteToFiles(data, dir);

                Assert.Throws<SerializationException>(() => Serializer.ReadFromFiles(dir));
            }
            finally
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
