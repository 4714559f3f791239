using System.Collections.Generic;
using System.Threading;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using VideoLib.OpenGL;
using VideoLib.Scheduling;

namespace VideoLib.OpenGL
{
    /// <summary>
    /// Work queue for OpenGL nodes. Ensures all OpenGL calls are executed within the same thread. This
    /// work queue should be used when running a pipeline with <see cref="IOpenGLNode"/>s with a
    /// <see cref="Scheduler"/>.
    /// </summary>
    /// \ingroup scheduling
    /// \ingroup opengl
    public class OpenGLWorkQueue : WorkQueue
    {
        /// <summary>
        /// Holds the <see cref="NativeWindow"/> for the OpenGL context.
        /// </summary>
        private INativeWindow window;

        /// <summary>
        /// Holds the main <see cref="OpenTK.Graphics.IGraphicsContext"/> for the application.
        /// </summary>
        private IGraphicsContext context;

        /// <summary>
        /// Starts the <see cref="WorkQueue"/>. Only one worker thread is started to ensure all OpenGL calls are
        /// made within the same thread.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Thread> StartWorkers()
        {
            TextureFrame.DeleteTextureHandler = DeleteTexture;
            StartWorker(0, "OpenGLWorker");
            return workers;
        }

        /// <summary>
        /// Work queue thread that executes queued items. Creates an OpenGL context before calling the
        /// <see cref="WorkQueue.RunWorker"/> method to process the work queue.
        /// </summary>
        /// <param name="data">
        /// Work queue id for the worker thread.
        /// </param>
        protected override void RunWorker(object data)
        {
            // Create an OpenGL rendering context
            window = new NativeWindow();
            context = new GraphicsContext(GraphicsMode.Default, window.WindowInfo);
            context.MakeCurrent(window.WindowInfo);
            context.LoadAll();
            base.RunWorker(data);
        }

        #region IWorkQueue Members

        public override bool HandleNodeInitEvent(INode node)
        {
            return node is IOpenGLNode &&
                   WorkQueue.HandleNodeInitEvent(node, Ready);
        }

        public override bool HandleNodeReadyEvent(INode node)
        {
            return node is IOpenGLNode &&
                   WorkQueue.HandleNodeReadyEvent(node, Scheduler.Profiler, Ready);
        }

        #endregion

        #region TextureFrame handling
        
        protected void DeleteTexture(int textureID)
        {
            lock (Ready) {
                 Ready.Enqueue(new ActionWorkItem(() => GL.DeleteTexture(textureID)));
                 Monitor.Pulse(Ready);
            }
        }

        #endregion
    }
}
