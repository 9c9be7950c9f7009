using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Elegant.Ui;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Xunit;

namespace TeltaDex.Tests
{
    /// <summary>
    /// Throwaway certificates with their keys, made with openssl; Store puts some of them into the
    /// fixture's own Mono store with certmgr, as the README tells a user to.
    /// </summary>
    public sealed class Certificates : IDisposable
    {
        private static readonly string Folder = Path.Combine(App.Root, "certs");
        private static readonly string MonoFolder = Path.Combine(App.Root, "config", ".mono");

        public Certificates()
        {
            Directory.CreateDirectory(Folder);
            foreach (var name in new[] { "Signer", "Second", "Other" })
            {
                var pem = File("pem", name);
                // Each certificate is self-signed with an unencrypted key and is valid for 2 days.
                Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj \"/CN=TeltaDex " + name + "\" -keyout " + File("key", name) + " -out " + pem);
                Run("openssl", "x509 -in " + pem + " -outform DER -out " + File("cer", name));
                // The algorithms are spelled out so the pfx doesn't follow openssl's defaults.
                // "secret" must match the password used when importing the key and in Key.
                Run("openssl", "pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:secret -in " + pem +
                               " -inkey " + File("key", name) + " -out " + File("pfx", name));
            }
        }

        private static string File(string extension, string name)
        {
            return Path.Combine(Folder, name + "." + extension);
        }

        private static void Run(string file, string arguments)
        {
            var start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // Mono keeps its store under $XDG_CONFIG_HOME/.mono, so this points certmgr at the
            // fixture's folder and not the user's store.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.GetDirectoryName(MonoFolder);
            using (var process = Process.Start(start))
            {
                // stdout is read asynchronously while stderr is read to the end, so a full pipe on
                // either side can't block the process.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + output.Result + error);
            }
        }

