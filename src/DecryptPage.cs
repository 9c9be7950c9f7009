/*
 * Builds the settings a PdfDecryptor reads. PageOption turns the selected SecurityLevel into
 * either the global default certificate or the typed owner password, and InitializeActor supplies
 * the decryptor itself.
 */
using Elegant.Ui;
using System.Windows.Forms;

namespace TeltaDex {
    internal class DecryptPage : SecurityPage<SecurityOption> {
        public override string ActionName { get { return Properties.Resources.DecryptPage_ActionName; } }

        protected override SecurityOption PageOption {
            get {
                SecurityOption option = new SecurityOption { SecurityLevel = SecurityLevel };
                // Any level other than CertificateSecurity falls through to the password branch.
                if (SecurityLevel == SecurityLevelId.CertificateSecurity) {
                    // The certificate always comes from the global default, not from a choice made
                    // on this page.
                    option.Certificate = Global.Certificate.DefaultCertificate;
                } else {
                    // Password mode sets only the owner password; the decryptor picks its branch
                    // from SecurityLevel.
                    option.OwnerPassword = OwnerPassword.Text;
                }
                return option;
            }
        }

        protected override string DestinationSuffix { get { return Properties.Resources.DecryptPage_DestinationSuffix; } }

        protected override void InitializeActor() {
            Actor = new PdfDecryptor();
        }
    }
}
