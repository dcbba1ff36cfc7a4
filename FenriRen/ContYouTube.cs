/*
 * Shows one video search result as a clickable card: thumbnail, title and description, length as
 * minutes and seconds, a Spanish or English rating count, and a small bar for the average rating.
 * The constructor builds the child controls and fills them from the video. Load then draws the
 * rating bar and sends clicks from every direct child to one handler. A click closes whatever
 * player Global.objWidgetVideo holds and opens a VideoPlayer for the Id in Tag, either where the
 * old player was or beside the parent. Its Disposed handler clears that global again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static FenriRen.VideosYouTube;
using zenriVia;


namespace FenriRen
{
    public class ContYouTube : UserControl
    {
        private IContainer components;
        private PictureBox Imagen;
        private Label labTitulo;
        private Label labDuracion;
        private Label labDescripcion;
        private Label labValora;
        private PictureBox picBox;

        /// <summary>
        /// Kept for Load, which reads the average rating only after construction.
        /// </summary>
        private video Video;
        /// <summary>
        /// Supplies the star overlays for the rating bar. It is also the window that new players
        /// are placed beside and that is raised after a player closes.
        /// </summary>
        private Lanzador Padre;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            Imagen = new System.Windows.Forms.PictureBox();
            labTitulo = new System.Windows.Forms.Label();
            labDuracion = new System.Windows.Forms.Label();
            labDescripcion = new System.Windows.Forms.Label();
            labValora = new System.Windows.Forms.Label();
            picBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(Imagen)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(picBox)).BeginInit();
            this.SuspendLayout();
            // 
            // Imagen
            // 
            Imagen.Location = new System.Drawing.Point(10, 12);
            Imagen.Name = "Imagen";
            Imagen.Size = new System.Drawing.Size(100, 74);
            Imagen.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            Imagen.TabIndex = 0;
            Imagen.TabStop = false;
            // 
            // labTitulo
            // 
            labTitulo.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            labTitulo.ForeColor = System.Drawing.Color.FromArgb(0, 51, 204);
            labTitulo.Location = new System.Drawing.Point(118, 10);
            labTitulo.Name = "labTitulo";
            labTitulo.Size = new System.Drawing.Size(253, 18);
            labTitulo.TabIndex = 1;
            labTitulo.Text = "Title";
            // 
            // labDuracion
            // 
            labDuracion.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            labDuracion.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            labDuracion.Location = new System.Drawing.Point(119, 25);
            labDuracion.Name = "labDuracion";
            labDuracion.Size = new System.Drawing.Size(253, 15);
            labDuracion.TabIndex = 2;
            labDuracion.Text = "Length";
            // 
            // labDescripcion
            // 
            labDescripcion.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            labDescripcion.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
            labDescripcion.Location = new System.Drawing.Point(119, 41);
            labDescripcion.Name = "labDescripcion";
            labDescripcion.Size = new System.Drawing.Size(253, 29);
            labDescripcion.TabIndex = 3;
            labDescripcion.Text = "Descrip";
            // 
            // labValora
            // 
            labValora.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            labValora.ForeColor = System.Drawing.Color.FromArgb(102, 102, 102);
            labValora.Location = new System.Drawing.Point(219, 71);
            labValora.Name = "labValora";
            labValora.Size = new System.Drawing.Size(154, 15);
            labValora.TabIndex = 4;
            labValora.Text = "X valoraciones.";
            // 
            // picBox
            // 
            picBox.Location = new System.Drawing.Point(119, 69);
            picBox.Name = "picBox";
            picBox.Size = new System.Drawing.Size(72, 17);
            picBox.TabIndex = 5;
            picBox.TabStop = false;
            // 
            // ContYouTube
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(picBox);
            this.Controls.Add(labValora);
            this.Controls.Add(labDescripcion);
            this.Controls.Add(labDuracion);
            this.Controls.Add(labTitulo);
            this.Controls.Add(Imagen);
            this.Name = "ContYouTube";
            this.Size = new System.Drawing.Size(386, 100);
            ((System.ComponentModel.ISupportInitialize)(Imagen)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(picBox)).EndInit();
            this.ResumeLayout(false);

        }

        public ContYouTube(Lanzador Padre, video Video)
        {
            this.Video = Video;
            this.Padre = Padre;
            jalleVo.Util objUtil = new jalleVo.Util();

            // Creates the labels and picture boxes, so every assignment below needs it to have run
            // first.
            InitializeComponent();


            int duracion;
            duracion = Convert.ToInt32(Video.lengthseconds);
            int minutos = 0;
            int segundos = 0;
            string Smin = "00";
            string Ssec = "00";
            // With no hours field, 125 s gives "02:05" and 6000 s gives "100:00".
            minutos = duracion / 60;
            segundos = duracion % 60;
            Smin = minutos.ToString();
            Ssec = segundos.ToString();
            if (minutos < 10) Smin = "0" + Smin;
            if (segundos < 10) Ssec = "0" + Ssec;
            
            Imagen.Image = Video.image;
            labTitulo.Text = TruncaTexto.Truncar(labTitulo, Video.title);
            labDuracion.Text = Smin + ":" + Ssec;
            labDescripcion.Text = TruncaTexto.Truncar(labDescripcion, Video.description);
            // Only the exact value es gets the Spanish text. Anything else, including null, gets
            // the English one.
            if (Start.idioma == "es")
            {
                labValora.Text = Video.ratingcount + " valoraciones.";
            }
            else 
            {
                labValora.Text = Video.ratingcount + " valorations.";
            }

            // The bar is drawn at Load rather than here, so a BackColor that the owner sets after
            // construction still chooses the star overlay.
            this.Load += new EventHandler(ContYouTube_Load);

        }

        private void ContYouTube_Load(object sender, EventArgs e)
        {
            double intvotos = 0;
            try
            {
                intvotos = Convert.ToDouble(Video.ratingavg);
                // Values above 5 are treated as hundredths, so 450 becomes 4.5. A value that fails
                // to convert leaves 0 and an empty bar.
                if (intvotos > 5)
                {
                    intvotos = intvotos / 100;
                }
            }
            catch 
            {
            }
            picBox.Image = CajaEstrellasPeque(intvotos);

            // Only direct child controls get the click and cursor handlers.
            foreach (Control oButton in this.Controls)
            {
                // Without these, a click on a label or on the thumbnail would not reach
                // ContYouTube_Click. The hand cursor is set on the card itself, and its children
                // show it unless they set their own.
                oButton.Click+=new EventHandler(ContYouTube_Click);
                oButton.MouseEnter += new EventHandler(miControl_MouseEnter);
            }

            this.Click += new EventHandler(ContYouTube_Click);
        }
        private void miControl_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }
        private void ContYouTube_Click(object sender, EventArgs e)
        {
            int Id;

            Point objPoint = new Point(0, 0);
            if (Global.objWidgetVideo != null)
            {
                objPoint = Global.objWidgetVideo.Location;
                // The old window is closed before the new one is stored. Its Disposed handler
                // nulls the global and would otherwise clear the new window.
                Global.objWidgetVideo.Close();
            }
            // Tag must hold the video Id. A null Tag yields 0.
            Id = Convert.ToInt32(Tag);
            Global.objWidgetVideo = new VideoPlayer(Id, 1);
            // An X of 0 means there was no earlier player. An earlier player at X 0 is therefore
            // moved beside the parent instead.
            if (objPoint.X == 0)
            {
                Global.objWidgetVideo.Location = PosicionarLado(Padre, Global.objWidgetVideo);
            }
            else
            {
                Global.objWidgetVideo.Location = objPoint;
            }
            // Hooked on each new player, so the current one clears the global when it goes.
            Global.objWidgetVideo.Disposed += new EventHandler(objWidgetVideo_Disposed);
            Global.objWidgetVideo.Show();
        }
        private void objWidgetVideo_Disposed(object sender, EventArgs e)
        {
            Global.objWidgetVideo = null;
            // Setting TopMost on and then off raises the parent without leaving it topmost.
            Padre.zalvaTec_TopMost(true);
            Padre.zalvaTec_TopMost(false);
        }
        /// <summary>
        /// Both the launcher and the player are passed in as zalvaTec. The parameter Padre hides
        /// the field of that name, and Y always matches the parent's top.
        /// </summary>
        public Point PosicionarLado(zalvaTec Padre, zalvaTec Hijo)
        {
            Point Posicion = new Point();
            int PosX;
            int PosY = Padre.Top;

            // The child goes left of the parent only if it fits with room to spare. Otherwise it
            // goes to the right edge. Parent Left 300 and child Width 400 gives the right side.
            if (Padre.Left - Hijo.Width > 0)
            {
                // A parent Left of 500 and a child Width of 400 give X 100.
                PosX = Padre.Left - Hijo.Width;
            }         
            else
                PosX = Padre.Left + Padre.Width;

            Posicion.X = PosX;
            Posicion.Y = PosY;
            return Posicion;
        }
        private Bitmap CajaEstrellasPeque(double puntuacion)
        {
            Color ColorBlanco = Color.White;

            int imgWidth = 72;
            int imgHeight = 17;
            Bitmap bmpBarra = new Bitmap(imgWidth, imgHeight);
            Graphics drawingArea = Graphics.FromImage(bmpBarra);
            System.Drawing.SolidBrush brushFondo = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(214, 214, 214));
            drawingArea.FillRectangle(brushFondo, 0, 0, imgWidth, imgHeight);

            // Scales a 0–5 rating to a percentage, then to the 72 px bar width. For example, 3.5
            // gives 350 / 5 = 70, and 72 * 70 / 100 = 50 px.
            int puntBarra = ((int)(puntuacion * 100)) / 5;
            // Integer steps truncate: 4.5 gives 450 / 5 = 90, then 72 * 90 / 100 = 64 px, with
            // 64.8 rounded down. A rating of 0 gives a zero width and no red.
            int AnchoBarra = (imgWidth* puntBarra)/ 100;
            System.Drawing.SolidBrush brushBarra = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 0, 0));
            drawingArea.FillRectangle(brushBarra, 0, 0, AnchoBarra, bmpBarra.Height);

            
            // The first overlay is used only when BackColor equals Color.White, so the WhiteSmoke
            // set in InitializeComponent takes the other one. Color equality also compares how a
            // color was made, so a white built with FromArgb does not match.
            if (this.BackColor == ColorBlanco)
            {
                drawingArea.DrawImage(Padre.btmEstrellasB, 0, 0, Padre.btmEstrellasB.Width, Padre.btmEstrellasB.Height);
            }
            else
            {
                drawingArea.DrawImage(Padre.btmEstrellasG, 0, 0, Padre.btmEstrellasG.Width, Padre.btmEstrellasG.Height);
            }
            // The Graphics and both brushes are released here. The bitmap goes to picBox and is
            // not disposed.
            drawingArea.Dispose();
            brushFondo.Dispose();
            brushBarra.Dispose();

            return bmpBarra;
        }
    }
}
