/*
 * Turns user-defined field definitions into display objects, one per field, all reading and
 * writing one shared value array. Refresh passes that array to every display. A change to any
 * field's value or numeric text is re-raised as a single "Fields" change, and Dispose removes the
 * handlers the constructor added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlGUI.UserDefinedFields
{
    public class UdfDisplayContainer : NotifyPropertyChangedBase, IDisposable
    {
        public List<AbstractUserDefinedFieldDisplay> UserDefinedFields { get; }

        public UdfDisplayContainer(IEnumerable<WcfUserDefinedField> objectUserDefinedFields)
        {

            // A field's position in the input becomes its index into the value array, so the order
            // must match the instance values later given to Refresh.
            UserDefinedFields = objectUserDefinedFields.Select((i, index) =>
            {
                return UserDefinedFieldDisplayFactory.BuildUdfDisplay(i, index);
            }).ToList();

            UserDefinedFields.ForEach(udf => AddPropertyChangeHandler(udf, FieldChanged));
        }

        public void Dispose()
        {
            UserDefinedFields.ForEach(udf => RemovePropertyChangeHandler(udf));
        }

        private void FieldChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UserDefinedFieldDisplay<int?>.FieldValue) || e.PropertyName == nameof(UserDefinedFieldDisplayNumeric<int?>.FieldValueString))
            {
                OnPropertyChanged("Fields");
            }
        }

        public void Refresh(object[] instanceValues)
        {
            UserDefinedFields.ForEach(udf => udf.RefreshValues(instanceValues));
        }
    }
}
