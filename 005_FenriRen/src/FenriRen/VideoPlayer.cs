namespace FenriRen
{
    using zenriVia;
    using static zenriVia.Delegates;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using static FenriRen.VideosGoogle;
    using static FenriRen.VideosYouTube;

    public class VideoPlayer : zalvaTec
    {
        private Timer cronoExtender;
        private bool MostrarTab;
        private Bitmap btmVisor;
        private Bitmap btmCerrar;
        private Timer cronoEsperar;
        private VideosGoogle.video VideoGoogle;
        private VideosYouTube.video VideoYouTube;
        private int indexVideo;
        private int tipoVideo;
        private ContextMenu downMenu;
        private int LogoX1 = 0x129;
        private int LogoX2 = 0x150;
        private int LogoY1 = 0x1a;
        private int LogoY2 = 0x2a;
        private int CreditosX1 = 0x156;
        private int CreditosX2 = 352;
        private int CreditosY1 = 28;
        private int CreditosY2 = 40;
        private int WebX1 = 0xca;
        private int WebX2 = 0x12e;
        private int WebY1 = 0x156;
        private int WebY2 = 364;
        private int desX = 0x30;
        private int desY = 340;
        private int irX = 0xb5;
        private int irY = 340;
        private int botDescargarX1 = 0x47;
        private int botDescargarY1 = 340;
        private int botDescargarX2 = 0x94;
        private int botDescargarY2 = 0x16a;
        private int botIrWebX1 = 0xcc;
        private int botIrWebY1 = 340;
        private int botIrWebX2 = 0x12d;
        private int botIrWebY2 = 0x16b;
        private IContainer components = null;
        private MiWebBrowser webBrowser;
        private System.Windows.Forms.Label labContext;
        private WebBrowser webDownload;

        public VideoPlayer(int indexVideo, int tipoVideo)
        {
            this.indexVideo = indexVideo;
            this.tipoVideo = tipoVideo;
            this.InitializeComponent();
            this.InitializeGraphics();
            base.CerrarX1 = 1;
            this.cronoExtender = new Timer();
            this.cronoExtender.Interval = 0x3e8;
            this.cronoExtender.Tick += new EventHandler(this.cronoExtender_Tick);
            this.cronoEsperar = new Timer();
            this.cronoEsperar.Interval = 100;
            this.cronoEsperar.Tick += new EventHandler(this.cronoEsperar_Tick);
            base.Load += new EventHandler(this.VideoPlayer_Load);
            base.Disposed += new EventHandler(this.VideoPlayer_Disposed);
            base.zalvaTec_MouseEvent += new WidgetMouseEventHandler(this.VideoPlayer_zalvaTec_MouseEvent);
            base.zalvaTec_AreaClick += new WidgetAreaClick(this.VideoPlayer_zalvaTec_AreaClick);
            if (tipoVideo == 2)
            {
                base.zalvaTec_AddAreaClick("Descargar", this.botDescargarX1, this.botDescargarY1, this.botDescargarX2, this.botDescargarY2);
                string text1;
                string text2;
                string text3;
                if (Start.idioma == "es")
                {
                    text1 = "Descargar video en formato \"avi\"";
                    text2 = "Descargar video en formato \"flv\"";
                    text3 = "Descargar video en formato \"MP4\"";
                }
                else
                {
                    text1 = "Download video in \"avi\" format. ";
                    text2 = "Download video in  \"flv\" format. ";
                    text3 = "Download video in  \"MP4\" format. ";
                }
                this.downMenu = new ContextMenu();
                this.downMenu.MenuItems.AddRange(new MenuItem[] { new MenuItem(text1, new EventHandler(this.OpcionDes_Click)), new MenuItem(text2, new EventHandler(this.OpcionDes_Click)), new MenuItem(text3, new EventHandler(this.OpcionDes_Click)) });
            }
            base.zalvaTec_AddAreaClick("IrWeb", this.botIrWebX1, this.botIrWebY1, this.botIrWebX2, this.botIrWebY2);
        }

        private void VideoPlayer_Disposed(object sender, EventArgs e)
        {
            if (this.cronoExtender != null)
            {
                this.cronoExtender.Stop();
            }
            if (this.cronoEsperar != null)
            {
                this.cronoEsperar.Stop();
            }
        }

        private void VideoPlayer_Load(object sender, EventArgs e)
        {
            base.CerrarX1 = 0x15c;
            base.CerrarY1 = 15;
            Dibuja drw = new Dibuja();
            Bitmap b = new Bitmap(this.btmVisor.Width + this.btmCerrar.Width, this.btmVisor.Height);
            b = drw.PonImagen(b, this.btmVisor, 0, 0);
            switch (this.tipoVideo)
            {
                case 1:
                    this.VideoYouTube = Lanzador.lisVideosYouTube[this.indexVideo];
                    break;

                case 2:
                    b = drw.PonImagen(b, Lanzador.btnDescargar, this.desX, this.desY);
                    this.VideoGoogle = Lanzador.lisVideosGoogle[this.indexVideo];
                    break;

                default:
                    break;
            }
            drw.PonImagen(b, Lanzador.btnIrWeb, this.irX, this.irY);
            this.btmVisor = (Bitmap) b.Clone();
            this.BackgroundImage = this.btmVisor;
            this.cronoEsperar.Start();
        }

        private void InitializeGraphics()
        {
            jalleVo.Util util = new jalleVo.Util();
            this.btmVisor = util.ImagenDeRecursos("Complementos.imagenes.visor_video.png");
            this.btmCerrar = util.ImagenDeRecursos("Complementos.imagenes.cerrar_extendido.png");
        }

        private void DibujaBase()
        {
            Bitmap b = new Bitmap(this.btmVisor.Width + this.btmCerrar.Width, this.btmVisor.Height);
            Dibuja drw = new Dibuja();
            b = drw.PonImagen(b, this.btmVisor, 0, 0);
            if (this.MostrarTab)
            {
                b = drw.PonImagen(b, this.btmCerrar, base.CerrarX1, base.CerrarY1);
            }
            base.zalvaTec_CambiarFondo(b);
        }

        private void cronoExtender_Tick(object sender, EventArgs e)
        {
            this.cronoExtender.Stop();
            if (((Cursor.Position.X > base.Left) && (Cursor.Position.X < (base.Left + base.Width))) && ((Cursor.Position.Y > base.Top) && (Cursor.Position.Y < (base.Top + base.Height))))
            {
                this.MostrarTab = true;
                this.cronoExtender.Start();
            }
            else if (this.MostrarTab)
            {
                this.MostrarTab = false;
                this.DibujaBase();
            }
        }

        private void cronoEsperar_Tick(object sender, EventArgs e)
        {
            string str;
            string texto = "";
            this.cronoEsperar.Stop();
            switch (this.tipoVideo)
            {
                case 1:
                    texto = this.VideoYouTube.html;
                    break;

                case 2:
                    texto = this.VideoGoogle.vidHTML;
                    break;

                default:
                    break;
            }
            str = "<html><head></head><body style=\" margin: 0; padding: 0; background-color: #000000\">";
            str = str + texto;
            str = str + "</body></html>";
            this.webBrowser.DocumentText = str;
        }

        private void VideoPlayer_zalvaTec_AreaClick(string nombre)
        {
            if (nombre != null)
            {
                if (!(nombre == "IrWeb"))
                {
                    if (nombre == "Descargar")
                    {
                        this.downMenu.Show(this.labContext, new Point(0, 0));
                    }
                    return;
                }
                string fileName = "";
                switch (this.tipoVideo)
                {
                    case 1:
                        fileName = this.VideoYouTube.url;
                        break;

                    case 2:
                        fileName = this.VideoGoogle.vidLink;
                        break;

                    default:
                        break;
                }
                Uri uri;
                if (Uri.TryCreate(fileName, UriKind.Absolute, out uri) && ((uri.Scheme == Uri.UriSchemeHttp) || (uri.Scheme == Uri.UriSchemeHttps)))
                {
                    Process.Start(fileName);
                }
            }
        }

        private void OpcionDes_Click(object sender, EventArgs e)
        {
            string vidDescargaAVI = "";
            MenuItem item = (MenuItem) sender;
            switch (item.Index)
            {
                case 0:
                    vidDescargaAVI = this.VideoGoogle.vidDescargaAVI;
                    break;

                case 1:
                    vidDescargaAVI = this.VideoGoogle.vidDescargaFLV;
                    break;

                case 2:
                    vidDescargaAVI = this.VideoGoogle.vidDescargaMP4;
                    break;

                default:
                    break;
            }
            this.webDownload.Navigate(vidDescargaAVI);
        }

        private void VideoPlayer_zalvaTec_MouseEvent(Message m)
        {
            if (m.Msg == 0xa1)
            {
                if (this.MostrarTab)
                {
                    Point position = Cursor.Position;
                    if ((position.X - base.Left) > (base.CerrarX1 + 0x17))
                    {
                        position = Cursor.Position;
                        if ((position.X - base.Left) < (base.CerrarX1 + 0x21))
                        {
                            position = Cursor.Position;
                            if ((position.Y - base.Top) > (base.CerrarY1 + 5))
                            {
                                position = Cursor.Position;
                                if ((position.Y - base.Top) < (base.CerrarY1 + 14))
                                {
                                    base.Cerrar();
                                    return;
                                }
                            }
                        }
                    }
                }
                Point point3 = Cursor.Position;
                if ((point3.X - base.Left) > this.LogoX1)
                {
                    point3 = Cursor.Position;
                    if ((point3.X - base.Left) < this.LogoX2)
                    {
                        point3 = Cursor.Position;
                        if ((point3.Y - base.Top) > this.LogoY1)
                        {
                            point3 = Cursor.Position;
                            if ((point3.Y - base.Top) < this.LogoY2)
                            {
                                Process.Start(Global.organizacionURL);
                                return;
                            }
                        }
                    }
                }
                point3 = Cursor.Position;
                if ((point3.X - base.Left) > this.CreditosX1)
                {
                    point3 = Cursor.Position;
                    if ((point3.X - base.Left) < this.CreditosX2)
                    {
                        point3 = Cursor.Position;
                        if ((point3.Y - base.Top) > this.CreditosY1)
                        {
                            point3 = Cursor.Position;
                            if ((point3.Y - base.Top) < this.CreditosY2)
                            {
                                Lanzador.MostrarCreditos();
                                return;
                            }
                        }
                    }
                }
            }
            if (m.Msg == 160)
            {
                if (!this.MostrarTab)
                {
                    this.MostrarTab = true;
                    this.DibujaBase();
                }
                if ((this.cronoExtender != null) && !this.cronoExtender.Enabled)
                {
                    this.cronoExtender.Start();
                }
                Point point4 = Cursor.Position;
                if ((point4.X - base.Left) > this.LogoX1)
                {
                    point4 = Cursor.Position;
                    if ((point4.X - base.Left) < this.LogoX2)
                    {
                        point4 = Cursor.Position;
                        if ((point4.Y - base.Top) > this.LogoY1)
                        {
                            point4 = Cursor.Position;
                            if ((point4.Y - base.Top) < this.LogoY2)
                            {
                                this.Cursor = Cursors.Hand;
                            }
                        }
                    }
                }
                point4 = Cursor.Position;
                if ((point4.X - base.Left) > this.CreditosX1)
                {
                    point4 = Cursor.Position;
                    if ((point4.X - base.Left) < this.CreditosX2)
                    {
                        point4 = Cursor.Position;
                        if ((point4.Y - base.Top) > this.CreditosY1)
                        {
                            point4 = Cursor.Position;
                            if ((point4.Y - base.Top) < this.CreditosY2)
                            {
                                this.Cursor = Cursors.Hand;
                            }
                        }
                    }
                }
                point4 = Cursor.Position;
                if ((point4.X - base.Left) > this.WebX1)
                {
                    point4 = Cursor.Position;
                    if ((point4.X - base.Left) < this.WebX2)
                    {
                        point4 = Cursor.Position;
                        if ((point4.Y - base.Top) > this.WebY1)
                        {
                            point4 = Cursor.Position;
                            if ((point4.Y - base.Top) < this.WebY2)
                            {
                                this.Cursor = Cursors.Hand;
                            }
                        }
                    }
                }
                if (this.MostrarTab)
                {
                    point4 = Cursor.Position;
                    if ((point4.X - base.Left) > (base.CerrarX1 + 0x17))
                    {
                        point4 = Cursor.Position;
                        if ((point4.X - base.Left) < (base.CerrarX1 + 0x21))
                        {
                            point4 = Cursor.Position;
                            if ((point4.Y - base.Top) > (base.CerrarY1 + 5))
                            {
                                point4 = Cursor.Position;
                                if ((point4.Y - base.Top) < (base.CerrarY1 + 14))
                                {
                                    this.Cursor = Cursors.Hand;
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(VideoPlayer));
            this.labContext = new System.Windows.Forms.Label();
            this.webDownload = new WebBrowser();
            this.webBrowser = new MiWebBrowser();
            this.SuspendLayout();
            this.labContext.BackColor = Color.Transparent;
            this.labContext.Location = new Point(0x11, 0x14b);
            this.labContext.Name = "labContext";
            this.labContext.Size = new Size(0x1d, 14);
            this.labContext.TabIndex = 1;
            this.webDownload.Location = new Point(0x5b, 0x16);
            this.webDownload.MinimumSize = new Size(20, 20);
            this.webDownload.Name = "webDownload";
            this.webDownload.ScrollBarsEnabled = false;
            this.webDownload.Size = new Size(0x34, 0x16);
            this.webDownload.TabIndex = 2;
            this.webDownload.Visible = false;
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new Point(20, 0x38);
            this.webBrowser.MinimumSize = new Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new Size(0x14c, 0x110);
            this.webBrowser.TabIndex = 0;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = (Image) manager.GetObject("$this.BackgroundImage");
            base.ClientSize = new Size(0x174, 0x17d);
            base.Controls.Add(this.webDownload);
            base.Controls.Add(this.labContext);
            base.Controls.Add(this.webBrowser);
            base.Name = "VideoPlayer";
            this.Text = "VideoPlayer";
            this.ResumeLayout(false);
        }
    }
}
