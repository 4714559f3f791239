/*
 * Computes a dense motion field between two images on the GPU with OpenTK render-to-texture
 * passes, then warps or blends the input images with that field. Init must run on a current OpenGL
 * context before Compute or Render. It builds an image pyramid of float RGBA textures, framebuffer
 * objects for each pass and level, and fragment programs loaded from embedded resources. Each
 * computation converts both inputs to gray, blurs and halves them into the pyramid, and takes
 * first and second derivatives. It then refines a flow field from the coarsest solved level to
 * finer ones with repeated tensor, Phi3 and combined Jacobi-and-update passes, using per-level
 * ping-pong texture pairs so each pass reads one texture while writing the other. The finished
 * field is enlarged into one of three full-size result textures, which the morph shaders consume.
 */
using System;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Reflection;
using System.IO;
using System.Diagnostics;

 namespace VideoLib.OpenGL.OpticalFlow
{
    public class OpticalFlow
    {
        #region member variables
        /// <summary>
        /// Row indices into the first dimension of mDerivativeTexID; DX and DY come from the first
        /// derivative program, DXX, DXY and DYY from the second.
        /// </summary>
        private enum Derivative
        {
            DX, DY, DXX, DXY, DYY
        }
        
        /// <summary>
        /// Texture parameters for the UV and DUV ping-pong textures created in InitTextures; the
        /// other render targets get the same values through the default CreateFBOTexture overload.
        /// </summary>
        private TextureTarget mTarget = TextureTarget.Texture2D;
        private PixelInternalFormat mIFormat = PixelInternalFormat.Rgba16f;
        private PixelFormat mFormat = PixelFormat.Rgba;
        private PixelType mType = PixelType.Float;
        /// <summary>
        /// Defaults only; Init overwrites both with the size of pyramid level 0.
        /// </summary>
        private int mWidth = 512, mHeight = 512;
        /// <summary>
        /// Colour given to GL.ClearColor when Compute and the Render overloads finish, and at the
        /// start of the single-value Render.
        /// </summary>
        private OpenTK.Graphics.Color4 mClearColor = new OpenTK.Graphics.Color4(0f, 0f, 0f, 0f);

        /// <summary>
        /// Number of tensor, Phi3 and solve-and-update rounds run at each solved level in Iterate;
        /// the setter keeps it even and at least 2.
        /// </summary>
        private int mIterations = 30;
        /// <summary>
        /// Get/Set the number of iterations.
        /// </summary>
        public int Iterations {
            // Shifting right then left clears the lowest bit, rounding down to an even count: 7
            // gives 6, while 1 and negative values are first raised to 2. Each round flips a
            // level's mUVwrite and mDUVwrite once, so an even count returns those flags to where
            // the level started.
            get { return mIterations; } set { mIterations = Math.Max(2, value); mIterations = mIterations >> 1 << 1; }
        }
        /// <summary>
        /// Stored Jacobi iteration count, kept within 1..200 whenever it is set through the
        /// property.
        /// </summary>
        private int mJIterations = 1;
        /// <summary>
        /// Get/Set the number of jacobi iterations.
        /// </summary>
        public int JacobiIterations {
            get { return mJIterations; }
            set
            {
                mJIterations = value;
                // Out-of-range values are clamped rather than rejected, with a message on standard
                // error: 0 becomes 1 and 500 becomes 200.
                if (mJIterations < 1)
                {
                    mJIterations = 1;
                    Console.Error.WriteLine("Minimum number of Jacobi iterations is 1.");
                }
                if (mJIterations > 200)
                {
                    mJIterations = 200;
                    Console.Error.WriteLine("Maximum number of Jacobi iterations is 200.");
                }
            }
        }

        /// <summary>
        /// Smoothness weight sent to the Jacobi program as alphav2 and alphav4; the setter marks
        /// the uniforms dirty so the next Compute or Render uploads it again.
        /// </summary>
        private float mAlpha = 7.6f;
        /// <summary>
        /// Get/Set the alpha value.
        /// </summary>
        public float Alpha { get { return mAlpha; } set { mAlpha = value; mNeedToUpdateUniforms = true; } }
        /// <summary>
        /// Weight sent to the Jacobi program as betav4, refreshed through the same dirty flag as
        /// mAlpha.
        /// </summary>
        private float mBeta = 0.05f;
        /// <summary>
        /// Get/Set the beta value.
        /// </summary>
        public float Beta { get { return mBeta; } set { mBeta = value; mNeedToUpdateUniforms = true; } }

        /// <summary>
        /// Pyramid level with the smallest images. Level n has the input size shifted right by n,
        /// so 5 means 1/32 of each side.
        /// </summary>
        private int mCoarseLevel = 5;
        /// <summary>
        /// Number of the finest solved levels that are skipped: Iterate stops at level index
        /// mLevelOffset, and ScaleToResult enlarges the field from there.
        /// </summary>
        private int mLevelOffset = 1;

        /// <summary>
        /// Lowest pyramid level that gets derivative, tensor and flow textures. In the
        /// level-relative arrays, index i stands for pyramid level mFineLevel + i.
        /// </summary>
        private int mFineLevel = 0;
        /// <summary>
        /// Get/Set the fine level. 
        /// This is the minimum scale of the pyramid.
        /// Note that this value cannot be modified after Init has been called.
        /// </summary>
        public int FineLevel
        {
            get { return mFineLevel; }
            set
            {
                // Every level-sized array and texture is allocated in Init, so the three level
                // properties are frozen after it.
                if (mInitialised) throw new NotSupportedException("Cannot change levels after initialisation.");

                if (value < 0) throw new Exception("Cannot set to less than zero.");
                // Keeps at least mLevelOffset levels between fine and coarse; with the defaults
                // coarse 5 and offset 1, the fine level may be 0 to 4.
                if (value > mCoarseLevel - mLevelOffset) throw new Exception(String.Format("Cannot set to more than the coarse level - offset ({0}-{1}).", mCoarseLevel, mLevelOffset));
                
                mFineLevel = value;
            }
        }

        /// <summary>
        /// Get/Set the coarse level. 
        /// This is the maximum scale of the pyramid. 
        /// Note that this value cannot be modified after Init has been called.
        /// </summary>
        public int CoarseLevel
        {
            get { return mCoarseLevel; }
            set
            {
                if (mInitialised) throw new NotSupportedException("Cannot change levels after initialisation.");
                // With fine level 0 and offset 1, the coarse level must be at least 1.
                if (value < mFineLevel + mLevelOffset) throw new Exception(String.Format("Cannot set to less than the fine level + offset ({0}+{1}).", mFineLevel, mLevelOffset));

                mCoarseLevel = value;
            }
        }
       
        /// <summary>
        /// Get/Set the level offset. 
        /// The iterations are done for each level from the coarse level down to the fine level + level offset.
        /// Note that this value cannot be modified once after Init has been called.
        /// </summary>
        public int LevelOffset
        {
            get { return mLevelOffset; }
            set
            {
                if (mInitialised) throw new NotSupportedException("Cannot change levels after initialisation.");

                if (value < 0) throw new Exception("Cannot set to less than zero.");
                // The offset may range from 0 up to coarse minus fine. With 5 and 0 that is 0 to
                // 5, and 5 makes Iterate solve only the coarsest level.
                if (value > mCoarseLevel - mFineLevel) throw new Exception(String.Format("Cannot set to more than than the coarse level - fine level ({0}-{1}).", mCoarseLevel, mFineLevel));

                mLevelOffset = value;
            }
        }


        // mip sizes
        private float[,] mDxy;
        /// <summary>
        /// Per pyramid level 0..mCoarseLevel, these hold the texture size, and mDxy holds one
        /// texel's size in texture coordinates (row 0 for x, row 1 for y).
        /// </summary>
        private int[] mMipmapWidth;
        private int[] mMipmapHeight;
        /// <summary>
        /// Count of levels from fine to coarse inclusive; it sizes every array indexed relative to
        /// mFineLevel.
        /// </summary>
        private int mNumLevels;

        // silhoutette (displacement weighting)
        private int[] mSilhouetteTexID;

        // gray scale
        private int mGrayTexID;
        /// <summary>
        /// Full-size target that receives both inputs converted by the gray program.
        /// </summary>
        private int mGrayFBO, mGrayProgram;
        
        // gaußian filter
        private int mGaussTexID;
        /// <summary>
        /// The Gaussian FBO has mGaussTexID at attachment 0 for the horizontal pass and
        /// mReduceTexID[0] at attachment 1 for the vertical pass, so the blurred image lands
        /// directly in pyramid level 0.
        /// </summary>
        private int mGaussFBO, mGaussProgram;
        private int mGaussUniLocDxy;
        
        // reduction
        private int[] mReduceTexID;
        /// <summary>
        /// mReduceTexID[n] holds pyramid level n, and mReduceHorizontalTexID[n] is the
        /// half-filtered intermediate used to build level n + 1. mReduceFBO[n] attaches the
        /// intermediate at 0 and the level texture at 1.
        /// </summary>
        private int[] mReduceHorizontalTexID;
        private int[] mReduceFBO;
        private int mReduceProgram;
        private int mReduceUniLocDxy;
        
        // derivative
        private int[] mDerivativeProgram = new int[2];
        private int[] mDerivativeUniLocDxy = new int[2], mDerivativeUniLocDyx = new int[2];
        /// <summary>
        /// Indexed [Derivative, level index]. mDerivativeFBO[0, i] writes DX and DY together, and
        /// mDerivativeFBO[1, i] writes DXX, DXY and DYY together.
        /// </summary>
        private int[,] mDerivativeTexID;
        private int[,] mDerivativeFBO;
        
        // tensor
        private int[,] mTensorTexID;
        /// <summary>
        /// Four tensor textures per level, all written in one draw through the four attachments of
        /// mTensorFBO.
        /// </summary>
        private int[] mTensorFBO;
        private int mTensorProgram;
        private int mTensorUniLocDxy;

        // phi3
        private int[] mPhi3TexID;
        /// <summary>
        /// One Phi3 texture per level, recomputed every round from the current UV and DUV fields.
        /// </summary>
        private int[] mPhi3FBO;
        private int mPhi3Program, mPhi3UniLocDxy;

