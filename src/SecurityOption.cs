/*
 * Data holders for security settings; the encryption variant adds an open password and permission
 * set.
 */
using LANTEVIO.Controls;

namespace TeltaDex
{
  class SecurityOption
  {
    public SecurityLevelId SecurityLevel;
    public string OwnerPassword;
    public CertificateDropDownItem Certificate;
  }

  class EncryptOption : SecurityOption
  {
    public string OpenPassword;
    public Permission Permission;
  }
}
