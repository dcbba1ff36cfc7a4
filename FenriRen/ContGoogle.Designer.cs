using System.Drawing;
using System.Windows.Forms;

namespace FenriRen
{
    partial class ContGoogle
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Imagen = new System.Windows.Forms.PictureBox();
            this.labTitle = new System.Windows.Forms.Label();
            this.labDescrip = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.Imagen)).BeginInit();
            this.SuspendLayout();
            // 
            // Imagen
            // 
            this.Imagen.Location = new System.Drawing.Point(10, 12);
            this.Imagen.Name = "Imagen";
            this.Imagen.Size = new System.Drawing.Size(100, 74);
            this.Imagen.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Imagen.TabIndex = 0;
            this.Imagen.TabStop = false;
            // 
            // labTitle
            // 
            this.labTitle.Font = new System.Drawing.Font("Arial", 12F, FontStyle.Bold, GraphicsUnit.Pixel);
            this.labTitle.ForeColor = Color.FromArgb(0x00, 0x33, 0xCC);
            this.labTitle.Location = new System.Drawing.Point(120, 10);
            this.labTitle.Name = "labTitle";
            this.labTitle.Size = new System.Drawing.Size(256, 18);
            this.labTitle.TabIndex = 2;
            this.labTitle.Text = "label1";
            // 
            // labDescrip
            // 
            this.labDescrip.Font = new System.Drawing.Font("Arial", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.labDescrip.ForeColor = Color.FromArgb(0x66, 0x66, 0x66);
            this.labDescrip.Location = new System.Drawing.Point(120, 27);
            this.labDescrip.Name = "labDescrip";
            this.labDescrip.Size = new System.Drawing.Size(253, 54);
            this.labDescrip.TabIndex = 3;
            this.labDescrip.Text = "des";
            // 
            // ContGoogle
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.labDescrip);
            this.Controls.Add(this.labTitle);
            this.Controls.Add(this.Imagen);
            this.Name = "ContGoogle";
            this.Size = new System.Drawing.Size(386, 100);
            ((System.ComponentModel.ISupportInitialize)(this.Imagen)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private PictureBox Imagen;
        private Label labTitle;
        private Label labDescrip;
    }
}
