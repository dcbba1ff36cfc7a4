/*
 * Downloads a list of widget files one at a time into each widget's tmp folder, shows progress per
 * widget, then moves the files into that widget's update folder. The load handler connects and
 * requests the first file, and each completed transfer requests the next index, so the downloads
 * form a chain driven by the connection's events. Progress and results flow through delegateNotify
 * and delegateEnd, whose targets move to the UI thread before touching controls. Once all files
 * are in, an accept button is drawn onto the background, and clicks on it pass widgets to
 * Padre.ProcesoActualizacion until the window closes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Common;
using MetaClient;
using FileTransfer;
using zenriVia;
using Microsoft.VisualBasic.ApplicationServices;

namespace jalleVo
{
    public class ComprobarActualizaciones : zalvaTec
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label txtStatus;
        private System.Windows.Forms.Label txtUpdate;
        private System.Windows.Forms.PictureBox picIconoWidget;
        private System.Windows.Forms.Label txtTitulo;

		/// <summary>
		/// Referencia al Form que depende de este widget
		/// </summary>
		private Form OwnerForm;
		private Loader Padre;
        /// <summary>
        /// Files to fetch in list order; entries of one widget must sit together, since
        /// DownloadFile takes the first entry of an unseen widget as the start of that widget's
        /// progress.
        /// </summary>
        private Updater.FilesToUpdate[] miListaFicheros;

		/// <summary>
		/// Datos del fichero que se está descargando actualmente.
		/// </summary>
		private Updater.FilesToUpdate CurrentUpdate;
		private ClientConex Conexion;
		private int CurrentIndice;
		/// <summary>
		/// Bytes of the current widget's finished files, added to the live count so progress spans
		/// all of that widget's files.
		/// </summary>
		private int Downloaded;
		private int FilesToDownloadSize;
        /// <summary>
        /// Position in ListaWidgets: DownloadFile advances it after reporting that all downloads
        /// ended, and each accept click handles the widget just before it.
        /// </summary>
        private int CurrentWidget;

        /// <summary>
        /// Set on load to UpdateEnd; Abortar clears it so a transfer ending later raises no notice.
        /// </summary>
        public UpdaterNotifyEnd delegateEnd;
        public UpdaterNotify delegateNotify;

        private string FolderUpdates = "update";
        private string FolderTemp = "tmp";
        /// <summary>
        /// Executable folder of the widget being fetched, ending in a backslash; the tmp and update
        /// paths are appended to it.
        /// </summary>
        private string FolderWidget = "";
        /// <summary>
        /// Parallel lists filled together in DownloadFile: entry i of ListaCarpetas is the folder
        /// recorded for widget i of ListaWidgets.
        /// </summary>
        private ArrayList ListaCarpetas = new ArrayList();
        private ArrayList ListaWidgets = new ArrayList();
        private PictureBox picBotEn;
        private PictureBox picBotEs;
        public Bitmap auxFondo;
        private Bitmap btmAceptar;
        
        //Variables para zona de ocultado
        int OcultarX1 = 322;
        int OcultarX2 = 342;
        int OcultarY1 = 18;
        int OcultarY2 = 38;

        //Variables para el boton de aceptar
        int AceptarX = 210;
        int AceptarY = 115;

		public ComprobarActualizaciones(Loader Padre, Updater.FilesToUpdate[] ListaFicheros)
		{
			miListaFicheros = ListaFicheros;
			this.Padre = Padre;
			this.OwnerForm = this;

			// Inicializamos la conexion con el servidor de update
			this.Conexion = new ClientConex();
			// ClientConex settings are static and are copied from Global before the load handler
			// connects.
			ClientConex.ACTIVATIONKEY = Global.ACTIVATIONKEY;
			ClientConex.CONNECTIONKEY = Global.CONNECTIONKEY;
			ClientConex.Host = Global.Host;
			ClientConex.Port = Global.Port;
			ClientConex.Organizacion = Global.Organizacion.ToString();

			InitializeComponent();

			//Variable del widget que si el boton cerrar va a actuar o no.
			this.CerrarX1 = 1;
			//Backup grafico sin el boton de cerrar
			auxFondo = (Bitmap)this.BackgroundImage.Clone();

			// The button picture for the current language is cloned for drawing and its PictureBox
			// is emptied; both PictureBoxes are hidden, so the button appears only through
			// InitializeGraphics.
			if (Global.Idioma == "es")
			{
				btmAceptar = (Bitmap)picBotEs.Image.Clone();
				picBotEs.Image = null;
			}
			else
			{
				btmAceptar = (Bitmap)picBotEn.Image.Clone();
				picBotEn.Image = null;
			}
			
			this.Load += new EventHandler(ComprobarActualizaciones_Load);
			this.zalvaTec_MouseEvent += new zenriVia.Delegates.WidgetMouseEventHandler(ComprobarActualizaciones_zalvaTec_MouseEvent);
			this.zalvaTec_AreaClick += new zenriVia.Delegates.WidgetAreaClick(ComprobarActualizaciones_zalvaTec_AreaClick);
		}

		/// <summary>
		/// Each click on the "Continuar" area hands the widget at CurrentWidget - 1 to
		/// Padre.ProcesoActualizacion, shows its end notice again and advances, closing once
		/// CurrentWidget reaches the widget count. With one widget, CurrentWidget is 1 after the
		/// downloads, so a click handles index 0, CurrentWidget becomes 2 and Cerrar runs.
		/// </summary>
		private void ComprobarActualizaciones_zalvaTec_AreaClick(string nombre)
		{
			if (nombre == "Continuar")
			{
				System.Console.WriteLine(">>" + CurrentWidget + "<" + ListaWidgets.Count);

				if (CurrentWidget -1 < ListaWidgets.Count)
				{
					string wid = GetWidget(CurrentWidget - 1);
					InitializeGraphics(false);
					Padre.ProcesoActualizacion(wid);
					this.NotificarFinActualizacion(wid, true);
					CurrentWidget++;
					if (CurrentWidget >= ListaWidgets.Count)
					{
						this.Cerrar();
					}
				}
				else
				{
					this.Cerrar();
				}
			}
		}

        protected override void Dispose( bool disposing )
        {
            if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        }

        /// <summary>
        /// Cuando se cargue este form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComprobarActualizaciones_Load(object sender, EventArgs e)
        {
			this.zalvaTec_TopMost(true);
			this.zalvaTec_TopMost(false);
			
            if (Global.Idioma == "es")
            {
                txtTitulo.Text = "Descargando actualización...";
            }

            this.Conexion.Conectar();

            // The transfer events are attached before the first request, so the first file's
            // progress and completion are caught.
            this.Conexion.GetFileFin += new GetFileFinHandler(Conexion_GetFileFin);
			this.Conexion.GetFileProgress += new GetFileProgressHandler(Conexion_GetFileProgress);
			
			//mostramos barrita y demás
			this.delegateEnd = new UpdaterNotifyEnd(UpdateEnd);
			this.delegateNotify = new UpdaterNotify(UpdateInfo);

			this.DownloadFile(this.CurrentIndice);

        }

		/// <summary>
		/// Every call starts from auxFondo, so a button drawn earlier disappears unless mostrar is
		/// true again. The click area matches the drawn image exactly; a 100×20 image would cover
		/// 210,115 to 310,135.
		/// </summary>
		private void InitializeGraphics(bool mostrar) {

			Bitmap miNuevo = (Bitmap)auxFondo.Clone();
			Graphics miGraph = Graphics.FromImage(miNuevo);
			System.Console.WriteLine(">> Mostramos el botón: " + mostrar);

			if (mostrar)
			{
				miGraph.DrawImage (btmAceptar, AceptarX, AceptarY, btmAceptar.Width, btmAceptar.Height);
				this.zalvaTec_AddAreaClick("Continuar", AceptarX, AceptarY, AceptarX + btmAceptar.Width, AceptarY + btmAceptar.Height);
			}
			
            this.zalvaTec_CambiarFondo(miNuevo);
			miNuevo.Dispose();
			miGraph.Dispose();
		}

		/// <summary>
		/// Requests the file at indiceFichero, or, once the index passes the end of the list,
		/// installs everything and reports success; a null or empty list goes straight to
		/// installing.
		/// </summary>
		private void DownloadFile(int indiceFichero)
		{
			if (miListaFicheros != null && miListaFicheros.Length > 0 && indiceFichero < miListaFicheros.Length)
			{
				this.CurrentUpdate = miListaFicheros[indiceFichero];

				/* Fijamos las rutas temporales para una correcta descarga de ficheros. */
				string NombreWidget = CurrentUpdate.NombreWidget;
				Common.RegWidget WidgetConfig = new Common.RegWidget();
				WidgetConfig.Load(NombreWidget, 0);
				FileInfo fiUpdate = new FileInfo(WidgetConfig.RutaExe);
				if (fiUpdate.Exists)
				{
					FolderWidget = fiUpdate.DirectoryName + "\\";
				}
				string sFullTempFolder = FolderWidget + FolderTemp;

				// Only the first file of each widget records its folder and name.
				if (!ExisteCarpeta(NombreWidget))
				{
					InsertaCarpeta(FolderWidget);
					InsertaWidget(NombreWidget);
					// A new widget's progress starts from nothing.
					this.Downloaded = 0;
				}

				DirectoryInfo diTemp = new DirectoryInfo(sFullTempFolder);
				if (!diTemp.Exists)
				{
					diTemp.Create();
				}
				// The total covers the whole widget, not this file: files of 300 and 200 give 500
				// for both requests.
				this.FilesToDownloadSize = GetFilesSize(CurrentUpdate.NombreWidget);

				// Completion comes back through Conexion_GetFileFin, which calls this method again
				// with the next index.
				Conexion.GetFile(OwnerForm, "Widgets\\" + CurrentUpdate.Carpeta + "\\" + CurrentUpdate.Fichero, sFullTempFolder);

			}
			else
			{//ya está terminada toda la descarga y ahora hay que mover el temporal al update para que se ejectue.

				this.InstallFiles();
                string WidgetUpdate = GetWidget(CurrentWidget);
					
				if (this.delegateEnd != null)
				{
					this.delegateEnd(WidgetUpdate, true);
                    CurrentWidget++;
				}
			}
		}

		/// <summary>
		/// Sums Tamano over entries whose NombreWidget matches exactly; 0 when none match.
		/// </summary>
		private int GetFilesSize(string widget) {
			int iTam = 0;
			for(int i = 0; i < miListaFicheros.Length;i++) {
				Updater.FilesToUpdate up = miListaFicheros[i];
				if (up.NombreWidget == widget) {
					iTam = iTam + up.Tamano;
				}
			}
			return iTam;
		}

		/// <summary>
		/// For each recorded folder, moves every file from its tmp subfolder into its update
		/// subfolder, creating that if needed; a file that fails to move is skipped and then
		/// removed with tmp by the recursive delete.
		/// </summary>
		private void InstallFiles() {
			for (int i = 0; i < ListaCarpetas.Count; i++)
			{
				string carpeta = (string)ListaCarpetas[i];
				// Copiamos el contenido del tmp a la carpeta update
				string DlFolder = carpeta + this.FolderTemp;
				string DestFolder = carpeta + this.FolderUpdates;

				DirectoryInfo diTemp = new DirectoryInfo(DlFolder);
				DirectoryInfo diUpdate = new DirectoryInfo(DestFolder);
				if (!diUpdate.Exists)
				{
					diUpdate.Create();
				}
				FileInfo[] FicherosTemporales = diTemp.GetFiles();
				foreach (FileInfo fi in FicherosTemporales)
				{
					try
					{
						// A file waiting from an earlier download is replaced by the new one.
						File.Delete(DestFolder + "\\" + fi.Name);
						fi.MoveTo(DestFolder + "\\" + fi.Name);
					}
					catch { }
				}
				//ya no nos hace falta
				diTemp.Delete(true);
			}
		}

		private bool ExisteCarpeta(string widget)
		{
			return ListaWidgets.Contains(widget);
		}

		private void InsertaCarpeta(string rutaCarpeta)
		{
			ListaCarpetas.Add(rutaCarpeta);
		}

		private void InsertaWidget(string nombreWidget)
		{
			ListaWidgets.Add(nombreWidget);
		}

		/// <summary>
		/// Runs after a failed transfer and clears only the tmp folder under the current
		/// FolderWidget; files or a folder that cannot be deleted are left without error.
		/// </summary>
		private void CleanTempFiles() {
			// Limpiamos los files temporales
			DirectoryInfo diTemp = new DirectoryInfo(this.FolderWidget + this.FolderTemp);
			if (!diTemp.Exists)
			{
				return;
			}
			FileInfo[] FicherosTemporales = diTemp.GetFiles();
			foreach (FileInfo fi in FicherosTemporales)
			{
				try
				{
					fi.Delete();
				}
				catch { }
			}
			try
			{
				diTemp.Delete(true);
			}
			catch { }
		}

		/// <summary>
		/// Target of delegateNotify; the byte counts are per widget, summed over its files, and the
		/// call moves to the UI thread before any control is touched.
		/// </summary>
		private void UpdateInfo(string Name, long bytesReceived, long bytesTotal)
		{
			// Chequeamos si el control esta creado en el thread actual
			if (this.InvokeRequired)
			{
				// Si no es así volvemos a invocar el método pero en el thread del control
				this.Invoke(new UpdaterNotify(this.UpdateInfo), new object[] { Name, bytesReceived, bytesTotal });
				return;
			}
			Common.RegWidget wid = new RegWidget();
			wid.Load(Name, 0);
			picIconoWidget.Size = wid.Icono.Size;
			picIconoWidget.Image = wid.Icono.ToBitmap();
			picIconoWidget.Visible = true;

			txtStatus.Visible = true;

			// The division runs only while fewer bytes than the total have arrived: 400 of 500
			// gives 40000 / 500 = 80. Reaching the total, including 0 of 0, takes the else branch.
			if (bytesReceived < bytesTotal)
			{
				if (Global.Idioma == "en")
				{
					txtStatus.Text = string.Format("Received {1} bytes of {2}.", Name, bytesReceived, bytesTotal);
				}
				else
				{
					txtStatus.Text = string.Format("Recibidos {1} bytes de {2}.", Name, bytesReceived, bytesTotal);
				}
				progressBar.Value = (int)(100 * bytesReceived / bytesTotal);
			}
			else
			{
				// Si llega a 100% lo ponemos a 0
				progressBar.Value = 0;
				this.Downloaded = 0;
				if (this.CurrentWidget == this.ListaWidgets.Count)
				{
					progressBar.Visible = false;
				}
				if (Global.Idioma == "es")
				{
					txtStatus.Text = "Instalando actualización de " + wid.Alias;
				}
				else
				{
					txtStatus.Text = "Installing new version of " + wid.Alias;
				}
			}
		}

		/// <summary>
		/// Target of delegateEnd: hides the bar and shows the result on the UI thread.
		/// </summary>
		private void UpdateEnd(string Name, bool Status)
		{
			// Chequeamos si el control esta creado en el thread actual
			if (this.InvokeRequired)
			{
				// Si no es así volvemos a invocar el método pero en el thread del control
				this.Invoke(new UpdaterNotifyEnd(this.UpdateEnd), new object[] { Name, Status });
				return;
			}
			progressBar.Visible = false;

			NotificarFinActualizacion(Name, Status);

		}

		private string GetWidget(int indWidget)
		{
			return (string)ListaWidgets[indWidget];
		}

		/// <summary>
		/// Called from UpdateEnd and directly from the accept click; success redraws the background
		/// with the accept button, failure only changes the message, so no button is drawn.
		/// </summary>
		private void NotificarFinActualizacion(string WidgetName, bool Status)
		{
			// Chequeamos si el control esta creado en el thread actual
			if (this.InvokeRequired)
			{
				// Si no es así volvemos a invocar el método pero en el thread del control
				this.Invoke(new UpdaterNotifyEnd(this.NotificarFinActualizacion), new object[] { WidgetName, Status });
				return;
			}
			Common.RegWidget wid = new RegWidget();
			wid.Load(WidgetName, 0);
			picIconoWidget.Size = wid.Icono.Size;
			picIconoWidget.Image = wid.Icono.ToBitmap();
			picIconoWidget.Visible = true;

			if (Status)
			{
				if (Global.Idioma == "es")
				{
					this.AvisoFin(string.Format("Fin descarga para: {0}.", wid.Alias));
				}
				else
				{
					this.AvisoFin(string.Format("Download finished: {0}.", wid.Alias));
				}
				this.InitializeGraphics(true);
			}
			else
			{
				if (Global.Idioma == "es")
				{
					this.AvisoFin(string.Format("Se ha producido un error al actualizar {0}.", wid.Alias));
				}
				else
				{
					this.AvisoFin(string.Format("An error occurred downloading {0}.", wid.Alias));
				}
			}
		}

		/// <summary>
		/// Each successful completion adds the finished file's size to Downloaded and requests the
		/// next index, so downloads run strictly one after another. A failure stops the chain: temp
		/// files are removed and delegateEnd receives a null name and false.
		/// </summary>
		private void Conexion_GetFileFin(bool resultado, string txtError)
		{
			if (resultado)
			{
				this.Downloaded = this.Downloaded + this.CurrentUpdate.Tamano;

				this.CurrentIndice += 1;
				this.DownloadFile(this.CurrentIndice);
			}
			else
			{
				this.CleanTempFiles();
				if (this.delegateEnd != null)
				{
					this.delegateEnd(null, false);
				}
			}
		}

		/// <summary>
		/// The connection's own percentage and file size are not used; progress is rebuilt per
		/// widget, e.g. Downloaded 300 plus 100 received of the second file reports 400 of 500.
		/// </summary>
		private void Conexion_GetFileProgress(int porcentaje, long bytesTamano, long bytesRecibidos)
		{
			if (delegateNotify != null)
			{
				this.delegateNotify(this.CurrentUpdate.NombreWidget, bytesRecibidos + this.Downloaded, this.FilesToDownloadSize);
			}
		}

		public void AvisoFin(string Texto)
		{
			this.txtUpdate.Text = Texto;
			progressBar.Value = 0;
			txtStatus.Visible = false;
			txtUpdate.Visible = true;
		}

		private void Ocultar()
		{
			this.zalvaTec_Visible(false);
		}

		/// <summary>
		/// Does nothing before the first request, since CurrentUpdate is set only in DownloadFile.
		/// </summary>
		private void Abortar()
		{
			if (this.CurrentUpdate != null)
			{
				this.delegateEnd = null; //hacemos invalido el delegado este
				this.Cerrar();
			}
		}

		#region Metodos propios del quaverexWidged

		/// <summary>
		/// Both messages act only when the cursor, taken relative to the window's top-left corner,
		/// lies strictly inside the square from (322,18) to (342,38): 0x00A1 aborts, 0x00A0 sets
		/// the hand cursor.
		/// </summary>
		private void ComprobarActualizaciones_zalvaTec_MouseEvent(System.Windows.Forms.Message m) {
			if (m.Msg == 0x00A1) {		
				// and we don't care about the rest of the message
				if ((Control.MousePosition.X-this.Left) > OcultarX1 && (Control.MousePosition.X-this.Left < OcultarX2 && Control.MousePosition.Y-this.Top > OcultarY1 && Control.MousePosition.Y-this.Top < OcultarY2)) {
					Abortar();
				}
			}
			else if (m.Msg == 0x00A0) {
				if ((Control.MousePosition.X-this.Left) > OcultarX1 && (Control.MousePosition.X-this.Left < OcultarX2 && Control.MousePosition.Y-this.Top > OcultarY1 && Control.MousePosition.Y-this.Top < OcultarY2)) {
					this.Cursor = Cursors.Hand; 
				}

			}                
		}
		#endregion Metodos de quaverexWidged

		#region Código generado por el Diseñador de Windows Forms
        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ComprobarActualizaciones));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.txtStatus = new System.Windows.Forms.Label();
            this.txtUpdate = new System.Windows.Forms.Label();
            this.picIconoWidget = new System.Windows.Forms.PictureBox();
            this.txtTitulo = new System.Windows.Forms.Label();
            this.picBotEn = new System.Windows.Forms.PictureBox();
            this.picBotEs = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picIconoWidget)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBotEn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBotEs)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(54)))), ((int)(((byte)(174)))), ((int)(((byte)(255)))));
            this.progressBar.Location = new System.Drawing.Point(63, 55);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(268, 22);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar.TabIndex = 1;
            // 
            // txtStatus
            // 
            this.txtStatus.BackColor = System.Drawing.Color.White;
            this.txtStatus.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.txtStatus.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.txtStatus.Location = new System.Drawing.Point(63, 85);
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.Size = new System.Drawing.Size(268, 16);
            this.txtStatus.TabIndex = 2;
            this.txtStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.txtStatus.Visible = false;
            // 
            // txtUpdate
            // 
            this.txtUpdate.BackColor = System.Drawing.Color.White;
            this.txtUpdate.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.txtUpdate.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.txtUpdate.Location = new System.Drawing.Point(63, 83);
            this.txtUpdate.Name = "txtUpdate";
            this.txtUpdate.Size = new System.Drawing.Size(268, 20);
            this.txtUpdate.TabIndex = 3;
            this.txtUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.txtUpdate.Visible = false;
            // 
            // picIconoWidget
            // 
            this.picIconoWidget.BackColor = System.Drawing.Color.Transparent;
            this.picIconoWidget.Location = new System.Drawing.Point(21, 49);
            this.picIconoWidget.Name = "picIconoWidget";
            this.picIconoWidget.Size = new System.Drawing.Size(32, 32);
            this.picIconoWidget.TabIndex = 4;
            this.picIconoWidget.TabStop = false;
            // 
            // txtTitulo
            // 
            this.txtTitulo.BackColor = System.Drawing.Color.Transparent;
            this.txtTitulo.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.txtTitulo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.txtTitulo.Location = new System.Drawing.Point(18, 16);
            this.txtTitulo.Name = "txtTitulo";
            this.txtTitulo.Size = new System.Drawing.Size(295, 23);
            this.txtTitulo.TabIndex = 5;
            this.txtTitulo.Text = "Downloading update...";
            // 
            // picBotEn
            // 
            this.picBotEn.Image = ((System.Drawing.Image)(resources.GetObject("picBotEn.Image")));
            this.picBotEn.Location = new System.Drawing.Point(66, 97);
            this.picBotEn.Name = "picBotEn";
            this.picBotEn.Size = new System.Drawing.Size(119, 22);
            this.picBotEn.TabIndex = 6;
            this.picBotEn.TabStop = false;
            this.picBotEn.Visible = false;
            // 
            // picBotEs
            // 
            this.picBotEs.Image = ((System.Drawing.Image)(resources.GetObject("picBotEs.Image")));
            this.picBotEs.Location = new System.Drawing.Point(66, 125);
            this.picBotEs.Name = "picBotEs";
            this.picBotEs.Size = new System.Drawing.Size(118, 22);
            this.picBotEs.TabIndex = 7;
            this.picBotEs.TabStop = false;
            this.picBotEs.Visible = false;
            // 
            // ComprobarActualizaciones
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(362, 163);
            this.Controls.Add(this.picBotEs);
            this.Controls.Add(this.picBotEn);
            this.Controls.Add(this.txtTitulo);
            this.Controls.Add(this.picIconoWidget);
            this.Controls.Add(this.txtUpdate);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ComprobarActualizaciones";
            this.Text = "ComprobarActualizaciones";
            ((System.ComponentModel.ISupportInitialize)(this.picIconoWidget)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBotEn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBotEs)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

	}
}
