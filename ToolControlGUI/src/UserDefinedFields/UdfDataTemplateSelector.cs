/*
 * Picks the editor template for a user defined field's value from the field's data type, using one
 * of five templates supplied through properties. WPF calls SelectTemplate for each item shown.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.UserDefinedFields
{
    /// <summary>
    /// Chooses the editor template from the field data type; items of any other kind get the string
    /// template.
    /// </summary>
    public class UdfDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StringTemplate { get; set; }
        public DataTemplate DateTemplate { get; set; }
        public DataTemplate NumberTemplate { get; set; }
        public DataTemplate CheckBoxTemplate { get; set; }
        public DataTemplate DecimalTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The choice follows the field's declared data type, not the value it currently holds.
            if (item is AbstractUserDefinedFieldDisplay udf)
            {
                switch (udf.DataType)
                {
                    case UserDefinedFieldDataTypes.Text:
                        return StringTemplate;
                    case UserDefinedFieldDataTypes.Decimal:
                        return DecimalTemplate;
                    case UserDefinedFieldDataTypes.Date:
                        return DateTemplate;
                    case UserDefinedFieldDataTypes.Boolean:
                        return CheckBoxTemplate;
                    case UserDefinedFieldDataTypes.Integer:
                        return NumberTemplate;
                    default:
                        // A data type with no case here throws instead of falling back, so a new
                        // enum value needs its own case.
                        throw new System.NotImplementedException(udf.DataType.ToString());
                }
            }

            // Any item that is not a field display, including null, gets the string template.
            return StringTemplate;
        }
    }
}
