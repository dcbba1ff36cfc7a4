using System;
using Microsoft.Win32; 
using System.Collections; 
using System.Drawing;
using System.IO; 
using System.Reflection;


namespace Common
{
	/// <summary>
	/// Acceso al registro de Beon para los widgets y sus instancias.
	/// </summary>
	public class RegUtily
	{
		public RegUtily()
		{

		}

		/// <summary>
		/// Si los widgets apuntados en el registro no existen se eliminan.
		/// </summary>
		public void RestaurarRegistro()
		{
			// Opening keys for writing under LocalMachine needs sufficient rights; without them
			// OpenSubKey throws.
			RegistryKey raiz = Registry.LocalMachine.OpenSubKey("Software", true);		
			RegistryKey claveBeon = raiz.OpenSubKey("Beon", true);
			string [] widgets = claveBeon.GetSubKeyNames();
			
			for (int i=0; i<widgets.Length; i++)
			{
				// WidgetSubKey returns an empty string when the widget key or its Ruta value
				// cannot be read.
				string ruta = WidgetSubKey(widgets[i], "Ruta");

				// A widget whose executable no longer exists is removed together with all its
				// instance subkeys.
				if(!ExisteArchivoWidget(ruta))
					WidgetBorrar(widgets[i]);
			}

			claveBeon.Close();
			raiz.Close();
		}
	
		/// <summary>
		/// ¿Existe la carpeta 'Beon' en el registo?.
		/// </summary>
		/// <returns> 
		/// True = elmento encontrado.
		/// False = elemento no encontrado.
		/// </returns>
		public bool BeonExiste()
		{
			RegistryKey raiz = Registry.LocalMachine.OpenSubKey("Software");
			RegistryKey found = raiz.OpenSubKey("Beon");
			raiz.Close();
			if (found != null) found.Close();

			return (found != null); 
		}

		/// <summary>
		/// Crear la carpeta 'Beon' en el registro.
		/// </summary>
		public void BeonCrear()
		{
			RegistryKey raiz = Registry.LocalMachine.OpenSubKey("Software", true);
			// CreateSubKey also opens an existing key, so calling this again resets CierreUsuario
			// to N.
			RegistryKey clave = raiz.CreateSubKey("Beon");
			clave.SetValue("CierreUsuario", "N");	
			clave.Close();				
			raiz.Close();
		}
	
		/// <summary>
		/// Obtener el valor de la propiela indicada.
		/// </summary>	
		/// <param name="subKey">Nombre de la propiedad</param>
		/// <returns> 
		/// String = valor de la propiedad.
		/// </returns>
		public string BeonSubKey(string subKey)
		{
			RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"); 
			RegistryKey raiz = software.OpenSubKey("Beon"); 			
			// There is no fallback here: a missing key or value is not caught, unlike in
			// WidgetSubKey.
			return raiz.GetValue(subKey).ToString();
		}	
		
		/// <summary>
		/// Establece el valor de la propiedad indicada.
		/// </summary>
		/// <param name="subKey">Nombre de la propiedad</param>
		/// <param name="valor">Valor para la propiedad</param>
		public void BeonValorSubKey(string subKey, string valor)
		{			
			RegistryKey raiz = Registry.LocalMachine.OpenSubKey("Software", true);	
			RegistryKey claveBeon = raiz.OpenSubKey("Beon", true);						
			claveBeon.SetValue(subKey, valor);
			claveBeon.Close();
			raiz.Close();
		}

		/// <summary>
		/// ¿Existe el widget si tiene un nodo en el registro?.
		/// </summary>
		/// <param name="nombreExe">Nombre del archivo ejecutable del widget</param>
		/// <returns> 
		/// True = elmento encontrado.
		/// False = elemento no encontrado.
		/// </returns>
		public bool WidgetExiste(string nombreExe)
		{
			RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"); 
			RegistryKey raiz = software.OpenSubKey("Beon"); 
			RegistryKey found = raiz.OpenSubKey(nombreExe);
			
			return (found != null); 
		}	

