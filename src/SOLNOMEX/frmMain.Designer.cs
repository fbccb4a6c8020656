namespace SOLNOMEX
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this.lblPort = new System.Windows.Forms.Label();
            this.cmbPort = new System.Windows.Forms.ComboBox();
            this.btnDSP_Program = new System.Windows.Forms.Button();
            this.btnMACRO_Program = new System.Windows.Forms.Button();
            this.btnMachineGuard = new System.Windows.Forms.Button();
            this.btnMACRO_GetFile = new System.Windows.Forms.Button();
            this.btnMachineGuard_GetFile = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.tmrProgress = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(12, 15);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(29, 13);
            this.lblPort.TabIndex = 0;
            this.lblPort.Text = "Port:";
            // 
            // cmbPort
            // 
            this.cmbPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPort.Location = new System.Drawing.Point(12, 35);
            this.cmbPort.Name = "cmbPort";
            this.cmbPort.Size = new System.Drawing.Size(260, 21);
            this.cmbPort.TabIndex = 1;
            this.cmbPort.SelectedIndexChanged += new System.EventHandler(this.cmbPort_SelectedIndexChanged);
            this.cmbPort.SelectionChangeCommitted += new System.EventHandler(this.cmbPort_SelectionChangeCommitted);
            // 
            // btnDSP_Program
            // 
            this.btnDSP_Program.Location = new System.Drawing.Point(12, 70);
            this.btnDSP_Program.Name = "btnDSP_Program";
            this.btnDSP_Program.Size = new System.Drawing.Size(260, 23);
            this.btnDSP_Program.TabIndex = 2;
            this.btnDSP_Program.Text = "Program DSP";
            // 
            // btnMACRO_Program
            // 
            this.btnMACRO_Program.Location = new System.Drawing.Point(12, 99);
            this.btnMACRO_Program.Name = "btnMACRO_Program";
            this.btnMACRO_Program.Size = new System.Drawing.Size(260, 23);
            this.btnMACRO_Program.TabIndex = 3;
            this.btnMACRO_Program.Text = "Program Measuring Settings file";
            // 
            // btnMachineGuard
            // 
            this.btnMachineGuard.Location = new System.Drawing.Point(12, 128);
            this.btnMachineGuard.Name = "btnMachineGuard";
            this.btnMachineGuard.Size = new System.Drawing.Size(260, 23);
            this.btnMachineGuard.TabIndex = 4;
            this.btnMachineGuard.Text = "Program MachineGuard file";
            // 
            // btnMACRO_GetFile
            // 
            this.btnMACRO_GetFile.Location = new System.Drawing.Point(12, 157);
            this.btnMACRO_GetFile.Name = "btnMACRO_GetFile";
            this.btnMACRO_GetFile.Size = new System.Drawing.Size(260, 23);
            this.btnMACRO_GetFile.TabIndex = 5;
            this.btnMACRO_GetFile.Text = "Read Measuring Settings file";
            // 
            // btnMachineGuard_GetFile
            // 
            this.btnMachineGuard_GetFile.Location = new System.Drawing.Point(12, 186);
            this.btnMachineGuard_GetFile.Name = "btnMachineGuard_GetFile";
            this.btnMachineGuard_GetFile.Size = new System.Drawing.Size(260, 23);
            this.btnMachineGuard_GetFile.TabIndex = 6;
            this.btnMachineGuard_GetFile.Text = "Read MachineGuard file";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 222);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(260, 23);
            this.progressBar.TabIndex = 7;
            // 
            // tmrProgress
            // 
            this.tmrProgress.Enabled = true;
            this.tmrProgress.Tick += new System.EventHandler(this.tmrProgress_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.cmbPort);
            this.Controls.Add(this.btnDSP_Program);
            this.Controls.Add(this.btnMACRO_Program);
            this.Controls.Add(this.btnMachineGuard);
            this.Controls.Add(this.btnMACRO_GetFile);
            this.Controls.Add(this.btnMachineGuard_GetFile);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.Text = "SOLNOMEX";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.ComboBox cmbPort;
        private System.Windows.Forms.Button btnDSP_Program;
        private System.Windows.Forms.Button btnMACRO_Program;
        private System.Windows.Forms.Button btnMachineGuard;
        private System.Windows.Forms.Button btnMACRO_GetFile;
        private System.Windows.Forms.Button btnMachineGuard_GetFile;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Timer tmrProgress;
    }
}
