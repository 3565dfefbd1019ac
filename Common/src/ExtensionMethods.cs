using System;
using System.Linq;
using System.Reflection;

namespace Common
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The string with tabs turned into spaces and the whitespace at both ends removed; null
        /// becomes the empty string.
        /// </summary>
        public static string CleanUpString(this string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Replace('\t', ' ').Replace('\v', ' ').Trim();
        }

        /// <summary>
        /// Cleans every public writable string property of the object in place (see
        /// <see cref="CleanUpString"/>), except that a null marked IsDbNullable stays null.
        /// Properties of nested objects are left alone.
        /// </summary>
        public static void CleanUpStringProperties(this object item)
        {
            if (item == null)
            {
                return;
            }

            foreach (PropertyInfo property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.PropertyType == typeof(string) && property.CanRead && property.CanWrite
                    && property.GetIndexParameters().Length == 0 && property.GetSetMethod() != null)
                {
                    string value = (string)property.GetValue(item);
                    // A property the database may hold as null (marked IsDbNullable) keeps its null.
                    if (value == null && property.GetCustomAttributes(true).Any(a => a.GetType().Name == "IsDbNullable"))
                    {
                        continue;
                    }
                    property.SetValue(item, value.CleanUpString());
                }
            }
        }

        /// <summary>
        /// Puts <paramref name="prefix"/> in front of every line of the text.
        /// </summary>
        public static string PrependAllLines(this string text, string prefix)
        {
            if (text == null)
            {
                return null;
            }
            string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            return string.Join(Environment.NewLine, lines.Select(line => prefix + line));
        }

        /// <summary>
        /// The text as one CSV field: quoted, with its quotes doubled, when it holds a comma, a
        /// quote or a line break.
        /// </summary>
        public static string FormatStringForCsv(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            }
            return text;
        }

        /// <summary>
        /// string.Format with this string as the format.
        /// </summary>
        public static string Fmt(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// The bytes as hexadecimal pairs separated by spaces, e.g. "0A FF 01".
        /// </summary>
        public static string ToHexString(this byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }
            return BitConverter.ToString(data).Replace('-', ' ');
        }
    }
}
