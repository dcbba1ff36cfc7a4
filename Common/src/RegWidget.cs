using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;
using Microsoft.Win32;

namespace Common
{
    /// <summary>
    /// Esta clase implementa un registry viewer de aplicaciones/widgets
    /// La estructura es la siguiente:
    /// LM.Software\ZalvaTecs\widget1.exe\instancias etc
    /// </summary>
    public class RegWidget
    {
        /// <summary>
        /// Defaults describe a widget not yet saved or loaded: no instance selected (-1) and no
        /// stored position (-1, -1).
        /// </summary>
        bool varMulti = false;
        bool varOculto = false;
        int varContador = 0;

        int varX = -1;
        int varY = -1;
        string varNombre = "";
        string varAlias = "";
        string varRutaExe = "";
        int varInstancia = -1;

        /// <summary>
        /// coordenada de columna
        /// </summary>
        public int X
        {
            get { return varX; }
            set { varX = value; }
        }
        /// <summary>
        /// coordenada de fila
        /// </summary>
        public int Y
        {
            get { return varY; }
            set { varY = value; }
        }
        /// <summary>
        /// Nombre del widget(no ruta)
        /// </summary>
        public string Nombre
        {
            get { return varNombre; }
            set { varNombre = value; }
        }
        /// <summary>
        /// Ruta del ejecutable del widget
        /// </summary>
        public string RutaExe
        {
            get { return varRutaExe; }
            set { varRutaExe = value; }
        }
        /// <summary>
        /// Alias es el nombre que puede tener el widget, Ejemplo: Nombre:"Reloj.exe" Ruta:"c:\Quaverex4\widgets\Reloj.exe" Alias(nombre mostrado en pagina):"Reloj Analógico"
        /// </summary>
        public string Alias
        {
            get { return varAlias; }
            set { varAlias = value; }
        }
        /// <summary>
        /// Definición de si un widget es multi o no(multi es que tiene varias instancias del mismo ejcutable)
        /// </summary>
        public bool MultiInstancia
        {
            get { return varMulti; }
            set { varMulti = value; }
        }
        /// <summary>
        /// Definicion de si esta oculto (con estado true) en la ultima vez que se lanzo el panel principal de widgets
        /// </summary>
        public bool Oculta
        {
            get { return varOculto; }
            set { varOculto = value; }
        }
        /// <summary>
        /// Si es multi este campo sera 1 al 999 para poder seleccionar la instancia(si no multi el valor es -1)
        /// </summary>
        public int Instancia
        {
            get { return varInstancia; }
        }
        /// <summary>
        /// El contador de ejemplares creados por widget + el ejemplar borrado en último lugar
        /// </summary>
        public int Contador
        {
            get { return varContador; }
        }
        /// <summary>
        /// Muestra el icono del widget(la extensión del .exe debe ser .exe y el icono se muestra tanto si dentro del .exe hay uno como si no)
        /// </summary>
        public Icon Icono
        {
            // Returns null when RutaExe names no existing file, so callers must check before
            // drawing.
            get
            {
                Icon i = null;
                if (ExisteArchivoWidget(this.RutaExe))
                {
                    IconExtractor extractor = new IconExtractor();
                    i = extractor.Extract(this.RutaExe, IconSize.Large);
                }
                return i;
            }
        }
        /// <summary>
        /// Almacena la variable de sesión de si el usuario ha cerrado el panel de control poniéndolo a "S"(y "N" si no es así)
        /// </summary>
        public static bool CerradosPorUsuario
        {
            get 
            {
                // Reads as false both when the root key is missing and when the stored value is
                // anything other than "S".
                return BeonExiste() &&  BeonGetSubKey("CierreUsuario") == "S";
            }
            set
            {
                // Writes are dropped silently until the root key exists; Save creates it on first
                // use.
                if (BeonExiste())
                {
                    if (value)
                    {
                        BeonSetSubKey("CierreUsuario", "S");
                    }
                    else
                        BeonSetSubKey("CierreUsuario", "N");
                }
            }
        }
        /// <summary>
        /// Guarda los datos en la clase (la ruta del exe y el Nombre ha de existir) .
        /// Con widget y instancia ya creados para Save deberás poner las siguientes propiedades:
        /// X=valor,Y=valor,MultiInstancia=true o false,Oculta=true o false,Nombre.exe(propiedad de la clase)
        /// </summary>
        public void Save()
        {
            // Without a name there is no registry key to address, so nothing is written.
            if (this.Nombre == "")
                return;
            //buscamos ruta y si no existe busca exe en carpeta actual(si salimos sin ruta es que no existe
            //el exe en la carpeta actual)
            if (this.RutaExe == "")
            {
                // When no path was given, the widget exe is assumed to sit beside this assembly,
                // e.g. "C:\app\Common.dll" with Nombre "Reloj.exe" becomes "C:\app\Reloj.exe".
                string path = Assembly.GetExecutingAssembly().Location;
                string[] newPath = path.Split('\\');
                newPath[newPath.Length - 1] = this.Nombre;
                path = String.Join("\\", newPath);
                FileInfo fileInfo = new FileInfo(path);
                // Returns without writing anything if that sibling file is missing, so a widget is
                // only registered with an existing exe.
                if (!fileInfo.Exists)
                    return;
                this.RutaExe = path;
            }

            // Every later helper opens the root key without a null check, so it must exist before
            // the widget key is touched.
            if (!BeonExiste())
                BeonCrear();
            //creamos el widget si no existe en el registry
            if (!WidgetExiste(this.Nombre))
            {
                // A new widget always gets instance 0 with default values; the X, Y and Alias set
                // on this object are not written on this call.
                WidgetCrear();
                InstanciaCrear(0, this.Nombre);
            }
            else
            {
                //ponemos el estado de si es multi o no
                this.MultiInstancia = (WidgetGetSubKey(Nombre, "Multi") == "S");
                if (this.MultiInstancia)
                {
                    //si es una instancia a -1 grabamos una nueva instancia
                    if (this.Instancia == -1)
                    {
                        // The counter only grows, so numbers of deleted instances are not reused;
                        // e.g. Contador 3 creates "instancia-4" and stores 4.
                        int contador = Convert.ToInt32(WidgetGetSubKey(Nombre, "Contador"));
                        contador++;
                        InstanciaCrear(contador, Nombre);
                        WidgetPonerContador(Nombre, contador);
                        varContador = contador;
                    }
                    else
                    {
                        //la instancia si existe la machacamos o grabamos de vuelta sus nuevos datos
                        if (InstanciaExiste(Nombre, this.Instancia))
                        {
                            InstanciaSetSubKey(Nombre, this.Instancia, "X", this.X.ToString());
                            InstanciaSetSubKey(Nombre, this.Instancia, "Y", this.Y.ToString());
                            if(Oculta)
                                InstanciaSetSubKey(Nombre, this.Instancia, "Oculta", "S");
                            else
                                InstanciaSetSubKey(Nombre, this.Instancia, "Oculta", "N");
                            // An empty Alias keeps the stored alias instead of clearing it.
                            if(this.Alias!="")
                                InstanciaSetSubKey(Nombre, this.Instancia, "Alias", Alias);
                        }
                    }
                }
                else
                {
                    //actualizamos el valor de x e y(la instancia tipo 0 es la normal
                    InstanciaSetSubKey(Nombre, 0, "X", this.X.ToString());
                    InstanciaSetSubKey(Nombre, 0, "Y", this.Y.ToString());
                    if (Oculta)
                        InstanciaSetSubKey(Nombre, 0, "Oculta", "S");
                    else
                        InstanciaSetSubKey(Nombre, 0, "Oculta", "N");
                    if (this.Alias != "")
                        InstanciaSetSubKey(Nombre, 0, "Alias", Alias);
                }
            }
        }

