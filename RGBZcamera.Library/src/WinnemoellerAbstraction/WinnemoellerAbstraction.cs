/*
 * Turns each incoming texture frame into a stylised image by chaining GPU passes. The chain
 * converts RGB to Lab with a saturation change, runs repeated separable bilateral smoothing, and
 * takes a difference of two Gaussian blurs for edges. It then soft-quantises the smoothed image,
 * combines it with the edges and converts back to RGB. Process drives the sub-nodes directly
 * through Draw, and Init must run on all of them first. The public settings are copied onto the
 * sub-nodes on every Process call, so a change applies from the next frame. Every intermediate
 * texture is reference counted: each Draw result is released with RefDec once its consumers have
 * drawn from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VideoLib;
using VideoLib.OpenGL;


namespace RGBZcamera.Library.WinnemoellerAbstraction {

    public class WinnemoellerAbstraction : Node, IOpenGLNode {
        /// <summary>
        /// These sub-nodes are not linked by pins. Each one renders a single pass when Process
        /// calls its Draw.
        /// </summary>
        RGB2Lab rgb2lab;
        Lab2RGB lab2rgb;
        SeparableBilateralX bilateralX;
        SeparableBilateralY bilateralY;
        GaussianX gaussianX;
        GaussianY gaussianY;
        WinnemoellerDogEdges edges;
        WinnemoellerQuantisation quant;
        WinnemoellerCombine combine;



        [Category("1. Abstraction")]
        [Description("Range sigma of the bilateral abstraction step. Paper: 4.25.")]
        [DisplayName("sigma_r")]
        [DefaultValue(4.25f)]
        public float SigmaR { get; set; }

        [Category("1. Abstraction")]
        [Description("Distance sigma of the bilateral abstraction step. Paper: 3.")]
        [DisplayName("sigma_d")]
        [DefaultValue(3f)]
        public float SigmaD { get; set; }

        
        /// <summary>
        /// This sets which bilateral iteration feeds the DoG edges. A value of 0 uses the
        /// unfiltered Lab frame instead.
        /// </summary>
        [Category("1. Abstraction")]
        [Description("Number of bilateral filter iterations for edge extraction. Paper: 1 or 2.")]
        [DisplayName("n_e")]
        [DefaultValue(2)]
        public int N_E { get; set; }


        /// <summary>
        /// This sets which bilateral iteration is quantised. A value of 0 passes the unfiltered Lab
        /// frame straight to quantisation.
        /// </summary>
        [Category("1. Abstraction")]
        [Description("Number of bilateral filter iterations for smoothed image. Paper: 3 or 4.")]
        [DisplayName("n_b")]
        [DefaultValue(4)]
        public int N_B { get; set; }

        [Category("1. Abstraction")]
        [Description("Modifies the saturation of the video prior to processing.")]
        [DefaultValue(1.0f)]
        public float Saturation { get; set; }

        [Category("2. DoG edges")]
        [Description("Edge sigma for DoG edges. Paper: 2 (fine), 5 (coarse).")]
        [DisplayName("sigma_e")]
        [DefaultValue(2f)]
        public float SigmaE { get; set; }

        [Category("2. DoG edges")]
        [Description("DoG edge falloff. Paper: [0.75,5].")]
        [DisplayName("phi_e")]
        [DefaultValue(1f)]
        public float PhiE { get; set; }

        [Category("2. DoG edges")]
        [Description("Refer to paper. Useful range: 0..1.")]
        [DisplayName("tau")]
        [DefaultValue(0.98f)]
        public float Tau { get; set; }


        [Category("3. Soft quantisation")]
        [Description("Number of quantisation steps. Paper: [8,10].")]
        [DisplayName("q")]
        [DefaultValue(8)]
        public int Q { get; set; }

        [Category("3. Soft quantisation")]
        [Description("Refer to paper. Useful range: 0..5.")]
        [DisplayName("Lambda_delta")]
        [DefaultValue(0f)]
        public float LambdaDelta { get; set; }

        [Category("3. Soft quantisation")]
        [Description("Refer to paper. Useful range: 0..5.")]
        [DisplayName("Omega_delta")]
        [DefaultValue(2f)]
        public float OmegaDelta { get; set; }

        [Category("3. Soft quantisation")]
        [Description("Refer to paper. Useful range: 0..1000.")]
        [DisplayName("Lambda_phi")]
        [DefaultValue(0.9f)]
        public float LambdaPhi { get; set; }

        [Category("3. Soft quantisation")]
        [Description("Refer to paper. Useful range: 0..1000.")]
        [DisplayName("Omega_phi")]
        [DefaultValue(1.6f)]
        public float OmegaPhi { get; set; }

        /// <summary>
        /// DefaultValue attributes do not set property values in .NET, so the same defaults are
        /// assigned explicitly here.
        /// </summary>
        public WinnemoellerAbstraction() {
            SigmaR = 4.25f;
            SigmaD = 3f;
            N_E = 2;
            N_B = 4;
            Saturation = 1f;
            SigmaE = 2;
            Q = 8;
            LambdaDelta = 0;
            OmegaDelta = 2;
            LambdaPhi = 0.9f;
            OmegaPhi = 1.6f;
            PhiE = 1f;
            Tau = 0.98f;

            rgb2lab	= new RGB2Lab { Topology = null };
            lab2rgb = new Lab2RGB { Topology = null };
            bilateralX 	= new SeparableBilateralX { Topology = null };
            bilateralY	= new SeparableBilateralY { Topology = null };
            gaussianX 	= new GaussianX { Topology = null };
            gaussianY  	= new GaussianY { Topology = null };
            edges 		= new WinnemoellerDogEdges { Topology = null };
            quant		= new WinnemoellerQuantisation { Topology = null };
            combine		= new WinnemoellerCombine { Topology = null };
            this.AddDefaultPins();
        }

        /// <summary>
        /// Each sub-node's Init links its shader program, as GaussianX shows. Process therefore
        /// depends on this having run.
        /// </summary>
        public override void Init() {
            rgb2lab.Init();
            lab2rgb.Init();
            bilateralX.Init();
            bilateralY.Init();
            gaussianX.Init();
            gaussianY.Init();
            edges.Init();
            quant.Init();
            combine.Init();
        }

        public override void Process() {
            var inputFrame = GetInputFrame();
            // An end-of-stream frame is passed on and no drawing happens.
            if(PassOnEndOfStreamFrame(inputFrame)) {
                return;
            }
            TextureFrame _input = CastFrameTo<TextureFrame>(inputFrame);

            // Saturate input image
            rgb2lab.Saturation = Saturation;

            // Convert to Lab colour space
            TextureFrame lab = rgb2lab.Draw(new Dictionary<string,TextureFrame>{{"in",_input}});
            // No later step reads the RGB input, so it is released as soon as the Lab copy exists.
            _input.RefDec();

            // Bilateral abstraction
            TextureFrame abstraction = null;
            // abstraction and surround each hold their own reference, because lab is replaced on
            // every bilateral iteration.
            TextureFrame surround = null;

            bilateralX.SigmaD = SigmaD;
            bilateralX.SigmaR = SigmaR;

            bilateralY.SigmaD = SigmaD;
            bilateralY.SigmaR = SigmaR;

            // With N_B at 0, j_N never equals -1 in the loop. The unfiltered Lab frame is
            // therefore kept here with its own reference.
            if(N_B == 0) {
                abstraction = lab;
                abstraction.RefInc();
            }

            if (N_E == 0) {
                surround = lab;
                surround.RefInc();
            }

            // The loop runs Math.Max(N_E, N_B) times. For example, with N_E=2 and N_B=4 it makes 4
            // passes: surround is captured at j_N=1 and abstraction at j_N=3. When the two counts
            // are equal, both point to one frame that holds two extra references.
            for(int j_N=0;j_N<Math.Max(N_E, N_B);j_N++) {
                // Separable bilateral pass
                TextureFrame bilateralXFrame = bilateralX.Draw(new Dictionary<string,TextureFrame>{{"in",lab}});
                // The previous lab frame is released after the X pass reads it. It stays alive if
                // abstraction or surround took a reference to it.
                lab.RefDec();
                lab = bilateralY.Draw(new Dictionary<string,TextureFrame>{{"in",bilateralXFrame}});
                bilateralXFrame.RefDec();


                if(j_N == N_B-1) {
                    // Smoothed image for abstraction
                    abstraction = lab;
                    abstraction.RefInc();
                }

                if(j_N == N_E-1) {
                    // Surround for edge extraction
                    surround = lab;
                    surround.RefInc();
                }

            }

            // This drops the loop's own reference on the last bilateral output, or on the original
            // Lab frame when no passes ran. Only the references held by abstraction and surround
            // remain.
            lab.RefDec();

            // DoG line extraction (Larger sigma)
            gaussianX.Sigma	= SigmaE;
            // The centre blur uses SigmaE on both axes.
            gaussianY.Sigma	= SigmaE;

            // A GaussianX pass followed by a GaussianY pass produces each blurred frame.
            TextureFrame gaussX = gaussianX.Draw(new Dictionary<string,TextureFrame>{{"in",surround}});
            TextureFrame centre = gaussianY.Draw(new Dictionary<string,TextureFrame>{{"in",gaussX}});
            gaussX.RefDec();

            // The surround blur is wider by a factor of sqrt(1.6). For example, SigmaE = 2 gives a
            // sigma of about 2.53.
            gaussianX.Sigma = (float)Math.Sqrt(1.6)*SigmaE;
            gaussianY.Sigma = (float)Math.Sqrt(1.6)*SigmaE;

            gaussX = gaussianX.Draw(new Dictionary<string,TextureFrame>{{"in",surround}});
            TextureFrame sup    = gaussianY.Draw(new Dictionary<string,TextureFrame>{{"in",gaussX}});
            // surround has now been read by both blurs, so it is released.
            surround.RefDec();
            gaussX.RefDec();

            edges.PhiE	= PhiE;
            edges.Tau	= Tau;
            // The lab variable is reused to hold the edge frame, which is released after combine.
            lab = edges.Draw(new Dictionary<string,TextureFrame>{{"inCentre",centre},{"inSurround",sup}});
            sup.RefDec();
            centre.RefDec();

            // Soft quantisation of the abstraction image
            quant.Q		= Q;
            quant.LambdaDelta	= LambdaDelta;
            quant.OmegaDelta	= OmegaDelta;
            quant.LambdaPhi	= LambdaPhi;
            quant.OmegaPhi		= OmegaPhi;
            // Quantisation reads abstraction, which is independent of the edge frames.
            TextureFrame smoothed = quant.Draw(new Dictionary<string,TextureFrame>{{"in",abstraction}});
            abstraction.RefDec();

            // Combine final image
            TextureFrame allCombined = combine.Draw(new Dictionary<string,TextureFrame>{{"inSmooth",smoothed},{"inEdges",lab}});
            smoothed.RefDec();
            lab.RefDec();

            // Convert back
            TextureFrame _output = lab2rgb.Draw( new Dictionary<string,TextureFrame> { {"in",allCombined} });
            allCombined.RefDec();

            PushFrame(_output);
            // After pushing the output, the node releases its own reference to it.
            _output.RefDec();
        }

    }
}
