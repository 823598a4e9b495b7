using System;
using System.ComponentModel;
using System.ComponentModel.Design;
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

                // The designer's type resolution service, where there is one, knows the project's
                // own assemblies; otherwise Type.GetType looks in this library and mscorlib. A name
                // neither finds is looked up in each loaded assembly. An unknown name gives null.
                ITypeResolutionService resolver = context == null ? null : (ITypeResolutionService) context.GetService(typeof(ITypeResolutionService));
                Type type = resolver != null ? resolver.GetType(typeName) : Type.GetType(typeName);
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (type == null)
                        type = assembly.GetType(typeName);
                }
                return type;
            }

            return null;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