        // jacobi solver
        private int[] mJacobiFBO;
        /// <summary>
        /// Program for the combined solve-and-update pass; its alpha and beta uniforms are the only
        /// ones UpdateUniforms refreshes.
        /// </summary>
        private int mJacobiProgram, mJacobiUniLocDxy;
        
        // update uv
        private int[] mUpdateUVFBO;
        /// <summary>
        /// mUpdateUVFBO[i] attaches UV[0], UV[1], DUV[0] and DUV[1] of level index i at colour
        /// attachments 0 to 3, so both fields of a level can be written in one draw.
        /// </summary>
        private int mUpdateUVProgram;
        
        // scale
        private int[] mScaleFBO;
        /// <summary>
        /// mScaleFBO[i] attaches both UV textures of level index i and receives the field upsampled
        /// from level i + 1; the coarsest level has no entry.
        /// </summary>
        private int mScaleProgram;
        
        // reset UV
        private int mResetUVFBO;

        // scale to result
        private int mScaleToResultFBO;
        /// <summary>
        /// Full-size target with three attachments, one per result flow; mResultDrawBuffer selects
        /// the one ScaleToResult writes.
        /// </summary>
        private int mScaleToResultProgram;
        private int mScaleToResultUniLocScale;
        /// <summary>
        /// Set before each Iterate call to ColorAttachment0, 1 or 2, matching mResultUVTexID[0],
        /// [1] or [2].
        /// </summary>
        private DrawBufferMode mResultDrawBuffer;
        
        // morph
        private int mMorphProgram, mMorphUniLocValue;
        /// <summary>
        /// Programs that warp source images with flow textures; their texel steps are set once in
        /// Init from level 0.
        /// </summary>
        private int mMorph3Program, mMorph3UniLocWeights;
        private int mMorphWeightMapProgram;


  
        // multiple render targets/ping pong textures
        private DrawBufferMode[,] mUVattachpoints;
        /// <summary>
        /// Attach point for each ping-pong index: row j is ColorAttachment j at every level,
        /// matching the order in which textures are attached to the UV and DUV framebuffers.
        /// </summary>
        private DrawBufferMode[,] mDUVattachpoints;
        /// <summary>
        /// For each level index, which of the two UV textures is written next; GetReadTex gives the
        /// one that is read. All start at 1, so texture 0 is read first.
        /// </summary>
        private int[] mUVwrite;
        /// <summary>
        /// The same write flag for each level's DUV pair.
        /// </summary>
        private int[] mDUVwrite;
        /// <summary>
        /// Ping-pong pairs indexed [0 or 1, level index]; they are sized to mCoarseLevel + 1, but
        /// only the first mNumLevels columns get textures.
        /// </summary>
        private int[,] mUVTexID, mDUVTexID;
        /// <summary>
        /// Three full-size flow results; Compute puts the caller's texture in place of index 0
        /// while it runs.
        /// </summary>
        private int[] mResultUVTexID = new int[3];

        /// <summary>
        /// mNeedToUpdateUniforms starts true, so the first computation uploads alpha and beta;
        /// mInitialised locks the level properties once Init completes.
        /// </summary>
        private bool mNeedToUpdateUniforms = true, mInitialised = false;
        /// <summary>
        /// Cursor for CycleTextures. It counts calls and wraps after the last internal texture.
        /// </summary>
        private int mCycle = 0;
        #endregion


        #region construction, initialisation and destruction
        /// <summary>
        /// Allocates nothing; all GL resources come from Init, which needs a current OpenGL
        /// context.
        /// </summary>
        public OpticalFlow() { }
       

        /// <summary>
        /// Allocates every texture, framebuffer and program for a width x height input. The level
        /// properties must be set before this call because they size the arrays; Iterations, Alpha
        /// and Beta may still change afterwards.
        /// </summary>
        public void Init(int width, int height)
        {
            // The defaults (coarse 5, fine 0) give 6 levels.
            mNumLevels = mCoarseLevel - mFineLevel + 1;

            // Pyramid arrays cover every level from 0 to coarse, because the reduction builds all
            // of them, including levels below the fine level.
            mDxy = new float[2, mCoarseLevel + 1];
            mMipmapWidth = new int[mCoarseLevel + 1];
            mMipmapHeight = new int[mCoarseLevel + 1];

            //init texture name array
            mGaussTexID = 0;

            mReduceTexID = new int[mCoarseLevel + 1];
            mReduceHorizontalTexID = new int[mCoarseLevel + 1];
            mReduceFBO = new int[mCoarseLevel + 1];

            // Arrays sized by mNumLevels cover only the levels the solver touches, with index i
            // meaning pyramid level mFineLevel + i.
            mDerivativeTexID = new int[5, mNumLevels];
            mDerivativeFBO = new int[2, mNumLevels];
            mDerivativeProgram[0] = 0;
            mDerivativeProgram[1] = 0;
            mDerivativeUniLocDxy[0] = 0;
            mDerivativeUniLocDxy[1] = 0;
            mDerivativeUniLocDyx[0] = 0;
            mDerivativeUniLocDyx[1] = 0;

            mTensorTexID = new int[4, mNumLevels];
            mTensorFBO = new int[mNumLevels];

            mPhi3TexID = new int[mNumLevels];
            mPhi3FBO = new int[mNumLevels];

            mJacobiFBO = new int[mNumLevels];
            mUpdateUVFBO = new int[mNumLevels];
            // There is one scale FBO fewer than levels, because upsampling always writes into the
            // next finer level and never into the coarsest.
            mScaleFBO = new int[mNumLevels - 1];

            //init multi render target
            mUVattachpoints = new DrawBufferMode[2, mNumLevels];
            mDUVattachpoints = new DrawBufferMode[2, mNumLevels];
            for (int i = 0; i < mNumLevels; i++)
            {
                mUVattachpoints[0, i] = DrawBufferMode.ColorAttachment0;
                mUVattachpoints[1, i] = DrawBufferMode.ColorAttachment1;

                mDUVattachpoints[0, i] = DrawBufferMode.ColorAttachment0;
                mDUVattachpoints[1, i] = DrawBufferMode.ColorAttachment1;
            }

            // Every level starts by writing texture 1 and reading texture 0. The framebuffers
            // built in InitFBOs take their attachment order from these starting values.
            mUVwrite = Enumerable.Repeat(1, mNumLevels).ToArray();
            mDUVwrite = Enumerable.Repeat(1, mNumLevels).ToArray();
            mUVTexID = new int[2, mCoarseLevel + 1];
            mDUVTexID = new int[2, mCoarseLevel + 1];

            int MaxDrawBuffers;
            // The tensor and update framebuffers each draw four colour attachments at once, so
            // this check runs before any GL object is created; a failure leaves mInitialised
            // false.
            GL.GetInteger(GetPName.MaxDrawBuffers, out MaxDrawBuffers);
            if (MaxDrawBuffers < 4) throw new Exception("You have " + MaxDrawBuffers + " draw buffers available. You need 4.");
            int MaxAttachments;
            GL.GetInteger(GetPName.MaxColorAttachments, out MaxAttachments);
            if (MaxAttachments < 4) throw new Exception("Your max. number of color attachments is " + MaxAttachments + ". You need 4.");

            mWidth = width;
            mHeight = height;

            //calculate texels and mipmap dimensions
            for (int i = 0; i <= mCoarseLevel; i++)
            {
                // Integer shifts halve each side per level and round odd sizes down: 640 x 480
                // with coarse level 5 gives 320 x 240 at level 1 and 20 x 15 at level 5, with
                // texel steps 1/20 and 1/15.
                int lwidth = mWidth >> i;
                int lheight = mHeight >> i;
                mMipmapWidth[i] = lwidth;
                mMipmapHeight[i] = lheight;
                mDxy[0, i] = 1f / lwidth;
                mDxy[1, i] = 1f / lheight;
            }

            //generate the textures
            InitTextures();

            // Must follow InitTextures, because the Jacobi, update, scale and reset framebuffers
            // attach the UV and DUV textures it creates.
            InitFBOs();

            InitShaders();

            mInitialised = true;
        }

     
        /// <summary>
        /// Creates two UV and two DUV textures for each solved level, with no initial data;
        /// CreateFBO clears them later when they are attached.
        /// </summary>
        protected void InitTextures()
        {
            for (int i = 0; i < mNumLevels; i++)
            {
                int level = mFineLevel + i;
                for (int j = 0; j < 2; j++)
                {
                    mUVTexID[j, i] = CreateTextureDataf(IntPtr.Zero, mMipmapWidth[level], mMipmapHeight[level],
                        mTarget, mIFormat, mFormat, mType, false, TextureMagFilter.Linear, TextureMinFilter.Linear, TextureWrapMode.Clamp, TextureWrapMode.Clamp, false);
                    mDUVTexID[j, i] = CreateTextureDataf(IntPtr.Zero, mMipmapWidth[level], mMipmapHeight[level],
                        mTarget, mIFormat, mFormat, mType, false, TextureMagFilter.Linear, TextureMinFilter.Linear, TextureWrapMode.Clamp, TextureWrapMode.Clamp, false);
                }
            }
        }

