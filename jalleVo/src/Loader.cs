using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Resources;
using System.Drawing.Imaging;
using Microsoft.Win32;
using Common;
using Microsoft.VisualBasic;
namespace jalleVo
{
	/// <summary>
	/// Descripción breve de WinForm.
	/// </summary>
	public class Loader : System.Windows.Forms.Form
	{
		private static System.IO.FileStream miStream;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.Container components;
		private System.Windows.Forms.NotifyIcon iconoSistema;

		private System.Windows.Forms.ContextMenu contextSalir;
		private System.Windows.Forms.MenuItem Idiomas;
		private static string paramInit="";
		private static string argInstancia = "";
		private System.Windows.Forms.MenuItem ItemViejos;
		
		public bool bloqueadoClick;
		
		private Common.RegWidget objRegWidget = new Common.RegWidget();
	
		//IPC CANAL COMUNICACIÓN
		private CopyData copyData;
		private bool todasOcultas;
		
		private int widgetsCargar;
		private NotifyBalloonDemo.NotifyIconBalloon notifyCargando = new NotifyBalloonDemo.NotifyIconBalloon();
		private string[] lisActualizando;
		private bool cerrandoBeon;
		private Notificaciones objNotificaciones;
		private WinNotificar objWinNotificar;
		private WinIdioma objWinIdioma;
		
		private Creditos objCreditos;
		[STAThread]
		static void Main(string[] args)
		{
			if( args.Length>0 ){
		
				// The first argument is a mode such as INICIOSYS. A second argument is kept only
				// when exactly two are given.
				paramInit=args[0].Trim();
				if (args.Length == 2) {
					argInstancia = args[1];
				}
			}
			Loader ld = new Loader();
			ld.Opacity = 0.0;
			Application.Run(ld);
		}

		public Loader()
		{
			Point pu = new Point();
			// The form is placed 300 px past the primary screen, e.g. (2220, 1380) on 1920x1080.
			// With zero opacity and no taskbar entry, it only hosts the tray icon and the IPC
			// channel.
			pu.X = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width + 300;
			pu.Y = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height + 300;
			
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Location = pu;
			this.Load += new System.EventHandler(this.Loader_Load);			
			// lisActualizando holds {exe name, instances still to close}. "X" and "-1" mean no
			// update is waiting.
			lisActualizando = new string[2];
			lisActualizando[0] = "X";
			lisActualizando[1] = "-1";
			//
			// Necesario para admitir el Diseñador de Windows Forms
			//
			if (Common.RegWidget.BeonExiste())
			{
				// The language must be known before the menu is built below, since every menu text
				// depends on it. An empty value falls back to "es".
				Global.Idioma = Common.RegWidget.BeonGetSubKey("Lang");
				if (Global.Idioma == "") { Global.Idioma = "es"; }			
			}
			
			InitializeComponent();
			ConstruirContextMenu();
			
		}

		/// <summary>
		/// Limpiar los recursos que se estén utilizando.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Notifications are stopped on every dispose path, including finalization.
			if( objNotificaciones != null){	objNotificaciones.Detener();}
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Código generado por el Diseñador de Windows Forms
		/// <summary>
		/// Método necesario para admitir el Diseñador, no se puede modificar
		/// el contenido del método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Loader));
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(24, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 64);
			this.label1.TabIndex = 0;
			this.label1.Text = "Permanece invisible para controlar los widgets cargados.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Loader
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.MintCream;
			this.ClientSize = new System.Drawing.Size(194, 96);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PriteBex";
			this.Text = " PriteBex";
			this.ResumeLayout(false);

		}
		#endregion

		private void Loader_Load(object sender, System.EventArgs e)
		{
			// The channel is registered before anything else because CargaAplicacion already sends
			// messages over it. Pending updates are copied before any widget starts.
			copyData = new CopyData();
            copyData.AssignHandle(this.Handle);
            copyData.Channels.Add("CanalCom");
            copyData.DataReceived += new Common.DataReceivedEventHandler(this.copyData_DataReceived);
			
			CopiarUpdates();
			CargaAplicacion(); //Widget(s) que hay que cargar?
			
		}
		
		
		
