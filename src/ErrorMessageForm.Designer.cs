using System;
using System.Windows.Forms;

namespace TeltaDex
{
    public class ErrorMessageForm : System.Windows.Forms.Form
    {  
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ErrorMessageForm(string errorMessage)
        {
            InitializeComponent();
            errorMessageBox.Text = errorMessage;
        }

        private void CloseButtonClick(object sender, EventArgs e)
        {
            Close();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.errorMessageBox = new System.Windows.Forms.RichTextBox();
            this.closeButton = new Elegant.Ui.Button();
            this.SuspendLayout();
            // 
            // errorMessageBox
            // 
            this.errorMessageBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.errorMessageBox.Font = new System.Drawing.Font("Arial Narrow", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.errorMessageBox.Location = new System.Drawing.Point(1, 0);
            this.errorMessageBox.Margin = new System.Windows.Forms.Padding(4);
            this.errorMessageBox.Name = "errorMessageBox";
            this.errorMessageBox.Size = new System.Drawing.Size(677, 118);
            this.errorMessageBox.TabIndex = 1;
            this.errorMessageBox.Text = "";
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Id = "f0ff9ee2-cba6-4d2f-82d3-8b98d42d115a";
            this.closeButton.Location = new System.Drawing.Point(559, 127);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(121, 28);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Close";
            this.closeButton.Click += new EventHandler(CloseButtonClick);
            // 
            // ErrorMessageForm
            // 
            this.AcceptButton = closeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(681, 162);
            this.Controls.Add(closeButton);
            this.Controls.Add(this.errorMessageBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("TeltaDex")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ErrorMessageForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Error";
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.RichTextBox errorMessageBox;
        private Elegant.Ui.Button closeButton;
    }
}
