/*
 * Client-side gateway to an application server. Each operation (SQL queries, folder and file
 * checks, mail, IP lookup, chat) becomes a short XML element. That element is sent with a type tag
 * over a shared synchronous ConexionSync, and the text reply is mapped to a DataSet, bool, number
 * or the literal "ERROR". File and image transfers go to a fresh ClientTransfer per call; its
 * completion events are relayed or handed to caller delegates, and it is cancelled when the given
 * form closes. A second, asynchronous ConexionAsync receives NUL-terminated server pushes,
 * reassembles them in a static buffer, checks their pipe-separated header and raises chat or
 * message events. Connections, keys, host and port live in static fields shared by all instances,
 * so Host, Port and the keys must be set and Conectar called before any synchronous operation, and
 * ASyncConectar before any asynchronous send.
 */
using System;
using System.Data;
using System.Net;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using Util;
using FileTransfer;
using MetaClases;

namespace MetaClient
{
	///<summary>
	///Clase para conectar con objetos remotos y ejecutar acciones en el Servidor de Aplicaciones Meta.
	///<para>Después de crear la instancia de ClientConex, hay que inicializar las propiedades </para>
	///ActivationKey, ConnectionKey y Organizacion antes de llamar al método Conectar.
	///<para>Después de conectarse se pueden utilizar los métodos que realizan tareas en el Servidor, </para>
	///que utilizan conexión síncrona. Si se llama a los métodos asíncronos (eventos), el sistema
	///mantiene abierta una conexión secundaria (asíncrona). En ambos casos la recomendación es:</para>
	///<para>a) Tener abierta la conexión el mínimo tiempo posible.</para>
	///<para>b) Cerrar la conexión antes de salir de la aplicación para liberar recursos.</para>
	///</summary>
	public class ClientConex
	{
		#region Eventos sincrónicos (de respuesta)
		/// <summary>
		/// Se dispara cuando se pierde la conexión con el Server de Aplicaciones
		/// </summary>
		public event ErrorDesconexionEvent ErrorDesconexion;

		/// <summary>
		/// Se dispara cuando hay un error de recepción en la comunicación Cliente-Server señalado por el servidor de aplicaciones
		/// </summary>
		public event ErrorRecepcionEvent ErrorRecepcion;
		#endregion

		#region Eventos asincrónicos (geninados por el estado de la base de datos)
		///<summary>
		///Se dispara cuando el ClientConex pierde la conexión en la segunda conexión (asínscrona)
		///</summary>
		public event AsyncDesconexionEvent AsyncDesconexion;

		/// <summary>
		/// Se dispara cuando arriba un mensaje asíncrono desde el Server de Aplicaciones
		/// </summary>
		public event AsyncRecepcionEvent AsyncRecepcion;

		/// <summary>
		/// Se dispararun error de desconexión del lado servidor, después que se realizó la conexión já que la BD estaba cerrada
		/// </summary>
		public event AsyncErrorRecepcionEvent AsyncErrorRecepcion;

		/// <summary>
		/// Se dispara cuando llega un mensaje asíncrono a esta máquina.
		/// </summary>
		public event AsyncMensajeEvent AsyncMensaje;

		/// <summary>
		/// Se dispara cuando se pierde la conexión con el Server de Aplicaciones
		/// </summary>
		public event ChatDesconexionEvent ChatDesconexion;
		/// <summary>
		///ChatEntraUsuario: Se dispara cuando conecta un nuevo usuario 
		/// </summary>
		public event ChatEntraUsuarioEvent ChatEntraUsuario;
		/// <summary>
		///ChatSaleUsuario: Se dispara cuando sale de conexión un usuario 
		/// </summary>
		public event ChatSaleUsuarioEvent ChatSaleUsuario;
		/// <summary>
		///ChatRecibidoMensaje: Se dispara cuando recibe un mensaje de otro usuario 
		/// </summary>
		public event ChatRecibidoMensajeEvent ChatRecibidoMensaje;
		/// <summary>
		///ChatEscribiendoMensaje: Se dispara cuando recibe el aviso de que otro usuario está escribiendo un mensaje 
		/// </summary>
		public event ChatEscribiendoMensajeEvent ChatEscribiendoMensaje;

		/// <summary>
		///ChatDisponibleUsuario: Se dispara cuando recibe el aviso de que otro usuario está disponible
		/// </summary>
		public event ChatDisponibleUsuarioEvent ChatDisponibleUsuario;
		/// <summary>
		///ChatNoDisponibleUsuario: Se dispara cuando recibe el aviso de que otro usuario No está disponible
		/// </summary>
		public event ChatNoDisponibleUsuarioEvent ChatNoDisponibleUsuario;
		#endregion

		#region Eventos de transferencia de archivos (para progreso y control de fin)
		/// <summary>
		/// Se dispara al finalizar la transferencia del archivo, indica si se pudo efectivamente transferir el archivo o no
		/// </summary>
		public event GetFileFinHandler GetFileFin;

		/// <summary>
		/// Indica el progreso de la descarga del archivo del servidor
		/// </summary>
		public event GetFileProgressHandler GetFileProgress;

		/// <summary>
		/// Se dispara al finalizar la transferencia del archivo, indica si se pudo efectivamente transferir el archivo o no
		/// </summary>
		public event SendFileFinHandler SendFileFin;

		/// <summary>
		/// Indica el progreso de la subida del archivo al servidor
		/// </summary>
		public event SendFileProgressHandler SendFileProgress;

		/// <summary>
		/// Se dispara al finalizar la transferencia de la imagen, indica si se pudo efectivamente transferir la imagen o no.
		/// </summary>
		public event SendImagenFinHandler SendImageFin;

		/// <summary>
		/// Se dispara al finalizar la transferencia de la imagen, devuelve un objeto Bitmap con el contenido de la imagen y la cadena variableRetorno
		/// </summary>
		public event GetImageFinHandler GetImageFin;
		#endregion

		/// <summary>
		/// Metodo Constructor de la clase
		/// </summary>
		public ClientConex()
		{
		}

		//Static members

		//Conexiones e instancias de clases
		static MetaClases.ConexionSync objConexionSync = null;
		/// <summary>
		/// These two static connections, the synchronous one declared just above and this
		/// asynchronous one, are shared by every ClientConex instance. Conectar and ASyncConectar
		/// replace them, Desconectar and ASyncDesconectar close them, and every instance's Enviar
		/// or ASyncEnviar goes through whatever object is stored at that moment. Events, by
		/// contrast, belong to each instance, so frames arriving on the async connection are raised
		/// on the instance whose ASyncConectar subscribed the handlers.
		/// </summary>
		static MetaClases.ConexionAsync objConexionAsync = null;
		/// <summary>
		/// Value that Conectar compares ActivationKey against; any other ActivationKey makes
		/// Conectar throw before any network work is attempted.
		/// </summary>
		private static string Activacion = "ACTIVATION-KEY-PLACEHOLDER";

		/// <summary>
		/// Propiedad pública: Clave de conexión. Debe estar en los archivos de configuración del 
		/// cliente y del servidor de aplicaciones y debe conincidir en ambos casos
		/// </summary>
		public static string CONNECTIONKEY
		{
			// Stores into the static ConnectionKey, so one assignment applies to all instances;
			// Conectar only checks that it is not empty, and no message built in this class
			// carries it.
			set{ConnectionKey = value;}
			get{return ConnectionKey;}
		}
		/// <summary>
		/// Propiedad pública: Clave de activación. Debe inicializarse con el valor 
		/// de activación del producto
		/// </summary>
		public static string ACTIVATIONKEY
		{
			// The setter stores the key for Conectar's check, but the getter never hands it back:
			// it always returns the fixed text "no permitido", so the stored value can only be
			// tested by calling Conectar.
			set{ActivationKey = value;}
			get{return "no permitido";}
		}
		/// <summary>
		/// Propiedad pública: Nombre de la organización activa en el servidor de aplicaciones.
		/// </summary>
		public static string Organizacion
		{
			// Conectar refuses to run with an empty Organizacion; no message built here adds this
			// value, since SQLLogin takes its organization as a separate argument.
			set{Org = value;}
			get{return Org;}
		}
		/// <summary>
		/// Backing fields for the static properties above; they start empty, and Conectar treats an
		/// empty ConnectionKey or Org as not initialized and throws.
		/// </summary>
		static string ActivationKey = "";
		static string ConnectionKey = "";
		private static string Org = "" ;

		/// <summary>
		/// serverHost keeps the text given to Host, serverIP the resolved address that both
		/// connections actually dial, and serverPort the port; Conectar treats a port of 0 as not
		/// set.
		/// </summary>
		static string serverIP = "";
		static string serverHost = "";
		static int serverPort = 0;

		/// <summary>
		/// Propiedad pública: Dirección DNS o IP del Server de Aplicaciones
		/// </summary>
		public static string Host
		{
			set	
			{
				// Resolution happens once, when Host is assigned, not at connect time: Conectar
				// and ASyncConectar both use the stored serverIP, so reaching a changed address
				// requires assigning Host again.
				ClaseUtil objUtil  = new ClaseUtil();
				serverIP = objUtil.ResolverHost(value);
				serverHost = value;
			}
			get{return serverHost;}
		}

		/// <summary>
		/// Propiedad pública: Puerto en el que está escuchando el Server de Aplicaciones
		/// </summary>
		public static int Port
		{
			set{serverPort = value;}
			get{return serverPort;}
		}

		/// <summary>
		/// Método que abre una conexión para comunicar con el Server de Aplicaciones. Debe inicializar las
		/// propiedades ActivationKey, ConectionKey, Organizacion y Host antes de llamarlo.
		/// </summary>
		/// <returns>True si conecta, false si no.</returns>
		public bool Conectar()
		{
			// The checks run in this order and each throws a plain Exception with a Spanish
			// message, so a caller only learns of the first missing setting; a Port of 0, for
			// example, is reported only after the keys, Organizacion and Host have passed.
			if (ActivationKey != Activacion)
			{
				Exception ex = new Exception("Clave de activación no válida.");
				throw(ex);				
			}
			if (ConnectionKey == "")
			{
				Exception ex = new Exception("Clave de conexión CONNECTIONKEY no inicializada.");
				throw(ex);				
			}
			if (Organizacion == "")
			{
				Exception ex = new Exception("Parámetro Organizacion no inicializado.");
				throw(ex);				
			}
			if (serverHost == "")
			{
				Exception ex = new Exception("Parámetro Host no inicializado.");
				throw(ex);				
			}
			if (serverPort == 0)
			{
				Exception ex = new Exception("Parámetro Port no inicializado.");
				throw(ex);				
			}
			// An empty serverIP is the one missing value reported by returning false rather than
			// throwing; no connection object has been created yet, so Conectado keeps answering
			// from the previous one.
			if(serverIP == "") return false;
			// The new ConexionSync is stored in the shared static field before the connect
			// attempt, so even a failed Conectar replaces the object that Enviar and Conectado
			// consult.
			objConexionSync = new MetaClases.ConexionSync();
			if (objConexionSync.Conectar(serverIP, serverPort))
				return true;
			else 
				return false;
		}

		/// <summary>
		/// Sobrecarga del Método Conectar. Abre una conexión para comunicar con el Server de Aplicaciones. Debe inicializar las
		/// propiedades ActivationKey, ConectionKey y Organizacion .
		/// </summary>
		/// <returns>True si conecta, false si no.</returns>
		public bool Conectar(string ServerHost, int ServerPort)
		{
			// Port and Host go through the public setters so that Host resolves the address, then
			// the parameterless Conectar runs all its checks; the new values remain in the static
			// fields whatever the outcome.
			Port = ServerPort;
			Host = ServerHost;
			return Conectar();
		}

