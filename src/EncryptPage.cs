/*
 * Turns the encryption page's extra controls into an EncryptOption for a PdfEncryptor.
 * NewUpObjects creates the fields and must run before InitializeComponent, which lays them out and
 * starts at full access. PageOption ORs the PdfWriter bits of the chosen combo box indexes and
 * check boxes into one mask. UpdatePage does nothing until the components exist.
 */
using Elegant.Ui;
using iTextSharp.text.pdf;
using TeltaDex.Properties;

namespace TeltaDex {
    /// <summary>
    /// Encrypts documents with an open and an owner password or for the default certificate, granting
    /// the permissions chosen in the "Permissions" group.
    /// </summary>
    internal class EncryptPage : SecurityPage<EncryptOption> {
        // PdfWriter's bits for each printing and changes choice, in the order of the combo boxes' items.
        private static readonly int[] PrintPermissions = { 0, PdfWriter.ALLOW_DEGRADED_PRINTING, PdfWriter.ALLOW_PRINTING };
        /// <summary>
        /// The entries must stay in step with the five items of _changes, since PageOption indexes
        /// this array by SelectedIndex; index 3 adds ALLOW_FILL_IN to annotation changes, and index
        /// 4 brings assembly back with content changes.
        /// </summary>
        private static readonly int[] ChangePermissions = {
            0, PdfWriter.ALLOW_ASSEMBLY, PdfWriter.ALLOW_FILL_IN, PdfWriter.ALLOW_MODIFY_ANNOTATIONS | PdfWriter.ALLOW_FILL_IN,
            PdfWriter.ALLOW_MODIFY_CONTENTS | PdfWriter.ALLOW_MODIFY_ANNOTATIONS | PdfWriter.ALLOW_FILL_IN | PdfWriter.ALLOW_ASSEMBLY
        };

        private TextBox _openPassword;
        private RibbonGroup _permissionsGroup;
        private ComboBox _print;
        private ComboBox _changes;
        private CheckBox _allowCopy;
        private CheckBox _allowScreenReaders;
        private Button _enableFullAccess;
        private Button _denyAnyAccess;

        public override string ActionName { get { return Resources.EncryptPage_ActionName; } }

        protected override string DestinationSuffix { get { return Resources.EncryptPage_DestinationSuffix; } }

        protected override EncryptOption PageOption {
            get {
                // Example: "High resolution" and "Filling form and signing" with copy checked and
                // screen readers unchecked give ALLOW_PRINTING | ALLOW_FILL_IN | ALLOW_COPY.
                int permissions = PrintPermissions[_print.SelectedIndex] | ChangePermissions[_changes.SelectedIndex] |
                                  (_allowCopy.Checked ? PdfWriter.ALLOW_COPY : 0) |
                                  (_allowScreenReaders.Checked ? PdfWriter.ALLOW_SCREENREADERS : 0);
                EncryptOption option = new EncryptOption { SecurityLevel = SecurityLevel, Permission = new Permission { Permissions = permissions } };
                // Only one kind of key is filled in: certificate security takes the default
                // certificate and leaves both passwords unset, and password security does the
                // reverse.
                if (SecurityLevel == SecurityLevelId.CertificateSecurity) {
                    option.Certificate = Global.Certificate.DefaultCertificate;
                } else {
                    option.OpenPassword = _openPassword.Text;
                    option.OwnerPassword = OwnerPassword.Text;
                }
                return option;
            }
        }

        protected override void InitializeActor() {
            Actor = new PdfEncryptor();
        }

        /// <summary>
        /// Full access picks the last choice of each combo box and checks both boxes; no access the
        /// first choices and no boxes.
        /// </summary>
        private void SetAllPermissions(bool allowed) {
            _print.SelectedIndex = allowed ? PrintPermissions.Length - 1 : 0;
            _changes.SelectedIndex = allowed ? ChangePermissions.Length - 1 : 0;
            _allowCopy.Checked = allowed;
            _allowScreenReaders.Checked = allowed;
        }

        public override void UpdatePage() {
            if (!ComponentsInitialized) {
                return;
            }
            // Permissions cannot change while a batch runs, and the open password is only used
            // with password security.
            _permissionsGroup.Enabled = !Global.MainWindow.IsBusy;
            _openPassword.Enabled = IsPasswordSecurity;
            base.UpdatePage();
        }

        protected override void InstallEventHandlers() {
            base.InstallEventHandlers();
            _enableFullAccess.Click += delegate { SetAllPermissions(true); };
            _denyAnyAccess.Click += delegate { SetAllPermissions(false); };
        }

        protected override void NewUpObjects() {
            base.NewUpObjects();
            _openPassword = new TextBox();
            _permissionsGroup = new RibbonGroup();
            _print = new ComboBox();
            _changes = new ComboBox();
            _allowCopy = new CheckBox();
            _allowScreenReaders = new CheckBox();
            _enableFullAccess = new Button();
            _denyAnyAccess = new Button();
        }

