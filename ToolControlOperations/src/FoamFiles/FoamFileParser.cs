/*
 * Reads and writes the foam-file text format: header lines, then object blocks, where each block
 * holds tokens and ends at LRC, followed by one run-code line per silhouette row. ParseFoamFile
 * opens the file twice with the same detected encoding. The first pass collects header values up
 * to the first object line, and the second starts again from the top and turns every block into a
 * FoamFileItem. Problems found while reading are attached to the items as conditions rather than
 * thrown. The writer emits the header, a drawer line, a fixed line and then each item in the same
 * token layout the reader accepts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Common;
using ToolControlSystem;
using FileEncoding = Common.FileEncoding;


namespace ToolControlOperations.FoamFiles
{
    public class FoamFileParser
    {
        #region foam file tokens
        /// <summary>
        /// The reader matches these tokens exactly and case-sensitively against the first word of a
        /// line, so the writer and reader must use the same spellings.
        /// </summary>
        private const string TOOL_BOX_ID_TOKEN = "TOOL_BOX_ID";
        private const string DRAWER_TOKEN = "DRAWER";
        private const string POSITION_TOKEN = "POSITION";
        private const string PARENT_POSITION_TOKEN = "PARENT_POSITION";
        private const string DESCRIPTION_TOKEN = "DESCRIPTION";
        private const string ULC_TOKEN = "ULC";
        private const string LRC_TOKEN = "LRC";
        #endregion
        
        public static ParsedFoamFile ParseFoamFile(string foamFileName)
        {
            var parsedFile = new ParsedFoamFile();
            var fileEncoding = FileEncoding.GetFileEncoding(foamFileName);

            using (var fileStream = File.Open(foamFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var foamStream = new StreamReader(fileStream, fileEncoding, true))
                {
                    parsedFile.HeaderInfo = ReadFoamFileInfoFromStreamReader(foamStream);
                }
            }
            using (var fileStream = File.Open(foamFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var foamStream = new StreamReader(fileStream, fileEncoding, true))
                {
                    parsedFile.FoamItems = ReadFoamItemsFromStreamReader(foamStream).ToList();
                }
            }
            // The header and summary are logged before Validate runs, so they appear in the log
            // even when validation rejects the file.
            Log.Write(parsedFile.HeaderInfo.LogInfo());
            Log.Write(parsedFile.GetSummaryString());
            parsedFile.Validate();
            return parsedFile;
        }

        /// <summary>
        /// Creates the target directory when it is missing. A bare file name has an empty directory
        /// part and skips that step. File.Create replaces any existing file, and the UTF-8 writer
        /// starts the new file with a byte-order mark.
        /// </summary>
        public static void WriteToFile(string foamFileName, int drawerNumber, ParsedFoamFile parsedFoamFile)
        {
            var directory = Path.GetDirectoryName(foamFileName);
            if (!string.IsNullOrEmpty(directory))
            {
                var existDirectory = new DirectoryInfo(directory);
                if (!existDirectory.Exists)
                {
                    existDirectory.Create();
                }
            }

            using (var fileStream = File.Create(foamFileName))
            {
                using (var foamStream = new StreamWriter(fileStream, Encoding.UTF8))
                {
                    WriteToStreamWriter(foamStream, drawerNumber, parsedFoamFile);
                }
            }
        }

        /// <summary>
        /// The StreamWriter is not disposed here, so the caller's stream stays open and remains the
        /// caller's to close. WriteToStreamWriter flushes the buffered text into it.
        /// </summary>
        public void WriteFoamFile(Stream stream, int drawerNumber, ParsedFoamFile parsedFoamFile)
        {
            var wstrm = new StreamWriter(stream, Encoding.UTF8);
            WriteToStreamWriter(wstrm, drawerNumber, parsedFoamFile);
        }

        /// <summary>
        /// A null header is replaced on the caller's ParsedFoamFile itself, not on a copy. LogInfo
        /// already ends in a newline, so WriteLine and the empty WriteLine leave two blank lines
        /// before the drawer line; drawer 3 gives "Drawer.s2.d3". On reading, neither the drawer
        /// line nor the numeric line starts a block: the drawer line does not parse as a type, and
        /// TryParseFoamObjectTypes rejects pure numbers.
        /// </summary>
        private static void WriteToStreamWriter(StreamWriter foamStream, int drawerNumber, ParsedFoamFile parsedFoamFile)
        {
            if (parsedFoamFile.HeaderInfo == null) parsedFoamFile.HeaderInfo = new FoamFileInfo();
            foamStream.WriteLine(parsedFoamFile.HeaderInfo.LogInfo());
            foamStream.WriteLine("");

            foamStream.WriteLine($"Drawer.s2.d{drawerNumber}");
            foamStream.WriteLine("96");
            if (parsedFoamFile.FoamItems != null)
            {
                foreach (var foamItem in parsedFoamFile.FoamItems)
                {
                    WriteFoamItemToStreamWriter(foamItem, foamStream, drawerNumber);
                }
            }

            foamStream.Flush();
        }

        /// <summary>
        /// The first line is the type name and the part number, which is what the reader uses to
        /// detect a block start. Legacy lines are written only when includeLegacyInfo is true, and
        /// the call here leaves it false. The reader skips those lines anyway. Silhouette, its Ulc
        /// and its RunCodes must all be non-null.
        /// </summary>
        private static void WriteFoamItemToStreamWriter(FoamFileItem foamItem, StreamWriter sw, int drawerNumber, bool includeLegacyInfo = false)
        {
            sw.WriteLine($"{foamItem.Type} {foamItem.PartNumber}");
            if (includeLegacyInfo)
            {
                if (foamItem.IsToolType())
                {
                    sw.WriteLine($"{TOOL_BOX_ID_TOKEN} 100");
                }
                sw.WriteLine($"{DRAWER_TOKEN} {DRAWER_TOKEN}-{drawerNumber}");
            }

            if (foamItem.IsToolType())
            {
                // Written as, for example, "POSITION S-7". The reader splits the line at its first
                // dash, so the number after "S-" is what it parses back.
                sw.WriteLine($"{POSITION_TOKEN} S-{foamItem.SNumber}");
                if (foamItem.ParentSNumber.HasValue)
                {
                    sw.WriteLine($"{PARENT_POSITION_TOKEN} S-{foamItem.ParentSNumber.Value}");
                }
                sw.WriteLine("DESCRIPTION " + foamItem.Description);
            }

            sw.WriteLine($"{ULC_TOKEN} {foamItem.Silhouette.Ulc.X} {foamItem.Silhouette.Ulc.Y}");
            // LRC is the inclusive lower-right corner. With ULC (10,20), width 5 and height 3 this
            // writes "LRC 14 22", and the reader recovers width 14-10+1 = 5 and height 22-20+1 =
            // 3.
            sw.WriteLine($"{LRC_TOKEN} {foamItem.Silhouette.Ulc.X + foamItem.Silhouette.Width - 1} {foamItem.Silhouette.Ulc.Y + foamItem.Silhouette.Height - 1}");

            // Each row is a strip count followed by offset/length pairs: strips (0,3) and (5,2)
            // give "2 0 3 5 2", and an empty row gives "0". The reader reads exactly Height rows,
            // so RunCodes must hold Height entries for the file to read back in step.
            foreach (var rc in foamItem.Silhouette.RunCodes)
            {
                var count = rc.Count();
                var line = count.ToString();
                foreach (var strip in rc)
                {
                    line += $" {strip.Offset} {strip.Length}";
                }
                sw.WriteLine(line);
            }
        }

        /// <summary>
        /// Splits each line at its first space into a key and the rest of the line. The rest keeps
        /// any trailing spaces. Reading stops at the first line whose first word exactly matches an
        /// enum name. This match is case-sensitive, unlike TryParseFoamObjectTypes. Unknown keys
        /// and lines without a space are ignored, and a repeated key keeps its last value.
        /// </summary>
        private static FoamFileInfo ReadFoamFileInfoFromStreamReader(StreamReader foamStream)
        {
            var info = new FoamFileInfo();
            var space = new char[] { ' ' };

            var objNames = Enum.GetNames(typeof(FoamObjectTypes));
            string currentLine;
            while ((currentLine = foamStream.ReadLine()) != null)
            {
                var tokens = currentLine.Split(space, 2);
                if (objNames.Contains(tokens[0])) break;
                if (tokens.Length > 1)
                {
                    switch (tokens[0])
                    {
                        case "CUSTOMER":
                            info.CUSTOMER = tokens[1];
                            break;
                        case "GO_ORDER":
                            info.GO_ORDER = tokens[1];
                            break;
                        case "EQP_ORDER":
                            info.EQP_ORDER = tokens[1];
                            break;
                        case "STORAGE":
                            info.STORAGE = tokens[1];
                            break;
                        case "KIT_NAME":
                            info.KIT_NAME = tokens[1];
                            break;
                        case "VERSION":
                            info.VERSION = tokens[1];
                            break;
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// Used both to find the start of each object block and to notice that a block ended
        /// without an LRC line. Rejecting integers keeps run-code lines and the numeric header
        /// line, such as "96", from being read as type values.
        /// </summary>
        private static bool TryParseFoamObjectTypes(string token, out FoamObjectTypes objectType)
        {
            // Name matching is case-insensitive, any white space at the beginning or end of name is ignored.
            // The number in the file is not value of the enum.
            return Enum.TryParse(token, true, out objectType) && !int.TryParse(token, out var _);
        }

        /// <summary>
        /// A lazy iterator: lines are read only as the caller enumerates, and ToList in
        /// ParseFoamFile drains it while the stream is still open. The outer loop skips lines until
        /// one starts with a type name. The inner loop then consumes that block's tokens until LRC,
        /// a failed token, end of file, or a line that starts another block. Run-code rows are read
        /// afterwards, and only for items that pass IsValidInfo.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<FoamFileItem> ReadFoamItemsFromStreamReader(StreamReader foamStream)
        {
            var lineNumber = 0;
            var spaceSeparator = new char[] { ' ' };
            var dashSeparator = new char[] { '-' };

            var currentLine = foamStream.ReadLine();
            ushort ushortParseValue1;
            ushort ushortParseValue2;
            // lineNumber counts the lines read so far, so it is the 1-based number of currentLine
            // and becomes the item's LineNumber at its type line.
            lineNumber++;

            while (currentLine != null)
            {
                var tokens = currentLine.Split(spaceSeparator, 2);

                if (!TryParseFoamObjectTypes(tokens[0], out var objType))
                {
                    // blank lines or lines we don't recognyze like the column header line
                    currentLine = foamStream.ReadLine();
                    lineNumber++;
                    continue;
                }

                var foamFileItem = new FoamFileItem {LineNumber = lineNumber, Type = objType, SNumber = -1, Silhouette = new SilData()};
                if (tokens.Length > 1)
                {
                    // The part number is the rest of the type line, trimmed; a type line with no
                    // space leaves PartNumber null, which IsValidInfo reports for tool types.
                    foamFileItem.PartNumber = tokens[1].Trim();
                }
                var foundDataObjectEnd = false;
                while (!foundDataObjectEnd)
                {
                    currentLine = foamStream.ReadLine();
                    lineNumber++;
                    // Running out of lines mid-block marks the item Incomplete. The outer loop
                    // then sees the null line and stops after yielding this item.
                    if (currentLine == null)
                    {
                        foundDataObjectEnd = true;
                        foamFileItem.AssignCondition(FoamFileParseConditionTypes.ParsingError, lineNumber, ToolControlSystem.LocalizedText.GUIStrings.Incomplete);
                        continue;
                    }

                    tokens = currentLine.Split(spaceSeparator, 2);
                    switch (tokens[0])
                    {
                        // Legacy TOOL_BOX_ID and DRAWER lines carry nothing the item keeps and are
                        // skipped.
                        case TOOL_BOX_ID_TOKEN:
                            continue;
                        case DRAWER_TOKEN: 
                            continue;
                        case POSITION_TOKEN:
                            tokens = currentLine.Split(dashSeparator, 2);
                            // The split is at the first dash, so "POSITION S-12" yields "12". A
                            // missing dash, a non-number, or a value outside 0-65535 records the
                            // error and ends the block.
                            if (tokens.Length < 2 || !ushort.TryParse(tokens[1], out ushortParseValue1))
                            {
                                foamFileItem.AssignTokenParsingCondition(POSITION_TOKEN, lineNumber, currentLine);
                                foundDataObjectEnd = true;
                                continue;
                            }
                            // this token has already been encountered an is not being overwritten
                            if (foamFileItem.SNumber != -1)
                            {
                                Log.Write(Log.Type.Operation, $"Repeated {POSITION_TOKEN} token at line {lineNumber}");
                                if (foamFileItem.SNumber == ushortParseValue1) continue;
                                foamFileItem.AssignDuplicateTokenParsingCondition(POSITION_TOKEN, lineNumber, currentLine);
                                foundDataObjectEnd = true;
                            }
                            else
                            {
                                foamFileItem.SNumber = ushortParseValue1;
                            }
                            continue;
                        case PARENT_POSITION_TOKEN:
                            tokens = currentLine.Split(dashSeparator, 2);
                            if (tokens.Length < 2 || !ushort.TryParse(tokens[1], out ushortParseValue1))
                            {
                                foamFileItem.AssignTokenParsingCondition(PARENT_POSITION_TOKEN, lineNumber, currentLine);
                                foundDataObjectEnd = true;
                                continue;
                            }
                            // this token has already been encountered an is not being overwritten
                            if (foamFileItem.ParentSNumber != null)
                            {
                                Log.Write(Log.Type.Operation, $"Repeated {PARENT_POSITION_TOKEN} token at line {lineNumber}");
                                if (foamFileItem.ParentSNumber.Value == ushortParseValue1) continue;
                                foamFileItem.AssignDuplicateTokenParsingCondition(PARENT_POSITION_TOKEN, lineNumber, currentLine);
                                foundDataObjectEnd = true;
                            }
                            else
                            {
                                foamFileItem.ParentSNumber = ushortParseValue1;
                            }
                            continue;
                        case DESCRIPTION_TOKEN:
                            // No text after the token gives an empty description. Because the
                            // repeat check tests for null, an empty description still counts as
                            // already present.
                            var desc = tokens.Length > 1 ? tokens[1].Trim() : string.Empty;
                            // this token has already been encountered an is not being overwritten
                            if (foamFileItem.Description != null)
                            {
                                Log.Write(Log.Type.Operation, $"Repeated {DESCRIPTION_TOKEN} token at line {lineNumber}");
                                if (foamFileItem.Description == desc) continue;
                                foamFileItem.AssignDuplicateTokenParsingCondition(DESCRIPTION_TOKEN, lineNumber, currentLine);
                                foundDataObjectEnd = true;
                            }
                            else
                            {
                                foamFileItem.Description = desc;
                            }
                            continue;
                        case ULC_TOKEN:
                            // Splitting into at most three parts leaves any extra text attached to
                            // the Y value, so "ULC 10 20 x" fails to parse instead of being
                            // silently truncated.
                            tokens = currentLine.Split(spaceSeparator, 3);
                            if (tokens.Length < 3 || !ushort.TryParse(tokens[1], out ushortParseValue1) || !ushort.TryParse(tokens[2], out ushortParseValue2))
                            {
                                foamFileItem.AssignTokenParsingCondition(ULC_TOKEN, lineNumber, currentLine);
                                foundDataObjectEnd = true;
                                continue;
                            }
                            // this token has already been encountered an is not being overwritten
                            if (foamFileItem.Silhouette.Ulc != null)
                            {
                                Log.Write(Log.Type.Operation, $"Repeated {ULC_TOKEN} token at line {lineNumber}");
                                if (foamFileItem.Silhouette.Ulc.X == ushortParseValue1 && foamFileItem.Silhouette.Ulc.Y == ushortParseValue2) continue;
                                foamFileItem.AssignDuplicateTokenParsingCondition(ULC_TOKEN, lineNumber, currentLine);
                                foundDataObjectEnd = true;
                            }
                            else
                            {
                                foamFileItem.Silhouette.Ulc = new XY(ushortParseValue1, ushortParseValue2);
                            }
                            continue;
                        case LRC_TOKEN:
                            // LRC ends the block whether it parses or not. An LRC that arrives
                            // before any ULC cannot form a window, so the item records ULC as the
                            // missing token.
                            foundDataObjectEnd = true;
                            tokens = currentLine.Split(spaceSeparator, 3);
                            if (tokens.Length < 3 || !ushort.TryParse(tokens[1], out ushortParseValue1) || !ushort.TryParse(tokens[2], out ushortParseValue2))
                            {
                                foamFileItem.AssignTokenParsingCondition(LRC_TOKEN, lineNumber, currentLine);
                                continue;
                            }
                            if (foamFileItem.Silhouette.Ulc == null)
                            {
                                foamFileItem.AssignCondition(FoamFileParseConditionTypes.MissingToken, lineNumber, ULC_TOKEN, currentLine);
                                continue;
                            }

                            // The corners are inclusive: ULC (10,20) with LRC (14,22) gives width
                            // 5 and height 3.
                            var width = ushortParseValue1 - foamFileItem.Silhouette.Ulc.X + 1;
                            var height = ushortParseValue2 - foamFileItem.Silhouette.Ulc.Y + 1;
                            if (foamFileItem.Silhouette.Width != -1)
                            {
                                Log.Write(Log.Type.Operation, $"Repeated {LRC_TOKEN} token at line {lineNumber}");
                                if (foamFileItem.Silhouette.Width == width && foamFileItem.Silhouette.Height == height) continue;
                                foamFileItem.AssignDuplicateTokenParsingCondition(LRC_TOKEN, lineNumber, currentLine);
                                foundDataObjectEnd = true;
                            }
                            else
                            {
                                foamFileItem.Silhouette.Width = width;
                                foamFileItem.Silhouette.Height = height;
                            }
                            continue;
                    }

                    // this probably means we didn't receive a LRC line on the object we were parsing
                    // this line (currentLine) is the next data object or it is some unknown line, but it will try to parse the next object from this line
                    if (TryParseFoamObjectTypes(tokens[0], out var _) || int.TryParse(tokens[0], out var _))
                    {
                        foundDataObjectEnd = true;
                    }
                }

                // Invalid items are yielded without reading run codes. The outer loop then skips
                // their run-code rows, because numeric lines never parse as types.
                if (!foamFileItem.IsValidInfo())
                {
                    yield return foamFileItem;
                    continue;
                }

                try
                {
                    // RUNLENGTH 
                    foamFileItem.Silhouette.RunCodes = new System.Collections.Generic.List<System.Collections.Generic.List<Strip>>();
                    // Reads exactly Height rows, each "count offset length ..."; "2 0 3 5 2"
                    // becomes strips (0,3) and (5,2). Too few numbers on a row, non-numeric text,
                    // or end of file all throw and are caught below.
                    for (var i = 0; i < foamFileItem.Silhouette.Height; i++)
                    {
                        currentLine = foamStream.ReadLine();
                        lineNumber++;
                        if (currentLine == null)
                        {
                            throw new Exception("Unexpected end of file");
                        }
                        tokens = currentLine.Split(spaceSeparator);
                        var j = 0;
                        var runCount = ushort.Parse(tokens[j++]);
                        var runCodes = new System.Collections.Generic.List<Strip>();
                        for (var k = 0; k < runCount; k++)
                        {
                            var strip = new Strip(ushort.Parse(tokens[j++]), ushort.Parse(tokens[j++]));
                            // A strip must end within the window: with width 5, a strip at offset
                            // 3 with length 3 reaches 6 and is rejected. The rest of that row is
                            // dropped, but the following rows are still read, and a later failing
                            // row replaces this condition.
                            if (strip.Offset + strip.Length > foamFileItem.Silhouette.Width)
                            {
                                var details = $"Width: {foamFileItem.Silhouette.Width}, Strip: {strip.Offset} {strip.Length}";
                                foamFileItem.AssignCondition(FoamFileParseConditionTypes.RunCodeExceedsWindow, lineNumber, details, currentLine);
                                break;
                            }
                            runCodes.Add(strip);
                        }
                        foamFileItem.Silhouette.RunCodes.Add(runCodes);
                    }
                    // Reads the line after the last row so the outer loop resumes from it. When a
                    // row fails and throws, currentLine stays on that row instead, and the outer
                    // loop resumes scanning from there.
                    currentLine = foamStream.ReadLine(); 
                    lineNumber++;
                }
                catch (Exception ex)
                {
                    // no reason to keep reading lines if there is a run code parsing error
                    foamFileItem.AssignCondition(FoamFileParseConditionTypes.RunCodeParsingError, lineNumber, ex.Message, currentLine);
                }
                yield return foamFileItem;
            }
        }
    }

}
