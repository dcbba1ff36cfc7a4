using System;
using System.Collections;
using System.Drawing;
using Common;
using zenriVia;

namespace jalleVo
{
	/// <summary>
	/// Menú de widgets que abre el icono del sistema: muestra cada instancia registrada (icono y
	/// alias) con un área de click. Una instancia oculta se hace visible y se lanza; una visible
	/// se pone en primer plano. No se cierra: se oculta para que AbrirMenu la vuelva a mostrar.
	/// </summary>
	public class CristalMenu : zalvaTec
	{
		/// <summary>
		/// Fondo limpio del menú (según idioma); cada dibujo parte de una copia.
		/// </summary>
		public Bitmap auxFondo;

		private Loader cargador;
		private ArrayList instancias = new ArrayList();
		/// <summary>
		/// Widgets (en minúsculas: el registro no distingue mayúsculas) cuyos clicks no se atienden.
		/// </summary>
		private ArrayList bloqueados = new ArrayList();
		private const int Columnas = 4;
		private const int AnchoCelda = 90;
		private const int AltoCelda = 70;
		private const int MargenX = 20;
		private const int MargenY = 40;

		public CristalMenu(Loader cargador)
		{
			this.cargador = cargador;
			auxFondo = new Bitmap(typeof(Loader), Global.Idioma == "en" ? "mimages.win_lienzo_eng.png" : "mimages.win_lienzo.png");
			// Un rectángulo de cierre fuera del fondo: el menú nunca se cierra, se oculta con su área.
			CerrarX1 = -1; CerrarY1 = -1; CerrarX2 = -1; CerrarY2 = -1;
			zalvaTec_AreaClick += new Delegates.WidgetAreaClick(CristalMenu_AreaClick);
			CargarWidgets();
			BackgroundImage = Dibujar();
		}

		/// <summary>
		/// Lee del registro los widgets y sus instancias, y pone un área de click a cada una.
		/// </summary>
		public void CargarWidgets()
		{
			foreach (string area in instancias)
				zalvaTec_RemoveAreaClick(area);
			instancias.Clear();
			RegWidget reg = new RegWidget();
			string[] widgets = reg.ListaWidgets();
			if (widgets != null)
				foreach (string widget in widgets)
					foreach (int instancia in reg.ListaInstancias(widget))
						instancias.Add(widget + "*" + instancia);
			for (int i = 0; i < instancias.Count; i++)
			{
				Point p = Celda(i);
				zalvaTec_AddAreaClick((string)instancias[i], p.X, p.Y, p.X + AnchoCelda, p.Y + AltoCelda);
			}
			zalvaTec_RemoveAreaClick("ocultar");
			zalvaTec_AddAreaClick("ocultar", auxFondo.Width - 24, 0, auxFondo.Width, 24);
		}

		/// <summary>
		/// Dibuja las instancias sobre una copia de auxFondo y la pone de fondo.
		/// </summary>
		public void DibujarWidgets()
		{
			zalvaTec_CambiarFondo(Dibujar());
		}

		public void BloquearClicksWidget(string nombreExe)
		{
			if (!bloqueados.Contains(nombreExe.ToLower()))
				bloqueados.Add(nombreExe.ToLower());
		}

		public void DesbloquearClickWidget(string nombreExe)
		{
			bloqueados.Remove(nombreExe.ToLower());
		}

		private Point Celda(int i)
		{
			return new Point(MargenX + (i % Columnas) * AnchoCelda, MargenY + (i / Columnas) * AltoCelda);
		}

		private Bitmap Dibujar()
		{
			Bitmap fondo = (Bitmap)auxFondo.Clone();
			Dibuja d = new Dibuja();
			d.Tamano = 8;
			RegWidget reg = new RegWidget();
			for (int i = 0; i < instancias.Count; i++)
			{
				string[] trozos = ((string)instancias[i]).Split('*');
				reg.Load(trozos[0], Convert.ToInt32(trozos[1]));
				Point p = Celda(i);
				Icon icono = reg.Icono;
				if (icono != null)
					d.PonImagen(fondo, icono.ToBitmap(), p.X + (AnchoCelda - 32) / 2, p.Y);
				d.Posicionar(p.X + 4, p.Y + 40);
				d.PonTexto(fondo, reg.Alias);
			}
			return fondo;
		}

		private void CristalMenu_AreaClick(string nombre)
		{
			if (nombre == "ocultar")
			{
				zalvaTec_Visible(false);
				return;
			}
			string[] trozos = nombre.Split('*');
			if (bloqueados.Contains(trozos[0].ToLower()))
				return;
			int instancia = Convert.ToInt32(trozos[1]);
			RegWidget reg = new RegWidget();
			reg.Load(trozos[0], instancia);
			if (reg.Oculta)
			{
				reg.Oculta = false;
				reg.Save();
				cargador.LanzarInstancia(trozos[0], instancia);
			}
			else
				cargador.MensajePrimerplano(trozos[0], instancia);
		}
	}
}
