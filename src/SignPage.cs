/*
 * Builds the ribbon page for signing. NewUpObjects creates the controls, InitializeComponent lays
 * them out, and UpdatePage enables them according to whether the window is busy and to
 * IsSignatureValid. Each read of PageOption snapshots the current control values into a fresh
 * SignOption for the PdfSigner actor. LoadCertificateSubgroup places the shared Global.Certificate
 * selector into this page's signature group.
 */
using Elegant.Ui;

namespace TeltaDex
{
    class SignPage : CertificatePage<SignOption>
    {
        // certify levels
        private readonly CertifyLevel[] _certifyLevels = new[]
        {
            new CertifyLevel("None"),
            new CertifyLevel("No Changes Allowed"),
            new CertifyLevel("Form Filling"), 
            new CertifyLevel("Form Filling and Annotations")
        };

        private RibbonGroup   _signatureGroup;
        private ComboBox      _certifyLevel;
        private CheckBox      _visibleSignature;
        private Separator     _separator;
        private TextBox       _reason;
        private TextBox       _contact;
        private TextBox       _location;
        private RibbonGroup   _metadataGroup;
        private TextBox       _author;
        private TextBox       _title;
        private TextBox       _subject;
        private TextBox       _keywords;
        private TextBox       _creator;
        private TextBox       _producer;
        
        protected override string DestinationSuffix
        {
            get { return TeltaDex.Properties.Resources.SignPage_DestinationSuffix; }
        }

        public override string ActionName
        {
            get { return TeltaDex.Properties.Resources.SignPage_ActionName; }
        }

        public override bool ReadyToAct
        {
            // Signing requires IsSignatureValid in addition to the base readiness checks.
            get { return base.ReadyToAct && IsSignatureValid; }
        }

        protected override SignOption PageOption
        {
            get
            {
                // A new SignOption and PdfMetadata are built on every read, so later edits to the
                // controls leave options already handed out unchanged. The cast relies on the
                // combo box holding only CertifyLevel items; InitializeComponent fills it from
                // _certifyLevels and selects index 0.
                return new SignOption
                {
                    Certificate = Global.Certificate.DefaultCertificate,
                    VisibleSignature = _visibleSignature.Checked,
                    Reason = _reason.Text,
                    Contact = _contact.Text,
                    Location = _location.Text,
                    CertifyLevel = (CertifyLevel)_certifyLevel.SelectedItem,
                    Metadata = new PdfMetadata()
                    {
                        Author = _author.Text,
                        Title = _title.Text,
                        Subject = _subject.Text,
                        Keywords = _keywords.Text,
                        Creator = _creator.Text,
                        Producer = _producer.Text
                    }
                };
            }
        }

        protected override void InitializeActor()
        {
            Actor = new PdfSigner();
        }

        protected override void LoadCertificateSubgroup()
        {
            // Global.Certificate is one shared control, so the group is cleared and refilled with
            // it first. Layout is suspended so it is computed once, on ResumeLayout(true).
            _signatureGroup.SuspendLayout();
            _signatureGroup.Controls.Clear();
            _signatureGroup.Controls.Add(Global.Certificate);
            _signatureGroup.Controls.Add(_certifyLevel);
            _signatureGroup.SetVerticallyDistributed(_certifyLevel, true);
            _signatureGroup.Controls.Add(_visibleSignature);
            _signatureGroup.SetFlowBreak(_visibleSignature, true);
            _signatureGroup.SetVerticallyDistributed(_visibleSignature, true);
            _signatureGroup.Controls.Add(_separator);
            _signatureGroup.Controls.Add(_reason);
            _signatureGroup.Controls.Add(_contact);
            _signatureGroup.Controls.Add(_location);
            _signatureGroup.ResumeLayout(true);
        }

        public override void UpdatePage()
        {
            if (!ComponentsInitialized)
                return;

            // While the window is busy, both groups are disabled and the method returns without
            // calling base.UpdatePage.
            if (Global.MainWindow.IsBusy)
            {
                _signatureGroup.Enabled = false;
                _metadataGroup.Enabled = false;
                return;
            }
            else
            {
                // The certificate menu is refreshed first. The certificate control then stays
                // usable while every signing field follows IsSignatureValid.
                Global.Certificate.RefreshMenuItems();
                _signatureGroup.Enabled = true;
                Global.Certificate.Enabled = true;
                _certifyLevel.Enabled = IsSignatureValid;
                _visibleSignature.Enabled = IsSignatureValid;
                _reason.Enabled = IsSignatureValid;
                _contact.Enabled = IsSignatureValid;
                _location.Enabled = IsSignatureValid;
                Helper.EnableControl(_metadataGroup, IsSignatureValid);
            }

            base.UpdatePage();
        }

