using System;

namespace VideoLib.OpenGL
{
    /// <summary>
    /// Flags a property in a <see cref="FboNode"/> as being a uniform variable in the shader program.
    /// Additional texture parameters can be specified via <see cref="TextureUniformAttribute"/>.
    /// </summary>
    /// <see cref="FboNode"/>
    /// <see cref="TextureUniformAttribute"/>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    public sealed class UniformAttribute : Attribute
    {
        string name;

        public UniformAttribute()
        {
            name = "";
            Unit = 0;
        }

        public UniformAttribute(string name)
        {
            this.name = name;
        }

        public string Name { get { return name; } }

        public int Unit { get; set; }
    }
}
