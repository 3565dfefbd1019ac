using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// File format of an exported or scheduled report.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ReportAttachmentTypes
    {
        PDF,
        Csv,
        Rtf,
        Html,
        Tiff,
    }

    public static class ReportAttachmentTypesExtensions
    {
        /// <summary>
        /// The display text of the format, from its type converter.
        /// </summary>
        public static string GetLocalized(this ReportAttachmentTypes attachmentType)
        {
            return TypeDescriptor.GetConverter(typeof(ReportAttachmentTypes)).ConvertToString(attachmentType);
        }
    }
}