		/// <summary>
		/// Carga Aplicaciones
		/// Miramos todos los widgets registrados
		/// y sus instancias.
		/// LLamará a Iniciar(Nombre del exe, instancia) de cada uno.
		/// </summary>
		///
		private void CargaAplicacion()
		{
			bool hayOtra = false;
			bool lanzado=false;
			
			if (RegWidget.BeonExiste())
			{
				objRegWidget.RestaurarRegistro();
				Global.Idioma = Common.RegWidget.BeonGetSubKey("Lang");
			}
			
			hayOtra=HayOtroLoader();
	          
			if (paramInit == "INICIOSYS")
			{
				if (hayOtra) {
					this.Dispose();
				}
			}
			
			// The root key is created here so the registry calls below work on a first install.
			if (!RegWidget.BeonExiste()) {
				RegWidget.BeonCrear();
			}			
			
			// The widget exe must sit in the loader's folder. If it is gone, its registration is
			// deleted and the loader exits without launching anything.
			if (!ExisteArchivoAplicacion(Global.exeFile))
			{
				string msg = "";
				msg += "No se encuentra el archivo de la aplicación\n";
			    msg += "\"" + Global.exeFile + "\".\n";
			    msg += "Puede que haya sido borrado.\n";
			    msg += "La aplicación no se ejecutará.";
				MessageBox.Show(msg,"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				objRegWidget.Delete(Global.exeFile);
				Application.Exit();
				return;
			}

			
			///Aplicación nueva?
			if (!(objRegWidget.Existe(Global.exeFile))) {
				//Es nuevo el ejecutable...lo añadimos al registro
				Common.RegWidget objWidgetNuevo=new Common.RegWidget();
				// A first run registers the exe as instance 0, visible, and multi-instance when
				// Global.MultiInstancia is "S". It is then announced with NUEVOWIDGET and
				// launched.
				objWidgetNuevo.Nombre=Global.exeFile;
				objWidgetNuevo.Oculta= false;
				objWidgetNuevo.MultiInstancia = Global.MultiInstancia=="S";
				objWidgetNuevo.Save();
            
				MensajeNuevo(Global.exeFile,0);
				lanzado = true;
				LanzarAplicacion(Global.exeFile,0);
			}else {
				
				// At system start, widget visibility is left as stored. On a manual start with
				// every instance hidden, instance 0 is unhidden and launched. With no registered
				// instances, the check also counts as all hidden.
				if( paramInit!="INICIOSYS"){
					int[] instancias = objRegWidget.ListaInstancias(Global.exeFile);
					bool estanTodasOcultas = true;
					for(int iInstancia = 0; iInstancia<instancias.Length;iInstancia++){
						objRegWidget.Load(Global.exeFile,instancias[iInstancia]);
						if (!(objRegWidget.Oculta)) {
							estanTodasOcultas = false;
						}
					}
					
					if(estanTodasOcultas){
						objRegWidget.Load(Global.exeFile,0);
						objRegWidget.Oculta=false;
						objRegWidget.Save();
            			
						MensajeActivar(0);
						widgetsCargar=1;
						lanzado=true;
						LanzarAplicacion(Global.exeFile,0);
					}
				}
			
			}
			
			
			
			//Volvemos a cargar la aplicación para mostrar el menú
			if (!hayOtra) {
				// widgetsCargar counts the visible instances of all widgets, the one already
				// launched included: each of them answers INICIADO.
				widgetsCargar = TotalCargar();
				if (!lanzado) {
					LanzarTodo(false);
				} else {
					//Ya lo hemos lanzado. Lanzamos los demás.
					LanzarTodo(true);
				}
				IniciaMenu();
			}else
			{
				// When another loader holds the lock file, this one closes after the registration
				// and launch above. The running loader keeps the tray icon and menu.
				this.Dispose();
			}
		}
		
		/// <summary>
		/// Está lanzado otro loader????
		/// </summary>
		private bool HayOtroLoader()
		{
			//si no existe el fichero beon3.bok, lo crea
			//si no puede modificarlo, error...ya está lanzado un loader.
			string bokFile = "beon3.bok";
			string dirTemp = System.Environment.SystemDirectory;
			
			try{
				// The stream stays open in a static field for the whole process, so a second
				// loader's attempt to open the same file for writing fails and reports another
				// loader. Without write access to the folder there is no lock to take, and the
				// loader goes on.
				miStream = new FileStream(dirTemp + "\\" + bokFile, FileMode.Create, FileAccess.Write);
				return false;
			}catch(UnauthorizedAccessException){
				return false;
			}catch{
				return true;
			}
		}
		
		private int TotalCargar(){
			string[] ejecutables;
			int[] instancias;
			int total=0;
			Common.RegWidget objRegWidget= new Common.RegWidget();
			ejecutables = objRegWidget.ListaWidgets();
			for(int i=0; i < ejecutables.Length;i++){
				instancias=objRegWidget.ListaInstancias(ejecutables[i]);
				for(int j=0;j<instancias.Length;j++){
					objRegWidget.Load(ejecutables[i],instancias[j]);
					if (!(objRegWidget.Oculta)) {
						total++;
					}
				}
			}
			return total;
		}
		
		private string MiFileExe()
		{
			string rutaexe = Assembly.GetExecutingAssembly().Location;
			string[] partes = rutaexe.Split('\\');
			// This takes the last path segment, e.g. "loader.exe" from C:\Apps\loader.exe.
			string miFileExe= partes[partes.Length-1];
			return miFileExe;
		}
		
		
		
		
		
		
		
		private bool ExisteArchivoAplicacion(string fileExe){
			string exepath=rutaExe(fileExe);
			FileInfo infoExe = new FileInfo(exepath);
			return infoExe.Exists;
		}
		
		
		
		private string rutaExe(string fileExe)
		{
			string ruta = Assembly.GetExecutingAssembly().Location;
			
			string[] partes = ruta.Split('\\');
			// The widget exe is expected next to this assembly. C:\Apps\loader.exe with
			// "clock.exe" gives C:\Apps\clock.exe.
			partes[partes.Length-1] = fileExe;
			return String.Join("\\",partes);
		}
		
		private void LanzarAplicacion(string fileExe, int instancia){
			
			// This loads into the shared objRegWidget, replacing its current entry. A missing exe
			// is skipped without a message.
			objRegWidget.Load(fileExe,instancia);
			FileInfo infoExe = new FileInfo(objRegWidget.RutaExe);
			
			if (infoExe.Exists) {
				// The widget receives its instance number as an argument, e.g. "BLOADER=2".
				System.Diagnostics.Process.Start(objRegWidget.RutaExe,"BLOADER=" + instancia);
			}
		}
		
		
		
		/// <summary>
		/// Construye el context menu para cerrar aplicación y
		/// acceder a la web de beon.
		/// </summary>
		private void ConstruirContextMenu(){
			// The menu is rebuilt when the language changes, so the old one is disposed first.
			if (contextSalir != null) { contextSalir.Dispose();}
			
			contextSalir = new System.Windows.Forms.ContextMenu();
			MenuItem itemWeb = new MenuItem();
			if (Global.Idioma == "en") { itemWeb.Text = "Go to beon website";}else{itemWeb.Text = "Ir a la web de beon";}
			itemWeb.Index = 2;
			itemWeb.Click += new System.EventHandler(this.itemWeb_Click);			
			contextSalir.MenuItems.Add(itemWeb);
			
			
			ItemViejos = new MenuItem();
			if (Global.Idioma == "en") {ItemViejos.Text = "Uninstall old widgets";}
			else { ItemViejos.Text = "Desinstalar antiguos"; }
			
			int contatemporales=0;
			string[] listaAntiguos = ListaAntiguos();
			if (listaAntiguos != null) {
				for(int i=0;i<listaAntiguos.Length;i++){
					//Elimina extensión
					string txt=listaAntiguos[i].Replace(".exe","");
					string ruta=RutaAntiguo(listaAntiguos[i]);
					if (ExisteArchivoAntiguo(ruta)) {
						contatemporales++;
						ItemViejos.MenuItems.Add(new MenuItem(txt, new System.EventHandler(this.DesClick)));
					}
					
				}
				// The submenu appears only when at least one old exe still exists on disk.
				if (contatemporales > 0) {
					contextSalir.MenuItems.Add(ItemViejos);
				}
			}
			
			Idiomas = new MenuItem();
			if (Global.Idioma == "en") {Idiomas.Text = "Language"; } else { Idiomas.Text = "Idioma"; }
			Idiomas.Index = 1;
			Idiomas.MenuItems.Add(new MenuItem("Español", new System.EventHandler(this.IdiomaClick)));
			Idiomas.MenuItems.Add(new MenuItem("English", new System.EventHandler(this.IdiomaClick)));
			contextSalir.MenuItems.Add(Idiomas);
			CheckIdioma();
			contextSalir.MenuItems.Add(new MenuItem("-"));
			
			MenuItem itemCerrar = new MenuItem();
			if (Global.Idioma == "en") {itemCerrar.Text = "Close beon";}else{itemCerrar.Text = "Cerrar beon";}
			itemCerrar.Index = 0;
			itemCerrar.Click += new System.EventHandler(this.itemCerrar_Click);
			contextSalir.MenuItems.Add(itemCerrar);
			
			
			// On the first build from the constructor the tray icon does not exist yet, so
			// PintaIconoSistema attaches the menu later.
			if (iconoSistema != null) {
				this.iconoSistema.ContextMenu = this.contextSalir;
			}
		}
		
		
		
		private void DesClick(object sender, System.EventArgs e)
		{
			string txt;
			string ruta;
			string msg="";
			MenuItem item = (MenuItem)sender;
			DialogResult DlgResult= DialogResult.OK;
			bool avisar;
			// The warning is shown only when processes of old widgets are running, because they
			// are killed before uninstalling.
			if (avisar=HayProcesosAntiguos()) {
				if( Global.Idioma == "es") { msg += "Todos los widgets antiguos van a ser cerrados ";msg += "antes de la desinstalación de "+ item.Text + "."; }
				else { msg += "All the old beon widgets will be closed before "; msg += item.Text + " deinstallation.";}
			}

			txt=item.Text + ".exe";
			ruta=RutaAntiguo(txt);
			
			if ((ruta != "") && ExisteArchivoAntiguo(ruta)) {
				
			
				DlgResult = DialogResult.OK;
				if (avisar) {
					DlgResult = MessageBox.Show(msg, "", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
				}
				if( DlgResult == DialogResult.Cancel){return;}
				
				KillAntiguos();
				try{

					ruta = ruta.Replace(txt,"");
					ruta+="uninst.exe";
					// The item is disabled before the uninstaller starts so it cannot be chosen
					// twice. A failed start is ignored.
					CheckItemWidgetDesinstalado(item.Text);
					System.Diagnostics.Process.Start(ruta);
				}catch{}
			}
		}
		
		
		
		
		
		
		
		

		/// <summary>
		/// Recibe el nombre de un widget al que hay que actualizar
		/// sus ficheros.
		/// Esto es llamado por el proceso de actualización
		/// </summary>
		/// <param name="fileExe">Nombre del fichero(con .exe) del widget a actualizar</param>
		public void ProcesoActualizacion(string fileExe){
		    
		    // The count covers the visible instances, the ones running to answer DETENER. MECIERRO
		    // messages in copyData_DataReceived count it down.
		    lisActualizando[0] = fileExe;
		    int visibles = 0;
		    foreach (int instancia in objRegWidget.ListaInstancias(fileExe)) {
		    	objRegWidget.Load(fileExe, instancia);
		    	if (!(objRegWidget.Oculta)) { visibles++; }
		    }
		    lisActualizando[1] = visibles.ToString();
		    
		    System.Console.WriteLine(">> Proceso Actualizacion: " + lisActualizando[0] + lisActualizando[1]);
		    
		    // Clicks on this widget in the menu stay blocked until FinActualizacion unblocks them.
		    if (Global.crisMenu != null) {
		    	System.Console.WriteLine(">> Bloqueamos " + fileExe);
		    	Global.crisMenu.BloquearClicksWidget(fileExe);
		    }
		    
		    //Procesaremos de uno en uno
		    //Los de cada widget.
		    System.Console.WriteLine(">> Proceso Actualizacion: Detenemos Widget " + fileExe);
		    // If no instance is visible, none is running to report closing, so the files are
		    // applied and the widget relaunched at once.
		    if (!(EstaOculto(fileExe))) {
		   		DetenerWidget(fileExe);
			}else
			{
				FinActualizacion(fileExe);
			}
		}
		
		

		/// <summary>
		/// Actualiza los ficheros del widget que indica en fileExe
		/// y lo relanza.
		/// </summary>
		/// <param name="fileExe">Nombre del fichero(con .exe) del widget</param>
		private void FinActualizacion(string fileExe){
			System.Console.WriteLine(">> Fin Actualizacion " + fileExe);
			this.ActualizarFicherosUpdate(fileExe);
	   		this.LanzarWidget(fileExe);
	   		if (Global.crisMenu != null) {
		    	Global.crisMenu.DesbloquearClickWidget(fileExe );
		    }
		}

		/// <summary>
		/// Manda un mensaje a todas las instancias del widget fileExe
		/// para que se auto cierren.
		/// </summary>
		/// <param name="fileExe">Nombre del fichero(con .exe) del widget</param>
		private void DetenerWidget(string fileExe){
			System.Console.WriteLine(">> Detener Widget " + fileExe);
	        int[] instancias=objRegWidget.ListaInstancias(fileExe);
	        System.Console.WriteLine(">> Instancias que detener: " + instancias.Length);
	        if (instancias.Length>0) {
		        for(int i=0;i<instancias.Length;i++){
		        	System.Console.WriteLine(">> Enviamos mensaje Detener a " + fileExe + ". " + instancias[i]);
		          	MensajeDetener(fileExe,instancias[i]);
		        }
	        }
		}
		
		/// <summary>
		/// Comprueba si todos los widgets de un exe están ocultos
		/// </summary>
		/// <param name="widget">Nombre del exe del widget a comprobar</param>
		/// <returns>True si están todos ocultos. False en otro caso.</returns>
		private bool EstaOculto(string widget){
			bool ocultado=true;
			
			int[] instancias=objRegWidget.ListaInstancias(widget);
		    if (instancias.Length>0) {
		        for(int i=0;i<instancias.Length;i++){
		        	objRegWidget.Load(widget,instancias[i]);
		          if (!(objRegWidget.Oculta)) {
		          	ocultado=false;
		          }
		        }
			}
		    return ocultado;
		}
		
		/// <summary>
		/// Lanza todas las instancias de un widget
		/// usando objRegWidget.
		/// </summary>
		/// <param name="fileExe">Nombre del fichero(con .exe) del widget</param>
		public void LanzarWidget(string fileExe){
			int[] instancias=objRegWidget.ListaInstancias(fileExe);

			if (instancias.Length>0) {
		        for(int i=0;i<instancias.Length;i++){
		        	objRegWidget.Load(fileExe,instancias[i]);
		          if (!(objRegWidget.Oculta)) {
		          	this.LanzarInstancia(fileExe,instancias[i]);
		          }
		      }
		    }
		}
		
		/// <summary>
		/// Lanza una instacia de un widget.
		/// Hay que haber cargado las variables en objRegWidget.
		/// Se usa esta por interfaz para hacer mas clara
		/// la explicación del proceso de actualización
		/// </summary>
		/// <param name="fileExe">Nombre del fichero exe del widget</param>
		/// <param name="instancia">número de instancia</param>
		public void LanzarInstancia(string fileExe, int instancia){
			this.LanzarAplicacion(fileExe,instancia);
		}
		
		
		/// <summary>
		/// Comprueba todos los widget registrados y los que no
		/// están ocultos les manda a lanzar alguna instancia
		/// </summary>
		/// <param name="exceptoEste">True si no queremos 
		/// lanzar este widget</param>
		private void LanzarTodo(bool exceptoEste){
			// This flag is local. Only an all-hidden result is copied to the field, which
			// PintaIconoSistema reads to show the balloon. Instances of the skipped exe still
			// count as visible.
			bool todasOcultas=true;
			string exeActual="";
			if (exceptoEste) {exeActual=Global.exeFile;}
			string[] ejecutables = objRegWidget.ListaWidgets();
			for(int i=0; i < ejecutables.Length;i++){
				int[] instancias=objRegWidget.ListaInstancias(ejecutables[i]);
				if (instancias.Length>0) {
			        for(int j=0;j<instancias.Length;j++){
			        	objRegWidget.Load(ejecutables[i],instancias[j]);
			          if (!(objRegWidget.Oculta)) {
			          	if (ejecutables[i].ToLower()!=exeActual.ToLower()) {
			          		LanzarInstancia(ejecutables[i],instancias[j]);
			          	}
			          	todasOcultas=false;
			          }
			      }
			    }
			}
			if (todasOcultas) {this.todasOcultas = true;}
		}
		
		
		
		/// <summary>
		/// Pinta iconos y comprueba actualizaciones
		/// </summary>
		private void IniciaMenu(){
			PintaIconoSistema();
			IniciaActualizaciones();
			objNotificaciones = new Notificaciones();
			objNotificaciones.HayNotificacion += new DelegateHayNotificacion(HayNotificacion);
			objNotificaciones.Iniciar();
		}
		
		private delegate void VoidDelegateNotifica(string ID, string Fecha, string URL);
		private void HayNotificacion(string ID, string Fecha, string URL){
			RegNoti obj;
			
			// Notifications arrive off the UI thread and are marshalled with Invoke.
			if ( this.InvokeRequired){
				VoidDelegateNotifica voidDelegado=new VoidDelegateNotifica(HayNotificacion);
				this.Invoke(voidDelegado, new object[]{ID,Fecha,URL});
			} else {
				
				// Only one notification window is open at a time. A notification arriving while
				// one is open is dropped without being marked as shown.
				if (objWinNotificar == null) {
					obj = new RegNoti(); obj.PonerMostrada(ID);
					objWinNotificar = new WinNotificar(URL);
					objWinNotificar.Closed += new EventHandler(this.objWinNotificar_Closed);
					objWinNotificar.Show();
					objWinNotificar.zalvaTec_Activate();
					objWinNotificar.zalvaTec_TopMost();
				}
			}
		}
		
		public void MuestraUltimaNotificacion()
		{
			if (objNotificaciones != null) { objNotificaciones.MuestraUltima(); }
		}
		
		
		void objWinNotificar_Closed(object sender, EventArgs e)
		{
			// Clearing the reference lets the next notification open a window.
			objWinNotificar = null;
		}
		
		private void PintaIconoSistema()
		{
			
			zenriVia.zalvaTec.LICENCIA="YOUR-LICENSE-KEY";
			//Menú Principal. Cristales
		
			Global.crisMenu = new CristalMenu(this);
			// "Iniciado" makes the first AbrirMenu center the menu. Until then the menu is shown
			// off-screen.
			Global.crisMenu.Tag="Iniciado";
			
			int ancho = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            int alto = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            int X = ancho + 300;
            int Y = alto + 300;
            
            Global.crisMenu.Location = new Point( X, Y);
			Global.crisMenu.Show();
			
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Loader));
			this.components = new System.ComponentModel.Container();
			this.iconoSistema = new System.Windows.Forms.NotifyIcon(this.components);
			
			this.iconoSistema.Icon= ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			if (Global.Idioma == "en"){this.iconoSistema.Text = "beon widgets menu ";}else{this.iconoSistema.Text = "Menu de widgets beon ";}
			
			this.iconoSistema.MouseUp += new System.Windows.Forms.MouseEventHandler(this.iconoSistema_Click);
			this.iconoSistema.ContextMenu = this.contextSalir;
			
			this.iconoSistema.Visible = true;
			if (todasOcultas) {
				if (Global.Idioma == "en") {
					this.iconoSistema.ShowBalloonTip(15000, "widgets beon", "All widgets are hidden.", ToolTipIcon.Info);
				} else {
					this.iconoSistema.ShowBalloonTip(15000, "widgets beon", "Todos los widgets están ocultos.", ToolTipIcon.Info);
				} 
			}
		}
		
