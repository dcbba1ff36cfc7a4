namespace jalleVo
{
    partial class WinIdioma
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WinIdioma));
            this.labTexto = new System.Windows.Forms.Label();
            this.picBoton = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picBoton)).BeginInit();
            this.SuspendLayout();
            // 
            // labTexto
            // 
            this.labTexto.BackColor = System.Drawing.Color.Transparent;
            this.labTexto.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.labTexto.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(99)))), ((int)(((byte)(99)))), ((int)(((byte)(99)))));
            this.labTexto.Location = new System.Drawing.Point(50, 33);
            this.labTexto.Name = "labTexto";
            this.labTexto.Size = new System.Drawing.Size(231, 73);
            this.labTexto.TabIndex = 0;
            this.labTexto.Text = "Cambio de idioma";
            this.labTexto.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // picBoton
            // 
            this.picBoton.BackColor = System.Drawing.Color.White;
            this.picBoton.Location = new System.Drawing.Point(123, 114);
            this.picBoton.Name = "picBoton";
            this.picBoton.Size = new System.Drawing.Size(95, 34);
            this.picBoton.TabIndex = 1;
            this.picBoton.TabStop = false;
            this.picBoton.Click += new System.EventHandler(this.picBoton_Click);
            // 
            // WinIdioma
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(330, 182);
            this.Controls.Add(this.picBoton);
            this.Controls.Add(this.labTexto);
            this.Name = "WinIdioma";
            this.Text = "ºº";
            ((System.ComponentModel.ISupportInitialize)(this.picBoton)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labTexto;
        private System.Windows.Forms.PictureBox picBoton;
    }
}
