namespace TeltaDex
{
    public enum WorkStatus
    {
        Idle,
        Busy
    }

    public enum ItemStatus
    {
        Idle,
        Done,
        Error
    }

    public enum SecurityLevelId
    {
        PasswordSecurity,
        CertificateSecurity
    }

    public delegate void SelectedCallback(string[] items);

    /// <summary>
    /// Counts of one batch: every item starts undone and leaves that count when it is done or fails.
    /// </summary>
    public class ActionReport
    {
        public int DoneItemsCount;
        public int ErrorItemsCount;
        public int UndoneItemsCount;
    }

    /// <summary>
    /// A certification level of a signature, named as SignPage lists them; Id is iTextSharp's
    /// level, 0 to 3 in the order of Names.
    /// </summary>
    class CertifyLevel
    {
        private static readonly string[] Names = { "None", "No Changes Allowed", "Form Filling", "Form Filling and Annotations" };
        public readonly string Name;
        public readonly int Id;

        public CertifyLevel(string name)
        {
            Name = name;
            Id = System.Array.IndexOf(Names, name);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The permission bits of iTextSharp's PdfWriter (ALLOW_PRINTING and the like) that an encrypted
    /// document grants.
    /// </summary>
    class Permission
    {
        public int Permissions;
    }
}