        /// <summary>
        /// Each helper leaves framebuffer 0 bound.
        /// </summary>
        protected void InitFBOs()
        {
            InitGrayFBOs();
            InitReductionFBOs();
            // Needs mReduceTexID[0] from InitReductionFBOs, so the two calls cannot swap places.
            InitGaussianFBOs();
            InitDerivativesFBOs();
            InitTensorFBOs();
            InitPhi3FBOs();
            InitJacobiFBOs();
            InitUpdateUVFBOs();
            InitScaleFBOs();
            InitScaleToResultFBOs();
            InitResetUVFBOs();

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        /// <summary>
        /// Single-attachment FBO for the gray conversion at full input size.
        /// </summary>
        protected void InitGrayFBOs()
        {
            mGrayTexID = CreateFBOTexture(mWidth, mHeight);
            mGrayFBO = CreateFBO(mGrayTexID);

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        /// <summary>
        /// For each level n this creates the intermediate and the level texture, plus an FBO with
        /// the intermediate at attachment 0 and the level texture at attachment 1; ReductionStep
        /// depends on that order.
        /// </summary>
        protected void InitReductionFBOs()
        {
            for (int i = 0; i <= mCoarseLevel; i++)
            {
                mReduceTexID[i] = CreateFBOTexture(mMipmapWidth[i], mMipmapHeight[i]);
                mReduceHorizontalTexID[i] = CreateFBOTexture(mMipmapWidth[i], mMipmapHeight[i]);
                mReduceFBO[i] = CreateFBO(new int[2] { mReduceHorizontalTexID[i], mReduceTexID[i] });
            }

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        protected void InitGaussianFBOs()
        {
            mGaussTexID = CreateFBOTexture(mWidth, mHeight);
            mGaussFBO = CreateFBO(new int[2] { mGaussTexID, mReduceTexID[0] });

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        /// <summary>
        /// Textures are sized by the pyramid level the index stands for, so with fine level 2,
        /// level index 0 gets quarter-size textures.
        /// </summary>
        protected void InitDerivativesFBOs()
        {
            for (int i = 0; i < mNumLevels; i++)
            {
                int level = mFineLevel + i;
                mDerivativeTexID[(int)Derivative.DX, i] = CreateFBOTexture(mMipmapWidth[level], mMipmapHeight[level]);
                mDerivativeTexID[(int)Derivative.DY, i] = CreateFBOTexture(mMipmapWidth[level], mMipmapHeight[level]);
                mDerivativeTexID[(int)Derivative.DXX, i] = CreateFBOTexture(mMipmapWidth[level], mMipmapHeight[level]);
                mDerivativeTexID[(int)Derivative.DXY, i] = CreateFBOTexture(mMipmapWidth[level], mMipmapHeight[level]);
                mDerivativeTexID[(int)Derivative.DYY, i] = CreateFBOTexture(mMipmapWidth[level], mMipmapHeight[level]);
                
                mDerivativeFBO[0, i] = CreateFBO(new int[2] { mDerivativeTexID[(int)Derivative.DX, i], mDerivativeTexID[(int)Derivative.DY, i] });
                mDerivativeFBO[1, i] = CreateFBO(new int[3] { mDerivativeTexID[(int)Derivative.DXX, i], mDerivativeTexID[(int)Derivative.DXY, i], mDerivativeTexID[(int)Derivative.DYY, i] });
            }

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        /// <summary>
        /// All four tensor outputs of a level share one FBO, so CalculateTensor fills them in one
        /// draw.
        /// </summary>
        protected void InitTensorFBOs()
        {
            for (int i = 0; i < mNumLevels; i++)
            {
                int level = mFineLevel + i;
                mTensorTexID[0, i] = CreateFBOTexture(mMipmapWidth[level], mMipmapHeight[level]);
                mTensorTexID[1, i] = CreateFBOTexture(mMipmapWidth[level], mMipmapHeight[level]);
                mTensorTexID[2, i] = CreateFBOTexture(mMipmapWidth[level], mMipmapHeight[level]);
                mTensorTexID[3, i] = CreateFBOTexture(mMipmapWidth[level], mMipmapHeight[level]);
                
                mTensorFBO[i] = CreateFBO(new int[4] { mTensorTexID[0, i], mTensorTexID[1, i], mTensorTexID[2, i], mTensorTexID[3, i] });
            }

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        protected void InitPhi3FBOs()
        {
            for (int i = 0; i < mNumLevels; i++)
            {
                int level = mFineLevel + i;
                mPhi3TexID[i] = CreateFBOTexture(mMipmapWidth[level], mMipmapHeight[level]);
                mPhi3FBO[i] = CreateFBO(mPhi3TexID[i]);
            }

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        /// <summary>
        /// With every mDUVwrite still at 1, d is 0 and w is 1, so DUV[0] sits at attachment 0 and
        /// DUV[1] at attachment 1, matching mDUVattachpoints.
        /// </summary>
        protected void InitJacobiFBOs()
        {
            for (int i = 0; i < mNumLevels; i++)
            {
                int d = GetReadTex(mDUVwrite[i]);
                int w = mDUVwrite[i];
                mJacobiFBO[i] = CreateFBO(new int[2] { mDUVTexID[d, i], mDUVTexID[w, i] });
            }
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        /// <summary>
        /// With the write flags still at 1, the attachments are UV[0], UV[1], DUV[0] and DUV[1] in
        /// order. The solver later picks its draw buffers as the UV write index and the DUV write
        /// index plus 2.
        /// </summary>
        protected void InitUpdateUVFBOs()
        {
            for (int i = 0; i < mNumLevels; i++)
            {
                int w = mUVwrite[i];
                int wd = mDUVwrite[i];
                int r = GetReadTex(mUVwrite[i]);
                int rd = GetReadTex(mDUVwrite[i]);

                mUpdateUVFBO[i] = CreateFBO(new int[4] { mUVTexID[r, i], mUVTexID[w, i], mDUVTexID[rd, i], mDUVTexID[wd, i] });

                // The new FBO is still bound after CreateFBO, so these draw buffers (the two write
                // textures for the starting flags) are set on it before its status is checked.
                DrawBuffersEnum[] buffers = { DrawBuffersEnum.ColorAttachment1, DrawBuffersEnum.ColorAttachment3 };
                GL.DrawBuffers(2, buffers);
                CheckFboStatus();
            }

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        /// <summary>
        /// Uses the same order as the UV half of the update FBO: UV[0] at attachment 0 and UV[1] at
        /// attachment 1 for level index i.
        /// </summary>
        protected void InitScaleFBOs()
        {
            for (int i = 0; i < mNumLevels - 1; i++)
            {
                int read = GetReadTex(mUVwrite[i]);
                int write = mUVwrite[i];
                mScaleFBO[i] = CreateFBO(new int[2] { mUVTexID[read, i], mUVTexID[write, i] });
            }
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        /// <summary>
        /// Three full-size textures attached at 0, 1 and 2; Compute temporarily replaces the first
        /// with its result argument.
        /// </summary>
        protected void InitScaleToResultFBOs()
        {
            mResultUVTexID[0] = CreateFBOTexture(mMipmapWidth[0], mMipmapHeight[0]);
            mResultUVTexID[1] = CreateFBOTexture(mMipmapWidth[0], mMipmapHeight[0]);
            mResultUVTexID[2] = CreateFBOTexture(mMipmapWidth[0], mMipmapHeight[0]);

            mScaleToResultFBO = CreateFBO(mResultUVTexID);

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }
       
        /// <summary>
        /// Attaches both UV textures of the coarsest level, so Iterate can clear whichever one will
        /// be read next.
        /// </summary>
        protected void InitResetUVFBOs()
        {
            int read = GetReadTex(mUVwrite[mUVwrite.Length - 1]);
            int write = mUVwrite[mUVwrite.Length - 1];

            int level = mNumLevels - 1;

            mResetUVFBO = CreateFBO(new int[2] { mUVTexID[read, level], mUVTexID[write, level] });
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        /// <summary>
        /// Each Init*Shader call leaves its program bound while it sets sampler units;
        /// UpdateUniforms then uploads alpha and beta, and the program binding is cleared.
        /// </summary>
        protected void InitShaders()
        {
            InitGrayShader();
            InitGaussShader();
            InitReduceShader();
            InitDerivativesShader();
            InitTensorShader();
            InitPhi3Shader();
            InitJacobiShader();
            InitUpdateUVShader();
            InitScaleShader();
            InitScaleToResultShader();
            InitMorphShader();
            InitMorph3Shader();
            InitMorphWeightMapShader();


            UpdateUniforms();
            GL.UseProgram(0);
        }

        /// <summary>
        /// Links the shared ImageProcessing fragment source with the gray conversion and maps
        /// samplers tex0 to tex2 to units 0 to 2; CreateGrayTexture sets numInputs on every call.
        /// </summary>
        protected void InitGrayShader()
        {
            mGrayProgram = CreateShaderProgram(new string[0], new string[2] { "Shaders.ImageProcessing.frag", "Shaders.Rgb2gray.frag" });
            GL.UseProgram(mGrayProgram);
            GL.Uniform1(GL.GetUniformLocation(mGrayProgram, "tex0"), 0);
            GL.Uniform1(GL.GetUniformLocation(mGrayProgram, "tex1"), 1);
            GL.Uniform1(GL.GetUniformLocation(mGrayProgram, "tex2"), 2);
        }

        /// <summary>
        /// Separable five-tap filter: PreSmoothStep runs the same mask once with a horizontal texel
        /// step and once with a vertical one. The five weights add up to 1.0.
        /// </summary>
        protected void InitGaussShader()
        {
            float[] GaussMaskCpu = new float[5] { 0.1201f, 0.2339f, 0.2920f, 0.2339f, 0.1201f };
            mGaussProgram = CreateShaderProgram(new string[0], new string[2] { "Shaders.Linear1D5Filter.frag", "Shaders.ImageProcessing.frag" });
            GL.UseProgram(mGaussProgram);
            mGaussUniLocDxy = GL.GetUniformLocation(mGaussProgram, "dxy");
            GL.Uniform1(GL.GetUniformLocation(mGaussProgram, "source"), 0);
            GL.Uniform1(GL.GetUniformLocation(mGaussProgram, "mask"), 5, GaussMaskCpu);
        }

        /// <summary>
        /// Only the texel step changes between draws, so its location is cached and ReductionStep
        /// updates it for each level.
        /// </summary>
        protected void InitReduceShader()
        {
            mReduceProgram = CreateShaderProgram(new string[0], new string[2] { "Shaders.Reduce.frag", "Shaders.ImageProcessing.frag" });
            GL.UseProgram(mReduceProgram);
            mReduceUniLocDxy = GL.GetUniformLocation(mReduceProgram, "dxy");
            GL.Uniform1(GL.GetUniformLocation(mReduceProgram, "source"), 0);
        }

        /// <summary>
        /// Both programs share one five-tap mask. Program 0 samples a pyramid level to produce DX
        /// and DY; program 1 samples DX and DY on units 0 and 1 to produce DXX, DXY and DYY. dxy
        /// and dyx are the horizontal and vertical texel steps, set per level.
        /// </summary>
        protected void InitDerivativesShader()
        {
            float[] derivativeMask = { 0.0833f, -0.6667f, 0.0000f, 0.6667f, -0.0833f };
            mDerivativeProgram[0] = CreateShaderProgram(new string[0], new string[2] { "Shaders.Derivatives1D5.frag", "Shaders.ImageProcessing.frag" });
            GL.UseProgram(mDerivativeProgram[0]);
            mDerivativeUniLocDxy[0] = GL.GetUniformLocation(mDerivativeProgram[0], "dxy");
            mDerivativeUniLocDyx[0] = GL.GetUniformLocation(mDerivativeProgram[0], "dyx");
            GL.Uniform1(GL.GetUniformLocation(mDerivativeProgram[0], "source"), 0);
            GL.Uniform1(GL.GetUniformLocation(mDerivativeProgram[0], "mask"), 5, derivativeMask);

            mDerivativeProgram[1] = CreateShaderProgram(new string[0], new string[2] { "Shaders.SecondDerivatives1D5.frag", "Shaders.ImageProcessing.frag" });
            GL.UseProgram(mDerivativeProgram[1]);
            mDerivativeUniLocDxy[1] = GL.GetUniformLocation(mDerivativeProgram[1], "dxy");
            mDerivativeUniLocDyx[1] = GL.GetUniformLocation(mDerivativeProgram[1], "dyx");
            GL.Uniform1(GL.GetUniformLocation(mDerivativeProgram[1], "sourcex"), 0);
            GL.Uniform1(GL.GetUniformLocation(mDerivativeProgram[1], "sourcey"), 1);
            GL.Uniform1(GL.GetUniformLocation(mDerivativeProgram[1], "mask"), 5, derivativeMask);
        }

        /// <summary>
        /// Sampler units 0 to 6 follow the order CalculateTensor passes to BindTextures: the
        /// pyramid level, the five derivatives, then the current UV field.
        /// </summary>
        protected void InitTensorShader()
        {
            mTensorProgram = CreateShaderProgram(new string[0], new string[1] { "Shaders.CalculateTensor.frag" });
            GL.UseProgram(mTensorProgram);
            mTensorUniLocDxy = GL.GetUniformLocation(mTensorProgram, "dxy");
            GL.Uniform1(GL.GetUniformLocation(mTensorProgram, "texSource"), 0);
            GL.Uniform1(GL.GetUniformLocation(mTensorProgram, "texDX"), 1);
            GL.Uniform1(GL.GetUniformLocation(mTensorProgram, "texDY"), 2);
            GL.Uniform1(GL.GetUniformLocation(mTensorProgram, "texDXX"), 3);
            GL.Uniform1(GL.GetUniformLocation(mTensorProgram, "texDXY"), 4);
            GL.Uniform1(GL.GetUniformLocation(mTensorProgram, "texDYY"), 5);
            GL.Uniform1(GL.GetUniformLocation(mTensorProgram, "texUVField"), 6);
        }

        /// <summary>
        /// Units 0 and 1 take the current UV and DUV fields, as bound in CalculatePhi3.
        /// </summary>
        protected void InitPhi3Shader()
        {
            mPhi3Program = CreateShaderProgram(new string[0], new string[1] { "Shaders.Phi3.frag" });
            GL.UseProgram(mPhi3Program);
            mPhi3UniLocDxy = GL.GetUniformLocation(mPhi3Program, "dxy");
            GL.Uniform1(GL.GetUniformLocation(mPhi3Program, "texUVField"), 0);
            GL.Uniform1(GL.GetUniformLocation(mPhi3Program, "texDUVField"), 1);

        }

        /// <summary>
        /// Units 0 to 6 match the texture order in CalculateJacobiSolverAndUpdateUV. Alpha and beta
        /// are uploaded here and again by UpdateUniforms whenever the properties change.
        /// </summary>
        protected void InitJacobiShader()
        {
            mJacobiProgram = CreateShaderProgram(new string[0], new string[1] { "Shaders.JacobiAndUpdateUV.frag" });
            GL.UseProgram(mJacobiProgram);
            mJacobiUniLocDxy = GL.GetUniformLocation(mJacobiProgram, "dxy");
            GL.Uniform2(GL.GetUniformLocation(mJacobiProgram, "alphav2"), mAlpha, mAlpha);
            GL.Uniform4(GL.GetUniformLocation(mJacobiProgram, "alphav4"), mAlpha, mAlpha, mAlpha, mAlpha);
            GL.Uniform4(GL.GetUniformLocation(mJacobiProgram, "betav4"), mBeta, mBeta, mBeta, mBeta);
            GL.Uniform1(GL.GetUniformLocation(mJacobiProgram, "texTensor0"), 0);
            GL.Uniform1(GL.GetUniformLocation(mJacobiProgram, "texTensor1"), 1);
            GL.Uniform1(GL.GetUniformLocation(mJacobiProgram, "texTensor2"), 2);
            GL.Uniform1(GL.GetUniformLocation(mJacobiProgram, "texTensor3"), 3);
            GL.Uniform1(GL.GetUniformLocation(mJacobiProgram, "texUVField"), 4);
            GL.Uniform1(GL.GetUniformLocation(mJacobiProgram, "texDUVField"), 5);
            GL.Uniform1(GL.GetUniformLocation(mJacobiProgram, "texPhi3"), 6);
        }

        /// <summary>
        /// Units 0 and 1 take the read UV and DUV textures bound in UpdateUV.
        /// </summary>
        protected void InitUpdateUVShader()
        {
            mUpdateUVProgram = CreateShaderProgram(new string[0], new string[1] { "Shaders.UpdateUV.frag" });
            GL.UseProgram(mUpdateUVProgram);
            GL.Uniform1(GL.GetUniformLocation(mUpdateUVProgram, "texUVField"), 0);
            GL.Uniform1(GL.GetUniformLocation(mUpdateUVProgram, "texDUVField"), 1);
        }

        /// <summary>
        /// Reads the coarser UV field on unit 0; Scale supplies the viewport size of the finer
        /// level.
        /// </summary>
        protected void InitScaleShader()
        {
            mScaleProgram = CreateShaderProgram(new string[0], new string[1] { "Shaders.Scale.frag" });
            GL.UseProgram(mScaleProgram);
            GL.Uniform1(GL.GetUniformLocation(mScaleProgram, "texUVField"), 0);
        }
       
        /// <summary>
        /// The scale uniform is set per call from Iterate's factor of 1 &lt;&lt; (fine + offset).
        /// </summary>
        protected void InitScaleToResultShader()
        {
            mScaleToResultProgram = CreateShaderProgram(new string[0], new string[1] { "Shaders.ScaleToResult.frag" });
            GL.UseProgram(mScaleToResultProgram);
            GL.Uniform1(GL.GetUniformLocation(mScaleToResultProgram, "texUVField"), 0);
            mScaleToResultUniLocScale = GL.GetUniformLocation(mScaleToResultProgram, "scale");
        }

        /// <summary>
        /// Source, target and flow go on units 0 to 2, the order in which ApplyOpticalFlow binds
        /// them. The vec4 dxy repeats the level-0 texel step twice, with y negated, as in every
        /// vertical step in this class.
        /// </summary>
        protected void InitMorphShader()
        {
            mMorphProgram = CreateShaderProgram(new string[0], new string[1] { "Shaders.Morph.frag" });
            GL.UseProgram(mMorphProgram);
            mMorphUniLocValue = GL.GetUniformLocation(mMorphProgram, "value");
            GL.Uniform1(GL.GetUniformLocation(mMorphProgram, "source"), 0);
            GL.Uniform1(GL.GetUniformLocation(mMorphProgram, "target"), 1);
            GL.Uniform1(GL.GetUniformLocation(mMorphProgram, "opticalflow"), 2);
            GL.Uniform4(GL.GetUniformLocation(mMorphProgram, "dxy"), mDxy[0, 0], -mDxy[1, 0], mDxy[0, 0], -mDxy[1, 0]);
        }

        /// <summary>
        /// Three sources go on units 0 to 2 and the three result flows on units 3 to 5, the order
        /// in which ApplyOpticalFlow3 binds them; the weights are set per call.
        /// </summary>
        protected void InitMorph3Shader()
        {
            mMorph3Program = CreateShaderProgram(new string[0], new string[1] { "Shaders.Morph3.frag" });
            GL.UseProgram(mMorph3Program);
            mMorph3UniLocWeights = GL.GetUniformLocation(mMorph3Program, "weights");
            GL.Uniform1(GL.GetUniformLocation(mMorph3Program, "source0"), 0);
            GL.Uniform1(GL.GetUniformLocation(mMorph3Program, "source1"), 1);
            GL.Uniform1(GL.GetUniformLocation(mMorph3Program, "source2"), 2);
            GL.Uniform1(GL.GetUniformLocation(mMorph3Program, "opticalflow0"), 3);
            GL.Uniform1(GL.GetUniformLocation(mMorph3Program, "opticalflow1"), 4);
            GL.Uniform1(GL.GetUniformLocation(mMorph3Program, "opticalflow2"), 5);
            GL.Uniform2(GL.GetUniformLocation(mMorph3Program, "dxy"), mDxy[0, 0], -mDxy[1, 0]);
        }

        /// <summary>
        /// Same layout as the three-way morph, plus the weight map on unit 6, matching
        /// ApplyOpticalFlowWeightMap.
        /// </summary>
        protected void InitMorphWeightMapShader()
        {
            mMorphWeightMapProgram = CreateShaderProgram(new string[0], new string[1] { "Shaders.MorphWeightMap.frag" });
            GL.UseProgram(mMorphWeightMapProgram);
            GL.Uniform1(GL.GetUniformLocation(mMorphWeightMapProgram, "source0"), 0);
            GL.Uniform1(GL.GetUniformLocation(mMorphWeightMapProgram, "source1"), 1);
            GL.Uniform1(GL.GetUniformLocation(mMorphWeightMapProgram, "source2"), 2);
            GL.Uniform1(GL.GetUniformLocation(mMorphWeightMapProgram, "opticalflow0"), 3);
            GL.Uniform1(GL.GetUniformLocation(mMorphWeightMapProgram, "opticalflow1"), 4);
            GL.Uniform1(GL.GetUniformLocation(mMorphWeightMapProgram, "opticalflow2"), 5);
            GL.Uniform1(GL.GetUniformLocation(mMorphWeightMapProgram, "weightMap"), 6);
            GL.Uniform2(GL.GetUniformLocation(mMorphWeightMapProgram, "dxy"), mDxy[0, 0], -mDxy[1, 0]);
        }

        
        /// <summary>
        /// Re-uploads alpha and beta to the Jacobi program, looking up the uniform locations by
        /// name each time, and clears the dirty flag. No program is left bound.
        /// </summary>
        protected void UpdateUniforms()
        {
            GL.UseProgram(mJacobiProgram);
            GL.Uniform2(GL.GetUniformLocation(mJacobiProgram, "alphav2"), mAlpha, mAlpha);
            GL.Uniform4(GL.GetUniformLocation(mJacobiProgram, "alphav4"), mAlpha, mAlpha, mAlpha, mAlpha);
            GL.Uniform4(GL.GetUniformLocation(mJacobiProgram, "betav4"), mBeta, mBeta, mBeta, mBeta);
            GL.UseProgram(0);
            mNeedToUpdateUniforms = false;
        }

        #endregion


        /// <summary>
        /// Computes the flow from source to target into the caller's result texture and returns
        /// that same id. The result texture takes the place of mResultUVTexID[0] only for this call
        /// and is written at the full input size, so GetFlowTexture(0) still returns the internal
        /// texture afterwards.
        /// </summary>
        public int Compute(int source, int target, int result)
        {
            GL.Enable(EnableCap.Texture2D);
            GL.Disable(EnableCap.DepthTest);
            GL.ClearColor(0f, 0f, 0f, 0f);

            // upload uniforms only if they have changed
            if (mNeedToUpdateUniforms) UpdateUniforms();

            // Kept so the internal texture can be reattached at the end.
            int tmp = mResultUVTexID[0];
            mResultUVTexID[0] = result;

            // The old result FBO is deleted and rebuilt so that attachment 0 is the caller's
            // texture while 1 and 2 stay the internal results; a new framebuffer name is generated
            // on every call.
            GL.DeleteFramebuffers(1, ref mScaleToResultFBO);
            mScaleToResultFBO = CreateFBO(mResultUVTexID);

            // make render buffer screen output
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);

            // turn image into grayscale image
            // perform smoothing step
            PreProcess(source, target);

            // The flow goes to attachment 0, which is the caller's texture during this call.
            mResultDrawBuffer = DrawBufferMode.ColorAttachment0;
            Iterate(mIterations);

            // reset used attributes
            GL.ClearColor(mClearColor);
            GL.UseProgram(0);
            // Restores the array and attaches the internal texture back at attachment 0 of the
            // rebuilt FBO, which stays bound when the method returns.
            mResultUVTexID[0] = tmp;
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mScaleToResultFBO);
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, tmp, 0);

            return result;
        }


        /// <summary>
        /// Computes the flow from inputTextures[0] to inputTextures[1] into mResultUVTexID[0] and
        /// draws the morphed image to the default framebuffer. morphValue is passed inverted: 0.25
        /// becomes 0.75, so the morph uniform receives (0.75, 0.75, 0.25, 0.25). Depth testing is
        /// left enabled.
        /// </summary>
        public void Render(float morphValue, int[] inputTextures)
        {
            GL.Enable(EnableCap.Texture2D);
            GL.Disable(EnableCap.DepthTest);
            GL.ClearColor(mClearColor);
            if (mNeedToUpdateUniforms) UpdateUniforms();
          
            // turn image into grayscale image
            // perform smoothing step
            PreProcess(inputTextures[0], inputTextures[1]);

            mResultDrawBuffer = DrawBufferMode.ColorAttachment0;
            Iterate(mIterations);

            ApplyOpticalFlow(1 - morphValue, 0, inputTextures[0], inputTextures[1], mResultUVTexID[0]);

            // reset used attributes
            GL.Enable(EnableCap.DepthTest);
            GL.ClearColor(mClearColor);
        }

        /// <summary>
        /// Needs at least three inputs and three weights. Flows for the pairs (0,1), (0,2) and
        /// (1,2) go to result attachments 0, 1 and 2, and then all three are blended in one pass to
        /// the default framebuffer.
        /// </summary>
        public void Render(float[] morphValue, int[] inputTextures)
        {
            GL.Enable(EnableCap.Texture2D);
            GL.Disable(EnableCap.DepthTest);
            GL.ClearColor(0f, 0f, 0f, 0f);
            if (mNeedToUpdateUniforms) UpdateUniforms();

            // compute smooth motions
            mResultDrawBuffer = DrawBufferMode.ColorAttachment0;
            PreProcess(inputTextures[0], inputTextures[1]);
            Iterate(mIterations);

            // Each pair reruns the whole preprocessing, because the gray texture, the pyramid and
            // the derivatives hold only one pair at a time.
            mResultDrawBuffer = DrawBufferMode.ColorAttachment1;
            PreProcess(inputTextures[0], inputTextures[2]);
            Iterate(mIterations);

            mResultDrawBuffer = DrawBufferMode.ColorAttachment2;
            PreProcess(inputTextures[1], inputTextures[2]);
            Iterate(mIterations);

            // create morphed image
            ApplyOpticalFlow3(morphValue, 0, inputTextures, mResultUVTexID);

            // reset used attributes
            GL.Enable(EnableCap.DepthTest);
            GL.ClearColor(mClearColor);
        }

        /// <summary>
        /// Computes the same three flows as the weighted Render, then draws into outputFBO through
        /// the weight map. The silhouette textures are stored for CalculateJacobiSolver, which
        /// reads one entry per level index.
        /// </summary>
        public void Render(int[] silhouetteTexIDs, int weightTexture, int[] inputTextures, int outputFBO)
        {
            mSilhouetteTexID = silhouetteTexIDs;

            GL.Disable(EnableCap.DepthTest);
            GL.ClearColor(0f, 0f, 0f, 0f);
            if (mNeedToUpdateUniforms) UpdateUniforms();

            // compute smooth motions
            mResultDrawBuffer = DrawBufferMode.ColorAttachment0;
            PreProcess(inputTextures[0], inputTextures[1]);
            Iterate(mIterations);

            mResultDrawBuffer = DrawBufferMode.ColorAttachment1;
            PreProcess(inputTextures[0], inputTextures[2]);
            Iterate(mIterations);

            mResultDrawBuffer = DrawBufferMode.ColorAttachment2;
            PreProcess(inputTextures[1], inputTextures[2]);
            Iterate(mIterations);

            // create morphed image
            ApplyOpticalFlowWeightMap(weightTexture, outputFBO, inputTextures, mResultUVTexID);

            // reset used attributes
            GL.Enable(EnableCap.DepthTest);
            GL.ClearColor(mClearColor);
        }




        /// <summary>
        /// Draws the full-size morph of two sources and a flow texture into outputFBO, where 0
        /// means the default framebuffer. value fills the first two uniform components and 1 -
        /// value the last two: 0.3 gives (0.3, 0.3, 0.7, 0.7). The program stays bound and unit 0
        /// is left active.
        /// </summary>
        public void ApplyOpticalFlow(float value, int outputFBO, int texSource0, int texSource1, int opticalFlowTexture)
        {
            GL.UseProgram(mMorphProgram);

            // make FBO active
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, outputFBO);
            GL.Disable(EnableCap.DepthTest);

            // activate and bind textures
            BindTextures(new int[3] { texSource0, texSource1, opticalFlowTexture });
            GL.Uniform4(mMorphUniLocValue, value, value, 1f - value, 1f - value);
            DrawScreenQuad(mMipmapWidth[0], mMipmapHeight[0]);

            GL.ActiveTexture(TextureUnit.Texture0);
        }

        /// <summary>
        /// Expects at least three entries in each array; binds the sources to units 0 to 2 and the
        /// flows to units 3 to 5 before one full-size draw.
        /// </summary>
        public void ApplyOpticalFlow3(float[] value, int outputFBO, int[] texSource, int[] opticalFlowTexture)
        {
            GL.UseProgram(mMorph3Program);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, outputFBO);
            BindTextures(new int[6] { texSource[0], texSource[1], texSource[2], opticalFlowTexture[0], opticalFlowTexture[1], opticalFlowTexture[2] });
            GL.Uniform3(mMorph3UniLocWeights, value[0], value[1], value[2]);
            DrawScreenQuad(mMipmapWidth[0], mMipmapHeight[0]);
            GL.ActiveTexture(TextureUnit.Texture0);
        }

        /// <summary>
        /// Like ApplyOpticalFlow3 but without a weight uniform; per-pixel weights come from
        /// weightTex on unit 6.
        /// </summary>
        public void ApplyOpticalFlowWeightMap(int weightTex, int outputFBO, int[] texSource, int[] opticalFlowTexture)
        {
            GL.UseProgram(mMorphWeightMapProgram);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, outputFBO);
            BindTextures(new int[7] { texSource[0], texSource[1], texSource[2], opticalFlowTexture[0], opticalFlowTexture[1], opticalFlowTexture[2], weightTex });
            DrawScreenQuad(mMipmapWidth[0], mMipmapHeight[0]);
            GL.ActiveTexture(TextureUnit.Texture0);
        }


        /// <summary>
        /// Clamps the index into 0..2, so -1 reads result 0 and 5 reads result 2. Index 0 is the
        /// internal texture, never one passed to Compute.
        /// </summary>
        public int GetFlowTexture(int idx)
        {
            if (idx < 0) idx = 0;
            if (idx > 2) idx = 2;
            return mResultUVTexID[idx];
        }


        #region core computation
        /// <summary>
        /// Fills every per-pair input of the solver: the gray image, blurred pyramid level 0, all
        /// coarser levels, then the derivatives of the solved levels. Each step reads what the
        /// previous one wrote, so the order cannot change.
        /// </summary>
        protected void PreProcess(int inputTexture0, int inputTexture1)
        {
            CreateGrayTexture(inputTexture0, inputTexture1);
            PreSmoothStep();
            ReductionStep();
            CalculateDerivatives();
        }

        /// <summary>
        /// Solves from the coarsest level index down to mLevelOffset. With 6 levels, offset 1 and
        /// 30 iterations, indices 5 to 1 each run 30 rounds, which is 150 rounds of three passes,
        /// with an upsample after each level.
        /// </summary>
        protected void Iterate(int iterations)
        {
            for (int i = mNumLevels - 1; i >= mLevelOffset; i--)
            {
                for (int j = 0; j < iterations; j++)
                {
                    CalculateTensor(i);
                    CalculatePhi3(i);
                    CalculateJacobiSolverAndUpdateUV(i);
                }
                // Scale(i) writes into level index i - 1, so index 0 has no finer level to receive
                // its field.
                if (i != 0) Scale(i);
            }

            // The result is read from level index mLevelOffset, which is pyramid level fine +
            // offset, whose sides are 2^(fine + offset) times smaller than level 0: fine 0 and
            // offset 1 give a factor of 2.
            int scaleFactor = 1 << (mFineLevel + mLevelOffset);
            ScaleToResult(scaleFactor);

            // reset the coarsest uv field
            int read = GetReadTex(mUVwrite[mNumLevels - 1]);
            // The coarsest write flag flips only in the solve passes, so after an even number of
            // rounds this clears exactly the texture the next call reads first, and every call
            // starts its coarsest level from the clear colour.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mResetUVFBO);
            GL.DrawBuffer(mUVattachpoints[read, mNumLevels - 1]);
            GL.Clear(ClearBufferMask.ColorBufferBit);
        }

        /// <summary>
        /// Draws both inputs through the gray program into mGrayTexID at full size.
        /// </summary>
        protected void CreateGrayTexture(int inputTexture0, int inputTexture1)
        {
            GL.UseProgram(mGrayProgram);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mGrayFBO);

            BindTextures(new int[2] { inputTexture0, inputTexture1 });
            GL.Uniform1(GL.GetUniformLocation(mGrayProgram, "numInputs"), 2);
            DrawScreenQuad(mMipmapWidth[0], mMipmapHeight[0]);

            GL.ActiveTexture(TextureUnit.Texture0);
        }

        /// <summary>
        /// First pass: the horizontal blur of the gray image goes to attachment 0 (mGaussTexID).
        /// Second pass: that result is blurred vertically into attachment 1, which is pyramid level
        /// 0. The second bind relies on unit 0 still being active from the first.
        /// </summary>
        protected void PreSmoothStep()
        {
            GL.UseProgram(mGaussProgram);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mGaussFBO);

            GL.DrawBuffer(DrawBufferMode.ColorAttachment0);
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.BindTexture(TextureTarget.Texture2D, mGrayTexID);
            GL.Uniform2(mGaussUniLocDxy, mDxy[0, 0], 0f);
            DrawScreenQuad(mMipmapWidth[0], mMipmapHeight[0]);

            GL.DrawBuffer(DrawBufferMode.ColorAttachment1);
            GL.BindTexture(TextureTarget.Texture2D, mGaussTexID);
            GL.Uniform2(mGaussUniLocDxy, 0f, -mDxy[1, 0]);
            DrawScreenQuad(mMipmapWidth[0], mMipmapHeight[0]);
        }

        /// <summary>
        /// Builds levels 1 to mCoarseLevel from level 0. For each level n, the horizontal pass
        /// writes mReduceHorizontalTexID[n] at the size of level n, then the vertical pass writes
        /// mReduceTexID[n + 1] into a viewport of level n + 1's size, halving both sides. The next
        /// horizontal pass draws into mReduceFBO[n + 1], which is still bound from the vertical
        /// pass.
        /// </summary>
        protected void ReductionStep()
        {
            GL.UseProgram(mReduceProgram);
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mReduceFBO[0]);
            for (int i = 0; i < mCoarseLevel; i++)
            {
                GL.DrawBuffer(DrawBufferMode.ColorAttachment0); //tex0 horizontal
                GL.BindTexture(TextureTarget.Texture2D, mReduceTexID[i]);
                GL.Uniform2(mReduceUniLocDxy, mDxy[0, i], 0f);
                DrawScreenQuad(mMipmapWidth[i], mMipmapHeight[i]);

                GL.BindFramebuffer(FramebufferTarget.Framebuffer, mReduceFBO[i + 1]);
                GL.DrawBuffer(DrawBufferMode.ColorAttachment1); //tex1 vertical
                GL.BindTexture(TextureTarget.Texture2D, mReduceHorizontalTexID[i]);
                GL.Uniform2(mReduceUniLocDxy, 0f, -mDxy[1, i]);
                DrawScreenQuad(mMipmapWidth[i + 1], mMipmapHeight[i + 1]);
            }
        }

        /// <summary>
        /// The first loop writes DX and DY for every solved level, one draw per level, before the
        /// second loop derives DXX, DXY and DYY from them, so every second derivative sees finished
        /// first derivatives.
        /// </summary>
        protected void CalculateDerivatives()
        {
            GL.ActiveTexture(TextureUnit.Texture0);

            GL.UseProgram(mDerivativeProgram[0]);
            for (int i = 0; i < mNumLevels; i++)
            {
                int level = mFineLevel + i;

                GL.BindFramebuffer(FramebufferTarget.Framebuffer, mDerivativeFBO[0, i]);
                GL.BindTexture(mTarget, mReduceTexID[level]);
                GL.Uniform2(mDerivativeUniLocDxy[0], mDxy[0, level], 0f);
                GL.Uniform2(mDerivativeUniLocDyx[0], 0f, -mDxy[1, level]);

                DrawScreenQuad(mMipmapWidth[level], mMipmapHeight[level]);


            }

            GL.UseProgram(mDerivativeProgram[1]);
            for (int i = 0; i < mNumLevels; i++)
            {
                int level = mFineLevel + i;

                GL.BindFramebuffer(FramebufferTarget.Framebuffer, mDerivativeFBO[1, i]);
                BindTextures(new int[2] { mDerivativeTexID[(int)Derivative.DX, i], mDerivativeTexID[(int)Derivative.DY, i] });
                GL.Uniform2(mDerivativeUniLocDxy[1], mDxy[0, level], 0f);
                GL.Uniform2(mDerivativeUniLocDyx[1], 0f, -mDxy[1, level]);

                DrawScreenQuad(mMipmapWidth[level], mMipmapHeight[level]);
            }
            GL.ActiveTexture(TextureUnit.Texture0);

        }

        /// <summary>
        /// Writes the four tensor textures of level index i from the pyramid level, its five
        /// derivatives and the UV field currently being read, on the units set up in
        /// InitTensorShader.
        /// </summary>
        protected void CalculateTensor(int i)
        {
            int level = mFineLevel + i;
            int read = GetReadTex(mUVwrite[i]);
            GL.UseProgram(mTensorProgram);

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mTensorFBO[i]);
            GL.Uniform2(mTensorUniLocDxy, mDxy[0, level], -mDxy[1, level]);
            BindTextures(new int[7] { 
                mReduceTexID[level], 
                mDerivativeTexID[(int)Derivative.DX, i], mDerivativeTexID[(int)Derivative.DY, i], 
                mDerivativeTexID[(int)Derivative.DXX, i], mDerivativeTexID[(int)Derivative.DXY, i], mDerivativeTexID[(int)Derivative.DYY, i], 
                mUVTexID[read, i] });
            DrawScreenQuad(mMipmapWidth[level], mMipmapHeight[level]);

            GL.ActiveTexture(TextureUnit.Texture0);
        }

        /// <summary>
        /// Writes Phi3 for level index i from the UV and DUV textures currently being read; no
        /// write flag changes.
        /// </summary>
        protected void CalculatePhi3(int i)
        {
            int level = mFineLevel + i;
            int r = GetReadTex(mUVwrite[i]);
            int rd = GetReadTex(mDUVwrite[i]);

            GL.UseProgram(mPhi3Program);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mPhi3FBO[i]);
            GL.Uniform2(mPhi3UniLocDxy, mDxy[0, level], -mDxy[1, level]);
            BindTextures(new int[2] { mUVTexID[r, i], mDUVTexID[rd, i] });
            DrawScreenQuad(mMipmapWidth[level], mMipmapHeight[level]);
            GL.ActiveTexture(TextureUnit.Texture0);
        }

