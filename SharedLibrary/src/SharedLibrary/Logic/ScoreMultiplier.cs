namespace SharedLibrary.Logic
{
    /// <summary>
    /// Per-zone counts used when scoring; members are read-only.
    /// </summary>
    interface ScoreMultiplier
    {
        int a { get; }
        int c { get; }
        int d { get; }
        int m { get; }
        int n { get; }
        int p { get; }
        int l { get; }
    }
}