		/// <summary>
		/// Cierra la conexión con el Server de Aplicaciones de forma limpia.
		/// Libera los recursos de red.
		/// </summary>
		public void Desconectar()
		{
			// Nothing is closed unless a synchronous connection object exists; when it does, each
			// socket is disconnected only if it still reports Connected, and the async connection
			// is handled only inside this block.
			if(objConexionSync!=null)
			{
				if (objConexionSync.comSocket.Connected) objConexionSync.Desconectar();
				if (objConexionAsync!=null)
				{
					// On this path the async connection's SinConexion handler stays attached,
					// whereas ASyncDesconectar detaches it before closing.
					if (objConexionAsync.comSocket.Connected) objConexionAsync.Desconectar();
				}
			}
		}

		/// <summary>
		/// Propiedad pública: Dirección IP del Server de Aplicaciones al que nos conectamos
		/// </summary>
		public string IP
		{
			// Instance read-only views of the same static fields that Host and Port write, so
			// every instance reports the same address and port.
			get{return serverIP;}
		}
	
		/// <summary>
		/// Propiedad pública: puerto del Server de Aplicaciones al que nos conectamos
		/// </summary>
		public int Puerto
		{
			get{ return serverPort;}
		}

		/// <summary>
		/// Propiedad pública: Determina si la conexión está activa o no.
		/// </summary>
		public bool Conectado
		{
			get
			{
				// Reports only the synchronous socket; the asynchronous connection has its own
				// ASyncConectado.
				if (objConexionSync != null)
				{
					return objConexionSync.comSocket.Connected;
				}
				else
					return false; //si la conexion sync es null no está conectado
			}
		}

		/// <summary>
		/// Recibe un mensaje del cliente y lo envía al Server de aplicaciones. En base al tipo de mensaje, la
		/// aplicación remota procesa lo recibido y devuelve un mensaje o el texto , ERROR
		/// </summary>
		/// <param name="tipoMensaje">Tipo de mensaje que se envía al Server de Aplicaciones. Debe corresponderse
		/// con algún método suministrado por el servidor de aplicaciones.</param>
		/// <param name="XMLMensaje">Texto plano o en formato XML con los parámetros requeridos por el método
		/// del Server de Aplicaciones</param>
		/// <returns>Mensaje retornado por el servidor de aplicaciones luego de procesar el mensaje recibido del
		/// cliente</returns>
		/// 
		#region procedimiento de comunicación sincronica
		public string Enviar(string tipoMensaje, string XMLMensaje)
		{
			// Every synchronous operation in this class goes through here. It returns the server's
			// reply text, or the literal "ERROR" when there is no connection or
			// ConexionSync.Enviar reports a failure, after raising ErrorDesconexion or
			// ErrorRecepcion. Callers therefore compare against "ERROR" instead of catching
			// exceptions.
			string strRetorno = "";
			string strError = "";
			string strCompletErrorMsg = "";
			// With no connection object or a closed socket the request is never sent:
			// ErrorDesconexion is raised if anyone subscribed, and "ERROR" comes back at once.
			if (objConexionSync == null || objConexionSync.comSocket.Connected == false) 
			{
				if (ErrorDesconexion != null)ErrorDesconexion();
				return "ERROR";
			}
			else 
			{
				// strError doubles as an output: on failure it carries a code such as SINCONEXION
				// or CADUCADA, and on success it carries the reply, which is why the final return
				// picks strError.
				strRetorno = objConexionSync.Enviar(tipoMensaje, XMLMensaje, ref strError);
				if (strRetorno == "ERROR")
				{
					// Known codes become readable Spanish messages raised through ErrorRecepcion.
					// SINCONEXION instead raises ErrorDesconexion, which carries no text, and an
					// unknown code reaches ErrorRecepcion exactly as received. A CADUCADA code,
					// for instance, reaches handlers as the timeout message.
					switch (strError)
					{											   
						case "SINCONEXION":
							strCompletErrorMsg = "Se ha perdido la conexion con el servidor.";
							if (ErrorDesconexion != null)ErrorDesconexion();
							break;
						case "TRUNCAMIENTO":						
							strCompletErrorMsg = "El servidor a recibido el mensaje truncado.";
							if (ErrorRecepcion != null)ErrorRecepcion(strCompletErrorMsg);
							break;
						case "MALFORMADA":
							strCompletErrorMsg = "Respuesta del servidor mal formada.";
							if (ErrorRecepcion != null)ErrorRecepcion(strCompletErrorMsg);
							break;
						case "RESPTRUNCADA":
							strCompletErrorMsg = "La respuesta del servidor ha llegado truncada.";
							if (ErrorRecepcion != null)ErrorRecepcion(strCompletErrorMsg);
							break;
						case "CADUCADA":
							strCompletErrorMsg = "Se ha sobrepasado el tiempo de espera para la respuesta.";
							if (ErrorRecepcion != null)ErrorRecepcion(strCompletErrorMsg);
							break;
						default:
							if (ErrorRecepcion != null)ErrorRecepcion(strError);
							break;
					}
					strRetorno = "ERROR";
				}
				// ConexionSync.Enviar answers "OK" and leaves the reply in its ref parameter.
				return strRetorno == "ERROR" ? strRetorno : strError;
			}
		}

		/// <summary>
		/// Envía una acción al Server de Aplicaciones para que sea registrada. </summary>
		/// <param name="codigo">Código de la acción. Será registrado, conjunto con otros datos, en una BD especial 
		/// del sistema META.</param>
		public bool AccionRegistrar(int codigo)
		{
			// Builds <accion codigo="N" > and sends it as ACCION; codigo 42 gives <accion
			// codigo="42" >. Only a reply of exactly TRUE counts as registered, so ERROR or any
			// other text gives false.
			string strRetorno = "";
			string XMLMensaje = "";
			XMLMensaje += "<accion ";
			XMLMensaje += "codigo=\"" + codigo.ToString() + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("ACCION", XMLMensaje);
			if(strRetorno=="TRUE") 
				return true; //La accion fue registrada
			else 
				return false; //La accion no fue registrada
		}

		/// <summary>
		/// Envía una consulta al Server de Aplicaciones para que la ejecute. </summary>
		/// <param name="SQL">Consulta SQL a las BD residentes en el Server de Aplicaciones </param>
		/// <returns>Recordset tipo DataSet con el resultado de la consulta SQL. Si ocurre error retorna NULL.</returns>
		public DataSet SQLConsulta(string SQL)
		{
			// The SQL is encrypted with the shared ClaseUtil.claveCrypto key, then passed through
			// EncodeXML so it fits inside the double-quoted xul attribute. SQLModificacion,
			// SQLTotalRegistros, SQLTotalPaginas and SQLPaginacion repeat this encrypt-then-escape
			// sequence.
			DataSet objDataSet = null;
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			ClaseUtil objUtil = new ClaseUtil();
			string mySQL = objUtil.Encrypt(SQL, ClaseUtil.claveCrypto);
			XMLMensajeEncoded = EncodeXML(mySQL);
			XMLMensaje += "<consulta ";
			XMLMensaje += "xul=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("CONSULTA", XMLMensaje);
			// Any reply other than "ERROR" is taken to be a DataSet serialized with its schema;
			// XmlReadMode.ReadSchema rebuilds tables and column types from the inline schema, and
			// text that is not such XML makes ReadXml throw rather than return null.
			if(strRetorno != "ERROR")
			{
				StringReader stringReader = new StringReader(strRetorno);
				objDataSet = new DataSet();
				objDataSet.ReadXml(stringReader, XmlReadMode.ReadSchema);
            }
			return objDataSet;
		}

		/// <summary>
		/// Envía una operación de modificación SQL clásica (INSERT, DELETE, UPDATE) al Server de Aplicaciones para
		/// que la ejecute. </summary>
		/// <param name="SQL">Operación de modificación SQL clásica (INSERT, DELETE, UPDATE) con sintaxis válida en BD residentes
		/// en el Server de Aplicaciones </param>
		/// <returns>TRUE si la operación es efectuada correctamente, FALSE ocurre error.</returns>
		public bool SQLModificacion(string SQL)
		{
			// Same message shape as SQLConsulta under the element modificacion, but success is
			// signalled by the reply OK, whereas the folder and file methods expect TRUE.
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			ClaseUtil objUtil = new ClaseUtil();
            string mySQL = objUtil.Encrypt(SQL, ClaseUtil.claveCrypto);

			XMLMensajeEncoded = EncodeXML(mySQL);
			XMLMensaje += "<modificacion ";
			XMLMensaje += "xul=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("MODIFICACION", XMLMensaje);
			if (strRetorno == "OK")
				return true;
			else
				return false;
		}

		/// <summary>
		/// Envía una consulta al Server de Aplicaciones para que la ejecute para calcular el total de filas
		/// de un recordset obtenido con la consulta. </summary>
		/// <param name="SQL">Consulta SQL a las BD residentes en el Server de Aplicaciones </param>
		/// <returns>Total de filas en el recordset que se obtiene con la consulta SQL. Si ocurre error retorna 0.</returns>
		public int SQLTotalRegistros(string SQL)
		{
			// Returns 0 both for a failed request and for a query with no rows, so the value alone
			// cannot tell them apart; a reply that is not an integer makes Convert.ToInt32 throw
			// FormatException.
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			ClaseUtil objUtil = new ClaseUtil();
            string mySQL = objUtil.Encrypt(SQL, ClaseUtil.claveCrypto);

			XMLMensajeEncoded = EncodeXML(mySQL);
			XMLMensaje += "<totalregistros ";
			XMLMensaje += "xul=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("TOTALREGISTROS", XMLMensaje);
			if(strRetorno != "ERROR")
				return Convert.ToInt32(strRetorno);
			else
				return 0; 
		}

		/// <summary>
		/// Envía una consulta al Server de Aplicaciones para que la ejecute para calcular el total de paginas
		/// de un recordset obtenido con la consulta paginada. Cada página tiene un tamaño dado. </summary>
		/// <param name="SQL">Consulta SQL a las BD residentes en el Server de Aplicaciones </param>
		/// <returns>Total de páginas en el recordset que se obtiene con la consulta SQL. Si ocurre error retorna 0.</returns>
		public int SQLTotalPaginas(string SQL, int tamPagina)
		{
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			// The page size travels as the tamano attribute next to the encrypted SQL, so
			// tamPagina 10 yields tamano="10"; the server computes the count, and the reply is
			// parsed exactly as in SQLTotalRegistros.
			string xulTamPagina = tamPagina.ToString();
			ClaseUtil objUtil = new ClaseUtil();
            string mySQL = objUtil.Encrypt(SQL, ClaseUtil.claveCrypto);

			XMLMensajeEncoded = EncodeXML(mySQL);
			XMLMensaje += "<totalpaginas ";
			XMLMensaje += "xul=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += "tamano=\"" + xulTamPagina + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("TOTALPAGINAS", XMLMensaje);

			if(strRetorno != "ERROR") 
				return Convert.ToInt32(strRetorno);
			else
				return 0; 
		}