        /// <summary>
        /// Propiedad Nombre de la clase RegWidget
        /// </summary>
        /// <returns>Nos retorna true si existe Widget y false si no</returns>    
        public bool Existe()
        {
            if (this.Nombre == "")
                return false;
            return WidgetExiste(this.Nombre);
        }

        /// <summary>
        /// Also sets Nombre, so later calls on this object act on that widget.
        /// </summary>
        public bool Existe(string widNombre)
        {
            this.Nombre = widNombre;
            return Existe();
        }
        /// <summary>
        /// Carga en RegWidget el Widget solicitado ya existente y su instancia indicada por el parámetro instancia o
        /// nos carga la instancia principal del widget(la normal no multi)
        /// </summary>
        /// <param name="widNombre">Nombre del widget (no ruta completa)</param>
        /// <param name="instancia">Numero de instancia a cargar</param>
        public void Load(string widNombre, int instancia)
        {
            //cargamos nada si no existe y seguimos con la creacion si no existe
            if (!WidgetExiste(widNombre))
                return;
            //si existe la clave widget correspondiente y la de la instancia
            if (!InstanciaExiste(widNombre, instancia))
                return;
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software");
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0");
            RegistryKey hkWidget = hksm.OpenSubKey(widNombre);
            
            Nombre = widNombre;
            varInstancia = instancia;
            // Assumes Ruta, Contador, Multi, X, Y, Oculta and Alias were all written at creation;
            // a missing value throws here.
            RutaExe = hkWidget.GetValue("Ruta").ToString();
            varContador = Convert.ToInt32(hkWidget.GetValue("Contador").ToString());
            MultiInstancia = (hkWidget.GetValue("Multi").ToString() == "S");
            RegistryKey hkInstancia = hkWidget.OpenSubKey("instancia-" + instancia.ToString());
            X = Convert.ToInt32(hkInstancia.GetValue("X").ToString());
            Y = Convert.ToInt32(hkInstancia.GetValue("Y").ToString());
            Oculta = (hkInstancia.GetValue("Oculta").ToString() == "S");
            Alias = (hkInstancia.GetValue("Alias").ToString());
        }
        /// <summary>
        /// Borra todos los datos del widget indicado en el registro
        /// </summary>
        public void Delete(string widNombre)
        {
            if (WidgetExiste(widNombre))
                WidgetBorrar(widNombre);
        }
        /// <summary>
        /// Borra todos los datos de esa instancia
        /// </summary>
        /// <param name="widNombre">Nombre del widget</param>
        /// <param name="instancia">Número de instancia a borrar</param>
        public void Delete(string widNombre, int instancia)
        {
            // Instance 0 is the base entry and is never deleted here; delete the whole widget
            // instead.
            if (instancia == 0)
                return;
            if(WidgetExiste(widNombre))
                if(InstanciaExiste(widNombre,instancia))
                    InstanciaBorrar(widNombre, instancia);
        }
        /// <summary>
        /// Guarda un par variable/valor en el Widget/instancia indicado
        /// </summary>
        /// <param name="widNombre">Nombre dle widget(es su ejecutable)</param>
        /// <param name="instancia">número de la instancia a añadir variable</param>
        /// <param name="variable">Nombre de la variable a añadir</param>
        /// <param name="valor">el valor de la variable a añadir</param>
        public void AddValor(string widNombre, int instancia, string variable, string valor)
        {
            if(WidgetExiste(widNombre))
                if(InstanciaExiste(widNombre,instancia))
                {
                    RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software",true);
                    RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
                    RegistryKey hkWidget = hksm.OpenSubKey(widNombre,true);
                    RegistryKey hkInstancia = hkWidget.OpenSubKey("instancia-" + instancia.ToString(),true);

                    hkInstancia.SetValue(variable, valor);

                    hkInstancia.Close();
                    hkWidget.Close();
                    hksm.Close();
                    hklm.Close();
                }
        }
        /// <summary>
        /// Nos retorna el valor de la variable indicada
        /// </summary>
        /// <param name="widNombre">Nombre del widget (con extension)</param>
        /// <param name="instancia">numero de la instancia del cual queremos la variable</param>
        /// <param name="variable">Nombre de la variable</param>
        /// <returns>valor de la variable(en formato string)</returns>
        public string GetValor(string widNombre, int instancia, string variable)
        {
            string valor = "";
            if(WidgetExiste(widNombre))
                if(InstanciaExiste(widNombre,instancia))
                    try
                    {
                        // A missing value throws inside the helper and is returned as an empty
                        // string.
                        valor= InstanciaGetSubKey(widNombre, instancia, variable);
                    }
                    catch{}
            return valor;
        }