        /// <summary>
        /// Solve pass that writes only the DUV field, choosing the draw buffer from the DUV write
        /// flag and then flipping that flag. It needs mSilhouetteTexID to have an entry for each
        /// level index, which only the silhouette Render overload provides.
        /// </summary>
        protected void CalculateJacobiSolver(int i)
        {
            int level = mFineLevel + i;
            int read = GetReadTex(mUVwrite[i]);

            GL.UseProgram(mJacobiProgram);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mJacobiFBO[i]);

            // write to target attachpoint
            GL.DrawBuffer(mDUVattachpoints[mDUVwrite[i], i]);
            GL.Uniform2(mJacobiUniLocDxy, mDxy[0, level], -mDxy[1, level]);

            GL.ActiveTexture(TextureUnit.Texture0);
            GL.BindTexture(mTarget, mTensorTexID[0, i]);
            GL.ActiveTexture(TextureUnit.Texture1);
            GL.BindTexture(mTarget, mTensorTexID[1, i]);
            GL.ActiveTexture(TextureUnit.Texture2);
            GL.BindTexture(mTarget, mTensorTexID[2, i]);
            GL.ActiveTexture(TextureUnit.Texture3);
            GL.BindTexture(mTarget, mTensorTexID[3, i]);
            GL.ActiveTexture(TextureUnit.Texture4);
            GL.BindTexture(mTarget, mUVTexID[read, i]);
            GL.ActiveTexture(TextureUnit.Texture6);
            GL.BindTexture(mTarget, mPhi3TexID[i]);

            
            GL.ActiveTexture(TextureUnit.Texture7);
            GL.BindTexture(mTarget, mSilhouetteTexID[i]);
            