		private Updater objUpdater;
		public delegate void DelegateVoidUpdater(Updater.FilesToUpdate[] ListaFicheros);
		
		/// <summary>
		/// Inicia instance de Updater para las actualizaciones
		/// </summary>
		private void IniciaActualizaciones()
		{
			objUpdater = new Updater();
			objUpdater.FinBuscar += new DelegateFinUpdater(objUpdater_FinBuscar);
		}
		
		void objUpdater_FinBuscar(  Updater.FilesToUpdate[] ListaFicheros )
		{
			
			
			// Search results arrive off the UI thread.
			if (this.InvokeRequired) {
				DelegateVoidUpdater voidDelegado = new DelegateVoidUpdater(objUpdater_FinBuscar);
				this.Invoke(voidDelegado, new object[]{ ListaFicheros });
			}else
			{
				int longVector = ListaFicheros.Length;
				System.Console.WriteLine(">> LongListaFicheros=" + longVector);
				if (longVector > 0) {
					ComprobarActualizaciones objWin = new ComprobarActualizaciones(this, ListaFicheros);
					int alto = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
					int ancho = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
					// The window sits 10 px in from the bottom-right of the working area. A
					// 1920x1040 area with a 300x200 window gives (1610, 830).
					int X = ancho - objWin.Width - 10;
					int Y = alto - objWin.Height - 10;
					objWin.Location = new Point(X, Y);
					objWin.Show();

				}

			}
		}
		
		
		
