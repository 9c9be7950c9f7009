/*
 * Encrypts one PDF per work item with either password or certificate security, as the options
 * select. The inherited pipeline calls ReadPdf to open the source, opens a stamper on the
 * destination, then calls Manipulate, which sets encryption on that stamper before it is closed
 * and the output written.
 */
#region

using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;

#endregion

namespace TeltaDex
{
    internal class PdfEncryptor : SinglePdfManipulator<EncryptOption>
    {
        private bool IsPasswordSecurity { get { return PageOption.SecurityLevel == SecurityLevelId.PasswordSecurity; } }

        protected override void ReadPdf(string fileName)
        {
            // Password mode hands the owner password to the reader as ISO bytes; certificate mode
            // uses the first certificate together with the private key.
            if (IsPasswordSecurity)
                Reader = new PdfReader(fileName, DocWriter.GetIsoBytes(PageOption.OwnerPassword));

            else Reader = new PdfReader(fileName, PageOption.Certificate.Certificates[0], PageOption.Certificate.PrivateKey);
        }

        protected override void Manipulate()
        {
            // Passing true selects 128-bit strength. Certificate mode gives every recipient
            // certificate the same permissions, one entry for each certificate.
            if (IsPasswordSecurity)
                Stamper.SetEncryption(true, PageOption.OpenPassword, PageOption.OwnerPassword, PageOption.Permission.Permissions);

            else Stamper.SetEncryption(PageOption.Certificate.Certificates, Enumerable.Repeat(PageOption.Permission.Permissions, PageOption.Certificate.Certificates.Length).ToArray(), PdfWriter.STANDARD_ENCRYPTION_128);
        }
    }
}
