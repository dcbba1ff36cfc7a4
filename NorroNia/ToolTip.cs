/*
 * Shows a borderless balloon of text near a point on an owner zalvaTec window, then fades it out
 * and closes it. The constructor draws the text into one background bitmap built from three stock
 * images: a top image, a middle strip repeated for each text line, and a bottom image. It then
 * places the balloon with its bottom edge centered on the given point and hooks the owner's move
 * events so the balloon follows the owner. After the form loads, cronoQuitar waits tiempoPermanece
 * and then starts cronoDesaparecer, which lowers the opacity step by step until the form closes. A
 * click anywhere on the balloon starts the same fade early, and disposal unhooks the owner events
 * and stops both timers.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorroNia
{
    public class ToolTip : zenriVia.zalvaTec
    {
        #region Variables
        /// <summary>
        /// The text is drawn into btmFondo only once, in the constructor, so changing this field
        /// later has no visible effect.
        /// </summary>
        private string texto = "";
        private string Fuente = "Verdana";
        /// <summary>
        /// Font size in points. Fuente and this size are used both for measuring and for drawing,
        /// so the wrapping and the painting agree.
        /// </summary>
        private int Tamano = 8;
        /// <summary>
        /// Pixels kept free on each side. Text is drawn at this x, and lines are wrapped to the top
        /// image width minus twice this value.
        /// </summary>
        private int margenLateral = 10;
        int tiempoPermanece = 4000; // 4 seg.
        /// <summary>
        /// Value passed to zalvaTec_Opacity, lowered by 4 on each fade tick. Starting from 100 that
        /// gives 25 calls (100 down to 4) before it reaches 0 and the form closes.
        /// </summary>
        int opacidad = 100;

        /// <summary>
        /// The composed balloon image. Its size also sets the placement and the single click area.
        /// </summary>
        Bitmap btmFondo;

        zenriVia.zalvaTec Padre;
        int puntoX, puntoY;
        Point posPadre;

        /// <summary>
        /// Owner location recorded just before a move, so AfterMoveLocation can turn the end
        /// position into a delta.
        /// </summary>
        int padreLastX, padreLastY;

        private Timer cronoQuitar;
        private Timer cronoDesaparecer;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureSup;
        private System.Windows.Forms.PictureBox pictureMed;
        private System.Windows.Forms.PictureBox pictureInf;
        #endregion 
        
        #region Disposable
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Inicialización
        /// <summary>
        /// posPadre is relative to Padre's location. InitializeComponent must load the images
        /// before CrearFondo reads them, and btmFondo must exist before the location and click area
        /// are taken from its size.
        /// </summary>
        public ToolTip(zenriVia.zalvaTec Padre, string texto, Point posPadre)
        {

            this.Padre = Padre;
            this.texto = texto;
            this.posPadre = posPadre;

            InitializeComponent();

            CerrarX1 = 1;

            // The picture boxes only carry the stock images, so they stay hidden and the composed
            // bitmap is shown as the background instead.
            pictureSup.Visible = false;
            pictureMed.Visible = false;      
            pictureInf.Visible = false;

            CrearFondo();

            this.BackgroundImage = btmFondo;
            
            //cronoQuitar
            this.cronoQuitar = new Timer();
            this.cronoQuitar.Interval = this.tiempoPermanece;
            this.cronoQuitar.Tick += new System.EventHandler(this.cronoQuitar_Tick);


            //cronoDesaparecer
            this.cronoDesaparecer = new Timer();
            this.cronoDesaparecer.Interval = 10;
            this.cronoDesaparecer.Tick += new System.EventHandler(this.cronoDesaparecer_Tick);

            // Centers the balloon horizontally on the point and puts its bottom edge on it. For
            // example, an owner at (100, 200), posPadre (50, 30) and a 200×60 background give (50,
            // 170).
            puntoX = Padre.Location.X + posPadre.X - btmFondo.Width / 2;
            puntoY = Padre.Location.Y + posPadre.Y - btmFondo.Height;
            
            this.Location = new System.Drawing.Point(puntoX,puntoY);

            // A single click area covers the whole bitmap, so a click anywhere starts the fade.
            zalvaTec_AddAreaClick("meCierro", 0, 0, btmFondo.Width, btmFondo.Height);


            zalvaTec_AreaClick += new zenriVia.Delegates.WidgetAreaClick(ToolTip_zalvaTec_AreaClick);
            
            this.Load += new EventHandler(ToolTip_Load);
            this.Disposed += new EventHandler(ToolTip_Disposed);
            this.zalvaTec_Dragable(false);
            // The owner's events keep references to this balloon until ToolTip_Disposed removes
            // them.
            Padre.zalvaTec_BeforeMove +=new zenriVia.Delegates.WidgetBeforeMove(Padre_zalvaTec_BeforeMove);
            Padre.zalvaTec_AfterMoveLocation +=new zenriVia.Delegates.WidgetAfterMoveLocation(Padre_zalvaTec_AfterMoveLocation);
        }

        private void ToolTip_Disposed(object sender, EventArgs e)
        {
            // The owner lets go of this balloon.
            Padre.zalvaTec_BeforeMove -= new zenriVia.Delegates.WidgetBeforeMove(Padre_zalvaTec_BeforeMove);
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            Padre.zalvaTec_AfterMoveLocation -= new zenriVia.Delegates.WidgetAfterMoveLocation(Padre_zalvaTec_AfterMoveLocation);
            if (this.cronoDesaparecer != null)
            {
                this.cronoDesaparecer.Stop();
            }
            if (this.cronoQuitar != null)
            {
                this.cronoQuitar.Stop();
            }
        }

        /// <summary>
        /// The stay timer starts only once the form is loaded, so the wait counts from when the
        /// balloon is shown.
        /// </summary>
        private void ToolTip_Load(object sender, EventArgs e)
        {
            zalvaTec_TopMost();
            this.cronoQuitar.Start();
        }
        #endregion 

        #region Click
        private void ToolTip_zalvaTec_AreaClick(string nombre)
        {
            switch (nombre)
            {
                case "meCierro":
                    // Only the area named in the constructor is handled, and a click there starts
                    // the same fade as the timeout.
                    if(!this.cronoDesaparecer.Enabled)
                        this.cronoDesaparecer.Start();
                    break;
            }
        }
        #endregion 
        
        #region Creación del Fondo

        /// <summary>
        /// Builds btmFondo. It measures the text, splits it into lines when it does not fit, then
        /// stacks the top image, one band per line (line height plus 4 pixels), and the bottom
        /// image.
        /// </summary>
        private void CrearFondo()
        {
            //Creo un Bitmap del fondo de Venga, y genero un textGraphics para volcar texto sobre él;
            Bitmap fondoSuperior = (Bitmap)pictureSup.Image;
            Bitmap fondoInferior = (Bitmap)pictureInf.Image;
            Bitmap fondoIntermedio = (Bitmap)pictureMed.Image;

            int xFondo = fondoSuperior.Width;
            int yFondo = fondoSuperior.Height;
            
            // Usable text width. With margenLateral at 10, a 276-pixel top image leaves 256.
            int ancho = fondoSuperior.Width - margenLateral*2;

            ArrayList arrayDatos = new ArrayList();

            // The 1×1 bitmap only supplies a Graphics for measuring.
            Image imagenVacia = new Bitmap(1, 1);
            Graphics graficos = Graphics.FromImage(imagenVacia);
            Font fuente = new Font(this.Fuente, this.Tamano, FontStyle.Regular);

            SizeF sizeString = graficos.MeasureString(texto, fuente);

            // Text narrower than the usable width stays one entry. If it contains line breaks,
            // that single band is as tall as the whole measured text.
            if (sizeString.Width < ancho)
            {
                arrayDatos.Add(texto);
            }
            else
            {
                arrayDatos = InterLinearTexto((int)sizeString.Width, ancho, texto);
                // Each band is one line high, not the height of the whole text.
                sizeString = graficos.MeasureString((string)arrayDatos[0], fuente);
            }

            // For example, a 20-pixel top, a 17-pixel bottom and 3 lines of height 13 give 20 + 3
            // × 17 + 17 = 88.
            yFondo = fondoSuperior.Height + arrayDatos.Count * (int)(sizeString.Height + 4) + fondoInferior.Height;

            xFondo = fondoSuperior.Width;
            Bitmap fondoVenga = new Bitmap(xFondo, yFondo);

            Graphics textGraphics = Graphics.FromImage(fondoVenga);

            //limpio toda la imágen.
            SolidBrush trans = new SolidBrush(System.Drawing.Color.Transparent);
            textGraphics.FillRectangle(trans, 0, 0, xFondo, yFondo);
            
            //Activo el AntiAlias on my Bitmap
            textGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            SolidBrush brocha = new SolidBrush(System.Drawing.Color.Black);
            StringFormat formatoString = new StringFormat();
            // NoWrap keeps each entry on the line it was given.
            formatoString.FormatFlags = StringFormatFlags.NoWrap;

            //Dibujo la imagen del título
            int alturaActual = 0;

            textGraphics.DrawImage(fondoSuperior, 0, alturaActual, fondoSuperior.Width, fondoSuperior.Height);
            alturaActual += fondoSuperior.Height;



            //Dibujo el texto dentro de los fondos
            for (int i = 0; i < arrayDatos.Count; i++)
            {
                //i es el número de fondo y el de texto.

                for (int t = 0; t < ((int)sizeString.Height + 4); t++)
                {
                    // The middle image is drawn once per pixel row, each copy one pixel lower, so
                    // the band is filled whatever its height. The copies run past the band and are
                    // drawn over by the next band or by the bottom image.
                    textGraphics.DrawImage(fondoIntermedio, 0, alturaActual, fondoIntermedio.Width, fondoIntermedio.Height);
                    alturaActual++;
                }

                // Steps back to the top of the band to draw its text, then moves past the band
                // again.
                alturaActual -= ((int)sizeString.Height + 4);
                textGraphics.DrawString((string)arrayDatos[i], fuente, brocha, margenLateral, alturaActual, formatoString);

                alturaActual += ((int)sizeString.Height + 4);
                
            }


            textGraphics.DrawImage(fondoInferior, 0, alturaActual, fondoInferior.Width, fondoInferior.Height);

            // The clone is kept and the working bitmap is disposed, so btmFondo holds its own
            // image after the cleanup.
            btmFondo = (Bitmap)fondoVenga.Clone();
            textGraphics.Dispose();
            graficos.Dispose();
            imagenVacia.Dispose();
            fuente.Dispose();
            trans.Dispose();
            brocha.Dispose();
            formatoString.Dispose();
            fondoVenga.Dispose();
        }

        /// <summary>
        /// Greedy word wrap. Each paragraph (split on line feeds) is split on single spaces, and
        /// words are added while the rounded width of the line so far stays below maxAncho.
        /// Otherwise the collected line is stored and a new one starts with that word. The first
        /// line of each paragraph keeps a leading space, and a first word that is already too wide
        /// adds an empty entry before it.
        /// </summary>
        private ArrayList InterLinearTexto(int anchoTexto, int maxAncho, string texto)
        {
            string newStrFull = texto;

            ArrayList retorno = new ArrayList();

        
            Font fuente = new Font(this.Fuente, this.Tamano, FontStyle.Regular);
            Image imagenVacia = new Bitmap(1, 1);
            Graphics graficos = Graphics.FromImage(imagenVacia);

            string linea, cadena, cadena2;
            int x;
            newStrFull = newStrFull.Trim();
            // Line endings are unified to line feeds, and tabs to spaces, before splitting.
            newStrFull = newStrFull.Replace("\r\n", "\n");
            newStrFull = newStrFull.Replace("\r", "\n");
            newStrFull = newStrFull.Replace("\t", " ");
            
            while (newStrFull.EndsWith("\n"))
                	newStrFull = newStrFull.Replace("\n","");

            foreach(string lineaParrafo in newStrFull.Split('\n'))
            {
                string[] lineaSplit = lineaParrafo.Split(' ');
                linea = "";
                cadena = "";
                cadena2 = "";
                for (x = 0; x < lineaSplit.Length; x++)
                {
                    cadena2 = lineaSplit[x];
                    linea = linea + " " + cadena2;
                    SizeF tam = graficos.MeasureString(linea, fuente);
                    // For example, with maxAncho 256, if " alpha beta" measures 200 and " alpha
                    // beta gamma" measures 270, then " alpha beta" is stored and gamma starts the
                    // next line.
                    if (Convert.ToInt32(tam.Width) < maxAncho)
                    {
                        cadena = cadena + " " + cadena2;
                    }
                    else
                    {
                        retorno.Add(cadena);
                        cadena = cadena2;
                        linea = cadena2;
                    }
                }
                // The last partial line of each paragraph is always stored, so each paragraph
                // gives at least one entry.
                retorno.Add(cadena);
            }
            graficos.Dispose();
            imagenVacia.Dispose();
            fuente.Dispose();

            return retorno;
        }

        #endregion

        #region Desaparición y movimiento
        private void Desaparecer()
        {
            cronoDesaparecer.Start();
        }

        /// <summary>
        /// Fires every tiempoPermanece ms once started and is not stopped here. Starting
        /// cronoDesaparecer again while it is running changes nothing.
        /// </summary>
        private void cronoQuitar_Tick(object sender, System.EventArgs e)
        {

            this.Desaparecer();
        }

        private void cronoDesaparecer_Tick(object sender, System.EventArgs e)
        {
            this.EfectoDesaparecer();
        }
        /// <summary>
        /// Runs every 10 ms. It applies the current opacity and then lowers it by 4, and once the
        /// value is 0 or less the timer stops and the form closes. From 100 this takes about 25
        /// ticks.
        /// </summary>
        private void EfectoDesaparecer()
        {
            if (this.opacidad > 0)
            {
                zalvaTec_Opacity(this.opacidad);
                this.opacidad = this.opacidad - 4;
            }
            else
            {
                cronoDesaparecer.Stop();
                this.Close();
            }
        }
        #endregion
        
        #region Movido Padre
        /// <summary>
        /// Moves the balloon by the owner's displacement instead of recomputing from posPadre, so
        /// Padre_zalvaTec_BeforeMove must already have recorded the start. For example, an owner
        /// moving from (100, 200) to stopX 130, stopY 190 shifts the balloon by (30, -10).
        /// </summary>
        private void Padre_zalvaTec_AfterMoveLocation(int stopX, int stopY)
        {
            int lastX, lastY, movX, movY;

            Point position = this.Location;
            
            lastX = position.X;
            lastY = position.Y;
            
            movX = stopX - padreLastX;
            movY = stopY - padreLastY;
            
            this.Location = new Point(lastX + movX, lastY + movY);
        }
        private void Padre_zalvaTec_BeforeMove()
        {
            padreLastX = Padre.Location.X;
            padreLastY = Padre.Location.Y;
        }
        #endregion

        #region Código generado por el Diseñador
        /// <summary>
        /// Loads the three stock images from resources. The positions and sizes of their hidden
        /// picture boxes do not affect the balloon, which uses only the images.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolTip));
            this.pictureSup = new System.Windows.Forms.PictureBox();
            this.pictureMed = new System.Windows.Forms.PictureBox();
            this.pictureInf = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureSup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureMed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureInf)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureSup
            // 
            this.pictureSup.Image = ((System.Drawing.Image)(resources.GetObject("pictureSup.Image")));
            this.pictureSup.Location = new System.Drawing.Point(19, 73);
            this.pictureSup.Name = "pictureSup";
            this.pictureSup.Size = new System.Drawing.Size(276, 20);
            this.pictureSup.TabIndex = 0;
            this.pictureSup.TabStop = false;
            // 
            // pictureMed
            // 
            this.pictureMed.Image = ((System.Drawing.Image)(resources.GetObject("pictureMed.Image")));
            this.pictureMed.Location = new System.Drawing.Point(18, 97);
            this.pictureMed.Name = "pictureMed";
            this.pictureMed.Size = new System.Drawing.Size(276, 11);
            this.pictureMed.TabIndex = 1;
            this.pictureMed.TabStop = false;
            // 
            // pictureInf
            // 
            this.pictureInf.Image = ((System.Drawing.Image)(resources.GetObject("pictureInf.Image")));
            this.pictureInf.Location = new System.Drawing.Point(19, 114);
            this.pictureInf.Name = "pictureInf";
            this.pictureInf.Size = new System.Drawing.Size(275, 17);
            this.pictureInf.TabIndex = 2;
            this.pictureInf.TabStop = false;
            // 
            // ToolTip
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(27, 17);
            this.Controls.Add(this.pictureInf);
            this.Controls.Add(this.pictureMed);
            this.Controls.Add(this.pictureSup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ToolTip";
            this.Text = "ToolTip";
            ((System.ComponentModel.ISupportInitialize)(this.pictureSup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureMed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureInf)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
