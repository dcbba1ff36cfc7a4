namespace FenriRen
{
    using System.Windows.Forms;

    /// <summary>
    /// Se ejecuta al terminar una búsqueda en Google Video
    /// </summary>
    public delegate void DelegateFinBuscarGoogle(VideosGoogle.video[] resLista, VideosGoogle.Resultado result);
    /// <summary>
    /// Se ejecuta al terminar una búsqueda en YouTube
    /// </summary>
    public delegate void DelegateFinBuscarYouTube(VideosYouTube.video[] resLista, VideosYouTube.Resultado result);

    /// <summary>
    /// Navegador del reproductor de vídeo
    /// </summary>
    public class MiWebBrowser : WebBrowser
    {
    }
}
