namespace SolveZa.Common
{
    /// <summary>
    /// Callers accepted as the first path segment.
    /// </summary>
    public enum SupportedSrc
    {
        Web = 1
    }
}
