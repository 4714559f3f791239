/*
 * Finds tunable parameters by reflection: public properties that carry a ParameterAttribute become
 * ParameterInfo records holding the property, a display name, description, group, minimum, maximum
 * and default. Enumeration, lookup by name and default application each read only the first
 * matching attribute on a property. Display names come from the attribute's FriendlyName, or, when
 * that is null, from the property name split before each capital letter.
 */
namespace VideoLib.Parameters
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    internal delegate bool ValueSetter(object x);

    public static class ParameterReflector
    {
        #region Static Methods

        /// <summary>
        /// A non-null FriendlyName wins, even an empty one. Otherwise a space goes before every
        /// capital except the first character, e.g. "FrameRate" gives "Frame Rate" and "RGBMode"
        /// gives "R G B Mode".
        /// </summary>
        private static string GetName(string fName, string propName)
        {
           
            if( fName != null)
                return fName;
            StringBuilder sb = new StringBuilder();
            
            for(int charPos=0;charPos<propName.Length;charPos++)
            {
                if (Char.IsUpper(propName[charPos]) && charPos > 0) 
                {
                    sb.Append(' ');
                }
                sb.Append(propName[charPos]);
            }
            return sb.ToString();
        
        }
        
        public static List<ParameterInfo> EnumerateParameters(Type t)
        {
            return EnumerateParameters(t, true);
        }

        /// <summary>
        /// With traceHierarchy false, DeclaredOnly limits the search to properties declared on t
        /// itself, so inherited parameters are skipped.
        /// </summary>
        public static List<ParameterInfo> EnumerateParameters(Type t, bool traceHierarchy)
        {
            List<ParameterInfo> infos = new List<ParameterInfo>();

            var flags = BindingFlags.Instance | BindingFlags.Public;
            if (!traceHierarchy)
                flags |= BindingFlags.DeclaredOnly;

            var properties = t.GetProperties(flags);
            foreach (var prop in properties)
            {
                // Only properties with both a getter and a setter qualify; others are left out
                // without error even if they carry the attribute.
                if (!prop.CanRead || !prop.CanWrite)
                    continue;

                // The true argument includes attributes inherited from overridden members; if
                // several match, only the first is used.
                var attribs = prop.GetCustomAttributes(typeof(ParameterAttribute), true);
                if (attribs != null && attribs.Length > 0)
                {
                    var attrib = (ParameterAttribute)attribs[0];

                    infos.Add(new ParameterInfo(
                        prop,
                        GetName(attrib.FriendlyName,prop.Name),
                        attrib.Description,
                        attrib.GroupName,
                        attrib.Minimum,
                        attrib.Maximum,
                        attrib.Default
                        ));
                }
            }

            return infos;
        }

        /// <summary>
        /// Looks up a public property by exact name, without the read-write filter of
        /// EnumerateParameters, and throws ParameterNotFoundException both when the property is
        /// absent and when it has no ParameterAttribute.
        /// </summary>
        public static ParameterInfo FindParameter(Type t, string name)
        {
            var prop = t.GetProperty(name);
            if (prop == null)
                throw new ParameterNotFoundException(t, name);

            var attribs = prop.GetCustomAttributes(typeof(ParameterAttribute), true);
            if (attribs == null || attribs.Length <= 0)
                throw new ParameterNotFoundException(t, name);
            
            var attrib = (ParameterAttribute)attribs[0];

            return new ParameterInfo(
                prop,
                GetName(attrib.FriendlyName,prop.Name),
                attrib.Description,
                attrib.GroupName,
                attrib.Minimum,
                attrib.Maximum,
                attrib.Default
                );
        }

        /// <summary>
        /// Same lookup as FindParameter but reports failure by returning false; paramInfo is
        /// assigned only on success and otherwise keeps the caller's value.
        /// </summary>
        public static bool TryFindParameter(Type t, string name, ref ParameterInfo paramInfo)
        {
            PropertyInfo prop = t.GetProperty(name);

            if (prop == null)
                return false;

            var attribs = prop.GetCustomAttributes(typeof(ParameterAttribute), true);

            if ((attribs == null) || (attribs.Length <= 0))
                return false;

            var attrib = (ParameterAttribute)attribs[0];

            paramInfo = new ParameterInfo(prop, GetName(attrib.FriendlyName,prop.Name),
                                    attrib.Description, attrib.GroupName, attrib.Minimum, attrib.Maximum, attrib.Default);

            return true;
        }
        
        /// <summary>
        /// Sets every attributed public property on each object to the attribute's Default,
        /// converted with Convert.ChangeType to the property type; the property list comes from the
        /// first object's runtime type and is applied to all objects.
        /// </summary>
        public static void ApplyDefaults(params object[] objects)
        {
            // A null or empty argument list does nothing.
            if (objects == null || objects.Length <= 0) return;

            var t = objects[0].GetType();
            var properties = t.GetProperties();
            foreach (var property in properties)
            {
                var attribs = property.GetCustomAttributes(typeof(ParameterAttribute), true);
                if (attribs != null && attribs.Length > 0)
                {
                    var attrib = (ParameterAttribute)attribs[0];
                    // Conversion happens per object, e.g. an int Default of 25 on a float property
                    // is stored as 25f.
                    foreach (var obj in objects)
                        property.SetValue(obj, Convert.ChangeType(attrib.Default, property.PropertyType), null);
                }
            }
        }

        /// <summary>
        /// Conditional("DEBUG") removes every call to this method from non-DEBUG builds. It throws
        /// if any object's exact runtime type differs from type, so a derived type counts as a
        /// mismatch.
        /// </summary>
        [Conditional("DEBUG")]
        private static void CheckTypes(Type type, object[] objects)
        {
            for (int i = 0; i < objects.Length; ++i)
            {
                if (!objects[i].GetType().Equals(type))
                    throw new InvalidOperationException("The objects passed are not all of the same type");
            }
        }

        #endregion
    }
}
