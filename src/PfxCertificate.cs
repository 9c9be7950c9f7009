/*
 * Loads a PKCS#12 (PFX) blob with BouncyCastle as soon as it is constructed and exposes the
 * private key of its key entry together with that entry's certificate chain. Loading errors, such
 * as a wrong password, surface from the constructor.
 */
using System.Collections;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;

namespace TeltaDex {
    internal class PfxCertificate {
        private readonly Stream _input;
        private readonly string _password = string.Empty;

        public PfxCertificate(byte[] data, string password) {
            _input = new MemoryStream(data);
            _password = password;
            ProcessCert();
        }

        public X509Certificate[] Chain { get; private set; }
        public AsymmetricKeyParameter Akp { get; private set; }

        private void ProcessCert() {
            string alias = null;
            var pfx = new Pkcs12StoreBuilder().Build();
            pfx.Load(_input, _password.ToCharArray());
            // Stops at the first alias that holds a key; if none does, alias keeps the last one
            // enumerated.
            IEnumerator aliases = pfx.Aliases.GetEnumerator();
            while (aliases.MoveNext()) {
                alias = (string) aliases.Current;
                if (pfx.IsKeyEntry(alias)) {
                    break;
                }
            }
            Akp = pfx.GetKey(alias).Key;
            X509CertificateEntry[] ce = pfx.GetCertificateChain(alias);
            // Copies the chain entries in store order into plain certificates.
            Chain = new X509Certificate[ce.Length];
            for (int i = 0; i < ce.Length; ++i) {
                Chain[i] = ce[i].Certificate;
            }
        }
    }
}
