namespace SharedLibrary.Logic
{
    /// <summary>
    /// Points per hit of each kind, for one power factor; members are read-only.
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
