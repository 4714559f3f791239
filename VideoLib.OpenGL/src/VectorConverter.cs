/*
 * TypeConverter that lets OpenTK Vector2, Vector3 and Vector4 values be edited as text. Vectors
 * are turned into strings through their own ToString. Strings are parsed back into a vector whose
 * type is chosen by the number of components.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using OpenTK;

namespace VideoLib.OpenGL {
    public class VectorConverter: TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(Vector2))
                return true;

            if (destinationType == typeof(Vector3))
                return true;

            if (destinationType == typeof(Vector4))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only conversion to string is handled here; every other pair goes to the base
            // converter.
            if (value is Vector2 && destinationType == typeof(string))
                return value.ToString();

            if (value is Vector3 && destinationType == typeof(string))
                return value.ToString();

            if (value is Vector4 && destinationType == typeof(string))
                return value.ToString();

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string) {
                try {
                    // Worked example: "(1, 2.5, 3)" loses its outer parentheses and splits on
                    // commas and spaces into "1", "", "2.5", "", "3". The empty entries are
                    // dropped, and the result is a Vector3. Square brackets, semicolons or plain
                    // spaces work the same way.
                    var str = ((string)value).Trim('(', ')', '[', ']');
                    var strComponents = str.Split(',', ';', ' ');
                    var components = strComponents.Where(x => x != "").Select(x => float.Parse(x.Trim())).ToArray();

                    // Counts other than 2, 3 or 4 leave the switch and fall through to the base
                    // ConvertFrom.
                    switch (components.Length) {
                    case 2:
                        return new Vector2(components[0], components[1]);
                    case 3:
                        return new Vector3(components[0], components[1], components[2]);
                    case 4:
                        return new Vector4(components[0], components[1], components[2], components[3]);
                    }
                }
                catch {
                    // A parse failure, such as a non-numeric component, is rethrown as an
                    // ArgumentException that names the input.
                    throw new ArgumentException($"Cannot convert '{value}' to OpenTK.Vector[234].");
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
