namespace CacheServer
{
    using System.Reflection;
    using log4net;

    /// <summary>
    /// Non-negative definition version held as a long. CacheEntry compares versions numerically.
    /// </summary>
    public class DefinitionVersion
    {
        private const int LegalDefLegth = 11;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private long version;
        
        public DefinitionVersion(string version)
        {
            // Must be exactly 11 characters and parse as a non-negative long: "00000000042" is
            // accepted and stored as 42.
            if (version.Length != LegalDefLegth || !long.TryParse(version, out this.version) || this.version < 0)
            {
                Log.WarnFormat("The definition revision '{0}' is invalid.", version);
                throw new DefinitionIdParseException("The definition revision \"" + version + "\" is invalid.");
            }
        }

        /// <summary>
        /// Used by the conversion from long. It only rejects negatives and has no length rule, so
        /// CacheEntry can rebuild any stored version.
        /// </summary>
        private DefinitionVersion(long version)
        {
            if (version < 0)
            {
                Log.WarnFormat("The definition revision '{0}' is invalid.", version);
                throw new DefinitionIdParseException("The definition revision \"" + version + "\" is invalid.");
            }
            this.version = version;
        }

        public static bool operator ==(DefinitionVersion left, DefinitionVersion right)
        {
            return left.version == right.version;
        }

        public static bool operator !=(DefinitionVersion left, DefinitionVersion right)
        {
            return left.version != right.version;
        }

        public static explicit operator long(DefinitionVersion version)
        {
            return version.version;
        }

        public static explicit operator DefinitionVersion(long version)
        {
            return new DefinitionVersion(version);
        }

        public override bool Equals(object obj)
        {
            return obj is DefinitionVersion && (this == (DefinitionVersion)obj);

        }

        public override int GetHashCode()
        {
            return version.GetHashCode();
        }

        public override string ToString()
        {
            return version.ToString();
        }
    }
}
