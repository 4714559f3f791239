/*
 * Exception that records the type that was searched and the parameter name that was not found in
 * it.
 */
using System;

namespace VideoLib.Parameters
{
    public class ParameterNotFoundException : Exception
    {
        private readonly string name;
        private readonly Type target;

        public ParameterNotFoundException(Type searchedIn, string theName)
        {
            this.target = searchedIn;
            this.name = theName;
        }

        public string Name
        {
            get { return name; }
        }

        public Type Target
        {
            get { return target; }
        }

        public override string ToString()
        {
            // The text is built here from Name and Target.Name rather than passed to the base
            // exception.
            return string.Format("Parameter {0} not found in type {1}", name, target.Name);
        }

    }
}
