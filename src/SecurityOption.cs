using LANTEVIO.Controls;

namespace TeltaDex
{
  class SecurityOption
  {
    public SecurityLevelId SecurityLevel;
    public string OwnerPassword;
    /// <summary>
    /// Holds the security level together with the owner password and certificate.
    /// </summary>
    public CertificateDropDownItem Certificate;
  }

  /// <summary>
  /// Adds the open password and the permissions used when a document is encrypted.
  /// </summary>
  class EncryptOption : SecurityOption
  {
    public string OpenPassword;
    public Permission Permission;
  }
}
