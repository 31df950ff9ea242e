namespace IxsaVik
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cmd1Install = new System.Windows.Forms.Button();
            this.cmd2Okay = new System.Windows.Forms.Button();
            this.lbl2Message = new System.Windows.Forms.Label();
            this.lbl2InstDir = new System.Windows.Forms.Label();
            this.btn2ChangeDir = new System.Windows.Forms.Button();
            this.cmdCheckDX = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cmd1Install
            // 
            this.cmd1Install.Enabled = false;
            this.cmd1Install.Location = new System.Drawing.Point(430, 274);
            this.cmd1Install.Name = "cmd1Install";
            this.cmd1Install.Size = new System.Drawing.Size(71, 23);
            this.cmd1Install.TabIndex = 0;
            this.cmd1Install.Text = "Install";
            this.cmd1Install.UseVisualStyleBackColor = true;
            this.cmd1Install.Click += new System.EventHandler(this.cmd1Install_Click);
            // 
            // cmd2Okay
            // 
            this.cmd2Okay.Location = new System.Drawing.Point(430, 245);
            this.cmd2Okay.Name = "cmd2Okay";
            this.cmd2Okay.Size = new System.Drawing.Size(71, 23);
            this.cmd2Okay.TabIndex = 1;
            this.cmd2Okay.Text = "Okay";
            this.cmd2Okay.UseVisualStyleBackColor = true;
            this.cmd2Okay.Visible = false;
            this.cmd2Okay.Click += new System.EventHandler(this.cmd2Okay_Click);
            // 
            // lbl2Message
            // 
            this.lbl2Message.AutoSize = true;
            this.lbl2Message.Location = new System.Drawing.Point(9, 9);
            this.lbl2Message.Name = "lbl2Message";
            this.lbl2Message.Size = new System.Drawing.Size(337, 52);
            this.lbl2Message.TabIndex = 2;
            this.lbl2Message.Text = "New components need to be installed.\nThese components will be installed in subdirectories of the following directory.\nPlease note that if you are running Vista or Win7 you should probably change\nthis to someplace other than Program Files.";
            this.lbl2Message.Visible = false;
            // 
            // lbl2InstDir
            // 
            this.lbl2InstDir.AutoSize = true;
            this.lbl2InstDir.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl2InstDir.Location = new System.Drawing.Point(12, 77);
            this.lbl2InstDir.Name = "lbl2InstDir";
            this.lbl2InstDir.Size = new System.Drawing.Size(11, 15);
            this.lbl2InstDir.TabIndex = 3;
            this.lbl2InstDir.Text = ".";
            this.lbl2InstDir.Visible = false;
            // 
            // btn2ChangeDir
            // 
            this.btn2ChangeDir.Location = new System.Drawing.Point(15, 116);
            this.btn2ChangeDir.Name = "btn2ChangeDir";
            this.btn2ChangeDir.Size = new System.Drawing.Size(75, 23);
            this.btn2ChangeDir.TabIndex = 4;
            this.btn2ChangeDir.Text = "Change...";
            this.btn2ChangeDir.UseVisualStyleBackColor = true;
            this.btn2ChangeDir.Visible = false;
            this.btn2ChangeDir.Click += new System.EventHandler(this.btn2ChangeDir_Click);
            // 
            // cmdCheckDX
            // 
            this.cmdCheckDX.Location = new System.Drawing.Point(430, 216);
            this.cmdCheckDX.Name = "cmdCheckDX";
            this.cmdCheckDX.Size = new System.Drawing.Size(71, 23);
            this.cmdCheckDX.TabIndex = 5;
            this.cmdCheckDX.Text = "Check Libs";
            this.cmdCheckDX.UseVisualStyleBackColor = true;
            this.cmdCheckDX.Click += new System.EventHandler(this.cmdCheckDX_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(513, 309);
            this.Controls.Add(this.cmdCheckDX);
            this.Controls.Add(this.btn2ChangeDir);
            this.Controls.Add(this.lbl2InstDir);
            this.Controls.Add(this.lbl2Message);
            this.Controls.Add(this.cmd2Okay);
            this.Controls.Add(this.cmd1Install);
            this.Name = "Form1";
            this.Text = "Bririvia Plugin Installer";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