        /// <summary>
        /// The open password box joins the base class's SecurityGroup. The BeginInit and
        /// SuspendLayout calls are closed in reverse order at the end, before layout runs once.
        /// </summary>
        protected override void InitializeComponent() {
            base.InitializeComponent();
            ((System.ComponentModel.ISupportInitialize) (_permissionsGroup)).BeginInit();
            _permissionsGroup.SuspendLayout();
            SuspendLayout();
            SecurityGroup.Controls.Add(_openPassword);
            _openPassword.BannerText = Resources.EncryptPage_OpenPassword;
            _openPassword.Id = Helper.GenerateGuid();
            _openPassword.ImeMode = System.Windows.Forms.ImeMode.Disable;
            _openPassword.Name = "_openPassword";
            _openPassword.Size = new System.Drawing.Size(211, 24);
            _openPassword.TabIndex = 4;
            _openPassword.TextEditorWidth = 120;
            _openPassword.UseSystemPasswordChar = true;
            Controls.Add(_permissionsGroup);
            _permissionsGroup.Controls.Add(_print);
            _permissionsGroup.Controls.Add(_changes);
            _permissionsGroup.Controls.Add(_allowCopy);
            _permissionsGroup.Controls.Add(_allowScreenReaders);
            _permissionsGroup.Controls.Add(_enableFullAccess);
            _permissionsGroup.Controls.Add(_denyAnyAccess);
            _permissionsGroup.SetFlowBreak(_changes, true);
            _permissionsGroup.SetFlowBreak(_allowScreenReaders, true);
            _permissionsGroup.DialogLauncherButtonVisible = false;
            _permissionsGroup.Id = Helper.GenerateGuid();
            _permissionsGroup.Name = "_permissionsGroup";
            _permissionsGroup.Size = new System.Drawing.Size(434, 94);
            _permissionsGroup.TabIndex = 1;
            _permissionsGroup.Text = Resources.EncryptPage_Permissions;
            _print.Editable = false;
            _print.Id = Helper.GenerateGuid();
            _print.Items.AddRange(new object[] { Resources.EncryptPage_NotAllowed, Resources.EncryptPage_LowResolution, Resources.EncryptPage_HighResolution });
            _print.LabelText = Resources.EncryptPage_Print;
            _print.LabelAreaWidthTemplate = Resources.EncryptPage_Print;
            _print.Name = "_print";
            _print.Size = new System.Drawing.Size(260, 23);
            _print.TabIndex = 2;
            _print.TextEditorWidth = 180;
            _changes.Editable = false;
            _changes.Id = Helper.GenerateGuid();
            _changes.Items.AddRange(new object[] {
                Resources.EncryptPage_None, Resources.EncryptPage_ManipulatePages, Resources.EncryptPage_FillingFormAndSigning,
                Resources.EncryptPage_CommentingFillingFormAndSigning, Resources.EncryptPage_AllExceptExtraction
            });
            _changes.LabelText = Resources.EncryptPage_Edit;
            _changes.LabelAreaWidthTemplate = Resources.EncryptPage_Print;
            _changes.Name = "_changes";
            _changes.Size = new System.Drawing.Size(260, 23);
            _changes.TabIndex = 3;
            _changes.TextEditorWidth = 180;
            _allowCopy.Id = Helper.GenerateGuid();
            _allowCopy.Name = "_allowCopy";
            _allowCopy.TabIndex = 4;
            _allowCopy.Text = Resources.EncryptPage_AllowCopy;
            _allowScreenReaders.Id = Helper.GenerateGuid();
            _allowScreenReaders.Name = "_allowScreenReaders";
            _allowScreenReaders.TabIndex = 5;
            _allowScreenReaders.Text = Resources.EncryptPage_AllowScreenReader;
            _enableFullAccess.Id = Helper.GenerateGuid();
            _enableFullAccess.Name = "_enableFullAccess";
            _enableFullAccess.SmallImages.Images.Add(new ControlImage("Normal", Resources.EnableAllPermissions16));
            _enableFullAccess.TabIndex = 6;
            _enableFullAccess.Text = Resources.EncryptPage_EnableFullAccess;
            _denyAnyAccess.Id = Helper.GenerateGuid();
            _denyAnyAccess.Name = "_denyAnyAccess";
            _denyAnyAccess.SmallImages.Images.Add(new ControlImage("Normal", Resources.DisableAllPermissions16));
            _denyAnyAccess.TabIndex = 7;
            _denyAnyAccess.Text = Resources.EncryptPage_DenyAnyAccess;
            SetAllPermissions(true);
            ((System.ComponentModel.ISupportInitialize) (_permissionsGroup)).EndInit();
            _permissionsGroup.ResumeLayout(false);
            _permissionsGroup.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
