/*
 * Shows the web page at widURL in a popup that slides up from below the bottom-right corner of the
 * primary screen, stays tiempoEspera milliseconds, then slides back down and closes. The rise
 * waits for the page: Load builds three WinForms timers and starts navigation, and the
 * DocumentCompleted handler starts the rise timer. From then on, rise, wait and sink hand over
 * through their Tick handlers. The status field and the actX/actY position are shared by these
 * handlers and by mouse-over, which can hold the popup on screen. Static browser fields let a
 * caller resize or move the embedded browser for every popup created later.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using zenriVia;

namespace jalleVo
{
    public partial class WinNotificar : zalvaTec
    {
        /// <summary>
        /// Shared by all instances, with -1 keeping the designer value. The constructor applies
        /// width and height only as a pair, and X and Y only as a pair, so they must be set before
        /// a popup is created.
        /// </summary>
        public static int browserX = -1;
        public static int browserY = -1;
        public static int browserWidth = -1;
        public static int browserHeight = -1;
        /// <summary>
        /// Pixels moved per timer tick, for rising and sinking alike; set once in Load.
        /// </summary>
        private Int32 pixelsTick;
        /// <summary>
        /// Start point just below the screen; initY is also where the sink stops and the popup
        /// closes.
        /// </summary>
        private Int32 initX;
        private Int32 initY;
        private Int32 finX;
        private Int32 finY;
        /// <summary>
        /// Position the timers step; it is written to Location after each move.
        /// </summary>
        private Int32 actX;
        private Int32 actY;
        /// <summary>
        /// Created in Load, so they are null if Load never ran, which the BeforeClose handler
        /// checks.
        /// </summary>
        private System.Windows.Forms.Timer cronoAparecer;
        private System.Windows.Forms.Timer cronoDesaparecer;
        private System.Windows.Forms.Timer cronoEspera;

        /// <summary>
        /// Default page, replaced only by a constructor argument that is neither null nor empty.
        /// </summary>
        public string widURL = "http://www.google.com";
        /// <summary>
        /// 0: no inicializado
        /// 1: ACTIVO-aparecer
        /// 2: Cartel visible
        /// 3: desapareciendo
        /// 4: click detener
        /// </summary>
        private Int32 status = 1;
        /// <summary>
        /// Read once in Load: 500 / 10 gives 50 rise steps, and tiempoAparecer must be at least
        /// tickAparecer or that division leaves a zero divisor.
        /// </summary>
        public Int32 tiempoAparecer = 500;
        public Int32 tiempoEspera = 8000;
        private Int32 tickAparecer = 10;
        public WinNotificar(string widURL)
        {
            if(widURL != null && widURL != "")
            {
                this.widURL = widURL;
            }

            this.CerrarX1 = 291;
            this.CerrarY1 = 21;
            this.CerrarX2 = 314;
            this.CerrarY2 = 44;

            zalvaTec.LICENCIA = "00000000-0000-0000-0000-000000000000";
            InitializeComponent();

            if(WinNotificar.browserWidth != -1 && WinNotificar.browserHeight != -1)
            {
                wibBrowser.Width      = WinNotificar.browserWidth;
                wibBrowser.Height     = WinNotificar.browserHeight;
            }

            if(WinNotificar.browserX != -1 && WinNotificar.browserY != -1)
            {
                wibBrowser.Location      = new System.Drawing.Point(WinNotificar.browserX, WinNotificar.browserY);
            }

            // Must follow InitializeComponent, because both methods read BackgroundImage, which
            // the designer code sets.
            PosicionInicial();
            PosicionFinal();
            // Starts fully below the visible area, so the popup is not seen until the rise begins.
            this.Location = new System.Drawing.Point(initX, initY);
            this.zalvaTec_MouseOver += new zenriVia.Delegates.WidgetMouseOver(WinNotificar_zalvaTec_MouseOver);
            this.zalvaTec_BeforeClose += new zenriVia.Delegates.WidgetBeforeCloseHandler(WinNotificar_zalvaTec_BeforeClose);
            this.wibBrowser.Navigating += new WebBrowserNavigatingEventHandler(wibBrowser_Navigating);
            this.wibBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(wibBrowser_DocumentCompleted);
            this.Load += new EventHandler(WinNotificar_Load);
        }



        private void WinNotificar_Load(object sender, System.EventArgs e)
        {
            // Example: a 266 px image and 40 px outside the working area give difY 306, and 306 /
            // 50 = 6 px per tick. A difY under 50 divides to 0, which is replaced by 2 so the rise
            // can end.
            Int32 difY  = initY - finY;
            Int32 ticks = (tiempoAparecer / tickAparecer);
            pixelsTick  = (difY / ticks);
            if(pixelsTick == 0)
                pixelsTick = 2;

            cronoAparecer = new System.Windows.Forms.Timer();
            cronoAparecer.Interval = tickAparecer;
            cronoAparecer.Tick += new EventHandler(cronoAparecer_Tick);

            cronoEspera = new System.Windows.Forms.Timer();
            cronoEspera.Interval = tiempoEspera;
            cronoEspera.Tick += new EventHandler(cronoEspera_Tick);

            cronoDesaparecer = new System.Windows.Forms.Timer();
            cronoDesaparecer.Interval = tickAparecer;
            cronoDesaparecer.Tick += new EventHandler(cronoDesaparecer_Tick);

            actX = initX;
            actY = initY;

            this.zalvaTec_Dragable(false);

            try
            {
                // If Navigate throws, the popup closes before it ever appears, because the rise
                // waits for DocumentCompleted.
                this.wibBrowser.Navigate(this.widURL);
            }
            catch
            {
                this.Close();
            }
        }

        /// <summary>
        /// The slide starts only when the page has loaded, not at Load. It is skipped once the popup
        /// has risen (status 2 to 4), so a later page load cannot restart the cycle. The Sleep
        /// blocks the UI thread for 200 ms.
        /// </summary>
        void wibBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if(this.status == 1)
            {
                this.status = 1;
                System.Threading.Thread.Sleep(200);
                cronoAparecer.Start();
            }
        }

        void wibBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            
        }

        /// <summary>
        /// Reacts to mouse-over by phase. While rising nothing changes. While waiting, the wait is
        /// cancelled. While sinking, the sink is cancelled and the rise resumes. Both of these last
        /// cases set status 4, which nothing resets, so the popup stays until it is closed another
        /// way.
        /// </summary>
        private void DetenerMovimiento()
        {
            switch(status)
            {
                case 1: // aparecer: espero
                    break;
                case 2: // Visible: detener espera
                    cronoEspera.Stop();
                    this.status = 4;
                    break;
                case 3: // desaparecer: quedar visible y mostrar
                    cronoDesaparecer.Stop();
                    this.status = 4;
                    // The rise resumes from wherever the sink left actY; at the top,
                    // cronoAparecer_Tick sees status 4 and starts no wait.
                    cronoAparecer.Start();
                    break;
                default:
                    break;
            }
        }

        
        private void WinNotificar_zalvaTec_MouseOver()
        {
            DetenerMovimiento();
        }

        void WinNotificar_zalvaTec_BeforeClose()
        {
            if(cronoAparecer != null)
            {
                cronoAparecer.Stop();
                cronoAparecer.Dispose();
            }
            if(cronoDesaparecer != null)
            {
                cronoDesaparecer.Stop();
                cronoDesaparecer.Dispose();
            }
            if(cronoEspera != null)
            {
                cronoEspera.Stop();
                cronoEspera.Dispose();
            }
        }
        private void cronoAparecer_Tick(object sender, System.EventArgs e)
        {
            // A step can overshoot finY by up to pixelsTick - 1 pixels before the rise stops.
            if (actY <= finY)
            {
                cronoAparecer.Stop();

                // A popup held by mouse-over (status 4) stays up after reaching the top, with no
                // wait or sink.
                if (status != 4)
                {
                    status = 2;
                    IniciarEspera();
                }
            }
            else
            {
                actY -= pixelsTick;
                this.Location = new Point(actX, actY);
            }
        }

        private delegate void VoidIniciarEspera();
        private void IniciarEspera()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new VoidIniciarEspera(IniciarEspera));
            }
            cronoEspera.Start();
        }

        private void cronoEspera_Tick(object sender, EventArgs e)
        {
            cronoEspera.Stop();
            // Status 3 marks the sink so that a mouse-over can reverse it.
            status = 3;
            IniciarDesaparecer();
        }

        private delegate void VoidIniciarDesaparecer();
        private void IniciarDesaparecer()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new VoidIniciarDesaparecer(IniciarDesaparecer));
            }
            // The sink starts from the form's current Location rather than from actY.
            actX = this.Location.X;
            actY = this.Location.Y;
            cronoDesaparecer.Start();
        }

        private void cronoDesaparecer_Tick(object sender, EventArgs e)
        {
            // Closes once the top edge is at or below the screen height, which puts the popup
            // fully off screen.
            if (actY >= initY)
            {
                cronoDesaparecer.Stop();
                this.Close();
            }
            else
            {
                actY += pixelsTick;
                this.Location = new Point(actX, actY);
            }
        }

        private void PosicionInicial()
        {
            Int32 width  = Screen.PrimaryScreen.Bounds.Width;
            Int32 height = Screen.PrimaryScreen.Bounds.Height;
            // The right edge sits 10 px in from the screen's right edge, and the top edge sits at
            // the screen height.
            initX = (width - this.BackgroundImage.Width - 10);
            initY = height;
        }

        private void PosicionFinal()
        {
            Int32 width  = Screen.PrimaryScreen.Bounds.Width;
            Int32 height = Screen.PrimaryScreen.Bounds.Height;
            // This is the screen height outside the working area. For example, 1080 minus 1040
            // gives 40, so a 266 px image rests at finY = 1080 - 266 - 40 = 774.
            Int32 hWorkArea = Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;
            finX = (width - this.BackgroundImage.Width - 10);
            finY = (height - this.BackgroundImage.Height - hWorkArea);
        }

    }
}