		/// <summary>
		/// copia los ficheros de update al directorio de la 
		/// aplicación
		/// </summary>
		private void CopiarUpdates()
		{
			RegWidget objReg;
			if (Common.RegWidget.BeonExiste()) {
				objReg = new RegWidget();
				string[] ejecutables = objReg.ListaWidgets();
				for(int i=0; i < ejecutables.Length;i++) {
					this.ActualizarFicherosUpdate(ejecutables[i]);
				}
			}
		}
		
		/// <summary>
		/// busca el directorio update del widget (ruta de la instancia principal).
		/// Si hay ficheros en el directorio update los 
		/// renombra (FIC.TXT -> FIC.TXT.OLD)
		/// copia los ficheros de update al directorio widgets
		/// 		si error al sobreescribir, restaura los antiguos
		/// borra el directorio
		/// </summary>
		/// <param name="fileExe">Nombre del ejecutable (con .exe)</param>
		public void ActualizarFicherosUpdate(string fileExe)
		{
			string rutaBase="";
			bool updateCursado=false;
			
			RegWidget registro = new Common.RegWidget();
			// Instance 0 holds the path for every instance, so the update folder is looked up only
			// next to its exe.
			registro.Load(fileExe,0);//por si hay multiinstancia, cogemos la ruta de la principal
			
			FileInfo infoExe = new FileInfo(registro.RutaExe);
			if (!infoExe.Exists) 
			{
				return;
			}
			rutaBase=infoExe.DirectoryName;
			System.Console.WriteLine(">> Ruta del Widget " + fileExe + ": " + rutaBase);
			DirectoryInfo dirUpdate = new DirectoryInfo(rutaBase + "\\update");
			System.Console.WriteLine(">> Existe? " + dirUpdate.Exists);
			if (!dirUpdate.Exists) { return; }
			//Hay ficheros a actualizar
			//Renombramos los ficheros antiguos
			foreach (FileInfo fi in dirUpdate.GetFiles())
            {
				// Each file being replaced is first moved aside, so a failed copy can be rolled
				// back. For example, config.txt becomes config.txt.old, replacing the .old of an
				// earlier update. A move failure returns before anything is copied and keeps the
				// update folder.
				FileInfo fi2 = new FileInfo(rutaBase + "\\" + fi.Name);
				
                if ( fi2.Exists )
                {
                	try{
                		File.Delete(rutaBase + "\\" + fi.Name + ".old");
                		fi2.MoveTo(rutaBase + "\\" + fi.Name + ".old");
                	}catch(Exception e){System.Console.WriteLine(">> " + e.Message + "\n" + e.StackTrace); return;}
				}
				
			}
			
			//copiamos los ficheros al directorio
			foreach (FileInfo fi in dirUpdate.GetFiles())
	        {
				try
		        {
	                // Only top-level files of the update folder are copied. Any copy failure marks
	                // the whole update for rollback, but the loop still tries the remaining files.
	                fi.CopyTo(rutaBase + "\\" + fi.Name, true);
	              
		        }
		        catch
		        {
	              updateCursado = true;
		        }
			}
			
			
			//Ocurrió error. Renombramos los antiguos a sus nombres reales
	        if ( updateCursado )
	        {
				// The rollback deletes every target named in the update folder, then moves each
				// .old file back to its name. The update folder is kept, so the next start tries
				// again.
				foreach (FileInfo fi in dirUpdate.GetFiles())
				{
					FileInfo fi2 = new FileInfo(rutaBase + "\\" + fi.Name);
           	  		if ( fi2.Exists )
           	  		{
           	    		fi2.Delete(); 
           	  		}
   				}
   				
   				foreach (FileInfo fi in dirUpdate.GetFiles()){
					FileInfo fi1 = new FileInfo(rutaBase + "\\" + fi.Name + ".old");
               		if ( fi1.Exists )
               		{
                   		fi1.MoveTo(rutaBase + "\\" + fi.Name);
               		}
				}
			}else{
				// On success the update folder is removed. A failure to delete it is ignored, and
				// the same files are then applied again on the next start.
				try
	        	{
					//Eliminamos el directorio update
					dirUpdate.Delete(true);	
	        	}catch{}
			}
		}
		
		
		
		
		
		
		
		
		
		
		
