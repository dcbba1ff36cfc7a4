namespace jalleVo
{
    /// <summary>
    /// Se ejecuta al terminar e update
    /// </summary>
    /// <param name="ListaFicheros">Hace una lista de los ficheros actualizados</param>
    public delegate void DelegateFinUpdater(Updater.FilesToUpdate[] ListaFicheros);
    /// <summary>
    /// Se ejecutara cuando haya una notificación
    /// </summary>
    /// <param name="ID">ID de la notificación</param>
    /// <param name="Fecha">Fecha de la notificación</param>
    /// <param name="URL">URL adjuntada</param>
    public delegate void DelegateHayNotificacion(string ID, string Fecha, string URL);
    /// <summary>
    /// Se ejecuta cuando se manda la señal de Reiniciar
    /// </summary>
    public delegate void DelegateReiniciar();
    /// <summary>
    /// Se ejecuta cuando hay que cambiar el texto de BarraUpdater
    /// </summary>
    /// <param name="Sent">Tamaño a descargar</param>
    /// <param name="Total">Maximo que se Descarga</param>
    public delegate void UpdaterNotify(string Name, long Sent, long Total);
    /// <summary>
    /// Se ejecuta cuando un fichero se termina de descargar
    /// </summary>
    public delegate void UpdaterNotifyEnd(string Name, bool Status);
}
