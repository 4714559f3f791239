using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;
using VideoLib.OpenGL;

namespace RGBZcamera.Library.XToon
{
    /// <c>XToonShader</c> is an <see cref="FboNode"/> to apply XToon style shading.
    public class XToonShader : FboNode
    {

        /// <summary>
        /// Attribute map to use for detail control.
        /// </summary>
        [DisplayName("Attribute map")]
        [UniformAttribute]
        [Category("X-Toon")]
        [Description("Attribute map to use for detail control.")]
        public AttributeMapType AttributeMap { get; set; }

        /// <summary>
        /// Select from existing toon textures or a custom one.
        /// </summary>
        private Look look;

        /// <summary>
        /// Assigning a look, even the same one, forces the next Draw to reload and re-upload the
        /// toon texture.
        /// </summary>
        [Category("X-Toon")]
        [Description("Select from existing toon textures or a custom one.")]
        public Look Look
        {
            get { return look; }
            set
            {
                // Setting Custom here keeps the bitmap already held, since UpdateToonTexture only
                // loads from resources for non-Custom looks.
                look = value;
                updateToonTexture = true;
            }
        }

        /// <summary>
        /// The toon texture used for rendering.
        /// </summary>
        private Bitmap toonTexture;

        /// <summary>
        /// Assigning a bitmap switches Look to Custom and marks it for upload on the next Draw.
        /// </summary>
        [DisplayName("Toon texture")]
        [ReadOnly(true)]
        [Category("X-Toon")]
        [Description("Toon texture used for rendering.")]
        public Bitmap ToonTexture
        {
            get { return toonTexture; }
            set
            {
                look = Look.Custom;
                toonTexture = value;
                updateToonTexture = true;
            }
        }



        /// <summary>
        /// Value range for depth smoothing and outline extraction.
        /// </summary>
        [UniformAttribute]
        [Description("Input depth range for depth-based attribute map.")]
        [Category("X-Toon")]
        [DisplayName("Depth range")]
        public Vector2 DepthRange { get; set; }

        /// <summary>
        /// The position/direction of the single point light source.
        /// </summary>
        [Description("Position or direction of the single point light source.")]
        [UniformAttribute]
        [Category("Shading")]
        [DisplayName("Light direction")]
        public Vector3 LightDirection { get; set; }

        /// <summary>
        /// The boolean indicates whether the light source 'position' is a position (<c>true</c>) or a direction (<c>false</c>).
        /// </summary>
        [Description("If set to true, will treat light position as a direction instead.")]
        [DisplayName("Is position?")]
        [UniformAttribute]
        [Category("Shading")]
        public bool IsPosition { get; set; }

        /// <summary>
        /// The diffuse component of the illumination.
        /// </summary>
        [Description("The amount of diffuse illumination to use.")]
        [UniformAttribute]
        [Category("Shading")]
        public float Diffuse { get; set; }

        /// <summary>
        /// The specular component of the illumination.
        /// </summary>
        [UniformAttribute]
        [Category("Shading")]
        [Description("The amount of specular illumination to use for the highlights attribute map.")]
        public float Specular { get; set; }

        /// <summary>
        /// The shininess of the material.
        /// </summary>
        [Category("Shading")]
        [UniformAttribute]
        [Description("The shininess of the material, the larger the more mirror-like.")]
        public float Shininess { get; set; }

        /// <summary>
        /// 	Moves the sequence number of outgoing <see cref="Frame"/>s by a specified amount.
        /// </summary>
        [Browsable(false)]
        public int SequenceNumberDelta { get; set; }

        /// <summary>
        /// A reference to the toon texture.
        /// </summary>
        [UniformAttribute("toonTexture", Unit = 1)]
        private Texture ToonTex { get; set; }

        /// <summary>
        /// The silhouette smoothing flag of the look.
        /// </summary>
        [UniformAttribute("silhouetteSmoothing")]
        private bool SilhouetteSmoothing { get { return (Look & Look.SilhouetteSmoothingOn) != 0; } }

        /// <summary>
        /// Starts true so the first Draw uploads a texture even before any property changes.
        /// </summary>
        private bool updateToonTexture = true;


        public XToonShader()
        {
            AttributeMap = AttributeMapType.DepthBased;
            // Goes through the Look setter, which also marks the toon texture for upload.
            Look = Look.DepthSmooth;
            DepthRange = new Vector2(0.4f, 1f);
            LightDirection = new Vector3(0.2f, 0.2f, -1f);
            IsPosition = false;
            Diffuse = 0.8f;
            Specular = 1f;
            Shininess = 20f;

            // Creates the default pins; Draw reads the one named "in".
            AddDefaultPins();
        }

        public override void Init()
        {
            // The first shader comes from a .vert resource but is compiled with the
            // fragment-shader type.
            programID = Utils.LinkShaders(
                Utils.CreateShaderFromResource("Shaders.Mesh.vert", ShaderType.FragmentShader),
                Utils.CreateShaderFromResource("XToon.XToon.frag")
            );
            // Only unit 0 is bound from a pin; unit 1 is filled from the ToonTex property,
            // matching its UniformAttribute unit.
            textureMap = new List<TextureBinding>
                {new TextureBinding {Pin = "in", Uniform = "points", Unit = 0}, new TextureBinding {Uniform = "toonTexture", Unit = 1}};

            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            AssertFrameProperties(inputs, FrameProps.Width | FrameProps.Height);
            // The sequence number is shifted by SequenceNumberDelta, so for example input 100 with
            // delta -2 gives 98.
            TextureFrame outFrame = new TextureFrame(inputs["in"].Width, inputs["in"].Height) { SequenceNumber = inputs["in"].SequenceNumber + SequenceNumberDelta };
            outFrame.Alloc();

            // Update the toon texture if necessary
            UpdateToonTexture();

            // Run the shader
            Draw(inputs, outFrame.Texture);
            return outFrame;
        }

