/*
 * Checks every registered widget's files against a list fetched from the update server and reports
 * which files need downloading. A repeating timer started here, and a one-shot timer that this
 * class configures but never starts, both lead to ComprobarActualizaciones, which runs
 * ComprobarWidgets on a worker thread, one check at a time. CheckVersion fills FilesToDownload per
 * widget, and the result becomes a FilesToUpdate array passed to FinBuscar. FinBuscar is raised
 * only when some widget needs files, and it runs on that worker thread because EndBuscar is called
 * directly.
 */
using System;
using System.Collections;
using System.Data;
using System.Net;
using System.Windows.Forms;
using MetaClient;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace jalleVo
{
	public class Updater : IDisposable
	{
		private ClientConex Conexion;
		/// <summary>
		/// {0} is replaced with the widget name in CheckVersion.
		/// </summary>
		private string UpdatesListUrl = "http://www.vendor.example/act-update.aspx?Widget={0}";
		private string FolderUpdates = "update";
		private string FolderWidget = "";
		/// <summary>
		/// Files queued during one check; cleared at its start, and CheckUpdate measures its
		/// growth.
		/// </summary>
		private ArrayList FilesToDownload;
		private UpdateInfo CurrentUpdate;
		private int FilesToDownloadSize;
		private int Downloaded;
		private ArrayList WidgetsToUpdate;
		private Common.RegWidget WidgetConfig;
		private System.Windows.Forms.Timer cronoComprobarActualizaciones;
		public System.Windows.Forms.Timer cronoPrimeraActualizacion;
		/// <summary>
		/// The running check, used to refuse a second concurrent one and to abort it on Dispose.
		/// </summary>
		private Thread ThreadUpdate;

		/// <summary>
		/// Delegate que se lanza para indicar que ha terminado de buscar actualizaciones
		/// </summary>
		public event DelegateFinUpdater FinBuscar;

		private delegate void ThreadDelegateFinBuscar(FilesToUpdate[] ListaFicheros);
		private ThreadDelegateFinBuscar DelegateFinThread;

		public Updater()
		{
			FilesToDownload = new ArrayList();
			WidgetConfig = new Common.RegWidget();
			
			// Invocamos el end desde el thread principal
			DelegateFinThread = new ThreadDelegateFinBuscar(EndBuscar);

			cronoPrimeraActualizacion = new System.Windows.Forms.Timer();
			cronoPrimeraActualizacion.Interval = Global.IntervaloPrimeraActualizacion;
			cronoPrimeraActualizacion.Tick += new EventHandler(cronoPrimeraActualizacion_Tick);

			cronoComprobarActualizaciones = new System.Windows.Forms.Timer();
			cronoComprobarActualizaciones.Interval = Global.IntervaloComprobaciones;
			cronoComprobarActualizaciones.Tick += new System.EventHandler(Actualizaciones_Tick);
			cronoComprobarActualizaciones.Start();

		}

		/// <summary>
		/// Liberar recursos
		/// </summary>
		public void Dispose()
		{
			// A check still running is aborted before both timers are stopped and disposed.
			if (ThreadUpdate != null && ThreadUpdate.IsAlive)
			{
				ThreadUpdate.Abort();
			}
			if (cronoPrimeraActualizacion != null) {
				cronoPrimeraActualizacion.Stop();
				cronoPrimeraActualizacion.Dispose();
			}
			if (cronoComprobarActualizaciones != null) {
				cronoComprobarActualizaciones.Stop();
				cronoComprobarActualizaciones.Dispose();
			}
		}

		private void cronoPrimeraActualizacion_Tick(object sender, System.EventArgs e)
		{
			this.cronoPrimeraActualizacion.Stop();
			this.Actualizaciones_Tick(null, null);
		}

		private void Actualizaciones_Tick(object sender, System.EventArgs e)
		{
			// Stopping and restarting around the launch makes the next interval count from this
			// tick; the launch returns at once because the work runs on a thread.
			this.cronoComprobarActualizaciones.Stop();
			this.ComprobarActualizaciones();
			this.cronoComprobarActualizaciones.Start();
		}

		/// <summary>
		/// Lanza en un thread la comprobación de actualizaciones de los widgets
		/// </summary>
		private void ComprobarActualizaciones()
		{
			// A check still running when a tick arrives makes that tick do nothing, so checks
			// never overlap.
			if (ThreadUpdate != null && ThreadUpdate.IsAlive)
			{
				return;
			}

			ThreadUpdate = new Thread(new ThreadStart(ComprobarWidgets));
			ThreadUpdate.Name = "Comprobar y descargar widgets";
			ThreadUpdate.Start();
		}

		private void ComprobarWidgets()
		{
			// Shared lists and totals are reset on every run so nothing carries over from an
			// earlier check.
			WidgetsToUpdate = new ArrayList();
			FilesToDownload.Clear();
			FilesToDownloadSize = 0;
			string[] widgets = WidgetConfig.ListaWidgets();
			// Widgets are checked one after another, so the files of one widget are consecutive in
			// FilesToDownload and in the array built below, which ComprobarActualizaciones relies
			// on.
			foreach (string wid in widgets)
			{
				if (CheckUpdate(wid))
				{
					WidgetsToUpdate.Add(wid);
				}
			}

			// With nothing to update, FinBuscar is not raised.
			if (WidgetsToUpdate.Count > 0) {
				FilesToUpdate[] miArray = new FilesToUpdate[FilesToDownload.Count];

				for (int j = 0; j < FilesToDownload.Count; j++) {
					FilesToUpdate fileUpdate = new FilesToUpdate();
					UpdateInfo UpFile = (UpdateInfo)FilesToDownload[j];
					fileUpdate.NombreWidget = UpFile.Widget;
					fileUpdate.Fichero = UpFile.Name;
					fileUpdate.Carpeta = UpFile.Folder;
					fileUpdate.Tamano = UpFile.Size;
					miArray[j] = fileUpdate;
				}

				EndBuscar(miArray);
			}
		}

		/// <summary>
		/// Este metodo informa que se ha finalizado la busqueda de actualizaciones
		/// </summary>
		/// <param name="ListaFicheros"></param>
		private void EndBuscar(FilesToUpdate[] ListaFicheros)
		{
			if (FinBuscar != null)
			{
				FinBuscar(ListaFicheros);
			}
		}

		/// <summary>
		/// Comprueba si hay actualizaciones para el widget indicado en nombreWidget
		/// </summary>
		/// <param name="nombreWidget"></param>
		/// <returns></returns>
		public bool CheckUpdate(string nombreWidget)
		{
			// 3 entries before and 5 after means 2 files for this widget and a true result.
			int antes = FilesToDownload.Count;
			this.CheckVersion(nombreWidget);
			Console.WriteLine("Para {0} hay {1} ficheros para descargar", nombreWidget, FilesToDownload.Count - antes);
			return FilesToDownload.Count > antes;
		}

		/// <summary>
		/// Comprueba la version de cada archivo en la lista de actualizaciones
		/// y llama a la funcion que añade cada archivo a la cola de descarga
		/// </summary>
		/// <param name="nombreWidget"></param>
		private void CheckVersion(string nombreWidget)
		{
			// Downloads the widget's file list as an XML DataSet with schema and queues every file
			// that is missing locally or newer on the server; rows need Archivo, Version, Carpeta
			// and Size.
			DataTable UpdatesInfo;
			string VersionLocal;
			string VersionRemoto;
			string[] AVersionLocal;
			string[] AVersionRemoto;
			DataSet dsUpdates = new DataSet();

			string FullUpdateFolder = "";
			bool DowUpdate = false;
			string url = string.Format(UpdatesListUrl, nombreWidget);
			// A failed request or unreadable reply leaves the DataSet without tables, so the
			// widget is treated as having nothing to download.
			try
			{
				HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(url);
				HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse();
				Stream xmlSchema = myResponse.GetResponseStream();
				dsUpdates.ReadXml(xmlSchema, XmlReadMode.ReadSchema);
				xmlSchema.Close();
				myResponse.Close();
			}
			catch (Exception)
			{
			}

			if (dsUpdates == null || dsUpdates.Tables == null || dsUpdates.Tables.Count == 0)
			{
				return;
			}

			UpdatesInfo = dsUpdates.Tables[0];

			//añadir columna
			UpdatesInfo.Columns.Add("VersionLocal");
			UpdatesInfo.Columns.Add("Descargar");

			// Localizamos en el Widget real la ruta de la actualizacion
			foreach (DataRow dr in UpdatesInfo.Rows)
			{
				this.WidgetConfig.Load(nombreWidget, 0);
				FileInfo fiUpdate = new FileInfo(this.WidgetConfig.RutaExe);
				if (fiUpdate.Exists)
				{
					FolderWidget = fiUpdate.DirectoryName + "\\";
					FullUpdateFolder = FolderWidget + FolderUpdates;
				}

				// A copy already in the update folder is checked first, so a file downloaded but
				// not yet installed counts as the local version.
				FileInfo fiUpdateFile = new FileInfo(FullUpdateFolder + "\\" + dr["Archivo"].ToString());
				if (!fiUpdateFile.Exists)
				{
					fiUpdateFile = new FileInfo(FolderWidget + "\\" + dr["Archivo"].ToString());
				}

				if (fiUpdateFile.Exists)
				{
					VersionLocal = VersionArchivo(fiUpdateFile.FullName);
					VersionRemoto = dr["Version"].ToString();

					//añadimos la version a este datarow
					dr["VersionLocal"] = VersionLocal;

					DowUpdate = false;
					AVersionLocal = VersionLocal.Split('.');
					AVersionRemoto = VersionRemoto.Split('.');

					if (VersionLocal == VersionRemoto)
					{
						DowUpdate = false;
					}
					else
					{
						if (Convert.ToInt32(AVersionRemoto[0]) > Convert.ToInt32(AVersionLocal[0]))
						{
							DowUpdate = true;
						}
						else if (Convert.ToInt32(AVersionRemoto[0]) == Convert.ToInt32(AVersionLocal[0]))
						{
							if (Convert.ToInt32(AVersionRemoto[1]) > Convert.ToInt32(AVersionLocal[1]))
							{
								DowUpdate = true;

							}
							else if (Convert.ToInt32(AVersionRemoto[1]) == Convert.ToInt32(AVersionLocal[1]))
							{
								if (Convert.ToInt32(AVersionRemoto[2]) > Convert.ToInt32(AVersionLocal[2]))
								{
									DowUpdate = true;
								}
								else if (Convert.ToInt32(AVersionRemoto[2]) == Convert.ToInt32(AVersionLocal[2]))
								{
									if (Convert.ToInt32(AVersionRemoto[3]) > Convert.ToInt32(AVersionLocal[3]))
									{
										DowUpdate = true;
									}
								}
							}
						}

					}
					if (DowUpdate)
					{
						System.Console.WriteLine("Hay una versión más reciente de {0}", dr["Archivo"].ToString());
						dr["Descargar"] = "S";
						AgregarDescarga(dr, nombreWidget);

					}
					else
					{
						System.Console.WriteLine("No hay una versión más reciente de {0}", dr["Archivo"].ToString());
						dr["Descargar"] = "N";
					}
				}
				else
				{
					// A file found in neither folder is always queued.
					dr["Descargar"] = "S";
					AgregarDescarga(dr, nombreWidget);
				}
			}
		}

		/// <summary>
		/// Añade un fichero a la lista de descargas necesaria
		/// </summary>
		/// <param name="dr"></param>
		/// <param name="NombreWidget"></param>
		private void AgregarDescarga(DataRow dr, string NombreWidget)
		{
			// Size becomes the Tamano that ComprobarActualizaciones sums per widget and compares
			// with bytes received.
			UpdateInfo up = new UpdateInfo();
			up.Widget = NombreWidget;
			up.Name = dr["Archivo"].ToString();
			up.Folder = dr["Carpeta"].ToString();
			up.Size = Convert.ToInt32(dr["Size"]);
			FilesToDownload.Add(up);
			FilesToDownloadSize += up.Size;
		}

		/// <summary>
		/// One queued file of one widget; Path joins Folder and Name with a backslash.
		/// </summary>
		struct UpdateInfo
		{
			public string Widget, Name, Folder;
			public int Size;
			public string Path
			{
				get
				{
					return Folder + "\\" + Name;
				}
			}
		}

		/// <summary>
		/// Public copy of a queued file passed through FinBuscar; ComprobarActualizaciones requests
		/// Carpeta and Fichero under Widgets and groups entries by NombreWidget.
		/// </summary>
		public class FilesToUpdate
		{
			public string NombreWidget;
			public string Fichero;
			public string Carpeta;
			public int Tamano;

			public FilesToUpdate () {}
		}

		/// <summary>
		/// Obtenemos la version del fichero que pasamos por parametro
		/// </summary>
		/// <param name="rutaArchivo"></param>
		/// <returns></returns>
		private string VersionArchivo(string rutaArchivo)
		{
			string vers = "";
			FileInfo fi = new FileInfo(rutaArchivo);
			if (fi.Exists)
			{
				vers += FileVersionInfo.GetVersionInfo(rutaArchivo).FileMajorPart.ToString();
				vers += ".";
				vers += FileVersionInfo.GetVersionInfo(rutaArchivo).FileMinorPart.ToString();
				vers += ".";
				vers += FileVersionInfo.GetVersionInfo(rutaArchivo).FileBuildPart.ToString();
				vers += ".";
				vers += FileVersionInfo.GetVersionInfo(rutaArchivo).FilePrivatePart.ToString();

				return vers;
			}
			return "";
		}
	}
}
