/*
 * Maps a node input pin and a shader sampler uniform to a texture unit number; Name sets the pin
 * and the uniform to the same string for the common case where they coincide.
 */
using OpenTK.Graphics.OpenGL;

namespace VideoLib.OpenGL {
    public struct TextureBinding {
        public string Pin { get; set; }
        public string Uniform { get; set; }
        public int Unit { get; set; }

        public string Name { set { Pin = value; Uniform = value; } }

        public TextureUnit TextureUnit {
            // Unit is an offset from Texture0, so Unit 1 converts to TextureUnit.Texture1 and
            // back.
            get { return (TextureUnit)(Unit + (int)TextureUnit.Texture0); }
            set { Unit = value - TextureUnit.Texture0; }
        }

        public override string ToString()
        {
            if (Pin == null)
                return string.Format("{0} => '{1}'", Unit, Uniform);
            else
                return string.Format("{0} => '{1}' (Pin '{2}')", Unit, Uniform, Pin);
        }
    }
}