		/// <summary>
		/// Envía una consulta al Server de Aplicaciones para que la ejecute y devuelva un subconjunto
		/// de filas del recordset aparejado con la consulta. </summary>
		/// <param name="SQL">Consulta SQL a las BD residentes en el Server de Aplicaciones </param>
		/// <param name="numPagina">Indica el número de página que se quiere obtener (1, 2, 3 ...)</param>
		/// <param name="tamPagina">Tamaño de la página en filas</param>
		/// <returns>Recordset tipo DataSet con el subconjunto de filas devuelto por la consulta SQL. Si ocurre error retorna NULL.</returns>
		public DataSet SQLPaginacion(string SQL, int numPagina, int tamPagina)
		{
			DataSet objDataSet = null;
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			ClaseUtil objUtil = new ClaseUtil();
			// Page number and size are sent as plain decimal attributes and only the SQL is
			// encrypted; page 3 of 20 rows gives numpagina="3" tampagina="20".
			string strNumPag = numPagina.ToString();
			string strTamPag = tamPagina.ToString();
            string mySQL = objUtil.Encrypt(SQL, ClaseUtil.claveCrypto);
			
			XMLMensajeEncoded = EncodeXML(mySQL);
			XMLMensaje += "<paginacion ";
			XMLMensaje += "xul=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += "numpagina=\"" + strNumPag + "\" ";
			XMLMensaje += "tampagina=\"" + strTamPag + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("PAGINACION", XMLMensaje);
		
			if(strRetorno != "ERROR") 
			{
				StringReader stringReader = new StringReader(strRetorno);
				objDataSet = new DataSet();
				objDataSet.ReadXml(stringReader, XmlReadMode.ReadSchema);
			}
			return objDataSet;
		}

		/// <summary>
		/// Envía un login al Server de Aplicaciones para validar al usuario en el sistema</summary>
		/// <param name="usuario">Nombre de usuario.</param>
		/// <param name="clave">Clave del usuario</param>
		/// <param name="tabla">Tabla a donde hacer el login</param>
		/// <param name="organizacion">Organizacion a la que pertenece el usuario</param>
		/// <param name="tipoUsuario">Tipo de usuario</param>
		/// <returns>Recordset tipo DataSet con la informacion del usuario. Si ocurre error retorna NULL.</returns>
		public DataSet SQLLogin(string usuario, string clave, string tabla, string organizacion, string tipoUsuario)
		{
			DataSet objDataSet = null;
			string strRetorno = "";
			string XMLMensaje = "";
			ClaseUtil objUtil = new ClaseUtil();
            // Each of the five login fields is encrypted and escaped on its own and lands in a
            // separate attribute (xul, xcl, xtl, xol, xpl), so quotes or angle brackets in one
            // field cannot spill into another attribute.
            string mixUser = objUtil.Encrypt(usuario, ClaseUtil.claveCrypto);
            string encodeUsuario = EncodeXML(mixUser);

            string mixPass = objUtil.Encrypt(clave, ClaseUtil.claveCrypto);
            string encodeClave = EncodeXML(mixPass);

            string mixTable = objUtil.Encrypt(tabla, ClaseUtil.claveCrypto);
            string encodeTabla = EncodeXML(mixTable);

            string mixOrg = objUtil.Encrypt(organizacion, ClaseUtil.claveCrypto);
            string encodeOrg = EncodeXML(mixOrg);

            string mixType = objUtil.Encrypt(tipoUsuario, ClaseUtil.claveCrypto);
            string encodeTipoUsuario = EncodeXML(mixType);

			XMLMensaje = "";
			XMLMensaje += "<login ";
			XMLMensaje += "xul=\"" + encodeUsuario + "\" ";
			XMLMensaje += "xcl=\"" + encodeClave + "\" ";
			XMLMensaje += "xtl=\"" + encodeTabla + "\" ";
			XMLMensaje += "xol=\"" + encodeOrg + "\" ";
			XMLMensaje += "xpl=\"" + encodeTipoUsuario + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("LOGIN", XMLMensaje);
		
			if(strRetorno != "ERROR") 
			{
				StringReader stringReader = new StringReader(strRetorno);
				objDataSet = new DataSet();
				objDataSet.ReadXml(stringReader, XmlReadMode.ReadSchema);
			}
			return objDataSet;
		}

		/// <summary>
		/// Escapes the four characters that would break a double-quoted XML attribute. &amp; is
		/// replaced first so that entities made by the later replacements are not escaped again:
		/// a&lt;"b becomes a&amp;lt;&amp;quot;b, whereas replacing &amp; last would turn &amp;lt;
		/// into &amp;amp;lt;. Apostrophes stay as they are, which is enough only because every
		/// attribute built in this class uses double quotes.
		/// </summary>
		private string EncodeXML(string strTexto)
		{
			string strRetorno = strTexto;
			//codificar para enviar XML, evitar caracteres prohibidos
			strRetorno = strRetorno.Replace("&", "&amp;");
			strRetorno = strRetorno.Replace("<", "&lt;");
			strRetorno = strRetorno.Replace(">", "&gt;");
			strRetorno = strRetorno.Replace("\"", "&quot;"); // comillas dobles
			return strRetorno;
		}

		/// <summary>
		/// Envía un nombre de carpeta del Server de Aplicaciones y devuelve un recordset tipo DataSet con una 
		/// lista de todas las subcarpetas de la carpeta (Tipo Windows Explorer). El nombre de la carpeta está 
		/// codificada para codificación segura. </summary>
		/// <param name="rutaServidor">Ruta completa de la carpeta para la cual se quiere obtener la lista de
		/// subcarpetas, ej "c:\\windows". Deben utilizarse los separadores de carpetas "\\" ya que "\" es el 
		/// carácter de escape y causa error.</param>
		/// <returns>Recordset tipo DataSet con la lista de las subcarpetas de la carpete referenciada. Si ocurre error retorna NULL.</returns>
		public DataSet FolderList(string rutaServidor)
		{
			// The encrypted path goes into the raiz attribute without EncodeXML, unlike the SQL
			// methods; the reply is read back into a DataSet as in SQLConsulta, giving null on
			// ERROR.
			DataSet objDataSet = null;
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			ClaseUtil objUtil = new ClaseUtil();
			string strCarpetaServidor = objUtil.Encrypt(rutaServidor, ClaseUtil.claveCrypto);

			XMLMensajeEncoded += strCarpetaServidor;
			XMLMensaje += "<folderlist ";
			XMLMensaje += "raiz=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("FOLDERLIST", XMLMensaje);
			if(strRetorno != "ERROR")
			{
				StringReader stringReader = new StringReader(strRetorno);
				objDataSet = new DataSet();
				objDataSet.ReadXml(stringReader, XmlReadMode.ReadSchema);
			}
			return objDataSet;
		}

		/// <summary>
		/// Envía un nombre de carpeta del Server de Aplicaciones y determina si existe o no. El nombre de la
		/// carpeta está codificada para codificación segura. </summary>
		/// <param name="rutaServidor">Ruta completa de la carpeta que se quiere verificar, 
		/// ej "c:\\windows". Deben utilizarse los separadores de carpetas "\\" ya que "\" es el 
		/// carácter de escape y causa error.</param>
		/// <returns>TRUE si la carpeta existe, FALSE si no existe. Si ocurre error retorna FALSE.</returns>
		public bool FolderExist(string rutaServidor)
		{
			// The ERROR test trims the reply but the TRUE test does not, so only the exact text
			// TRUE yields true, and ERROR, FALSE or anything else leaves bRetorno false.
			// FolderCreate, FolderDelete, FileDelete, FileCopy and FileExist map their replies the
			// same way.
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			bool bRetorno = false;
			ClaseUtil objUtil = new ClaseUtil();
			string strCarpetaServidor = objUtil.Encrypt(rutaServidor, ClaseUtil.claveCrypto);

			XMLMensajeEncoded += strCarpetaServidor;
			XMLMensaje += "<folderexist ";
			XMLMensaje += "folder=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("FOLDEREXIST", XMLMensaje);
			if(strRetorno.Trim() != "ERROR")
				bRetorno = (strRetorno == "TRUE") ;
			return bRetorno;
		}

		/// <summary>
		/// Envía un nombre de carpeta del Server de Aplicaciones y la crea. El nombre de la carpeta está 
		/// codificada para codificación segura. </summary>
		/// <param name="rutaServidor">Ruta completa de la carpeta que se quiere crear, ej "c:\\windows".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <returns>TRUE si la carpeta fué creada, FALSE si no fué creada. Si ocurre error retorna FALSE.</returns>
		public bool FolderCreate(string rutaServidor)
		{
			// Same request shape as FolderExist under the element foldercreate; because of the
			// TRUE-only mapping, false can mean either that the server answered otherwise or that
			// the request failed.
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			bool bRetorno = false;
			ClaseUtil objUtil = new ClaseUtil();
            string strCarpetaServidor = objUtil.Encrypt(rutaServidor, ClaseUtil.claveCrypto);

			XMLMensajeEncoded += strCarpetaServidor;
			XMLMensaje += "<foldercreate ";
			XMLMensaje += "folder=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("FOLDERCREATE", XMLMensaje);
			if(strRetorno.Trim() != "ERROR")
				bRetorno = (strRetorno == "TRUE") ;
			return bRetorno;
		}

		/// <summary>
		/// Envía un nombre de carpeta del Server de Aplicaciones y la elimina. El nombre de la carpeta está 
		/// codificada para codificación segura. </summary>
		/// <param name="rutaServidor">Ruta completa de la carpeta que se quiere eliminar, ej "c:\\windows".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <returns>TRUE si la carpeta fué eliminada, FALSE si no fué eliminada. Si ocurre error retorna FALSE.</returns>
		public bool FolderDelete(string rutaServidor)
		{
			// Same shape again under folderdelete; a failed request and a folder that was not
			// removed both produce false.
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			bool bRetorno = false;
			ClaseUtil objUtil = new ClaseUtil();
            string strCarpetaServidor = objUtil.Encrypt(rutaServidor, ClaseUtil.claveCrypto);

			XMLMensajeEncoded += strCarpetaServidor;
			XMLMensaje += "<folderdelete ";
			XMLMensaje += "folder=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("FOLDERDELETE", XMLMensaje);
			if(strRetorno.Trim() != "ERROR")
				bRetorno = (strRetorno == "TRUE") ;
			return bRetorno;
		}

		/// <summary>
		/// Envía un nombre de carpeta del Server de Aplicaciones y obtiene el tamaño en bytes ocupado por la
		/// misma. El nombre de la carpeta está codificada para codificación segura. </summary>
		/// <param name="rutaServidor">Ruta completa de la carpeta que se quiere obtener tamaño, ej "c:\\windows".
		/// Deben utilizarse los separadores de capetas "\\" ya que "\" es el carácter de escape y causa error. </param>
		/// <returns>Entero de tipo Long que devuelve la longitud en bytes del tamaño de la carpeta. Si ocurre error o
		/// no existe la carpeta retorna(-1).</returns>
		public long FolderSize(string rutaServidor)
		{
			// -1 marks a failed request, a value no real size can take; a reply that is not a
			// whole number makes Convert.ToInt64 throw FormatException.
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			long longRetorno;
			ClaseUtil objUtil = new ClaseUtil();
            string strCarpetaServidor = objUtil.Encrypt(rutaServidor, ClaseUtil.claveCrypto);

			XMLMensajeEncoded += strCarpetaServidor;
			XMLMensaje += "<foldersize ";
			XMLMensaje += "folder=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("FOLDERSIZE", XMLMensaje);
			if(strRetorno.Trim() != "ERROR")
				longRetorno = Convert.ToInt64(strRetorno) ; 
			else
				longRetorno = -1 ; //Valor para indicar que la carpeta no existe o hubo un error
			return longRetorno;
		}

