/*
 * Runs a small borderless weather widget: it connects to a server on a worker thread, fetches
 * current conditions and a three-entry forecast, and paints everything into one background bitmap
 * that it hands to the base class. The two flags Conectando and Desconectado drive a small state
 * machine: a spinning preload image while connecting, a "sin conexión" panel with Connect and Help
 * buttons when offline, and the weather view once connected. Connecting follows a fixed timer
 * chain: LanzaConexion arms cronoConectar, its tick starts HebraConectar running LanzaHebra, and
 * LanzaHebra marshals back to Continuar or LanzaError. Continuar fetches the weather, and every
 * redraw also restarts the cronoConsultar refresh cycle. Mouse handling hit-tests the cursor
 * against fixed rectangles, expands the widget on hover and collapses it when the cursor leaves.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using zenriVia;

namespace NorroNia
{
    /// <summary>
    /// Widget form built on zalvaTec, which provides the mouse, before-close, background-change,
    /// form lookup and close-all hooks used below.
    /// </summary>
    public class Lanzador : zenriVia.zalvaTec
    {
        /// <summary>
        /// Parameterless delegate used to re-enter ActualizarTiempo on the UI thread through
        /// Invoke.
        /// </summary>
        public delegate void DelegateVoid();
        private System.ComponentModel.IContainer components = null;

        #region Campos Privados

        /// <summary>
        /// Executable name and instance number passed to the constructor; CargarValoresIniciales
        /// uses this pair as the key when it reads the stored settings.
        /// </summary>
        public string nombreExe;
        public int instancia;
        /// <summary>
        /// Language code; TextoAyuda picks English only when this is "en", so any other value gives
        /// the Spanish help text.
        /// </summary>
        public string idioma;

        private Bitmap auxFondo;
        
        private Bitmap FondoTop;
        private Bitmap FondoCen;
        private Bitmap FondoBot;
        private Bitmap FondoTab;
        /// <summary>
        /// Eight spinner frames, filled by CargaImagenes and indexed by BarberoNum while the widget
        /// is connecting.
        /// </summary>
        private Bitmap[] Barbero;
        private Bitmap botAyuda;
        private Bitmap botConectar;

        /// <summary>
        /// Current spinner frame, always kept in 0..7 by the modulo in cronoConectando_Tick.
        /// </summary>
        private int BarberoNum;
        /// <summary>
        /// Three forecast slots drawn in extended mode; "?" and "na" are the placeholder values
        /// used until a response is parsed.
        /// </summary>
        private Prevision[] Previsiones;

        /// <summary>
        /// One forecast entry, kept as raw strings from the server response; code also names the
        /// small icon resource to load.
        /// </summary>
        private struct Prevision
        {
            public string min;
            public string max;
            public string code;
        }
        
        /// <summary>
        /// True while the centre band is shown; it moves the bottom panel down by FondoCen.Height,
        /// and the logo and credits hit areas shift with it.
        /// </summary>
        public bool Extendido = false;
        /// <summary>
        /// True while the options tab (close and configure) is drawn; hover sets it and leaving the
        /// form clears it.
        /// </summary>
        private bool MostrarTab = false;

        /// <summary>
        /// Refresh timer; it is only started from ActualizarTiempo, so periodic refreshes begin
        /// after the first weather fetch.
        /// </summary>
        private System.Windows.Forms.Timer cronoConsultar;
        private System.Threading.Thread ThreadObtenerTiempo;
        /// <summary>
        /// One-second timer that decides whether to expand or collapse the widget based on where
        /// the cursor is.
        /// </summary>
        private System.Windows.Forms.Timer cronoExtender;
        private System.Threading.Thread HebraConectar;
        /// <summary>
        /// One-shot delay before the connect thread starts; reused for every reconnect attempt with
        /// a different Interval.
        /// </summary>
        private System.Windows.Forms.Timer cronoConectar;
        /// <summary>
        /// 50 ms spinner animation timer, so eight frames give a 400 ms loop.
        /// </summary>
        private System.Windows.Forms.Timer cronoConectando;

        //Tiempo a mostrar
        private string TiempoIcono = "na";
        /// <summary>
        /// "nd" means no temperature yet; DibujaBase shows "?" in that case.
        /// </summary>
        private string TiempoTemperatura = "nd";

        //Directivas Frontales
        private int LogoX1 = Lanzador.BaseLeft + 11;
        /// <summary>
        /// Coordinates are in form pixels. The static BaseLeft and BaseTop get their values before
        /// any instance initializer runs, so these sums use 20 and 50; for example the logo box
        /// spans x 31..61 and y 100..130, with exclusive bounds in the hit tests.
        /// </summary>
        private int LogoX2 = Lanzador.BaseLeft + 41;
        private int LogoY1 = Lanzador.BaseTop + 50;
        private int LogoY2 = Lanzador.BaseTop + 80;
        private int CreditosX1 = Lanzador.BaseLeft + 138;
        private int CreditosX2 = Lanzador.BaseLeft + 152;
        private int CreditosY1 = Lanzador.BaseTop + 50;
        private int CreditosY2 = Lanzador.BaseTop + 80;
        /// <summary>
        /// Tab, preload and text offsets are added to BaseLeft/BaseTop where they are used, unlike
        /// the Logo, Creditos, Ayuda and Conectar values, which already include them.
        /// </summary>
        private int TabX1 = 157;
        private int TabY1 = 10;
        private int PreloadX1 = 64;
        private int PreloadY1 = 7;
        /// <summary>
        /// The Help and Connect boxes are used both as draw positions and as hit-test bounds, so
        /// moving a button means changing only these values; the Help button is 48 by 25 pixels and
        /// the Connect button 62 by 26.
        /// </summary>
        private int AyudaX1 = 20 + Lanzador.BaseLeft;
        private int AyudaX2 = 20 + Lanzador.BaseLeft + 48;
        private int AyudaY1 = 20 + Lanzador.BaseTop;
        private int AyudaY2 = 20 + Lanzador.BaseTop + 25;
        private int ConectarX1 = 83 + Lanzador.BaseLeft;
        private int ConectarX2 = 83 + Lanzador.BaseLeft + 62;
        private int ConectarY1 = 19 + Lanzador.BaseTop;
        private int ConectarY2 = 19 + Lanzador.BaseTop + 26;
        private int TextoX1 = 53;
        private int TextoY1 = Lanzador.BaseTop + 4;

        /// <summary>
        /// Top-left origin of the panel inside the 200x200 bitmap that every layout position is
        /// measured from.
        /// </summary>
        private static int BaseLeft = 20;
        private static int BaseTop = 50;

        /// <summary>
        /// Starts as connecting and not offline, so the first paint after Load shows the spinner.
        /// </summary>
        private bool Desconectado = false;
        private bool Conectando = true;

        #endregion

        /// <summary>
        /// Created in LanzaHebra before the first Invoke; SinConexion also reuses DelegateError, so
        /// it relies on at least one connect attempt having run.
        /// </summary>
        private ThreadDelegateContinuar DelegateContinuar;
        private ThreadDelegateError DelegateError;

        #region Inicializacion.
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            //
            // Lanzador
            //
            this.SuspendLayout();
            
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(47, 21);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Lanzador";
            this.Text = "NorroNia";
            
            this.ResumeLayout(false);
        }
        
        #endregion

        /// <summary>
        /// Order matters: images must be loaded before FondoBase reads their heights, and the
        /// timers and forecast slots are only created later in Lanzador_Load.
        /// </summary>
        public Lanzador(string nombreExe, int instancia, string idioma)
        {
            LICENCIA = "00000000-0000-0000-0000-000000000000";
            this.nombreExe = nombreExe;
            this.instancia = instancia;
            this.idioma = idioma;
            InitializeComponent();
            CargaImagenes();
            
            //Dibuja fondo inicial
            BackgroundImage = this.FondoBase();
            
            //Asigna manejadores de eventos zalvaTec
            base.zalvaTec_MouseEvent += new zenriVia.Delegates.WidgetMouseEventHandler(Lanzador_zalvaTec_MouseEvent);
            
            base.zalvaTec_BeforeClose += new zenriVia.Delegates.WidgetBeforeCloseHandler(Lanzador_zalvaTec_BeforeClose);
            
            this.Load += new System.EventHandler(this.Lanzador_Load);
        }

        /// <summary>
        /// Builds the initial collapsed background by stacking the bottom panel directly under the
        /// top panel at the base origin, with no tab, state overlay or weather text.
        /// </summary>
        private Bitmap FondoBase()
        {
            Bitmap objBitmap = new Bitmap(200, 200);

            Dibuja objDibuja = new Dibuja();

            objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, FondoTop, BaseLeft, BaseTop);
            objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, FondoBot, BaseLeft, BaseTop + FondoTop.Height);

            return objBitmap;
        }

        /// <summary>
        /// Stops and disposes the refresh and expand timers and disposes the spinner and connect
        /// timers, each guarded by a null check because they are created in Load and LanzaConexion.
        /// </summary>
        private void Lanzador_zalvaTec_BeforeClose()
        {
            if (cronoConsultar != null)
            {
                if (cronoConsultar.Enabled)
                    cronoConsultar.Stop();

                cronoConsultar.Dispose();
            }

            if (cronoExtender != null)
            {
                if (cronoExtender.Enabled)
                    cronoExtender.Stop();

                cronoExtender.Dispose();
            }

            // The spinner and connect timers stop too, offline or connecting.
            if (cronoConectando != null) cronoConectando.Dispose();
            if (cronoConectar != null) cronoConectar.Dispose();
        }

        /// <summary>
        /// Timers are created here rather than in the constructor. LanzaConexion only arms a 1.5 s
        /// timer, so CargarValoresIniciales finishes on the UI thread before any tick can fire, and
        /// Continuar therefore sees the loaded location code.
        /// </summary>
        private void Lanzador_Load(object sender, EventArgs e)
        {
            //Inicializa Variables
            cronoConsultar = new System.Windows.Forms.Timer();
            cronoConsultar.Interval = Global.IntervaloActualizacion;
            cronoConsultar.Tick += new System.EventHandler(this.cronoConsultar_Tick);

            cronoExtender = new System.Windows.Forms.Timer();
            cronoExtender.Interval = 1000;
            cronoExtender.Tick += new System.EventHandler(this.cronoExtender_Tick);

            // Values assigned to the inherited Cerrar box fields.
            CerrarX1 = 11;
            CerrarX2 = 22;
            CerrarY1 = 66;
            CerrarY2 = 78;

            // Every slot is filled with placeholders so the extended view can draw before any
            // forecast has arrived.
            Previsiones = new Prevision[3];

            Previsiones[0].min = "?";
            Previsiones[0].max = "?";
            Previsiones[0].code = "na";
            Previsiones[1].min = "?";
            Previsiones[1].max = "?";
            Previsiones[1].code = "na";
            Previsiones[2].min = "?";
            Previsiones[2].max = "?";
            Previsiones[2].code = "na";

            LanzaConexion();
            CargarValoresIniciales();
        }

        /// <summary>
        /// Loads all bitmaps from embedded resources; only the centre band is localised, chosen by
        /// Start.idioma rather than by this instance's idioma field.
        /// </summary>
        private void CargaImagenes()
        {
            jalleVo.Util objUtil = new jalleVo.Util();

            if (Start.idioma == "es")
                FondoCen = objUtil.ImagenDeRecursos("Complementos.imagenes.win_cen.png");
            else
                FondoCen = objUtil.ImagenDeRecursos("Complementos.imagenes_en.win_cen_en.png");
                
            FondoTop = objUtil.ImagenDeRecursos("Complementos.imagenes.win_top.png");
            FondoBot = objUtil.ImagenDeRecursos("Complementos.imagenes.win_bot.png");
            FondoTab = objUtil.ImagenDeRecursos("Complementos.imagenes.pestaña.png");
            botAyuda = objUtil.ImagenDeRecursos("Complementos.imagenes.bot_ayuda.png");
            botConectar = objUtil.ImagenDeRecursos("Complementos.imagenes.bot_conectar.png");

            Barbero = new Bitmap[8];
            // Frames preload_1 to preload_8 are stored at indexes 0 to 7.
            for (int f = 0; f < 8; f++)
            {
                Barbero[f] = objUtil.ImagenDeRecursos("Complementos.imagenes.preload.preload_" + (f + 1).ToString() + ".png");
            }
        }
        
        /// <summary>
        /// Copies the stored alias and location code into Global; when no stored entry exists it
        /// returns early and leaves both Global values unchanged.
        /// </summary>
        private void CargarValoresIniciales()
        {
            Common.RegWidget objReg = new Common.RegWidget();
            if (!Common.RegWidget.BeonExiste()) return; //sin registro: sin localidad
            objReg.Load(this.nombreExe, this.instancia);

            Global.ClimaProvincia = objReg.Alias;
            Global.ClimaCodigo = objReg.GetValor(this.nombreExe, this.instancia, "Localizacion");
        }

        /// <summary>
        /// Redraws the whole background from scratch into a new 200x200 bitmap. Layers are drawn in
        /// order (top panel, tab, centre and bottom or just bottom, then the state overlay), so
        /// later layers paint over earlier ones.
        /// </summary>
        public void DibujaBase()
        {
            Bitmap objBitmap = new Bitmap(200, 200);
            Dibuja objDibuja = new Dibuja();
            objDibuja.Fuente = "Arial";
            objDibuja.Tamano = 12;
            jalleVo.Util objUtil = new jalleVo.Util();

            //Dibuja la imagen superior de fondo (se sobreentiende)
            objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, FondoTop, BaseLeft, BaseTop);

            //Dibuja la pestaña de opciones
            if (MostrarTab)
            {
                // The tab sits at x 177, y 60, next to the top panel, and the close and configure
                // hit boxes are measured from this same point.
                objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, FondoTab, BaseLeft + TabX1, BaseTop + TabY1);
            }

            //Dibuja el fondo central si esta extendido
            if (Extendido)
            {
                // In extended mode the bottom panel is pushed down by the centre band's height.
                objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, FondoCen, BaseLeft, BaseTop + FondoTop.Height);

                //Dibuja el fondo inferior (bajo el central)
                objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, FondoBot, BaseLeft, BaseTop + FondoTop.Height + FondoCen.Height);
            }
            else
            {
                //Dibuja la imagen inferior de fondo (se sobreentiende)
                objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, FondoBot, BaseLeft, BaseTop + FondoTop.Height);
            }
            // Spinner while connecting takes priority; the offline panel shows only when offline
            // and not connecting; otherwise the weather view is drawn.
            if (Desconectado || Conectando)
            {
                if (Conectando)
                {
                    objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, Barbero[BarberoNum], BaseLeft + PreloadX1, BaseTop + PreloadY1);
                }
                if (Desconectado && !Conectando)
                { //Muestra zona de sin conexion
                    // TextoX1 is applied as-is, without BaseLeft, unlike most other positions.
                    objDibuja.PosX = TextoX1;
                    objDibuja.PosY = TextoY1;
                    objDibuja.ColorFuente = "F5F352"; 
                    objDibuja.Sombra = false;
                    objDibuja.Tamano = 10;
                    objDibuja.PonTexto(objBitmap, "sin conexión.");
                    objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, botConectar, ConectarX1, ConectarY1);
                    objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, botAyuda, AyudaX1, AyudaY1);
                }
            }
            else
            {
                //Dibuja la Temperatura
				string Texto; 		
				// The location name is capped at its first 20 characters so it fits left of the
				// right-aligned edge.
				string provincia = Global.ClimaProvincia;
				
				if(provincia != null)
				{
					if(provincia.Length > 20)
					{
						provincia = provincia.Substring(0, 20);
					}
				}



                // Converts the temperature for display, e.g. "-3" becomes "-3º" and the "nd"
                // sentinel becomes "?".
                if (TiempoTemperatura == "nd")
                {
                    Texto = "?";
                }
                else
                {
                    Texto = TiempoTemperatura + "º";
                }

                objDibuja.Tamano = 16;
                // Right-aligns the temperature so its right edge lands at x 175; a 30-pixel-wide
                // text gets PosX 145.
                objDibuja.PosX = Lanzador.BaseLeft + 155 - Convert.ToInt32(objDibuja.AnchoFuente(objBitmap, Texto).Width);
                objDibuja.PosY = Lanzador.BaseTop + 4;
                objDibuja.PonTexto(objBitmap, Texto);
                objDibuja.Tamano = 8;
                //calcula el numero en pixeles del texto definido por el formato establecido.
                objDibuja.PosX = Lanzador.BaseLeft + 148 - Convert.ToInt32(objDibuja.AnchoFuente(objBitmap, provincia).Width);
                // The location line is right-aligned to x 168 in the same way, measured after the
                // font size drops to 8.
                objDibuja.PosY = Lanzador.BaseTop + 29;
                objDibuja.Sombra = false;
                objDibuja.PonTexto(objBitmap, provincia);

                //Dibujar el icono
                objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, objUtil.ImagenDeRecursos("Complementos.imagenes.iconos." + TiempoIcono + ".png"), Lanzador.BaseLeft, Lanzador.BaseTop - 15);

                if (Extendido)
                {
                    //Dibujar los iconos de las siguientes temperaturas
                    objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, objUtil.ImagenDeRecursos("Complementos.imagenes.iconos_chico." + Previsiones[0].code + ".png"), Lanzador.BaseLeft + 7, Lanzador.BaseTop + 50);
                    // Forecast icons are placed 51 pixels apart at x offsets 7, 58 and 109, each
                    // loaded by its code from the small-icon resources.
                    objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, objUtil.ImagenDeRecursos("Complementos.imagenes.iconos_chico." + Previsiones[1].code + ".png"), Lanzador.BaseLeft + 58, Lanzador.BaseTop + 50);
                    objBitmap = (Bitmap)objDibuja.PonImagen(objBitmap, objUtil.ImagenDeRecursos("Complementos.imagenes.iconos_chico." + Previsiones[2].code + ".png"), Lanzador.BaseLeft + 109, Lanzador.BaseTop + 50);

                    //Escribir textos al pie de cada imagen
                    objDibuja.PosY = Lanzador.BaseTop + 95;
                    // Under each icon the maximum is drawn 5 pixels right of the icon with a
                    // shadow, and the minimum 23 pixels right without one.
                    objDibuja.Sombra = false;
                    
                    //Max 1
                    objDibuja.PosX = Lanzador.BaseLeft + 12;
                    objDibuja.Sombra = true;
                    objDibuja.PonTexto(objBitmap, Previsiones[0].max + "º");
	    
                    //Min 1
                    objDibuja.PosX = Lanzador.BaseLeft + 30;
                    objDibuja.Sombra = false;
                    objDibuja.PonTexto(objBitmap, Previsiones[0].min + "º");
	    
                    // Max 2
                    objDibuja.PosX = Lanzador.BaseLeft + 63;
                    objDibuja.Sombra = true;
                    objDibuja.PonTexto(objBitmap, Previsiones[1].max + "º");
	    
                    //Min 2
                    objDibuja.PosX = Lanzador.BaseLeft + 81;
                    objDibuja.Sombra = false;
                    objDibuja.PonTexto(objBitmap, Previsiones[1].min + "º");
	    
                    //Max 3
                    objDibuja.PosX = Lanzador.BaseLeft + 114;
                    objDibuja.Sombra = true;
                    objDibuja.PonTexto(objBitmap, Previsiones[2].max + "º");
	    
                    //Min 3
                    objDibuja.PosX = Lanzador.BaseLeft + 132;
                    objDibuja.Sombra = false;
                    objDibuja.PonTexto(objBitmap, Previsiones[2].min + "º");
                } //if Extendido
            } //if else //Dibuja zona de conexion
            
            // The finished bitmap goes to the base class in one call; nothing is drawn onto the
            // form directly.
            base.zalvaTec_CambiarFondo(objBitmap);
        }
        
        #region Obtener el tiempo	
        /// <summary>
        /// Runs on a worker thread. It sends a CLIMASINFO request for the current location, with
        /// the code XML-escaped into the ID attribute, parses the reply with regular expressions
        /// and then hands off to ActualizarTiempo. With no location code it skips the request but
        /// still redraws.
        /// </summary>
        public void ObtenerTiempo()
        {
            if (Global.ClimaCodigo != "")
            {
                string respTiempo = Global.Conexion.Enviar("CLIMASINFO", "<CLIMASINFO ID=\"" + System.Security.SecurityElement.Escape(Global.ClimaCodigo) + "\" />");

                // A null reply leaves the previous values in place and returns without redrawing.
                if(respTiempo==null)
                {
                    return;
                }
                // Fresh slots; each one is filled by the loop below, whether or not its pattern
                // matches.
                Previsiones = new Prevision[3];
				       	
                //capturo las temperaturas
                Match m = Regex.Match(respTiempo, "temp=\"(?<temp>-?\\w+?)\".*code=\"(?<code>\\w+?)\"");

                // The pattern takes the first temp="..." and, because .* is greedy, the last
                // code="..." after it; e.g. temp="-3" ... code="26" gives temperature "-3" and
                // icon "26". Values must be word characters with an optional leading minus.
                if (m.Success)
                {
                    TiempoIcono = m.Groups["code"].Value;
                    TiempoTemperatura = m.Groups["temp"].Value;
                }
                else
                {
                    //Capturar error
                    TiempoIcono = "na";
                    TiempoTemperatura = "na";
                }
                
                // For i = 2 the pattern looks for min2="...", then max2="...", then code2="..." in
                // that order; if any one is missing, that slot falls back to "?", "?" and "na".
                for (int i = 1; i <= 3; i++)
                {
                    m = Regex.Match(respTiempo, "min" + i + "=\"(?<min>-?\\w+?)\".*max" + i + "=\"(?<max>-?\\w+?)\".*code" + i + "=\"(?<code>\\w+?)\"");

                    if (m.Success)
                    {
                        Previsiones[i - 1].min = m.Groups["min"].Value;
                        Previsiones[i - 1].max = m.Groups["max"].Value;
                        Previsiones[i - 1].code = m.Groups["code"].Value == "" ? "na" : m.Groups["code"].Value;
                    }
                    else
                    {
                        Previsiones[i - 1].min = "?";
                        Previsiones[i - 1].max = "?";
                        Previsiones[i - 1].code = "na";
                    }
                }
            } //if Global.ClimaCodigo

            ActualizarTiempo();
        }
        
        /// <summary>
        /// Marshals itself onto the UI thread with Invoke when called from the worker, because the
        /// timer and the redraw must run there.
        /// </summary>
        private void ActualizarTiempo()
        {
            if(this.InvokeRequired)
            {
                this.Invoke(new DelegateVoid(ActualizarTiempo));
                return;
            }
            
            //Detiene los cronos para evitar que se puedan acumular
            cronoConsultar.Stop();
            
            // Stopping before the redraw and starting after it restarts the refresh interval, so
            // the next fetch comes one full interval after this one.
            DibujaBase();

            //Reinicia cronos
            cronoConsultar.Start();
        }
        #endregion
        
        #region Estado de la conexion
        /// <summary>
        /// Prepares the connect thread without starting it, starts the spinner and arms a 1.5 s
        /// timer whose tick starts the thread.
        /// </summary>
        public void LanzaConexion()
        {
            // Hebra para iniciar la conexion (so no se quede el AutoRun pillado)
            HebraConectar = new Thread(new ThreadStart(LanzaHebra));
            // The thread is created here and started only in cronoConectar_Tick.
            HebraConectar.Name = "Iniciar conexión";

            //Barra de carga
            Conectando = true;
            cronoConectando = new System.Windows.Forms.Timer();
            cronoConectando.Interval = 50;
            cronoConectando.Tick += new EventHandler(this.cronoConectando_Tick);
            cronoConectando.Start();

            //Inica cronometro para intentar conectar	
			cronoConectar = new System.Windows.Forms.Timer();
			// One-shot delay; the tick stops the timer first, so the thread start is attempted
			// only once per arming.
			cronoConectar.Interval = 1500; 
			cronoConectar.Tick += new EventHandler(this.cronoConectar_Tick);
			cronoConectar.Start();	
        }
        
        /// <summary>
        /// A Thread object can be started only once, so every path that re-arms this timer
        /// (LanzaError and Reconectar) first replaces HebraConectar with a new thread.
        /// </summary>
        private void cronoConectar_Tick(object sender, System.EventArgs e)
		{
			cronoConectar.Stop(); 
			// cronometro para dar tiempo a que se muestren las imagenes
			// de conexion en negro para poder conectar. 
			HebraConectar.Start();			
		}
        
        /// <summary>
        /// Worker body: it builds a new client, sets the static connection settings and connects,
        /// then uses Invoke to run Continuar or LanzaError on the UI thread depending on the
        /// Conectado result.
        /// </summary>
        private void LanzaHebra()
        {
		    Global.Conexion = new MetaClient.ClientConex();

            DelegateContinuar = new ThreadDelegateContinuar(this.Continuar);
			DelegateError     = new ThreadDelegateError(this.LanzaError);
            
			MetaClient.ClientConex.ACTIVATIONKEY = "YOUR_ACTIVATION_KEY";
            // The connection key, host and port come from Global, so changing the server means
            // changing those values, not this method.
            MetaClient.ClientConex.CONNECTIONKEY = Global.ClaveConexion;
			MetaClient.ClientConex.Host = Global.ServerAddress;
			MetaClient.ClientConex.Port = Global.ServerPort;
			MetaClient.ClientConex.Organizacion = "1";
			
			// Conectar is called on the worker so a slow connect does not block the UI thread, and
			// the Conectado flag is read right after it.
			Global.Conexion.Conectar();
            
            if (!Global.Conexion.Conectado)
            {
                Global.HayConexion = false;
                this.Invoke(this.DelegateError);
            }
            else
            {
                Global.HayConexion = true;
                this.Invoke(this.DelegateContinuar);
            }
        }

        /// <summary>
        /// Runs on the UI thread after a successful connect. It hooks the disconnect event, leaves
        /// the connecting state, redraws, and then either opens preferences modally when no
        /// location is set or starts the first weather fetch.
        /// </summary>
        public void Continuar()
		{
			// Terminamos la hebra
			this.Cursor = Cursors.WaitCursor;
            
			if (HebraConectar.IsAlive) 
                HebraConectar.Abort();

			this.Cursor = Cursors.Default;
			
			// Realizamos la conexion
			Global.Conexion.ErrorDesconexion += new MetaClient.ErrorDesconexionEvent(SinConexion);
			// SinConexion is hooked to the client just created in LanzaHebra; SinConexion removes
			// this handler before reconnecting, so each client keeps at most one subscription.
			Console.WriteLine("Conectado");
			
			Desconectado = false;
			
			// Ocultamos la barra de carga
			Conectando = false;
			// Clearing Conectando before this redraw switches DibujaBase from the spinner to the
			// weather view.
			cronoConectando.Stop();
			DibujaBase();

			if (Global.ClimaCodigo == "")
			{
				this.MostrarPreferencias(true);				
			}
			else
			{
                // Hebra para obtener el tiempo
                if (ThreadObtenerTiempo == null || !ThreadObtenerTiempo.IsAlive)
                {
                    // A new fetch thread starts only when none is running, so a fetch already in
                    // progress is never doubled.
                    ThreadObtenerTiempo = new Thread(new ThreadStart(ObtenerTiempo));
                    ThreadObtenerTiempo.Name = "Obtener tiempo";
                    ThreadObtenerTiempo.Start();
                }
			}
		}
        
        /// <summary>
        /// Runs on the UI thread after a failed connect or a lost connection. It shows the offline
        /// panel, prepares a fresh connect thread and re-arms cronoConectar with
        /// Global.TmpReconexion, so retries repeat until one succeeds.
        /// </summary>
        public void LanzaError()
		{
			// No podemos realizar la conexion
			Desconectado = true;
			// With Desconectado true and Conectando false, DibujaBase draws the offline text and
			// the Connect and Help buttons.
			Conectando = false;
			this.Cursor = Cursors.Default;
			DibujaBase();
			
			if(HebraConectar.IsAlive) 
                HebraConectar.Abort();

			HebraConectar = new Thread(new ThreadStart(this.LanzaHebra));
			HebraConectar.Name = "Iniciar:290";
			
			// sin conexion realiza una nueva busqueda al pasado un tiempo

			Console.WriteLine("Desconectado, vamos a intentar reconectar.");
			
			// The retry uses Global.TmpReconexion instead of the first 1.5 s delay; the same timer
			// then starts the new thread in cronoConectar_Tick.
			cronoConectar.Interval = Global.TmpReconexion;
			
			// cronometro para dar tiempo a que se muestran las imagenes
			// de conexion en negro para poder conectar. 
			cronoConectar.Start();
		}

        private void cronoConectando_Tick(object sender, EventArgs e)
		{
			// Barra de carga
			cronoConectando.Stop();
			
            // Advances the spinner frame and wraps at the array length, e.g. frame 7 becomes
            // (7+1)%8 = 0.
            BarberoNum = (BarberoNum + 1) % this.Barbero.Length;
			
			DibujaBase();
			cronoConectando.Start();
		}

        /// <summary>
        /// Called from the Connect button: it cancels any pending attempt, replaces the thread,
        /// goes back into the connecting state with the spinner and schedules a new attempt 2.5 s
        /// later.
        /// </summary>
        public void Reconectar(bool desde_boton)
		{
			// Reconectar
			cronoConectar.Stop();
			
			// The null check covers a call made before any connect thread exists.
			if(HebraConectar != null && HebraConectar.IsAlive) 
                HebraConectar.Abort();
			// A Thread object starts only once, so the next tick gets a fresh one.
			HebraConectar = new Thread(new ThreadStart(this.LanzaHebra));
			HebraConectar.Name = "Iniciar conexión";
			
			// Desconectado stays true during the retry, so if the attempt fails, LanzaError finds
			// the same flags it sets.
			Desconectado = true;
			cronoConectar.Interval = 2500; // mucho tiempo
			
			Console.WriteLine("Iniciando reconexión");
			
			Conectando = true;
			DibujaBase();
			cronoConectando.Start();
			
			// cronometro para dar tiempo a que se muestren las imagenes
			// de conexion en negro para poder conectar. 
			cronoConectar.Start();
		}

        /* Si perdemos la conexion */
        public void SinConexion()
		{
			// Unhooks itself first so the discarded client no longer calls back into this form.
			Global.Conexion.ErrorDesconexion -= new MetaClient.ErrorDesconexionEvent(SinConexion);
						
			// The preferences window is closed explicitly, and then every form except "Lanzador"
			// is closed through the base helper.
			if (this.zalvaTec_FormRef("Preferencias") != null)
			{
				Form frmPref = this.zalvaTec_FormRef("Preferencias");
				frmPref.Close();
			}
			
			string[] excepciones = { "Lanzador" };
			this.zalvaTec_CloseAllExcept(excepciones);
			
            // Show es necesario para que no de un error, ya que se ha ocultado ese formulario.
            Show();
            // Invoke runs LanzaError on the UI thread even when the disconnect event is raised
            // from another thread.
            Invoke(this.DelegateError);
		}
        #endregion

        #region Funciones de la Interfaz
        
        private void MuestraAyuda()
        {
            // Shows the help tooltip centred over the Help button, at x 68 and y 70.
            new ToolTip(this, TextoAyuda(), new Point((AyudaX1 + AyudaX2) / 2, AyudaY1)).Show();
        }

        /// <summary>
        /// Periodic refresh: it starts a new fetch thread unless the previous one is still running,
        /// so slow fetches are skipped rather than stacked.
        /// </summary>
        private void cronoConsultar_Tick(object sender, System.EventArgs e)
        {
            //Inicializa la hebra para obtener el tiempo (si no existe la crea)
            if (ThreadObtenerTiempo == null || !ThreadObtenerTiempo.IsAlive)
            {
                ThreadObtenerTiempo = new Thread(new ThreadStart(this.ObtenerTiempo));
                ThreadObtenerTiempo.Name = "Obtener tiempo";
                ThreadObtenerTiempo.Start();
            }
        }

        /// <summary>
        /// Checks the cursor against the form's screen bounds with strict comparisons. Inside and
        /// collapsed, it expands and stops polling; inside and already expanded, it keeps polling;
        /// outside, it hides the tab and collapses. After expanding, polling resumes only when a
        /// later hover restarts the timer.
        /// </summary>
        private void cronoExtender_Tick(object sender, System.EventArgs e)
        {
            cronoExtender.Stop();

            if ((System.Windows.Forms.Cursor.Position.X > this.Left) && (System.Windows.Forms.Cursor.Position.X < (this.Left + this.Width)) && (System.Windows.Forms.Cursor.Position.Y > this.Top) && (System.Windows.Forms.Cursor.Position.Y < (this.Top + this.Height)))
            {

                if (!Extendido)
                {
                    Extendido = true;
                    this.DibujaBase();
                }
                else
                {
                    cronoExtender.Start();
                }
            }
            else
            {
                // Each change triggers its own redraw, so leaving with both the tab and the
                // expansion active redraws twice.
                if (MostrarTab)
                {
                    MostrarTab = false;
                    this.DibujaBase();
                }
                if (Extendido)
                {
                    Extendido = false;
                    this.DibujaBase();
                }
            }
        }

        private void MostrarCreditos()
        {
            // Passes the application name, the version and the same help text used by the tooltip.
            Start.VerCreditos(Global.NombreAplicacion, Global.Version, TextoAyuda());
        }

        private string TextoAyuda()
        {
            string strAyuda = "";

            if (idioma == "en")
            {
                strAyuda = "NorroNia shows you live weather and forecasts.";
            }
            else
            {
                strAyuda = "Norronia le permite estar informado sobre el tiempo de su ciudad.";
            }

            return strAyuda;
        }

        private void MostrarPreferencias()
        {
            MostrarPreferencias(false);
        }

        /// <summary>
        /// Opens the single preferences window, or brings the existing one forward through
        /// zalvaTec_TopMost; Global.objPreferencias is the shared slot that marks whether one is
        /// open.
        /// </summary>
        private void MostrarPreferencias(bool Modal)
        {
            if (Global.objPreferencias == null)
            {
                Global.objPreferencias = new Preferencias(Modal, this);

                //Variables auxiliares para posicionar la ventana
                int posx;
                int posy;

                // If the window would run past the primary screen's right edge, it is
                // right-aligned with the widget instead; e.g. X 1800, width 300, widget 200 on a
                // 1920-wide screen gives 2100 > 1920, so posx = 1800 - 300 + 200 = 1700.
                if ((this.Location.X + Global.objPreferencias.Width) > Screen.PrimaryScreen.Bounds.Width)
                {
                    posx = this.Location.X - Global.objPreferencias.Width + this.Width;
                }
                else
                {
                    posx = this.Location.X;
                }

                // Normally the window's bottom sits 65 pixels below the widget's top; if that
                // would put its top above 0 (e.g. Y 100 and height 250 give -85), it opens just
                // below the widget instead.
                if (((this.Location.Y - Global.objPreferencias.Height) + 65) < 0)
                {
                    posy = this.Location.Y + this.Height;
                }
                else
                {
                    posy = (this.Location.Y - Global.objPreferencias.Height) + 65;
                }

                // Clearing the shared slot on dispose lets the next call create a new window
                // instead of trying to reuse a disposed one.
                Global.objPreferencias.Disposed += new EventHandler(this.objPreferencias_Disposed);

                Global.objPreferencias.Location = new System.Drawing.Point(posx, posy);

                Global.objPreferencias.Show();
            }
            else
            {
                Global.objPreferencias.zalvaTec_TopMost();
            }
        }

        /// <summary>
        /// Empties the shared slot so the next MostrarPreferencias call builds a new window.
        /// </summary>
        void objPreferencias_Disposed(object sender, EventArgs e)
        {
            Global.objPreferencias = null;
        }
               
        private void AyudaClick()
        {
            this.MuestraAyuda();
		}
        #endregion

        #region Funcionalidad Generica Control y Teclado
            /// <summary>
            /// Handles the non-client mouse messages forwarded by the base class: 0xA1
            /// (WM_NCLBUTTONDOWN) runs click actions and 0xA0 (WM_NCMOUSEMOVE) handles hover.
            /// Cursor positions are made form-relative by subtracting Left and Top before they are
            /// compared with the boxes.
            /// </summary>
            private void Lanzador_zalvaTec_MouseEvent(System.Windows.Forms.Message m)
            {
                // A click that hits a box performs its action and returns before base.WndProc, so
                // the click is not passed on; clicks outside every box fall through to
                // base.WndProc.
                if (m.Msg == 0xA1) //clic izquierdo
                {
                if (!Extendido)
                {
                    if ((System.Windows.Forms.Cursor.Position.X - this.Left) > LogoX1 && 
                        (System.Windows.Forms.Cursor.Position.X - this.Left) < LogoX2 && 
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) > LogoY1 && 
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) < LogoY2
                    )
                    {
                        Process.Start(Global.organizacionURL);
                        return;
                    }
					
					if ((System.Windows.Forms.Cursor.Position.X - this.Left) > CreditosX1 && 
                        (System.Windows.Forms.Cursor.Position.X - this.Left) < CreditosX2 && 
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) > CreditosY1 && 
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) < CreditosY2
                    )
                    {
                        this.MostrarCreditos();
                        return;
                    }
                }
                //objetos en Modo extendido
                else
                {
                    // In extended mode the logo and credits sit on the bottom panel, which has
                    // moved down by the centre band's height, so their Y bounds shift by
                    // FondoCen.Height.
                    if ((System.Windows.Forms.Cursor.Position.X - this.Left) > LogoX1 && 
                        (System.Windows.Forms.Cursor.Position.X - this.Left) < LogoX2 && 
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) > (LogoY1 + FondoCen.Height) && 
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) < (LogoY2 + FondoCen.Height)
                    )
                    {
                        Process.Start(Global.organizacionURL);
                        return;
                    }
					
					if ((System.Windows.Forms.Cursor.Position.X - this.Left) > CreditosX1 && 
                        (System.Windows.Forms.Cursor.Position.X - this.Left) < CreditosX2 && 
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) > (CreditosY1 + FondoCen.Height) && 
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) < (CreditosY2 + FondoCen.Height)
                    )
                    {
                        this.MostrarCreditos();
                        return;
                    }
                }

                //objetos adicionales
                if (MostrarTab)
                {
                    //Cerrar
                    if ((System.Windows.Forms.Cursor.Position.X - this.Left) > (Lanzador.BaseLeft + TabX1) &&
                        (System.Windows.Forms.Cursor.Position.X - this.Left) < (Lanzador.BaseLeft + TabX1 + 19) &&
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) > (Lanzador.BaseTop + TabY1) &&
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) < (Lanzador.BaseTop + TabY1 + 21)
                    )
                    {
                        this.Cerrar();
                        return;
                    }
                    //Configurar
                    if ((System.Windows.Forms.Cursor.Position.X - this.Left) > (Lanzador.BaseLeft + TabX1) &&
                        (System.Windows.Forms.Cursor.Position.X - this.Left) < (Lanzador.BaseLeft + TabX1 + 19) &&
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) > (Lanzador.BaseTop + TabY1 + 25) &&
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) < (Lanzador.BaseTop + TabY1 + 44)
                    )
                    {
                        // Preferences open only in the connected state; a click there while
                        // connecting or offline is still consumed by the return.
                        if (!Desconectado && !Conectando)
                        {
                            this.MostrarPreferencias();
                        }
                        return;
                    }
                }

                // The Help and Connect buttons exist only on the offline panel, so they are
                // hit-tested only in that state.
                if (Desconectado && !Conectando)
                {
                    //Opcion Ayuda (en zona de sin conexion)
                    if ((System.Windows.Forms.Cursor.Position.X - this.Left) > AyudaX1 &&
                        (System.Windows.Forms.Cursor.Position.X - this.Left) < AyudaX2 &&
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) > AyudaY1 &&
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) < AyudaY2
                    )
                    {
                        // Clicking Help shows only the tooltip and leaves the connection state
                        // untouched.
                        this.AyudaClick();
                        return;
                    }
                    //Opcion Conectar (en zona de sin conexion)
                    if ((System.Windows.Forms.Cursor.Position.X - this.Left) > ConectarX1 &&
                        (System.Windows.Forms.Cursor.Position.X - this.Left) < ConectarX2 &&
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) > ConectarY1 &&
                        (System.Windows.Forms.Cursor.Position.Y - this.Top) < ConectarY2
                    )
                    {
                        // Starts a manual reconnect right away instead of waiting for the retry
                        // timer already armed by LanzaError.
                        this.Reconectar(true); //Evento forzado del boton
                        return;
                    }
                }
                }


                // Any hover shows the tab and, when connected, starts the expand timer if it is
                // idle, which is how polling resumes after an expansion.
                if (m.Msg == 0xA0) //hover
                {

                    if (!MostrarTab)
                    {
                        MostrarTab = true;
                        this.DibujaBase();
                    }
                    if (!Desconectado && !Conectando && cronoExtender != null && !cronoExtender.Enabled)
                        cronoExtender.Start();


                    //objetos en modo no extendido
                    if (!Extendido)
                    {
                        // Hover only switches to the hand cursor over clickable boxes; nothing
                        // here resets it, so the cursor is changed back only by Continuar or
                        // LanzaError setting Cursors.Default.
                        if ((System.Windows.Forms.Cursor.Position.X - this.Left) > LogoX1 &&
                            (System.Windows.Forms.Cursor.Position.X - this.Left) < LogoX2 &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) > LogoY1 &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) < LogoY2
                        )
                        {
                            this.Cursor = Cursors.Hand;
                        }
                        if ((System.Windows.Forms.Cursor.Position.X - this.Left) > CreditosX1 &&
                            (System.Windows.Forms.Cursor.Position.X - this.Left) < CreditosX2 &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) > CreditosY1 &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) < CreditosY2
                        )
                        {
							this.Cursor = Cursors.Hand;
                        }
                    }
                    //objetos en Modo extendido
                    if (Extendido)
                    {
                        if ((System.Windows.Forms.Cursor.Position.X - this.Left) > LogoX1 &&
                            (System.Windows.Forms.Cursor.Position.X - this.Left) < LogoX2 &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) > (LogoY1 + FondoCen.Height) &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) < (LogoY2 + FondoCen.Height)
                        )
                        {
							this.Cursor = Cursors.Hand;
                        }
                        if ((System.Windows.Forms.Cursor.Position.X - this.Left) > CreditosX1 &&
                            (System.Windows.Forms.Cursor.Position.X - this.Left) < CreditosX2 &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) > (CreditosY1 + FondoCen.Height) &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) < (CreditosY2 + FondoCen.Height)
                        )
                        {
							this.Cursor = Cursors.Hand;
                        }
                    }

                    //objetos en modo adicional
                    if (MostrarTab)
                    {
                        //Cerrar
                        if ((System.Windows.Forms.Cursor.Position.X - this.Left) > (Lanzador.BaseLeft + TabX1) &&
                            (System.Windows.Forms.Cursor.Position.X - this.Left) < (Lanzador.BaseLeft + TabX1 + 19) &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) > (Lanzador.BaseTop + TabY1) &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) < (Lanzador.BaseTop + TabY1 + 21)
                        )
                        {
							this.Cursor = Cursors.Hand;
                        }
                        //Configurar
                        if ((System.Windows.Forms.Cursor.Position.X - this.Left) > (Lanzador.BaseLeft + TabX1) &&
                            (System.Windows.Forms.Cursor.Position.X - this.Left) < (Lanzador.BaseLeft + TabX1 + 19) &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) > (Lanzador.BaseTop + TabY1 + 25) &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) < (Lanzador.BaseTop + TabY1 + 44)
                        )
                        {
							this.Cursor = Cursors.Hand;
                        }
                    }

                    if (Desconectado && !Conectando)
                    {
                        //Opcion Ayuda (en zona de sin conexion)
                        if ((System.Windows.Forms.Cursor.Position.X - this.Left) > AyudaX1 &&
                            (System.Windows.Forms.Cursor.Position.X - this.Left) < AyudaX2 &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) > AyudaY1 &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) < AyudaY2
                        )
                        {
                            this.Cursor = Cursors.Hand;
                        }
                        //Opcion Conectar (en zona de sin conexion)
                        if ((System.Windows.Forms.Cursor.Position.X - this.Left) > ConectarX1 &&
                            (System.Windows.Forms.Cursor.Position.X - this.Left) < ConectarX2 &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) > ConectarY1 &&
                            (System.Windows.Forms.Cursor.Position.Y - this.Top) < ConectarY2
                        )
                        {
							this.Cursor = Cursors.Hand;
                        }
                    }

                }

                // Every message that was not consumed by a click action is passed to the base
                // window procedure, hover messages included.
                base.WndProc(ref m);
            }
        #endregion

    }
}
