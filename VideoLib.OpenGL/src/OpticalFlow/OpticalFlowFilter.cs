/*
 * Computes optical flow between two texture inputs as a pipeline node. The OpticalFlow object is
 * created lazily on the first real frame pair and sized from in0 at that point. The setters of
 * Iterations, JacobiIterations, Alpha and Beta set a flag so that Process copies these runtime
 * values into the algorithm before computing. Each Process call checks that both inputs match,
 * writes the flow into a new float texture frame that carries in0's sequence number, pushes that
 * frame, then releases its references.
 */
using System;
using System.ComponentModel;
using VideoLib.Frames;

namespace VideoLib.OpenGL.OpticalFlow
{
	/// <summary>
	/// Wraps the OpticalFlow class in a VideoLib node.
	/// </summary>
	public class OpticalFlowFilter : Node, IOpenGLNode
	{
		private OpticalFlow opticalFlow;
		/// <summary>
		/// Set by the runtime parameter setters and when opticalFlow is created; while true,
		/// Process copies those values into opticalFlow.
		/// </summary>
		private bool needToUpdateParameters;

		private int iterations;
		[Description("The number of outer iterations.")]
		[DefaultValue(30)]
		[Category("Optical Flow")]
		public int Iterations
		{
			get { return iterations; }
			set { iterations = value; needToUpdateParameters = true; }
		}

		private int jacobiIterations;
		[Description("The number of Jacobi iterations.")]
		[DisplayName("Jacobi iterations")]
		[DefaultValue(1)]
		[Category("Optical Flow")]
		public int JacobiIterations
		{
			get { return jacobiIterations; }
			set { jacobiIterations = value; needToUpdateParameters = true; }
		}

		/// <summary>
		/// The pyramid levels are only read when opticalFlow is first created, so their setters do
		/// not set needToUpdateParameters.
		/// </summary>
		private int fineLevel, coarseLevel, levelOffset;
		[Description("Fine level of the image pyramid.")]
		[DisplayName("Fine level")]
		[DefaultValue(0)]
		[Category("Optical Flow")]
		[ReadOnly(true)]
		public int FineLevel
		{
			get { return fineLevel; }
			set { fineLevel = value; }
		}
		[Description("Coarse level of the image pyramid.")]
		[DisplayName("Coarse level")]
		[DefaultValue(5)]
		[Category("Optical Flow")]
		[ReadOnly(true)]
		public int CoarseLevel
		{
			get { return coarseLevel; }
			set { coarseLevel = value; }
		}
		[Description("Level offset into the image pyramid.")]
		[DisplayName("Level offset")]
		[DefaultValue(1)]
		[Category("Optical Flow")]
		[ReadOnly(true)]
		public int LevelOffset
		{
			get { return levelOffset; }
			set { levelOffset = value; }
		}

		private float alpha;
		[Description("Alpha value for the Jacobi iteration, which influences the rigidity of the flow field.")]
		[DefaultValue(7.6f)]
		[Category("Optical Flow")]
		public float Alpha
		{
			get { return alpha; }
			set { alpha = value; needToUpdateParameters = true; }
		}

		private float beta;
		[Description("Beta value for the Jacobi iteration, which influences the smoothness of the flow field.")]
		[DefaultValue(0.05f)]
		[Category("Optical Flow")]
		public float Beta
		{
			get { return beta; }
			set { beta = value; needToUpdateParameters = true; }
		}

		/// <summary>
		/// Init all values to their defaults.
		/// </summary>
		public OpticalFlowFilter()
		{
			Iterations = 30;
			JacobiIterations = 1;
			FineLevel = 0;
			CoarseLevel = 5;
			LevelOffset = 1;
			Alpha = 7.6f;
			Beta = 0.05f;

			AddInputPins("in0", "in1");
			AddOutputPin("out");
		}

		/// <summary>
		/// Computes the optical flow between the two input frames.
		/// </summary>
		public override void Process()
		{
			var inputs = GetInputFrames();
			if (PassOnEndOfStreamFrame(inputs))
			{
				return;
			}

			var textures = CastFramesTo<TextureFrame>(inputs);
			// Both inputs must agree in size and type, because the flow object and the output
			// frame both take their dimensions from in0 alone.
			AssertFrameProperties<TextureFrame>(textures, FrameProps.Size | FrameProps.Type);

			// Initialise flow algorithm on first use
			if (opticalFlow == null)
			{
				opticalFlow = new OpticalFlow
				{
					CoarseLevel = CoarseLevel,
					LevelOffset = LevelOffset,
					FineLevel = FineLevel,
				};
				// The algorithm's buffers are fixed to the size of the first frame seen here.
				opticalFlow.Init(textures["in0"].Width, textures["in0"].Height);
				// Forces the runtime parameters to be copied into the new instance on this first
				// frame.
				needToUpdateParameters = true;
			}
			
			// Update runtime parameters, also first time
			if (needToUpdateParameters)
			{
				opticalFlow.Iterations = Iterations;
				opticalFlow.JacobiIterations = JacobiIterations;
				opticalFlow.Alpha = Alpha;
				opticalFlow.Beta = Beta;
			}

			// Rgba32f keeps the flow components as unclamped floats.
			var flowFrame = new TextureFrame(textures["in0"].Width, textures["in0"].Height)
			{
				SequenceNumber = textures["in0"].SequenceNumber,
				InternalFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba32f,
			};

			flowFrame.Texture.Alloc();
			opticalFlow.Compute(textures["in0"].Texture, textures["in1"].Texture, flowFrame.Texture);
			PushFrame(flowFrame);

			// Drop this node's references to both inputs and to the output frame once the output
			// has been pushed.
			textures["in0"].RefDec();
			textures["in1"].RefDec();
			flowFrame.RefDec();
		}
	}
}
