namespace Callevio.Cache.Extension
{
    /// <summary>
    /// Implemented by the C# source handed to Create as a region extension; CacheRegion keeps the
    /// first type that implements it and calls Filter for each entry with the caller's value.
    /// </summary>
    public interface IExtension
    {
        bool Filter(System.Data.DataRow row, string value);
    }
}
