/*
 * Display objects that bind one user-defined field to one slot of a shared object array. The
 * factory picks the class and the value type from the field's data type. RefreshValues points a
 * display at an array, and after that reads and writes go straight to that slot. Numeric fields
 * add a text property that parses into the slot and reports parse errors through validation.
 */
using System;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.UserDefinedFields
{
    public abstract class AbstractUserDefinedFieldDisplay : AbstractDataErrorInfoProvider
    {
        public string FieldTitle { get; }
        public UserDefinedFieldDataTypes DataType { get; }
        public int MAX_STRING_LENGTH { get => 255; }

        protected readonly int mArrayIndex;

        /// <summary>
        /// Holds the caller's array itself, not a copy, so writes through FieldValue change the
        /// caller's data; it stays null until RefreshValues is called.
        /// </summary>
        protected object[] mValueArray;

        public AbstractUserDefinedFieldDisplay(WcfUserDefinedField udf, int arrayIndex)
        {
            FieldTitle = udf.NameText.ToString();
            this.DataType = udf.DataType;
            mArrayIndex = arrayIndex;
        }

        public virtual void RefreshValues(object[] valueArray)
        {
            mValueArray = valueArray;
            // An empty name signals that every property changed, so all bindings reread from the
            // new array.
            OnPropertyChanged(String.Empty);
        }
    }

    public class UserDefinedFieldDisplay<T> : AbstractUserDefinedFieldDisplay
    {
        public UserDefinedFieldDisplay(WcfUserDefinedField udf, int index) : base(udf, index)
        {
        }

        public T FieldValue
        {
            // A missing array reads as null. If the stored value's type differs from T the cast
            // throws, so the array must hold the type the factory chose.
            get => (T)mValueArray?[mArrayIndex];
            set
            {
                // Requires RefreshValues to have been called first, because no array is created
                // here.
                mValueArray[mArrayIndex] = value;
                OnPropertyChanged(nameof(FieldValue));
            }
        }
    }

    public class UserDefinedFieldDisplayNumeric<T> : UserDefinedFieldDisplay<T>
    {
        private string mFieldValueString;
        public UserDefinedFieldDisplayNumeric(WcfUserDefinedField udf, int index) : base(udf, index)
        {
        }

        public override void RefreshValues(object[] valueArray)
        {
            // The text starts from the stored number, or null when the array or the slot is empty.
            mFieldValueString = valueArray?[mArrayIndex]?.ToString();
            base.RefreshValues(valueArray);
        }

        public string FieldValueString
        {
            get => mFieldValueString;
            // Unparseable text is kept for display and validation, but the array keeps its last
            // valid number; empty text clears it.
            set
            {
                mFieldValueString = value;
                if (string.IsNullOrEmpty(value))
                {
                    mValueArray[mArrayIndex] = null;
                }
                // Empty text also reaches this switch, where the parse fails and the null set
                // above stays. For an Integer field, "42" stores 42 and "4x" keeps the previous
                // number; parsing uses the current culture.
                switch (DataType)
                {
                    case UserDefinedFieldDataTypes.Integer:
                        if (int.TryParse(value, out int result))
                        {
                            mValueArray[mArrayIndex] = result;
                        }
                        break;
                    case UserDefinedFieldDataTypes.Decimal:
                        if (decimal.TryParse(value, out decimal result2))
                        {
                            mValueArray[mArrayIndex] = result2;
                        }
                        break;
                    // Reached only for non-numeric types, which the factory never wraps in this
                    // class.
                    default:
                        throw new NotImplementedException(DataType.ToString());
                }

                OnPropertyChanged(nameof(FieldValueString));
            }
        }

        /// <summary>
        /// Uses the same parses as the setter, so text the setter refuses to store is exactly the
        /// text reported here as invalid.
        /// </summary>
        protected override ValidationError ValidateProperty(string propertyName)
        {
            if (propertyName == nameof(FieldValueString))
            {
                // Empty text is valid and clears the stored number.
                if (string.IsNullOrEmpty(mFieldValueString))
                {
                    return null;
                }

                switch (DataType)
                {
                    case UserDefinedFieldDataTypes.Integer:
                        if(!int.TryParse(mFieldValueString, out int result))
                        {
                            return new ValidationError(-1, ValidationErrorTypes.MustBeIntegerValue, FieldTypes.UserDefinedFields, FieldTitle);
                        }
                        break;
                    case UserDefinedFieldDataTypes.Decimal:
                        if(!decimal.TryParse(mFieldValueString, out decimal result2))
                        {
                            return new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.UserDefinedFields, FieldTitle);
                        }
                        break;
                    default:
                        break;
                }
            }
            return null;
        }
    }

    public static class UserDefinedFieldDisplayFactory
    {
        /// <summary>
        /// Integer and Decimal get the numeric class with its text property, while Text, Date and
        /// Boolean read and write the slot directly. Each value type is nullable or a reference
        /// type, so an empty slot reads as null.
        /// </summary>
        public static AbstractUserDefinedFieldDisplay BuildUdfDisplay(WcfUserDefinedField udf, int index)
        {
            switch (udf.DataType)
            {
                case UserDefinedFieldDataTypes.Integer:
                    return new UserDefinedFieldDisplayNumeric<int?>(udf, index);
                case UserDefinedFieldDataTypes.Text:
                    return new UserDefinedFieldDisplay<string>(udf, index);
                case UserDefinedFieldDataTypes.Date:
                    return new UserDefinedFieldDisplay<DateTime?>(udf, index);
                case UserDefinedFieldDataTypes.Decimal:
                    return new UserDefinedFieldDisplayNumeric<decimal?>(udf, index);
                case UserDefinedFieldDataTypes.Boolean:
                    return new UserDefinedFieldDisplay<bool?>(udf, index);
                default:
                    throw new NotImplementedException(udf.DataType.ToString());
            }
        }
    }
}
