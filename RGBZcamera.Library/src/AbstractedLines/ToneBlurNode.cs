namespace RGBZcamera.Library.AbstractedLines
{
    /// <summary>
    /// Gaussian blur of the tone image before ridge detection (VideoLib.OpenGL's two-pass blur,
    /// with its Sigma and its in/out pins).
    /// </summary>
    public class ToneBlurNode : VideoLib.OpenGL.GaussianBlur
    {
    }
}
