using System;
using System.Drawing;
using System.Windows.Forms;

namespace quaverexCreditos
{
	/// <summary>
	/// Ventana de créditos que un widget sin licencia abre debajo de sí tras arrastrarlo; un clic
	/// la cierra.
	/// </summary>
	public class creditos : Form
	{
		/// <summary>
		/// Hay como mucho una ventana de créditos abierta; se borra al cerrarla.
		/// </summary>
		public static bool winCreditosVisible = false;

		public creditos(zenriVia.zalvaTec widget)
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Size = new Size(Math.Max(widget.Width, 160), 24);
			Location = new Point(widget.Left, widget.Bottom);
			Label texto = new Label();
			texto.Dock = DockStyle.Fill;
			texto.TextAlign = ContentAlignment.MiddleCenter;
			texto.Text = "zalvaTec - " + widget.Text;
			texto.Click += delegate { Close(); };
			Controls.Add(texto);
			FormClosed += delegate { winCreditosVisible = false; };
		}
	}
}
