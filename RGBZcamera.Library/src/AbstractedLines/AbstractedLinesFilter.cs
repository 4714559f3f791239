using System;
using System.ComponentModel;
using System.Collections.Generic;
using OpenTK;
using VideoLib;
using VideoLib.Frames;
using VideoLib.OpenGL;
using RGBZcamera;
using OpenTK.Graphics.OpenGL;

namespace RGBZcamera.Library.AbstractedLines
{
    /// <summary>
    /// 	<c>AbstractedLinesFilter</c> implements the abstracted lines rendering technique described
    /// 	<a href="http://dl.acm.org/authorize.cfm?key=N87026">elsewhere</a>.
    /// </summary>
    public class AbstractedLinesFilter : Node, IOpenGLNode
    {
        #region Nodes

        private ToneRendererNode toneRenderer;
        private ToneBlurNode toneBlur;
        private RidgeDetector ridgeDetector;

        #endregion

        #region Parameters

        /// <summary>
        /// The position/direction of the single point light source.
        /// </summary>
        [Category("1. Tone renderer")]
        [Description("Position or direction of the single point light source.")]
        [DisplayName("Light direction")]
        public Vector3 LightDirection { get; set; }
        /// <summary>
        /// Vector defaults cannot be expressed with DefaultValue, so this pair tells the designer
        /// which value counts as default; keep it in step with the constructor.
        /// </summary>
        public bool ShouldSerializeLightDirection() { return !LightDirection.Equals(new Vector3(0.2f, 0.2f, -1f)); }
        public void ResetLightDirection() { LightDirection = new Vector3(0.2f, 0.2f, -1f); }

        /// <summary>
        /// The boolean indicates whether the light source 'position' is a position (<c>true</c>) or a direction (<c>false</c>).
        /// </summary>
        [Category("1. Tone renderer")]
        [DisplayName("Is position?")]
        [Description("If set to true, will treat light position as a direction instead.")]
        [DefaultValue(false)]
        public bool IsPosition { get; set; }

        /// <summary>
        /// The ambient component of the illumination.
        /// </summary>
        [Description("The amount of ambient illumination to use in the diffuse and toon shaded images.")]
        [DefaultValue(0.0f)]
        [Category("1. Tone renderer")]
        public float Ambient { get; set; }

        /// <summary>
        /// The diffuse component of the illumination.
        /// </summary>
        [Description("The amount of diffuse illumination to use in the diffuse and toon shaded images.")]
        [Category("1. Tone renderer")]
        [DefaultValue(1.0f)]
        public float Diffuse { get; set; }

        /// <summary>
        /// The specular component of the illumination.
        /// </summary>
        [Category("1. Tone renderer")]
        [DefaultValue(1.0f)]
        [Description("The amount of specular illumination to use in the specular and toon shaded images.")]
        public float Specular { get; set; }

        /// <summary>
        /// The shininess of the material.
        /// </summary>
        [DefaultValue(2.0f)]
        [Description("The shininess of the material, the larger the more mirror-like.")]
        [Category("1. Tone renderer")]
        public float Shininess { get; set; }

        /// <summary>
        /// The parameters of the toon step function: x + y * smoothstep(z, w, phong).
        /// </summary>
        [Description("The parameters of the toon step function: x + y * smoothstep(z, w, phong).")]
        [Category("1. Tone renderer")]
        public Vector4 ToonStep { get; set; }
        /// <summary>
        /// Must match the constructor's ToonStep, or the designer shows a changed value as default.
        /// </summary>
        public bool ShouldSerializeToonStep() { return !ToonStep.Equals(new Vector4(0.7f, 0.3f, 0.4f, 0.6f)); }
        public void ResetToonStep() { ToonStep = new Vector4(0.7f, 0.3f, 0.4f, 0.6f); }

