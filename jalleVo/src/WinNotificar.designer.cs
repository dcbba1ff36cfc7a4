namespace jalleVo
{
    partial class WinNotificar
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
            // InitializeComponent never assigns components, so it stays null here. The three
            // timers are disposed in the BeforeClose handler, not here.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WinNotificar));
            this.wibBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // wibBrowser
            // 
            this.wibBrowser.IsWebBrowserContextMenuEnabled = false;
            this.wibBrowser.Location = new System.Drawing.Point(30, 45);
            this.wibBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.wibBrowser.Name = "wibBrowser";
            this.wibBrowser.ScrollBarsEnabled = false;
            this.wibBrowser.Size = new System.Drawing.Size(270, 190);
            this.wibBrowser.TabIndex = 0;
            // 
            // WinNotificar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(332, 266);
            this.Controls.Add(this.wibBrowser);
            this.Name = "WinNotificar";
            this.Text = "WinNotificar";
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The designer default is 270x190 at (30,45). The constructor replaces these when the
        /// static browser fields are set.
        /// </summary>
        private System.Windows.Forms.WebBrowser wibBrowser;
        public System.Drawing.Bitmap widFondo;
    }
}
