using System;
using System.Text;
using System.Security.Cryptography;

namespace Alvovio.Diag.Framework.Win
{

    /// <summary>Identification of a specific registry key</summary>
    /// <remarks>
    /// <para>
    /// A <c>RegPath</c> object is a path to a specific registry key.
    /// It doesn't however, include the path to individual registry values.
    /// </para><para>
    /// A <c>RegPath</c> object is composed of two parts: a hive and a key path.
    /// A hive is a registry root. There is a fixed set of five hives
    /// which correspond to registrys roots like HKLM or HKX. Each hive
    /// contains a set of root keys (like HARDWARE, SAM or SYSTEM for HKLM).
    /// </para><para>
    /// The key path specifies the location of a subkey within the given
    /// hive. For example, the key 'HKEY_LOCAL_MACHINE\System\ControlSet001\Enum'
    /// has hive RegHive.LocalMachine and a KeyPath 'System\ControlSet001\Enum'.
    /// </para><para>
    /// A <c>RegPath</c> provides various ways to view and manipulate the
    /// path of a registry key. 
    /// </para><para>
    /// <list type="bullet">
    /// <item><description>
    /// Parent can be used to obtain the path to parent key
    /// (if this key isn't a hive root).
    /// </description></item><item><description>
    /// SAM\SAM, for example, has parent SAM.
    /// </description></item><item><description>
    /// TopKeyName returns the name of the first key
    /// in a string path. For example, "SAM\SAM" has a top
    /// key "SAM".
    /// </description></item><item><description>
    /// KeyName and Name return the name of the key itself, within
    /// its parent. Name, however, returns a display name for the
    /// hive, if the key refers to the root of a hive.
    /// </description></item><item><description>
    /// IsAncestorOf, IsDescendantOf, IsParentOf and IsChildOf
    /// can be used to compare two RegPath objects.
    /// </description></item><item><description>
    /// Rebase can be used to form a new RegPath that places
    /// the key under a different parent. For example, if your
    /// RegPath is SAM\SAM, the expression
    /// path.Rebase( new RegPath(RegHive.LocalMachine,"Security"))
    /// will return a RegPath to HKLM\Security\SAM.
    /// </description></item><item><description>
    /// FullPath returns a string expressing it in canonical RegPath format.
    /// For example, "HKLM\System" or "HKU\.default\Security".
    /// </description></item><item><description>
    /// ToNtSyntax returns the key path in NT key path format.
    /// For example, "\registry\machine\system".
    /// </description></item>
    /// </list>
    /// </para>
    /// </remarks>
    public class RegPath
    {
        /// <summary>Create a RegPath that refers to a specific key</summary>
        /// <param name="hive">Indicates the hive in which the key resides. May not be null.</param>
        /// <param name="key_path">Path to the key relative to the hive root, or null to refer to the hive root.</param>
        /// <remarks>
        /// This constructor uses backslashes ('\') to 
        /// separate keys within the path. 
        /// </remarks>
        /// <exception cref="ArgumentOutOfRangeException">hive is not a valid RegHive</exception>
        /// <exception cref="ArgumentException">key_path is not null and not a valid key path</exception>
        public RegPath( RegHive hive, string key_path = null )
        {
            if (!StRegEnum.IsValid(hive))
                throw new ArgumentOutOfRangeException("hive",hive,"Invalid hive.");
            if (!CanonicalizeKeyPath(ref key_path))
                throw new ArgumentException("The key path '" + key_path + "' is invalid.","key_path");
            Hive = hive;
            KeyPath = key_path;
        }

        /// <summary>Create a RegPath that refers to a specific key given a full path</summary>
        /// <param name="full_path">Full path to a key</param>
        /// <exception cref="ArgumentNullException">full_path is null</exception>
        /// <exception cref="ArgumentException">full_path is not a valid key path</exception>
        public RegPath( string full_path )
        {
            if (full_path == null)
                throw new ArgumentNullException("full_path");
            // Canonicalizing lower-cases the whole string before the split, so the hive name
            // reaches ParseHive in lower case.
            if (!CanonicalizeKeyPath(ref full_path))
                throw new ArgumentException("The registry path '" + full_path + "' is invalid.","full_path");
            string key_path;
            // BisectAt splits at the first backslash, so "HKLM\System\Select" gives hive name
            // "HKLM" and key path "System\Select"; a bare hive name leaves key_path null, which
            // the fallback below turns into "".
            string hive_name = full_path.BisectAt('\\',out key_path);
            // The current Hive value is passed along with the parsed name, so what ParseHive does
            // with it decides the result for a name it does not recognise.
            Hive = StRegEnum.ParseHive( Hive, hive_name );
            KeyPath = key_path ?? "";
        }