        /// <summary>
        /// The standard deviation of the Gaussian blur used for the second pass.
        /// </summary>
        [DefaultValue(8f)]
        [Description("Standard deviation of the Gaussian blur.")]
        [Category("2. Tone blur")]
        public float Sigma { get; set; }

        /// <summary>
        /// The width of the lines.
        /// </summary>
        [Category("3. Ridge detection")]
        [DefaultValue(8f)]
        [DisplayName("Line width")]
        [Description("Width of lines to draw, in pixels.")]
        public float LineWidth { get; set; }

        /// <summary>
        /// The number of steps to take, before we assume we don't have a ridge.
        /// </summary>
        [DefaultValue(5)]
        [Category("3. Ridge detection")]
        [DisplayName("Steps")]
        [Description("The maximum number of steps towards the ridge or valley.")]
        public int NumSteps { get; set; }

        /// <summary>
        /// The fraction of the distance to adjacent line to move each step.
        /// </summary>
        [Category("3. Ridge detection")]
        [DefaultValue(0.3f)]
        [Description("Fraction of the full distance to move towards line.")]
        public float Beta { get; set; }

        /// <summary>
        /// Thresholds for dark valleys.
        /// </summary>
        [DisplayName("Valleys")]
        [Description("Lower and upper curvature threshold, as well as alpha for dark valleys.")]
        [Category("3. Ridge detection")]
        public Vector3 Valleys { get; set; }
        /// <summary>
        /// The three ridge and valley vectors share the same default, and each pair must match the
        /// constructor.
        /// </summary>
        public bool ShouldSerializeValleys() { return !Valleys.Equals(new Vector3(0.01f, 0.05f, 1f)); }
        public void ResetValleys() { Valleys = new Vector3(0.01f, 0.05f, 1f); }

        /// <summary>
        /// Thresholds for light ridges.
        /// </summary>
        [Description("Lower and upper curvature threshold, as well as alpha for light ridges in the diffuse tone image.")]
        [Category("3. Ridge detection")]
        [DisplayName("Ridges (diffuse)")]
        public Vector3 RidgesD { get; set; }
        public bool ShouldSerializeRidgesD() { return !RidgesD.Equals(new Vector3(0.01f, 0.05f, 1f)); }
        public void ResetRidgesD() { RidgesD = new Vector3(0.01f, 0.05f, 1f); }

        /// <summary>
        /// Thresholds for light ridges.
        /// </summary>
        [Description("Lower and upper curvature threshold, as well as alpha for light ridges in the specular tone image.")]
        [DisplayName("Ridges (specular)")]
        [Category("3. Ridge detection")]
        public Vector3 RidgesS { get; set; }
        public bool ShouldSerializeRidgesS() { return !RidgesS.Equals(new Vector3(0.01f, 0.05f, 1f)); }
        public void ResetRidgesS() { RidgesS = new Vector3(0.01f, 0.05f, 1f); }

        /// <summary>
        /// How to blend the video and toon colour.
        /// </summary>
        [DisplayName("Blend mode")]
        [Description("How to blend toon and video colours.")]
        [DefaultValue(AbstractedLines.BlendMode.Multicative)]
        [Category("4. Output")]
        public BlendMode BlendMode { get; set; }

        /// <summary>
        /// The blent factor between video and toon-rendered colours.
        /// </summary>
        [Category("4. Output")]
        [DefaultValue(0.6f)]
        [DisplayName("Blend factor")]
        [Description("Factor for blending between input video (0) and toon look (1).")]
        public float BlendFactor { get; set; }

        /// <summary>
        /// The saturation of the colour of the toon image.
        /// </summary>
        [Description("Saturation of the video colour.")]
        [Category("4. Output")]
        [DefaultValue(1.4f)]
        public float Saturation { get; set; }

        #endregion

