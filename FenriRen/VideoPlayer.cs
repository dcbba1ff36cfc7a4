/*
 * Shows one video in a fixed-size window that embeds the video's HTML in a browser control, with
 * clickable overlay areas drawn on the background bitmap. The constructor picks the source list
 * through tipoVideo (1 for the YouTube list, 2 for the Google list), registers named click areas
 * and wires two timers. On Load the background is composed and the video entry is fetched by
 * index, then a one-shot timer writes the page into the browser. Mouse messages from the base
 * class drive hover cursors, the close tab, and logo and credits clicks, while named-area clicks
 * open the web link or the download menu.
 */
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
        /// <summary>
        /// Polls once per second while the close tab is shown and hides the tab once the cursor has
        /// left the window bounds.
        /// </summary>
        private Timer cronoExtender;
        /// <summary>
        /// True while the close tab image is drawn; set on hover and cleared by cronoExtender_Tick.
        /// </summary>
        private bool MostrarTab;
        /// <summary>
        /// Starts as the plain viewer image; after Load it holds the composed background with the
        /// button images.
        /// </summary>
        private Bitmap btmVisor;
        private Bitmap btmCerrar;
        private Timer cronoEsperar;
        private VideosGoogle.video VideoGoogle;
        private VideosYouTube.video VideoYouTube;
        /// <summary>
        /// indexVideo selects the entry in Lanzador's video list, and tipoVideo chooses which list;
        /// values other than 1 or 2 leave both video fields unset.
        /// </summary>
        private int indexVideo;
        private int tipoVideo;
        private ContextMenu downMenu;
        /// <summary>
        /// Hit rectangles relative to the window's top-left, tested with strict inequalities, so
        /// the logo reacts for X 298–335 and Y 27–41.
        /// </summary>
        private int LogoX1 = 297;
        private int LogoX2 = 336;
        private int LogoY1 = 26;
        private int LogoY2 = 42;
        private int CreditosX1 = 342;
        private int CreditosX2 = 352;
        private int CreditosY1 = 28;
        private int CreditosY2 = 40;
        /// <summary>
        /// Area over the go-to-web button; only used to switch the cursor to a hand on hover.
        /// </summary>
        private int WebX1 = 202;
        private int WebX2 = 302;
        private int WebY1 = 342;
        private int WebY2 = 364;
        /// <summary>
        /// Draw positions for the download and go-to-web button images on the background.
        /// </summary>
        private int desX = 48;
        private int desY = 340;
        private int irX = 181;
        private int irY = 340;
        /// <summary>
        /// Rectangles registered as named click areas; they match the "Descargar" and "IrWeb" names
        /// handled in VideoPlayer_zalvaTec_AreaClick.
        /// </summary>
        private int botDescargarX1 = 71;
        private int botDescargarY1 = 340;
        private int botDescargarX2 = 148;
        private int botDescargarY2 = 362;
        private int botIrWebX1 = 204;
        private int botIrWebY1 = 340;
        private int botIrWebX2 = 301;
        private int botIrWebY2 = 363;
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
            // Temporary value; VideoPlayer_Load sets the final close-tab position to (348, 15).
            base.CerrarX1 = 1;
            this.cronoExtender = new Timer();
            this.cronoExtender.Interval = 1000;
            this.cronoExtender.Tick += new EventHandler(this.cronoExtender_Tick);
            // One-shot timer: its tick handler stops it first, so the page is written only once,
            // about 100 ms after Load starts it.
            this.cronoEsperar = new Timer();
            this.cronoEsperar.Interval = 100;
            this.cronoEsperar.Tick += new EventHandler(this.cronoEsperar_Tick);
            base.Load += new EventHandler(this.VideoPlayer_Load);
            base.Disposed += new EventHandler(this.VideoPlayer_Disposed);
            base.zalvaTec_MouseEvent += new WidgetMouseEventHandler(this.VideoPlayer_zalvaTec_MouseEvent);
            base.zalvaTec_AreaClick += new WidgetAreaClick(this.VideoPlayer_zalvaTec_AreaClick);
            // Only the Google source offers downloads, so the download area and menu exist only
            // here; downMenu stays null otherwise.
            if (tipoVideo == 2)
            {
                base.zalvaTec_AddAreaClick("Descargar", this.botDescargarX1, this.botDescargarY1, this.botDescargarX2, this.botDescargarY2);
                string textoAVI;
                string textoFLV;
                string textoMP4;
                if (Start.idioma == "es")
                {
                    textoAVI = "Descargar video en formato \"avi\"";
                    textoFLV = "Descargar video en formato \"flv\"";
                    textoMP4 = "Descargar video en formato \"MP4\"";
                }
                else
                {
                    textoAVI = "Download video in \"avi\" format. ";
                    textoFLV = "Download video in  \"flv\" format. ";
                    textoMP4 = "Download video in  \"MP4\" format. ";
                }
                this.downMenu = new ContextMenu();
                // Item order matters: OpcionDes_Click maps Index 0, 1 and 2 to the AVI, FLV and
                // MP4 links.
                this.downMenu.MenuItems.AddRange(new MenuItem[] { new MenuItem(textoAVI, new EventHandler(this.OpcionDes_Click)), new MenuItem(textoFLV, new EventHandler(this.OpcionDes_Click)), new MenuItem(textoMP4, new EventHandler(this.OpcionDes_Click)) });
            }
            base.zalvaTec_AddAreaClick("IrWeb", this.botIrWebX1, this.botIrWebY1, this.botIrWebX2, this.botIrWebY2);
        }

        /// <summary>
        /// Stops both timers so no tick runs against a disposed window.
        /// </summary>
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

        /// <summary>
        /// Builds a bitmap wide enough for the viewer plus the close-tab image, paints the viewer
        /// at the origin, adds the source's buttons, then fetches the video entry before
        /// cronoEsperar needs it.
        /// </summary>
        private void VideoPlayer_Load(object sender, EventArgs e)
        {
            base.CerrarX1 = 348;
            base.CerrarY1 = 15;
            Dibuja drw = new Dibuja();
            Bitmap fondo = new Bitmap(this.btmVisor.Width + this.btmCerrar.Width, this.btmVisor.Height);
            fondo = drw.PonImagen(fondo, this.btmVisor, 0, 0);
            switch (this.tipoVideo)
            {
                case 1:
                    this.VideoYouTube = Lanzador.lisVideosYouTube[this.indexVideo];
                    break;

                case 2:
                    fondo = drw.PonImagen(fondo, Lanzador.btnDescargar, this.desX, this.desY);
                    this.VideoGoogle = Lanzador.lisVideosGoogle[this.indexVideo];
                    break;

                default:
                    break;
            }
            drw.PonImagen(fondo, Lanzador.btnIrWeb, this.irX, this.irY);
            // The cloned composite replaces btmVisor, so later DibujaBase redraws keep the
            // buttons.
            this.btmVisor = (Bitmap) fondo.Clone();
            this.BackgroundImage = this.btmVisor;
            this.cronoEsperar.Start();
        }

        private void InitializeGraphics()
        {
            jalleVo.Util util = new jalleVo.Util();
            this.btmVisor = util.ImagenDeRecursos("Complementos.imagenes.visor_video.png");
            this.btmCerrar = util.ImagenDeRecursos("Complementos.imagenes.cerrar_extendido.png");
        }

        /// <summary>
        /// Rebuilds the background from btmVisor and overlays the close tab at (CerrarX1, CerrarY1)
        /// only while MostrarTab is true; called whenever MostrarTab changes.
        /// </summary>
        private void DibujaBase()
        {
            Bitmap fondo = new Bitmap(this.btmVisor.Width + this.btmCerrar.Width, this.btmVisor.Height);
            Dibuja drw = new Dibuja();
            fondo = drw.PonImagen(fondo, this.btmVisor, 0, 0);
            if (this.MostrarTab)
            {
                fondo = drw.PonImagen(fondo, this.btmCerrar, base.CerrarX1, base.CerrarY1);
            }
            base.zalvaTec_CambiarFondo(fondo);
        }

        /// <summary>
        /// Stops itself and restarts only while the cursor is strictly inside the window's screen
        /// bounds, so it keeps polling as long as the pointer stays over the window. Once the
        /// pointer is outside, the tab is hidden and the background redrawn, which happens only if
        /// it was showing.
        /// </summary>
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

        /// <summary>
        /// Wraps the video's HTML in a minimal page with zero margin and a black background and
        /// hands it to the browser. For an unknown tipoVideo the body stays empty.
        /// </summary>
        private void cronoEsperar_Tick(object sender, EventArgs e)
        {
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
            string html = "<html><head></head><body style=\" margin: 0; padding: 0; background-color: #000000\">";
            html = html + texto;
            html = html + "</body></html>";
            this.webBrowser.DocumentText = html;
        }

        /// <summary>
        /// Receives the name of a registered area; null is ignored, and names other than "IrWeb"
        /// and "Descargar" do nothing.
        /// </summary>
        private void VideoPlayer_zalvaTec_AreaClick(string nombre)
        {
            if (nombre != null)
            {
                if (nombre != "IrWeb")
                {
                    if (nombre == "Descargar")
                    {
                        // Pops the format menu at the top-left corner of labContext, the small
                        // transparent label next to the download button.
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
                // The link is launched only when it parses as an absolute URI with an http or
                // https scheme; empty or relative values are ignored.
                if (Uri.TryCreate(fileName, UriKind.Absolute, out uri) && ((uri.Scheme == Uri.UriSchemeHttp) || (uri.Scheme == Uri.UriSchemeHttps)))
                {
                    Process.Start(fileName);
                }
            }
        }

        /// <summary>
        /// Picks the Google download link by the clicked item's position and loads it in the hidden
        /// webDownload browser. This handler is attached only when tipoVideo is 2, so VideoGoogle
        /// is set by then.
        /// </summary>
        private void OpcionDes_Click(object sender, EventArgs e)
        {
            string vidDescarga = "";
            MenuItem item = (MenuItem) sender;
            switch (item.Index)
            {
                case 0:
                    vidDescarga = this.VideoGoogle.vidDescargaAVI;
                    break;

                case 1:
                    vidDescarga = this.VideoGoogle.vidDescargaFLV;
                    break;

                case 2:
                    vidDescarga = this.VideoGoogle.vidDescargaMP4;
                    break;

                default:
                    break;
            }
            this.webDownload.Navigate(vidDescarga);
        }

        /// <summary>
        /// Handles two message codes from the base class: 0xA1 runs click actions, 0xA0 updates the
        /// tab and hover cursor. All tests subtract the window's Left and Top from the screen
        /// cursor position.
        /// </summary>
        private void VideoPlayer_zalvaTec_MouseEvent(Message m)
        {
            if (m.Msg == 0xA1)
            {
                // The close hit box only counts while the tab is visible; with CerrarX1 = 348 and
                // CerrarY1 = 15 it spans X 372–380 and Y 21–28.
                if (this.MostrarTab)
                {
                    Point position = Cursor.Position;
                    // Each comparison rereads Cursor.Position, so the test uses the current
                    // pointer, not a value captured once.
                    if ((position.X - base.Left) > (base.CerrarX1 + 23))
                    {
                        position = Cursor.Position;
                        if ((position.X - base.Left) < (base.CerrarX1 + 33))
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
                // Checked after the close box; each matched action returns, so at most one action
                // runs per click.
                Point raton = Cursor.Position;
                if ((raton.X - base.Left) > this.LogoX1)
                {
                    raton = Cursor.Position;
                    if ((raton.X - base.Left) < this.LogoX2)
                    {
                        raton = Cursor.Position;
                        if ((raton.Y - base.Top) > this.LogoY1)
                        {
                            raton = Cursor.Position;
                            if ((raton.Y - base.Top) < this.LogoY2)
                            {
                                Process.Start(Global.organizacionURL);
                                return;
                            }
                        }
                    }
                }
                raton = Cursor.Position;
                if ((raton.X - base.Left) > this.CreditosX1)
                {
                    raton = Cursor.Position;
                    if ((raton.X - base.Left) < this.CreditosX2)
                    {
                        raton = Cursor.Position;
                        if ((raton.Y - base.Top) > this.CreditosY1)
                        {
                            raton = Cursor.Position;
                            if ((raton.Y - base.Top) < this.CreditosY2)
                            {
                                Lanzador.MostrarCreditos();
                                return;
                            }
                        }
                    }
                }
            }
            // Hovering shows the close tab at once and starts the one-second poll that will hide
            // it later.
            if (m.Msg == 0xA0)
            {
                if (!this.MostrarTab)
                {
                    this.MostrarTab = true;
                    this.DibujaBase();
                }
                // The Enabled check keeps repeated hover messages from restarting the timer and
                // delaying its next tick.
                if ((this.cronoExtender != null) && !this.cronoExtender.Enabled)
                {
                    this.cronoExtender.Start();
                }
                Point raton = Cursor.Position;
                if ((raton.X - base.Left) > this.LogoX1)
                {
                    raton = Cursor.Position;
                    if ((raton.X - base.Left) < this.LogoX2)
                    {
                        raton = Cursor.Position;
                        if ((raton.Y - base.Top) > this.LogoY1)
                        {
                            raton = Cursor.Position;
                            if ((raton.Y - base.Top) < this.LogoY2)
                            {
                                // The cursor is set to a hand over the logo, credits, web button
                                // or close box but never reset here; it keeps whatever value was
                                // last assigned.
                                this.Cursor = Cursors.Hand;
                            }
                        }
                    }
                }
                raton = Cursor.Position;
                if ((raton.X - base.Left) > this.CreditosX1)
                {
                    raton = Cursor.Position;
                    if ((raton.X - base.Left) < this.CreditosX2)
                    {
                        raton = Cursor.Position;
                        if ((raton.Y - base.Top) > this.CreditosY1)
                        {
                            raton = Cursor.Position;
                            if ((raton.Y - base.Top) < this.CreditosY2)
                            {
                                this.Cursor = Cursors.Hand;
                            }
                        }
                    }
                }
                raton = Cursor.Position;
                if ((raton.X - base.Left) > this.WebX1)
                {
                    raton = Cursor.Position;
                    if ((raton.X - base.Left) < this.WebX2)
                    {
                        raton = Cursor.Position;
                        if ((raton.Y - base.Top) > this.WebY1)
                        {
                            raton = Cursor.Position;
                            if ((raton.Y - base.Top) < this.WebY2)
                            {
                                this.Cursor = Cursors.Hand;
                            }
                        }
                    }
                }
                if (this.MostrarTab)
                {
                    raton = Cursor.Position;
                    if ((raton.X - base.Left) > (base.CerrarX1 + 23))
                    {
                        raton = Cursor.Position;
                        if ((raton.X - base.Left) < (base.CerrarX1 + 33))
                        {
                            raton = Cursor.Position;
                            if ((raton.Y - base.Top) > (base.CerrarY1 + 5))
                            {
                                raton = Cursor.Position;
                                if ((raton.Y - base.Top) < (base.CerrarY1 + 14))
                                {
                                    this.Cursor = Cursors.Hand;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the designer container when disposing managed resources, then defers to the
        /// base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls: the visible browser fills the video area at (20, 56), webDownload
        /// is a small hidden browser used only for downloads, and labContext anchors the download
        /// menu. The resource background is replaced later in VideoPlayer_Load.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(VideoPlayer));
            this.labContext = new System.Windows.Forms.Label();
            this.webDownload = new WebBrowser();
            this.webBrowser = new MiWebBrowser();
            this.SuspendLayout();
            this.labContext.BackColor = Color.Transparent;
            this.labContext.Location = new Point(17, 331);
            this.labContext.Name = "labContext";
            this.labContext.Size = new Size(29, 14);
            this.labContext.TabIndex = 1;
            this.webDownload.Location = new Point(91, 22);
            this.webDownload.MinimumSize = new Size(20, 20);
            this.webDownload.Name = "webDownload";
            this.webDownload.ScrollBarsEnabled = false;
            this.webDownload.Size = new Size(52, 22);
            this.webDownload.TabIndex = 2;
            this.webDownload.Visible = false;
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new Point(20, 56);
            this.webBrowser.MinimumSize = new Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new Size(332, 272);
            this.webBrowser.TabIndex = 0;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = (Image) manager.GetObject("$this.BackgroundImage");
            base.ClientSize = new Size(372, 381);
            base.Controls.Add(this.webDownload);
            base.Controls.Add(this.labContext);
            base.Controls.Add(this.webBrowser);
            base.Name = "VideoPlayer";
            this.Text = "VideoPlayer";
            this.ResumeLayout(false);
        }
    }
}
