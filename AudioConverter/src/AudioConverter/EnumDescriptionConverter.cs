/*
 * Lets a property grid or any other TypeDescriptor user show enum values by their
 * DescriptionAttribute text and turn that text back into the value. Values without a description
 * fall back to the plain EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace AudioConverter.Lib
{
    /// <summary>
    /// Shows and takes each value of an enum by its [Description].
    /// </summary>
    public class EnumDescriptionConverter : EnumConverter
    {
        public EnumDescriptionConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum)
            {
                // Looks up the member by the value's name. A value that has no single member of
                // that name, such as combined flags, finds no field and falls back to the base
                // name.
                var attribute = EnumType.GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>();
                if (attribute != null)
                    return attribute.Description;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The public static fields of an enum are its members. The first member whose
            // description equals the text exactly, case included, wins; any other text is parsed
            // by the base converter as a member name.
            foreach (FieldInfo field in EnumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (value is string && field.GetCustomAttribute<DescriptionAttribute>()?.Description == (string)value)
                    return field.GetValue(null);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