		#region EVENTOS PRINCIPALES DE CLICKS
		
		private void iconoSistema_Click(System.Object sender, System.Windows.Forms.MouseEventArgs  e)
		{
			
			// Clicks are ignored during a widget restart, for non-left buttons, and while closing.
			// While widgets are still loading, only a balloon is shown.
			if (bloqueadoClick) {
				return;
			}
			if (e.Button != System.Windows.Forms.MouseButtons.Left) {
				return;
			}
			
			if (!cerrandoBeon) {
				
				if (widgetsCargar>0) {
					if (Global.Idioma == "en") {
						this.iconoSistema.ShowBalloonTip(15000, "widgets beon", "loading widgets ...", ToolTipIcon.Info);
					}else{
						this.iconoSistema.ShowBalloonTip(15000, "widgets beon", "cargando widgets ...", ToolTipIcon.Info);
					}
					return;
				}
				
				AbrirMenu();
			}
		}
		
		
		
		
		private void IdiomaClick(object sender, System.EventArgs e)
		{
			bool cambiado = false;
			string idioma = "";
			MenuItem clickedMenuItem = (MenuItem)sender;
			
			 // Clicking the language that is already checked changes nothing.
			 if ((clickedMenuItem.Text == "Español") && !(clickedMenuItem.Checked))
			 {
			 	cambiado = true;
			 	Common.RegWidget.BeonSetSubKey("Lang", "es");
			 	Global.Idioma = "es";
			 }
			 if ((clickedMenuItem.Text == "English") && !(clickedMenuItem.Checked))
			 {
			 	cambiado = true;
			 	Common.RegWidget.BeonSetSubKey("Lang", "en");
			 	Global.Idioma = "en";
			 }
	
			 if (cambiado)
			 {
			 	CheckIdioma();
			 	
			 	if (Common.RegWidget.BeonGetSubKey("Lang") == "en")
				{
					idioma = "en";
				}else
				{
					idioma = "es";
				}
				if (this.objWinIdioma != null) {
					this.objWinIdioma.Close();
					this.objWinIdioma = null;
				}
			 	// Any earlier language window is closed first. Widgets are restarted only if the
			 	// user confirms in the new one.
			 	this.objWinIdioma = new WinIdioma(idioma);
			 	this.objWinIdioma.ClickReiniciar += new DelegateReiniciar(objWinIdioma_ClickReiniciar);
			 	this.objWinIdioma.Closed += new EventHandler(this.objWinIdioma_Closed);
			 	this.objWinIdioma.Show();
				
				
				
				
				
			 }
		}
		
		void objWinIdioma_ClickReiniciar()
		{
			// The menu is rebuilt with the new texts before the widgets restart.
			ConstruirContextMenu();
			ReiniciarWidgets();
			this.objWinIdioma.Close();
		}
		
		void objWinIdioma_Closed(object sender, EventArgs e)
		{
			this.objWinIdioma = null;
		}
		
