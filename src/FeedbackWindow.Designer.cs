#region

using System;
using System.IO;
using System.Net.Mail;
using System.Threading;
using System.Windows.Forms;
using Elegant.Ui;
using TeltaDex.Properties;
using QiHe.CodeLib.Net;

#endregion

namespace TeltaDex
{
    public class FeedbackWindow : System.Windows.Forms.Form
    {
        private const int MinimumNameLength = 2;
        private const int MinimumMessageLength = 5;

        public FeedbackWindow()
        {
            InitializeComponent();
            LocalizeStrings();
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private void UpdateSendButton()
        {
            Global.LastUsedUserName = UserName;
            Global.LastUsedEmailAddress = Email;
            Global.LastUsedMessage = Message;

            sendFeedback.Enabled = UserName.Length >= MinimumNameLength &&
                                   Message.Length >= MinimumMessageLength &&
                                   Helper.IsValidEmailAddress(Email);
        }

        private void LocalizeStrings()
        {
            attachFile.Text = Resources.FeedbackWindow_AttachFile;
            sendFeedback.Text = Resources.FeedbackWindow_Send;

            toBox.LabelAreaWidthTemplate = Resources.FeedbackWindow_LabelAreaTemplateText;
            toBox.LabelText = Resources.FeedbackWindow_To;
            toBox.Text = Resources.FeedbackWindow_SupportTeam.Replace("{Email}", "support@pdftools.example")
                .Replace("{AppName}", "Batch PDF Encrypt");

            nameBox.BannerText = Resources.FeedbackWindow_NameBoxBanner;
            nameBox.LabelText = Resources.FeedbackWindow_Name;
            nameBox.LabelAreaWidthTemplate = Resources.FeedbackWindow_LabelAreaTemplateText;

            emailBox.BannerText = Resources.FeedbackWindow_EmailBoxBanner;
            emailBox.LabelText = Resources.FeedbackWindow_Email;
            emailBox.LabelAreaWidthTemplate = Resources.FeedbackWindow_LabelAreaTemplateText;

            messageBox.BannerText = Resources.FeedbackWindow_MessageBoxBanner;
            messageBox.LabelText = Resources.FeedbackWindow_Message;
            messageBox.LabelAreaWidthTemplate = Resources.FeedbackWindow_LabelAreaTemplateText;

            Text = Resources.FeedbackWindow_Title;
        }

        private void FromBoxTextChanged(object sender, EventArgs e)
        {
            UpdateSendButton();
        }

        private void EmailBoxTextChanged(object sender, EventArgs e)
        {
            UpdateSendButton();
        }

        private void MessageBoxTextChanged(object sender, EventArgs e)
        {
            UpdateSendButton();
        }

        private void SendFeedbackClick(object sender, EventArgs e)
        {
            // The boxes are read here, on the window's thread; the sending thread uses the copies.
            var userName = UserName;
            var email = Email;
            var message = Message;
            var attachedFilePath = AttachedFilePath;
            var t = new Thread(() =>
            {
                var msg = new MailMessage("feedback@pdftools.example", "support@pdftools.example")
                {
                    Subject = string.Format(Resources.FeedbackWindow_SubjectTemplate, userName, email),

                    Body = message
                };

                if (!string.IsNullOrEmpty(attachedFilePath) && File.Exists(attachedFilePath))
                    msg.Attachments.Add(new Attachment(attachedFilePath));

                var success = EmailSender.Send(msg);

                var statusMessage = success
                    ? Resources.FeedbackSuccessfullySent
                    : Resources.ErrorSendingFeedback.Replace("{SupportEmail}", "support@pdftools.example");

                Global.MainWindow.ShowInformation(statusMessage);

                BeginInvoke(new Action(Close));
            });
            t.Start();
            Hide();
        }

        private void AttachFileClick(object sender, EventArgs e)
        {
            FilesSelectorWrapper.GetFiles(FileFormat.ZipFiles.SimpleFilterString, false, files =>
            {
                AttachedFilePath = files[0];
            });
        }

        private void FeedbackWindowShown(object sender, EventArgs e)
        {
            messageBox.Height = sendFeedback.Bottom - messageBox.Top;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.sendFeedback = new Elegant.Ui.Button();
            this.attachFile = new Elegant.Ui.Button();
            this.toBox = new Elegant.Ui.TextBox();
            this.nameBox = new Elegant.Ui.TextBox();
            this.emailBox = new Elegant.Ui.TextBox();
            this.messageBox = new Elegant.Ui.TextBox();
            this.SuspendLayout();
            // 
            // sendFeedback
            // 
            this.sendFeedback.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.sendFeedback.Enabled = false;
            this.sendFeedback.Id = "e1e4c6a8-eddc-49d7-a9a3-a7998c9c27e2";
            this.sendFeedback.LargeImages.Images.AddRange(new Elegant.Ui.ControlImage[] {
            new Elegant.Ui.ControlImage("Default", Resources.SendFeedback),
            new Elegant.Ui.ControlImage("Normal", Resources.SendFeedback)});
            this.sendFeedback.Location = new System.Drawing.Point(621, 225);
            this.sendFeedback.Name = "sendFeedback";
            this.sendFeedback.Size = new System.Drawing.Size(100, 100);
            this.sendFeedback.SmallImages.Images.AddRange(new Elegant.Ui.ControlImage[] {
            new Elegant.Ui.ControlImage("Default", Resources.SendFeedback),
            new Elegant.Ui.ControlImage("Normal", Resources.SendFeedback)});
            this.sendFeedback.TabIndex = 5;
            this.sendFeedback.Text = "Send";
            this.sendFeedback.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.sendFeedback.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.sendFeedback.Click += new System.EventHandler(this.SendFeedbackClick);
            // 
            // attachFile
            // 
            this.attachFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.attachFile.Id = "8dbdcba2-44e0-4a92-a367-d309edbbecff";
            this.attachFile.LargeImages.Images.AddRange(new Elegant.Ui.ControlImage[] {
            new Elegant.Ui.ControlImage("Default", Resources.Attach),
            new Elegant.Ui.ControlImage("Normal", Resources.Attach)});
            this.attachFile.Location = new System.Drawing.Point(621, 105);
            this.attachFile.Name = "attachFile";
            this.attachFile.Size = new System.Drawing.Size(100, 100);
            this.attachFile.SmallImages.Images.AddRange(new Elegant.Ui.ControlImage[] {
            new Elegant.Ui.ControlImage("Default", Resources.Attach),
            new Elegant.Ui.ControlImage("Normal", Resources.Attach)});
            this.attachFile.TabIndex = 4;
            this.attachFile.Text = "Attach";
            this.attachFile.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.attachFile.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.attachFile.Click += new System.EventHandler(this.AttachFileClick);
            // 
            // toBox
            // 
            this.toBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.toBox.Id = "c68d8852-f1f6-4bbe-b591-f8a34e72c081";
            this.toBox.InformativenessMaximumLevel = "Elegant.Ui.TextBoxInformativenessLevel:TextBoxWithLabel";
            this.toBox.InformativenessMinimumLevel = "Elegant.Ui.TextBoxInformativenessLevel:TextBoxWithLabel";
            this.toBox.LabelAreaWidthTemplate = "Message: ";
            this.toBox.LabelText = "To: ";
            this.toBox.Location = new System.Drawing.Point(25, 21);
            this.toBox.Name = "toBox";
            this.toBox.ReadOnly = true;
            this.toBox.Size = new System.Drawing.Size(452, 24);
            this.toBox.TabIndex = 100;
            this.toBox.Text = "support@pdftools.example - TeltaDex Support";
            this.toBox.TextEditorWidth = 276;
            // 
            // nameBox
            // 
            this.nameBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.nameBox.BannerText = "Your name goes here";
            this.nameBox.Id = "0ed46471-ff79-4cb9-8be3-b2a349db007e";
            this.nameBox.InformativenessMaximumLevel = "Elegant.Ui.TextBoxInformativenessLevel:TextBoxWithLabel";
            this.nameBox.InformativenessMinimumLevel = "Elegant.Ui.TextBoxInformativenessLevel:TextBoxWithLabel";
            this.nameBox.LabelAreaWidthTemplate = "Message: ";
            this.nameBox.LabelText = "Name: ";
            this.nameBox.Location = new System.Drawing.Point(25, 77);
            this.nameBox.Name = "nameBox";
            this.nameBox.Size = new System.Drawing.Size(452, 24);
            this.nameBox.TabIndex = 1;
            this.nameBox.TextEditorWidth = 276;
            this.nameBox.TextChanged += new System.EventHandler(this.FromBoxTextChanged);
            // 
            // emailBox
            // 
            this.emailBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.emailBox.BannerText = "Your Email Address";
            this.emailBox.Id = "69e9face-bad7-4010-907c-3015f823c7ef";
            this.emailBox.InformativenessMaximumLevel = "Elegant.Ui.TextBoxInformativenessLevel:TextBoxWithLabel";
            this.emailBox.InformativenessMinimumLevel = "Elegant.Ui.TextBoxInformativenessLevel:TextBoxWithLabel";
            this.emailBox.LabelAreaWidthTemplate = "Message: ";
            this.emailBox.LabelText = "EMail: ";
            this.emailBox.Location = new System.Drawing.Point(25, 135);
            this.emailBox.Name = "emailBox";
            this.emailBox.Size = new System.Drawing.Size(452, 24);
            this.emailBox.TabIndex = 2;
            this.emailBox.TextEditorWidth = 276;
            this.emailBox.TextChanged += new System.EventHandler(this.EmailBoxTextChanged);
            // 
            // messageBox
            // 
            this.messageBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.messageBox.BannerText = "A thought or bug report";
            this.messageBox.Id = "c6c6dfde-cf2e-46f5-8f7e-ccd194bae0ab";
            this.messageBox.InformativenessMaximumLevel = "Elegant.Ui.TextBoxInformativenessLevel:TextBoxWithLabel";
            this.messageBox.InformativenessMinimumLevel = "Elegant.Ui.TextBoxInformativenessLevel:TextBoxWithLabel";
            this.messageBox.LabelAreaWidthTemplate = "Message: ";
            this.messageBox.LabelText = "Message: ";
            this.messageBox.Location = new System.Drawing.Point(25, 192);
            this.messageBox.Multiline = true;
            this.messageBox.Name = "messageBox";
            this.messageBox.Size = new System.Drawing.Size(581, 133);
            this.messageBox.TabIndex = 3;
            this.messageBox.TextEditorWidth = 510;
            this.messageBox.TextChanged += new System.EventHandler(this.MessageBoxTextChanged);
            // 
            // FeedbackWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(731, 333);
            this.Controls.Add(this.messageBox);
            this.Controls.Add(this.emailBox);
            this.Controls.Add(this.nameBox);
            this.Controls.Add(this.toBox);
            this.Controls.Add(this.sendFeedback);
            this.Controls.Add(this.attachFile);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FeedbackWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Tell us what you think";
            this.Shown += new System.EventHandler(this.FeedbackWindowShown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private Elegant.Ui.Button sendFeedback;
        private Elegant.Ui.Button attachFile;
        private Elegant.Ui.TextBox toBox;
        private Elegant.Ui.TextBox nameBox;
        private Elegant.Ui.TextBox emailBox;
        private Elegant.Ui.TextBox messageBox;

        #endregion

        private string UserName
        {
            get { return nameBox.Text; }
        }

        private string Email
        {
            get { return emailBox.Text; }
        }

        private string Message
        {
            get { return messageBox.Text; }
        }

        private string AttachedFilePath { get; set; }
    }
}
