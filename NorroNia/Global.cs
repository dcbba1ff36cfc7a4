namespace NorroNia
{
    using MetaClient;

    public class Global
    {
        public static string ClaveConexion = "DEVELOPER";
        public static string ServerAddress = "media.vendor.example";
        public static int ServerPort = 8082;
        public static ClientConex Conexion;
        public static bool HayConexion = false;
        public static string organizacionURL = "http://www.vendor.example/";
        public static string NombreAplicacion = "NorroNia";
        public static string Version = "3.0";
        //intervalo entre consultas del tiempo y espera antes de reintentar la conexión
        public static int IntervaloActualizacion = 1800000; //30 minutos
        public static int TmpReconexion = 60000; //1 minuto
        //localidad de la instancia: nombre (Alias) y código (Localizacion)
        public static string ClimaProvincia = "";
        public static string ClimaCodigo = "";
        public static Preferencias objPreferencias = null;
    }

    public delegate void ThreadDelegateContinuar();
    public delegate void ThreadDelegateError();
}
