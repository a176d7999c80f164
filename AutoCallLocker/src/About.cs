/*
 * Builds, entirely in code, a small fixed-size dialog on the program's image background: three
 * centred text lines above an OK button, whose click ends the dialog with DialogResult.OK.
 */
namespace AutoCallLocker
{
    /// <summary>
    /// Dialog opened by the "?" on the settings screen: the title and the credit lines; OK closes
    /// it back to the settings screen.
    /// </summary>
    public class About : FormBase
    {
        private TransparentLabel lblTitle;
        private TransparentLabel lblCreator;
        private TransparentLabel lblMail;
        private System.Windows.Forms.Button btnOk;

        public About()
        {
            this.lblTitle = new AutoCallLocker.TransparentLabel();
            this.lblCreator = new AutoCallLocker.TransparentLabel();
            this.lblMail = new AutoCallLocker.TransparentLabel();
            this.btnOk = new System.Windows.Forms.Button();
            // Layout is suspended while the children are set up and resumed with false, so no
            // layout pass is forced at the end; every child has an absolute position and size.
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.lblTitle.ForeColor = System.Drawing.Color.RoyalBlue;
            // All three labels start at x 3 and are 237 wide, so with TopCenter alignment each
            // line is centred across the 240-pixel client width.
            this.lblTitle.Location = new System.Drawing.Point(3, 20);
            this.lblTitle.Size = new System.Drawing.Size(237, 23);
            this.lblTitle.Text = "AutoCallLocker";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblCreator
            // 
            this.lblCreator.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.lblCreator.ForeColor = System.Drawing.Color.RoyalBlue;
            this.lblCreator.Location = new System.Drawing.Point(3, 60);
            this.lblCreator.Size = new System.Drawing.Size(237, 20);
            this.lblCreator.Text = "Created by Sam Writer";
            this.lblCreator.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblMail
            // 
            this.lblMail.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblMail.ForeColor = System.Drawing.Color.RoyalBlue;
            this.lblMail.Location = new System.Drawing.Point(3, 80);
            this.lblMail.Size = new System.Drawing.Size(237, 15);
            this.lblMail.Text = "sam.writer@mail.example";
            this.lblMail.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnOk
            // 
            this.btnOk.BackColor = System.Drawing.Color.DarkGray;
            // Setting DialogResult makes a click close the dialog when it is shown modally, with
            // OK as the result the caller sees, so no Click handler is needed.
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            // 82 + 77 = 159, leaving 82 and 81 pixels on either side, so the button sits centred
            // in the 240-pixel width.
            this.btnOk.Location = new System.Drawing.Point(82, 120);
            this.btnOk.Size = new System.Drawing.Size(77, 22);
            this.btnOk.Text = "OK";
            // 
            // About
            // 
            this.AcceptButton = this.btnOk;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(240, 160);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblCreator);
            this.Controls.Add(this.lblMail);
            this.Controls.Add(this.btnOk);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Text = "About";
            this.ResumeLayout(false);
        }
    }
}
