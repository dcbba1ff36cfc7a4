/*
 * The constructor builds a combo and a save button by hand on a flat grey bitmap. Load fills the
 * combo once from a server query and selects the saved code. The save button then writes the
 * choice to the globals and the registry, starts a fresh weather fetch on its own thread and
 * closes the window.
 */
using System;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Common;

namespace NorroNia
{
    /// <summary>
    /// Preferencias de la instancia: la localidad cuyo tiempo muestra el widget. La lista viene
    /// del servidor Meta; al guardar se anotan el código (Localizacion) y el nombre (Alias) de la
    /// instancia y el widget vuelve a pedir el tiempo. Abierta como modal queda siempre encima.
    /// </summary>
    public class Preferencias : zenriVia.zalvaTec
    {
        private bool modal;
        private Lanzador lanzador;
        private ComboBox cmbLocalidad;
        private Button btnGuardar;

        public Preferencias(bool modal, Lanzador lanzador)
        {
            this.modal = modal;
            this.lanzador = lanzador;
            Bitmap fondo = new Bitmap(200, 90, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(fondo)) { g.Clear(Color.FromArgb(230, 230, 230)); } //opaco: en Windows se ve y recibe los clics
            BackgroundImage = fondo;
            Size = fondo.Size; //MostrarPreferencias la coloca con este tamaño antes de Load

            cmbLocalidad = new ComboBox();
            cmbLocalidad.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbLocalidad.Location = new Point(10, 15);
            cmbLocalidad.Size = new Size(180, 21);
            btnGuardar = new Button();
            // Only en gives English, and every other language gets the Spanish label.
            btnGuardar.Text = lanzador.idioma == "en" ? "Save" : "Guardar";
            btnGuardar.Location = new Point(110, 50);
            btnGuardar.Size = new Size(80, 25);
            btnGuardar.Click += new EventHandler(btnGuardar_Click);
            Controls.Add(cmbLocalidad);
            Controls.Add(btnGuardar);

            this.Load += new EventHandler(Preferencias_Load);
        }

        private void Preferencias_Load(object sender, EventArgs e)
        {
            if (modal) { zalvaTec_TopMost(); }
            // A second Load finds the list already bound, so it neither queries again nor resets
            // the selection.
            if (cmbLocalidad.DataSource != null) { return; }
            DataSet ds = Global.Conexion.SQLConsulta("SELECT codigo, nombre FROM clima ORDER BY nombre");
            // With no data the combo stays empty, and the save button then does nothing because
            // SelectedValue is null.
            if (ds == null || ds.Tables.Count == 0) { return; }
            cmbLocalidad.DisplayMember = "nombre";
            cmbLocalidad.ValueMember = "codigo";
            cmbLocalidad.DataSource = ds.Tables[0];
            // An empty code means none has been saved yet, so no selection is forced.
            if (Global.ClimaCodigo != "")
                cmbLocalidad.SelectedValue = Global.ClimaCodigo;
        }

        private void btnGuardar_Click(object sender, EventArgs e)
        {
            // Without a selection nothing is saved and the window stays open.
            if (cmbLocalidad.SelectedValue == null) { return; }
            Global.ClimaCodigo = cmbLocalidad.SelectedValue.ToString();
            Global.ClimaProvincia = cmbLocalidad.Text;

            RegWidget objReg = new RegWidget();
            objReg.AddValor(lanzador.nombreExe, lanzador.instancia, "Localizacion", Global.ClimaCodigo);
            objReg.Load(lanzador.nombreExe, lanzador.instancia);
            // Alias takes the locality name shown in the combo, replacing the name the instance
            // had before.
            objReg.Alias = Global.ClimaProvincia;
            objReg.Save();

            // The fetch runs on a new thread, so the window closes without waiting for the server.
            new Thread(new ThreadStart(lanzador.ObtenerTiempo)).Start();
            Close();
        }
    }
}
