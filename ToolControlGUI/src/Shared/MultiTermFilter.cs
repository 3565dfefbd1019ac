using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlGUI.Shared
{
    public class MultiTermFilter
    {
        /// <summary>
        /// The spaces are part of the keywords, so only whole words separated by spaces split the
        /// text; matching is case-sensitive, so "and" does not split.
        /// </summary>
        private const string AND_KEYWORD = " AND ";
        private const string OR_KEYWORD = " OR ";

        public MultiTermFilter(string filterText)
        {
            Refresh(filterText);
        }

        public string FilterText { get; private set; }

        public void Refresh(string filterText)
        {
            FilterText = filterText;
            // A null text leaves SplitFilter null, which IsActive treats as inactive.
            SplitFilter = FilterTextMultiTermSplitter(filterText);
        }

        public List<List<string>> SplitFilter { get; private set; }

        private List<List<string>> FilterTextMultiTermSplitter(string filterText)
        {
            if (filterText == null)
                return null;

            // For example, "a AND b OR c" becomes [[a, b], [c]]. OR groups that contain only
            // blanks are dropped.
            var multiTermSplittedByOR = SplitNonEmpty(OR_KEYWORD, filterText)
                                            .Select(orTerm => SplitNonEmpty(AND_KEYWORD, orTerm))
                                            .Where(andTerms => andTerms.Count > 0)
                                            .ToList();
            return multiTermSplittedByOR;
        }

        public bool IsActive => SplitFilter?.Count > 0;

        /// <summary>
        /// Checks the filter against a string value. All filter strings are trimmed. Filter strings separated by 'OR' are treated as possibilities; the value needs to match only one of the OR terms.
        /// Filter strings within an OR term that are separated by 'AND' must all match.
        /// </summary>
        /// <returns>True if the value matches the filter or the filter is empty, else false.</returns>
        public bool IsMatch(string value)
        {
            // The filter terms are trimmed here, but the value is not. A null value throws when
            // the filter is active.
            var result = !IsActive || SplitFilter.Any(andTerms => andTerms.All(filterString => value.IndexOf(filterString.Trim(), StringComparison.OrdinalIgnoreCase) >= 0));
            return result;
        }

        internal static List<string> SplitNonEmpty(string keyword, string value)
        {
            return value.Split(new[] { keyword }, StringSplitOptions.None)
                        .Where(v => !string.IsNullOrWhiteSpace(v))
                        .ToList();
        }
    }
}