        /// <summary>
        /// Leaves exactly the named certificates, with their keys, in the store, and lets the program
        /// read the store again as it does when it starts.
        /// </summary>
        public void Store(params string[] names)
        {
            // Deleting the folder empties the store, so only the named certificates remain. With
            // no names, the store is left empty.
            if (Directory.Exists(MonoFolder)) Directory.Delete(MonoFolder, true);
            foreach (var name in names)
            {
                Run("certmgr", "-add -c My " + File("cer", name));
                // The private key from the pfx is attached to the certificate added above.
                Run("certmgr", "-importKey -c -p secret My " + File("pfx", name));
            }
            // This clears the program's cached certificate list so the next read goes to the
            // store. A renamed field makes GetField return null, and this line then throws.
            typeof(SystemCertificateStore).GetField("_systemCerts", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public X509Certificate Certificate(string name)
        {
            return new X509CertificateParser().ReadCertificate(System.IO.File.ReadAllBytes(File("cer", name)));
        }

        public AsymmetricKeyParameter Key(string name)
        {
            var store = new Pkcs12StoreBuilder().Build();
            using (var pfx = System.IO.File.OpenRead(File("pfx", name))) store.Load(pfx, "secret".ToCharArray());
            // The key is taken from the first alias that has one.
            return store.GetKey(store.Aliases.First(store.IsKeyEntry)).Key;
        }

        public void Dispose()
        {
            // Leaves the store empty for the tests that follow.
            Store();
        }
    }

    [Collection("App")]
    public class CertificateTests : IClassFixture<Certificates>
    {
        private readonly App _app;
        private readonly Certificates _certificates;

        public CertificateTests(App app, Certificates certificates)
        {
            _app = app;
            _certificates = certificates;
        }

        /// <summary>
        /// Makes the page of type T current after another tab, as a user who picks that tab does.
        /// </summary>
        private T Page<T>() where T : SellanexRibbonPage
        {
            // Passing through another tab makes switching to T a real page change even when T is
            // already current.
            _app.Page<MergePage>();
            return _app.Page<T>();
        }

        private static System.Windows.Forms.Control Find(SellanexRibbonPage page, string name)
        {
            return page.Controls.Find(name, true).Single();
        }

        private string[] Run(SellanexRibbonPage page, string suffix, params string[] files)
        {
            // Leftovers are deleted first so a duplicate name doesn't push this run's output to a
            // " (1)" name.
            var outputs = files.Select(file => Path.Combine(App.Output, Path.GetFileNameWithoutExtension(file) + suffix + ".pdf")).ToArray();
            foreach (var output in outputs) File.Delete(output);
            // A page without the button is skipped.
            Action<string> click = name => _app.Ui(() => ((RadioButton)page.Controls.Find(name, true).SingleOrDefault())?.PerformClick());
            click("CertificateSecurity");
            _app.Add(files);
            _app.Run();
            // The pages are shared with the other tests, which expect Password Security.
            click("PasswordSecurity");
            return outputs;
        }

        [Fact]
        public void SignsEachPdfWithTheDefaultCertificateItsFieldsAndTheMetadata()
        {
            _certificates.Store("Signer");
            var page = Page<SignPage>();
            _app.Ui(() =>
            {
                ((ComboBox)Find(page, "_certifyLevel")).SelectedIndex = 2;
                foreach (var name in new[] { "_reason", "_contact", "_location", "_author", "_title", "_subject", "_keywords", "_creator", "_producer" })
                    Find(page, name).Text = name.Substring(1) + " text";
            });
            var outputs = Run(page, "_signed", App.Pdf("s1.pdf", 2), App.Pdf("s2.pdf", 1));

            foreach (var output in outputs)
            {
                var reader = new PdfReader(output);
                var fields = reader.AcroFields;
                var name = fields.GetSignatureNames().Single();
                var signature = fields.VerifySignature(name);
                Assert.True(signature.Verify());
                Assert.True(fields.SignatureCoversWholeDocument(name));
                Assert.Equal("CN=TeltaDex Signer", signature.SigningCertificate.SubjectDN.ToString());
                Assert.Equal("reason text", signature.Reason);
                Assert.Equal("location text", signature.Location);
                Assert.Equal("contact text", fields.GetSignatureDictionary(name).GetAsString(PdfName.Contactinfo).ToUnicodeString());
                Assert.Equal(2, reader.GetCertificationLevel());
                // Page 1, rectangle from 100,100 to 250,150.
                Assert.Equal(new float[] { 1, 100, 100, 250, 150 }, fields.GetFieldPositions(name));
                foreach (var key in new[] { "Author", "Title", "Subject", "Keywords", "Creator" })
                    Assert.Equal(key.ToLowerInvariant() + " text", reader.Info[key]);
                // iTextSharp writes its own Producer into the info; the chosen one is in the XMP.
                Assert.Contains("<pdf:Producer>producer text</pdf:Producer>", System.Text.Encoding.UTF8.GetString(reader.Metadata));
            }
        }

        [Fact]
        public void EncryptsForTheDefaultCertificateAndDecryptsOnlyWhatWasEncryptedForIt()
        {
            _certificates.Store("Signer");
            var encrypted = Run(Page<EncryptPage>(), "_encrypted", App.Pdf("c1.pdf", 2)).Single();
            // Without a key, or with the wrong one, the content can't be read.
            Assert.ThrowsAny<Exception>(() => new PdfReader(encrypted).GetPageContent(1));
            Assert.ThrowsAny<Exception>(() => new PdfReader(encrypted, _certificates.Certificate("Other"), _certificates.Key("Other")));
            var reader = new PdfReader(encrypted, _certificates.Certificate("Signer"), _certificates.Key("Signer"));
            Assert.Contains("c1.pdf page 2", App.Text(reader, 2));

            var other = Path.Combine(App.Input, "other.pdf");
            using (var stream = new FileStream(other, FileMode.Create))
            {
                var stamper = new PdfStamper(new PdfReader(App.Pdf("o.pdf", 1)), stream);
                // other.pdf is encrypted only for "Other", which isn't in the store, so its row
                // must fail.
                stamper.SetEncryption(new[] { _certificates.Certificate("Other") }, new[] { 0 }, PdfWriter.STANDARD_ENCRYPTION_128);
                stamper.Close();
            }
            var decrypted = Run(Page<DecryptPage>(), "_decrypted", encrypted, other);
            Assert.Equal(new[] { "Done", "Error: " + string.Format(Properties.Resources.Error_InvalidCertificate, "TeltaDex Signer") }, _app.Statuses());
            reader = new PdfReader(decrypted[0]);
            Assert.False(reader.IsEncrypted());
            Assert.Equal(2, reader.NumberOfPages);
            Assert.Contains("c1.pdf page 1", App.Text(reader, 1));
        }

        [Fact]
        public void SelectingACertificateMakesItTheDefaultAndOneThatLeftTheStoreIsDropped()
        {
            _certificates.Store("Signer", "Second");
            Page<SignPage>();
            var certificate = _app.Ui(() => Global.Certificate);
            // Whichever certificate isn't the default is chosen, so the click must change the
            // default.
            var other = _app.Ui(() => certificate.DefaultCertificate.Text) == "TeltaDex Signer" ? "Second" : "Signer";
            _app.Ui(() =>
            {
                certificate.IsPopupOpen = true;
                ((PopupMenu)certificate.Popup).Items.OfType<ToggleButton>().Single(item => item.Text == "TeltaDex " + other).PerformClick();
            });
            Assert.Equal("TeltaDex " + other, _app.Ui(() => certificate.DefaultCertificate.Text));

            var left = other == "Signer" ? "Second" : "Signer";
            // Storing only the unselected one drops the chosen default, and the default falls back
            // to what is left.
            _certificates.Store(left);
            Assert.Equal("TeltaDex " + left, _app.Ui(() => certificate.DefaultCertificate.Text));
            Assert.Equal(new[] { "TeltaDex " + left }, _app.Ui(() => ((PopupMenu)certificate.Popup).Items.Select(item => item.Text).ToArray()));

            _certificates.Store();
            // With an empty store, switching pages reports that no certificates are available.
            Page<EncryptPage>();
            Assert.Contains(Properties.Resources.NoDigitalCertificates, _app.Notification);
            Assert.False(_app.Ui(() => certificate.IsValid));
        }
    }
}