		/// <summary>
		/// Envía un nombre de carpeta del Server de Aplicaciones y devuelve un recordset tipo DataSet con una 
		/// lista de todos los archivos(ficheros) contenidos en la carpeta . El nombre de la carpeta está 
		/// codificada para codificación segura. </summary>
		/// <param name="rutaServidor">Ruta completa de la carpeta para la cual se quiere obtener la lista de
		/// archivos (ficheros), ej "c:\\windows". Deben utilizarse los separadores de carpetas "\\" ya que "\" es 
		/// el carácter de escape y causa error.</param>
		/// <returns>Recordset tipo DataSet con la lista de los archivos (ficheros) de la carpete referenciada. 
		/// Si ocurre error retorna NULL.</returns>
		public DataSet FileList(string rutaServidor)
		{
			// Same shape as FolderList but with a folder attribute under filelist; the DataSet
			// comes straight from the server's XML, null on ERROR.
			DataSet objDataSet = null;
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			ClaseUtil objUtil = new ClaseUtil();
            string strCarpetaServidor = objUtil.Encrypt(rutaServidor, ClaseUtil.claveCrypto);

			XMLMensajeEncoded += strCarpetaServidor;
			XMLMensaje += "<filelist ";
			XMLMensaje += "folder=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("FILELIST", XMLMensaje);
			if(strRetorno != "ERROR")
			{
				StringReader stringReader = new StringReader(strRetorno);
				objDataSet = new DataSet();
				objDataSet.ReadXml(stringReader, XmlReadMode.ReadSchema);
			}
			return objDataSet;
		}

		/// <summary>
		/// Envía un nombre de carpeta del Server de Aplicaciones y devuelve un recordset tipo DataSet con una 
		/// lista de todos los archivos(ficheros) contenidos en la carpeta y sus versiones . El nombre de la carpeta está 
		/// codificada para codificación segura. </summary>
		/// <param name="rutaServidor">Ruta completa de la carpeta para la cual se quiere obtener la lista de
		/// archivos (ficheros), ej "c:\\windows". Deben utilizarse los separadores de carpetas "\\" ya que "\" es 
		/// el carácter de escape y causa error.</param>
		/// <returns>Recordset tipo DataSet con la lista de los archivos (ficheros) de la carpete referenciada. 
		/// Si ocurre error retorna NULL.</returns>
		public DataSet FileVersionList(string rutaServidor)
		{
			// Identical to FileList except for the element and the message type FILEVERSIONLIST;
			// which versions appear is decided by the server's reply.
			DataSet objDataSet = null;
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			ClaseUtil objUtil = new ClaseUtil();
			string strCarpetaServidor = objUtil.Encrypt(rutaServidor, ClaseUtil.claveCrypto);

			XMLMensajeEncoded += strCarpetaServidor;
			XMLMensaje += "<fileversionlist ";
			XMLMensaje += "folder=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("FILEVERSIONLIST", XMLMensaje);
			if(strRetorno != "ERROR")
			{
				StringReader stringReader = new StringReader(strRetorno);
				objDataSet = new DataSet();
				objDataSet.ReadXml(stringReader, XmlReadMode.ReadSchema);
			}
			return objDataSet;
		}

		/// <summary>
		/// Envía un nombre de archivo del Server de Aplicaciones y lo elimina. El nombre del archivo está 
		/// codificada para codificación segura. </summary>
		/// <param name="rutaFile">Ruta completa de la carpeta que se quiere eliminar, ej "c:\\carpeta1\\carpeta2\\file.ext".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <returns>TRUE si la carpeta fué eliminada, FALSE si no fué eliminada. Si ocurre error retorna FALSE.</returns>
		public bool FileDelete(string rutaFile)
		{
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			bool bRetorno = false;
			ClaseUtil objUtil = new ClaseUtil();
			// The path is encrypted without trimming here, while FileCopy, FileExist and FileSize
			// trim first, so leading or trailing spaces reach the server only through FileDelete.
			string strRutaFile = objUtil.Encrypt(rutaFile, ClaseUtil.claveCrypto);

			XMLMensajeEncoded += strRutaFile;
			XMLMensaje += "<filedelete ";
			XMLMensaje += "rutafile=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("FILEDELETE", XMLMensaje);
			if(strRetorno.Trim() != "ERROR")
				bRetorno = (strRetorno == "TRUE") ;
			return bRetorno;
		}

		/// <summary>
		/// Envía un nombre de archivo del Server de Aplicaciones y busca su versión anterior que sea de 
		/// igual tamaño que la actual y lo copia a la carpeta
		/// destino. Los nombres están codificados para codificación segura. </summary>
		/// <param name="rutaOrigen">Ruta completa de la del fichero a copiar, ej "c:\\carpeta1\\carpeta2\\file.ext".
		/// <param name="carpetaDestio">Ruta completa de la carpeta destino, ej "c:\\carpeta1\\carpeta2\\carpeta3".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
			/// <returns>TRUE si el fichero fué encontrado y la carpeta copiado exitosamente, FALSE si no se obtuvo el resultado. Si ocurre error retorna FALSE.</returns>
		public bool FileCopy(string rutaOrigen, string carpetaDestino)
		{
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			bool bRetorno = false;
			ClaseUtil objUtil = new ClaseUtil();
			// Both paths are trimmed before encryption and sent as two attributes of one filecopy
			// element; XMLMensajeEncoded is reassigned, not appended to, for the destination, so
			// the second attribute does not repeat the origin text.
			string strRutaOrigen = objUtil.Encrypt(rutaOrigen.Trim(), ClaseUtil.claveCrypto);
            string strCarpetaDestino = objUtil.Encrypt(carpetaDestino.Trim(), ClaseUtil.claveCrypto);

			XMLMensajeEncoded += strRutaOrigen;
			XMLMensaje += "<filecopy ";
			XMLMensaje += "rutaorigen=\"" + XMLMensajeEncoded + "\" ";
			XMLMensajeEncoded = strCarpetaDestino;
			XMLMensaje += "carpetadestino=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("FILECOPY", XMLMensaje);
			if(strRetorno.Trim() != "ERROR")
				bRetorno = (strRetorno == "TRUE") ;
			return bRetorno;
		}

		/// <summary>
		/// Envía un nombre de archivo del Server de Aplicaciones y determina si existe o no. 
		/// El nombre del archivo está codificada para codificación segura. </summary>
		/// <param name="rutaFile">Ruta completa del archivo que se quiere verificar, 
		/// ej "c:\\dir\\file.ext". Deben utilizarse los separadores de carpetas "\\"
		/// ya que "\" es el carácter de escape y causa error.</param>
		/// <returns>TRUE si el archivo existe, FALSE si no existe. Si ocurre error retorna FALSE.</returns>
		public bool FileExist(string rutaFile)
		{
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			bool bRetorno = false;
			ClaseUtil objUtil = new ClaseUtil();
			// SendFile and SendImage call this before uploading to decide whether the name must
			// change; a failed request reads as "does not exist", so the upload then keeps the
			// local name.
			string strRutaFile = objUtil.Encrypt(rutaFile.Trim(), ClaseUtil.claveCrypto);

			XMLMensajeEncoded += strRutaFile ;
			XMLMensaje += "<fileexist ";
			XMLMensaje += "rutafile=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("FILEEXIST", XMLMensaje);
			if(strRetorno.Trim() != "ERROR")
				bRetorno = (strRetorno == "TRUE") ;
			return bRetorno;
		}

		/// <summary>
		/// Envía un nombre de archivo del Server de Aplicaciones y obtiene el tamaño en bytes ocupado por el
		/// archivo. El nombre del archivo está codificada para codificación segura. </summary>
		/// <param name="rutaFile">Ruta completa del archivo que se quiere verificar, ej "c:\\carpeta1\\carpeta2\\file.ext".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <returns>Entero de tipo Long que devuelve la longitud en bytes de tamaño del archivo. Si ocurre error o
		/// no existe el archivo retorna(-1).</returns>
		public long FileSize(string rutaFile)
		{
			string strRetorno = "";
			string XMLMensaje = "";
			string XMLMensajeEncoded= "";
			long longRetorno;
			ClaseUtil objUtil = new ClaseUtil();
			// Trims and encrypts the path like FileExist; as in FolderSize, -1 marks a failed
			// request and non-numeric text throws FormatException.
			string strRutaFile = objUtil.Encrypt(rutaFile.Trim(), ClaseUtil.claveCrypto);

			XMLMensajeEncoded += strRutaFile ;
			XMLMensaje += "<filesize ";
			XMLMensaje += "rutafile=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("FILESIZE", XMLMensaje);
			if(strRetorno.Trim() != "ERROR")
				longRetorno = Convert.ToInt64(strRetorno) ; 
			else
				longRetorno = -1 ; //Valor para indicar que el archivo no existe o hubo un error
			return longRetorno;
		}

		/// <summary>
		/// Envía un nombre de archivo del Server de Aplicaciones que debe ser una imagen digital y transfiere
		/// la misma a este computador en un objeto Bitmap la cual es enviada como parámetro a la función de 
		/// evento GetImageFin. El nombre del archivo está codificada para codificación segura. </summary>
		/// <param name="Formulario">Formulario que desencadena el envío de la imagen. Sólo se utiliza para desconectar
		/// los eventos del objeto FileTransfer al cerrarse el formulario.</param>
		/// <param name="rutaServidor">Ruta completa de la imagen que se quiere obtener, ej "c:\\carpeta1\\carpeta2\\file.ext".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <returns>No retorna nada, la imagen es obtenida en el evento GetImageFin</returns>
		public void GetImage(Form Formulario, string rutaServidor, string varRetorno)
		{
			//Utilizar el objeto de transferencia de archivos y enviar el archivo
			ClientTransfer objClientTransfer = new ClientTransfer();

			//Cancelar la transferencia al cerrarse el formulario
			CierreFormulario cierreFormulario = new CierreFormulario(new CancelarTransferenciaHandler(CancelarTransferencia), objClientTransfer);
			// Closing the form runs CierreFormulario.Cerrado, which calls CancelarTransferencia on
			// this same ClientTransfer. Each call adds its own handler to Formulario.Closed and
			// nothing removes it, so Cancelar runs, when the form closes, on every ClientTransfer
			// started for that form, finished or not.
			Formulario.Closed += new System.EventHandler(cierreFormulario.Cerrado);

			//Indicar que eventos queremos escuchar para manejar localmente
			objClientTransfer.GetImageFin += new FileTransfer.GetImageFinHandler(objClientTransfer_GetImageFin);

			//Enviar la orden de Getar el archivo y retornar
			objClientTransfer.GetImage(rutaServidor, varRetorno);
		}

		/// <summary>
		/// Envía un nombre de archivo del Server de Aplicaciones que debe ser una imagen digital y transfiere
		/// la misma a este computador en un objeto Bitmap con anchura en pixeles y altura en pixeles que se suministran
		/// por parámetro. El nombre del archivo está codificada para codificación segura. </summary>
		/// <param name="Formulario">Formulario que desencadena el envío de la imagen. Sólo se utiliza para desconectar
		/// los eventos del objeto FileTransfer al cerrarse el formulario.</param>
		/// <param name="rutaServidor">Ruta completa de la imagen que se quiere obtener, ej "c:\\carpeta1\\carpeta2\\file.ext".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <param name="anchura">Anchura en pixeles del objeto Bitmap que se creará al obtener la imagen</param>
		/// <param name="altura">Altura en pixeles del objeto Bitmap que se creará al obtener la imagen</param>
		/// <returns>No retorna nada, la imagen es obtenida en el evento GetImageFin</returns>
		public void GetImage(Form Formulario, string rutaServidor, int anchura, int altura, string varRetorno)
		{
			//Utilizar el objeto de transferencia de archivos y enviar el archivo
			ClientTransfer objClientTransfer = new ClientTransfer();

			//Cancelar la transferencia al cerrarse el formulario
			CierreFormulario cierreFormulario = new CierreFormulario(new CancelarTransferenciaHandler(CancelarTransferencia), objClientTransfer);
			// Same wiring as the first GetImage; only the final call differs, passing anchura and
			// altura on to ClientTransfer.GetImage.
			Formulario.Closed += new System.EventHandler(cierreFormulario.Cerrado);

			//Indicar que eventos queremos escuchar para manejar localmente
			objClientTransfer.GetImageFin += new FileTransfer.GetImageFinHandler(objClientTransfer_GetImageFin);

			//Enviar la orden de Getar el archivo y retornar
			objClientTransfer.GetImage(rutaServidor, anchura, altura, varRetorno);
		}

