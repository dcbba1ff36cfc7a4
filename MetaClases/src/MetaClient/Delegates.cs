/*
 * Declares the event signatures of the server client, all passing ids and texts as strings:
 * connection loss and receive errors, asynchronous messages, and chat events for users entering,
 * leaving, becoming available or unavailable, typing and sending. A second namespace holds the
 * handler type for a received message.
 */
namespace MetaClient
{
	public delegate void ErrorDesconexionEvent();
	public delegate void ErrorRecepcionEvent(string descripcion);
	public delegate void AsyncDesconexionEvent();
	public delegate void AsyncRecepcionEvent(string mensaje);
	public delegate void AsyncErrorRecepcionEvent(string descripcion);
	public delegate void AsyncMensajeEvent(string mensaje);
	public delegate void ChatDesconexionEvent();
	public delegate void ChatEntraUsuarioEvent(string idUsuario);
	public delegate void ChatSaleUsuarioEvent(string idUsuario);
	public delegate void ChatRecibidoMensajeEvent(string idOrigen, string mensaje);
	public delegate void ChatEscribiendoMensajeEvent(string idOrigen);
	public delegate void ChatDisponibleUsuarioEvent(string idUsuario);
	public delegate void ChatNoDisponibleUsuarioEvent(string idUsuario);
}

namespace MetaClases
{
	public delegate void RecibidoMensajeHandler(string mensaje);
}