		private void ReiniciarWidgets(){
			// Tray clicks are ignored until the restart finishes.
			bloqueadoClick = true;
			
			if( Global.crisMenu != null )
			{
				string[] ejecutables = objRegWidget.ListaWidgets();
				
				//Marcamos con el fondo de win lo que ya estaba montado antes
				if (Common.RegWidget.BeonGetSubKey("Lang") == "en") {
					Global.crisMenu.auxFondo = new Bitmap(this.GetType(), "mimages.win_lienzo_eng.png");
				}else{
					Global.crisMenu.auxFondo = new Bitmap(this.GetType(), "mimages.win_lienzo.png");
				}
				
				Global.crisMenu.zalvaTec_CambiarFondo(Global.crisMenu.auxFondo);
				Global.crisMenu.DibujarWidgets();

				//Primero detenemos todos los widget.
				for(int i=0; i < ejecutables.Length;i++){
					// All widgets are sent DETENER before any is relaunched. Only visible
					// instances are relaunched.
					this.DetenerWidget(ejecutables[i]);
				}
				
				//Posteriormente lanzamos todos los widget.
				for(int i=0; i < ejecutables.Length;i++){
					this.LanzarWidget(ejecutables[i]);	
				}
				
			}
			bloqueadoClick = false;
		}
		
		/// <summary>
		/// Comprueba la opción idioma en el context menu del
		/// icono del systray
		/// </summary>
		private void CheckIdioma(){
			string idioma="Español";	
			// Any stored value other than "en" checks Español.
			switch (Common.RegWidget.BeonGetSubKey("Lang")) {
				case "en":
					idioma="English";
					break;
				case "es":
					idioma="Español";
					break;
			}
			foreach(MenuItem checkMenuItem in this.Idiomas.MenuItems){
	
				if (checkMenuItem.Text != idioma) {
					checkMenuItem.Checked = false;
				}else{
					checkMenuItem.Checked = true;
				}
				
				
				
				
			}
		}
		
		
		private void AbrirMenu(){
			if (Global.crisMenu != null) {
				// On first open the menu is centered, e.g. a 600x400 menu on 1920x1080 goes to
				// (660, 340). Later opens reuse the last position.
				if (Global.crisMenu.Tag.ToString() == "Iniciado") {
					Global.crisMenu.Tag = "Visible";
					int ancho = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
	            	int alto = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
	            	int X = ancho - Global.crisMenu.Width;
	            	int Y = alto - Global.crisMenu.Height;
	            	X = X / 2; Y = Y / 2;
	            	Global.crisMenu.Location = new Point( X, Y);
					Global.crisMenu.zalvaTec_Activate();
					PrimerPlano();
				} else {
					Global.crisMenu.Tag = "Visible";
					Global.crisMenu.zalvaTec_Visible( true );
					Global.crisMenu.zalvaTec_Activate();
					PrimerPlano();
				}
			}
		}
		
		/// <summary>
		/// Pone el primer plano todos los widgets lanzados
		/// </summary>
		private void PrimerPlano()
		{
			RegWidget objReg = new Common.RegWidget();
			string[] nombreExes = objReg.ListaWidgets();
			string nombreExe;
			bool procesoEncontrado = false;
			for (int i = 0; i < nombreExes.Length; i++) {
				procesoEncontrado = false;
				nombreExe = nombreExes[i];
				int[] instancias = objReg.ListaInstancias(nombreExes[i]);
				//Buscamos los procesos con dicho nombre
				Process[] proArr = null;
				Console.WriteLine("PROCESOS DE " + nombreExe);
				try {
					// Process names lack the extension, so "clock.exe" is looked up as "clock". A
					// failed lookup sets the flag and skips this widget.
					proArr = Process.GetProcessesByName(nombreExe.Replace(".exe", ""));
				}catch{
					procesoEncontrado = true;
				}
				
				if (!(procesoEncontrado)) {
					for (int pPos = 0; pPos < proArr.Length; pPos++) {
						int iPid = proArr[pPos].Id;
						try {
							// Each running process is activated first, then visible instances are
							// told PRIMERPLANO. Activation failures are ignored.
							Interaction.AppActivate(iPid);
						}catch{}
						Console.WriteLine("Proceso " + pPos.ToString() + " " + proArr[pPos].ProcessName);
					}
					
					for(int j = 0; j < instancias.Length; j++){
						objReg.Load(nombreExes[i], instancias[j]);
						if (!(objReg.Oculta)) {
							MensajePrimerplano(nombreExes[i], instancias[j]);
						}
					}
				}
			}
		}
		
		
		public void ReiniciarMenu()
		{
			Global.crisMenu.CargarWidgets();
			Global.crisMenu.DibujarWidgets();
		}
		
		
		private delegate void VoidDelegateCreditos(string Tag, string Titulo, string Version, string Descripcion);
		
		public void MostrarCreditos(string Tag, string Titulo, string Version, string Descripcion)
		{
			
			if ( this.InvokeRequired)
			{
				VoidDelegateCreditos voidDelegado = new VoidDelegateCreditos(MostrarCreditos);
				this.Invoke(voidDelegado,new object[]{ Tag, Titulo, Version, Descripcion });
			}else
			{
				// Only one credits window exists, so an open one is closed before the new one is
				// built.
				if (Common.GestionWin.Valor("Creditos") != null) { Common.GestionWin.Close("Creditos"); }
				zenriVia.zalvaTec.LICENCIA="YOUR-LICENSE-KEY";
				objCreditos = new Creditos();
				objCreditos.Disposed += new EventHandler(objCreditos_Disposed);
		        // The Tag holds the widget's exe name so CerrarCreditos can close the window when
		        // that widget closes.
		        objCreditos.Tag= Tag;
		        objCreditos.Titulo = Titulo;
		        objCreditos.TituloEn = Titulo;
		        objCreditos.Version = Version;
		        objCreditos.DescripcionEn = Descripcion;
		        objCreditos.Descripcion = Descripcion;
		        objCreditos.StartPosition = FormStartPosition.CenterScreen;
		        objCreditos.Show();
		        objCreditos.PrimerPlano();
			}
			
		}
		
		
		void objCreditos_Disposed(object sender, EventArgs e)
		{
			objCreditos = null;
		}
		
		void CerrarCreditos(string nombreExe){
			if (objCreditos != null) {
				if (nombreExe == objCreditos.Tag.ToString()) {
					objCreditos.Close();
				}
			}
		}

 		
		
		
		private delegate void VoidDelegateReiniciarMenu();
		