		/// <summary>
		/// Crear el nodo asociado al widget que se va a ejecutar.
		/// </summary>
		/// <param name="nombreExe">Nombre del archivo ejecutable del widget</param>
		/// <param name="multiInstancia">Indicar si se permite multiples instancias.
		/// S = Se permiten.
		/// N = NO se permiten.
		/// </param>
		public void WidgetCrear(string nombreExe, string multiInstancia)
		{			
			RegistryKey raiz = Registry.LocalMachine.OpenSubKey("Software", true);	
			RegistryKey claveBeon = raiz.OpenSubKey("Beon", true);
			
			// An existing widget node is left untouched, so its Ruta, Contador, Oculto and Multi
			// values are kept.
			if(!WidgetExiste(nombreExe))				
			{
				claveBeon.CreateSubKey(nombreExe).Close();			
				RegistryKey clave = claveBeon.OpenSubKey(nombreExe, true);
	
				// Obtener la ruta del ejecutable.
				string ruta = Assembly.GetExecutingAssembly().Location;
				// The widget executable is taken to sit in the same folder as this assembly. The
				// last path segment is replaced, so Common.dll in a folder becomes Reloj.exe in
				// that same folder.
				string [] partes = ruta.Split('\\');
				partes[partes.Length -1] = nombreExe;
				ruta = String.Join("\\",partes);	
	
				// Valores de configuración.
				clave.SetValue("Ruta", ruta);
				// Contador is written as an int, so it is stored as a DWORD. The other values are
				// stored as strings.
				clave.SetValue("Contador", 0);
				clave.SetValue("Oculto", "N");
				// Multi takes S when multiple instances are allowed and N when they are not.
				clave.SetValue("Multi", multiInstancia);
				
				clave.Close();								
			}		

			claveBeon.Close();
			raiz.Close();
		}

		/// <summary>
		/// Borrar el nodo de un widget.
		/// </summary>
		/// <param name="nombreExe">Nombre del archivo ejecutable del widget</param>
		public void WidgetBorrar(string nombreExe)
		{			
			RegistryKey raiz = Registry.LocalMachine.OpenSubKey("Software", true);	
			RegistryKey claveBeon = raiz.OpenSubKey("Beon", true);			
			RegistryKey claveWidget = claveBeon.OpenSubKey(nombreExe, true);

			if(claveWidget != null)
			{		
				// DeleteSubKey fails on a key that still has subkeys, so the instance keys are
				// removed first. Each instance key must itself have no subkeys.
				string[] instancias = claveWidget.GetSubKeyNames();
				for(int i=0; i<instancias.Length; i++)
				{
					claveWidget.DeleteSubKey(instancias[i]);
				}

				// The widget key is closed before its node is deleted from the parent.
				claveWidget.Close();			
				claveBeon.DeleteSubKey(nombreExe);			
			}
		
			claveBeon.Close();
			raiz.Close();
		}

		/// <summary>
		/// Obtener el valor de la propiela indicada en el nodo correspondiente al widget.
		/// </summary>	
		/// <param name="nombreExe">Nombre del archivo ejecutable del widget</param>
		/// <param name="subKey">Nombre de la propiedad</param>
		/// <returns> 
		/// String = valor de la propiedad.
		/// </returns>
		public string WidgetSubKey(string nombreExe, string subKey)
		{
			// Any failure yields an empty string, whether the widget key or the value is missing.
			string ret = "";

			try
			{
				RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"); 
				RegistryKey raiz = software.OpenSubKey("Beon"); 
				RegistryKey clave = raiz.OpenSubKey(nombreExe);				
				ret = clave.GetValue(subKey).ToString();
				clave.Close();
			}
			catch
			{
				return ret;
			}

			return ret;
		}	
		
		/// <summary>
		/// Establece el valor de la propiedad indicada en el nodo correspondiente al widget.
		/// </summary>
		/// <param name="nombreExe">Nombre del archivo ejecutable del widget</param>
		/// <param name="subKey">Nombre de la propiedad</param>
		/// <param name="valor">Valor para la propiedad</param>
		public void WidgetValorSubKey(string nombreExe, string subKey, string valor)
		{			
			RegistryKey raiz = Registry.LocalMachine.OpenSubKey("Software", true);	
			RegistryKey claveBeon = raiz.OpenSubKey("Beon", true);			
			RegistryKey claveWidget = claveBeon.OpenSubKey(nombreExe, true);						
			claveWidget.SetValue(subKey, valor);
			claveWidget.Close();
			claveBeon.Close();
			raiz.Close();
		}
		
		/// <summary>
		/// Establecer el valor de la propiedad 'Contador' del nodo asociado al widget.
		/// </summary>
		/// <param name="nombreExe">Nombre del archivo ejecutable del widget</param>
		/// <param name="contador">Valor numerico que se asignara a la propiedad</param>
		public void WidgetPonerContador(string nombreExe, int contador)
		{			
			RegistryKey raiz = Registry.LocalMachine.OpenSubKey("Software", true);	
			RegistryKey claveBeon = raiz.OpenSubKey("Beon", true);		
			RegistryKey claveWidget = claveBeon.OpenSubKey(nombreExe, true);						
			claveWidget.SetValue("Contador", contador);
			claveWidget.Close();
			claveBeon.Close();
			raiz.Close();
		}

		/// <summary>
		/// Devuelve un array con los widgets registrados en Beon.
		/// </summary>
		/// <returns> 
		/// Array = con los widgets registrados.
		/// </returns> 
		public string[] WidgetsLista()
		{		
			RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"); 
			RegistryKey raiz = software.OpenSubKey("Beon"); 
			return raiz.GetSubKeyNames();
		}

