/*
 * Marker attribute for properties, carrying no data; allowed once per property and flagged as
 * inheritable.
 */
namespace Callevio.Cache.Client.Attribute
{
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class CacheMember : System.Attribute
    {
        public CacheMember()
        {
        }
    }
}
