/*
 * Shows a notice, in Spanish when the language code is "es" and in English otherwise, that slides
 * up from below the bottom-right corner of the primary screen, stays tiempoEspera milliseconds,
 * then slides back down and closes. The constructor works out the start and end positions, and
 * Load builds three WinForms timers and starts the rise. Each timer's Tick hands over to the next
 * step: rise, then wait, then sink. The status field and the actX/actY position are shared by
 * these steps and by the mouse-over handler, which can hold the notice on screen. Clicking the
 * button raises ClickReiniciar, and the form does nothing else on that click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using zenriVia;

namespace jalleVo
{
    public partial class WinIdioma : zalvaTec
    {
        /// <summary>
        /// Raised with no arguments on each button click; the form stays open afterwards unless a
        /// subscriber closes it.
        /// </summary>
        public event DelegateReiniciar ClickReiniciar;

        private string Lang = "";
        /// <summary>
        /// Pixels moved per timer tick, the same for rising and sinking; set once in Load.
        /// </summary>
        private Int32 pixelsTick;
        /// <summary>
        /// Start point just below the screen; initY is also where the sink stops and the form
        /// closes.
        /// </summary>
        private Int32 initX;
        private Int32 initY;
        /// <summary>
        /// finY is the top edge where the rise stops, just above the part of the screen outside the
        /// working area.
        /// </summary>
        private Int32 finX;
        private Int32 finY;
        /// <summary>
        /// Position the timers step; it is written to Location after each move.
        /// </summary>
        private Int32 actX;
        private Int32 actY;
        /// <summary>
        /// 0: no inicializado
        /// 1: ACTIVO-aparecer
        /// 2: Cartel visible
        /// 3: desapareciendo
        /// 4: click detener
        /// </summary>
        private Int32 status = 1;
        /// <summary>
        /// Created in Load rather than the constructor, so they are null if Load never ran, which
        /// the BeforeClose handler checks.
        /// </summary>
        private System.Windows.Forms.Timer cronoAparecer;
        private System.Windows.Forms.Timer cronoDesaparecer;
        private System.Windows.Forms.Timer cronoEspera;
        
        /// <summary>
        /// Public so a caller can change them before the form loads; Load reads them once to build
        /// the timers and the step size, and tiempoAparecer must be at least tickAparecer or the
        /// step division has a zero divisor.
        /// </summary>
        public Int32 tiempoAparecer   = 500;
        public Int32 tiempoEspera     = 20000;
        private Int32 tickAparecer      = 10;
        public WinIdioma(string Lang)
        {
            this.Lang = Lang;
            LICENCIA = "00000000-0000-0000-0000-000000000000";
            this.CerrarX1 = 291;
            this.CerrarY1 = 21;
            this.CerrarX2 = 314;
            this.CerrarY2 = 44;
            InitializeComponent();

            // Any other code, including an empty one, gets the English text.
            if(Lang == "es")
            {
                labTexto.Text  = "Para que el cambio de idioma tenga efecto, es necesario recargar los widgets.";
                labTexto.Text += "\nHaga click en aceptar.";
            }
            else
            {
                labTexto.Text  = "Language change will take effect after widgets restart.";
                labTexto.Text += "\nClick button to proceed.";
            }
            this.picBoton.MouseEnter += new EventHandler(picBoton_MouseEnter);
            this.picBoton.MouseLeave += new EventHandler(picBoton_MouseLeave);

            // Must follow InitializeComponent, because both methods read BackgroundImage, which
            // the designer code sets.
            PosicionInicial();
            PosicionFinal();
            // Starts fully below the visible area so the rise slides it into view.
            this.Location = new System.Drawing.Point(initX, initY);
            this.zalvaTec_MouseOver += new zenriVia.Delegates.WidgetMouseOver(WinIdioma_zalvaTec_MouseOver);
            this.zalvaTec_BeforeClose += new zenriVia.Delegates.WidgetBeforeCloseHandler(WinIdioma_zalvaTec_BeforeClose);
            this.Load += new EventHandler(WinIdioma_Load);
        }

        private void WinIdioma_Load(object sender, System.EventArgs e)
        {        
            if(Lang == "es")
            {
                // Bitmap(Type, string) reads an embedded resource from the form's assembly, so
                // these names must match the embedded button images.
                picBoton.Image = new Bitmap(GetType(), "mimages.btn_aceptar.png");
            }
            else
            {
                picBoton.Image = new Bitmap(GetType(), "mimages.btn_accept.png");
            }

            // Example: a 182 px image and 40 px outside the working area give difY 222; 500 / 10 =
            // 50 ticks, so 222 / 50 = 4 px per tick.
            Int32 difY   = initY - finY;
            Int32 ticks  = (tiempoAparecer / tickAparecer);
            pixelsTick   = (difY / ticks);
            // A difY under the tick count divides to 0, and a step of 0 would never reach finY, so
            // 2 px is used instead.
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

            // Resets the position to the start point before the first tick moves it.
            actX = initX;
            actY = initY;

            this.zalvaTec_Dragable(false);
            this.zalvaTec_TopMost();
            // Only the rise starts here; the wait and the sink are started from the Tick handlers.
            cronoAparecer.Start();
        }

        /// <summary>
        /// Reacts to mouse-over by phase. While rising nothing changes, so the notice still goes on
        /// to wait and sink. While waiting, the wait is cancelled. While sinking, the sink is
        /// cancelled and the rise restarts from the current actY. Both of these last cases set
        /// status 4, which nothing resets, so the notice then stays until it is closed another way.
        /// </summary>
        private void DetenerMovimiento()
        {
            switch (status)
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
                    cronoAparecer.Start();
                    break;
                default:
                    break;
            }
        }
        private void WinIdioma_zalvaTec_MouseOver()
        {
            DetenerMovimiento();
        }

        void WinIdioma_zalvaTec_BeforeClose()
        {
            if (cronoAparecer != null)
            {
                cronoAparecer.Stop();
                cronoAparecer.Dispose();
            }
            if (cronoDesaparecer != null)
            {
                cronoDesaparecer.Stop();
                cronoDesaparecer.Dispose();
            }
            if (cronoEspera != null)
            {
                cronoEspera.Stop();
                cronoEspera.Dispose();
            }
        }
        private void cronoAparecer_Tick(object sender, System.EventArgs e)
        {
            // A step can overshoot: with 4 px steps over 222 px, the notice stops 2 px above finY
            // after 56 moves.
            if (actY <= finY)
            {
                cronoAparecer.Stop();

                // In status 4 the rise ends with no wait, so a notice held by mouse-over stays up.
                if (status != 4)
                {
                    status = 2;
                    IniciarEspera();
                }
            }
            else
            {
                actY -= pixelsTick;
                this.Location = new System.Drawing.Point(actX, actY);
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
            // Closes once the top edge is back at or below the screen height, which puts the
            // notice fully off screen.
            if (actY >= initY)
            {
                cronoDesaparecer.Stop();
                this.Close();
            }
            else
            {
                actY += pixelsTick;
                this.Location = new System.Drawing.Point(actX, actY);
            }
        }

        private void PosicionInicial()
        {
            Int32 width  = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            Int32 height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            // The right edge sits 10 px in from the screen's right edge; a top edge at the screen
            // height hides the whole form.
            initX = (width - this.BackgroundImage.Width - 10);
            initY = height;
        }

        private void PosicionFinal()
        {
            Int32 width  = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            Int32 height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            // This is the screen height outside the working area. For example, bounds of 1080 and
            // a working area of 1040 give 40, so a 182 px image rests at finY = 1080 - 182 - 40 =
            // 858.
            Int32 hWorkArea = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;
            finX = (width - this.BackgroundImage.Width - 10);
            finY = (height - this.BackgroundImage.Height - hWorkArea);
        }

        private void picBoton_Click(object sender, EventArgs e)
        {
            // Raised only when there is at least one subscriber.
            if(ClickReiniciar != null)
                ClickReiniciar();
        }

        private void picBoton_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Paired with MouseLeave, both wired in the constructor, so the hand cursor shows only
        /// over the button.
        /// </summary>
        private void picBoton_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }
    }
}