            DrawScreenQuad(mMipmapWidth[level], mMipmapHeight[level]);
            GL.ActiveTexture(TextureUnit.Texture0);

            mDUVwrite[i] ^= 1;
        }

        /// <summary>
        /// Writes the next UV and DUV from the read pair in one draw, then flips both flags so the
        /// textures just written become the read side.
        /// </summary>
        protected void UpdateUV(int i)
        {
            int level = mFineLevel + i;

            int writeUv = mUVwrite[i];
            int writeDuv = mDUVwrite[i];
            int readUv = GetReadTex(writeUv);
            int readDuv = GetReadTex(writeDuv);

            // UV write index w selects attachment w. The DUV index is shifted by 2 because DUV[0]
            // and DUV[1] sit at attachments 2 and 3, so flags (1, 0) give ColorAttachment1 and
            // ColorAttachment2. The DrawBufferMode and DrawBuffersEnum values cast here share the
            // GL colour attachment numbers.
            DrawBuffersEnum[] buffers = { (DrawBuffersEnum)mUVattachpoints[writeUv, i], (DrawBuffersEnum)((int)mDUVattachpoints[writeDuv, i] + 2) };

            GL.UseProgram(mUpdateUVProgram);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mUpdateUVFBO[i]);
            GL.DrawBuffers(2, buffers);
            BindTextures(new int[2] { mUVTexID[readUv, i], mDUVTexID[readDuv, i] });

