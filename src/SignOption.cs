/*
 * Carries one signing request's certificate, signature details, certify level and metadata from
 * page to signer.
 */
namespace TeltaDex
{
    class SignOption
    {
        public CertificateDropDownItem Certificate;

        public bool VisibleSignature;
        public string Reason;
        public string Contact;
        public string Location;
        public CertifyLevel CertifyLevel;

        public PdfMetadata Metadata;
    }
}
