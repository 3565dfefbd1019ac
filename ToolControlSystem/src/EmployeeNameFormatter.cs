/*
 * Formats an employee name last name first, adding each optional part only when it is non-empty.
 * For example, Doe, Jane, Q and PhD give "Doe, Jane Q. , PhD", and without a middle name give
 * "Doe, Jane , PhD".
 */
using System.Text;

namespace ToolControlSystem
{
    public static class EmployeeNameFormatter
    {
        public static string FormatEmployeeName(string first, string middle, string last, string title)
        {
            var sb = new StringBuilder();

            sb.Append(last);
            if (!string.IsNullOrEmpty(first))
            {
                sb.Append(", ");
                sb.Append(first);
                sb.Append(" ");
            }
            if (!string.IsNullOrEmpty(middle))
            {
                sb.Append(middle);
                sb.Append(". ");
            }
            if (!string.IsNullOrEmpty(title))
            {
                sb.Append(", ");
                sb.Append(title);
            }
            return sb.ToString();
        }
    }
}
