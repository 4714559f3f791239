namespace VideoLib.OpenGL
{
    partial class StereoVideoControl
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // StereoVideoControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "NewStereoVideoControl";
            this.Load += new System.EventHandler(this.StereoVideoControl_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.StereoVideoControl_Paint);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
