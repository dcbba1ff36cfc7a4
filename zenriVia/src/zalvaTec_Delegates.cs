namespace zenriVia { public class Delegates {
	#region keywords
	/// <summary>
	/// Gets the raw message of every mouse-down and hover on the skin, before any close or area
	/// handling.
	/// </summary>
	public delegate void WidgetMouseEventHandler(System.Windows.Forms.Message m);
	/// <summary>
	/// Raised only by Cerrar, not when the form is closed another way.
	/// </summary>
	public delegate void WidgetBeforeCloseHandler();
	public delegate void WidgetBeforeLoadHandler();
    /// <summary>
    ///  Se dispara cuando el click se ha producido en una de las zonas defindas. Devuelve el nombre configurado para ese espacio.
    ///  </summary>
	public delegate void WidgetAreaClick(string nombre);
    /// <summary>
    /// Se dispara cuando el mouse está sobre una de las zonas defindas. Devuelve el nombre configurado para ese espacio.
    /// </summary>
	public delegate void WidgetAreaOver(string nombre);
    /// <summary>
    /// Se dispara cuando la ventana es arrastrada y fija su posición. devuelve las posiciones stopX y stopY donde se ha quedado el form.
    /// </summary>
    public delegate void WidgetAfterMoveLocation(int stopX,int stopY);
	/// <summary>
	/// Raised once per drag, before the controls are captured and hidden.
	/// </summary>
	public delegate void WidgetBeforeMove();
	public delegate void WidgetAfterMove();
	/// <summary>
	/// Raised for every hit-test message, which is frequent while the mouse moves.
	/// </summary>
	public delegate void WidgetMouseOver();
    /// <summary>
    /// Se dispara cuando la posición del click derecho, Devuelve las coordenadas posX y PosY del click.
    /// </summary>
    public delegate void WidgetRightClick(int posX,int posY);
	#endregion

}
}
