using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using ToolControlOperations;
using ToolControlOperations.EventLog;
using ToolControlOperations.EventLog.DbChange;
using ToolControlOperations.FileTransfer;
using ToolControlOperations.FoamFiles;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    [Collection("ProgramDataFolder")]
    public class ToolControlOperationsTests : IDisposable
    {
        private readonly string mTempDir = Path.Combine(Path.GetTempPath(), "ToolControlOperationsTests-" + Guid.NewGuid().ToString("N"));
        private readonly CultureInfo mCulture = CultureInfo.CurrentCulture;

        public ToolControlOperationsTests()
        {
            Directory.CreateDirectory(mTempDir);
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = mCulture;
            Directory.Delete(mTempDir, true);
        }

        // ---- event log builders ----

        [Fact]
        public void ShiftTimeChangeBecomesItsLogEntry()
        {
            var shift = new WcfShift { Id = 7, Name = "Day", DayCode = 2, StartTime = 480, EndTime = 960 };

            WcfEventLog log = ShiftLogBuilder.TimeChanged(null, 3, shift, 2, 420, 900);

            Assert.Equal(LogActions.ShiftTime, log.Action);
            Assert.Equal(EventLogDataTypes.Shifts, log.DataType);
            Assert.Equal(7, log.DataIDIs);
            Assert.Equal(3, log.EmployeeId);
            Assert.Equal(EventLog.ROOT_LOCATION_ID, log.ParentSourceID);
            Assert.Equal("Mon  07:00 - 15:00 -> Mon  08:00 - 16:00 (Day)", log.Data);
        }

        [Fact]
        public void ScheduledReportAdditionIsLoggedAgainstItsReport()
        {
            WcfEventLog log = ScheduledReportLogBuilder.Added(null, 4, 1, 3, null, 2, 9, "Weekly");

            Assert.Equal(EventLogDataTypes.ScheduledReports, log.DataType);
            Assert.Equal(9, log.DataIDIs);
        }

        [Fact]
        public void GroupAddedToOrDeletedFromAnEmployeeIsLoggedAgainstThatEmployee()
        {
            Assert.Equal(12, Employee_GroupLogBuilder.Added(null, 4, 12, 5, 1, 1).AffectedEmployeeId);
            Assert.Equal(12, Employee_GroupLogBuilder.Deleted(null, 4, 5, 12, 1, 1).AffectedEmployeeId);
        }

        [Theory]
        [InlineData(DrawerOpenTimeoutBehavior.AudioWarning, LogActions.MessageAfterDrawerOpenLongerThanTimeout)]
        [InlineData(DrawerOpenTimeoutBehavior.AutoLock, LogActions.MessageAfterDrawerForcedClosedTimeout)]
        public void DrawerTimeoutChangeIsLoggedWithTheActionOfItsBehaviour(DrawerOpenTimeoutBehavior behavior, LogActions expected)
        {
            WcfEventLog log = ConfigLogBuilder.DrawerOpenTimeoutChanged(null, 3, 10, 1, 30, 60, behavior);

            Assert.Equal(expected, log.Action);
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("short", "short")]
        public void DataFieldTextUpToTheLimitIsKept(string value, string expected)
        {
            Assert.Equal(expected, value.TruncateForDataField());
        }

        [Fact]
        public void DataFieldTextIsCutAtTheLimit()
        {
            Assert.Equal(new string('x', EventLog.DATA_MAX_LENGTH), new string('x', 600).TruncateForDataField());
        }

        [Fact]
        public void DayCodeListsItsDaysFromTheFirstDayOfTheWeek()
        {
            Assert.Equal("Sun Mon Tue Wed Thu Fri Sat ", DayTimeFormatting.DayCodeToString(127));
        }

        // ---- foam files ----

        private const string FOAM_FILE =
            "CUSTOMER Acme Tools\n" +
            "KIT_NAME Kit 1\n" +
            "\n" +
            "Drawer.s2.d1\n" +
            "96\n" +
            "Silhouette WR-10\n" +
            "POSITION S-3\n" +
            "DESCRIPTION Wrench 10mm\n" +
            "ULC 10 20\n" +
            "LRC 14 22\n" +
            "1 0 5\n" +
            "2 0 1 3 2\n" +
            "1 1 3\n" +
            "Hole\n" +
            "ULC 0 0\n" +
            "LRC 1 1\n" +
            "1 0 2\n" +
            "1 0 2\n";

        private string WriteFoamFile(string text)
        {
            var path = Path.Combine(mTempDir, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void FoamFileIsParsedIntoItsItems()
        {
            ParsedFoamFile foam = FoamFileParser.ParseFoamFile(WriteFoamFile(FOAM_FILE));

            Assert.Equal("Acme Tools", foam.HeaderInfo.CUSTOMER);
            Assert.Equal("Kit 1", foam.HeaderInfo.KIT_NAME);
            Assert.Equal(2, foam.FoamItems.Count);
            Assert.All(foam.FoamItems, i => Assert.Null(i.Condition));

            FoamFileItem wrench = foam.FoamItems[0];
            Assert.Equal(FoamObjectTypes.Silhouette, wrench.Type);
            Assert.True(wrench.IsToolType());
            Assert.Equal(3, wrench.SNumber);
            Assert.Equal("WR-10", wrench.PartNumber);
            Assert.Equal("Wrench 10mm", wrench.Description);
            Assert.Equal(6, wrench.LineNumber);
            Assert.Equal(10, wrench.Silhouette.Ulc.X);
            Assert.Equal(20, wrench.Silhouette.Ulc.Y);
            Assert.Equal(5, wrench.Silhouette.Width);
            Assert.Equal(3, wrench.Silhouette.Height);
            Assert.Equal(new[] { "0:5", "0:1 3:2", "1:3" },
                wrench.Silhouette.RunCodes.Select(r => string.Join(" ", r.Select(s => s.Offset + ":" + s.Length))));

            FoamFileItem hole = foam.FoamItems[1];
            Assert.Equal(FoamObjectTypes.Hole, hole.Type);
            Assert.False(hole.IsToolType());
            Assert.Equal(2, hole.Silhouette.RunCodes.Count);
        }

        [Fact]
        public void WrittenFoamFileIsReadBackTheSame()
        {
            ParsedFoamFile foam = FoamFileParser.ParseFoamFile(WriteFoamFile(FOAM_FILE));
            var path = Path.Combine(mTempDir, "written", "Drawer1.txt");

            FoamFileParser.WriteToFile(path, 1, foam);
            ParsedFoamFile reread = FoamFileParser.ParseFoamFile(path);

            Assert.Equal(foam.HeaderInfo.LogInfo(), reread.HeaderInfo.LogInfo());
            Assert.Equal(foam.FoamItems.Count, reread.FoamItems.Count);
            Assert.True(reread.FoamItems[0].IsMatch(foam.FoamItems[0]));
            Assert.True(reread.FoamItems[1].Silhouette.IsMatch(foam.FoamItems[1].Silhouette));
        }

        [Theory]
        // a tool needs its POSITION
        [InlineData("Silhouette P1\nDESCRIPTION d\nULC 0 0\nLRC 1 0\n1 0 2\n", FoamFileParseConditionTypes.MissingToken)]
        // LRC left of and above ULC
        [InlineData("Silhouette P1\nPOSITION S-1\nDESCRIPTION d\nULC 5 5\nLRC 3 3\n", FoamFileParseConditionTypes.InvalidWindow)]
        // POSITION repeated with another value
        [InlineData("Silhouette P1\nPOSITION S-1\nPOSITION S-2\nDESCRIPTION d\nULC 0 0\nLRC 1 0\n1 0 2\n", FoamFileParseConditionTypes.DuplicateToken)]
        // a strip running past the window
        [InlineData("Silhouette P1\nPOSITION S-1\nDESCRIPTION d\nULC 0 0\nLRC 1 0\n1 1 2\n", FoamFileParseConditionTypes.RunCodeExceedsWindow)]
        // fewer rows than the window is high
        [InlineData("Silhouette P1\nPOSITION S-1\nDESCRIPTION d\nULC 0 0\nLRC 1 1\n1 0 2\n", FoamFileParseConditionTypes.RunCodeParsingError)]
        // the file ends inside the block
        [InlineData("Silhouette P1\nPOSITION S-1\n", FoamFileParseConditionTypes.ParsingError)]
        public void FoamFileProblemIsReportedOnItsItem(string items, FoamFileParseConditionTypes expected)
        {
            ParsedFoamFile foam = FoamFileParser.ParseFoamFile(WriteFoamFile("CUSTOMER x\n" + items));

            Assert.Contains(foam.FoamItems, i => i.Condition?.Type == expected);
        }

        private static FoamFileItem Item(FoamObjectTypes type, int x, int y, int width, int height, int sNumber = 1)
        {
            return new FoamFileItem
            {
                Type = type,
                SNumber = sNumber,
                PartNumber = "P" + sNumber,
                Silhouette = new SilData(new XY(x, y), width, height,
                    Enumerable.Range(0, height).Select(_ => new List<Strip> { new Strip(0, width) }).ToList())
            };
        }

        [Fact]
        public void TrimmingCutsTheRowsBeforeTheLine()
        {
            FoamFileItem item = Item(FoamObjectTypes.Silhouette, 0, 10, 4, 20);

            Assert.False(SilTrimmer.TrimItemBehindFoamPointDepth(item, 15));

            Assert.Equal(15, item.Silhouette.Ulc.Y);
            Assert.Equal(15, item.Silhouette.Height);
            Assert.Equal(15, item.Silhouette.RunCodes.Count);
        }

        [Fact]
        public void ToolTrimmedAwayStopsTheDrawerButOtherItemsAreDropped()
        {
            var hole = Item(FoamObjectTypes.Hole, 0, 0, 2, 2);
            var items = new List<FoamFileItem> { hole, Item(FoamObjectTypes.Silhouette, 0, 50, 2, 2) };

            SilTrimmer.TrimFoamItemsInBackOfDrawer(items, 10);
            Assert.DoesNotContain(hole, items);

            items.Add(Item(FoamObjectTypes.Silhouette, 0, 0, 2, 2, 2));
            var ex = Assert.Throws<ToolControlException>(() => SilTrimmer.TrimFoamItemsInBackOfDrawer(items, 10));
            Assert.Equal(ConditionCodes.FoamFileError, ex.Condition.Condition);
        }

        [Fact]
        public void ItemsWithinReachAreGroupedAndHolesLeftOut()
        {
            var near1 = Item(FoamObjectTypes.Silhouette, 0, 0, 5, 5, 1);
            var near2 = Item(FoamObjectTypes.Notch, 8, 0, 5, 5, 2);
            var far = Item(FoamObjectTypes.Silhouette, 60, 60, 5, 5, 3);
            var hole = Item(FoamObjectTypes.Hole, 10, 10, 2, 2, 4);

            List<List<FoamFileItem>> groups = Grouper.CreateGroups(new List<FoamFileItem> { near1, far, hole, near2 }, 5);

            Assert.Equal(2, groups.Count);
            Assert.Contains(groups, g => g.Count == 2 && g.Contains(near1) && g.Contains(near2));
            Assert.Contains(groups, g => g.Count == 1 && g.Contains(far));
        }

        [Fact]
        public void HueOfRedWithMoreBlueThanGreenWrapsRoundTheCircle()
        {
            var pixel = new PixelHCI((200 << 16) | (50 << 8) | 100);

            Assert.True(pixel.IsValid);
            Assert.Equal(242, pixel.Hue);
            Assert.Equal(150, pixel.Chroma);
            Assert.Equal(116, pixel.Intensity);
        }

        [Fact]
        public void WindowAtTheImageCornerScoresItsOverscanOutsideTheImageAsMissing()
        {
            ImageHci image;
            using (var bitmap = new System.Drawing.Bitmap(4, 4))
            {
                for (var y = 0; y < 4; y++)
                    for (var x = 0; x < 4; x++)
                        bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(200, 50, 100));
                image = new ImageHci(bitmap);
            }

            // Overscanned by 1, the window at 2,2 reaches one row and one column past the image.
            var scores = new ToolScoreImage(image, new System.Drawing.Rectangle(2, 2, 2, 2), 1, image.Pixels[0]);

            Assert.Equal(new[] { 1, 1, 1, 64, 1, 1, 1, 64, 1, 1, 1, 64, 64, 64, 64, 64 }, scores.ScoreArray);
        }

        // ---- hashing, versions ----

        [Fact]
        public void PasswordIsHashedAndVerifiedWithItsSalt()
        {
            string salt = SaltedHasher.GetSalt();
            string stored = SaltedHasher.GetHash("s3cret", salt);

            Assert.Equal(stored, SaltedHasher.GetHash("s3cret", salt));
            Assert.NotEqual(stored, SaltedHasher.GetHash("s3creT", salt));
            Assert.NotEqual(stored, SaltedHasher.GetHash("s3cret", SaltedHasher.GetSalt()));
        }

        [Theory]
        [InlineData("9.2.0.1", "9.2.0.1", true, true)]
        [InlineData("9.2.0.1", "9.2.0.2", false, true)]
        [InlineData("9.2.0.1", "9.0.0.0", false, true)]    // only the major number limits an update
        [InlineData("9.2.0.1", "8.9.9.9", false, false)]
        public void SoftwareVersionsAreCompared(string installed, string offered, bool same, bool canUpdate)
        {
            var version = new SoftwareVersion(installed);

            Assert.Equal(same, version.SameVersion(new SoftwareVersion(offered)));
            Assert.Equal(canUpdate, version.CanUpdateTo(new SoftwareVersion(offered)));
            Assert.Equal(installed, version.ToString());
        }

        [Theory]
        [InlineData("9.2.0", typeof(ArgumentException))]
        [InlineData("9.x.0.1", typeof(FormatException))]
        [InlineData("9.-2.0.1", typeof(OverflowException))]
        public void MalformedSoftwareVersionIsRefused(string versionString, Type exceptionType)
        {
            Assert.Throws(exceptionType, () => new SoftwareVersion(versionString));
        }

        // ---- file transfer ----

        [Fact]
        public void FileTypeResolvesToItsFolderOnTheFileServer()
        {
            var locator = new FileTypesLocator(new WcfFileTransferRequest { Type = FileTypes.EmployeeImage, TypeIndex = 5, TimeStampTicks = 123 }, mTempDir);

            Assert.Equal(Path.Combine(mTempDir, "Images", "Employee"), locator.Directory);
            Assert.Equal("Employee5-123.jpg", locator.FileName);
            Assert.Equal(Path.Combine(mTempDir, "Images", "Employee", "Employee5-123.jpg"), locator.FullPath);
        }

        [Theory]
        [InlineData(FileTypes.SoundFileCustom, "../elsewhere")]   // names a sub-folder of Audio
        [InlineData(FileTypes.ServiceJoinFiles, "../x.xml")]
        public void RequestValueLeavingItsFolderIsRefused(FileTypes type, string fileName)
        {
            var request = new WcfFileTransferRequest { Type = type, FileName = fileName };

            Assert.Throws<ArgumentException>(() => new FileTypesLocator(request, mTempDir));
        }

        [Fact]
        public void ServiceMigrationMovesTheLegacyFolderInsideTheProgramDataFolderThatTheOverridesName()
        {
            Directory.CreateDirectory(Path.Combine(mTempDir, "Service", "8000"));
            File.WriteAllText(Path.Combine(mTempDir, "Service", "8000", "data.txt"), "data");
            string overrideFile = Path.GetFullPath("ProgramFolderPathOverride.xml");
            using (var writer = new StreamWriter(overrideFile))
            {
                new XmlSerializer(typeof(FileTypesLocator.ProgramFolderOverrideFileSettings)).Serialize(writer, new FileTypesLocator.ProgramFolderOverrideFileSettings { OverridePath = mTempDir });
            }
            try
            {
                FileTypesLocator.ConfigForServiceOrServiceConfig(new ServicePreferences { ServicePort = 8000 }, true, "Service");
            }
            finally
            {
                File.Delete(overrideFile);
            }

            Assert.True(File.Exists(Path.Combine(mTempDir, "Service", "DefaultFileServer", "data.txt")));
        }

        [Fact]
        public void FileTypeWithoutAFolderIsNotSupported()
        {
            Assert.Throws<NotSupportedException>(() => new FileTypesLocator(new WcfFileTransferRequest { Type = FileTypes.ScheduledReport }, mTempDir));
        }

        // ---- licensing ----

        private const string INSTALLATION_ID = "0123A-4567B-89CDE-F0123-45678-9ABCD-EF012-34567";

        [Fact]
        public void UnsignedOrForeignSignedLicenceIsRefused()
        {
            var licence = new LicenseInfo { CompanyName = "Acme", CompanyLocation = "Here", InstallationId = INSTALLATION_ID, Products = new List<LicenseProductInfo>() };

            Assert.Equal(ConditionCodes.LicenseNotInstalled, LicensingHelper.LicenseValidationCheck(null, INSTALLATION_ID));
            Assert.Equal(ConditionCodes.LicenseSignatureInvalid, LicensingHelper.LicenseValidationCheck(licence, INSTALLATION_ID));

            // signed the way a licence is signed, but with a key that is not the product's
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                var data = Encoding.Unicode.GetBytes(licence.ToXmlString());
                licence.Signature = Convert.ToBase64String(rsa.SignData(data, new SHA512CryptoServiceProvider()));
            }
            var signature = licence.Signature;

            Assert.False(LicensingHelper.VerifyLicenseSignature(licence));
            Assert.Equal(signature, licence.Signature);
            Assert.Equal(ConditionCodes.LicenseSignatureInvalid, LicensingHelper.LicenseValidationCheck(licence, INSTALLATION_ID));
        }

        [Theory]
        [InlineData(INSTALLATION_ID, true)]
        [InlineData("", false)]
        [InlineData("0123a-4567b-89cde-f0123-45678-9abcd-ef012-34567", false)]  // upper case only
        [InlineData("0123A-4567B-89CDE-F0123-45678-9ABCD-EF012-3456", false)]   // one short
        [InlineData("0123A4-567B-89CDE-F0123-45678-9ABCD-EF012-34567", false)]  // groups of five
        [InlineData("0123AG4567B-89CDE-F0123-45678-9ABCD-EF012-34567", false)]  // eight groups
        public void InstallationIdMustBeEightGroupsOfFiveHexDigits(string installationId, bool valid)
        {
            Assert.Equal(valid, LicensingHelper.ValidateInstallationId(installationId).Count == 0);
        }

        [Fact]
        public void ReceivedFileThatCannotBeSavedIsReportedAsFailed()
        {
            // The name is taken by a folder, so the file cannot be written there.
            Directory.CreateDirectory(Path.Combine(mTempDir, "taken.txt"));
            Exception failure = null;
            bool finished = false;
            var receiver = new FileReceiver(new FileTransferInfo("taken.txt", mTempDir), null, _ => finished = true, (_, e) => failure = e);

            receiver.Push(new MemoryStream(Encoding.ASCII.GetBytes("data")));

            Assert.NotNull(failure);
            Assert.False(finished);
        }

        [Fact]
        public void TransferOfAPathInsteadOfANameIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new FileTransferInfo("../x.txt", mTempDir));
        }
    }
}