		/// <summary>
		/// Both GetImage overloads without a handler argument route their results here, so every
		/// such image arrives on this instance's single GetImageFin event together with the
		/// varRetorno string that ClientTransfer delivers.
		/// </summary>
		private void objClientTransfer_GetImageFin(Bitmap btmImage, string varRetorno)
		{
			//No hago nada más que retransmitir el evento al dispachador de eventos de la clase
			if (GetImageFin != null) GetImageFin(btmImage, varRetorno);
		}

		/// <summary>
		/// ATENCION: Sobrecarga el método GetImage. Envía un nombre de archivo del Server de Aplicaciones que debe ser una imagen digital y transfiere
		/// el misma a este computador en un objeto Bitmap la cual es enviada como parámetro a la función de 
		/// evento GetImageFin que se le envía como parámetro. El nombre del archivo está codificada para 
		/// codificación segura. </summary>
		/// <param name="Formulario">Formulario que desencadena el envío de la imagen. Sólo se utiliza para desconectar
		/// los eventos del objeto FileTransfer al cerrarse el formulario.</param>
		/// <param name="rutaServidor">Ruta completa de la imagen que se quiere obtener, ej "c:\\carpeta1\\carpeta2\\file.ext".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <param name="varRetorno">Variable que se utiliza para retornar un valor con la imagen que se obtuvo</param>
		/// <param name="ImageFin">Nombre de la función manejadora del evento GetImageFin para el que se obtiene el resultado</param>
		/// <returns>No retorna nada, la imagen es obtenida en el evento GetImageFin</returns>
		public void GetImage(Form Formulario, string rutaServidor, string varRetorno, GetImageFinHandler ImageFin)
		{
			//Utilizar el objeto de transferencia de archivos y enviar el archivo
			ClientTransfer objClientTransfer = new ClientTransfer();

			//Cancelar la transferencia al cerrarse el formulario
			CierreFormulario cierreFormulario = new CierreFormulario(new CancelarTransferenciaHandler(CancelarTransferencia), objClientTransfer);
			// Here the caller's delegate is attached directly to the ClientTransfer through
			// Invoke, so the result bypasses this class's GetImageFin event and its subscribers
			// never hear of this transfer; ImageFin must not be null, since ImageFin.Invoke on
			// null throws NullReferenceException.
			Formulario.Closed += new System.EventHandler(cierreFormulario.Cerrado);

			//Indicar que eventos queremos escuchar para manejar localmente
			objClientTransfer.GetImageFin += new FileTransfer.GetImageFinHandler(ImageFin.Invoke);

			//Enviar la orden de Getar el archivo y retornar
			objClientTransfer.GetImage(rutaServidor, varRetorno);
		}

		/// <summary>
		/// ATENCION: Sobrecarga el método GetImage. Envía un nombre de archivo del Server de Aplicaciones que debe ser una imagen digital y transfiere
		/// la misma a este computador en un objeto Bitmap con anchura en pixeles y altura en pixeles que se suministran
		/// por parámetro. El nombre del archivo está codificada para codificación segura. </summary>
		/// <param name="Formulario">Formulario que desencadena el envío de la imagen. Sólo se utiliza para desconectar
		/// los eventos del objeto FileTransfer al cerrarse el formulario.</param>
		/// <param name="rutaServidor">Ruta completa de la imagen que se quiere obtener, ej "c:\\carpeta1\\carpeta2\\file.ext".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <param name="anchura">Anchura en pixeles del objeto Bitmap que se creará al obtener la imagen</param>
		/// <param name="altura">Altura en pixeles del objeto Bitmap que se creará al obtener la imagen</param>
		/// <param name="varRetorno">Variable que se utiliza para retornar un valor con la imagen que se obtuvo</param>
		/// <param name="ImageFin">Nombre de la función manejadora del evento GetImageFin para el que se obtiene el resultado</param>
		/// <returns>No retorna nada, la imagen es obtenida en el evento GetImageFin</returns>
		public void GetImage(Form Formulario, string rutaServidor, int anchura, int altura, string varRetorno, GetImageFinHandler ImageFin)
		{
			//Utilizar el objeto de transferencia de archivos y enviar el archivo
			ClientTransfer objClientTransfer = new ClientTransfer();

			//Cancelar la transferencia al cerrarse el formulario
			CierreFormulario cierreFormulario = new CierreFormulario(new CancelarTransferenciaHandler(CancelarTransferencia), objClientTransfer);
			// Same direct attachment as the previous overload, with anchura and altura passed to
			// ClientTransfer.GetImage.
			Formulario.Closed += new System.EventHandler(cierreFormulario.Cerrado);

			//Indicar que eventos queremos escuchar para manejar localmente
			objClientTransfer.GetImageFin += new FileTransfer.GetImageFinHandler(ImageFin.Invoke);

			//Enviar la orden de Getar el archivo y retornar
			objClientTransfer.GetImage(rutaServidor, anchura, altura, varRetorno);
		}
	
		/// <summary>
		/// Envía un nombre de archivo del Server de Aplicaciones que y transfiere a este computador en la carpeta local
		/// por parámetro. El nombre del archivo está codificada para codificación segura. </summary>
		/// <param name="Formulario">Formulario que desencadena el envío de la imagen. Sólo se utiliza para desconectar
		/// los eventos del objeto FileTransfer al cerrarse el formulario.</param>
		/// <param name="rutaServidor">Ruta completa de la imagen que se quiere obtener, ej "c:\\carpeta1\\carpeta2\\file.ext".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <param name="carpetaLocal">Carpeta local a donde se baja el archivo. Ejemplo: c:\\carpeta1\\carpeta2</param>
		/// <returns>No retorna nada, la imagen es obtenida en el evento GetFileFin</returns>
		public void GetFile(Form Formulario, string rutaServidor, string carpetaLocal)
		{
			//Utilizar el objeto de transferencia de archivos y enviar el archivo
			ClientTransfer objClientTransfer = new ClientTransfer();

			//Cancelar la transferencia al cerrarse el formulario
			CierreFormulario cierreFormulario = new CierreFormulario(new CancelarTransferenciaHandler(CancelarTransferencia), objClientTransfer);
			// Same per-form cancellation as GetImage; completion and progress are both relayed
			// through this instance's GetFileFin and GetFileProgress events by the two handlers
			// below.
			Formulario.Closed += new System.EventHandler(cierreFormulario.Cerrado);

			//Indicar que eventos queremos escuchar para manejar localmente
			objClientTransfer.GetFileFin += new FileTransfer.GetFileFinHandler(objClientTransfer_GetFileFin);
			objClientTransfer.GetFileProgress += new FileTransfer.GetFileProgressHandler(objClientTransfer_GetFileProgress);

			//Enviar la orden de Getar el archivo y retornar
			objClientTransfer.GetFile(rutaServidor, carpetaLocal);
		}

		/// <summary>
		/// Passes resultado and txtError from ClientTransfer unchanged to GetFileFin subscribers.
		/// </summary>
		private void objClientTransfer_GetFileFin(bool resultado, string txtError)
		{
			//No hago nada más que retransmitir el evento al dispachador de eventos de la clase
			if (GetFileFin != null) GetFileFin(resultado, txtError);
		}

		/// <summary>
		/// Passes the percentage and byte counts from ClientTransfer unchanged to GetFileProgress
		/// subscribers.
		/// </summary>
		private void objClientTransfer_GetFileProgress(int porcentaje, long bytesTamano, long bytesRecibidos)
		{
			//No hago nada más que retransmitir el evento al dispachador de eventos de la clase
			if (GetFileProgress != null) GetFileProgress(porcentaje, bytesTamano, bytesRecibidos);
		}

		/// <summary>
		/// ATENCION: Sobrecarga el método GetFile. Envía un nombre de archivo del Server de Aplicaciones que y transfiere a este computador en la carpeta local
		/// por parámetro. El nombre del archivo está codificada para codificación segura. </summary>
		/// <param name="Formulario">Formulario que desencadena el envío de la imagen. Sólo se utiliza para desconectar
		/// los eventos del objeto FileTransfer al cerrarse el formulario.</param>
		/// <param name="rutaServidor">Ruta completa de la imagen que se quiere obtener, ej "c:\\carpeta1\\carpeta2\\file.ext".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <param name="carpetaLocal">Carpeta local a donde se baja el archivo. Ejemplo: c:\\carpeta1\\carpeta2</param>
		/// <param name="Progress">Handler del evento GetFilePorgress que se utiliza para determinar el progreso de la descarga del archivo</param>
		/// <param name="Fin">Handler del evento GetFileFin que se utiliza para determinar el fin de la descarga del archivo</param>
		/// <returns>No retorna nada, la imagen es obtenida en el evento GetFileFin</returns>
		public void GetFile(Form Formulario, string rutaServidor, string carpetaLocal, GetFileProgressHandler Progress, GetFileFinHandler Fin)
		{
			//Utilizar el objeto de transferencia de archivos y enviar el archivo
			ClientTransfer objClientTransfer = new ClientTransfer();

			//Cancelar la transferencia al cerrarse el formulario
			CierreFormulario cierreFormulario = new CierreFormulario(new CancelarTransferenciaHandler(CancelarTransferencia), objClientTransfer);
			// Progress and Fin are attached directly, so this class's GetFileFin and
			// GetFileProgress events stay silent for this download; both delegates must be
			// non-null because Invoke is read from each.
			Formulario.Closed += new System.EventHandler(cierreFormulario.Cerrado);

			//Indicar que eventos queremos escuchar para manejar localmente
			objClientTransfer.GetFileFin += new FileTransfer.GetFileFinHandler(Fin.Invoke);
			objClientTransfer.GetFileProgress += new FileTransfer.GetFileProgressHandler(Progress.Invoke);

			//Enviar la orden de Getar el archivo y retornar
			objClientTransfer.GetFile(rutaServidor, carpetaLocal);
		}

