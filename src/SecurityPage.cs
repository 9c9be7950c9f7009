/*
 * Ribbon page that adds a security group where the user picks password or certificate protection,
 * then either types an owner password or uses the shared certificate drop-down. The radio choice
 * decides which input is enabled, and ReadyToAct needs the base page to be ready plus an enabled,
 * non-empty password or an enabled, valid certificate.
 */
using System;
using System.Windows.Forms;
using Elegant.Ui;
using TeltaDex.Properties;
using RadioButton = Elegant.Ui.RadioButton;
using TextBox = Elegant.Ui.TextBox;

namespace TeltaDex {
    internal class SecurityPage<TOptionType> : CertificatePage<TOptionType> {
        protected RibbonGroup SecurityGroup;
        protected RadioButton PasswordSecurity;
        protected RadioButton CertificateSecurity;
        protected TextBox OwnerPassword;
        protected bool IsPasswordSecurity => PasswordSecurity.Checked;
        protected SecurityLevelId SecurityLevel => IsPasswordSecurity
            ? SecurityLevelId.PasswordSecurity
            : SecurityLevelId.CertificateSecurity;

        protected virtual bool Ready => (OwnerPassword.Enabled && !string.IsNullOrEmpty(OwnerPassword.Text)) ||
                                        (Global.Certificate.Enabled && Global.Certificate.IsValid);

        public override bool ReadyToAct => base.ReadyToAct && Ready;

        protected void EncryptMethodSelectedIndexChanged(object sender, EventArgs e) {
            UpdatePage();
        }


        /// <summary>
        /// Skipped until components exist; while the main window is busy the group is disabled and
        /// the base update does not run.
        /// </summary>
        public override void UpdatePage() {
            if (!ComponentsInitialized) {
                return;
            }
            if (Global.MainWindow.IsBusy) {
                SecurityGroup.Enabled = false;
                return;
            }
            Helper.EnableControl(SecurityGroup, true);
            OwnerPassword.Enabled = IsPasswordSecurity;
            Global.Certificate.Enabled = !IsPasswordSecurity;
            base.UpdatePage();
        }

        /// <summary>
        /// Places the shared Global.Certificate instance inside this page's security group.
        /// </summary>
        protected override void LoadCertificateSubgroup() {
            SecurityGroup.Controls.Add(Global.Certificate);
        }

        protected override void InstallEventHandlers() {
            PasswordSecurity.Click += DefaultHandler;
            CertificateSecurity.Click += DefaultHandler;
            OwnerPassword.TextChanged += DefaultHandler;
        }

        /// <summary>
        /// Base objects are created first; these fields must exist before InitializeComponent adds
        /// and configures them.
        /// </summary>
        protected override void NewUpObjects() {
            base.NewUpObjects();
            SecurityGroup = new RibbonGroup();
            PasswordSecurity = new RadioButton();
            CertificateSecurity = new RadioButton();
            OwnerPassword = new TextBox();
        }

        /// <summary>
        /// Both radios share the SecurityLevel group, so choosing one clears the other, and
        /// password security starts checked; the owner password text is masked.
        /// </summary>
        protected override void InitializeComponent() {
            base.InitializeComponent();
            ((System.ComponentModel.ISupportInitialize) (this)).BeginInit();
            SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (SecurityGroup)).BeginInit();
            SecurityGroup.SuspendLayout();
            Controls.Add(SecurityGroup);
            SecurityGroup.Controls.Add(PasswordSecurity);
            SecurityGroup.Controls.Add(CertificateSecurity);
            SecurityGroup.Controls.Add(OwnerPassword);
            SecurityGroup.DialogLauncherButtonVisible = false;
            SecurityGroup.Id = Helper.GenerateGuid();
            SecurityGroup.Location = new System.Drawing.Point(4, 3);
            SecurityGroup.Name = "SecurityGroup";
            SecurityGroup.Size = new System.Drawing.Size(434, 94);
            SecurityGroup.TabIndex = 0;
            SecurityGroup.Text = Resources.SecurityPage_Security;
            PasswordSecurity.Checked = true;
            PasswordSecurity.Id = Helper.GenerateGuid();
            PasswordSecurity.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            PasswordSecurity.InformativenessFixedLevel = "Elegant.Ui.ButtonInformativenessLevel:SmallImage";
            PasswordSecurity.Location = new System.Drawing.Point(480, 235);
            PasswordSecurity.Name = "PasswordSecurity";
            PasswordSecurity.RadioGroupName = "SecurityLevel";
            PasswordSecurity.ScreenTip.Text = Resources.SecurityPage_PasswordSecurity;
            PasswordSecurity.Size = new System.Drawing.Size(143, 37);
            PasswordSecurity.TabIndex = 1;
            PasswordSecurity.Text = Resources.SecurityPage_PasswordSecurity;
            PasswordSecurity.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            CertificateSecurity.Id = Helper.GenerateGuid();
            CertificateSecurity.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            CertificateSecurity.InformativenessFixedLevel = "Elegant.Ui.ButtonInformativenessLevel:SmallImage";
            CertificateSecurity.Location = new System.Drawing.Point(480, 273);
            CertificateSecurity.Name = "CertificateSecurity";
            CertificateSecurity.RadioGroupName = "SecurityLevel";
            CertificateSecurity.ScreenTip.Text = Resources.SecurityPage_CertificateSecurity;
            CertificateSecurity.Size = new System.Drawing.Size(143, 37);
            CertificateSecurity.TabIndex = 2;
            CertificateSecurity.Text = Resources.SecurityPage_CertificateSecurity;
            CertificateSecurity.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            OwnerPassword.BannerText = Resources.SecurityPage_OwnerPassword;
            OwnerPassword.Id = Helper.GenerateGuid();
            OwnerPassword.ImeMode = System.Windows.Forms.ImeMode.Disable;
            OwnerPassword.Location = new System.Drawing.Point(4, 26);
            OwnerPassword.Name = "OwnerPassword";
            OwnerPassword.Size = new System.Drawing.Size(211, 24);
            OwnerPassword.TabIndex = 3;
            OwnerPassword.TextEditorWidth = 120;
            OwnerPassword.UseSystemPasswordChar = true;
            ((System.ComponentModel.ISupportInitialize) (SecurityGroup)).EndInit();
            SecurityGroup.ResumeLayout(false);
            SecurityGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (this)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
