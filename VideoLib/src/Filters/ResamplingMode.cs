/*
 * Lists the three resampling methods, numbered explicitly from 0 to 2.
 */
namespace VideoLib.Filters
{
    public enum ResamplingMode
    {
        NearestNeighbour = 0,
        Bilinear = 1,
        Bicubic = 2,
    }
}
