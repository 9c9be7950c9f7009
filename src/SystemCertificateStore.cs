/*
 * Reads the current user's personal certificate store once and caches a copy of its certificates.
 * Lookups search that cached copy by exact subject string, so certificates added to or removed
 * from the store later are not seen.
 */
using System.Security.Cryptography.X509Certificates;

namespace TeltaDex
{
    internal static class SystemCertificateStore
    {
        private static X509Certificate2Collection _systemCerts;

        public static X509Certificate2Collection SystemCertificates
        {
            get
            {
                // The store is opened read-only and closed right after copying, so later reads
                // only touch the cached collection.
                if (_systemCerts == null)
                {
                    var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadOnly);
                    _systemCerts = new X509Certificate2Collection(store.Certificates);
                    store.Close();
                }
                return _systemCerts;
            }
        }

        public static bool Contains(string certName)
        {
            var certs = SystemCertificates;
            foreach (var certificate in certs)
            {
                // The match is an exact, case-sensitive comparison of the full subject name, such
                // as "CN=Name, O=Org", so a bare common name does not match.
                if (certificate.Subject == certName)
                    return true;
            }
            return false;
        }

        public static X509Certificate2 GetCertificate(string certName)
        {
            var certs = SystemCertificates;
            foreach (var certificate in certs)
            {
                // When several certificates share a subject, the first one in store order is
                // returned. Null means no match.
                if (certificate.Subject == certName)
                    return certificate;
            }
            return null;
        }
    }
}
