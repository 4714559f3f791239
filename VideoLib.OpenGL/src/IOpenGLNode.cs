namespace VideoLib.OpenGL
{
    /// <summary>
    /// Marks nodes that make OpenGL calls; the <see cref="OpenGLWorkQueue"/> runs their Init and Process
    /// on its single OpenGL thread.
    /// </summary>
    /// \ingroup opengl
    public interface IOpenGLNode
    {
    }
}
