/*
 * Implements a frame-graph node that renders the colour input as a field of sprites which persist
 * and move from frame to frame. Init creates the framebuffers, the buffers and the shader
 * programs, and it must run before Process. Each Process call moves the CPU-side sprite list along
 * the "flow" input on the GPU. It then splats the sprites into a coverage texture and reads that
 * texture back to the CPU. Next it adds or deletes sprites wherever the coverage strays from the
 * target, and finally it draws each sprite as an oriented quad coloured from the "colour" input.
 * The sprite list and the random generator carry state between frames, so the output of a frame
 * depends on every frame before it.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using VideoLib.OpenGL;
using VideoLib.Frames;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using VideoLib;
using System.Drawing;

namespace RGBZcamera.Library.Hatching {
    /// <summary>
    /// The GL handles below belong to this node, and one framebuffer exists per pass, so each pass
    /// can attach its own target texture without disturbing the others.
    /// </summary>
    public class HatchingFilter : Node, IOpenGLNode {

        // Produces a pointillist effect and optionally directional hatching.

        // The program operates as follows:
        // - Every frame:
        // - Compute sprite movement based on input flow.
        // - Draw a sprite coverage map from the new sprite positions.
        // - Draw the screen-space sprite quads.
        // - The colour and depth inputs are used for determining the quad colours and orientations.

        // The colours and orientation of sprites are then updated.
        // If the local coverage falls too far below the target, a new sprite is created.
        // If the local coverage exceeds the target, sprites are randomly removed until the local coverage falls to the target.

        private List<Sprite> sprites;
        /// <summary>
        /// It is seeded with a constant, so the same inputs produce the same sequence of sprite
        /// births and deaths on every run.
        /// </summary>
        private Random random;
        /// <summary>
        /// These two helper nodes are not pins of this node; DrawSpriteQuads calls their Draw
        /// directly to smooth the orientation source.
        /// </summary>
        private DepthBlurNode depthBlur;
        private DepthBilateralNode depthBilateral;
        private int coverageFBO;
        /// <summary>
        /// The index buffer holds 0..131071 in order, so DrawElements with a count of n draws the
        /// first n vertices of coverageVBO in list order.
        /// </summary>
        private int coverageIBO;
        /// <summary>
        /// The buffer has room for 128*1024 Vector3 positions; UpdateSprites caps the sprite count
        /// at the same number, so the mapped writes in DrawSpriteCoverage stay inside it.
        /// </summary>
        private int coverageVBO;
        private int advectionFBO;
        private int advectionProgram;
        private int renderQuadsFBO;
        private int renderQuadsProgram;

        /// <summary>
        /// These values mirror the DefaultValue attributes below, so a property grid shows them as
        /// unmodified.
        /// </summary>
        public HatchingFilter() {
            TargetCoverage = 1.0f;
            CoverageSize = 4.0f;
            SpriteSize = 10.0f;
            AddThreshold = 1.0f;
            DeleteThreshold = 3.0f;
            BackgroundPlane = new Vector4(0, 0, -1, 1);
            PlaneThreshold = Single.NegativeInfinity;
            BlackOrWhite = true;
            Attenuation = 0;
            LightDirection = new Vector3(0, 0, -1);
            JitterPosition = 0.0f;
            JitterRotation = 0.0f;
            OrientByColour = false;
            SmoothOrientation = false;

            sprites = new List<Sprite>();
            random = new Random(0x12345678);

            depthBlur = new DepthBlurNode() {
                Topology = null,
            };
            depthBilateral = new DepthBilateralNode() {
                Topology = null,
            };

            // Process looks these names up to fetch frames, and all three frames must share one
            // size, which AssertFrameProperties checks.
            AddInputPins("colour", "points", "flow");
            AddOutputPin("out");
        }

        [DefaultValue(1.0f)]
        [Category("Sprite distribution")]
        [DisplayName("Target coverage")]
        [Description("Desired number of overlapping sprites at each pixel.")]
        public float TargetCoverage { get; set; }

        [DisplayName("Coverage size")]
        [Category("Sprite distribution")]
        [DefaultValue(4.0f)]
        [Description("Size of sprites for the purpose of coverage computation.")]
        public float CoverageSize { get; set; }

        [DefaultValue(10.0f)]
        [Category("Sprite distribution")]
        [DisplayName("Sprite size")]
        [Description("Size of sprites.")]
        public float SpriteSize { get; set; }

        [DefaultValue(1.0f)]
        [Category("Sprite distribution")]
        [DisplayName("Add threshold")]
        [Description("Add sprites if the coverage falls below this threshold (1 means target coverage).")]
        public float AddThreshold { get; set; }

        [DefaultValue(3.0f)]
        [Category("Sprite distribution")]
        [DisplayName("Delete threshold")]
        [Description("Delete sprites if the coverage exceeds this threshold (1 means target coverage).")]
        public float DeleteThreshold { get; set; }

        [DisplayName("Background plane")]
        [Category("Rendering")]
        [Description("Background plane equation for background subtraction (Xx+Yy+Zy+W=0).")]
        public Vector4 BackgroundPlane { get; set; }

        [DefaultValue(Single.NegativeInfinity)]
        [Description("Threshold for background segmentation.")]
        [DisplayName("Plane threshold")]
        [Category("Rendering")]
        public float PlaneThreshold { get; set; }

        [DefaultValue(true)]
        [Category("Rendering")]
        [DisplayName("Black or white?")]
        [Description("Selects background colour and blending mode (false=black, true=white).")]
        public bool BlackOrWhite { get; set; }

        [DefaultValue(0.0f)]
        [DisplayName("Stroke attenuation")]
        [Description("Attenuates strokes with normals close to the light direction.")]
        [Category("Rendering")]
        public float Attenuation { get; set; }

        [Category("Rendering")]
        [DisplayName("Light direction")]
        [Description("Light direction used for stroke attenuation.")]
        public Vector3 LightDirection { get; set; }

        /// <summary>
        /// Vector defaults cannot be written in a DefaultValue attribute, so the component model's
        /// ShouldSerializeX/ResetX convention supplies the default instead; this method must match
        /// the constructor value.
        /// </summary>
        public bool ShouldSerializeBackgroundPlane() {
            return !BackgroundPlane.Equals(new Vector4(0, 0, -1, 1));
        }

        public bool ShouldSerializeLightDirection() {
            return !LightDirection.Equals(new Vector3(0, 0, -1));
        }

        public void ResetBackgroundPlane() {
            this.BackgroundPlane = new Vector4(0, 0, -1, 1);
        }

        public void ResetLightDirection() {
            this.LightDirection = new Vector3(0, 0, -1);
        }

        [DefaultValue(0.0f)]
        [Category("Rendering")]
        [DisplayName("Jitter position")]
        [Description("Maximum random jitter applied to each sprite's 2D position.")]
        public float JitterPosition { get; set; }

        [DefaultValue(0.0f)]
        [Category("Rendering")]
        [DisplayName("Jitter rotation")]
        [Description("Maximum random jitter applied to each sprite's orientation (in degrees).")]
        public float JitterRotation { get; set; }

        [DefaultValue(false)]
        [DisplayName("Orient by colour?")]
        [Category("Orientation")]
        [Description("Orient sprites using intensity instead of depth map.")]
        public bool OrientByColour { get; set; }

        [DefaultValue(false)]
        [DisplayName("Smooth orientation")]
        [Category("Orientation")]
        [Description("Smooth sprite orientations by blurring the depth map (or image).")]
        public bool SmoothOrientation { get; set; }

        public bool Bilateral {
            get;
            set;
        }

        /// <summary>
        /// Must run with a current GL context and before the first Process call, because every
        /// later pass uses the handles and programs created here.
        /// </summary>
        public override void Init() {
            GL.GenFramebuffers(1, out coverageFBO);
            GL.GenFramebuffers(1, out advectionFBO);
            GL.GenFramebuffers(1, out renderQuadsFBO);

            GL.GenBuffers(1, out coverageIBO);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, coverageIBO);
            // Indices are uint, since ushort only reaches 65535 and the cap is above it.
            var indices = Enumerable.Range(0, 128 * 1024).Select(x => (uint)x).ToArray();
            GL.BufferData(BufferTarget.ElementArrayBuffer, new IntPtr(sizeof(uint) * 128 * 1024),
                indices, BufferUsageHint.StaticDraw);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);

            GL.GenBuffers(1, out coverageVBO);
            GL.BindBuffer(BufferTarget.ArrayBuffer, coverageVBO);
            // The buffer is allocated without data (IntPtr.Zero) and with StreamDraw, because
            // DrawSpriteCoverage maps it and rewrites it every frame.
            GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(128 * 1024 * Vector3.SizeInBytes),
                IntPtr.Zero, BufferUsageHint.StreamDraw);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

            advectionProgram = Utils.LinkShaders(Utils.CreateShaderFromResource("Hatching.Shaders.SpriteAdvection.frag"));

            renderQuadsProgram = GL.CreateProgram();
            // The geometry shader declares its input (points) and output (a 4-vertex triangle
            // strip) with layout qualifiers.
            Utils.LinkShaderProgram(renderQuadsProgram,
                                    VideoLib.OpenGL.Utils.CreateShaderFromResource("Shaders.Mesh.vert"),
                                    VideoLib.OpenGL.Utils.CreateShaderFromResource("Hatching.Shaders.RenderQuads.vert"),
                                    VideoLib.OpenGL.Utils.CreateShaderFromResource("Hatching.Shaders.RenderQuads.geom"),
                                    VideoLib.OpenGL.Utils.CreateShaderFromResource("Hatching.Shaders.RenderQuads.frag"));

            // Sampler uniforms belong to the program object, so they are set once here. The units
            // must match the Bind calls later: in AdvectSprites the sprites texture is on unit 0
            // and flow on unit 1; in DrawSpriteQuads colour is on unit 0 and the orientation
            // source on unit 1.
            GL.UseProgram(advectionProgram);
            GL.Uniform1(GL.GetUniformLocation(advectionProgram, "sprites"), 0);
            GL.Uniform1(GL.GetUniformLocation(advectionProgram, "flow"), 1);
            GL.UseProgram(renderQuadsProgram);
            GL.Uniform1(GL.GetUniformLocation(renderQuadsProgram, "colour"), 0);
            GL.Uniform1(GL.GetUniformLocation(renderQuadsProgram, "points"), 1);
            GL.UseProgram(0);

            // The helper nodes need their own GL setup before DrawSpriteQuads can call their Draw.
            depthBlur.Init();
            depthBilateral.Init();
            base.Init();
        }

        public override void Process() {
            var sw = Stopwatch.StartNew();
            var timings = new Dictionary<string, long>();

            // End-of-stream frames are forwarded downstream and nothing is drawn, so the sprite
            // state is left untouched.
            var inputs = GetInputFrames();
            if (PassOnEndOfStreamFrame(inputs)) {
                return;
            }

            var glInputs = CastFramesTo<TextureFrame>(inputs);
            AssertFrameProperties(glInputs, FrameProps.Size);

            // The order of the stages matters. Coverage must be drawn from the already-moved
            // positions, UpdateSprites needs the coverage readback, and the final render must see
            // the added and removed sprites.
            AdvectSprites(glInputs["flow"]);
            if (Verbose) {
                // The stopwatch is restarted after each stage, so each entry times one stage. The
                // first entry also includes fetching the inputs, because the stopwatch started at
                // the top of the method.
                timings.Add("adv", sw.ElapsedMilliseconds);
                sw = Stopwatch.StartNew();
            }
            
            var coverage = DrawSpriteCoverage(
                glInputs["points"].Width, glInputs["points"].Height);
            if (Verbose) {
                timings.Add("cov", sw.ElapsedMilliseconds);
                sw = Stopwatch.StartNew();
            }
            
            // This readback copies the coverage to the CPU. The GPU frame is then released at
            // once, since only the CPU copy is used from here on.
            var localCoverage = coverage.Texture.ReadFrame(VideoLib.Frames.PixelFormat.Float);
            coverage.RefDec(); coverage = null;
            if (Verbose) {
                timings.Add("ro", sw.ElapsedMilliseconds);
                sw = Stopwatch.StartNew();
            }
            
            UpdateSprites(localCoverage);
            if (Verbose) {
                timings.Add("upd", sw.ElapsedMilliseconds);
                sw = Stopwatch.StartNew();
            }
            
            var result = DrawSpriteQuads(glInputs);
            if (Verbose) {
                timings.Add("rnd", sw.ElapsedMilliseconds);
                sw = Stopwatch.StartNew();
            }

            // The frame is released after PushFrame, and the inputs are released last, so the
            // reference counts from GetInputFrames and from allocation are balanced once per call.
            PushFrame(result);
            result.RefDec();

            Utils.RefDec(glInputs);

            if (Verbose) {
                Console.WriteLine("Timing: {0} | total:{1:D3} ms", string.Join("  ", timings.Select(x => string.Format("{0}:{1:D3}",x.Key,x.Value)).ToArray()), timings.Select(x => x.Value).Sum());
            }
        }

        /// <summary>
        /// Positions make a round trip through the GPU. They are packed into a float texture, one
        /// texel per sprite, and the advection shader (sprites on unit 0, flow on unit 1) renders a
        /// full-screen quad that writes the new position of each sprite into the matching texel.
        /// The result is then read back into the list.
        /// </summary>
        private void AdvectSprites(TextureFrame flow) {
            if (sprites.Count == 0)
                return;
            // The texture is at most 1024 texels wide and has as many rows as needed. For example,
            // 2500 sprites give w=1024 and h=(2500+1023)/1024=3, so 3072 texels. The last 572
            // texels stay zero, and their outputs are never read.
            int w = Math.Min(1024, sprites.Count);
            int h = (sprites.Count + w - 1) / w;
            var input = new Texture(w, h) {
                InternalFormat = PixelInternalFormat.Rgba32f,
                Filter = TextureMagFilter.Nearest,
                Wrap = TextureWrapMode.ClampToEdge
            };
            var values = new Vector4[w * h];
            for (int i = 0; i < sprites.Count; ++i) {
                // Only the x and y components are filled; z and w stay zero in whatever the shader
                // samples.
                values[i].Xy = sprites[i].position;
            }
            input.Create(values, w * Vector4.SizeInBytes,
                        OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.Float);
            // The output has the same size as the input, so each output texel lines up with
            // exactly one input sprite.
            var output = new Texture(input.Width, input.Height) {
                InternalFormat = PixelInternalFormat.Rgba32f
            };
            output.Alloc();

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, advectionFBO);
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0,
                TextureTarget.Texture2D, output, 0);
            GL.DrawBuffer(DrawBufferMode.ColorAttachment0);

            GL.Disable(EnableCap.DepthTest);

            GL.UseProgram(advectionProgram);
            flow.Bind(TextureUnit.Texture1);
            input.Bind(TextureUnit.Texture0);
            // With identity matrices, the quad corners at ±1 cover the whole viewport, so one
            // fragment runs per texel.
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Viewport(0, 0, input.Width, input.Height);

            GL.Begin(BeginMode.Quads);
            GL.TexCoord2(0, 0);
            GL.Vertex2(-1, -1);
            GL.TexCoord2(1, 0);
            GL.Vertex2(1, -1);
            GL.TexCoord2(1, 1);
            GL.Vertex2(1, 1);
            GL.TexCoord2(0, 1);
            GL.Vertex2(-1, 1);
            GL.End();

            GL.UseProgram(0);

            GL.Enable(EnableCap.DepthTest);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);

            flow.Unbind();
            input.Unbind();
            input.Free();

            // Each texel is 16 bytes (four floats), so texel i is read as a Vector4 and only its
            // Xy is kept. Sprites past the count are ignored.
            var frame = output.ReadFrame(VideoLib.Frames.PixelFormat.FloatRGBA);
            output.Free();
            unsafe {
                fixed (byte* buffer = frame.Data) {
                    var newSprites = (Vector4*)buffer;
                    for (int i = 0; i < sprites.Count; ++i) {
                        // The element is read, changed and stored back, so the change reaches the
                        // list even when Sprite is a value type.
                        Sprite s = sprites[i];
                        s.position = newSprites[i].Xy;
                        sprites[i] = s;
                    }
                }
            }
        }

        // Accumulates the sprite coverage into a texture.
        private TextureFrame DrawSpriteCoverage(int width, int height) {
            // The coverage frame is as large as the points input, so the pixel coordinates used by
            // UpdateSprites match sprite positions. With no sprites, the allocated frame is
            // returned without drawing anything.
            var coverage = new TextureFrame(width, height);
            coverage.Alloc();

            if (this.sprites.Count == 0)
                return coverage;

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, coverageFBO);
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0,
                TextureTarget.Texture2D, coverage.Texture, 0);
            GL.DrawBuffer(DrawBufferMode.ColorAttachment0);

            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.Lighting);
            GL.Enable(EnableCap.Blend);
            // The blend mode is additive (SrcAlpha, One) on a black clear, so overlapping points
            // sum their contributions. Each pixel then holds the local overlap count that is
            // compared against TargetCoverage.
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
            GL.MatrixMode(MatrixMode.Projection);
            // The camera looks down −z with near 1 and far 10, so the z of −2 written below lies
            // inside the clip range and no point is clipped.
            var proj = Matrix4.CreateOrthographicOffCenter(0, coverage.Width, 0, coverage.Height, 1, 10);
            GL.LoadMatrix(ref proj);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Viewport(0, 0, coverage.Width, coverage.Height);
            GL.ClearColor(Color.Black);
            GL.Clear(ClearBufferMask.ColorBufferBit);

            GL.BindBuffer(BufferTarget.ArrayBuffer, coverageVBO);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, coverageIBO);

            // The whole VBO is mapped and only the first sprites.Count entries are written. The
            // draw below reads exactly that many, through the identity index buffer.
            var verts = GL.MapBuffer(BufferTarget.ArrayBuffer, BufferAccess.WriteOnly);
            unsafe {
                var positions = (Vector3*)verts.ToPointer();
                int i = 0;
                foreach (Sprite sprite in this.sprites)
                    positions[i++] = new Vector3(sprite.X, sprite.Y, -2.0f);
            }
            GL.UnmapBuffer(BufferTarget.ArrayBuffer);

            // Client vertex-array state is saved and restored around the draw, so enabling
            // VertexArray here does not leak into other GL code.
            GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);
            GL.VertexPointer(3, VertexPointerType.Float, Vector3.SizeInBytes, IntPtr.Zero);
            GL.EnableClientState(ArrayCap.VertexArray);
            // CoverageSize sets the side in pixels of the square each point covers. It also
            // appears in the birth probability in UpdateSprites.
            GL.PointSize(CoverageSize);
            GL.DrawElements(BeginMode.Points, this.sprites.Count, DrawElementsType.UnsignedInt, IntPtr.Zero);
            GL.PopClientAttrib();

            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            GL.Disable(EnableCap.Blend);
            GL.Enable(EnableCap.DepthTest);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);

            return coverage;
        }

        /// <summary>
        /// The coverage buffer is a row-major float per pixel, so pixel (x, y) is at index
        /// y*Width+x. Births are drawn per pixel from this map, and deaths per sprite from the
        /// value under it.
        /// </summary>
        private unsafe void UpdateSprites(BitmapFrame coverage) {
            fixed (byte* buffer = coverage.Data) {
                var floats = (float*)buffer;

                for (int y = 0; y < coverage.Height; ++y) {
                    for (int x = 0; x < coverage.Width; ++x) {
                        float c = floats[y * coverage.Width + x];
                        // A pixel spawns a sprite with probability (TargetCoverage −
                        // c)/CoverageSize². For example, with target 1, c=0 and CoverageSize 4,
                        // the chance is 1/16 per pixel. A point covers about 16 pixels, so an
                        // empty region gains roughly the number of sprites needed to reach the
                        // target.
                        if (c < AddThreshold * TargetCoverage && // if we need more sprites ..
                            random.NextDouble() < (TargetCoverage - c) / (CoverageSize * CoverageSize) && // .. and abort with correct probability ..
                            this.sprites.Count < 128 * 1024) { // .. and we are not over the hardcoded particle count ..
                            sprites.Add(new Sprite(x, y)); // make a new sprite
                        }
                    }
                }

                // Expire sprites outside viewport
                for (int i = sprites.Count - 1; i >= 0; --i) {
                    Sprite s = sprites[i];
                    // The bounds check must come before the float lookup, because an off-image
                    // sprite would index outside the coverage buffer.
                    if (s.X < 0 || s.X >= coverage.Width ||
                        s.Y < 0 || s.Y >= coverage.Height) {
                        sprites.RemoveAt(i);
                        continue;
                    }

                    float c = floats[(int)s.Y * coverage.Width + (int)s.X];
                    // A sprite survives with probability TargetCoverage/c. For example, with
                    // target 1 and c=4, each of the roughly four overlapping sprites is removed
                    // with probability 0.75, so about one is expected to remain, which is the
                    // target.
                    if (c > DeleteThreshold * TargetCoverage && // if we need less sprites ..
                        random.NextDouble() > TargetCoverage / c) { // .. and abort with correct probability ..
                        sprites.RemoveAt(i); // remove the sprite
                    }
                }
            }
        }

        /// <summary>
        /// The quad pass consumes the orientation source it picks. The RefInc pairs with the RefDec
        /// at the end, or, when smoothing, with the RefDec just after blurring, in which case the
        /// blurred frame takes its place and is released at the end instead.
        /// </summary>
        private TextureFrame DrawSpriteQuads(Dictionary<string, TextureFrame> inputs) {
            var orientation = inputs[OrientByColour ? "colour" : "points"];
            orientation.RefInc();
            {
                if (SmoothOrientation) {
                    // The blur width scales with sprite size: the default 10 gives sigma 2.5. Both
                    // sigmas are set whichever node is used.
                    depthBlur.Sigma = SpriteSize / 4;
                    depthBilateral.SpatialSigma = SpriteSize / 4;
                    TextureFrame blurred = null;
                    if (!Bilateral) {
                        blurred = depthBlur.Draw(new Dictionary<string, TextureFrame> { { "in", orientation } });
                    } else {
                        blurred = depthBilateral.Draw(new Dictionary<string, TextureFrame>() { { "in", orientation } });
                    }
                    orientation.RefDec();
                    orientation = blurred;
                }

                // The output takes its size and sequence number from the colour input, not from
                // the coverage size.
                var result = new TextureFrame(inputs["colour"].Width, inputs["colour"].Height) {
                    SequenceNumber = inputs["colour"].SequenceNumber
                };
                result.Alloc();

                GL.BindFramebuffer(FramebufferTarget.Framebuffer, renderQuadsFBO);
                GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0,
                    TextureTarget.Texture2D, result.Texture, 0);
                GL.DrawBuffer(DrawBufferMode.ColorAttachment0);

                GL.Disable(EnableCap.DepthTest);
                GL.Disable(EnableCap.Lighting);
                GL.Enable(EnableCap.Blend);
                GL.UseProgram(renderQuadsProgram);

                // When true, strokes are alpha-blended over a white clear. When false, they add
                // onto a black clear.
                if (BlackOrWhite) {
                    GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                } else {
                    GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
                }

                GL.Uniform1(GL.GetUniformLocation(renderQuadsProgram, "pointSize"), SpriteSize);
                GL.Uniform1(GL.GetUniformLocation(renderQuadsProgram, "targetCoverage"), TargetCoverage);
                // This is the ratio of drawn sprite area to coverage area, for example 10²/4² =
                // 6.25 with the defaults, passed to the shader as intensityAdjust.
                GL.Uniform1(GL.GetUniformLocation(renderQuadsProgram, "intensityAdjust"),
                    SpriteSize * SpriteSize / (CoverageSize * CoverageSize));
                GL.Uniform4(GL.GetUniformLocation(renderQuadsProgram, "backgroundPlane"), BackgroundPlane);
                GL.Uniform1(GL.GetUniformLocation(renderQuadsProgram, "planeThreshold"), PlaneThreshold);
                GL.Uniform1(GL.GetUniformLocation(renderQuadsProgram, "blackOrWhite"), BlackOrWhite ? 1 : 0);
                GL.Uniform1(GL.GetUniformLocation(renderQuadsProgram, "attenuationFactor"), Attenuation);
                GL.Uniform3(GL.GetUniformLocation(renderQuadsProgram, "lightDirection"), LightDirection);
                GL.Uniform1(GL.GetUniformLocation(renderQuadsProgram, "jitterPosition"), JitterPosition);
                GL.Uniform1(GL.GetUniformLocation(renderQuadsProgram, "jitterRotation"), JitterRotation);
                // The value is 4 when orienting by colour regardless of smoothing, 3 for a
                // smoothed depth source, and 2 for raw depth.
                GL.Uniform1(GL.GetUniformLocation(renderQuadsProgram, "inputMode"), OrientByColour ? 4 : SmoothOrientation ? 3 : 2);

                orientation.Bind(TextureUnit.Texture1);
                inputs["colour"].Bind(TextureUnit.Texture0);
                GL.MatrixMode(MatrixMode.Projection);
                // The depth range runs from 10 to −10, so sprites at z=0 fall within it. Sprites
                // are sent as points, and the geometry shader expands each one into a quad.
                var proj = Matrix4.CreateOrthographicOffCenter(0, result.Width, 0, result.Height, 10, -10);
                GL.LoadMatrix(ref proj);
                GL.MatrixMode(MatrixMode.Modelview);
                GL.LoadIdentity();
                GL.Viewport(0, 0, result.Width, result.Height);
                GL.ClearColor(BlackOrWhite ? Color.White : Color.Black);
                GL.Clear(ClearBufferMask.ColorBufferBit);
                GL.Begin(BeginMode.Points);
                foreach (Sprite sprite in this.sprites) {
                    GL.Vertex3(sprite.X, sprite.Y, 0.0f);
                }
                GL.End();
                GL.UseProgram(0);

                orientation.Unbind();
                inputs["colour"].Unbind();

                // This restores the GL state the rest of the pipeline expects: depth test and
                // lighting on, blending off, and the default framebuffer bound.
                GL.Enable(EnableCap.DepthTest);
                GL.Enable(EnableCap.Lighting);
                GL.Disable(EnableCap.Blend);
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);

                orientation.RefDec();

                return result;
            }
        }
    }
}
