/*
 * Attribute that attaches display and range metadata to a property; AllowMultiple is false, so a
 * property carries at most one, and the class only stores the values without checking them.
 */
using System;

namespace VideoLib.Parameters
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ParameterAttribute : Attribute
    {
        private string friendlyName;
        private string description;
        private string groupId;
        private object minVal;
        private object maxVal;
        private object defaultVal;

        public ParameterAttribute()
        {
            friendlyName = null;
            description = "";
            groupId = "";
            minVal = null;
            maxVal = null;
            // Default starts as a boxed int 0 while Minimum and Maximum start as null, so code
            // reading Default from a property of another type gets an int unless Default is set.
            defaultVal = 0;
        }

        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// GroupName is kept in the groupId field; both start as an empty string.
        /// </summary>
        public string GroupName
        {
            get { return groupId; }
            set { groupId = value; }
        }

        public object Minimum
        {
            get { return minVal; }
            set { minVal = value; }
        }

        public object Maximum
        {
            get { return maxVal; }
            set { maxVal = value; }
        }

        public object Default
        {
            get { return defaultVal; }
            set { defaultVal = value; }
        }
    }
}