        protected override void NewUpObjects()
        {
            // Base objects are created first. InitializeComponent dereferences every field created
            // here, so this must run before it.
            base.NewUpObjects();

            _signatureGroup = new RibbonGroup();
            _certifyLevel = new ComboBox();
            _visibleSignature = new CheckBox();
            _separator = new Separator();
            _reason = new TextBox();
            _contact = new TextBox();
            _location = new TextBox();
            _metadataGroup = new RibbonGroup();
            _author = new TextBox();
            _title = new TextBox();
            _subject = new TextBox();
            _keywords = new TextBox();
            _creator = new TextBox();
            _producer = new TextBox();
        }

        /// <summary>
        /// Lays out two groups side by side: the signature group at x 4 and 398 wide, and the
        /// metadata group at x 404. Text boxes sit in rows at y 2, 26 and 50. The combo box is
        /// filled from _certifyLevels with index 0 selected, and the visible-signature box starts
        /// checked. Both groups are held in BeginInit and suspended layout until all their children
        /// are set, and then each group is laid out once.
        /// </summary>
        protected override void InitializeComponent()
        {
            base.InitializeComponent();

            ((System.ComponentModel.ISupportInitialize)(_signatureGroup)).BeginInit();
            _signatureGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(_metadataGroup)).BeginInit();
            _metadataGroup.SuspendLayout();
            SuspendLayout();

            // 
            // _signatureGroup
            // 
            Controls.Add(_signatureGroup);
            _signatureGroup.Controls.Add(_certifyLevel);
            _signatureGroup.Controls.Add(_visibleSignature);
            _signatureGroup.Controls.Add(_separator);
            _signatureGroup.Controls.Add(_reason);
            _signatureGroup.Controls.Add(_contact);
            _signatureGroup.Controls.Add(_location);
            _signatureGroup.DialogLauncherButtonVisible = false;
            _signatureGroup.Id = "dcb4639f-70bd-4c4c-869d-35de9e9bffa7";
            _signatureGroup.Location = new System.Drawing.Point(4, 3);
            _signatureGroup.Name = "_signatureGroup";
            _signatureGroup.Size = new System.Drawing.Size(398, 94);
            _signatureGroup.TabIndex = 13;
            _signatureGroup.Text = TeltaDex.Properties.Resources.SignPage_Signature;
            // 
            // _certifyLevel
            // 
            _certifyLevel.BackColor = System.Drawing.SystemColors.Window;
            _certifyLevel.DrawMode = System.Windows.Forms.DrawMode.Normal;
            _certifyLevel.DroppedDown = false;
            _certifyLevel.Editable = false;
            _certifyLevel.Id = "7aafab1e-3510-4795-989c-ce418b89612a";
            _certifyLevel.InformativenessMaximumLevel = "Elegant.Ui.ComboBoxInformativenessLevel:ComboBoxWithLabel";
            _certifyLevel.InformativenessMinimumLevel = "Elegant.Ui.ComboBoxInformativenessLevel:ComboBoxWithLabel";
            _certifyLevel.Items.AddRange(_certifyLevels);
            _certifyLevel.SelectedIndex = 0;
            _certifyLevel.LabelText = TeltaDex.Properties.Resources.SignPage_CertifyLevel;
            _certifyLevel.Location = new System.Drawing.Point(1, 0);
            _certifyLevel.Name = "_certifyLevel";
            _certifyLevel.Size = new System.Drawing.Size(130, 23);
            _certifyLevel.Sorted = false;
            _certifyLevel.TabIndex = 14;
            _certifyLevel.TextEditorWidth = 70;
            // 
            // _visibleSignature
            // 
            _visibleSignature.Checked = true;
            _visibleSignature.Id = "522dd97f-e4c5-40ff-a0fb-43b9856830e0";
            _visibleSignature.Location = new System.Drawing.Point(133, 0);
            _visibleSignature.Name = "_visibleSignature";
            _visibleSignature.Size = new System.Drawing.Size(61, 23);
            _visibleSignature.TabIndex = 15;
            _visibleSignature.Text = TeltaDex.Properties.Resources.SignPage_MakeSignatureVisible;
            // 
            // _separator
            // 
            _separator.Id = "5ec14005-e555-4103-8305-32adb1cf1927";
            _separator.Location = new System.Drawing.Point(219, 7);
            _separator.Name = "_separator";
            _separator.Size = new System.Drawing.Size(2, 60);
            _separator.TabIndex = 16;
            // 
            // _reason
            // 
            _reason.Id = "34791a82-056a-4c78-b3b8-16333834bf20";
            _reason.BannerText = TeltaDex.Properties.Resources.SignPage_Reason;
            _reason.Location = new System.Drawing.Point(217, 2);
            _reason.Name = "_reason";
            _reason.Size = new System.Drawing.Size(176, 24);
            _reason.TabIndex = 17;
            _reason.TextEditorWidth = 110;
            // 
            // _contact
            //
            _contact.Id = "eeba8fd6-2a22-4379-9453-2f6130eeb355";
            _contact.BannerText = TeltaDex.Properties.Resources.SignPage_Contact;
            _contact.Location = new System.Drawing.Point(217, 26);
            _contact.Name = "_contact";
            _contact.Size = new System.Drawing.Size(176, 24);
            _contact.TabIndex = 18;
            _contact.TextEditorWidth = 110;
            // 
            // _location
            // 
            _location.Id = "f5c62ad9-f08a-43b2-ab22-c0d8c4902534";
            _location.BannerText = TeltaDex.Properties.Resources.SignPage_Location;
            _location.Location = new System.Drawing.Point(217, 50);
            _location.Name = "_location";
            _location.Size = new System.Drawing.Size(176, 24);
            _location.TabIndex = 19;
            _location.TextEditorWidth = 110;

