using System.Collections.Generic;
using System.ComponentModel;      // DescriptionAttribute
using OpenTK;
using OpenTK.Graphics.OpenGL;
using VideoLib.OpenGL;

namespace VideoLib.OpenGL
{
    /// <summary>
    /// Performs exponential averaging of textures. The output texture is the input texture, except
    /// the input texture is blended with the previous output with a weight given by
    /// <see cref="ExponentialAverageFilter.Weight"/>.
    /// </summary>
    /// <remarks>
    /// The first frame produced is an exact copy of that of the first frame received by this node. This
    /// gives the node a "self-adaptive" characteristic: the outputted average is more heavily biased
    /// toward the recently received frames. When a new frame arrives, older frames have weights that decay
    /// by a factor of <c>1.0 - Weight</c>.
    /// </remarks>
    /// \ingroup processingnodes
    /// \ingroup opengl
    public class ExponentialAverageFilter : FboNode
    {
        // Holds the previous weighted average
        TextureFrame previousAverage;

        #region Properties

        [Description(@"Averaging weight given to the current frame"), Uniform]
        public float Weight { get; set; }

        #endregion

        #region Constructors

        public ExponentialAverageFilter()
        {
            Weight = 0.2f;
            AddDefaultPins();
        }

        #endregion

        #region Node methods

        /// <inheritdoc/>
        public override void Process()
        {
            // Get input TextureFrames.
            var frames = GetInputFrames();
            if (PassOnEndOfStreamFrame(frames)) return;
            var textures = CastFramesTo<TextureFrame>(frames);

            // Perform exponential averaging.
            TextureFrame frame = Draw(textures);

            // Push texture onto output queue.
            PushFrame(frame);

            // Remove initial reference to old frame.
            if (previousAverage != null) previousAverage.RefDec();

            // Keep result of exponential average.
            previousAverage = frame;
            // Don't remove initial reference to new frame but keep it for the next time we get a new frame.

            // De-reference input TextureFrames
            Utils.RefDec(textures);
        }

        /// <inheritdoc/>
        public override void Init()
        {
            programID = Utils.LinkShaders(
                Utils.CreateShaderFromResource("Shaders.ExponentialAverage.frag")
            );
            textureMap = new List<TextureBinding> {
                new TextureBinding {Pin = "in", Uniform = "current", Unit = 0},
                new TextureBinding {Pin = null, Uniform = "previous", Unit = 1},
            };

            base.Init();
        }

        #endregion

        #region FBO methods

        /// <inheritdoc/>
        public override TextureFrame Draw(Dictionary<string, TextureFrame> inputs)
        {
            TextureFrame output = TextureFrame.CreateToMatch(inputs["in"]);
            output.Alloc();

            // Bind previous average.
            if (previousAverage != null)
                previousAverage.Bind(TextureUnit.Texture1);

            // Special case when no averaging is needed for the first frame.
            float weight = 0.0f;
            if (previousAverage == null)
            {
                weight = Weight;
                Weight = 1.0f;
            }

            // Perform rendering
            Draw(inputs, output);

            // Restore weight
            if (previousAverage == null)
                Weight = weight;

            return output;
        }

        #endregion
    }
}