        /// <summary>
        /// Updates the toon texture on the GPU if it needs updating.
        /// </summary>
        private void UpdateToonTexture()
        {
            // Skips work only when a texture exists and nothing changed; a missing texture always
            // forces a load.
            if (ToonTex != null && !updateToonTexture) return;

            // If we're selecting a default look, load the bitmap.
            if (Look != Look.Custom)
            {
                // The resource name is the enum value padded to two digits, so DepthSmooth (1)
                // loads "xtoon-01.png" and Joan_Pho_6 (21) loads "xtoon-21.png".
                const string pattern = "xtoon-{0:D2}.png";
                string name = String.Format(pattern, (int)(Look & ~Look.SilhouetteSmoothingOn));
                // The lookup is scoped by this type's namespace, so the png files must sit beside
                // this class in the resources.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType(), name))
                {
                    // A look without a matching resource fails here on the first Draw, not when
                    // the look is chosen.
                    if (stream == null) throw new Exception(String.Format("Resource '{0}' not found.", name));
                    toonTexture = new Bitmap(stream);
                }
            }

            // Create the texture if necessary
            if (ToonTex == null)
            {
                // The texture is sized from the first bitmap only and is never recreated, so later
                // bitmaps of a different size are uploaded into this same object.
                ToonTex = new Texture(ToonTexture.Width, ToonTexture.Height) { Wrap = TextureWrapMode.ClampToEdge };
            }

            // Upload
            ToonTex.Create(new BitmapFrame(ToonTexture));
            // Cleared only after a successful upload, so a failed load is retried on the next
            // frame.
            updateToonTexture = false;
        }
    }

    /// <c>AttributeMapType</c> represents the possible attribute maps in <see cref="XToonShader"/>.
    public enum AttributeMapType
    {
        /// <summary>
        /// Declared first, so it takes the value 0.
        /// </summary>
        None,

        /// <summary>
        /// Depth-based attribute map.
        /// </summary>
        DepthBased,

        /// <summary>
        /// Highlight-based (phong) attribute map.
        /// </summary>
        Highlights,

        DebugDepthAM = 3,
        DebugDiffuse = 4,
        DebugSpecular = 5,

        /// <summary>
        /// The tone's colour follows its intensity (the map's diagonal).
        /// </summary>
        ColorIntensity = 6,
    }

    /// <c>Look</c> represents the possible toon looks in <see cref="XToonShader"/>.
    public enum Look
    {
        /// <summary>
        /// Used when the user provides their own.
        /// </summary>
        Custom = 0,

        /// <summary>
        /// Normal XToon look of three shades.
        /// </summary>
        DepthSmooth = 1,

        /// <summary>
        /// The value is the number in the resource file name, so renumbering a look changes which
        /// png it loads.
        /// </summary>
        DepthSmoothSoft = 2,

        DepthHard = 3,

        DepthHardSoft = 4,

        Highlights = 5,

        /// <summary>
        /// One of the greyscale toon shaders.
        /// </summary>
        Sakuma_Glow_0 = 6,

        /// <summary>
        /// One of the greyscale toon shaders.
        /// </summary>
        Sakuma_Glow_2 = 7,

        /// <summary>
        /// One of the greyscale toon shaders.
        /// </summary>
        Sakuma_Glow_4 = 8,

        /// <summary>
        /// One of the greyscale toon shaders.
        /// </summary>
        Sakuma_Soft_0 = 9,

        /// <summary>
        /// One of the greyscale toon shaders.
        /// </summary>
        Sakuma_Soft_2 = 10,

        /// <summary>
        /// One of the greyscale toon shaders.
        /// </summary>
        Sakuma_Soft_4 = 11,

        /// <summary>
        /// One of the XToon composition shaders.
        /// </summary>
        Joan_Att_0 = 12,

        /// <summary>
        /// One of the XToon composition shaders.
        /// </summary>
        Joan_Omp_1 = 13,

        /// <summary>
        /// One of the XToon composition shaders.
        /// </summary>
        Joan_Omp_2 = 14,

        /// <summary>
        /// One of the XToon composition shaders.
        /// </summary>
        Joan_Omp_3 = 15,

        /// <summary>
        /// One of the XToon composition shaders.
        /// </summary>
        Joan_Pho_1 = 16,

        /// <summary>
        /// One of the XToon composition shaders.
        /// </summary>
        Joan_Pho_2 = 17,

        /// <summary>
        /// One of the XToon composition shaders.
        /// </summary>
        Joan_Pho_3 = 18,

        /// <summary>
        /// One of the XToon composition shaders.
        /// </summary>
        Joan_Pho_4 = 19,

        /// <summary>
        /// One of the XToon composition shaders.
        /// </summary>
        Joan_Pho_5 = 20,

        /// <summary>
        /// One of the XToon composition shaders.
        /// </summary>
        Joan_Pho_6 = 21,

        /// <summary>
        /// Yellow highlights over the tone.
        /// </summary>
        YellowHighlight = 22,

        /// <summary>
        /// Flag, combined with a look: smooths the normals along silhouettes.
        /// </summary>
        SilhouetteSmoothingOn = 0x100,
    }
}