            // 
            // _metadataGroup
            //
            Controls.Add(_metadataGroup);
            _metadataGroup.Controls.Add(_author);
            _metadataGroup.Controls.Add(_title);
            _metadataGroup.Controls.Add(_subject);
            _metadataGroup.Controls.Add(_keywords);
            _metadataGroup.Controls.Add(_creator);
            _metadataGroup.Controls.Add(_producer);
            _metadataGroup.DialogLauncherButtonVisible = false;
            _metadataGroup.Id = "95292097-6216-4d5a-a9cd-7451fa5872f9";
            _metadataGroup.Location = new System.Drawing.Point(404, 3);
            _metadataGroup.Name = "_metadataGroup";
            _metadataGroup.Size = new System.Drawing.Size(363, 94);
            _metadataGroup.TabIndex = 20;
            _metadataGroup.Text = TeltaDex.Properties.Resources.SignPage_Metadata;
            // 
            // _author
            // 
            _author.Id = "71af2a87-ae24-4355-a163-99cfda721416";
            _author.BannerText = TeltaDex.Properties.Resources.SignPage_Author;
            _author.Location = new System.Drawing.Point(4, 2);
            _author.Name = "_author";
            _author.Size = new System.Drawing.Size(176, 24);
            _author.TabIndex = 21;
            _author.TextEditorWidth = 100;
            // 
            // _title
            // 
            _title.Id = "fa524ea8-bfb1-47f6-8548-55b3869ed7e7";
            _title.BannerText = TeltaDex.Properties.Resources.SignPage_Title;
            _title.Location = new System.Drawing.Point(4, 26);
            _title.Name = "_title";
            _title.Size = new System.Drawing.Size(176, 24);
            _title.TabIndex = 22;
            _title.TextEditorWidth = 100;
            // 
            // _subject
            // 
            _subject.Id = "2130adca-8c36-4e5c-b9a7-9a01a3b17ce2";
            _subject.BannerText = TeltaDex.Properties.Resources.SignPage_Subject;
            _subject.Location = new System.Drawing.Point(4, 50);
            _subject.Name = "_subject";
            _subject.Size = new System.Drawing.Size(176, 24);
            _subject.TabIndex = 23;
            _subject.TextEditorWidth = 100;
            // 
            // _keywords
            // 
            _keywords.Id = "56662e7a-c368-4d3d-8882-1dcbdd7633b0";
            _keywords.BannerText = TeltaDex.Properties.Resources.SignPage_Keywords;
            _keywords.Location = new System.Drawing.Point(182, 2);
            _keywords.Name = "_keywords";
            _keywords.Size = new System.Drawing.Size(176, 24);
            _keywords.TabIndex = 24;
            _keywords.TextEditorWidth = 100;
            // 
            // _creator
            // 
            _creator.Id = "728de84e-551b-4907-9a28-372ffff576a9";
            _creator.BannerText = TeltaDex.Properties.Resources.SignPage_Creator;
            _creator.Location = new System.Drawing.Point(182, 26);
            _creator.Name = "_creator";
            _creator.Size = new System.Drawing.Size(176, 24);
            _creator.TabIndex = 25;
            _creator.TextEditorWidth = 100;
            // 
            // _producer
            // 
            _producer.Id = "8a53b14d-82b9-4921-882b-885e62adafb7";
            _producer.BannerText = TeltaDex.Properties.Resources.SignPage_Producer;
            _producer.Location = new System.Drawing.Point(182, 50);
            _producer.Name = "_producer";
            _producer.Size = new System.Drawing.Size(176, 24);
            _producer.TabIndex = 26;
            _producer.TextEditorWidth = 100;

            ((System.ComponentModel.ISupportInitialize)(_signatureGroup)).EndInit();
            _signatureGroup.ResumeLayout(false);
            _signatureGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(_metadataGroup)).EndInit();
            _metadataGroup.ResumeLayout(false);
            _metadataGroup.PerformLayout();
            ResumeLayout(false);
        }
    }
}
