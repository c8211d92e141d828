namespace OrgChartInstaller {
    partial class InstallProcessControl {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallProcessControl));
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.errorDetailsTextBox = new System.Windows.Forms.TextBox();
            this.errorPictureBox = new System.Windows.Forms.PictureBox();
            this.ServiceresetMessage = new System.Windows.Forms.Label();
            this.tableLayoutPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.progressBar, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.descriptionLabel, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.panel1, 0, 3);
            this.tableLayoutPanel.Controls.Add(this.ServiceresetMessage, 0, 0);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(10, 10);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 4;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(556, 325);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBar.Location = new System.Drawing.Point(3, 105);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(550, 24);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 0;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.descriptionLabel.Location = new System.Drawing.Point(3, 132);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(550, 40);
            this.descriptionLabel.TabIndex = 1;
            this.descriptionLabel.Text = "Working...";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.errorDetailsTextBox);
            this.panel1.Controls.Add(this.errorPictureBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 175);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(550, 147);
            this.panel1.TabIndex = 3;
            // 
            // errorDetailsTextBox
            // 
            this.errorDetailsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.errorDetailsTextBox.BackColor = System.Drawing.Color.White;
            this.errorDetailsTextBox.ForeColor = System.Drawing.Color.Red;
            this.errorDetailsTextBox.Location = new System.Drawing.Point(82, 0);
            this.errorDetailsTextBox.Multiline = true;
            this.errorDetailsTextBox.Name = "errorDetailsTextBox";
            this.errorDetailsTextBox.ReadOnly = true;
            this.errorDetailsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.errorDetailsTextBox.Size = new System.Drawing.Size(465, 137);
            this.errorDetailsTextBox.TabIndex = 3;
            // 
            // errorPictureBox
            // 
            this.errorPictureBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("errorPictureBox.BackgroundImage")));
            this.errorPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.errorPictureBox.Location = new System.Drawing.Point(3, 0);
            this.errorPictureBox.Name = "errorPictureBox";
            this.errorPictureBox.Size = new System.Drawing.Size(73, 70);
            this.errorPictureBox.TabIndex = 2;
            this.errorPictureBox.TabStop = false;
            // 
            // ServiceresetMessage
            // 
            this.ServiceresetMessage.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.ServiceresetMessage.AutoSize = true;
            this.ServiceresetMessage.Location = new System.Drawing.Point(260, 44);
            this.ServiceresetMessage.Name = "ServiceresetMessage";
            this.ServiceresetMessage.Size = new System.Drawing.Size(35, 13);
            this.ServiceresetMessage.TabIndex = 4;
            this.ServiceresetMessage.Text = "The setup wizard was unable to restart  the Windows SharePoint Timer Service on one or more servers. Please manually restart the Windows SharePoint Timer Service on all servers to complete the installation.";
            this.ServiceresetMessage.Visible = false;
            // 
            // InstallProcessControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "InstallProcessControl";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.Size = new System.Drawing.Size(576, 345);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorPictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.PictureBox errorPictureBox;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox errorDetailsTextBox;
        private System.Windows.Forms.Label ServiceresetMessage;
    }
}