        /// <summary>
        /// Elimina la variable del widget e instancia indicado
        /// </summary>
        /// <param name="widNombre">nombre del widget</param>
        /// <param name="instancia">numero de instancia donde se ha de quitar la variable</param>
        /// <param name="variable">nombre de la variable</param>
        public void DelValor(string widNombre, int instancia, string variable)
        {
            if (WidgetExiste(widNombre))
                if (InstanciaExiste(widNombre, instancia))
                {
                    RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
                    RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
                    RegistryKey hkWidget = hksm.OpenSubKey(widNombre, true);
                    RegistryKey hkInstancia = hkWidget.OpenSubKey("instancia-" + instancia.ToString(), true);

                    // Passing false makes removal of an absent value a no-op instead of an error.
                    hkInstancia.DeleteValue(variable, false);

                    hkInstancia.Close();
                    hkWidget.Close();
                    hksm.Close();
                    hklm.Close();
                }
        }
        /// <summary>
        /// Nos retorna la lista de widget existentes en el registry
        /// </summary>
        /// <returns>Array de strings con los nombres tal cual de los widgets</returns>
        public string[] ListaWidgets()
        {
            // Returns null, not an empty array, when the root key is missing.
            string[] lis = null;
            try
            {
                RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software");
                RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0");
                lis = hksm.GetSubKeyNames();
            }
            catch
            {
                return lis;
            }
            return lis;
        }
        /// <summary>
        /// Nos retorna un array de las instancias existentes del widget indicado
        /// </summary>
        public int[] ListaInstancias(string widNombre)
        {
            // Returns null when the widget is unknown.
            int[] lis = null;
            if (!WidgetExiste(widNombre))
                return lis;
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software");
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0");
            RegistryKey hkWid = hksm.OpenSubKey(widNombre);
            string[] lisSt = hkWid.GetSubKeyNames();
            lis = new int[lisSt.Length];
            for (int i = 0; i < lisSt.Length; i++)
            {
                // Subkeys are named "instancia-N", e.g. "instancia-12" gives 12; any other subkey
                // name under the widget would break the parse.
                string[] vect = lisSt[i].Split('-');
                lis[i] = Convert.ToInt32(vect[1]);
            }
            return lis;
        }


