/*
 * Separates foreground from background by comparing each pixel of the "points" input against a
 * background plane and writing the result over the "colour" input, using a shader program run
 * through FboNode. Properties marked UniformAttribute hold the plane, threshold, matte display
 * flag, fill colour and matting technique for the shader. Init must run before Draw: it links the
 * program and binds the two input textures, and then calls base.Init. Draw checks that both inputs
 * have a width and height, allocates an output that matches the colour frame, and renders into its
 * texture.
 */
using System.ComponentModel;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib.Frames;
using VideoLib.OpenGL;

namespace RGBZcamera.Library
{
    /// <summary>
    /// <c>BackgroundSubtraction</c> is an <see cref="FboNode"/> for depth-based background subtraction.
    /// </summary>
    public class BackgroundSubtraction : FboNode
    {
        /// <summary>
        /// 	Background plane equation for background subtraction (<c>Xx+Yy+Zy+W=0</c>).
        /// </summary>
        [Description("Background plane equation for background subtraction (Xx+Yy+Zy+W=0).")]
        [UniformAttribute]
        [DisplayName("Background plane")]
        [Category("Background")]
        public Vector4 BackgroundPlane { get; set; }
        /// <summary>
        /// The plane is serialized only when it differs from the constructor default (0, 0, -1, 1),
        /// and Reset restores that same value.
        /// </summary>
        public bool ShouldSerializeBackgroundPlane() { return !BackgroundPlane.Equals(new Vector4(0f, 0f, -1f, 1f)); }
        public void ResetBackgroundPlane() { BackgroundPlane = new Vector4(0f, 0f, -1f, 1f); }

        /// <summary>
        /// 	Threshold for background segmentation.
        /// </summary>
        [UniformAttribute]
        [Description("Threshold for background segmentation.")]
        [Category("Background")]
        [DefaultValue(float.NegativeInfinity)]
        [DisplayName("Plane threshold")]
        public float PlaneThreshold { get; set; }

        [UniformAttribute]
        public bool ShowMatte { get; set; }
        
        [UniformAttribute]
        public Vector3 BackgroundColour { get; set; }
        public bool ShouldSerializeBackgroundColour() { return !BackgroundColour.Equals(new Vector3(0f, 0f, 0f)); }
        public void ResetBackgroundColour() { BackgroundColour = new Vector3(0f, 0f, 0f); }

        [UniformAttribute]
        public MattingTechnique MattingTechnique { get; set; }

        /// <summary>
        /// Creates default parameters for the <see cref="BackgroundSubtraction"/> filter.
        /// </summary>
        public BackgroundSubtraction()
        {
            BackgroundPlane = new Vector4(0, 0, -1, 1);
            // This matches the DefaultValue attribute above, so a new instance shows this
            // threshold as unchanged.
            PlaneThreshold = float.NegativeInfinity;
            ShowMatte = false;
            BackgroundColour = new Vector3(0, 0, 0);
            MattingTechnique = MattingTechnique.BlurredBinaryMatte;
            AddInputPins("colour", "points");
            AddOutputPin("out");
        }

        public override void Init()
        {
            // programID is assigned before base.Init is called at the end of this method.
            programID = Utils.LinkShaders(
                Utils.CreateShaderFromResource("Shaders.Mesh.vert", ShaderType.FragmentShader),
                Utils.CreateShaderFromResource("Shaders.BackgroundSubtraction.frag")
            );
            // The texture names match the input pin names added in the constructor: colour is
            // bound to unit 0 and points to unit 1.
            textureMap = new List<TextureBinding>
                {new TextureBinding {Name = "colour", Unit = 0}, new TextureBinding {Name = "points", Unit = 1}};

            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            AssertFrameProperties(inputs, FrameProps.Width | FrameProps.Height);
            // The output is sized from the colour frame, so the points frame is only required to
            // have a width and height.
            TextureFrame outFrame = TextureFrame.CreateToMatch(inputs["colour"]);
            outFrame.Alloc();
            Draw(inputs, outFrame.Texture);
            return outFrame;
        }
    }
}
