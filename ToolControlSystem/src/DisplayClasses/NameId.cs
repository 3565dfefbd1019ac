using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.DisplayClasses
{
    public class NameId : IScreenObject, I_IdObject
    {
        #region Construction

        public NameId(int id, string name)
        {
            DisplayName = name;
            Id = id;
        }

        #endregion

        #region Fields / Properties

        public string DisplayName { get; }

        public int Id { get; }

        #endregion

        #region Methods / Functions

        /// <summary>
        /// This is based completely on Id as it may be used in lists, and we do not want duplicates of
        /// items with the same Id but possibly a different name.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            //Check for null.
            NameId other = obj as NameId;
            if (other == null)
            {
                return false;
            }

            // Two instances with the same Id but different names compare equal, so list and set
            // lookups treat them as one item.
            return other.Id == Id;
        }

        /// <summary>
        /// The Id itself is the hash, which keeps hashing consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Id;
        }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// T must be an enum type, or Enum.GetValues throws; the (int) cast also fails for enums
        /// whose underlying type is not int.
        /// </summary>
        public static List<NameId> ConvertEnumeration<T>()
        {
            List<NameId> result = new List<NameId>();
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            foreach (object value in Enum.GetValues(typeof(T)))
            {
                // Names come from the enum's TypeConverter in the current UI culture, so they may
                // be localized text rather than member names.
                string name = converter.ConvertToString(null, CultureInfo.CurrentUICulture, value);
                result.Add(new NameId((int)value, name));
            }

            return result;
        }

        #endregion
    }
}
