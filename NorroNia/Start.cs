using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Common;

namespace NorroNia
{
	/// <summary>
	/// Arranque del widget. El cargador lo lanza con "BLOADER=instancia" y le habla por el canal
	/// "CanalCom" con mensajes "COMANDO|exe*instancia".
	/// </summary>
	public class Start
	{
		public static string idioma = "es";
		private static string nombreExe;
		private static int instancia;
		private static CopyData copyData;
		private static RegWidget objRegWidget = new RegWidget();
		private static Lanzador objLanzador;

		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(Iniciar(args));
		}

		/// <summary>
		/// Crea el widget de la instancia que indica BLOADER=n (0 si no viene) en su posición guardada.
		/// </summary>
		public static Lanzador Iniciar(string[] args)
		{
			instancia = 0;
			foreach (string arg in args)
				if (arg.StartsWith("BLOADER="))
					instancia = Convert.ToInt32(arg.Substring(8));
			nombreExe = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
			idioma = RegWidget.BeonExiste() ? RegWidget.BeonGetSubKey("Lang") : "";
			if (idioma == "") { idioma = "es"; }

			InstanciaRegistrada();
			objLanzador = new Lanzador(nombreExe, instancia, idioma);
			if (objRegWidget.X != -1 && objRegWidget.Y != -1)
				objLanzador.Location = new Point(objRegWidget.X, objRegWidget.Y);
			objLanzador.zalvaTec_AfterMoveLocation += new zenriVia.Delegates.WidgetAfterMoveLocation(GuardarPosicion);
			objLanzador.Load += new EventHandler(Lanzador_Load);
			return objLanzador;
		}

		private static void Lanzador_Load(object sender, EventArgs e)
		{
			if (copyData != null) { return; }
			copyData = new CopyData();
			copyData.AssignHandle(objLanzador.Handle);
			copyData.Channels.Add("CanalCom");
			copyData.DataReceived += new DataReceivedEventHandler(copyData_DataReceived);
			Enviar("INICIADO|" + nombreExe + "*" + instancia);
		}

		private static void GuardarPosicion(int X, int Y)
		{
			if (InstanciaRegistrada())
			{
				objRegWidget.X = X;
				objRegWidget.Y = Y;
				objRegWidget.Save();
			}
		}

		private static void copyData_DataReceived(object sender, DataReceivedEventArgs e)
		{
			// "COMANDO|exe*instancia"; BEONCERRAR lleva sólo el exe y va a todas sus instancias.
			string[] ss = ((DataClass)e.Data).CommandLine.Split('|');
			if (ss.Length < 2) { return; }
			string[] destino = ss[1].Split('*');
			if (destino[0].ToLower() != nombreExe.ToLower()) { return; }
			if (ss[0] == "BEONCERRAR")
			{
				objLanzador.Cerrar();
				return;
			}
			if (destino.Length < 2 || destino[1] != instancia.ToString()) { return; }
			switch (ss[0])
			{
				case "DETENER":
					Enviar("MECIERRO|" + nombreExe + "*" + instancia);
					objLanzador.Cerrar();
					break;
				case "OCULTAR":
					Cerrar();
					break;
				case "PRIMERPLANO":
					objLanzador.zalvaTec_TopMost(true);
					objLanzador.zalvaTec_TopMost(false);
					objLanzador.zalvaTec_Activate();
					break;
			}
		}

		/// <summary>
		/// Pide al cargador que muestre los créditos del widget.
		/// </summary>
		public static void VerCreditos(string titulo, string version, string descripcion)
		{
			Enviar("VERCREDITOS|" + nombreExe + "*" + instancia + "*" + Assembly.GetExecutingAssembly().Location + "|" + titulo + "*" + version + "*" + descripcion);
		}

		/// <summary>
		/// El usuario cierra el widget: queda oculto en el registro y el cargador lo sabe.
		/// </summary>
		public static void Cerrar()
		{
			if (InstanciaRegistrada())
			{
				objRegWidget.Oculta = true;
				objRegWidget.Save();
			}
			Enviar("MECIERRO|" + nombreExe + "*" + instancia);
			objLanzador.Cerrar();
		}

		/// <summary>
		/// Carga la instancia del registro; false si no está registrada.
		/// </summary>
		private static bool InstanciaRegistrada()
		{
			if (!(RegWidget.BeonExiste() && objRegWidget.Existe(nombreExe) && objRegWidget.InstanciaExiste(nombreExe, instancia)))
				return false;
			objRegWidget.Load(nombreExe, instancia);
			return true;
		}

		private static void Enviar(string mensaje)
		{
			copyData.Channels["CanalCom"].Send(new DataClass(mensaje, DateTime.Now));
		}
	}
}
