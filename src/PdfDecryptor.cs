/*
 * Opens a PDF for decryption by creating the iTextSharp PdfReader from the SecurityOption in
 * PageOption. The security level picks either the owner password or the certificate and private
 * key, and any failure is rethrown with a user-facing message.
 */
using iTextSharp.text.pdf;

namespace TeltaDex
{
	internal class PdfDecryptor : SinglePdfManipulator<SecurityOption>
	{
//--------------------------------------------------
// Protected Functions
//--------------------------------------------------
		// Decrypt PDF here
		protected override void ReadPdf(string fileName)
		{

			// Only PasswordSecurity takes this path; every other level is treated as certificate
			// security.
			if (IsPasswordSecurity) {
				try {
					// GetIsoBytes turns each password character into one byte.
					this.Reader = new PdfReader(fileName, iTextSharp.text.DocWriter.GetIsoBytes(Password));
				} catch {
					// Every exception here, even one from an unreadable file, is reported as a
					// wrong owner password.
					throw new SellanexException(Properties.Resources.Error_InvalidOwnerPassword);
				}
			} else {
				try {
					// Only the first certificate in the chain is used.
					this.Reader = new PdfReader(fileName, PageOption.Certificate.Certificates[0], PageOption.Certificate.PrivateKey);
				} catch {
					// The message names the certificate's Text so the user can see which one
					// failed.
					throw new SellanexException(string.Format(Properties.Resources.Error_InvalidCertificate, PageOption.Certificate.Text));
				}
			}

		}
		private string Password { get { return PageOption.OwnerPassword; } }
		private bool IsPasswordSecurity { get { return PageOption.SecurityLevel == SecurityLevelId.PasswordSecurity; } }
	}
}
