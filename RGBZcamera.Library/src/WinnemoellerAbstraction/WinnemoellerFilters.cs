/*
 * Defines two shader nodes. The first combines a centre and a surround texture into one output
 * using the Tau and PhiE uniforms. The second passes a single texture through a shader driven by Q
 * and four float uniforms. Each node follows the same order: the constructor sets the uniform
 * defaults and pins, Init links its fragment shader and maps pins to sampler uniforms and texture
 * units, and Draw allocates an output matching one input and renders into it.
 */
using System.Collections.Generic;
using VideoLib.OpenGL;
using VideoLib;
using OpenTK;

namespace RGBZcamera.Library.WinnemoellerAbstraction
{
    class WinnemoellerDogEdges : FboNode
    {
        [UniformAttribute]
        public float Tau { get; set; }
        [UniformAttribute]
        public float PhiE { get; set; }

        public WinnemoellerDogEdges()
            : base()
        {
            // PhiE and Tau are passed to the shader as uniforms; the defaults are 1 and 0.98.
            this.PhiE = 1f;
            this.Tau = 0.98f;

            this.AddInputPins("inCentre", "inSurround");
            this.AddOutputPin("out");
        }

        public override void Init()
        {
            this.programID = Utils.LinkShaders(new int[] {
				Utils.CreateShaderFromResource("WinnemoellerAbstraction.Shaders.WinnemoellerDogEdges.frag")});
            // Units 0 and 1 keep the two samplers separate, and each pin is read through its own
            // uniform name.
            this.textureMap = new List<TextureBinding>()
			{
				new TextureBinding() { Pin="inCentre", Uniform="srcCentre", Unit=0 },  
				new TextureBinding() { Pin="inSurround", Uniform="srcSurround", Unit=1 },  
			};
            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            // The output takes its properties from the centre input, and the surround input plays
            // no part in sizing it.
            TextureFrame output = TextureFrame.CreateToMatch(inputs["inCentre"]);
            output.Alloc();

            this.Draw(inputs, output.Texture);

            return output;

        }

    }

    class WinnemoellerQuantisation : FboNode
    {
        [UniformAttribute]
        public int Q { get; set; }

        [UniformAttribute]
        public float LambdaDelta { get; set; }

        [UniformAttribute]
        public float OmegaDelta { get; set; }

        [UniformAttribute]
        public float LambdaPhi { get; set; }

        [UniformAttribute]
        public float OmegaPhi { get; set; }

        public WinnemoellerQuantisation()
            : base()
        {
            // These are the starting uniform values. Q is the only integer uniform here, and the
            // other four are floats.
            this.Q = 8;
            this.LambdaDelta = 0f;
            this.OmegaDelta = 0.5f;
            this.LambdaPhi = 30f;
            this.OmegaPhi = 300f;

            this.AddDefaultPins();
        }

        public override void Init()
        {
            this.programID = Utils.LinkShaders(new int[] {
				Utils.CreateShaderFromResource("WinnemoellerAbstraction.Shaders.WinnemoellerQuantisation.frag")});
            this.textureMap = new List<TextureBinding>()
			{
				new TextureBinding() { Pin="in", Uniform="src", Unit=0 },  
			};
            base.Init();
        }

        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            // With a single input, the output copies that source frame's properties before the
            // shader fills it.
            TextureFrame output = TextureFrame.CreateToMatch(inputs["in"]);
            output.Alloc();

            this.Draw(inputs, output.Texture);

            return output;

        }

    }
}