		/// <summary>
		/// Envía un nombre de archivo local de un computador cliente que y transfiere al Server de Aplicaciones en la carpeta 
		/// por parámetro. El nombre del archivo está codificada para codificación segura. Si el archivo ya existe en el destino,
		/// siempre quedará la versión más reciente en el Server de Aplicaciones y las versiones anteriores serán archivadas
		/// a su tiempo en una carpeta oculta de archivo histórico. </summary>
		/// <param name="Formulario">Formulario que desencadena el envío de la imagen. Sólo se utiliza para desconectar
		/// los eventos del objeto FileTransfer al cerrarse el formulario.</param>
		/// <param name="rutaLocal">Ruta completa del archivo local que se quiere enviar, ej "c:\\carpeta1\\carpeta2\\file.ext".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <param name="carpetaServidor">Carpeta del Server de Aplicaciones a donde quiere enviarse el archivo. 
		/// Ej: carpeta\\subcarpeta</param>
		/// <returns>Nombre con el que se envía el archivo, el resultado es obtenido en el evento SendFileFin</returns>
		/// 
		#region procediemiento para enviar archivo con RANDOM
		public string SendFile(Form Formulario, string rutaLocal, string carpetaServidor)
		{
			// The outcome arrives later through SendFileFin, so the returned name is the caller's
			// earliest record of the name the server will store, which may differ from the local
			// one.
			string objCarpetaServidor = carpetaServidor;
			//Utilizar el objeto de transferencia de archivos y enviar el archivo
			ClientTransfer objClientTransfer = new ClientTransfer();
			//Verificar que el path está bien formado para evitar excepciones FileNotFoundException 
			//en el Server de Aplicaciones
			if (objCarpetaServidor.LastIndexOf("\\") == (objCarpetaServidor.Length -1))
				objCarpetaServidor = objCarpetaServidor.Substring(0, objCarpetaServidor.Length -1);

			//Obtener solamente el nombre del archivo de la ruta
			//y averiguar si el mismo existe en el Server de Aplicaciones
			//si existe entonces crear una variable con N caracteres aleatorios
			//que se adicione al nombre del archivo
			String[] partesRutaLocal = rutaLocal.Split('\\');
			// The short name is whatever follows the last backslash of rutaLocal; a path written
			// with forward slashes is kept whole here.
			string nombreArchivoCorto =  partesRutaLocal[partesRutaLocal.Length-1];
			// FileExist is a synchronous round trip, so SendFile depends on Conectar having
			// succeeded, while the upload itself is handled by ClientTransfer.
			if (this.FileExist(objCarpetaServidor+"\\"+nombreArchivoCorto))
			{
				//Crear un objeto de utilidades
				ClaseUtil objUtil = new ClaseUtil() ;
				//Crear la variable aleatoria
				string random = objUtil.RandomString(4);
				//Separar en 2 la cadena: radical y extensión
				String[] partesExtension = nombreArchivoCorto.Split('.');
				string radical = "";
				string extension = "";
				extension = partesExtension[partesExtension.Length-1];// esto es xx de file.xx
				// Every part before the last dot is concatenated without its dots, then a hyphen
				// and the four random characters are appended. Example: foto.final.jpg splits into
				// foto, final and jpg and becomes fotofinal-XXXX.jpg, XXXX being the random text.
				// A name with no dot, such as leeme, has an empty radical and becomes -XXXX.leeme.
				for (int i=0;i<partesExtension.Length-1;i++) 
					radical = radical + partesExtension[i];
				radical = radical + "-" + random; //esto es file-random
				nombreArchivoCorto = radical + "." + extension; // -> esto es file-random.xx
			}

			//Cancelar la transferencia al cerrarse el formulario
			CierreFormulario cierreFormulario = new CierreFormulario(new CancelarTransferenciaHandler(CancelarTransferencia), objClientTransfer);
			Formulario.Closed += new System.EventHandler(cierreFormulario.Cerrado);

			//Indicar que eventos queremos escuchar para manejar localmente
			objClientTransfer.SendFileFin += new FileTransfer.SendFileFinHandler(objClientTransfer_SendFileFin);
			objClientTransfer.SendFileProgress += new FileTransfer.SendFileProgressHandler(objClientTransfer_SendFileProgress);

			//Enviar la orden de Getar el archivo y retornar
			objClientTransfer.SendFile(rutaLocal, objCarpetaServidor, nombreArchivoCorto);
			// Returns immediately while ClientTransfer carries on with the upload; the local file
			// is read from rutaLocal and the server stores it under the name returned here.
			return nombreArchivoCorto;
		} //SendFile

		/// <summary>
		/// Passes fileName, resultado and txtError from ClientTransfer unchanged to SendFileFin
		/// subscribers.
		/// </summary>
		private void objClientTransfer_SendFileFin(string fileName, bool resultado, string txtError)
		{
			//No hago nada más que retransmitir el evento al dispachador de eventos de la clase
			if (SendFileFin != null) SendFileFin(fileName, resultado, txtError);
		}

		/// <summary>
		/// Passes the upload progress from ClientTransfer unchanged to SendFileProgress
		/// subscribers.
		/// </summary>
		private void objClientTransfer_SendFileProgress(string fileName, int porcentaje, long bytesTamano, long bytesEnviados)
		{
			//No hago nada más que retransmitir el evento al dispachador de eventos de la clase
			if (SendFileProgress != null) SendFileProgress(fileName, porcentaje, bytesTamano, bytesEnviados);
		}
		#endregion

		/// <summary>
		/// Envía un nombre de archivo local de un computador cliente que es una imagen digital y transfiere la misma 
		/// al Server de Aplicaciones en la carpeta con una anchura y altura por parámetro.
		/// El nombre del archivo está codificada para codificación segura. Si el archivo ya existe en el destino,
		/// siempre quedará la versión más reciente en el Server de Aplicaciones y las versiones anteriores serán archivadas
	/// a su tiempo en una carpeta oculta de archivo histórico. </summary>
		/// <param name="Formulario">Formulario que desencadena el envío de la imagen. Sólo se utiliza para desconectar
		/// los eventos del objeto FileTransfer al cerrarse el formulario.</param>
		/// <param name="rutaLocal">Ruta completa del archivo local que se quiere enviar, ej "c:\\carpeta1\\carpeta2\\file.ext".
		/// Deben utilizarse los separadores de carpetas "\\" ya que "\" es el carácter de escape y causa error.</param>
		/// <param name="carpetaServidor">Carpeta del Server de Aplicaciones a donde quiere enviarse la imagen. 
		/// Ej: carpeta\\subcarpeta</param>
		/// <param name="anchura">Anchura en pixeles de la imagen en el Serve de Aplicaciones</param>
		/// <param name="altura">Altura en pixeles de la imagen en el Serve de Aplicaciones</param>
		/// <returns>Nombre con el que se envía la imagen, el resultado es obtenido en el evento SendImageFin</returns>
		#region Procedimiento para enviar imagen con randop
		/// 
		public string SendImage(Form Formulario, string rutaLocal, string carpetaServidor, int anchura, int altura)
		{
			// Follows SendFile step for step, including the trailing-backslash trim and the same
			// renaming rule, but passes anchura and altura to ClientTransfer.SendImage. Completion
			// comes through SendImageFin, which carries no file name, so the returned name is the
			// caller's only record of it.
			string objCarpetaServidor = carpetaServidor;
			//Utilizar el objeto de transferencia de archivos y enviar la imagen
			ClientTransfer objClientTransfer = new ClientTransfer();
			//Verificar que el path está bien formado para evitar excepciones FileNotFoundException 
			//en el Server de Aplicaciones
			if (objCarpetaServidor.LastIndexOf("\\") == (objCarpetaServidor.Length -1))
				objCarpetaServidor = objCarpetaServidor.Substring(0, objCarpetaServidor.Length -1);

			//Obtener solamente el nombre del archivo de la ruta
			//y averiguar si el mismo existe en el Server de Aplicaciones
			//si existe entonces crear una variable con N caracteres aleatorios
			//que se adicione al nombre del archivo
			String[] partesRutaLocal = rutaLocal.Split('\\');
			string nombreArchivoCorto =  partesRutaLocal[partesRutaLocal.Length-1];
			if (this.FileExist(objCarpetaServidor+"\\"+nombreArchivoCorto))
			{
				//Crear un objeto de utilidades
				ClaseUtil objUtil = new ClaseUtil() ;
				//Crear la variable aleatoria
				string random = objUtil.RandomString(4);
				//Separar en 2 la cadena: radical y extensión
				String[] partesExtension = nombreArchivoCorto.Split('.');
				string radical = "";
				string extension = "";
				extension = partesExtension[partesExtension.Length-1];// esto es xx de file.xx
				for (int i=0;i<partesExtension.Length-1;i++) 
					radical = radical + partesExtension[i];
				radical = radical + "-" + random; //esto es file-random
				nombreArchivoCorto = radical + "." + extension; // -> esto es file-random.xx
			}

			//Cancelar la transferencia al cerrarse el formulario
			CierreFormulario cierreFormulario = new CierreFormulario(new CancelarTransferenciaHandler(CancelarTransferencia), objClientTransfer);
			// Same per-form cancellation as SendFile, so closing the form calls Cancelar on this
			// image upload.
			Formulario.Closed += new System.EventHandler(cierreFormulario.Cerrado);

			//Indicar que eventos queremos escuchar para manejar localmente
			objClientTransfer.SendImageFin += new SendImagenFinHandler(objClientTransfer_SendImageFin);

			//Enviar la orden de Getar el archivo y retornar
			objClientTransfer.SendImage(rutaLocal, objCarpetaServidor, anchura, altura, nombreArchivoCorto);
			return nombreArchivoCorto;
		} //SendImage

		/// <summary>
		/// Passes resultado and txtError unchanged to SendImageFin subscribers.
		/// </summary>
		private void objClientTransfer_SendImageFin(bool resultado, string txtError)
		{
			//No hago nada más que retransmitir el evento al dispachador de eventos de la clase
			if (SendImageFin != null) SendImageFin(resultado, txtError);
		}
		#endregion

		/// <summary>
		/// Envía un mail al Server de Aplicaciones que es enviado por el mailer del sistema SMTP</summary>
		/// <param name="to">Receptor del mail</param>
		/// <param name="from">Remitente del mail</param>
		/// <param name="subject">Asunto del mail</param>
		/// <param name="body">Cuerpo del mail</param>
		/// <returns>No retorna nada</returns>
		public void SendMail(string to, string from, string subject, string body)
		{
			// All four fields are escaped with EncodeXML but, unlike the SQL text, not encrypted.
			// The reply is discarded, so a failure is visible only through ErrorDesconexion or
			// ErrorRecepcion raised inside Enviar.
			string strRetorno = "";
			string XMLMensaje = "";

			to = EncodeXML(to);
			from = EncodeXML(from);
			subject = EncodeXML(subject);
			body = EncodeXML(body);

			XMLMensaje += "<sendmail ";
			XMLMensaje += "to=\"" + to + "\" ";
			XMLMensaje += "from=\"" + from + "\" ";
			XMLMensaje += "subject=\"" + subject + "\" ";
			XMLMensaje += "body=\"" + body + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("SENDMAIL", XMLMensaje);
		}

		/// <summary>
		/// Envía un requerimiento al Server de Aplicaciones y determina la Dirección IP de la máquina donde
		/// corre la aplicación Cliente de este sistema. </summary>
		/// <returns>Dirección IP del computador donde corre la aplicación Cliente.</returns>
		public IPAddress MyIP()
		{
			string strRetorno = "";
			string XMLMensaje = "";
			XMLMensaje += "<myip  " ;
			XMLMensaje += ">\n" ;
			strRetorno = this.Enviar("MYIP", XMLMensaje);
			// A failed request gives no address.
			if (strRetorno == "ERROR") return null;
			// A reply other than ERROR that is not an IPv4 or IPv6 address makes IPAddress.Parse
			// throw FormatException.
			return  IPAddress.Parse(strRetorno);
		}
				
		#endregion

		#region Metodos y Eventos para el Chat
		/// <summary>
		/// Abre una conexión para el chat.
		/// </summary>
		/// <returns></returns>
		public bool ChatConectar(string miIdUsuario)
		{
			// The chat runs on the asynchronous connection: ASyncConectar closes any previous one
			// and opens a new one, and only if it opens does the client identify itself. The
			// returned value reflects only the connection, not whether the CHATIDENT message was
			// accepted.
			bool r = this.ASyncConectar();
			if(r)
			{
				// Blocks the calling thread for 80 ms between opening the async socket and its
				// first send.
				System.Threading.Thread.Sleep(80);

				//identificarse ante el servidor
				this.ChatIdentificar(miIdUsuario);
			}
			return r;
		}
		
