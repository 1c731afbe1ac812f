/*
 * Holds an OID string with its name and description in public mutable fields, all set by the
 * constructor.
 */
namespace ObvoLin
{
    public sealed class OidInfo
    {
        public OidInfo(string oid, string name, string description)
        {
            Oid = oid;
            Name = name;
            Description = description;
        }
        public string Oid;
        public string Name;
        public string Description;
    }
}
