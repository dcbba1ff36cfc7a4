using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;
using MetaClient;
using Microsoft.Win32;
using zenriVia;
using Common;
using Microsoft.VisualBasic.ApplicationServices;

namespace jalleVo
{
	/// <summary>
	/// Descripción breve de Global.
	/// </summary>
	public class Global
	{
		#region atributos estáticos para el acceso a los datos del server y widget
		public static ClientConex Conexion;
		public static string ACTIVATIONKEY = "YOUR_ACTIVATION_KEY";
		public static string CONNECTIONKEY = "YOUR_CONNECTION_KEY";
		public static string Host = "updates.vendor.example";
		public static int Port = 8081;
		public static int Organizacion = 1;
		public static string organizacionURL = "http://www.vendor.example";
		public static string Idioma;
		#endregion

		#region Acceso a los datos del widget declarados en widget.xml
		/// <summary>
		/// acceso estático al ejecutable del widget
		/// </summary>
		public static string exeFile
		{
			get
			{
				Global glb = new Global();
				return glb.LeerExeWidget();
			}
		}

		public static string MultiInstancia
		{
			get
			{
				Global glb = new Global();
				return glb.LeerValorMulti();
			}
		}
		#endregion

		public static CristalMenu crisMenu = null;

		/// <summary>
		/// Actualizador del widget
		/// </summary>
		public static Updater Updates = null;

		//intervalo de tiempo entre comprobaciones de updates del widget
		public static int IntervaloComprobaciones = 3300000; //15000 = 15 segundos;  3300000 = 55 minutos
		public static int IntervaloPrimeraActualizacion = 10000; //cuando se cargue el widget, el tiempo que tarda en mirar actualizaciones por 1º vez. 10000 = 10 segundos

		public Global() {}

		/// <summary>
		/// Accedemos al xml y acedemos al valor exe, que nos indica el nombre del exe que se ejecuta
		/// </summary>
		/// <returns></returns>
		private string LeerExeWidget()
		{
			//obtenemos el binario del cargador
			Stream widgetXml = Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType(), "Widget.xml");
			//Acceder al nodo Application del Widget.xml
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(widgetXml);
			widgetXml.Close();
			XmlNodeList nodeList = xmlDoc.SelectNodes("//Application/File"); //seleccionamos los nodos File
			XmlNode nodeAttr = nodeList[0];
			nodeAttr = nodeAttr.SelectSingleNode("@name"); //seleccionamos el atributo nombre
			return nodeAttr.Value; //nos devuelve el valor del valor name del xml
		}

		private string LeerValorMulti()
		{
			//obtenemos el binario del cargador
			Stream widgetXml = Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType(), "Widget.xml");
			//Acceder al nodo Application del Widget.xml
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(widgetXml);
			widgetXml.Close();
			XmlNodeList nodeList = xmlDoc.SelectNodes("//Application/Multi"); //seleccionamos los nodos Multi
			XmlNode nodeAttr = nodeList[0];
			nodeAttr = nodeAttr.SelectSingleNode("@value"); //seleccionamos el atributo value
			return nodeAttr.Value; //nos devuelve el valor del valor value del xml
		}
	}
}