        /// <summary>Create a RegPath that refers to a subkey within an existing key</summary>
        /// <param name="parent">The key that will be the parent of this one.</param>
        /// <param name="relative_path">Path to the key relative to the parent, or null to refer to the parent itself.</param>
        /// <exception cref="ArgumentNullException">parent is null</exception>
        /// <exception cref="ArgumentException">relative_path is not null and not a valid key path</exception>
        public RegPath( RegPath parent, string relative_path )
        {
            if (parent == null)
                throw new ArgumentNullException("parent");
            // A null or empty relative path keeps the parent's key path unchanged, so the new
            // object refers to the parent itself.
            if (!CanonicalizeKeyPath(ref relative_path))
                throw new ArgumentException("The subkey path '" + relative_path + "' is invalid.","relative_path");
            Hive = parent.Hive;
            // A hive-root parent has an empty KeyPath, which would leave a leading backslash here;
            // the check below strips it so "" plus "sam" gives "sam" rather than "\sam".
            KeyPath = parent.KeyPath + (string.IsNullOrEmpty(relative_path) ? "" : "\\" + relative_path);
            if (KeyPath.StartsWith("\\"))
                KeyPath = KeyPath.Substring(1);
        }

        /// <summary>Create a RegPath from from an NT-syntax key name</summary>
        /// <param name="nt_path">Path to the registry key.</param>
        /// <remarks>
        /// <para>
        /// The nt_path should be of the form of \registry\machine\system\controlset001
        /// or \registry\user\..., naming a key below the machine or user root.
        /// </para><para>
        /// This method returns null if the nt_path is syntactically invalid.
        /// </para>
        /// </remarks>
        public static RegPath FromNtSyntax( string nt_path )
        {
            if (nt_path == null)
                return null;
            // A trailing or doubled backslash is rejected here so that a malformed path returns
            // null instead of making the constructor throw.
            if (nt_path.EndsWith("\\") ||
                nt_path.Contains("\\\\"))
                return null;

            // Lower-casing first makes the prefix tests case-insensitive, so
            // "\REGISTRY\MACHINE\..." is matched as well.
            nt_path = nt_path.ToLowerInvariant();

            if ( nt_path.StartsWith(@"\registry\machine\") )
                return new RegPath( RegHive.LocalMachine, nt_path.Substring(18) );
            if ( nt_path.StartsWith(@"\registry\user\") )
                return new RegPath( RegHive.Users, nt_path.Substring(15) );
            return null;
        }

        /// <summary>Get the hive of this key path</summary>
        /// <value>Root of the key's hive</value>
        public RegHive Hive { get; private set; }


        /// <summary>Get the subkey path (which may be empty) of this key path</summary>
        public string KeyPath { get; private set; }

        /// <summary>Obtain a normalized registry path string</summary>
        /// <value>A full path that refers to this key</value>
        /// <remarks>
        /// The path is prefixed with the short name of the hive (like HKLM,
        /// HKU or HKCR), followed by a backslash and the key path unless the
        /// key is a hive root.
        /// </remarks>
        public string FullPath {
            get {
                return IsHiveRoot ?
                    StRegEnum.GetShortName(Hive) :
                    StRegEnum.GetShortName(Hive) + @"\" + KeyPath ;
            }
        }


        /// <summary>Calculate a hash of this key name</summary>
        /// <value>The hash of the key.</value>
        public long Hash {
            get {
                // A new SHA1 provider is created on every read and is never disposed.
                SHA1 sha = new SHA1CryptoServiceProvider();
                // Encoding.Default is the system ANSI code page, so key paths with characters
                // outside that page can map to the same bytes and the same hash.
                byte[] data = Encoding.Default.GetBytes(KeyPath);
                byte[] key_hash = sha.ComputeHash(data);
                // Only the first 8 of the 20 digest bytes are used, read in machine byte order.
                long val = BitConverter.ToInt64(key_hash,0);

                val ^= Hive.GetHashCode();

                // Zero is replaced by 1, so this property never returns 0.
                return val == 0 ? 1 : val;
            }
        }


        /// <summary>Get the name of this key (ignoring any key path)</summary>
        /// <value>Leaf part of this key path</value>
        public string KeyName {
            // When there is no backslash LastIndexOf returns -1, and the +1 makes the whole
            // KeyPath the name; a hive root yields "".
            get { return KeyPath.Substring( KeyPath.LastIndexOf('\\') + 1 ); }
        }


        /// <summary>Is this key a hive's root?</summary>
        /// <value>True if the KeyPath is null or empty</value>
        public bool IsHiveRoot {
            get { return string.IsNullOrEmpty(KeyPath); }
        }


        /// <summary>Get the name of this key (ignoring any key path)</summary>
        /// <value>Leaf part of this key path</value>
        public string Name {
            get {
                string name = KeyName;
                if (!string.IsNullOrEmpty(name))
                    return name;
                // A hive root has an empty KeyName, so the hive's short name (for example "HKLM")
                // stands in for it.
                return StRegEnum.GetShortName(Hive);
            }
        }


        /// <summary>Get the display name of this key (ignoring any key path)</summary>
        /// <value>Leaf part of this key path with capitalized words</value>
        public string DisplayName {
            // Words are capitalized after backslash, hyphen, dot or space; since Name has no
            // backslash this mainly affects names such as "control-set.001".
            get { return Name.CapitalizeWords(new char[] {'\\', '-', '.', ' '}); }
        }



        /// <summary>Parent key</summary>
        /// <value>Parent of this key</value>
        /// <remarks>
        /// Hive roots do not have a parent (i.e., their Parent property is null).
        /// Other keys (like HKLM\system) have a hive root for a parent.
        /// </remarks>
        public RegPath Parent {
            get {
                if (IsHiveRoot)
                    return null;

                int last_bslash = KeyPath.LastIndexOf('\\');
                // A single-level key such as "system" has the hive root as its parent.
                if (last_bslash == -1)
                    return new RegPath( Hive );

                return new RegPath( Hive, KeyPath.Substring(0,last_bslash) );
            }
        }


        /// <summary>Get the top key path</summary>
        /// <value>First part of key path, or null if key is a root</value>
        public string TopKeyName {
            // KeyPath is never null after construction, so what a root returns here depends only
            // on TruncateAt's handling of "".
            get { return KeyPath.TruncateAt('\\'); }
        }


        /// <summary>Check for an exact string match in the key paths</summary>
        /// <param name="that">RegPath to compare with</param>
        public bool Equals( RegPath that )
        {
            // This is an ordinal comparison; it matches case-insensitively only because the
            // constructors lower-case key paths.
            return that != null && Hive==that.Hive && KeyPath==that.KeyPath;
        }

        /// <summary>Check if this key is an ancestor of another key</summary>
        public bool EqualsOrIsAncestorOf( RegPath that )
        {
            //--------------------------------------------------------------------
            // Simple tests
            //
            if (that == null)
                return false;
            if (Hive != that.Hive)
                return false;
            // A hive root is an ancestor of, or equal to, every key in the same hive.
            if (IsHiveRoot)
                return true;

            //--------------------------------------------------------------------
            // Ancestor relationship exists if this key path is contained within
            // the other key path.
            //
            return (that.KeyPath + '\\').StartsWith( KeyPath + '\\' );
        }

        /// <summary>Check if this key is a descendant of another key</summary>
        public bool EqualsOrIsDescendantOf( RegPath that )
        {
            //--------------------------------------------------------------------
            // Simple tests
            //
            if (that == null)
                return false;
            if (Hive != that.Hive)
                return false;
            if (that.IsHiveRoot)
                return true; // Everything is a descendant of a root

            //--------------------------------------------------------------------
            // Ancestor relationship exists if this hive path is contained within
            // the other hive path.
            //
            return (KeyPath + '\\').StartsWith( that.KeyPath + '\\' );
        }

        /// <summary>Check if this key is an ancestor of another key</summary>
        /// <returns>
        /// True if this key path an ancestor of the other; false if it is not,
        /// if the two reside in different hives, or if the two keys share a hive
        /// root but have identical key paths.
        /// </returns>
        public bool IsAncestorOf( RegPath that )
        {
            //--------------------------------------------------------------------
            // Simple tests
            //
            if (that == null)
                return false;
            if (Hive != that.Hive)
                return false;
            if (IsHiveRoot)
                return that.KeyPath != "";

            //--------------------------------------------------------------------
            // Ancestor relationship exists if this key path is contained within
            // the other key path.
            //
            return that.KeyPath.StartsWith( KeyPath + '\\' );
        }

        /// <summary>Check if this key is the child of another key</summary>
        /// <returns>
        /// True if this key path after truncation matches the other key.
        /// </returns>
        /// <remarks>
        /// This method tests whether the parent of this key matches the
        /// putative parent key. For example, if this key is "HKLM\SYSTEM\ControlSet001",
        /// this method will return True when passed the key "HKLM\SYSTEM".
        /// </remarks>
        public bool IsChildOf( RegPath that )
        {
            // Parent is null for a hive root, and Equals(null) returns false, so a root is never a
            // child.
            return that != null && that.Equals(Parent);
        }

        /// <summary>Check if this key is a descendant of another key</summary>
        /// <returns>
        /// True if this key path is a descendant of the other; false if it is not,
        /// if the two keys reside in different hives, or if the two keys share a hive
        /// root but have identical key paths.
        /// </returns>
        public bool IsDescendantOf( RegPath that )
        {
            return that != null && that.IsAncestorOf(this);
        }

        /// <summary>Check if this key is the parent of another key</summary>
        /// <returns>
        /// True if this key path after truncation matches the other key.
        /// </returns>
        /// <remarks>
        /// This method tests whether the parent of the putative child key
        /// matches this kay. For example, if this key is "HKLM\SYSTEM" 
        /// and the putative child is "HKLM\SYSTEM\ControlSet001", this 
        /// method will return True.
        /// </remarks>
        public bool IsParentOf( RegPath that )
        {
            return that != null && this.Equals(that.Parent);
        }


        /// <summary>Convert this path to reside under a new parent</summary>
        /// <param name="new_parent">The new parent of this key</param>
        /// <returns>A new RegPath object that identifies the rebased key</returns>
        /// <remarks>
        /// This method will return a path to new siblings of a key.
        /// For example, if RegPath p refers to key "HKLM\SYSTEM\servicename\enum",
        /// p.Rebase(new RegPath(RegHive.LocalMachine,"software") will return
        /// a path that refers to the key "HKLM\SOFTWARE\enum".
        /// </remarks>
        public RegPath Rebase( RegPath new_parent )
        {
            // Only the leaf name is kept, so every intermediate level of the original path is
            // dropped: "system\svc\enum" placed under "software" becomes "software\enum".
            return new RegPath( new_parent, KeyName );
        }


        public string ToNtSyntax()
        {
            string base_path = null;

            // Only LocalMachine and Users have a fixed NT root; any other hive throws.
            if (Hive == RegHive.LocalMachine)
                base_path = @"\registry\machine";
            else if (Hive == RegHive.Users)
                base_path = @"\registry\user";

            if (base_path == null)
                throw new ArgumentException("Cannot map dynamic hive to a physical key.");
        
            if (string.IsNullOrEmpty(KeyPath))
                return base_path;

            return base_path + @"\" + KeyPath;
        }

        public static string Combine( string path1, string path2 )
        {
            // Nothing is checked or trimmed here, so a null argument leaves just the backslash and
            // a path that already ends in a backslash gives a double backslash.
            return path1 + @"\" + path2;
        }

        public override bool Equals(object obj)
        {
            // The exact-type test makes a subclass instance never equal a RegPath, which keeps
            // Equals symmetric.
            if (obj == null
            ||  obj.GetType() != typeof(RegPath))
                return false;
            return this.Equals((RegPath)obj);
        }

        public override int GetHashCode()
        {
            // This uses the same two fields as Equals, so equal paths produce equal hash codes.
            return Hive.GetHashCode() ^ KeyPath.GetHashCode();
        }

        public override string ToString()
        {
            return FullPath;
        }


        //==========================================================================
        //
        // Private
        //
        private bool CanonicalizeKeyPath( ref string key_path )
        {
            // Null key_path is allowed to be specified (for hive root)
            if (key_path == null)
            {
                // Null is normalized to "", so KeyPath is never null and a hive root always has an
                // empty key path.
                key_path = "";
                return true;
            }

            // Leading, trailing and doubled backslashes would create empty components and break
            // the prefix tests used by the ancestor methods.
            if (key_path.StartsWith("\\")
            ||  key_path.EndsWith("\\")
            ||  key_path.Contains("\\\\"))
                return false; // not canonical.

            //
            // No checking of individual key component because registry key
            // components may contain virtually any character.
            //

            key_path = key_path.ToLowerInvariant();
            // Paths are stored lower-cased so that the ordinal comparisons in Equals and the
            // ancestry tests behave case-insensitively.
            return true;
        }
    }
}