        #region TrucosZalvaTecs

        /// <summary>
        /// Opens Software for writing, so this check needs write access to HKLM as well.
        /// </summary>
        public static bool BeonExiste()
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0");
            return (hksm != null);
        }
        public static void BeonCrear()
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.CreateSubKey("ZalvaTecs-3.0");
            // Initial values for the session flag and language on a fresh install.
            hksm.SetValue("CierreUsuario", "N");
            hksm.SetValue("Lang", "es");
            hksm.Close();
            hklm.Close();
        }
        public static string BeonGetSubKey(string subKey)
        {
            string valor="";
            try
            {
                RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software");
                RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0");

                // A missing value throws on ToString and is turned into an empty string by the
                // catch.
                valor = hksm.GetValue(subKey).ToString();
            }
            catch{}
            return valor;
        }
        public static void BeonSetSubKey(string subKey,string valor)
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0",true);

            hksm.SetValue(subKey, valor);
            
            hksm.Close();
            hklm.Close();
        }

        private bool WidgetExiste(string nombreExe)
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software");
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0");
            // Assumes the root key exists; called before BeonCrear it throws.
            RegistryKey hkNomExe = hksm.OpenSubKey(nombreExe);
            hksm.Close();
            hklm.Close();
            if (hkNomExe != null) hkNomExe.Close();
            return (hkNomExe != null);
        }
        private void WidgetCrear()
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
            if (!WidgetExiste(this.Nombre))
            {
                hksm.CreateSubKey(this.Nombre).Close();
                RegistryKey hkNomExe = hksm.OpenSubKey(Nombre, true);
                // Ruta stores RutaExe as set by Save.
                hkNomExe.SetValue("Ruta", RutaExe);
                // Stored as a registry number while other fields are strings; readers convert with
                // Convert.ToInt32.
                hkNomExe.SetValue("Contador", 0);
                if(MultiInstancia)
                    hkNomExe.SetValue("Multi", "S");
                else
                    hkNomExe.SetValue("Multi", "N");
                hkNomExe.Close();
            }
            hksm.Close();
            hklm.Close();
        }
        private void WidgetBorrar(string nombreExe)
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
            RegistryKey hkNomExe = hksm.OpenSubKey(nombreExe, true);
            if (hkNomExe != null)
            {
                string[] lisSub = hkNomExe.GetSubKeyNames();
                // Registry keys with subkeys cannot be deleted directly, so instance keys are
                // removed first.
                for (int i = 0; i < lisSub.Length; i++)
                    hkNomExe.DeleteSubKey(lisSub[i]);
                hkNomExe.Close();
                hksm.DeleteSubKey(nombreExe);
            }
            hksm.Close();
            hklm.Close();
        }
        private string WidgetGetSubKey(string nombreExe, string subKey)
        {
            string valor = "";
            try
            {
                RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software");
                RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0");
                RegistryKey hkNomExe = hksm.OpenSubKey(nombreExe);

                valor = hkNomExe.GetValue(subKey).ToString();
                hkNomExe.Close();
            }
            catch
            {
                // An unknown widget or value yields an empty string.
                return valor;
            }
            return valor;
        }
        private void WidgetSetSubKey(string nombreExe, string subKey, string valor)
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
            RegistryKey hkNomExe = hksm.OpenSubKey(nombreExe, true);
            hkNomExe.SetValue(subKey, valor);
            hkNomExe.Close();
            hksm.Close();
            hklm.Close();
        }
        private void WidgetPonerContador(string nombreExe, int contador)
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
            RegistryKey hkNomExe = hksm.OpenSubKey(nombreExe, true);
            hkNomExe.SetValue("Contador", contador);
            hkNomExe.Close();
            hksm.Close();
            hklm.Close();
        }
        public bool InstanciaExiste(string nombreExe, int instancia)
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software");
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0");
            RegistryKey hkNomExe = hksm.OpenSubKey(nombreExe);

            RegistryKey hkInstancia = hkNomExe.OpenSubKey("instancia-" + instancia.ToString());
            hkNomExe.Close();
            hksm.Close();
            hklm.Close();
            if (hkInstancia != null) hkInstancia.Close();
            return (hkInstancia != null);
        }
        private void InstanciaCrear(int numero, string nombreExe)
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
            RegistryKey hkNomExe = hksm.OpenSubKey(nombreExe, true);
            // The key is opened again after creation before values are written to it.
            hkNomExe.CreateSubKey("instancia-" + numero.ToString()).Close();
            hkNomExe.Close();
            hksm.Close();

            //debemos pedir de nuevo para que se actualice (asi funciona)
            hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
            hkNomExe = hksm.OpenSubKey(nombreExe, true);
            RegistryKey hkInstancia = hkNomExe.OpenSubKey("instancia-" + numero.ToString(), true);
            hkInstancia.SetValue("X", "-1");
            hkInstancia.SetValue("Y", "-1");
            if(Oculta)
                hkInstancia.SetValue("Oculta", "S");
            else
                hkInstancia.SetValue("Oculta", "N");
            // The default alias is the exe name without ".exe", e.g. "Reloj.exe" becomes "Reloj".
            hkInstancia.SetValue("Alias", nombreExe.Replace(".exe",""));
            // Leaves this object pointing at the instance just created.
            varInstancia = numero;
            hkInstancia.Close();

            hkNomExe.Close();
            hksm.Close();
            hklm.Close();

        }
        private void InstanciaBorrar(string nombreExe, int instancia)
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
            RegistryKey hkNomExe = hksm.OpenSubKey(nombreExe, true);

            hkNomExe.DeleteSubKey("instancia-" + instancia.ToString(),false);
            hkNomExe.Close();

            hksm.Close();
            hklm.Close();
        }
        private string InstanciaGetSubKey(string nombreExe, int instancia, string subKey)
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software");
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0");
            RegistryKey hkNomExe = hksm.OpenSubKey(nombreExe);
            RegistryKey hkInstancia = hkNomExe.OpenSubKey("instancia-" + instancia.ToString());

            // Throws when the value is missing; GetValor catches that.
            return hkInstancia.GetValue(subKey).ToString();
        }
        private void InstanciaSetSubKey(string nombreExe, int instancia, string subKey, string valor)
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
            RegistryKey hkNomExe = hksm.OpenSubKey(nombreExe, true);
            RegistryKey hkInstancia = hkNomExe.OpenSubKey("instancia-" + instancia.ToString(), true);
            hkInstancia.SetValue(subKey, valor);
            hkInstancia.Close();
            hkNomExe.Close();
            hksm.Close();
            hklm.Close();
        }
        //guardamos las coordenadas de esa instancia
        private void InstanciaGuardaLocation(string nombreExe, int instancia, int posX, int posY)
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
            RegistryKey hkNomExe = hksm.OpenSubKey(nombreExe, true);
            RegistryKey hkInstancia = hkNomExe.OpenSubKey("instancia-" + instancia.ToString(), true);
            hkInstancia.SetValue("X", posX.ToString());
            hkInstancia.SetValue("Y", posY.ToString());
            hkInstancia.Close();
            hkNomExe.Close();
            hksm.Close();
            hklm.Close();
        }
        private bool ExisteArchivoWidget(string ruta)
        {
            // An empty path names no file.
            if (ruta == "") return false;
            FileInfo fileInfo = new FileInfo(ruta);
            return fileInfo.Exists;
        }
        /// <summary>
        /// Chequea si la ruta indicada existe(anterior a este método el exe se buscaba en la ruta
        /// del programa afectado
        /// </summary>
        /// <param name="nombreExe">Nombre del widget </param>
        public bool RutaExiste(string nombreExe)
        {
            // Same sibling-of-this-assembly lookup as Save.
            string path = Assembly.GetExecutingAssembly().Location;
            string[] newPath = path.Split('\\');
            newPath[newPath.Length - 1] = nombreExe;
            path = String.Join("\\", newPath);
            FileInfo fileInfo = new FileInfo(path);
            return fileInfo.Exists;
        }
        /// <summary>
        /// Borra los widget que no existen en el registry
        /// </summary>
        public void RestaurarRegistro()
        {
            RegistryKey hklm = Registry.LocalMachine.OpenSubKey("Software", true);
            RegistryKey hksm = hklm.OpenSubKey("ZalvaTecs-3.0", true);
            string[] vectorWidget = hksm.GetSubKeyNames();
            for (int i = 0; i < vectorWidget.Length; i++)
            {
                // A missing Ruta value gives an empty string; that path does not exist as a file,
                // so the entry is deleted.
                string rutaWid=WidgetGetSubKey(vectorWidget[i], "Ruta");
                if (!ExisteArchivoWidget(rutaWid))
                    WidgetBorrar(vectorWidget[i]);
            }
            hksm.Close();
            hklm.Close();
        }

        #endregion
    }
}
