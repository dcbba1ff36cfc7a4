/*
 * Shows a desktop search box where the user types a term, picks YouTube or Google from a context
 * menu and pages through the video results three at a time. The whole face is one bitmap that
 * DibujaBase rebuilds from shared state (Extendido, Buscando, MostrarTab, hayVideos, errorMsg,
 * actPagina) and hands to the base class. Clicks and hovers arrive as window messages from
 * zalvaTec and are hit-tested against hard-coded pixel rectangles. Buscar asks the chosen provider
 * object for one page; its FinBuscar event, which may arrive on another thread, is marshalled back
 * to the UI thread, stores the results in a static array and fills panLista through MostrarVideos.
 * Two timers keep the picture current: one cycles the gear animation while a search runs, the
 * other hides the close tab once the cursor leaves the window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Drawing;
 
using WidgetGenerico;
using zenriVia;
using System.Diagnostics;



namespace FenriRen
{
    /// <summary>
    /// Builds on zalvaTec for the window, background replacement, mouse messages and the
    /// before-close event; CerrarX1..CerrarY2, set in the constructor, are members of that base
    /// class.
    /// </summary>
    public class Lanzador : zalvaTec
    {
        private System.ComponentModel.IContainer components = null;
        private TextBox txtBuscar;
        public string nombreExe;
        /// <summary>
        /// Stored from the constructor; the language choices in this class read Start.idioma rather
        /// than the idioma field below.
        /// </summary>
        public int instancia;
        public string idioma;


        Bitmap auxFondo;
        Bitmap FondoBuscador;
        /// <summary>
        /// Results-state background; in both states the canvas is widened by CerrarBuscador.Width
        /// to leave room for the close tab.
        /// </summary>
        Bitmap FondoResultados;
        Bitmap CerrarBuscador;
        Bitmap CerrarResultados;
        Bitmap RecogerBuscador;
        Bitmap btmPrevioOn;
        Bitmap btmPrevioOff;
        Bitmap btmSiguienteOn;
        Bitmap btmSiguienteOff;
        public Bitmap btmEstrellasB;
        public Bitmap btmEstrellasG;
        /// <summary>
        /// Static, so they are shared by every instance; InitializeGraphics picks the Spanish or
        /// English image by Start.idioma.
        /// </summary>
        public static Bitmap btnDescargar;
        public static Bitmap btnIrWeb;
        /// <summary>
        /// Eight gear frames, indexed by ContadorBuscando, which wraps with modulo
        /// btmBuscando.Length.
        /// </summary>
        Bitmap[] btmBuscando;

        /// <summary>
        /// Ticks every 50 ms while Buscando is true, advancing ContadorBuscando and redrawing.
        /// </summary>
        Timer cronoBuscando;
        int ContadorBuscando;

        /// <summary>
        /// One-second check that hides the close tab once the cursor has left the window.
        /// </summary>
        Timer cronoExtender;
        bool MostrarTab;
        /// <summary>
        /// True once a search has started and until OcultarResultados collapses the widget; selects
        /// the results layout in DibujaBase and enables the bottom-bar hit areas.
        /// </summary>
        private bool Extendido;
        /// <summary>
        /// True from Buscar until a FinBuscar handler runs; the Return key, the search button,
        /// Siguiente and Anterior do nothing new while it is set.
        /// </summary>
        private bool Buscando;
        /// <summary>
        /// Hot areas are window-relative pixel rectangles tested with strict inequalities, so the
        /// logo responds for x 327..364 and y 23..38.
        /// </summary>
        int LogoX1 = 326;
        int LogoX2 = 365;
        int LogoY1 = 22;
        int LogoY2 = 39;
        int CreditosX1 = 370;
        int CreditosX2 = 385;
        int CreditosY1 = 25;
        int CreditosY2 = 40;
        int BuscarX1 = 291;
        int BuscarX2 = 314;
        int BuscarY1 = 22;
        int BuscarY2 = 41;
        /// <summary>
        /// Close tab is drawn at (374,14) when extended and 2 px further left when collapsed; its
        /// click box is x 398..406, y 20..27 in both states.
        /// </summary>
        int TabX1 = 374;
        int TabY1 = 14;


        /// <summary>
        /// Bottom-bar buttons are drawn at these corners and have 22 x 23 hit boxes, whose size is
        /// written only in the mouse handler.
        /// </summary>
        int botPrevioX1 = 22;
        int botPrevioY1 = 358;
        int botSiguienteX1 = 51;
        int botSiguienteY1 = 358;
        /// <summary>
        /// Centre point of the page label; DibujaBase subtracts half the text width from
        /// BarraEstadoX1.
        /// </summary>
        int BarraEstadoX1 = 203;
        int BarraEstadoY1 = 364;
        int BotonRecogerX1 = 355;
        int BotonRecogerY1 = 358;




        /// <summary>
        /// Holds one row control per shown video, below the search bar; hidden whenever no result
        /// page is on screen.
        /// </summary>
        private MyPanel panLista;

        /// <summary>
        /// Last searched term and provider; when the term (trimmed, case-insensitive) or the
        /// provider changes, Buscar restarts at page 1.
        /// </summary>
        string ultimoTxtBuscar = "";
        string ultimoProvider = "";
        /// <summary>
        /// Caption of the chosen menu item; drawn on the bar and compared against "YouTube" and
        /// "Google" in Buscar.
        /// </summary>
        string VideoProvider = "YouTube";
        /// <summary>
        /// Drawn only in the extended state and only when non-empty; Buscar clears it before every
        /// search.
        /// </summary>
        string errorMsg = "";

        /// <summary>
        /// 1-based page number sent to the provider; tamPagina is both the page size requested and
        /// the row limit in MostrarVideos.
        /// </summary>
        int actPagina = 1;
        int tamPagina = 3;


        ContextMenu searchMenu;
        int MenuBuscarX1 = 93;
        int MenuBuscarX2 = 170;
        int MenuBuscarY1 = 24;
        int MenuBuscarY2 = 40;

        /// <summary>
        /// Static copies of the last successful result page for each provider, replaced on every Ok
        /// result.
        /// </summary>
        public static VideosGoogle.video[] lisVideosGoogle;
        public static VideosYouTube.video[] lisVideosYouTube;

        VideosGoogle videosGoogle;
        VideosYouTube videosYouTube;

        int index;
        /// <summary>
        /// Rows shown on the current page; equal to tamPagina means the next button is offered.
        /// </summary>
        int totVideos;
        /// <summary>
        /// True only after an Ok result; enables the page label and the next button.
        /// </summary>
        bool hayVideos;



        /// <summary>
        /// InitializeComponent must run first because it creates txtBuscar, which the KeyDown
        /// subscription at the end needs; the timers are created later in Load, so Buscar, which
        /// starts cronoBuscando, must not run before Load.
        /// </summary>
        public Lanzador(string nombreExe, int instancia, string idioma)
        {
            zalvaTec.LICENCIA = "00000000-0000-0000-0000-000000000000";


            this.nombreExe = nombreExe;
            this.instancia = instancia;
            this.idioma = idioma;
            InitializeComponent();
            InitializeWidget();
            InitializeGraphics();

            //Posición boton cerrar
            CerrarX1 = 11;
            CerrarX2 = 22;
            CerrarY1 = 66;
            CerrarY2 = 78;


            videosGoogle = new VideosGoogle();
            videosYouTube = new VideosYouTube();
            
            // Both providers report through FinBuscar; the handlers below end the search state and
            // show either the results or a message.
            videosGoogle.FinBuscar += new DelegateFinBuscarGoogle(videosGoogle_FinBuscar);
            videosYouTube.FinBuscar += new DelegateFinBuscarYouTube(videosYouTube_FinBuscar);

            this.Load += new EventHandler(Lanzador_Load);
            // All clicks and hovers on the drawn bitmap are handled through this base-class event.
            zalvaTec_MouseEvent += new Delegates.WidgetMouseEventHandler(Lanzador_zalvaTec_MouseEvent);
            zalvaTec_BeforeClose += new Delegates.WidgetBeforeCloseHandler(Lanzador_zalvaTec_BeforeClose);

            txtBuscar.KeyDown += new KeyEventHandler(txtBuscar_KeyDown);
        }

        void Lanzador_Load(object sender, EventArgs e)
        {

            //Refresco de extendido y sin extender
            cronoExtender = new Timer();
            // Created here but not started; the first hover message starts it.
            cronoExtender.Interval = 1000;
            cronoExtender.Tick += new EventHandler(cronoExtender_Tick);

            //Refresco del Buscando
            cronoBuscando = new Timer();
            // At 50 ms per tick the eight frames repeat about every 400 ms.
            cronoBuscando.Interval = 50;
            cronoBuscando.Tick += new EventHandler(cronoBuscando_Tick);
            // Extendido is still false here, so the first picture is the collapsed search bar.
            DibujaBase();
        }

        /// <summary>
        /// Stops and disposes both timers; the null checks cover a close that happens before Load
        /// has created them.
        /// </summary>
        void Lanzador_zalvaTec_BeforeClose()
        {
            if (cronoExtender != null)
            {
                if (cronoExtender.Enabled)
                {
                    cronoExtender.Stop();
                }
                cronoExtender.Dispose();
            }
            if (cronoBuscando != null)
            {
                if (cronoBuscando.Enabled)
                {
                    cronoBuscando.Stop();
                }
                cronoBuscando.Dispose();
            }
        }


        /// <summary>
        /// Inicializa panel, barra de estado, menu contextual
        /// </summary>
        private void InitializeWidget()
        {
            // Placed just under the search bar (y 57) and kept hidden until MostrarVideos fills
            // it.
            panLista = new MyPanel();
            panLista.Location = new Point(6, 57);
            panLista.Size = new Size(386, 300);
            panLista.BackColor = Color.White;
            panLista.Visible = false;

            searchMenu = new ContextMenu();
            // Both items share one handler, which takes the caption of the clicked item as the
            // provider name.
            searchMenu.MenuItems.AddRange(new MenuItem[] { 
                new MenuItem("YouTube", new EventHandler(OpcionBusqueda_Click)), 
                new MenuItem("Google", new EventHandler(OpcionBusqueda_Click))});



            this.Controls.Add(panLista);
        }

        private void InitializeGraphics()
        {
            // Images are loaded by resource name through jalleVo.Util.ImagenDeRecursos, so each
            // name must match the embedded resource exactly.
            jalleVo.Util util = new jalleVo.Util();
            auxFondo = util.ImagenDeRecursos("Complementos.imagenes.buscador.png");
            FondoBuscador = util.ImagenDeRecursos("Complementos.imagenes.buscador.png");
            FondoResultados = util.ImagenDeRecursos("Complementos.imagenes.resultados.png");
            CerrarBuscador = util.ImagenDeRecursos("Complementos.imagenes.cerrar.png");
            CerrarResultados = util.ImagenDeRecursos("Complementos.imagenes.cerrar_extendido.png");
            RecogerBuscador = util.ImagenDeRecursos("Complementos.imagenes.btn_arriba.png");
            btmPrevioOn = util.ImagenDeRecursos("Complementos.imagenes.previo_on.png");
            btmPrevioOff = util.ImagenDeRecursos("Complementos.imagenes.previo_off.png");
            btmSiguienteOn = util.ImagenDeRecursos("Complementos.imagenes.siguiente_on.png");
            btmSiguienteOff = util.ImagenDeRecursos("Complementos.imagenes.siguiente_off.png");
            btmEstrellasB = util.ImagenDeRecursos("Complementos.imagenes.estrellas.tapa_estrellas_blanca.png");
            btmEstrellasG = util.ImagenDeRecursos("Complementos.imagenes.estrellas.tapa_estrellas_gris.png");

            // "es" takes the images from the imagenes folder; any other value uses imagenes_en.
            if (Start.idioma == "es")
            {
                btnDescargar = util.ImagenDeRecursos("Complementos.imagenes.btn_descargar_es.png");
                btnIrWeb = util.ImagenDeRecursos("Complementos.imagenes.btn_irweb_es.png");
            }
            else
            {
                btnDescargar = util.ImagenDeRecursos("Complementos.imagenes_en.btn_descargar_en.png");
                btnIrWeb = util.ImagenDeRecursos("Complementos.imagenes_en.btn_irweb_en.png");
            }
            
            btmBuscando = new Bitmap[8];
            for (int i = 0; i < 8; i++)
            {
                // The "f0" prefix plus i + 1 gives f01 to f08; it only produces two-digit names
                // while the frame count stays below 10.
                btmBuscando[i] = util.ImagenDeRecursos("Complementos.imagenes.engranajes.engra_ani_f0" + (i + 1).ToString() + ".png");
            }
        }

        /// <summary>
        /// Return starts a fresh search at page 1, the same as clicking the search button; during a
        /// running search it only sets the wait cursor.
        /// </summary>
        void txtBuscar_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (!Buscando)
                {
                    actPagina = 1;
                    Buscar();
                }
                else
                {
                    this.Cursor = Cursors.WaitCursor;
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole face from current state on each call and passes it to the base class;
        /// layers are drawn in order (background, collapse button, gears, message, page label,
        /// prev/next, provider name, tab), so later ones paint over earlier ones.
        /// </summary>
        public void DibujaBase()
        {
            Bitmap fondo;
            Dibuja dibujo = new Dibuja();


            if (Extendido)
            {
                //Fondo
                fondo = new Bitmap(FondoResultados.Width + CerrarBuscador.Width, FondoResultados.Height);
                // PonImagen returns the bitmap with the image drawn at the given point; each
                // result is reassigned to fondo so the layers accumulate.
                fondo = dibujo.PonImagen(fondo, FondoResultados, 0, 0);

                //Recoger
                dibujo.PosX = BarraEstadoX1;
                // The font, colour and size set here are reused by the later PonTexto calls for
                // the message and the page label.
                dibujo.PosY = BarraEstadoY1;
                dibujo.Fuente = "Arial";
                dibujo.ColorFuente = "666666";
                dibujo.Tamano = 9;
                
                fondo = dibujo.PonImagen(fondo, RecogerBuscador, BotonRecogerX1, BotonRecogerY1);

                //Buscando
                if (Buscando)
                {
                    // Gear frame chosen by ContadorBuscando, drawn at (180,200), the same spot as
                    // the message below; Buscar clears errorMsg before a search starts.
                    fondo = dibujo.PonImagen(fondo, btmBuscando[ContadorBuscando], 180, 200);
                }

                // The message can hold a \n, giving two lines, as the FinBuscar handlers build it.
                if (errorMsg != null && errorMsg != "")
                {
                    dibujo.Sombra = false;
                    dibujo.PosX = 130;
                    dibujo.PosY = 200;
                    fondo = dibujo.PonTexto(fondo, errorMsg);
                }


                // Page label only after an Ok result and not while searching.
                if (!Buscando && hayVideos)
                {
                    //Mostrar página X
                    string texto = "";

                    if (Start.idioma == "es")
                    {
                        texto = "página " + actPagina.ToString();
                    }
                    else
                    {
                        texto = "page " + actPagina.ToString();
                    }

                    dibujo.Sombra = false;
                    // Centres the label: a text 50 px wide gives PosX = 203 - 25 = 178.
                    dibujo.PosX = BarraEstadoX1 - Convert.ToInt32(dibujo.AnchoFuente(fondo, texto).Width / 2);
                    fondo = dibujo.PonTexto(fondo, texto);

                }


                //Boton anterior 
                if (PonerBotAnterior())
                {
                    // Uses the same test as the click handler, so a button drawn as enabled is
                    // also clickable.
                    fondo = dibujo.PonImagen(fondo, btmPrevioOn, botPrevioX1, botPrevioY1);
                }
                else
                {
                    fondo = dibujo.PonImagen(fondo, btmPrevioOff, botPrevioX1, botPrevioY1);
                }

                //Boton siguiente
                if (PonerBotSiguiente())
                {
                    // Enabled only when the last page came back full (totVideos == tamPagina).
                    fondo = dibujo.PonImagen(fondo, btmSiguienteOn, botSiguienteX1, botSiguienteY1);
                }
                else
                {
                    fondo = dibujo.PonImagen(fondo, btmSiguienteOff, botSiguienteX1, botSiguienteY1);
                }

            }
            else
            {
                // Collapsed state: only the search-bar background, no results, buttons or message.
                fondo = new Bitmap(FondoBuscador.Width + CerrarBuscador.Width, FondoBuscador.Height);
                fondo = dibujo.PonImagen(fondo, FondoBuscador, 0, 0);
            }

            // Provider name is drawn in both states, inside the menu label area, at (107,28).
            dibujo.PosX = MenuBuscarX1 + 14;
            dibujo.PosY = MenuBuscarY1 + 4;
            dibujo.Fuente = "Arial";
            dibujo.Tamano = 8;
            dibujo.Sombra = false;
            dibujo.ColorFuente = "ffffff";
            fondo = dibujo.PonTexto(fondo, VideoProvider);


            // Tab appears only while MostrarTab is true; the hover message sets it and
            // cronoExtender clears it.
            if (MostrarTab)
            {
                if (Extendido)
                {
                    fondo = dibujo.PonImagen(fondo, CerrarResultados, TabX1, TabY1);
                }
                else
                {
                    fondo = dibujo.PonImagen(fondo, CerrarBuscador, TabX1 - 2, TabY1);
                }
                
            }

            // Replaces the window background with the new bitmap; every state change is shown only
            // through this call.
            base.zalvaTec_CambiarFondo(fondo);

        }



        #region - Buscar -
        /// <summary>
        /// Runs one page search: clears the message, stops a running search, switches to the
        /// extended view with the gear animation, settles the page number and calls the provider's
        /// BuscarVideosPorTag; callers set actPagina first (1 for a new search, +1 or -1 for
        /// paging).
        /// </summary>
        private void Buscar()
        {
            errorMsg = "";
            // Of the callers in this class, only NuevaBusqueda can reach here while Buscando is
            // true; the others check it first.
            if (Buscando)
            {
                videosYouTube.Detener();
                videosGoogle.Detener();
                index = 0;
            }


            // A blank or whitespace-only term starts no search and leaves the picture unchanged.
            if (txtBuscar.Text.Trim() != "")
            {

                //Extendido
                panLista.Visible = false;
                // Old rows are hidden so they do not show under the gear animation.
                Extendido = true;
                Buscando = true;
                cronoBuscando.Start();


                DibujaBase();

                // Example: on page 3 of a YouTube search, switching the menu to Google and
                // searching again restarts at page 1.
                if (VideoProvider != ultimoProvider)
                {
                    actPagina = 1;
                }

                // Example: after Siguiente raised the page to 2, a changed term drops it back to
                // 1; "Gatos " and "gatos" count as the same term and keep the page.
                if (txtBuscar.Text.Trim().ToLower() != ultimoTxtBuscar.Trim().ToLower())
                {
                    actPagina = 1;
                }

                // Stored untrimmed; the not-found message quotes it as typed.
                ultimoTxtBuscar = txtBuscar.Text;
                ultimoProvider = VideoProvider;

                if (VideoProvider == "YouTube")
                {
                    videosYouTube.BuscarVideosPorTag(txtBuscar.Text, actPagina, tamPagina);
                }
                if (VideoProvider == "Google")
                {
                    videosGoogle.BuscarVideosPorTag(txtBuscar.Text, actPagina, tamPagina);
                }

            }
        }


        /// <summary>
        /// Called by the provider, possibly off the UI thread; it re-enters itself through Invoke,
        /// which waits for the UI thread, and returns, so the code below always runs on the UI
        /// thread.
        /// </summary>
        void videosYouTube_FinBuscar(VideosYouTube.video[] resLista, VideosYouTube.Resultado result)
        {
            if (this.InvokeRequired)
            {
                DelegateVoidYouTube dlg = new DelegateVoidYouTube(videosYouTube_FinBuscar);
                Invoke(dlg, new object[] { resLista, result });
                return;
            }

            Console.WriteLine("Fin búsqueda YouTube.");
            // Clearing Buscando lets the pending cronoBuscando tick draw once more and then not
            // restart.
            Buscando = false;
            index = 0;

            switch (result)
            {
                case VideosYouTube.Resultado.Ok:
                    // A new array of the same length, so the provider's own array is not the one
                    // shown.
                    lisVideosYouTube = new VideosYouTube.video[resLista.Length];
                    resLista.CopyTo(lisVideosYouTube,0);
                    MostrarVideos(0, "YouTube");
                    // Set after MostrarVideos has drawn; the final cronoBuscando tick redraws with
                    // it set, adding the page label and the next button.
                    hayVideos=true;
                    break;

                // Page 1 shows "nothing found for the term"; a later page shows "no more videos"
                // and keeps actPagina, so the previous button still leads back.
                case VideosYouTube.Resultado.VideosNoEncontrados:
                    errorMsg = "";
                    if (actPagina == 1)
                    {
                        if (Start.idioma == "es")
                        {
                            errorMsg += "No se han encontrado videos\n" ;
                            errorMsg += "para \"" + ultimoTxtBuscar + "\"";
                        }
                        else
                        {
                            errorMsg += "Your search did no match \n";
                            errorMsg += "any videos";
                        }
                    }
                    else
                    {
                        if (Start.idioma == "es")
                        {
                            errorMsg += "No hay más videos\n";
                        }
                        else
                        {
                            errorMsg += "No more videos found. \n";
                        }

                    }
                    hayVideos = false;
                    panLista.Visible = false;
                    DibujaBase();
                    break;

                // No response: shows a connection message and resets to page 1.
                case VideosYouTube.Resultado.SinRespuesta:
                    errorMsg = "";
                    if (Start.idioma == "es")
                    {
                        errorMsg += "Error de conexión\n";
                        errorMsg += "Compruebe su conexión a internet.";
                    }
                    else
                    {
                        errorMsg += "Connection error\n";
                        errorMsg += "Please check your internet connection.";
                    }

                    actPagina = 1;
                    hayVideos = false;
                    panLista.Visible = false;
                    DibujaBase();
                    break;
            }
        }

        /// <summary>
        /// Same flow as the YouTube handler, for Google results.
        /// </summary>
        void videosGoogle_FinBuscar(VideosGoogle.video[] resLista, VideosGoogle.Resultado result)
        {
            if (this.InvokeRequired)
            {
                DelegateVoidGoogle dlg = new DelegateVoidGoogle(videosGoogle_FinBuscar);
                Invoke(dlg, new object[] { resLista, result });
                return;
            }

            Buscando = false;
            index=0;


            switch (result)
            {
                case VideosGoogle.Resultado.Ok:
                    lisVideosGoogle = new VideosGoogle.video[resLista.Length];
                    resLista.CopyTo(lisVideosGoogle, 0);
                    MostrarVideos(0, "Google");
                    hayVideos = true;
                    break;

                case VideosGoogle.Resultado.VideosNoEncontrados:
                    errorMsg = "";
                    if (actPagina == 1)
                    {
                        if (Start.idioma == "es")
                        {
                            errorMsg += "No se han encontrado videos\n";
                            errorMsg += "para \"" + ultimoTxtBuscar + "\"";
                        }
                        else
                        {
                            errorMsg += "Your search did no match \n";
                            errorMsg += "any videos";
                        }
                    }
                    else
                    {
                        if (Start.idioma == "es")
                        {
                            errorMsg += "No hay más videos\n";
                        }
                        else
                        {
                            errorMsg += "No more videos found. \n";
                        }
                    }
                    hayVideos = false;
                    panLista.Visible = false;
                    DibujaBase();
                    break;

                case VideosGoogle.Resultado.SinRespuesta:
                    errorMsg = "";
                    if (Start.idioma == "es")
                    {
                        errorMsg += "Error de conexión\n";
                        errorMsg += "Compruebe su conexión a internet.";
                    }
                    else
                    {
                        errorMsg += "Connection error\n";
                        errorMsg += "Please check your internet connection.";
                    }
                    actPagina = 1;
                    hayVideos = false;
                    panLista.Visible = false;
                    DibujaBase();
                    break;

            }
        }



        #endregion
        /// <summary>
        /// Clears the panel and adds up to tamPagina rows starting at indice; both callers pass 0
        /// because each provider call returns a single page, so with 3 results rows 0..2 are shown
        /// and totVideos is 3, with 2 results totVideos is 2 and next is disabled.
        /// </summary>
        private void MostrarVideos(int indice, string proveedor)
        {
            panLista.Controls.Clear();

            Color color1 = Color.White;
            Color color2 = Color.FromArgb(225, 225, 225);

            totVideos = 0;


            // This reads the result array of the provider whose search ended, which the handler
            // that called this method has just filled; the menu may name another one by now.
            switch (proveedor)
            {
                case "YouTube":
                    // Stops at whichever comes first, the end of the array or indice + tamPagina.
                    for (int i = indice; i < lisVideosYouTube.Length && i < indice + tamPagina; i++)
                    {
                        VideosYouTube.video vid = lisVideosYouTube[i];
                        ContYouTube con = new ContYouTube(this, vid);
                        // Tag keeps the row's index in the static array; even rows are white and
                        // odd rows light grey.
                        con.Tag = i;
                        if (i % 2 == 0)
                        {
                            con.BackColor = color1;
                        }
                        else
                        {
                            con.BackColor = color2;
                        }
                        panLista.AddControl(con);
                        index = i;
                        totVideos++;
                    }
                    // Shown even when the array is empty, in which case it has no rows.
                    panLista.Visible = true;

                    break;

                case "Google":

                    for (int i = indice; i < lisVideosGoogle.Length && i < indice + tamPagina; i++)
                    {
                        VideosGoogle.video vid = lisVideosGoogle[i];

                        ContGoogle con = new ContGoogle(this, vid);
                        con.Tag = i;
                        if (i % 2 == 0)
                        {
                            con.BackColor = color1;
                        }
                        else
                        {
                            con.BackColor = color2;
                        }
                        panLista.AddControl(con);
                        index = i;
                        totVideos++;
                    }
                    panLista.Visible = true;
                    break;

            }

            // Redraw so the prev/next buttons and the page label follow the new totVideos.
            DibujaBase();


        }



        /// <summary>
        /// Shared by drawing and by the click and hover tests, so all three agree.
        /// </summary>
        private bool PonerBotAnterior()
        {
            if (actPagina > 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// A full page only suggests more results; the next search may come back
        /// VideosNoEncontrados, which shows the "no more videos" message.
        /// </summary>
        private bool PonerBotSiguiente()
        {
            if (hayVideos)
            {
                if (totVideos == tamPagina)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Raises the page then searches; Buscar drops it back to 1 if the term or provider changed
        /// since the last search.
        /// </summary>
        private void Siguiente()
        {
            if (!Buscando)
            {
                actPagina++;
                Buscar();
            }
            

        }
        /// <summary>
        /// The actPagina &gt; 1 check keeps the page from going below 1.
        /// </summary>
        private void Anterior()
        {
            if (!Buscando && actPagina > 1)
            {
                actPagina--;
                Buscar();
            }
        }



        /// <summary>
        /// Only changes the provider and redraws its name; no search runs until the user starts
        /// one, and that one starts at page 1 because the provider differs from ultimoProvider.
        /// </summary>
        private void OpcionBusqueda_Click(object sender, EventArgs e)
        {
            MenuItem oMenu = (MenuItem)sender;
            // VideoProvider is set from the menu caption, and Buscar compares it
            // against the literal strings "YouTube" and "Google". Renaming a menu item therefore
            // stops searches for that provider without any error.
            VideoProvider = oMenu.Text;
            DibujaBase();
        }

        /// <summary>
        /// Static; passes name, version and a language-dependent description to Start.VerCreditos.
        /// </summary>
        public static void MostrarCreditos()
        {
            string descripcion;
            if (Start.idioma == "es")
            {
                descripcion = " Te permite ver vídeos desde Internet directamente en tu escritorio.";
            }
            else
            {
                descripcion = "With FenriRen  you can watch Google and Youtube directly in your desktop!.";
            }
            
            Start.VerCreditos("FenriRen", "3.0", descripcion);
        }
        /// <summary>
        /// Collapses to the search bar, asks both providers to stop and redraws; the static result
        /// arrays are kept.
        /// </summary>
        public void OcultarResultados()
        {
            Extendido = false;
            panLista.Visible = false;
            videosGoogle.Detener();
            videosYouTube.Detener();

            DibujaBase();
        }
        /// <summary>
        /// Public entry point: sets the box text and runs Buscar at the current page, which resets
        /// to 1 if the term changed; it needs Load to have run, since Buscar starts cronoBuscando.
        /// </summary>
        public void NuevaBusqueda(string texto)
        {
            txtBuscar.Text = texto;
            Buscar();
        }

        /// <summary>
        /// Closing is left to Start.Cerrar.
        /// </summary>
        public void HideApp()
        {
            Start.Cerrar();
        }

        #region - Cronos -
        /// <summary>
        /// One-shot check re-armed only while the cursor is inside the window in screen
        /// coordinates; for Left 100 and Width 399 that means X 101..498. Once outside, the tab is
        /// hidden and the timer stays stopped until the next hover message.
        /// </summary>
        void cronoExtender_Tick(object sender, EventArgs e)
        {
            cronoExtender.Stop();

            if (Cursor.Position.X > this.Left && Cursor.Position.X < this.Left + this.Width && Cursor.Position.Y > this.Top && Cursor.Position.Y < this.Top + this.Height)
            {
                MostrarTab = true;
                cronoExtender.Start();
            }
            else
            {
                if (MostrarTab)
                {
                    MostrarTab = false;
                    DibujaBase();
                }
            }
        }

        void cronoBuscando_Tick(object sender, EventArgs e)
        {
            cronoBuscando.Stop();
            // Cycles 0..7: after frame 7 the index wraps to 0.
            ContadorBuscando = (ContadorBuscando + 1) % btmBuscando.Length;
            DibujaBase();
            // Re-armed only while Buscando is true, so after a search ends this timer stops after
            // one last redraw.
            if (Buscando) { cronoBuscando.Start(); }
        }
        #endregion
 


        /// <summary>
        /// Handles two message kinds: 0xA1 runs the action of the hot area under the cursor, 0xA0
        /// shows the tab and sets the hand cursor over hot areas. In the first branch each match
        /// returns, so at most one action runs per message.
        /// </summary>
        void Lanzador_zalvaTec_MouseEvent(Message m)
        {
            if (m.Msg == 0xA1)
            {
                // Positions are window-relative: with Left 500 and cursor X 840 the test sees 340,
                // inside the logo range 327..364.
                if (Cursor.Position.X - this.Left > LogoX1 && Cursor.Position.X - this.Left < LogoX2 && Cursor.Position.Y - this.Top > LogoY1 && Cursor.Position.Y - this.Top < LogoY2)
                {
                    // Opens Global.organizacionURL through Process.Start, which hands it to the
                    // system shell.
                    System.Diagnostics.Process.Start(Global.organizacionURL);
                    return;
                } 

                if (Cursor.Position.X - this.Left > CreditosX1 && Cursor.Position.X - this.Left < CreditosX2 && Cursor.Position.Y - this.Top > CreditosY1 && Cursor.Position.Y - this.Top < CreditosY2)
                {
                    MostrarCreditos();
                    return;
                } 

                // Same rule as the Return key: a new search at page 1, or only the wait cursor
                // while one is running.
                if (Cursor.Position.X - this.Left > BuscarX1 && Cursor.Position.X - this.Left < BuscarX2 && Cursor.Position.Y - this.Top > BuscarY1 && Cursor.Position.Y - this.Top < BuscarY2)
                {
                    if (!Buscando)
                    {
                        actPagina = 1;
                        Buscar();
                    }
                    else
                    {
                        this.Cursor = Cursors.WaitCursor;
                    }
                    return;
                }


                if (Cursor.Position.X - this.Left > MenuBuscarX1 && Cursor.Position.X - this.Left < MenuBuscarX2 && Cursor.Position.Y - this.Top > MenuBuscarY1 && Cursor.Position.Y - this.Top < MenuBuscarY2)
                {
                    // Offset from txtBuscar at x 195, so the menu opens near x 115 of the window,
                    // under the provider label.
                    searchMenu.Show(txtBuscar, new Point(-80 ,0));
                    return;
                }

                // Bottom-bar actions exist only in the extended state, and prev/next only when
                // drawn as enabled.
                if (Extendido)
                {
                    if (Cursor.Position.X - this.Left > BotonRecogerX1 && Cursor.Position.X - this.Left < BotonRecogerX1 + 22 && Cursor.Position.Y - this.Top > BotonRecogerY1 && Cursor.Position.Y - this.Top < BotonRecogerY1 + 23)
                    {
                        OcultarResultados();
                        return;
                    } 

                    if (PonerBotAnterior())
                    {
                        if (Cursor.Position.X - this.Left > botPrevioX1 && Cursor.Position.X - this.Left < botPrevioX1 + 22 && Cursor.Position.Y - this.Top > botPrevioY1 && Cursor.Position.Y - this.Top < botPrevioY1 + 23)
                        {
                            Anterior();
                            return;
                        } 
                    }

                    if (PonerBotSiguiente())
                    {
                        if (Cursor.Position.X - this.Left > botSiguienteX1 && Cursor.Position.X - this.Left < botSiguienteX1 + 22 && Cursor.Position.Y - this.Top > botSiguienteY1 && Cursor.Position.Y - this.Top < botSiguienteY1 + 23)
                        {
                            Siguiente();
                            return;
                        } 
                    }
                }

                if (MostrarTab)
                {
                    // Same box in both states, although the collapsed tab image is drawn 2 px
                    // further left.
                    if (Cursor.Position.X - this.Left > TabX1 + 23 && Cursor.Position.X - this.Left < TabX1 + 33 && Cursor.Position.Y - this.Top > TabY1 + 5  && Cursor.Position.Y - this.Top < TabY1 + 14)
                    {
                        HideApp();
                        return;
                    } 
                }
            
            }

            // Hover branch: shows the tab, starts the check that later hides it, and sets the hand
            // cursor over active areas; this branch only ever sets the hand cursor.
            if (m.Msg == 0xA0)
            {
                if (!MostrarTab )
                { 
                    MostrarTab = true;
                    DibujaBase();
                } 

                // The null check covers hovers that arrive before Load creates the timer; the
                // Enabled check avoids restarting it on every move.
                if (cronoExtender != null && cronoExtender.Enabled == false)
                {
                    cronoExtender.Start();
                } 

                if (Cursor.Position.X - this.Left > LogoX1 && Cursor.Position.X - this.Left < LogoX2 && Cursor.Position.Y - this.Top > LogoY1 && Cursor.Position.Y - this.Top < LogoY2)
                {
                    this.Cursor = Cursors.Hand;
                }

                if (Cursor.Position.X - this.Left > BuscarX1 && Cursor.Position.X - this.Left < BuscarX2 && Cursor.Position.Y - this.Top > BuscarY1 && Cursor.Position.Y - this.Top < BuscarY2)
                {
                    this.Cursor = Cursors.Hand;
                }

                if (Cursor.Position.X - this.Left > CreditosX1 && Cursor.Position.X - this.Left < CreditosX2 && Cursor.Position.Y - this.Top > CreditosY1 && Cursor.Position.Y - this.Top < CreditosY2)
                {
                    this.Cursor = Cursors.Hand;
                }

                if (Cursor.Position.X - this.Left > MenuBuscarX1 && Cursor.Position.X - this.Left < MenuBuscarX2 && Cursor.Position.Y - this.Top > MenuBuscarY1 && Cursor.Position.Y - this.Top < MenuBuscarY2)
                {
                    this.Cursor = Cursors.Hand;
                }

                // Hand cursor over bottom buttons follows the same enabled rules as the click
                // branch.
                if (Extendido)
                {

                    if (Cursor.Position.X - this.Left > BotonRecogerX1 && Cursor.Position.X - this.Left < BotonRecogerX1 + 22 && Cursor.Position.Y - this.Top > BotonRecogerY1 && Cursor.Position.Y - this.Top < BotonRecogerY1 + 23)
                    {
                        this.Cursor = Cursors.Hand;
                    } 

                    if (PonerBotAnterior())
                    {
                        if (Cursor.Position.X - this.Left > botPrevioX1 && Cursor.Position.X - this.Left < botPrevioX1 + 22 && Cursor.Position.Y - this.Top > botPrevioY1 && Cursor.Position.Y - this.Top < botPrevioY1 + 23)
                        {
                            this.Cursor = Cursors.Hand;
                        } 
                    }

                    if (PonerBotSiguiente())
                    {
                        if (Cursor.Position.X - this.Left > botSiguienteX1 && Cursor.Position.X - this.Left < botSiguienteX1 + 22 && Cursor.Position.Y - this.Top > botSiguienteY1 && Cursor.Position.Y - this.Top < botSiguienteY1 + 23)
                        {
                            this.Cursor = Cursors.Hand;
                        } 
                    }
                }
                if (MostrarTab)
                {
                    if (Cursor.Position.X - this.Left > TabX1 + 23 && Cursor.Position.X - this.Left < TabX1 + 33 && Cursor.Position.Y - this.Top > TabY1 + 5 && Cursor.Position.Y - this.Top < TabY1 + 14)
                    {
                        this.Cursor = Cursors.Hand;
                    } 
                }
            }
 
        }


        #region - Delegados -
        /// <summary>
        /// Match the FinBuscar handler signatures so they can pass themselves to Invoke.
        /// </summary>
        public delegate void DelegateVoidYouTube(VideosYouTube.video[] resLista,VideosYouTube.Resultado result);
        public delegate void DelegateVoidGoogle(VideosGoogle.video[] resLista, VideosGoogle.Resultado result);
        /// <summary>
        /// Lays out the text box at (195,27), 81 x 13 px, limited to 26 typed characters, and sizes
        /// the window to 399 x 62.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Lanzador));
            this.txtBuscar = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtBuscar
            // 
            this.txtBuscar.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtBuscar.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.txtBuscar.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.txtBuscar.Location = new System.Drawing.Point(195, 27);
            this.txtBuscar.MaxLength = 26;
            this.txtBuscar.Name = "txtBuscar";
            this.txtBuscar.Size = new System.Drawing.Size(81, 13);
            this.txtBuscar.TabIndex = 0;
            // 
            // Lanzador
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(399, 62);
            this.Controls.Add(this.txtBuscar);
            this.Name = "Lanzador";
            this.Text = "fenriRen";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// components is disposed only when disposing and non-null; the base class is disposed in
        /// both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
