using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 010's toolbox (Hardware/ToolBox) on its own ToolboxHALMock: no camera or board is attached.
    /// </summary>
    public partial class ToolControlDeviceTests
    {
        [Fact]
        public void PocketSignatureIsSerializedAndReadBack()
        {
            var absent = new ColorSignature { Colors = new List<ColorData> { new ColorData(20, 10, 90, 70), new ColorData(74, 20, 128, 30) } };
            var present = new ColorSignature { Colors = new List<ColorData> { new ColorData(110, 25, 200, 100) } };
            var signature = new PocketSignature
            {
                Regions = new List<RegionSignature>
                {
                    new RegionSignature { CameraRegionID = 7, CameraNumber = 2, NumPixels = 1500, StoredSignatures = new List<ColorSignature> { absent, present } }
                }
            };

            string stored = SignatureSerializer.SerializeToString(signature);

            // the short names the database rows hold; the cache is not stored
            Assert.Equal("{\"R\":[{\"I\":7,\"CN\":2,\"N\":1500,\"S\":[{\"C\":[{\"V\":[70,20,10,90]},{\"V\":[30,74,20,128]}]},{\"C\":[{\"V\":[100,110,25,200]}]}]}]}", stored);

            // read back the way a stored row is, through PocketSignatureFull
            var read = new PocketSignatureFull(new WcfPocketSignature { PocketID = 31, Signature = stored }, false).Signature;
            Assert.Equal(31, read.Cache.PocketID);
            RegionSignature region = Assert.Single(read.Regions);
            Assert.Equal((7, 2, 1500), (region.CameraRegionID, region.CameraNumber, region.NumPixels));
            Assert.Equal(1, read.GetNumStoredPresentSignatures());
            Assert.Equal(new[] { 20, 10, 90, 70, 74, 20, 128, 30 }, region.StoredSignatures[0].Colors.SelectMany(c => new[] { c.Hue, c.Saturation, c.Intensity, c.Percent }));
            Assert.True(read.CameraIdsMatch(signature));
        }
    }
}
