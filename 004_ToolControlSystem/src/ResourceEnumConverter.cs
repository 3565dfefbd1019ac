using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using ToolControlSystem.Enums;

namespace Common
{
    /// <summary>
    /// Enum converter whose display text comes from a resource manager under the key
    /// "EnumTypeName_MemberName". Members marked NotLocalized, and members the resources lack, show
    /// their own name. A flags value that is no single member shows its set members joined by ", ".
    /// </summary>
    public class ResourceEnumConverter : EnumConverter
    {
        private readonly ResourceManager mResourceManager;
        private readonly bool mIsFlagEnum;

        public ResourceEnumConverter(Type type, ResourceManager resourceManager) : base(type)
        {
            mResourceManager = resourceManager;
            mIsFlagEnum = type.IsDefined(typeof(FlagsAttribute), false);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && (value.GetType() == EnumType || value.GetType() == Enum.GetUnderlyingType(EnumType)))
            {
                var enumValue = (Enum)Enum.ToObject(EnumType, value);
                if (Enum.IsDefined(EnumType, enumValue))
                {
                    return GetText(enumValue, culture);
                }
                if (mIsFlagEnum)
                {
                    var setFlags = Enum.GetValues(EnumType).Cast<Enum>()
                        .Where(flag => Convert.ToUInt64(flag) != 0 && enumValue.HasFlag(flag))
                        .Select(flag => GetText(flag, culture));
                    return string.Join(", ", setFlags);
                }
                return enumValue.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (Enum enumValue in Enum.GetValues(EnumType))
                {
                    if (GetText(enumValue, culture) == text)
                    {
                        return enumValue;
                    }
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        private string GetText(Enum value, CultureInfo culture)
        {
            string name = value.ToString();
            FieldInfo field = EnumType.GetField(name);
            if (field == null || field.IsDefined(typeof(NotLocalizedAttribute), false))
            {
                return name;
            }
            return mResourceManager.GetString(EnumType.Name + "_" + name, culture) ?? name;
        }
    }
}