		private  void copyData_DataReceived(object sender, Common.DataReceivedEventArgs e) {
           
            Common.DataClass data = (Common.DataClass)e.Data;
            
            string comando = data.CommandLine;
			string[] partes;
            
            // Messages have the form "COMMAND|exe*instance", e.g. "MECIERRO|clock.exe*1". Every
            // command except INICIADO reads the second '|' field.
            string[] campos = comando.Split('|');
            switch (campos[0])
            {
				case "INICIADO":
					// Each INICIADO counts down the visible instances still loading. At zero the
					// first update check timer starts.
					widgetsCargar--;
					if (widgetsCargar == 0) {
						objUpdater.cronoPrimeraActualizacion.Start();
					}
					break;
				case "DESINSTALA":
	    			
		    		partes = campos[1].Split('*');
		    		
		    		Common.RegWidget registro =new Common.RegWidget();
		    		// Total is counted before the entry is deleted. For example, 3 registered
		    		// widgets leave Total at 2 after the decrement below.
		    		int Total = registro.ListaWidgets().Length;
		    		registro.Load(partes[0],0);
            		// Non-zero instances are hidden first. Instance 0 is always sent OCULTAR,
            		// whether the widget is multi-instance or not.
            		if (registro.MultiInstancia) {
            			int[] instancias=registro.ListaInstancias(partes[0]);
            			for(int i=0;i<instancias.Length;i++){
            				if (instancias[i]!=0) {
            					MensajeOcultar(partes[0],instancias[i]);
            				}
            			}
            		}
            		MensajeOcultar(partes[0],0);
            		
            		registro.Delete(partes[0]);
            		
            		// Uninstalling the loader's own widget while others remain closes everything
            		// instead of reloading the menu. The name comparison ignores case.
            		if ((Total>1) && (partes[0].ToLower() ==Global.exeFile.ToLower())) {
            			
            			MensajeDesinstalaAdvierte(partes[0]);
            			CerrarBeon();
            			return;
            		}
            		
            		Total--;
            		
            		// When the last widget is gone, the menu and tray icon are removed and the
            		// uninstaller is told with OKDES before the loader exits.
            		if (Total==0) {
						
            			if (Global.crisMenu != null) {
            				Global.crisMenu.Close();
            			}
            			
            			//Nos cargamos el icono
            			iconoSistema.Dispose();
            			//Le mandamos un mensaje al desinstalador
            			MensajeDesinstalacion(partes[0]);
            			//Salimos
            			Application.Exit();
            			return;
            		} else
            		{
            			if (Global.crisMenu != null) {
            				ReiniciarMenu();
            			}
            			// When other widgets remain, the menu is reloaded first and then the
            			// uninstaller is told with OKDES.
            			MensajeDesinstalacion(partes[0]);
            		}
	    			
	    			break;
				case "NUEVOWIDGET":
					// Only the menu reload acts on this message.
					string[] trozos = campos[1].Split('*');
					
					if (Global.crisMenu != null) {
						ReiniciarMenu();
					}
					break;
					
				case "MECIERRO":
					
					Console.WriteLine(">> >> Me llega el mensaje " + campos[1]);
					
					/*trozos[0] nombre del exe
					 * trozos[1] número de instancia en registro
					 * */
			    	trozos = campos[1].Split('*');
			    	string plainExe = trozos[0];
			        // Credits belonging to the closing widget are closed, matched by the exe name
			        // stored in the Creditos Tag.
			        CerrarCreditos(plainExe);
			        
			        //Comprobamos si era el siguiente en mostrar update
			        Console.WriteLine(lisActualizando[0] + "=" + plainExe);
			        // ProcesoActualizacion stores the exe and its instance count, and each
			        // MECIERRO from that exe counts down. With {"clock.exe", "2"}, the first
			        // message leaves "1". The second resets the name to "X", applies the files and
			        // relaunches. The name match ignores case, as Windows file names do.
			        if ( lisActualizando[0].ToLower() == plainExe.ToLower())
			        {
			        	int i = Convert.ToInt32(lisActualizando[1]);
			            i--;
			            if (i == 0)
			            {
			            	lisActualizando[0] = "X";
			            	Console.WriteLine(">> Llamamos a FinActualizacion de " + plainExe);
			            	this.FinActualizacion(plainExe);
			            }
			            else
			            {
			            	lisActualizando[1] = i.ToString();
			            }
			        }
					
					break;
					
				case "VERCREDITOS":
				    //nomexe*instancia*exepath
				    string[] trozos0 =campos[1].Split('*');
				    //titulo*version*descripcion
			    	string[] trozos1 =campos[2].Split('*');
			    	
			    	// The message is expected as
			    	// "VERCREDITOS|exe*instance*path|title*version*description".
			    	string titulo = trozos1[0];
					string version= trozos1[1];
					string descrip = trozos1[2];
					
					//mostramos créditos
					MostrarCreditos(trozos0[0],titulo, version, descrip);
					
					break;
				}
            
        }
		
		
		private void QuitarIconoSistema(){
			//Cierra el icono del systray
			this.iconoSistema.Dispose();
            Application.Exit();
		}

		
		#endregion

		#region Mensajes

		private int ProcesosEnEjecucion(){
			string nombre = Process.GetCurrentProcess().ProcessName;
			// This counts processes with this loader's name, including this one.
			Process[] proArr = Process.GetProcessesByName(nombre);
			return proArr.Length;
		}
		
		private void MensajeActivar(int instancia)
		{
			string nombre=Global.exeFile;
			// All messages go out on the single "CanalCom" channel as "COMMAND|exe*instance".
			Common.DataClass data = new Common.DataClass("ACTIVAR|" + nombre + "*" + instancia, DateTime.Now); // set the message to send
			copyData.Channels["CanalCom"].Send(data);                                    // send the data
		}
		
		
		
		
		private void MensajeNuevo(string nombreExe, int instancia)
		{
			
			Common.DataClass data = new Common.DataClass("NUEVOWIDGET|" + nombreExe + "*" + instancia, DateTime.Now); // set the message to send
			copyData.Channels["CanalCom"].Send(data);                                    // send the data
		}
	

		/// <summary>
		/// Manda mensaje de que ha de ocultar el widget pasado
		/// como parámetro.
		/// </summary>
		/// <param name="nombreExe">Nombre del exe a ocultar (con .exe)</param>
		/// <param name="instancia">número de instancia a ocultar</param>
		public void MensajeOcultar(string nombreExe,int instancia)
		{
			Common.DataClass data = new Common.DataClass("OCULTAR|" + nombreExe + "*" + instancia, DateTime.Now); // set the message to send
			copyData.Channels["CanalCom"].Send(data);                                    // send the data
		}
		/// <summary>
		/// Manda mensaje de que ha de detener el widget pasado
		/// como parámetro.
		/// </summary>
		/// <param name="nombreExe">Nombre del exe a detener (con .exe)</param>
		/// <param name="instancia">número de instancia a detener</param>
		public void MensajeDetener(string nombreExe,int instancia)
		{
			Common.DataClass data = new Common.DataClass("DETENER|" + nombreExe + "*" + instancia, DateTime.Now); // set the message to send
			copyData.Channels["CanalCom"].Send(data);                                    // send the data
		}

