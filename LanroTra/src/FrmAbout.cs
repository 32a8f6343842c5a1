/*
 * Shows an about dialog whose labels start as "---" placeholders and are then filled from
 * AboutInfo. The build time is taken from the running executable's PE header.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LanroTra
{
    public class FrmAbout : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.GroupBox GroupboxVersion;
        internal System.Windows.Forms.Label lblRegistered;
        internal System.Windows.Forms.Label Label20;
        internal System.Windows.Forms.Label lblBuildDate;
        internal System.Windows.Forms.Label Label19;
        internal System.Windows.Forms.TextBox TextBoxDescription;
        internal System.Windows.Forms.LinkLabel LinkLabel1;
        internal System.Windows.Forms.Label Info;
        internal System.Windows.Forms.Label lblVersion;
        internal System.Windows.Forms.Label Label29;
        internal System.Windows.Forms.Label lblCopyright;
        internal System.Windows.Forms.Label Label27;
        internal System.Windows.Forms.Label lblCompany;
        internal System.Windows.Forms.Label lbldescCompany;
        internal System.Windows.Forms.Label lbldesc;
        internal System.Windows.Forms.Label lblProductname;
        internal System.Windows.Forms.Label Label18;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnclose;

        /// <summary>
        /// Disposes the designer component container along with the form when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.GroupboxVersion = new System.Windows.Forms.GroupBox();
            this.lblRegistered = new System.Windows.Forms.Label();
            this.Label20 = new System.Windows.Forms.Label();
            this.lblBuildDate = new System.Windows.Forms.Label();
            this.Label19 = new System.Windows.Forms.Label();
            this.TextBoxDescription = new System.Windows.Forms.TextBox();
            this.LinkLabel1 = new System.Windows.Forms.LinkLabel();
            this.Info = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.Label29 = new System.Windows.Forms.Label();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.Label27 = new System.Windows.Forms.Label();
            this.lblCompany = new System.Windows.Forms.Label();
            this.lbldescCompany = new System.Windows.Forms.Label();
            this.lbldesc = new System.Windows.Forms.Label();
            this.lblProductname = new System.Windows.Forms.Label();
            this.Label18 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnclose = new System.Windows.Forms.Button();
            this.GroupboxVersion.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // GroupboxVersion
            // 
            this.GroupboxVersion.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.GroupboxVersion.Controls.Add(this.lblRegistered);
            this.GroupboxVersion.Controls.Add(this.Label20);
            this.GroupboxVersion.Controls.Add(this.lblBuildDate);
            this.GroupboxVersion.Controls.Add(this.Label19);
            this.GroupboxVersion.Controls.Add(this.TextBoxDescription);
            this.GroupboxVersion.Controls.Add(this.LinkLabel1);
            this.GroupboxVersion.Controls.Add(this.Info);
            this.GroupboxVersion.Controls.Add(this.lblVersion);
            this.GroupboxVersion.Controls.Add(this.Label29);
            this.GroupboxVersion.Controls.Add(this.lblCopyright);
            this.GroupboxVersion.Controls.Add(this.Label27);
            this.GroupboxVersion.Controls.Add(this.lblCompany);
            this.GroupboxVersion.Controls.Add(this.lbldescCompany);
            this.GroupboxVersion.Controls.Add(this.lbldesc);
            this.GroupboxVersion.Controls.Add(this.lblProductname);
            this.GroupboxVersion.Controls.Add(this.Label18);
            this.GroupboxVersion.Location = new System.Drawing.Point(12, 21);
            this.GroupboxVersion.Name = "GroupboxVersion";
            this.GroupboxVersion.Size = new System.Drawing.Size(371, 286);
            this.GroupboxVersion.TabIndex = 1;
            this.GroupboxVersion.TabStop = false;
            this.GroupboxVersion.Text = "Info about ESSaver PUE";
            // 
            // lblRegistered
            // 
            this.lblRegistered.AutoSize = true;
            this.lblRegistered.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRegistered.ForeColor = System.Drawing.Color.Lime;
            this.lblRegistered.Location = new System.Drawing.Point(110, 161);
            this.lblRegistered.Name = "lblRegistered";
            this.lblRegistered.Size = new System.Drawing.Size(19, 13);
            this.lblRegistered.TabIndex = 16;
            this.lblRegistered.Text = "---";
            // 
            // Label20
            // 
            this.Label20.AutoSize = true;
            this.Label20.Location = new System.Drawing.Point(22, 161);
            this.Label20.Name = "Label20";
            this.Label20.Size = new System.Drawing.Size(63, 13);
            this.Label20.TabIndex = 15;
            this.Label20.Text = "Registration";
            // 
            // lblBuildDate
            // 
            this.lblBuildDate.AutoSize = true;
            this.lblBuildDate.Location = new System.Drawing.Point(110, 138);
            this.lblBuildDate.Name = "lblBuildDate";
            this.lblBuildDate.Size = new System.Drawing.Size(16, 13);
            this.lblBuildDate.TabIndex = 14;
            this.lblBuildDate.Text = "---";
            // 
            // Label19
            // 
            this.Label19.AutoSize = true;
            this.Label19.Location = new System.Drawing.Point(22, 138);
            this.Label19.Name = "Label19";
            this.Label19.Size = new System.Drawing.Size(54, 13);
            this.Label19.TabIndex = 13;
            this.Label19.Text = "Build date";
            // 
            // TextBoxDescription
            // 
            this.TextBoxDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.TextBoxDescription.Location = new System.Drawing.Point(113, 205);
            this.TextBoxDescription.Multiline = true;
            this.TextBoxDescription.Name = "TextBoxDescription";
            this.TextBoxDescription.Size = new System.Drawing.Size(239, 53);
            this.TextBoxDescription.TabIndex = 12;
            this.TextBoxDescription.Text = "---";
            // 
            // LinkLabel1
            // 
            this.LinkLabel1.AutoSize = true;
            this.LinkLabel1.Location = new System.Drawing.Point(110, 184);
            this.LinkLabel1.Name = "LinkLabel1";
            this.LinkLabel1.Size = new System.Drawing.Size(177, 13);
            this.LinkLabel1.TabIndex = 11;
            this.LinkLabel1.TabStop = true;
            this.LinkLabel1.Text = "support@vendor.example";
            // 
            // Info
            // 
            this.Info.AutoSize = true;
            this.Info.Location = new System.Drawing.Point(22, 184);
            this.Info.Name = "Info";
            this.Info.Size = new System.Drawing.Size(44, 13);
            this.Info.TabIndex = 10;
            this.Info.Text = "Get info";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(110, 66);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(16, 13);
            this.lblVersion.TabIndex = 9;
            this.lblVersion.Text = "---";
            // 
            // Label29
            // 
            this.Label29.AutoSize = true;
            this.Label29.Location = new System.Drawing.Point(22, 66);
            this.Label29.Name = "Label29";
            this.Label29.Size = new System.Drawing.Size(42, 13);
            this.Label29.TabIndex = 8;
            this.Label29.Text = "Version";
            // 
            // lblCopyright
            // 
            this.lblCopyright.AutoSize = true;
            this.lblCopyright.Location = new System.Drawing.Point(110, 90);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(16, 13);
            this.lblCopyright.TabIndex = 7;
            this.lblCopyright.Text = "---";
            // 
            // Label27
            // 
            this.Label27.AutoSize = true;
            this.Label27.Location = new System.Drawing.Point(22, 90);
            this.Label27.Name = "Label27";
            this.Label27.Size = new System.Drawing.Size(51, 13);
            this.Label27.TabIndex = 6;
            this.Label27.Text = "Copyright";
            // 
            // lblCompany
            // 
            this.lblCompany.AutoSize = true;
            this.lblCompany.Location = new System.Drawing.Point(110, 114);
            this.lblCompany.Name = "lblCompany";
            this.lblCompany.Size = new System.Drawing.Size(16, 13);
            this.lblCompany.TabIndex = 5;
            this.lblCompany.Text = "---";
            // 
            // lbldescCompany
            // 
            this.lbldescCompany.AutoSize = true;
            this.lbldescCompany.Location = new System.Drawing.Point(22, 114);
            this.lbldescCompany.Name = "lbldescCompany";
            this.lbldescCompany.Size = new System.Drawing.Size(51, 13);
            this.lbldescCompany.TabIndex = 4;
            this.lbldescCompany.Text = "Company";
            // 
            // lbldesc
            // 
            this.lbldesc.AutoSize = true;
            this.lbldesc.Location = new System.Drawing.Point(22, 208);
            this.lbldesc.Name = "lbldesc";
            this.lbldesc.Size = new System.Drawing.Size(60, 13);
            this.lbldesc.TabIndex = 2;
            this.lbldesc.Text = "Description";
            // 
            // lblProductname
            // 
            this.lblProductname.AutoSize = true;
            this.lblProductname.Location = new System.Drawing.Point(110, 44);
            this.lblProductname.Name = "lblProductname";
            this.lblProductname.Size = new System.Drawing.Size(16, 13);
            this.lblProductname.TabIndex = 1;
            this.lblProductname.Text = "---";
            // 
            // Label18
            // 
            this.Label18.AutoSize = true;
            this.Label18.Location = new System.Drawing.Point(22, 44);
            this.Label18.Name = "Label18";
            this.Label18.Size = new System.Drawing.Size(73, 13);
            this.Label18.TabIndex = 0;
            this.Label18.Text = "Product name";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnclose);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 336);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(395, 45);
            this.panel1.TabIndex = 2;
            // 
            // btnclose
            // 
            this.btnclose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnclose.Location = new System.Drawing.Point(274, 10);
            this.btnclose.Name = "btnclose";
            this.btnclose.Size = new System.Drawing.Size(75, 23);
            this.btnclose.TabIndex = 0;
            this.btnclose.Text = "Close";
            this.btnclose.UseVisualStyleBackColor = true;
            this.btnclose.Click += new System.EventHandler(this.btnclose_Click);
            // 
            // FrmAbout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(395, 381);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.GroupboxVersion);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FrmAbout";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Info about ESSaver PUE";
            this.GroupboxVersion.ResumeLayout(false);
            this.GroupboxVersion.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public FrmAbout()
        {
            // Must run before LoadAboutInfo, because the labels that method fills are created here
            // and are null until then.
            InitializeComponent();
            LoadAboutInfo();
        }

        private void btnclose_Click(object sender, EventArgs e)
        {
        }


        private void LoadAboutInfo()
        {
            AboutInfo ai = new AboutInfo();
            lblCompany.Text = ai.AssemblyCompany;
            TextBoxDescription.Text = ai.AssemblyDescription;
            lblCopyright.Text = ai.AssemblyCopyright;
            lblProductname.Text = ai.AssemblyProduct;
            lblVersion.Text = ai.AssemblyVersion;
            // Application.ExecutablePath names the host executable, so this build date belongs to
            // it rather than to the executing assembly when the two differ. The "f" format gives a
            // long date plus a short time.
            lblBuildDate.Text = ai.RetrieveLinkerTimestamp(Application.ExecutablePath).ToString("f");
        }
    }
}
