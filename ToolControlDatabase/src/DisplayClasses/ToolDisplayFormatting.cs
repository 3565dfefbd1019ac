/*
 * Turns a user-written display formatting string into a composite format string and fills it from
 * a tool display. In the formatting string, "{n}" names one of four built-in fields and "{uID}"
 * names a master-tool user-defined field. ConvertDisplayFormattingToStringFormat renumbers the UDF
 * items and keeps at most two lines. An instance lazily builds one argument array per tool: the
 * built-in values first, then the UDF values. PrimaryGridData and DetailsData both format against
 * that same array. Static helpers also produce column headers, field pick lists, default formats
 * and validation errors from the same item syntax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ValueTupleFieldFormatRules = System.ValueTuple<int, System.Func<string>, System.Func<ToolControlDatabase.DisplayClasses.AbstractToolDisplay, object>>;

namespace ToolControlDatabase.DisplayClasses
{
    public class ToolDisplayFormatting
    {
        /// <summary>
        /// Used both to trim formats to this many lines and to reject formats that have more.
        /// </summary>
        private const int MAX_VERTICAL_LINES = 2;

        private const string UDF_PREFIX = "u";
        /// <summary>
        /// The built-in fields take argument indices 0 to 3, so UDF arguments start at index 4.
        /// </summary>
        private const int MAX_STATIC_FORMATTING_ARGS_INDEX = 3;

        /// <summary>
        /// Maps a field name to its argument index, a header text factory and a value getter. The
        /// header is a function so the localized text is read each time it is asked for.
        /// </summary>
        private static readonly Dictionary<string, ValueTupleFieldFormatRules> StaticFieldsFormattingDictionary =
                new Dictionary<string, ValueTupleFieldFormatRules>()
                {
                    {nameof(WcfMasterTool.PartNumber), new ValueTupleFieldFormatRules(
                        0, () => ToolControlSystem.LocalizedText.GUIStrings.PartNumber, td => td.MasterTool.PartNumber)},
                    {nameof(WcfMasterTool.Description), new ValueTupleFieldFormatRules(
                        1, () => ToolControlSystem.LocalizedText.GUIStrings.Description, td => td.MasterTool.Description)},
                    {nameof(WcfTool.SerialNumber), new ValueTupleFieldFormatRules(
                        2, () => ToolControlSystem.LocalizedText.GUIStrings.SerialNumber, td => td.ToolInfo?.SerialNumber)},
                    {nameof(WcfTool.CustomerID), new ValueTupleFieldFormatRules(
                        3, () => ToolControlSystem.LocalizedText.GUIStrings.CustomerId, td => td.ToolInfo?.CustomerID)},
                };

        private readonly string mPrimaryStringFormat;
        private readonly string mDetailsStringFormat;
        /// <summary>
        /// Computed on the first formatted read and then shared by both formats, so the tool is
        /// read only once.
        /// </summary>
        private readonly Lazy<object[]> mFormatArgsLazy;

        public ToolDisplayFormatting(AbstractToolDisplay toolDisplay, string primaryStringFormat, string detailsStringFormat)
        {
            mPrimaryStringFormat = primaryStringFormat;
            mDetailsStringFormat = detailsStringFormat;
            mFormatArgsLazy = new Lazy<object[]>(() => GetFormatArgs(toolDisplay));
        }

        public object[] GetFormatArgs(AbstractToolDisplay toolDisplay)
        {
            // Four null slots, filled by index so the order of the dictionary entries does not
            // matter.
            List<object> staticFieldsList = Enumerable
                .Range(0, MAX_STATIC_FORMATTING_ARGS_INDEX + 1)
                .Select(_ => (object) null)
                .ToList();
            foreach (var (idx, _, fieldProp) in StaticFieldsFormattingDictionary.Values)
                staticFieldsList[idx] = fieldProp.Invoke(toolDisplay);

            // The i-th UDF value lands at index 4+i. ConvertDisplayFormattingToStringFormat gives
            // that same index to the i-th UDF in its list, so both sequences must be in the same
            // order.
            return staticFieldsList.Concat(toolDisplay.MasterTool.UserDefinedFieldsForDisplay).ToArray();
        }

        public string PrimaryGridData => GetFormattedToolData(mPrimaryStringFormat);
        public string DetailsData => GetFormattedToolData(mDetailsStringFormat);

        private string GetFormattedToolData(string stringFormat)
        {
            // A format item whose index is at or past the array length makes string.Format throw a
            // FormatException.
            return string.Format(stringFormat, mFormatArgsLazy.Value);
        }

        public static string ConvertDisplayFormattingToStringFormat(
                List<WcfUserDefinedField> masterToolUdfs,
                string displayFormatting)
        {
            var stringFormat = displayFormatting;
            // Example: with UDFs 17 and 42 in that list order, "{1} {u42}\n{u17}" becomes "{1}
            // {5}" and "{4}", joined by a newline.
            int argIdx = MAX_STATIC_FORMATTING_ARGS_INDEX + 1;
            masterToolUdfs.ForEach(udf =>
            {
                stringFormat = stringFormat.Replace("{" + UDF_PREFIX + udf.ID + "}", "{" + argIdx++ + "}");
            });
            // Splits on the two literal characters backslash and n, not on a real newline
            // character.
            var lines = stringFormat.Split(new string[] { @"\n" }, StringSplitOptions.None);
            return ApplyNewLineFormatting(lines);
        }

        public static string GetColumnHeaderFromFormatting(
            List<WcfUserDefinedField> masterToolUdfs,
            string displayFormatting)
        {
            // Headers follow the same rule of at most two lines, joined by newlines.
            return ApplyNewLineFormatting(GetColumnHeaderList(masterToolUdfs, displayFormatting));
        }

        public static IEnumerable<string> GetColumnHeaderList(
            List<WcfUserDefinedField> masterToolUdfs,
            string displayFormatting)
        {
            var unrecognizedHeaderText = ToolControlSystem.LocalizedText.GUIStrings.Error;

            return GetFormatItems(displayFormatting)
                .Select(item =>
                {
                    // For example, "u17" looks up the UDF with ID 17. An ID that is unknown or not
                    // a number gives the localized error text.
                    if (item.StartsWith(UDF_PREFIX))
                    {
                        if (int.TryParse(item.Replace(UDF_PREFIX, string.Empty), out int udfId))
                            return masterToolUdfs
                                .FirstOrDefault(udf => udf.ID == udfId)
                                ?.NameText.ToString()
                                ?? unrecognizedHeaderText;
                    }
                    else if (int.TryParse(item, out int idx))
                    {
                        // A missing index yields a default tuple whose header function is null, so
                        // the result falls through to the error text. For example, "7" gives the
                        // error text.
                        return StaticFieldsFormattingDictionary.Values
                            .FirstOrDefault(v => v.Item1 == idx)
                            .Item2?.Invoke()
                            ?? unrecognizedHeaderText;
                    }

                    return unrecognizedHeaderText;
                });
        }

        public static IEnumerable<string> GetFormatItems(string displayFormatting)
        {
            // "{0} x {u3}" splits into "", "0} x " and "u3}". Only the pieces that contain '}' are
            // kept, and each is cut at it, giving "0" and "u3".
            return displayFormatting
                .Split('{')
                .Where(f => f.Contains('}'))
                .Select(f => f.Split('}')[0]);
        }

        private static string ApplyNewLineFormatting(IEnumerable<string> lines)
        {
            // A third line and any lines after it are dropped.
            return string.Join(Environment.NewLine, lines.Take(MAX_VERTICAL_LINES));
        }

        public static string GetPrimaryFormattingDefault()
        {
            return GetStringFormatIndexForField(nameof(WcfMasterTool.PartNumber));
        }

        public static string GetDetailsFormattingDefault()
        {
            return GetStringFormatIndexForField(nameof(WcfMasterTool.Description));
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name that is not a key. The defaults give "{0}" for
        /// part number and "{1}" for description.
        /// </summary>
        private static string GetStringFormatIndexForField(string field)
        {
            var fieldMapping = StaticFieldsFormattingDictionary[field];
            return "{" + fieldMapping.Item1 + "}";
        }

        public static List<FieldChoice> GetFieldChoices(List<WcfUserDefinedField> masterToolUdfs)
        {
            // Each choice's Reference is the token written inside braces: "0" to "3" for built-in
            // fields, or "u" plus the ID for a UDF.
            return StaticFieldsFormattingDictionary.Values
                    .Select(v => new FieldChoice(v.Item2(), v.Item1.ToString()))
                .Concat(masterToolUdfs
                    .Select(udf => new FieldChoice(udf.NameText.ToString(), UDF_PREFIX + udf.ID)))
                .ToList();
        }

        public static List<ValidationError> Validate(string displayFormatting)
        {
            List<ValidationError> validationErrors = new List<ValidationError>();
            // Null or empty input yields a single error and skips the line and item checks.
            if (string.IsNullOrEmpty(displayFormatting))
            {
                validationErrors.Add(new ValidationError(-1,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.DisplayFormatting,
                    string.Empty));
            }
            else
            {
                // Counts literal backslash-n pairs. For example, "A\nB\nC" has two, which makes
                // three lines and goes over the limit of two.
                var numVerticalLines = Regex.Matches(displayFormatting, @"\\n").Count + 1;
                if (MAX_VERTICAL_LINES < numVerticalLines)
                {
                    validationErrors.Add(new ValidationError(
                        -1,
                        ValidationErrorTypes.Invalid,
                        FieldTypes.DisplayFormatting,
                        displayFormatting,
                        $"Too many vertical lines (limit = {MAX_VERTICAL_LINES}"));
                }

                // Each item that is neither "u" plus an integer nor an integer no greater than 3
                // adds an error. Whether the UDF ID exists is not checked here.
                validationErrors.AddRange(GetFormatItems(displayFormatting)
                    .Where(item => false ==
                        (
                            (item.StartsWith(UDF_PREFIX) &&
                             int.TryParse(item.Replace(UDF_PREFIX, string.Empty), out int udfId))
                            ||
                            (int.TryParse(item, out int staticIdx) && (staticIdx <= MAX_STATIC_FORMATTING_ARGS_INDEX))
                        ))
                    .Select(invalidItem => new ValidationError(
                        -1,
                        ValidationErrorTypes.Invalid,
                        FieldTypes.DisplayFormatting,
                        displayFormatting + " (" + invalidItem + ")"))
                );
            }

            return validationErrors;
        }

        /// <summary>
        /// One selectable field; ToString returns DisplayName so list controls show the readable
        /// name.
        /// </summary>
        public class FieldChoice
        {
            public string DisplayName { get; }

            public string Reference { get; }

            public FieldChoice(string displayName, string reference)
            {
                DisplayName = displayName;
                Reference = reference;
            }

            public override string ToString()
            {
                return DisplayName;
            }
        }
    }
}
