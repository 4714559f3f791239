/*
 * Describes one settable property of a target type by pairing its reflection PropertyInfo with a
 * display name, description, group and optional minimum, maximum and default values. Both
 * constructors look up the property type's own IComparable<T>.CompareTo through an interface map,
 * and the range checks call that method by reflection. Incoming values are converted to the
 * property type with Convert.ChangeType before they are compared or written, so an int can be
 * passed for a double property. Equality and hashing rest only on the declaring type and property
 * name.
 */
using System;
using System.Reflection;

namespace VideoLib.Parameters {
    [System.Serializable]
    public struct ParameterInfo : IEquatable<ParameterInfo> {
        private readonly PropertyInfo propInfo;
        private readonly MethodInfo propertyTypeComparer;
        private readonly string name;
        private readonly string description;
        private readonly string groupId;
        private readonly object minVal;
        private readonly object maxVal;
        private readonly object defaultVal;

        public ParameterInfo(PropertyInfo pinfo, string theName, string theDescription, string groupName)
            : this() {
            propInfo = pinfo;
            name = theName;
            description = theDescription;
            groupId = groupName;
            // Without limits, IsInRange yields null and SetValueLimited writes the converted value
            // unchanged.
            minVal = maxVal = defaultVal = null;
            propertyTypeComparer = null;
            try {
                // GetInterfaceMap throws ArgumentException when the property type does not
                // implement IComparable of itself; the catch leaves the comparer null, which turns
                // off reflective range checks. InterfaceMethods[0] is CompareTo, the only method
                // of that interface.
                InterfaceMapping iMap = propInfo.PropertyType.GetInterfaceMap(typeof(IComparable<>).MakeGenericType(propInfo.PropertyType));
                propertyTypeComparer = iMap.InterfaceMethods[0];
            }
            catch (ArgumentException) {
            }
        }

        public ParameterInfo(PropertyInfo pinfo, string theName, string theDescription, string groupName, object min, object max, object theDefault)
            : this() {
            propInfo = pinfo;
            name = theName;
            description = theDescription;
            groupId = groupName;
            minVal = min;
            maxVal = max;
            defaultVal = theDefault;
            propertyTypeComparer = null;
            try {
                InterfaceMapping iMap = propInfo.PropertyType.GetInterfaceMap(typeof(IComparable<>).MakeGenericType(propInfo.PropertyType));
                propertyTypeComparer = iMap.InterfaceMethods[0];
            }
            catch (ArgumentException) {
            }
        }

        public bool Equals(ParameterInfo other) {
            // Labels, group and limits take no part, so two infos built over the same property
            // with different texts or ranges compare equal.
            return (propInfo.DeclaringType.Equals(other.propInfo.DeclaringType) && propInfo.Name.Equals(other.propInfo.Name));
        }

        public override bool Equals(object obj) {
            if (!(obj is ParameterInfo))
                return false;
            ParameterInfo pi = (ParameterInfo)obj;
            return (propInfo.DeclaringType.Equals(pi.propInfo.DeclaringType) && propInfo.Name.Equals(pi.propInfo.Name));
        }

        public override int GetHashCode() {
            // Uses the same two parts as Equals, so equal infos give equal hash codes.
            return propInfo.DeclaringType.GetHashCode() ^ propInfo.Name.GetHashCode();
        }

        public static bool operator ==(ParameterInfo p0, ParameterInfo p1) {
            return p0.Equals(p1);
        }

        public static bool operator !=(ParameterInfo p0, ParameterInfo p1) {
            return !p0.Equals(p1);
        }

        /// <summary>
        /// The .NET type of the parameter
        /// </summary>
        public Type ParamType { get { return propInfo.PropertyType; } }

        public Type TargetType { get { return propInfo.DeclaringType; } }

        /// <summary>
        /// The name of the parameter
        /// </summary>
        public string Name {
            get { return name; }
        }

        /// <summary>
        /// A description of what the parameter represents
        /// </summary>
        public string Description {
            get { return description; }
        }

        public string GroupName {
            get { return groupId; }
        }

        /// <summary>
        /// The lowest value this parameter can assume
        /// </summary>
        public Object Minimum {
            // Bounds are stored as given and converted on each read; a minimum stored as int 0 for
            // a double property comes back as 0.0.
            get { return minVal != null ? Convert.ChangeType(minVal, propInfo.PropertyType) : null; }
        }