		/// <summary>
		/// Manda mensaje de que ha de hacer un primer plano
		/// del widget pasado como parámetro.
		/// </summary>
		/// <param name="nombreExe">Nombre del exe a hacer primer plano(con .exe)</param>
		/// <param name="instancia">número de instancia a hacer primer plano</param>
		public void MensajePrimerplano(string nombreExe, int instancia)
		{
			Common.DataClass data = new Common.DataClass("PRIMERPLANO|" + nombreExe + "*" + instancia, DateTime.Now); // set the message
			copyData.Channels["CanalCom"].Send(data);  //send the data
		}
		
		public void MensajeDesinstalacion(string nombreExe)
		{
			// OKDES carries only the exe name, without an instance.
			Common.DataClass data = new Common.DataClass("OKDES|" + nombreExe, DateTime.Now); // set the message to send
			copyData.Channels["CanalCom"].Send(data);                                    // send the data
		}
		
		public void MensajeDesinstalaAdvierte(string nombreExe)
		{
			// The language is sent so the receiver can word the warning in it.
			Common.DataClass data = new Common.DataClass("MENSADES|" + nombreExe + "*" + Global.Idioma, DateTime.Now); // set the message to send
			copyData.Channels["CanalCom"].Send(data);    
		}
		
		
		#endregion
		
		
		#region Menú del icono del sistema
		
		private void itemCerrar_Click(object sender, System.EventArgs e)
		{
			
			// This blocks tray clicks while shutting down.
			cerrandoBeon = true;
			CerrarBeon();
			
		}
		
		void itemWeb_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start( "http://www.widgetsite.example" );
		}
		
		void tbn_ContentClick(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start( "http://www.widgetsite.example/comunidad_2.aspx" );
		}
		
		
		//TERMINAR LOS WIDGETS
		private void CerrarBeon()
		{
			if (Global.crisMenu != null) {
				Global.crisMenu.Close();
			}
			Common.RegWidget objReg = new Common.RegWidget();
			string[] resultado = objReg.ListaWidgets();
			
			for (int i = 0; i < resultado.Length; i++)
			{
				// Every registered widget is told BEONCERRAR, visible or not.
				MensajeBeonCerrar(resultado[i]);
			}
			
			Common.RegWidget.CerradosPorUsuario = true;
			Application.Exit();
		}
		
		public void MensajeBeonCerrar(string nombreExe)
		{
			Common.DataClass data = new Common.DataClass("BEONCERRAR|" + nombreExe, DateTime.Now); // set the message to send
			copyData.Channels["CanalCom"].Send(data);    
		}

		
		/// <summary>
		/// Devuelve las sub-keys del registro (exe con ruta antigua)
		/// </summary>
		/// <returns>Lista de nombres de los exes antiguos</returns>
		public string[] ListaAntiguos()
		{
			string[] subkeyNames = null;
			try {
				// Old widgets are the subkeys of HKLM\Software\ZalvaTecs. The result is null
				// when the key is missing or unreadable.
				RegistryKey software = Registry.LocalMachine.OpenSubKey("Software");
					
				RegistryKey antiguos = software.OpenSubKey("ZalvaTecs");
					
					
				subkeyNames = antiguos.GetSubKeyNames();
			}catch {}
			return subkeyNames;
		}
		
		
		///Comprueba si están en ejecución los programas
		/// con ruta antigua
		///</summary>
		private bool HayProcesosAntiguos()
		{
			if (this.ListaAntiguos() != null) {
				Process[] proArr = Process.GetProcesses();
				for (int i = 0; i < this.ListaAntiguos().Length; i++) {
					string txt = this.ListaAntiguos()[i].Replace(".exe","");
					for (int j = 0; j < proArr.Length; j++) {
						// Matching is by exact, case-sensitive process name without ".exe". Each
						// ListaAntiguos call reads the registry again.
						if (proArr[j].ProcessName == txt) {
							return true;
						}
					}
				}
			}
			return false;
		}
		
		///Cerramos todos los procesos en ejecución
		/// con rutas antiguas
		///</summary>
		private void KillAntiguos()
		{
			if (this.ListaAntiguos() != null) {
				Process[] proArr = Process.GetProcesses();
				for (int i = 0; i < this.ListaAntiguos().Length; i++) {
					string txt = this.ListaAntiguos()[i].Replace(".exe","");
					for (int j = 0; j < proArr.Length; j++) {
						if (proArr[j].ProcessName == txt) {
							proArr[j].Kill();
						}
					}
				}
			}
			// Every other process named jalleVo is also killed; this loader starts the uninstaller.
			Process[] proArr2 = Process.GetProcessesByName("jalleVo");
			
			if (proArr2 != null) {
				for (int i = 0; i < proArr2.Length; i++)
				{
					if (proArr2[i].Id != Process.GetCurrentProcess().Id) { proArr2[i].Kill(); }
				}
			}
			PonerCierreUsuario();
		}
		
		private bool ExisteArchivoAntiguo(string ruta){
			FileInfo infoExe = new FileInfo(ruta);
			return infoExe.Exists;
		}
		
		/// <summary>
		/// Busca la ruta antigua del exe y devuelve su ruta
		/// </summary>
		/// <param name="nombreExe"></param>
		/// <returns></returns>
		private string RutaAntiguo(string nombreExe)
		{
			string ruta="";
			try {
				RegistryKey software = Registry.LocalMachine.OpenSubKey("Software");
				RegistryKey antiguos = software.OpenSubKey("ZalvaTecs");
				RegistryKey claveWidget = antiguos.OpenSubKey(nombreExe);
				
				// The result is an empty string when any key or the Ruta value is missing.
				ruta = claveWidget.GetValue("Ruta").ToString();
				claveWidget.Close();
			} catch{return ruta;}
			
			return ruta;
			
		}
		
		private void CheckItemWidgetDesinstalado(string nombre)
		{
			foreach(MenuItem checkMenuItem in this.ItemViejos.MenuItems){
	
				// Items are matched by text, which is the exe name without ".exe".
				if (checkMenuItem.Text == nombre) {
					checkMenuItem.Enabled = false;
				}
			}
		}
		
		///Pone en uso que no se ha cerrado por culpa del usuario
	   ///</summary>
		private void PonerCierreUsuario(){
			try {
				// This needs write access to HKLM. Any failure is ignored.
				RegistryKey software = Registry.LocalMachine.OpenSubKey("Software", true);
				RegistryKey antiguos = software.OpenSubKey("ZalvaTecs",true);
				antiguos.SetValue("CierreUsuario","S");
				antiguos.Close();
				software.Close();
			}catch{}

		}
		
		#endregion
		
	}
}
