namespace SimpleIPS
{
    partial class DynamicDataForm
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
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbAutoGenerate = new System.Windows.Forms.CheckBox();
            this.spinStartValue = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.cbAutoIncrement = new System.Windows.Forms.CheckBox();
            this.cbStxEtxWrap = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinStartValue)).BeginInit();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.AcceptsReturn = true;
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.Location = new System.Drawing.Point(2, 3);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(274, 157);
            this.textBox1.TabIndex = 0;
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(103, 166);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(197, 166);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbStxEtxWrap);
            this.groupBox1.Controls.Add(this.cbAutoGenerate);
            this.groupBox1.Controls.Add(this.spinStartValue);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cbAutoIncrement);
            this.groupBox1.Location = new System.Drawing.Point(282, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(187, 157);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Advanced";
            // 
            // cbAutoGenerate
            // 
            this.cbAutoGenerate.AutoSize = true;
            this.cbAutoGenerate.Location = new System.Drawing.Point(7, 68);
            this.cbAutoGenerate.Name = "cbAutoGenerate";
            this.cbAutoGenerate.Size = new System.Drawing.Size(95, 17);
            this.cbAutoGenerate.TabIndex = 3;
            this.cbAutoGenerate.Text = "Auto Generate";
            this.cbAutoGenerate.UseVisualStyleBackColor = true;
            // 
            // spinStartValue
            // 
            this.spinStartValue.Location = new System.Drawing.Point(101, 42);
            this.spinStartValue.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.spinStartValue.Name = "spinStartValue";
            this.spinStartValue.Size = new System.Drawing.Size(57, 20);
            this.spinStartValue.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(30, 44);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Staring with:";
            // 
            // cbAutoIncrement
            // 
            this.cbAutoIncrement.AutoSize = true;
            this.cbAutoIncrement.Location = new System.Drawing.Point(7, 20);
            this.cbAutoIncrement.Name = "cbAutoIncrement";
            this.cbAutoIncrement.Size = new System.Drawing.Size(138, 17);
            this.cbAutoIncrement.TabIndex = 0;
            this.cbAutoIncrement.Text = "Append Auto Increment";
            this.cbAutoIncrement.UseVisualStyleBackColor = true;
            this.cbAutoIncrement.CheckedChanged += new System.EventHandler(this.cbAutoIncrement_CheckedChanged);
            // 
            // cbStxEtxWrap
            // 
            this.cbStxEtxWrap.AutoSize = true;
            this.cbStxEtxWrap.Location = new System.Drawing.Point(7, 91);
            this.cbStxEtxWrap.Name = "cbStxEtxWrap";
            this.cbStxEtxWrap.Size = new System.Drawing.Size(113, 17);
            this.cbStxEtxWrap.TabIndex = 4;
            this.cbStxEtxWrap.Text = "Wrap in STX/ETX";
            this.cbStxEtxWrap.UseVisualStyleBackColor = true;
            // 
            // DynamicDataForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(475, 192);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.textBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "DynamicDataForm";
            this.Text = "Dynamic Data Entry Form";
            this.Load += new System.EventHandler(this.DynamicDataForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinStartValue)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.NumericUpDown spinStartValue;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox cbAutoIncrement;
        private System.Windows.Forms.CheckBox cbAutoGenerate;
        private System.Windows.Forms.CheckBox cbStxEtxWrap;

    }
}
