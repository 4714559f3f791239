/*
 * Shared rendering path for nodes that produce a TextureFrame by running a fragment shader over a
 * full-screen quad into a framebuffer. Process takes the input frames and passes them to a
 * subclass's Draw(inputs), then pushes the result and releases the references it holds. That Draw
 * usually allocates an output and calls the protected Draw(inputs, output), which updates
 * reflected uniforms, binds pin textures, renders into the output and unbinds them. Subclasses
 * assign programID and textureMap before calling base.Init, because Init uses both to give each
 * sampler uniform its texture unit once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Graphics.OpenGL;
using VideoLib.OpenGL;

namespace VideoLib.OpenGL
{
    /// <summary>
    /// Base class for nodes which use framebuffer objects for rendering.
    /// </summary>
    public abstract class FboNode: Node, IOpenGLNode
    {
        protected int framebufferID;
        protected int programID;

        /// <summary>
        /// Contains uniform mapping for texture inputs.
        /// </summary>
        protected List<TextureBinding> textureMap;

        /// <summary>
        /// List of uniform parameters and metadata.
        /// </summary>
        protected IEnumerable<UniformInfo> uniforms;

        /// <inheritdoc/>
        public override void Process()
        {
            // Get input TextureFrames.
            var frames = GetInputFrames();
            // An end-of-stream input is forwarded downstream and nothing is drawn for it.
            if (PassOnEndOfStreamFrame(frames)) return;
            var textures = CastFramesTo<TextureFrame>(frames);

            // Perform rendering to output TextureFrame.
            TextureFrame frame = Draw(textures);

            // Push texture onto output queue.
            PushFrame(frame);

            // Remove initial reference.
            frame.RefDec();

            // De-reference input TextureFrames.
            Utils.RefDec(textures);
        }

        /// <summary>
        /// Draws the input TextureFrames to the output TextureFrame.
        /// </summary>
        /// <param name="inputs"></param>
        /// <returns></returns>
        public abstract TextureFrame Draw(Dictionary<string, TextureFrame> inputs);

        /// <inheritdoc/>
        public override void Init()
        {
            // One framebuffer per node, reused for every frame; DrawScreenQuad attaches each new
            // output texture to it in turn.
            GL.GenFramebuffers(1, out framebufferID);

            // Without a texture map or a linked program, textureMap becomes an empty list, so
            // BindTextures and UnbindTextures iterate over nothing instead of meeting null.
            if (textureMap != null && programID != 0)
            {
                // Resolve uniform locations and sort by descending texture unit.
                textureMap = textureMap
                    .OrderByDescending(x => x.TextureUnit)
                    .ToList();
                // glUniform calls act on the current program, so it is made current for the loop
                // and released after it. Sampler values persist in the program, so they are set
                // only here and never again per frame.
                GL.UseProgram(programID);
                foreach (TextureBinding binding in textureMap)
                {
                    int location = GL
                        .GetUniformLocation(programID, binding.Uniform);
                    // A uniform the shader does not expose only logs a warning; the binding stays
                    // in the list and is still bound and unbound.
                    if (location == -1)
                        System.Console.WriteLine(
                            "Warning: Uniform '{0}' not found in '{1}'.",
                            binding.Uniform, this
                        );
                    else
                        GL.Uniform1(location, binding.Unit);
                }
                GL.UseProgram(0);
            }
            else
                textureMap = new List<TextureBinding>();
        }

        #region FBO methods

        /// <summary>
        /// Order matters: UpdateUniforms makes the program current and sends property values before
        /// the quad is drawn, and UnbindTextures clears the units afterwards.
        /// </summary>
        protected virtual void Draw(
            Dictionary<string, TextureFrame> inputs,
            Texture output)
        {
            // Update uniforms and render screen quad with FBO
            UpdateUniforms();
            BindTextures(inputs);
            DrawScreenQuad(output);
            UnbindTextures();
        }

        protected void BindTextures(Dictionary<string, TextureFrame> textures)
        {
            // Bindings with a null Pin are skipped because the subclass binds those textures
            // itself, as ExponentialAverageFilter binds the previous average to unit 1. A pin
            // missing from inputs is skipped without error.
            foreach (var x in textureMap.Where(x => x.Pin != null))
                if (textures.ContainsKey(x.Pin))
                    textures[x.Pin].Bind(x.TextureUnit);
        }

        protected void UpdateUniforms()
        {
            GL.UseProgram(programID);
            // The reflected uniform list is built on the first draw and reused for every later
            // frame.
            if (uniforms == null)
                uniforms = UniformReflector.EnumerateUniforms(this, programID);
            foreach (var uniform in uniforms)
                uniform.UpdateUniform();
        }

        protected void DrawScreenQuad(Texture target)
        {
            // Attach target to FBO
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, framebufferID);
            // The target texture becomes colour attachment 0, so the shader writes into it rather
            // than into the window.
            GL.FramebufferTexture2D(
                FramebufferTarget.Framebuffer,
                FramebufferAttachment.ColorAttachment0,
                TextureTarget.Texture2D,
                target, 0);
            GL.DrawBuffer(DrawBufferMode.ColorAttachment0);
            GL.Disable(EnableCap.DepthTest);

            // Render screen quad
            GL.UseProgram(programID);
            // With identity matrices the corners at -1 and +1 span the whole viewport. The
            // viewport matches the target size, so the inputs are sampled over the full 0..1 range
            // once per output texel.
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Viewport(0, 0, target.Width, target.Height);
            GL.Begin(BeginMode.Quads);
            GL.TexCoord2(0, 0); GL.Vertex2(-1, -1);
            GL.TexCoord2(1, 0); GL.Vertex2(+1, -1);
            GL.TexCoord2(1, 1); GL.Vertex2(+1, +1);
            GL.TexCoord2(0, 1); GL.Vertex2(-1, +1);
            GL.End();
            GL.UseProgram(0);
            GL.Enable(EnableCap.DepthTest);

            // Detach target from FBO
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        protected void UnbindTextures()
        {
            // Every binding has its unit cleared, including those with a null Pin, so textures a
            // subclass bound itself are released too.
            foreach (var texture in textureMap)
            {
                GL.ActiveTexture(texture.TextureUnit);
                GL.BindTexture(TextureTarget.Texture2D, 0);
            }
        }

        #endregion
    }
}
