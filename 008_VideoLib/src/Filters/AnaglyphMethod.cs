namespace VideoLib.Filters
{
    public enum AnaglyphMethod
    {
        True = 0,
        Grey = 1,
        Colour = 2,
        HalfColour = 3,
    }
}