		/// <summary>
		/// Identifica a este cliente ante el servidor para poder hacer el seguimiento.
		/// </summary>
		/// <returns></returns>
		private void ChatIdentificar(string idUsuario)
		{
			// Braces are stripped so an id written as {abc} is sent as abc, the same normalization
			// the other chat methods apply; the id is neither trimmed nor escaped, and it goes out
			// through ASyncEnviar, so any answer arrives as an asynchronous frame.
			string XMLMensaje = "";
			string usuario = idUsuario.Replace("{","");
			usuario = usuario.Replace("}","");
			XMLMensaje += "<ident ";
			XMLMensaje += "idUsuario=\"" + usuario + "\" ";
			XMLMensaje += ">\n";
			this.ASyncEnviar("CHATIDENT", XMLMensaje);
		}

		/// <summary>
		/// Envía el mensaje al usuario destino.
		/// </summary>
		/// <param name="SQL">IdUsuario de quien envía, IdUsuario de quien recibe y mensaje que envía</param>
		/// <returns>booleano con el estado de la operación</returns>
		public bool ChatMensaje(string miIdUsuario, string IdUsuarioDestino, string txtMensaje)
		{
			string strRetorno = "";
			string XMLMensaje = "";
			bool r = false;
			//Normalizar el mensaje para enviar
			string mensaje = txtMensaje.Replace("|","/");
			mensaje = EncodeXML(mensaje);
			miIdUsuario = miIdUsuario.Replace("{","");
			miIdUsuario = miIdUsuario.Replace("}","").Trim();
			IdUsuarioDestino = IdUsuarioDestino.Replace("{","");
			IdUsuarioDestino = IdUsuarioDestino.Replace("}","").Trim();
			XMLMensaje += "<mensaje ";
			XMLMensaje += "idorigen=\"" + miIdUsuario + "\" ";
			XMLMensaje += "iddestino=\"" + IdUsuarioDestino + "\" ";
			XMLMensaje += "txtMensaje=\"" + mensaje + "\" ";
			XMLMensaje += ">\n";
			// Although chat delivery to other users happens over the asynchronous channel, this
			// send is a synchronous CHATMENSAJE request, so it needs Conectar and maps only the
			// reply TRUE to true.
			strRetorno = this.Enviar("CHATMENSAJE", XMLMensaje);

			if(strRetorno.Trim() != "ERROR")
				r = (strRetorno == "TRUE") ;
			return r;
		}

		/// <summary>
		/// Envía el aviso de que está escribiendo al usuario destino.
		/// </summary>
		/// <param name="IdUsuario de quien envía, IdUsuario de quien recibe">
		/// <returns>booleano con el estado de la operación</returns>
		public bool ChatEscribiendo(string miIdUsuario, string IdUsuarioDestino)
		{
			// Same id normalization and reply mapping as ChatMensaje, with no text attribute; the
			// typing notice also goes out synchronously.
			string strRetorno = "";
			string XMLMensaje = "";
			bool r = false;
			miIdUsuario = miIdUsuario.Replace("{","");
			miIdUsuario = miIdUsuario.Replace("}","").Trim();
			IdUsuarioDestino = IdUsuarioDestino.Replace("{","");
			IdUsuarioDestino = IdUsuarioDestino.Replace("}","").Trim();
			XMLMensaje += "<chatescribiendo ";
			XMLMensaje += "idorigen=\"" + miIdUsuario + "\" ";
			XMLMensaje += "iddestino=\"" + IdUsuarioDestino + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("CHATESCRIBIENDO", XMLMensaje);
			if(strRetorno.Trim() != "ERROR")
				r = (strRetorno == "TRUE") ;
			return r;
		}

		/// <summary>
		/// Envía el aviso de que está disponible el usuario.
		/// </summary>
		/// <param name="IdUsuario de quien envía"/>
		public void ChatEstoyDisponible(string miIdUsuario)
		{
			// Both availability methods send the same disponible element; only the message type,
			// CHATDISPONIBLE or CHATNODISPONIBLE, tells the server which state is meant, and the
			// reply is ignored.
			string strRetorno = "";
			string XMLMensaje = "";
			miIdUsuario = miIdUsuario.Replace("{","");
			miIdUsuario = miIdUsuario.Replace("}","").Trim();
			XMLMensaje += "<disponible ";
			XMLMensaje += "idusuario=\"" + miIdUsuario + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("CHATDISPONIBLE", XMLMensaje);
			return;
		}

		/// <summary>
		/// Envía el aviso de que NO está disponible el usuario.
		/// </summary>
		/// <param name="IdUsuario de quien envía"/>
		public void ChatNoEstoyDisponible(string miIdUsuario)
		{
			string strRetorno = "";
			string XMLMensaje = "";
			miIdUsuario = miIdUsuario.Replace("{","");
			miIdUsuario = miIdUsuario.Replace("}","").Trim();
			XMLMensaje += "<disponible ";
			XMLMensaje += "idusuario=\"" + miIdUsuario + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("CHATNODISPONIBLE", XMLMensaje);
			return;
		}

		/// <summary>
		/// Envía la petición de la lista de usuarios conectados al servidor.
		/// </summary>
		/// <returns></returns>
		public DataSet ChatListaConectados()
		{
			// The request carries no parameters; the reply is read as a DataSet with inline
			// schema, and ERROR gives null.
			DataSet objDataSet = null;
			string strRetorno = "";
			string XMLMensaje = "<listado >\n";
			strRetorno = this.Enviar("CHATLISTACONECTADOS", XMLMensaje);
			if(strRetorno != "ERROR")
			{
				StringReader stringReader = new StringReader(strRetorno);
				objDataSet = new DataSet();
				objDataSet.ReadXml(stringReader, XmlReadMode.ReadSchema);
			}
			return objDataSet;
		}

		/// <summary>
		/// Cierra la conexión.
		/// </summary>
		public void ChatDesconectar()
		{
			// Only the asynchronous connection is closed; the synchronous one opened by Conectar
			// stays open for Enviar.
			this.ASyncDesconectar();
		}

		#endregion

		#region Metodos y Eventos de la conexión ASincrona
		/// <summary>
		/// Abre una nueva conexion Asincrona.
		/// </summary>
		/// <returns></returns>
		public bool ASyncConectar()
		{
			// A connection already open is closed before the new one.
			ASyncDesconectar();
			// A fresh ConexionAsync is built each time and this instance's ProcesarMensajeAsync
			// and ASyncErrorDesconexion are subscribed to it, so incoming frames and connection
			// loss are reported on the instance that called this. It dials serverIP and serverPort
			// as set through Host and Port, without the key checks that Conectar performs.
			objConexionAsync = new MetaClases.ConexionAsync();
			objConexionAsync.Recepcion += new MetaClases.RecibidoMensajeHandler(ProcesarMensajeAsync);
			objConexionAsync.SinConexion += new PerdidaConexionHandler(ASyncErrorDesconexion);
			return (objConexionAsync.Conectar(serverIP, serverPort));
		}

		/// <summary>
		/// desconecta ordenadamente la conexión asincrona.
		/// </summary>
		/// <returns></returns>
		public void ASyncDesconectar()
		{
			// SinConexion is detached before Desconectar so this deliberate close cannot be
			// reported through ASyncErrorDesconexion. Removing via a new delegate works because
			// delegates for the same method and target compare equal. The ConexionAsync object
			// itself stays in the static field, so ASyncConectado keeps reading its socket.
			if(objConexionAsync!=null)
			{
				if (objConexionAsync.comSocket.Connected) 
				{
					//Desconetar los eventos de error de desconexión
					objConexionAsync.SinConexion -= new PerdidaConexionHandler(ASyncErrorDesconexion);
					objConexionAsync.Desconectar();
				}
			}
		}

		/// <summary>
		/// Propiedad pública: Determina si la conexión asincrona está activa o no.
		/// </summary>
		public bool ASyncConectado
		{
			get
			{
				if (objConexionAsync != null)
					return objConexionAsync.comSocket.Connected;
				else
					return false; //si la conexion async es null no está conectado
			}
		}

		//Declarar variable global en la que se acumulan los mensajes entrantes
		static string bufferIntermedio = "";

		/// <summary>
		/// Procesa los mensajes entrantes en la conexión asíncrona.
		/// </summary>
		/// <returns></returns>
		private void ProcesarMensajeAsync(string strRecibido)
		{
			// Frames can arrive split across or joined within chunks, so each chunk is appended to
			// the static bufferIntermedio. Every complete frame, ended by a NUL character, is cut
			// off and handed to MensajeAsync in arrival order, and a trailing partial frame waits
			// for the next chunk. Example: chunks A|3|x|ab then NUL plus B| yield one frame
			// A|3|x|ab and leave B| buffered. Being static, the buffer is shared by all instances
			// and is not cleared on reconnection.
			string mensaje = "";
			string indicadorFin = Convert.ToString((Char)0);

			//Acumular el mensaje entrante mientras reciba EOF 0
			bufferIntermedio = bufferIntermedio + strRecibido;
			//Verificar si en el buffer hay algún indicador de mensaje completo EOF 0
			int posFin = bufferIntermedio.IndexOf(indicadorFin);
			// Handles several frames arriving in one chunk; Remove drops the frame and its
			// one-character terminator, so posFin 8 removes 9 characters.
			while (posFin >= 0)
			{
				//Si hay extraer el mensaje completo
				mensaje = bufferIntermedio.Substring(0,posFin);

				//Quitar del buffer intermedio el mensaje completo
				bufferIntermedio = bufferIntermedio.Remove(0, posFin + indicadorFin.Length);

				//Enviarlo a los procedimientos de asíncronía
				MensajeAsync(mensaje);

				//Verificar si hay otro mensaje completo en el buffer
				posFin = bufferIntermedio.IndexOf(indicadorFin);
			}//while
		}//ProcesarMensajeAsync


