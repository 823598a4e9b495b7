using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms.Design;

namespace ObjectViews.Design
{
    /// <summary>
    /// Converts type names to types.
    /// </summary>
    public class TypeTypeConverter : TypeConverter
    {
        public TypeTypeConverter()
        {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Only string-to-Type conversion is customised. Converting out is left to the base
        /// TypeConverter.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Null, an empty string and any non-string value all give null. An unresolvable name also
        /// gives null, so callers cannot tell a bad name from no value.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is string)
            {
                string typeName = (string) value;
                if (typeName == string.Empty)
                {
                    return null;
                }

                // Without a throw flag, Type.GetType returns null for an unknown name. A name
                // without an assembly is looked up only in the calling assembly and mscorlib.
                return Type.GetType(typeName);
            }

            return null;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
