namespace Callevio.Cache.Client
{
    /// <summary>
    /// Members are implicitly numbered 0 to 3, so reordering changes their values.
    /// </summary>
    public enum RAIM
    {
        Mode0,
        Mode1,
        Mode5,
        Mode5Plus
    }
}
