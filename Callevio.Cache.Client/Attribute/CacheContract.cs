/*
 * Marker attribute for classes, carrying no data; allowed once per class and inherited by
 * subclasses.
 */
namespace Callevio.Cache.Client.Attribute
{
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class CacheContract : System.Attribute
    {
        public CacheContract()
        {
        }
    }
}
