namespace AutoCallLocker
{
    partial class Logging
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtAccelStatus;
        private System.Windows.Forms.TextBox txtSensor;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnClr;
        private System.Windows.Forms.TextBox txtDebug;
        private System.Windows.Forms.Label label3;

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

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.label2 = new System.Windows.Forms.Label();
            this.txtAccelStatus = new System.Windows.Forms.TextBox();
            this.txtSensor = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClr = new System.Windows.Forms.Button();
            this.txtDebug = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(0, 107);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(233, 23);
            this.label2.Text = "Accellerator:";
            // 
            // txtAccelStatus
            // 
            this.txtAccelStatus.AcceptsReturn = true;
            this.txtAccelStatus.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.txtAccelStatus.Location = new System.Drawing.Point(3, 130);
            this.txtAccelStatus.Multiline = true;
            this.txtAccelStatus.Name = "txtAccelStatus";
            this.txtAccelStatus.Size = new System.Drawing.Size(237, 41);
            this.txtAccelStatus.TabIndex = 11;
            // 
            // txtSensor
            // 
            this.txtSensor.AcceptsReturn = true;
            this.txtSensor.Location = new System.Drawing.Point(3, 49);
            this.txtSensor.Multiline = true;
            this.txtSensor.Name = "txtSensor";
            this.txtSensor.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtSensor.Size = new System.Drawing.Size(240, 55);
            this.txtSensor.TabIndex = 10;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(2, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(234, 20);
            this.label1.Text = "LightSensor :";
            // 
            // btnClr
            // 
            this.btnClr.Location = new System.Drawing.Point(0, 3);
            this.btnClr.Name = "btnClr";
            this.btnClr.Size = new System.Drawing.Size(72, 20);
            this.btnClr.TabIndex = 13;
            this.btnClr.Text = "Clear";
            this.btnClr.Click += new System.EventHandler(this.btnClr_Click);
            // 
            // txtDebug
            // 
            this.txtDebug.AcceptsReturn = true;
            this.txtDebug.Location = new System.Drawing.Point(3, 197);
            this.txtDebug.Multiline = true;
            this.txtDebug.Name = "txtDebug";
            this.txtDebug.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDebug.Size = new System.Drawing.Size(240, 55);
            this.txtDebug.TabIndex = 17;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(2, 174);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(234, 20);
            this.label3.Text = "Debug :";
            // 
            // Logging
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.txtDebug);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnClr);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtAccelStatus);
            this.Controls.Add(this.txtSensor);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "Logging";
            this.Text = "Logging";
            this.ResumeLayout(false);
        }
    }
}