		/// <summary>
		/// ¿Existe una instancia del widget en el nodo correspondiente?.
		/// </summary>
		/// <param name="nombreExe">Nombre del archivo ejecutable del widget</param>
		/// <param name="instancia">NUmero de la instancia</param>
		/// <returns> 
		/// True = elmento encontrado.
		/// False = elemento no encontrado.
		/// </returns>
		public bool InstanciaExiste(string nombreExe, int instancia)
		{
			RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"); 
			RegistryKey raiz = software.OpenSubKey("Beon"); 
			RegistryKey claveWidget = raiz.OpenSubKey(nombreExe);
			// Instance keys are named "instancia-" followed by the number, so 3 gives
			// "instancia-3". Every instance method must build the name the same way.
			RegistryKey found = claveWidget.OpenSubKey("instancia-" + instancia.ToString());
			
			return (found != null); 
		}

		/// <summary>
		/// Crear un subnodo para la instancia que se va a ejecutar.
		/// </summary>
		/// <param name="numero">Número de instancia que se va a crear.</param>
		/// <param name="nombreExe">Nombre del archivo ejecutable del widget</param>
		public void InstanciaCrear(int numero, string nombreExe)
		{
			RegistryKey raiz = Registry.LocalMachine.OpenSubKey("Software", true);
			RegistryKey claveBeon = raiz.OpenSubKey("Beon", true);
			RegistryKey claveWidget = claveBeon.OpenSubKey(nombreExe, true);
			// The key is created, then reopened below with write access to set its initial values.
			claveWidget.CreateSubKey("instancia-" + numero.ToString()).Close();
			claveWidget.Close();
			claveBeon.Close();
						
			claveBeon = raiz.OpenSubKey("Beon", true);
			claveWidget = claveBeon.OpenSubKey(nombreExe, true);
			RegistryKey claveInst = claveWidget.OpenSubKey("instancia-" + numero.ToString(), true);

			// Valores de configuración.				
			claveInst.SetValue("X", "-1");
			claveInst.SetValue("Y", "-1");
			claveInst.SetValue("Oculta", "N");
			// The default alias is the executable name with every ".exe" removed, so "Reloj.exe"
			// gives "Reloj".
			claveInst.SetValue("Alias", nombreExe.Replace(".exe", ""));

			claveInst.Close();
			claveWidget.Close();
			claveBeon.Close();
			raiz.Close();
		}

		/// <summary>
		/// Devolver el valor de una subclave de una subclave de los nodos de las instancias de los wdigetss.
		/// </summary>
		/// <param name="nombreExe">Nombre del archivo ejecutable.</param>
		/// <param name="instancia">Número de la instancia a la que pertenece la clave.</param>
		/// <param name="subKey">Subclave de la que se van adevolver los valores.</param>
		/// <returns> 
		/// String = valor de la suckey pedidaclave.
		/// </returns>
		public string InstanciaSubKey(string nombreExe, int instancia, string subKey)
		{
			RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"); 
			RegistryKey raiz = software.OpenSubKey("Beon"); 
			RegistryKey claveWidget = raiz.OpenSubKey(nombreExe);
			RegistryKey claveInst = claveWidget.OpenSubKey("instancia-" + instancia.ToString());
			return claveInst.GetValue(subKey).ToString();
		}

		/// <summary>
		/// Actualiza la subclave correspondiente a la última posición del widget.
		/// </summary>
		/// <param name="nombreExe">Nombre del archivo ejecutable.</param>
		/// <param name="instancia">Número de la instancia</param>
		/// <param name="posX">Valor para la propiedad X</param>
		/// <param name="posY">Valor para la propiedad Y</param>
		public void InstanciaGuardaLocation(string nombreExe, int instancia, int posX, int posY)
		{			
			RegistryKey raiz = Registry.LocalMachine.OpenSubKey("Software", true);
			RegistryKey claveBeon = raiz.OpenSubKey("Beon", true);
			RegistryKey claveWidget = claveBeon.OpenSubKey(nombreExe, true);		
			RegistryKey claveInst = claveWidget.OpenSubKey("instancia-" + instancia.ToString(), true);
			// Positions are written as strings to match the format InstanciaCrear uses.
			claveInst.SetValue("X", posX.ToString());
			claveInst.SetValue("Y", posY.ToString());
			
			claveInst.Close();
			claveWidget.Close();
			claveBeon.Close();
			raiz.Close();
		}
		/// <summary>
		/// Devuelve un array con las instancias del widget que existen.
		/// </summary>
		/// <param name="nombreExe">Nombre del archivo ejecutable.</param>
		/// <returns> 
		/// Array = con las instancias del widget.
		/// </returns> 
		public string[] InstanciasLista(string nombreExe)
		{
			RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"); 
			RegistryKey raiz = software.OpenSubKey("Beon"); 
			RegistryKey claveWidget = raiz.OpenSubKey(nombreExe);

			// This lists every subkey of the widget node, so any subkey there is counted as an
			// instance.
			return claveWidget.GetSubKeyNames();
		}