		/// <summary>
		/// procedimiento de comunicación asincronica
		/// </summary>
		private void MensajeAsync(string strMensaje)
		{
			// A frame reading exactly ACEPTADO is dropped without raising any event.
			if(strMensaje=="ACEPTADO"){return;}
			string[] myArray;
			// The fields used are index 0, the message type, index 1, the declared size, and index
			// 3, the XML payload.
			myArray = strMensaje.Split('|');
			
			string strError = "";
			string indicadorFin = Convert.ToString((Char)0);

			//Verificar que el mensaje recibido tenga los 4 campos que necesita para poder procesarlo
			if(myArray.Length !=4)
			{
				//Si el mensaje está mal formado: enviar el indicador de error
				strError = "MALFORMADA";
				// Any other field count, for instance a payload containing a pipe, is reported to
				// AsyncRecepcion as MALFORMADA and the frame is discarded.
				if (AsyncRecepcion != null)AsyncRecepcion(strError);
				return;
			}
			//Verificar que la respuesta no está truncada: el resto es la respuesta
			strError = myArray[3];
			//Verificar que la respuesta del servidor no sea un error de proceso en la aplicación
			if(strError.StartsWith("ERRORSERVER"))
			{
				//Si es un error del lado del servidor :enviar la cadena de error
				if (AsyncRecepcion != null)AsyncRecepcion(strError);
				// ERRORSERVER payloads are tested before the size, so a server-side error reaches
				// AsyncRecepcion verbatim even when its size field would not match.
				return;
			}

			//Verificar que el resto de la respuesta tenga la longitud esperada
			//myRespuesta es el resto de la respuesta: myArray[3]
			int respTamano = Convert.ToInt32(myArray[1]);
			// The declared size counts the payload plus the NUL terminator that
			// ProcesarMensajeAsync already stripped: the payload <a x="1"/> has 10 characters, so
			// field 1 must read 11. A mismatch raises RESPTRUNCADA, and a non-numeric size field
			// makes Convert.ToInt32 throw FormatException inside the receive handler.
			if ( respTamano != ((myArray[3].Length) + (indicadorFin.Length)) ) 
			{
				//Si el mensaje está mal formado: enviar el indicador de error
				strError = "RESPTRUNCADA";
				if (AsyncRecepcion != null)AsyncRecepcion(strError);
				return;
			}
			//Evaluar la respuesta
			if (myArray[0]== "ASYNCMENSAJE")
			{
				// Each known type parses the payload attributes with LeerXML and raises one event
				// with the values it needs. ASYNCMENSAJE reads mensaje, and user entry, exit and
				// availability read idUsuario. Chat text reads idorigen and mensaje, typing reads
				// idorigen. Keys are compared case-sensitively, and any unrecognized type falls to
				// the final branch, which passes the whole frame to AsyncRecepcion.
				XMLRecord datos = LeerXML(myArray[3]);
				string strMensajeBD = datos["mensaje"].ToString();
				if (AsyncMensaje != null) AsyncMensaje(strMensajeBD);
			}
			else if (myArray[0] == "CHATENTRAUSUARIO")
			{
				XMLRecord datos = LeerXML(myArray[3]);
				string idUsuario = datos["idUsuario"].ToString();
				if (ChatEntraUsuario != null) ChatEntraUsuario(idUsuario);
			}
			else if (myArray[0] == "CHATSALEUSUARIO")
			{
				XMLRecord datos = LeerXML(myArray[3]);
				string idUsuario = datos["idUsuario"].ToString();
				if (ChatSaleUsuario != null) ChatSaleUsuario(idUsuario);
			}
			else if (myArray[0] == "CHATMENSAJE")
			{
				XMLRecord datos = LeerXML(myArray[3]);
				string idOrigen = datos["idorigen"].ToString();
				string mensaje = datos["mensaje"].ToString();
				if (ChatRecibidoMensaje != null) ChatRecibidoMensaje(idOrigen, mensaje);
			}
			else if (myArray[0] == "CHATESCRIBIENDO")
			{
				XMLRecord datos = LeerXML(myArray[3]);
				string idOrigen = datos["idorigen"].ToString();
				if (ChatEscribiendoMensaje != null) ChatEscribiendoMensaje(idOrigen);
			}
			else if (myArray[0] == "CHATDISPONIBLE")
			{
				XMLRecord datos = LeerXML(myArray[3]);
				string idUsuario = datos["idUsuario"].ToString();
				if (ChatDisponibleUsuario != null) ChatDisponibleUsuario(idUsuario);
			}
			else if (myArray[0] == "CHATNODISPONIBLE")
			{
				XMLRecord datos = LeerXML(myArray[3]);
				string idUsuario = datos["idUsuario"].ToString();
				if (ChatNoDisponibleUsuario != null) ChatNoDisponibleUsuario(idUsuario);
			}
			else
			{
				//Error inesperado de proceso en el Servidor de Aplicaciones
				//Enviar la cadena de error que retorna el Server de Aplicaciones
				if (AsyncRecepcion != null)AsyncRecepcion(strMensaje);
			}
			return;
		} //MensajeAsync


		/// <summary>
		/// Envía mensaje asíncrono al Server de Aplicaciones.
		/// </summary>
		/// <param name="tipoMensaje">Clase de Mensaje que se envía. Debe estar previsto en el Server de Aplicaciones</param>
		/// <param name="XMLMensaje">Parámetros en formato CML que se requieren pasar al mensaje asíncrono.</param>
		public void ASyncEnviar(string tipoMensaje, string XMLMensaje)
		{
			//Enviar el mensaje de forma asincrónica
			objConexionAsync.Enviar(tipoMensaje, XMLMensaje);
		}

		/// <summary>
		/// Envía mensaje asíncrono al Server de Aplicaciones.
		/// </summary>
		/// <param name="txtMensaje">Texto plano, testigo para verificar la conexión asíncrona.</param>
		public void AsyncEco (string txtMensaje)
		{
			string XMLMensaje = "";
			string strTexto = "";
				// Escaping runs here before the pipe replacement, the reverse of ChatMensaje;
				// since EncodeXML never produces a pipe, the resulting text is the same either
				// way.
				strTexto = EncodeXML(txtMensaje);
				strTexto = strTexto.Replace("|", "/");
		
			XMLMensaje += "<mensaje ";
			XMLMensaje += "texto=\"" + strTexto + "\" ";
			XMLMensaje += ">\n";
		
			// ASyncEnviar uses objConexionAsync without checking it, so ASyncConectar must have
			// run first; before that the field is null and the call throws NullReferenceException.
			ASyncEnviar("ECOASYNC", XMLMensaje);
			return; // El ACK de la operación llegará como evento asíncrono
		}

		/// <summary>
		/// Envía mensaje asíncrono al Server de Aplicaciones.
		/// </summary>
		/// <param name="idUsuario"></param>
		public void AsyncIdentificar (string idUsuario)
		{
			string XMLMensaje = "";
			string strTexto = "";
			// Same brace stripping as ChatIdentificar but sent as IDENTASYNC; the id is neither
			// trimmed nor escaped.
			strTexto = idUsuario.Replace("{","");
			strTexto = strTexto.Replace("}","");
		
			XMLMensaje += "<ident ";
			XMLMensaje += "idUsuario=\"" + strTexto + "\" ";
			XMLMensaje += ">\n";
		
			ASyncEnviar("IDENTASYNC", XMLMensaje);
			return; // El ACK de la operación llegará como evento asíncrono
		}

		/// <summary>
		/// Envía el mensaje al usuario destino.
		/// </summary>
		/// <param name="SQL">IdUsuario de quien envía, IdUsuario de quien recibe y mensaje que envía</param>
		/// <returns>booleano con el estado de la operación</returns>
		public bool AsyncEnviaMensaje(string miIdUsuario, string IdUsuarioDestino, string txtMensaje)
		{
			// Despite its name, this sends a synchronous MENSAJEASYNC request through Enviar, with
			// the same pipe replacement, escaping and id normalization as ChatMensaje, and maps
			// only TRUE to true.
			string strRetorno = "";
			string XMLMensaje = "";
			bool r = false;
			//Normalizar el mensaje para enviar
			string mensaje = txtMensaje.Replace("|","/");
			mensaje = EncodeXML(mensaje);
			miIdUsuario = miIdUsuario.Replace("{","");
			miIdUsuario = miIdUsuario.Replace("}","").Trim();
			IdUsuarioDestino = IdUsuarioDestino.Replace("{","");
			IdUsuarioDestino = IdUsuarioDestino.Replace("}","").Trim();
			XMLMensaje += "<mensaje ";
			XMLMensaje += "idorigen=\"" + miIdUsuario + "\" ";
			XMLMensaje += "iddestino=\"" + IdUsuarioDestino + "\" ";
			XMLMensaje += "txtMensaje=\"" + mensaje + "\" ";
			XMLMensaje += ">\n";
			strRetorno = this.Enviar("MENSAJEASYNC", XMLMensaje);

			if(strRetorno.Trim() != "ERROR")
				r = (strRetorno == "TRUE") ;
			return r;
		}

		/// <summary>
		/// Envía mensaje asíncrono al Server de Aplicaciones.
		/// </summary>
		/// <param name="SQL">Consulta SQL que se dispara sobre la BD del cliente</param>
		public void ASyncSQLConsulta(string SQL)
		{
			string XMLMensaje = "";
			// Unlike SQLConsulta, the SQL is only escaped, not encrypted, and goes into an sql
			// attribute; nothing is returned, so any answer has to come back over the asynchronous
			// connection.
			string XMLMensajeEncoded = EncodeXML(SQL);

			XMLMensaje += "<consulta ";
			XMLMensaje += "sql=\"" + XMLMensajeEncoded + "\" ";
			XMLMensaje += ">\n";
		
			this.ASyncEnviar("CONSULTAASYNC", XMLMensaje);
			return; // El ACK de la operación llegará como evento asíncrono
		}

		/// <summary>
		/// Notifica al evento de cliente de error de desconexión.-
		/// </summary>
		private void ASyncErrorDesconexion()
		{
			//Elevar el evento para que se procese en el UI
			if (AsyncDesconexion != null) AsyncDesconexion();
			// Both the general and the chat disconnection events fire for the single async
			// connection, since chat runs over that same connection.
			if (ChatDesconexion != null) ChatDesconexion();
		}
		#endregion

		/// <summary>
		/// Reached through CierreFormulario.Cerrado when a form closes; sender is the closing form,
		/// and only the ClientTransfer carried in e is acted on.
		/// </summary>
		private void CancelarTransferencia(object sender, TransferenciaEventArgs e) //delegado para cancelar la transferencia de archivos al cerrar el formulario
		{ 
			e.objClient.Cancelar();
		}

		private delegate void CancelarTransferenciaHandler(object sender, TransferenciaEventArgs e);

		/// <summary>
		/// Carries the ClientTransfer to cancel, which lets one CancelarTransferencia method serve
		/// every transfer.
		/// </summary>
		private class TransferenciaEventArgs : System.EventArgs 
		{
			public ClientTransfer objClient;
			public TransferenciaEventArgs(ClientTransfer myClient)
			{
				this.objClient = myClient;
			}
		}
		/// <summary>
		/// Binds one ClientTransfer to the cancel callback so that a form's parameterless Closed
		/// event can cancel that specific transfer; one instance is made per transfer and stays
		/// alive as long as the form's Closed subscription references it.
		/// </summary>
		private class CierreFormulario
		{
			private CancelarTransferenciaHandler cancelar;
			private ClientTransfer miClient;
			public CierreFormulario(CancelarTransferenciaHandler cancelar, ClientTransfer cliente)
			{
				this.cancelar = cancelar;
				miClient = cliente;
			}
			public void Cerrado(object sender, System.EventArgs e)
			{
				cancelar(sender, new TransferenciaEventArgs(miClient));
			}
		}

		/// <summary>
		/// A plain Hashtable under its own name; LeerXML fills it with attribute names as keys and
		/// their string values.
		/// </summary>
		private class XMLRecord: System.Collections.Hashtable
		{
			public XMLRecord(): base()
			{}
		}

		private static XMLRecord LeerXML (string XML)
		{
			XMLRecord datos = new XMLRecord();

			// The payload is parsed as an element fragment, so it need not be a full document with
			// a declaration.
			XmlTextReader xmlReader = new XmlTextReader(XML, XmlNodeType.Element, null);
			// With no resolver the reader does not fetch external resources, such as DTDs, that
			// the payload text might reference.
			xmlReader.XmlResolver = null;
			while (xmlReader.Read())
			{
				if (xmlReader.NodeType == XmlNodeType.Element)
				{
					//Leer todos sus atributos y los elementos que encuentre con
					//el mismo nombre fracasarían
					int i = xmlReader.AttributeCount;
					// Attributes of every element in the fragment go into one flat table, so a
					// name appearing twice, on one element or on nested ones, makes Hashtable.Add
					// throw ArgumentException. Example: <m idorigen="7" mensaje="hola"/> yields
					// the keys idorigen and mensaje.
					xmlReader.MoveToFirstAttribute();
					for (int x=0; x<i; x++)
					{
						//Depositar los atributos en la coleccion
						datos.Add (xmlReader.Name, xmlReader.Value);
						// After the last attribute MoveToNextAttribute returns false and leaves
						// the position unchanged; the counted loop, not that return value, ends
						// the iteration.
						xmlReader.MoveToNextAttribute();
					}//for
				}//if (xmlReader.NodeType == XmlNodeType.Element)
			}//while
			return datos;
		}
	} //Class
} //Namespace
