namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Well-known indexes of <see cref="TypeData"/> values; any integer value may be used as one.
    /// </summary>
    public enum TypeDataIndex
    {
    }
}
