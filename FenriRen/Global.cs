/*
 * Holds process-wide static state: the connection key, the server's address and port, the client
 * connection and whether one is up, two web links, the launcher, and the one video player that
 * result cards replace and clear.
 */
namespace FenriRen
{
    using zenriVia;
    using MetaClient;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using static FenriRen.VideosGoogle;
    using static FenriRen.VideosYouTube;

    public class Global
    {
        public static string ClaveConexion = "DEVELOPER";
        public static string ServerAddress = "media.vendor.example";
        public static int ServerPort = 8082;
        public static ClientConex Conexion;
        public static bool HayConexion = false;
        public static string logoURL = "http://www.vendor.example";
        public static string organizacionURL = "http://www.vendor.example/";
        public static Lanzador objLanzador;
        public static VideoPlayer objWidgetVideo = null;
    }
}
