/*
 * Holds the program's settings: four timeouts with defaults, an import/export folder that defaults
 * to the user's Documents folder, a firmware folder and a logging flag. Instances compare by value
 * over all seven properties. The hash is built from two of those properties, so equal instances
 * always hash alike.
 */
using System;

namespace Ixdalin.AMCIPConfig.Core.Configurations
{
    public sealed class AppOptions : IEquatable<AppOptions>
    {
        public int DiscoveryTimeout { get; set; } = 2;
        public int CredentialTestTimeout { get; set; } = 5;
        public int FirmwareVersionRetrievalTimeout { get; set; } = 5;
        public int ChangeCredentialTimeout { get; set; } = 5; 

        public string ImportExportDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        
        public string FirmwareDirectory { get; set; }

        public bool AmcLoggingEnabled { get; set; }

        public override bool Equals(object obj)
        {
            if (null == obj)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Any object that is not an AppOptions becomes null here, and the typed overload then
            // returns false.
            return Equals(obj as AppOptions);
        }

        public bool Equals(AppOptions other)
        {
            if (null == other)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // These two-argument calls bind to the static object.Equals, which boxes value types
            // and compares them by value. Strings compare ordinally and case-sensitively, and two
            // nulls count as equal.
            if (!Equals(DiscoveryTimeout, other.DiscoveryTimeout))
            {
                return false;
            }

            if (!Equals(FirmwareVersionRetrievalTimeout, other.FirmwareVersionRetrievalTimeout))
            {
                return false;
            }

            if (!Equals(CredentialTestTimeout, other.CredentialTestTimeout))
            {
                return false;
            }

            if (!Equals(ChangeCredentialTimeout, other.ChangeCredentialTimeout))
            {
                return false;
            }

            if (!Equals(FirmwareDirectory, other.FirmwareDirectory))
            {
                return false;
            }

            if (!Equals(ImportExportDirectory, other.ImportExportDirectory))
            {
                return false;
            }

            if (!Equals(AmcLoggingEnabled, other.AmcLoggingEnabled))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Only DiscoveryTimeout and FirmwareDirectory feed the hash. Equals compares both of
            // them, so the hash stays consistent with equality.
            return HashCode.Combine(DiscoveryTimeout, FirmwareDirectory);
        }
    }
}
