namespace Code_check_SSL
{
    partial class Form1
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            btnExit = new Button();
            btnCheck = new Button();
            txtDomain = new TextBox();
            lblDomain = new Label();
            txtResult = new RichTextBox();
            btnCopy = new Button();
            btnAbout = new Button();
            SuspendLayout();
            // 
            // btnExit
            // 
            btnExit.Location = new Point(820, 37);
            btnExit.Margin = new Padding(4, 3, 4, 3);
            btnExit.Name = "btnExit";
            btnExit.Size = new Size(82, 37);
            btnExit.TabIndex = 6;
            btnExit.Text = "Exit";
            btnExit.UseVisualStyleBackColor = true;
            btnExit.Click += btnExit_Click;
            // 
            // btnCheck
            // 
            btnCheck.Location = new Point(426, 37);
            btnCheck.Margin = new Padding(4, 3, 4, 3);
            btnCheck.Name = "btnCheck";
            btnCheck.Size = new Size(104, 37);
            btnCheck.TabIndex = 2;
            btnCheck.Text = "Check";
            btnCheck.UseVisualStyleBackColor = true;
            btnCheck.Click += btnCheck_Click;
            // 
            // txtDomain
            // 
            txtDomain.Location = new Point(79, 45);
            txtDomain.Margin = new Padding(4, 3, 4, 3);
            txtDomain.Name = "txtDomain";
            txtDomain.Size = new Size(339, 23);
            txtDomain.TabIndex = 1;
            txtDomain.DoubleClick += txtDomain_DoubleClick;
            // 
            // lblDomain
            // 
            lblDomain.AutoSize = true;
            lblDomain.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 238);
            lblDomain.Location = new Point(22, 49);
            lblDomain.Margin = new Padding(4, 0, 4, 0);
            lblDomain.Name = "lblDomain";
            lblDomain.Size = new Size(49, 13);
            lblDomain.TabIndex = 3;
            lblDomain.Text = "Domain";
            // 
            // txtResult
            // 
            txtResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtResult.BackColor = SystemColors.InactiveBorder;
            txtResult.Location = new Point(13, 96);
            txtResult.Margin = new Padding(4, 3, 4, 3);
            txtResult.Name = "txtResult";
            txtResult.Size = new Size(889, 411);
            txtResult.TabIndex = 3;
            txtResult.Text = "Results...";
            // 
            // btnCopy
            // 
            btnCopy.Location = new Point(537, 37);
            btnCopy.Margin = new Padding(4, 3, 4, 3);
            btnCopy.Name = "btnCopy";
            btnCopy.Size = new Size(59, 37);
            btnCopy.TabIndex = 4;
            btnCopy.Text = "Copy";
            btnCopy.UseVisualStyleBackColor = true;
            btnCopy.Click += btnCopy_Click;
            // 
            // btnAbout
            // 
            btnAbout.Location = new Point(726, 37);
            btnAbout.Margin = new Padding(4, 3, 4, 3);
            btnAbout.Name = "btnAbout";
            btnAbout.Size = new Size(88, 37);
            btnAbout.TabIndex = 5;
            btnAbout.Text = "About";
            btnAbout.UseVisualStyleBackColor = true;
            btnAbout.Click += btnAbout_Click;
            // 
            // Form1
            // 
            AcceptButton = btnCheck;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(917, 519);
            Controls.Add(btnAbout);
            Controls.Add(btnCopy);
            Controls.Add(txtResult);
            Controls.Add(lblDomain);
            Controls.Add(txtDomain);
            Controls.Add(btnCheck);
            Controls.Add(btnExit);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(4, 3, 4, 3);
            MaximizeBox = false;
            Name = "Form1";
            Text = "SSL Certificate Checker | DorteLor.com";
            Load += Form1_Load;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Button btnExit;
        private Button btnCheck;
        private TextBox txtDomain;
        private Label lblDomain;
        private RichTextBox txtResult;
        private Button btnCopy;
        private Button btnAbout;
    }
}