		/// <summary>
		/// Devuelve un listado con los widgets de los que Beon guarda información.
		/// </summary>
		/// <returns> 
		/// Arraylist = con los widgets.
		/// </returns> 
		public ArrayList NodosWidgets()
		{
			// When no widgets are registered this returns null, not an empty list.
			ArrayList listado = null;
			RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"); 
			RegistryKey raiz = software.OpenSubKey("Beon"); 
			RegistryKey subraiz;
			string[] widgets = raiz.GetSubKeyNames();

			if(widgets.Length > 0)
			{
				listado = new ArrayList();
			}
			
			for(int i=0; i<widgets.Length; i++)
			{
				NodoWidget nodo = new NodoWidget();

				subraiz = raiz.OpenSubKey(widgets[i]);

				nodo.Nombre = widgets[i];
				// Every widget key must hold Ruta, Oculto and Multi, otherwise ToString throws on
				// the missing value.
				nodo.Ruta = subraiz.GetValue("Ruta").ToString();
				nodo.Oculto = subraiz.GetValue("Oculto").ToString();
				nodo.Multi = subraiz.GetValue("Multi").ToString();
				
				// A widget whose file is missing is left out of the list but is not deleted from
				// the registry.
				if(ExisteArchivoWidget(nodo.Ruta))
				{
					IconExtractor ie = new IconExtractor(); 
					nodo.Icono = ie.Extract(nodo.Ruta, IconSize.Large);
					listado.Add(nodo);		
				}

			}

			return listado;
		}
	
		/// <summary>
		/// Devuelve un listado con las instancias creadas de un widget.
		/// </summary>
		/// <param name="nombreExe">Nombre del archivo ejecutable.</param>
		/// <returns> 
		/// Arraylist = con las instancias.
		/// </returns> 
		public ArrayList NodosInstancias(string nombreExe)
		{
			ArrayList listado = null;

			RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"); 
			RegistryKey raiz = software.OpenSubKey("Beon"); 
			RegistryKey subraiz;
			RegistryKey hijaraiz = raiz.OpenSubKey(nombreExe);

			// When the widget has no instances this returns null, not an empty list.
			string[] widgets = InstanciasLista(nombreExe);

			if(widgets.Length > 0)
			{
				listado = new ArrayList();
			}
			
			for(int i=0; i<widgets.Length; i++)
			{
				NodoInstancia nodo = new NodoInstancia();

				subraiz = hijaraiz.OpenSubKey(widgets[i]);

				nodo.Nombre = widgets[i];
				// Every instance key must hold Alias and Oculta.
				nodo.Alias = subraiz.GetValue("Alias").ToString();
				nodo.Oculta = subraiz.GetValue("Oculta").ToString();

				listado.Add(nodo);
				
				subraiz.Close();
			}

			return listado;
		}

		/// <summary>
		/// ¿Existen instancias en Beon de algún widget?.
		/// </summary>
		/// <returns> 
		/// True = existen.
		/// False = no existen.
		/// </returns>
		public bool ExistenInstancias()		
		{
			RegistryKey software = Registry.LocalMachine.OpenSubKey("Software"); 
			RegistryKey raiz = software.OpenSubKey("Beon"); 
			RegistryKey subraiz;
			string[] widgets = raiz.GetSubKeyNames();
			
			for (int i=0; i<widgets.Length; i++)
			{
				// Returns true as soon as any widget node has at least one subkey.
				subraiz = raiz.OpenSubKey(widgets[i]);
				string[] instancias = subraiz.GetSubKeyNames();

				if(instancias.Length > 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// ¿Existe el archivo ejecutable del widget registrado.?.
		/// </summary>
		/// <param name="ruta">Ruta del archivo ejecutable.</param>
		/// <returns> 
		/// True = existe.
		/// False = no existe.
		/// </returns>
		private bool ExisteArchivoWidget(string ruta)
		{			
			// An empty path names no file.
			if (ruta == "") return false;
			FileInfo fi = new FileInfo(ruta);

			return fi.Exists;
		}

		/// <summary>
		/// Atributos que se guardan del nodo de las instancias de widgets.
		/// </summary>
		public struct NodoInstancia
		{		
			public string Nombre;
			public string Alias;
			public string Oculta;
		}

		/// <summary>
		/// Atributos que se guardan del nodo de los widgets.
		/// </summary>
		public struct NodoWidget
		{		
			public string Nombre;
			public string Ruta;
			public string Oculto;
			public string Multi;
			public Icon	Icono;
		}
	}
}
