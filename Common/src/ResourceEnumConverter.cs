using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Common
{
    /// <summary>
    /// Enum converter whose display texts come from a resource manager, under the key
    /// "TypeName_MemberName" (e.g. "SoundFiles_AccessGranted") in the requested culture. A member
    /// without a text, or one marked [NotLocalized], shows its own name. Text converts back to the
    /// member in the same way.
    /// </summary>
    public class ResourceEnumConverter : EnumConverter
    {
        private readonly ResourceManager mResourceManager;

        public ResourceEnumConverter(Type type, ResourceManager resourceManager)
            : base(type)
        {
            mResourceManager = resourceManager;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                return GetText(value, culture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (object member in Enum.GetValues(EnumType))
                {
                    if (string.Equals(GetText(member, culture), text, StringComparison.CurrentCulture))
                    {
                        return member;
                    }
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        private string GetText(object value, CultureInfo culture)
        {
            string name = Enum.GetName(EnumType, value);
            if (name == null)
            {
                return value.ToString();
            }

            // The marking attribute belongs to the parts that declare the enums, so it is known
            // here by its name.
            FieldInfo field = EnumType.GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field != null && field.GetCustomAttributes(false).Any(a => a.GetType().Name == "NotLocalizedAttribute"))
            {
                return name;
            }

            string text = null;
            try
            {
                text = mResourceManager?.GetString(EnumType.Name + "_" + name, culture ?? CultureInfo.CurrentUICulture);
            }
            catch (MissingManifestResourceException)
            {
            }
            return string.IsNullOrEmpty(text) ? name : text;
        }
    }
}
