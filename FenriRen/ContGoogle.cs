using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static FenriRen.VideosGoogle;

namespace FenriRen
{
    public partial class ContGoogle : UserControl
    {
        private video Video;
        private Lanzador Padre;

        public ContGoogle(Lanzador Padre, video Video)
        {
            this.Video = Video;
            this.Padre = Padre;

            InitializeComponent();
            this.Imagen.Image = Video.vidBitmap;
            this.labTitle.Text = TruncaTexto.Truncar(this.labTitle, Video.vidTitulo);
            this.labDescrip.Text = TruncaTexto.Truncar(this.labDescrip, Video.vidDescripcion);

            Load += new EventHandler(ContGoogle_Load);
        }

        private void ContGoogle_Load(object sender, EventArgs e)
        {
            // Child controls get the handlers too, so clicking the image or a label opens the
            // player. Deeper nested controls are not wired.
            this.Click += new EventHandler(miControl_Click);
            foreach (Control control in this.Controls)
            {
                control.Click += new EventHandler(miControl_Click);
                control.MouseEnter += new EventHandler(miControl_MouseEnter);

            }
        }

        void miControl_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        void miControl_Click(object sender, EventArgs e)
        {
            int i;
            Point objPos = new Point(0, 0);

            //Cierra la ventana ya abierta para abrir la nueva.
            if (Global.objWidgetVideo != null)
            {
                // The old player's location is reused so the new one opens in the same place. With
                // no player open, objPos stays (0,0), and only X is tested below.
                objPos = Global.objWidgetVideo.Location;

                Global.objWidgetVideo.Close();
            }

            //Es el id del video, lo pásamos al Player e indicamos el tipo de vídeo
            i = System.Convert.ToInt32(this.Tag);
            Global.objWidgetVideo = new VideoPlayer(i, 2);


            //Si el player no estaba abierto.
            if (objPos.X == 0)
            {
                //Abrimos el player por primera vez a un lado de la ventana padre
                Global.objWidgetVideo.Location = PosicionarLado(Padre, Global.objWidgetVideo);
            }
            else
            {
                //Abrimos el player ya en la última posición y sin pasar por el padre.
                Global.objWidgetVideo.Location = objPos;
            }

            //Comprobamos que se ha cerrado el player
            Global.objWidgetVideo.Disposed += new EventHandler(objWidgetVideo_Disposed);
            Global.objWidgetVideo.Show();

        }

        /// <summary>
        /// Closing the player disposes it, so this also runs when a newer click replaces it.
        /// </summary>
        void objWidgetVideo_Disposed(object sender, EventArgs e)
        {
            Global.objWidgetVideo = null;
            Padre.zalvaTec_TopMost(true);
            Padre.zalvaTec_TopMost(false);
        }

        /// <summary>
        /// Posicionamos a un lado la ventana Padre
        /// </summary>
        public Point PosicionarLado(zenriVia.zalvaTec Padre, zenriVia.zalvaTec Hijo)
        {
            // Left of the parent if it fits, else right, with tops aligned. Left 500 and child
            // width 400 give X 100. Left 300 gives X 300 plus the parent width.
            Point p = new Point();
            Int32 iLeft;
            Int32 iTop = Padre.Top;
            //Si la ventana cabe a la izquierda la ponemos ahi, sino a la derecha
            if (Padre.Left - Hijo.Width > 0)
            {
                iLeft = Padre.Left - Hijo.Width;
            }
            else
            {
                iLeft = Padre.Left + Padre.Width;
            }

            p.X = iLeft;
            p.Y = iTop;

            return p;
        }    
    }
}