        /// <summary>
        /// The highest value this parameter can assume
        /// </summary>
        public Object Maximum {
            get { return maxVal != null ? Convert.ChangeType(maxVal, propInfo.PropertyType) : null; }
        }

        public Object Default {
            get { return defaultVal != null ? Convert.ChangeType(defaultVal, propInfo.PropertyType) : null; }
        }

        public object GetValue(object instance) {
            return propInfo.GetValue(instance, null);
        }

        /// <summary>
        /// Returns null, meaning unknown, when there is no comparer or either bound is missing.
        /// Both bounds are inclusive: with range [0, 10], a value of 10 gives compareVal2 = 0 and
        /// so true.
        /// </summary>
        public bool? IsInRange(object value) {
            object oValue = Convert.ChangeType(value, propInfo.PropertyType);
            if (propertyTypeComparer != null && minVal != null && maxVal != null) {
                int compareVal1 = (int)propertyTypeComparer.Invoke(oValue, new object[] { Convert.ChangeType(minVal, propInfo.PropertyType) });
                int compareVal2 = (int)propertyTypeComparer.Invoke(oValue, new object[] { Convert.ChangeType(maxVal, propInfo.PropertyType) });
                return compareVal1 >= 0 && compareVal2 <= 0;
            }
            return null;
        }

        /// <summary>
        /// Skips the range test, though the conversion can still throw for a value that cannot
        /// become the property type.
        /// </summary>
        public void SetValueUnchecked(object instance, object value) {
            object oValue = Convert.ChangeType(value, propInfo.PropertyType);
            propInfo.SetValue(instance, oValue, null);
        }

        public void SetValue(object instance, object value) {
            // GetValueOrDefault(true) treats an unknown range as allowed, so properties without
            // both bounds or without a comparer are written without a check.
            if (!IsInRange(value).GetValueOrDefault(true)) {
                throw new ArgumentOutOfRangeException("value", string.Format("The parameter {0} cannot be set to {1}, it is outside the allowed range [{2} , {3}]", name, value, minVal, maxVal));
            }
            object oValue = Convert.ChangeType(value, propInfo.PropertyType);
            propInfo.SetValue(instance, oValue, null);
        }
        /// <summary>
        /// Clamps instead of throwing: with range [0, 10], 15 writes 10, -3 writes 0 and 4 writes
        /// 4. With no comparer or a missing bound, the converted value is written as is.
        /// </summary>
        public void SetValueLimited(object instance, object value) {
            object oValue = Convert.ChangeType(value, propInfo.PropertyType);
            if (propertyTypeComparer != null && minVal != null && maxVal != null) {
                int compareVal1 = (int)propertyTypeComparer.Invoke(oValue, new object[] { Convert.ChangeType(minVal, propInfo.PropertyType) });
                int compareVal2 = (int)propertyTypeComparer.Invoke(oValue, new object[] { Convert.ChangeType(maxVal, propInfo.PropertyType) });
                if (compareVal1 < 0) {
                    propInfo.SetValue(instance, Convert.ChangeType(minVal, propInfo.PropertyType), null);
                } else if (compareVal2 > 0) {
                    propInfo.SetValue(instance, Convert.ChangeType(maxVal, propInfo.PropertyType), null);
                } else
                    propInfo.SetValue(instance, oValue, null);
            } else
                propInfo.SetValue(instance, oValue, null);
        }

        public T GetValue<T>(object instance) {
            // Converts the stored property value to T, so an int property can be read as double.
            return (T)Convert.ChangeType(propInfo.GetValue(instance, null), typeof(T));
        }

        public void SetValue<T>(object instance, T value) where T : IComparable<T> {
            // Unlike IsInRange, each bound is tested on its own, so a single minimum or maximum is
            // enforced. Minimum and Maximum are already of the property type, so for a value type
            // T must be that exact type for these casts to unbox; the value is written without
            // conversion.
            if ((Minimum != null && value.CompareTo((T)Minimum) < 0) || (Maximum != null && value.CompareTo((T)Maximum) > 0)) {
                throw new ArgumentOutOfRangeException("value", string.Format("The parameter {0} cannot be set to {1}, it is outside the allowed range [{2} , {3}]", name, value, minVal, maxVal));
            }
            propInfo.SetValue(instance, value, null);
        }
    }
}
