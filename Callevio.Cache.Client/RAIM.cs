namespace Callevio.Cache.Client
{
    /// <summary>
    /// Members are implicitly numbered 0 to 4, so reordering changes their values; Mode3 comes
    /// last so the earlier members keep theirs.
    /// </summary>
    public enum RAIM
    {
        Mode0,
        Mode1,
        Mode5,
        Mode5Plus,
        Mode3
    }
}
