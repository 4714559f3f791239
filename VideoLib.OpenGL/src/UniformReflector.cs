/*
 * Finds the properties marked with UniformAttribute on an object and pairs each with its location
 * in a linked GL program. A name missing from the attribute comes from the property name with its
 * first letter lowercased. The results let node classes expose shader uniforms as ordinary C#
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace VideoLib.OpenGL
{
    public static class UniformReflector
    {
        /// <summary>
        /// Enumerate the uniform information structures for public or private instance properties, that have an UniformAttribute.
        /// </summary>
        /// <returns>An enumerable with the uniforms.</returns>
        public static IEnumerable<UniformInfo> EnumerateUniforms(object instance, int program)
        {
            var uniforms = new List<UniformInfo>();

            // Non-public properties are included, so private uniform properties such as
            // UndistortFilter's fc and kc are found.
            var properties = instance.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

            foreach (var property in properties)
            {
                // Only the first UniformAttribute on a property is used.
                var attrs = property.GetCustomAttributes(typeof(UniformAttribute), false);

                if (attrs != null && attrs.Length > 0)
                {
                    var attr = (UniformAttribute)attrs[0];

                    var name = attr.Name;
                    if (name == "")
                    {
                        // Lowercases the first letter: "Factor" becomes "factor" and
                        // "SampleOffset" becomes "sampleOffset".
                        name = property.Name.Substring(0, 1).ToLower() + property.Name.Substring(1);
                    }

                    // GL returns -1 for a name that is not an active uniform in the program; such
                    // entries are still added.
                    var location = GL.GetUniformLocation(program, name);

                    uniforms.Add(new UniformInfo(instance, property, name, location, attr));
                }
            }

            return uniforms;
        }
    }
}
