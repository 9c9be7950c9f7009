/*
 * Signs a single PDF by opening the stamper in signature mode and then applying the page's
 * metadata, the selected certificate, the reason, contact, location and certify level, plus an
 * optional visible signature box.
 */
namespace TeltaDex
{
    class PdfSigner : SinglePdfManipulator<SignOption>
    {
        protected override void OpenStamper()
        {
            Stamper = iTextSharp.text.pdf.PdfStamper.CreateSignature(Reader, DestFileStream, '\0');
        }

        protected override void Manipulate()
        {
            // The Info dictionary and the XMP stream are both filled from the same metadata
            // entries.
            Stamper.MoreInfo = PageOption.Metadata.Data;
            Stamper.XmpMetadata = PageOption.Metadata.GetStreamedMetadata();

            iTextSharp.text.pdf.PdfSignatureAppearance signatureAppearanceObject = Stamper.SignatureAppearance;
            // The private key and certificate chain come from the selected certificate, and no
            // CRLs are passed.
            signatureAppearanceObject.SetCrypto(PageOption.Certificate.PrivateKey, PageOption.Certificate.Certificates,
                                                null, iTextSharp.text.pdf.PdfSignatureAppearance.WincerSigned);
            signatureAppearanceObject.Reason = PageOption.Reason;
            signatureAppearanceObject.Contact = PageOption.Contact;
            signatureAppearanceObject.Location = PageOption.Location;
            signatureAppearanceObject.CertificationLevel = PageOption.CertifyLevel.Id;

            // A visible signature is a fixed 150 by 50 box on page 1, with its lower-left corner
            // at (100, 100).
            if (PageOption.VisibleSignature)
                signatureAppearanceObject.SetVisibleSignature(new iTextSharp.text.Rectangle(100, 100, 250, 150),
                                                              1, null);
        }
    }
}