            DrawScreenQuad(mMipmapWidth[level], mMipmapHeight[level]);
            GL.ActiveTexture(TextureUnit.Texture0);

            mUVwrite[i] ^= 1;
            mDUVwrite[i] ^= 1;
        }

        /// <summary>
        /// One solver round for level index i: reads UV, DUV, Phi3 and the four tensors, and writes
        /// both updated fields at once through the update FBO. Reading one texture of each pair and
        /// writing the other keeps a texture from being sampled while it is a render target.
        /// </summary>
        protected void CalculateJacobiSolverAndUpdateUV(int i)
        {
            int level = mFineLevel + i;
            int readUv = GetReadTex(mUVwrite[i]);
            int readDuv = GetReadTex(mDUVwrite[i]);
            int writeUv = mUVwrite[i];
            int writeDuv = mDUVwrite[i];

            GL.UseProgram(mJacobiProgram);

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mUpdateUVFBO[i]);
            DrawBuffersEnum[] mrt = { (DrawBuffersEnum)mUVattachpoints[writeUv, i], (DrawBuffersEnum)((int)mDUVattachpoints[writeDuv, i] + 2) };
            GL.DrawBuffers(2, mrt);

            GL.Uniform2(mJacobiUniLocDxy, mDxy[0, level], -mDxy[1, level]);
            BindTextures(new int[7] { 
                mTensorTexID[0, i], mTensorTexID[1, i], mTensorTexID[2, i], mTensorTexID[3, i],
                mUVTexID[readUv, i], mDUVTexID[readDuv, i], mPhi3TexID[i] });
            DrawScreenQuad(mMipmapWidth[level], mMipmapHeight[level]);

            GL.ActiveTexture(TextureUnit.Texture0);

            // Flipping after the draw makes this round's output the next round's input.
            mUVwrite[i] ^= 1;
            mDUVwrite[i] ^= 1;

        }

        /// <summary>
        /// Upsamples level index i's current UV field into level i - 1 by drawing into a viewport
        /// of the finer size; with fine 0 and i = 3, the level 3 field fills level 2. Only the
        /// finer level's flag flips, so that level next reads the texture just filled.
        /// </summary>
        protected void Scale(int i)
        {
            int level = mFineLevel + i - 1;
            int read = GetReadTex(mUVwrite[i]);
            int write = mUVwrite[i - 1];

            GL.UseProgram(mScaleProgram);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mScaleFBO[i - 1]);
            GL.DrawBuffer(mUVattachpoints[write, i - 1]);
            BindTextures(mUVTexID[read, i]);

            DrawScreenQuad(mMipmapWidth[level], mMipmapHeight[level]);
            GL.ActiveTexture(TextureUnit.Texture0);

            mUVwrite[i - 1] ^= 1;
        }

        /// <summary>
        /// Draws the field of level index mLevelOffset at full input size into the result
        /// attachment chosen by mResultDrawBuffer, passing scaleFactor as a float.
        /// </summary>
        protected void ScaleToResult(int scaleFactor)
        {
            int read = GetReadTex(mUVwrite[mLevelOffset]);
            GL.UseProgram(mScaleToResultProgram);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, mScaleToResultFBO);
            GL.DrawBuffer(mResultDrawBuffer);
            BindTextures(mUVTexID[read, mLevelOffset]);
            GL.Uniform1(mScaleToResultUniLocScale, (float)scaleFactor);
            DrawScreenQuad(mMipmapWidth[0], mMipmapHeight[0]);
        }
        #endregion

       
        #region helper
        /// <summary>
        /// Ping-pong partner: 1 gives 0 and 0 gives 1.
        /// </summary>
        protected int GetReadTex(int val)
        {
            return val ^ 1;
        }

        /// <summary>
        /// Returns a different internal texture on each call, walking through gray, blur, pyramid,
        /// intermediates, derivatives, tensors, Phi3, UV, DUV and results, then wrapping. With
        /// coarse level 5 and 6 levels there are 2 + 11 + 84 + 3 = 100 entries, so call 101 returns
        /// the gray texture again.
        /// </summary>
        protected int CycleTextures()
        {
            int c = mCycle;
            mCycle++;

            if (c < 1) return mGrayTexID;
            c--;

            if (c < 1) return mGaussTexID;
            c--;

            if (c < mCoarseLevel + 1) return mReduceTexID[c];
            c -= mCoarseLevel + 1;

            // Only mCoarseLevel intermediates are listed, because ReductionStep never writes the
            // one for the coarsest level.
            if (c < mCoarseLevel) return mReduceHorizontalTexID[c];
            c -= mCoarseLevel;

            for (int i = 0; i < 5; i++)
            {
                if (c < mNumLevels) return mDerivativeTexID[i, c];
                c -= mNumLevels;
            }

            for (int i = 0; i < 4; i++)
            {
                if (c < mNumLevels) return mTensorTexID[i, c];
                c -= mNumLevels;
            }

            if (c < mNumLevels) return mPhi3TexID[c];
            c -= mNumLevels;

            for (int i = 0; i < 2; i++)
            {
                if (c < mNumLevels) return mUVTexID[i, c];
                c -= mNumLevels;
            }

            for (int i = 0; i < 2; i++)
            {
                if (c < mNumLevels) return mDUVTexID[i, c];
                c -= mNumLevels;
            }

            if (c < 3) return mResultUVTexID[c];
            c -= 3;

            // Past the end, c holds how far mCycle ran beyond the last entry. Undoing the
            // increment and setting mCycle to c restarts the walk: mCycle 100 gives c = 0, mCycle
            // becomes 0, and the recursive call returns the gray texture.
            mCycle--;
            mCycle -= mCycle - c;
            return CycleTextures();
        }
        #endregion


        #region static methods
        /// <summary>
        /// Checks the draw buffer limit against the number of textures, then attaches level 0 of
        /// each texture at the matching attachment of the bound framebuffer; texAttachments must be
        /// at least as long as texIDs.
        /// </summary>
        static private void BindFBOTextures(int[] texIDs, FramebufferAttachment[] texAttachments)
        {
            CheckMaxDrawBuffers(texIDs.Length);

            for (int i = 0; i < texIDs.Length; i++)
            {
                GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, texAttachments[i], TextureTarget.Texture2D, texIDs[i], 0);
            }
        }

        /// <summary>
        /// Attaches each renderbuffer at the matching attachment of the bound framebuffer;
        /// CreateFBO(int[]) passes empty arrays, so the loop does nothing there.
        /// </summary>
        static private void BindRenderbuffers(int[] rbIDs, FramebufferAttachment[] rbAttachments)
        {
            for (int i = 0; i < rbIDs.Length; i++)
            {
                GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, rbAttachments[i], RenderbufferTarget.Renderbuffer, rbIDs[i]);
            }
        }
        
        /// <summary>
        /// Binds texIDs[k] to unit start + k. The loop runs backwards so that the last
        /// ActiveTexture call selects unit start, leaving the first unit active for the caller.
        /// </summary>
        static private void BindTextures(int[] texIDs, int start)
        {
            for (int i = texIDs.Length - 1; i >= 0; i--)
            {
                GL.ActiveTexture(TextureUnit.Texture0 + i + start);
                GL.BindTexture(TextureTarget.Texture2D, texIDs[i]);
            }
        }
        
        static private void BindTextures(int[] texIDs)
        {
            BindTextures(texIDs, 0);
        }
        
        static private void BindTextures(int texIDs)
        {
            BindTextures(new int[1] { texIDs }, 0);
        }

        /// <summary>
        /// Reports the status of the currently bound framebuffer through Trace and returns true
        /// only when it is complete; it never throws.
        /// </summary>
        static private bool CheckFboStatus()
        {
            FramebufferErrorCode status = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
            switch (status)
            {
                case FramebufferErrorCode.FramebufferComplete:
                    Trace.WriteLine("FBO: The framebuffer is complete and valid for rendering.");
                    return true;
                case FramebufferErrorCode.FramebufferIncompleteAttachment:
                    Trace.WriteLine("FBO: One or more attachment points are not framebuffer attachment complete. This could mean there’s no texture attached or the format isn’t renderable. For color textures this means the base format must be RGB or RGBA and for depth textures it must be a DEPTH_COMPONENT format. Other causes of this error are that the width or height is zero or the z-offset is out of range in case of render to volume.");
                    break;
                case FramebufferErrorCode.FramebufferIncompleteMissingAttachment:
                    Trace.WriteLine("FBO: There are no attachments.");
                    break;
                case FramebufferErrorCode.FramebufferIncompleteDimensionsExt:
                    Trace.WriteLine("FBO: Attachments are of different size. All attachments must have the same width and height.");
                    break;
                case FramebufferErrorCode.FramebufferIncompleteFormatsExt:
                    Trace.WriteLine("FBO: The color attachments have different format. All color attachments must have the same format.");
                    break;
                case FramebufferErrorCode.FramebufferIncompleteDrawBuffer:
                    Trace.WriteLine("FBO: An attachment point referenced by GL.DrawBuffers() doesn’t have an attachment.");
                    break;
                case FramebufferErrorCode.FramebufferIncompleteReadBuffer:
                    Trace.WriteLine("FBO: The attachment point referenced by GL.ReadBuffers() doesn’t have an attachment.");
                    break;
                case FramebufferErrorCode.FramebufferUnsupported:
                    Trace.WriteLine("FBO: This particular FBO configuration is not supported by the implementation.");
                    break;
                default:
                    Trace.WriteLine("FBO: Status unknown. (yes, this is really bad.)");
                    break;
            }
            return false;
        }

        /// <summary>
        /// Throws NotSupportedException when the context offers fewer than num draw buffers.
        /// </summary>
        static private void CheckMaxDrawBuffers(int num)
        {
            int MaxDrawBuffers;
            GL.GetInteger(GetPName.MaxDrawBuffers, out MaxDrawBuffers);
            if (MaxDrawBuffers < num) throw new NotSupportedException("Your GPU does not support enough draw buffers.");
        }


        /// <summary>
        /// Generates and binds a framebuffer, attaches textures and renderbuffers, and sets the
        /// draw buffers. It then clears every drawn attachment with the current clear colour so new
        /// targets do not start with undefined contents. Depth testing is switched on with LEQUAL
        /// as global state, and the new framebuffer stays bound, so callers either use it or bind 0
        /// afterwards.
        /// </summary>
        static private int CreateFBO(int[] texIDs, FramebufferAttachment[] texAttachments, int[] renderbufferIDs, FramebufferAttachment[] renderbufferAttachments, DrawBuffersEnum[] drawbuffers)
        {
            int fbo = 0;
            GL.GenFramebuffers(1, out fbo);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);
            BindFBOTextures(texIDs, texAttachments);
            BindRenderbuffers(renderbufferIDs, renderbufferAttachments);
            DrawBuffers(drawbuffers);
            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Lequal);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            CheckFboStatus();
            return fbo;
        }
        
        static private int CreateFBO(int[] texIDs)
        {
            // Texture k goes to ColorAttachment0 + k and every attachment is drawn; the GL
            // attachment constants are consecutive, so three textures map to attachments 0, 1 and
            // 2.
            FramebufferAttachment[] texAttach = Enumerable.Range(0, texIDs.Length).Select(x => (FramebufferAttachment)((int)FramebufferAttachment.ColorAttachment0 + x)).ToArray();
            int[] rbIDs = { };
            FramebufferAttachment[] rbAttach = { };
            DrawBuffersEnum[] drawbuffers = Enumerable.Range(0, texIDs.Length).Select(x => (DrawBuffersEnum)((int)DrawBuffersEnum.ColorAttachment0 + x)).ToArray();
            return CreateFBO(texIDs, texAttach, rbIDs, rbAttach, drawbuffers);
        }
        
        static private int CreateFBO(int texID)
        {
            return CreateFBO(new int[1] { texID });
        }
        
        /// <summary>
        /// Passes isMipmap on as the render-target mipmap flag and never asks CreateTextureDataf
        /// for uploaded mipmaps; any pixel type other than Float is rejected.
        /// </summary>
        static private int CreateFBOTexture(int width, int height, TextureTarget target, PixelInternalFormat internalFormat, PixelFormat format, PixelType type, bool isMipmap, TextureMagFilter mag_filter, TextureMinFilter min_filter, TextureWrapMode wrap_s, TextureWrapMode wrap_t)
        {
            if (type == PixelType.Float) return CreateTextureDataf(IntPtr.Zero, width, height, target, internalFormat, format, type, false, mag_filter, min_filter, wrap_s, wrap_t, isMipmap);
            throw new NotSupportedException("Only float textures are supported.");
        }

        /// <summary>
        /// The format of every intermediate target: RGBA half float, linear filtering, clamped
        /// edges and no mipmaps.
        /// </summary>
        static private int CreateFBOTexture(int width, int height)
        {
            return CreateFBOTexture(width, height, TextureTarget.Texture2D, PixelInternalFormat.Rgba16f, PixelFormat.Rgba,
                PixelType.Float, false, TextureMagFilter.Linear, TextureMinFilter.Linear, TextureWrapMode.Clamp, TextureWrapMode.Clamp);
        }

        /// <summary>
        /// Loads GLSL source from an embedded resource. GetManifestResourceStream with a type
        /// prefixes the name with that type's namespace, so Shaders.Phi3.frag is looked up as
        /// VideoLib.OpenGL.OpticalFlow.Shaders.Phi3.frag. A missing resource throws
        /// ArgumentException, and a compile failure throws with the info log.
        /// </summary>
        static private int CreateShader(String name, ShaderType type)
        {
            int shaderObject = GL.CreateShader(type);

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(OpticalFlow), name))
            {
                if (stream == null)
                {
                    throw new ArgumentException(String.Format("Embedded resource '{0}' does not exist.", name), "name");
                }
                using (StreamReader sr = new StreamReader(stream))
                {
                    GL.ShaderSource(shaderObject, sr.ReadToEnd());
                }
            }

            GL.CompileShader(shaderObject);

            int status_code;
            GL.GetShader(shaderObject, ShaderParameter.CompileStatus, out status_code);

            // A compile status of 1 is GL_TRUE; any other value counts as a failure.
            if (status_code != 1)
            {
                throw new ApplicationException(GL.GetShaderInfoLog(shaderObject));
            }
            return shaderObject;
        }

        /// <summary>
        /// Compiles and attaches every source, marking each shader for deletion at once, since GL
        /// keeps a shader alive while it is attached. All callers here pass no vertex sources, and
        /// several link two fragment sources, such as a filter and the shared ImageProcessing
        /// source, into one fragment stage.
        /// </summary>
        static private int CreateShaderProgram(string[] vsFilenames, string[] fsFilenames)
        {
            int program = GL.CreateProgram();

            foreach (string name in vsFilenames)
            {
                int shaderObject = CreateShader(name, ShaderType.VertexShader);
                GL.AttachShader(program, shaderObject);
                GL.DeleteShader(shaderObject);
            }

            foreach (string name in fsFilenames)
            {
                int shaderObject = CreateShader(name, ShaderType.FragmentShader);
                GL.AttachShader(program, shaderObject);
                GL.DeleteShader(shaderObject);
            }

            GL.LinkProgram(program);

            int link_status;
            GL.GetProgram(program, ProgramParameter.LinkStatus, out link_status);

            if (link_status != 1)
            {
                throw new ApplicationException(GL.GetProgramInfoLog(program));
            }

            return program;
        }

        /// <summary>
        /// Creates a float texture with the given wrap and filter settings and optional data,
        /// leaving it bound on the active unit. Uploaded mipmaps require data. A mipmap render
        /// target must not have uploaded mipmaps and must use a mipmapping min filter; it gets its
        /// level chain allocated with GenerateMipmap.
        /// </summary>
        static private int CreateTextureDataf(IntPtr data, int width, int height, TextureTarget target, PixelInternalFormat internalFormat, PixelFormat format, PixelType type, bool isMipmap, TextureMagFilter mag_filter, TextureMinFilter min_filter, TextureWrapMode wrap_s, TextureWrapMode wrap_t, bool isMipmapRenderTarget)
        {
            if (type != PixelType.Float)
            {
                throw new ArgumentException("Wrong type specified. Choose GL_FLOAT.", "type");
            }

            int name = GL.GenTexture();

            GL.BindTexture(TextureTarget.Texture2D, name);

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)wrap_s);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)wrap_t);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)mag_filter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)min_filter);

            if (isMipmap)
            {
                if (data == IntPtr.Zero)
                {
                    throw new ArgumentException("Cannot create mipmap without data.", "data");
                }
                GL.TexImage2D(target, 0, internalFormat, width, height, 0, format, type, data);
                GL.GenerateMipmap((GenerateMipmapTarget)target);
            }
            else
            {
                GL.TexImage2D(target, 0, internalFormat, width, height, 0, format, type, data);
            }

            if (isMipmapRenderTarget)
            {
                if (isMipmap)
                {
                    throw new ArgumentException("Wrong Choice of parameters.");
                }
                if (min_filter == TextureMinFilter.Nearest || min_filter == TextureMinFilter.Linear)
                {
                    throw new ArgumentException("Wrong Choice of min_filter, choose GL_X_MIPMAP_X.");
                }
                GL.GenerateMipmap((GenerateMipmapTarget)target);
            }

            return name;
        }
        
        /// <summary>
        /// An empty list turns colour output off instead of calling DrawBuffers with zero entries.
        /// </summary>
        static private void DrawBuffers(DrawBuffersEnum[] db)
        {
            if (db.Length == 0)
            {
                GL.DrawBuffer(DrawBufferMode.None);
                return;
            }
            GL.DrawBuffers(db.Length, db);
        }

        /// <summary>
        /// Draws one textured quad that covers the viewport: identity projection and modelview make
        /// the vertices -1..1 fill clip space, and xmin..xmax, ymin..ymax choose the part of the
        /// bound textures to sample. When resx and resy are non-negative, the viewport is set to
        /// that many pixels, so a pass on a smaller level writes only that region. Depth test,
        /// matrices and viewport are restored afterwards.
        /// </summary>
        static private void DrawScreenQuad(int resx, int resy, float xmin, float ymin, float xmax, float ymax)
        {
            bool depthEnabled = GL.IsEnabled(EnableCap.DepthTest);
            if (depthEnabled)
            {
                GL.Disable(EnableCap.DepthTest);
            }

            GL.PolygonMode(MaterialFace.Front, PolygonMode.Fill);

            // store projection and modelview matrix
            GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadIdentity();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();

            if (resx >= 0 && resy >= 0)
            {
                GL.PushAttrib(AttribMask.ViewportBit);
                GL.Viewport(0, 0, resx, resy);
            }

            GL.Begin(BeginMode.Quads);
            GL.TexCoord2(xmin, ymin);
            GL.Vertex2(-1f, -1f);
            GL.TexCoord2(xmax, ymin);
            GL.Vertex2(1f, -1f);
            GL.TexCoord2(xmax, ymax);
            GL.Vertex2(1f, 1f);
            GL.TexCoord2(xmin, ymax);
            GL.Vertex2(-1f, 1f);
            GL.End();

            if (resx >= 0 && resy >= 0)
            {
                GL.PopAttrib();
            }

            // reset original matrices
            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PopMatrix();

            if (depthEnabled)
            {
                GL.Enable(EnableCap.DepthTest);
            }
        }
        
        /// <summary>
        /// Samples the whole texture range 0..1.
        /// </summary>
        static private void DrawScreenQuad(int resx, int resy)
        {
            DrawScreenQuad(resx, resy, 0f, 0f, 1f, 1f);
        }
        #endregion
    }
}