        public AbstractedLinesFilter()
        {
            // Default parameters
            LightDirection = new Vector3(0.2f, 0.2f, -1);
            IsPosition = false;
            Ambient = 0f;
            Diffuse = 1f;
            Specular = 1f;
            Shininess = 2f;
            ToonStep = new Vector4(0.7f, 0.3f, 0.4f, 0.6f);
            Sigma = 8f;
            LineWidth = 8f;
            NumSteps = 5;
            Beta = 0.3f;
            RidgesD = new Vector3(0.01f, 0.05f, 1f);
            RidgesS = new Vector3(0.01f, 0.05f, 1f);
            Valleys = new Vector3(0.01f, 0.05f, 1f);
            BlendMode = AbstractedLines.BlendMode.Multicative;
            BlendFactor = 0.6f;
            Saturation = 1.4f;

            // Init the internal nodes
            toneRenderer = new ToneRendererNode { Topology = null, ToneOutput = ToneOutput.Mixed };
            toneBlur = new ToneBlurNode { Topology = null };
            // Inner nodes have no topology and are run in sequence by Process, not by the
            // pipeline.
            ridgeDetector = new RidgeDetector { Topology = null };
            
            // Init the outer pins that will track the inner ones
            AddInputPins("colour", "points");
            AddOutputPin("out");
        }

        public override void Init()
        {
            toneRenderer.Init();
            toneBlur.Init();
            ridgeDetector.Init();
        }

        public override void Process()
        {
            Dictionary<string, Frame> frames = GetInputFrames();
            if (PassOnEndOfStreamFrame(frames)) return;

            Dictionary<string, TextureFrame> inFrames = CastFramesTo<TextureFrame>(frames);

            AssertFrameProperties(inFrames, FrameProps.Width | FrameProps.Height);

            // Pass through parameters
            toneRenderer.LightDirection = LightDirection;
            toneRenderer.IsPosition = IsPosition;

            toneRenderer.Ambient = Ambient;
            toneRenderer.Diffuse = Diffuse;
            toneRenderer.Specular = Specular;
            toneRenderer.Shininess = Shininess;
            toneRenderer.ToonStep = ToonStep;
            
            toneBlur.Sigma = Sigma;

            ridgeDetector.LineWidth = LineWidth;
            ridgeDetector.NumSteps = NumSteps;
            ridgeDetector.Beta = Beta;
            // Each Vector3 splits into lower threshold (X), upper threshold (Y) and alpha (Z).
            ridgeDetector.RidgesDLower = RidgesD.X;
            ridgeDetector.RidgesDUpper = RidgesD.Y;
            ridgeDetector.RidgesDAlpha = RidgesD.Z;
            ridgeDetector.RidgesSLower = RidgesS.X;
            ridgeDetector.RidgesSUpper = RidgesS.Y;
            ridgeDetector.RidgesSAlpha = RidgesS.Z;
            ridgeDetector.ValleysLower = Valleys.X;
            ridgeDetector.ValleysUpper = Valleys.Y;
            ridgeDetector.ValleysAlpha = Valleys.Z;
            ridgeDetector.BlendMode = BlendMode;
            ridgeDetector.BlendFactor = BlendFactor;
            ridgeDetector.Saturation = Saturation;

            // Run the nodes
            TextureFrame firstFrame = toneRenderer.Draw(new Dictionary<string, TextureFrame>{{"colour", inFrames["colour"]}, {"depth", inFrames["points"]}});
            TextureFrame blurredFrame = toneBlur.Draw(new Dictionary<string, TextureFrame>{{"in", firstFrame}});
            // The input colour is used twice, as tone source and as the video to blend with, so it
            // is released only after this stage.
            TextureFrame outFrame = ridgeDetector.Draw(new Dictionary<string, TextureFrame>{{"in", blurredFrame}, {"video", inFrames["colour"]}});

            // Push the frame downstream
            PushFrame(outFrame);

            // Decrement all frame ref counts
            firstFrame.RefDec();
            blurredFrame.RefDec();
            outFrame.RefDec();
            inFrames.RefDec();
        }
    }
}
