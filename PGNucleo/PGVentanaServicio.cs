/*
 * Builds a form with a category list docked left and a fill panel that holds twenty hidden,
 * protected category panels for a derived form to fill. OnLoad lists the visible entries of
 * Categorias and selects the first, which shows its panel through MostrarCategoria. Refreshes go
 * through ActualizarControles, which moves to the UI thread and calls the overridable
 * OnActualizarControles. A user close only hides the form, so the same instance can be shown
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using PGNucleo.PGVentana;

namespace PGNucleo
{
    /// <summary>
    /// Window of a service: a list of categories on the left and, in _PanelFondo, the panel of the chosen one
    /// (PanelCategoria1..20, filled by the service's window).
    /// </summary>
    public partial class PGVentanaServicio : Form
    {
        protected KryptonPanel PanelCategoria1;
        protected KryptonPanel PanelCategoria2;
        protected KryptonPanel PanelCategoria3;
        protected KryptonPanel PanelCategoria4;
        protected KryptonPanel PanelCategoria5;
        protected KryptonPanel PanelCategoria6;
        protected KryptonPanel PanelCategoria7;
        protected KryptonPanel PanelCategoria8;
        protected KryptonPanel PanelCategoria9;
        protected KryptonPanel PanelCategoria10;
        protected KryptonPanel PanelCategoria11;
        protected KryptonPanel PanelCategoria12;
        protected KryptonPanel PanelCategoria13;
        protected KryptonPanel PanelCategoria14;
        protected KryptonPanel PanelCategoria15;
        protected KryptonPanel PanelCategoria16;
        protected KryptonPanel PanelCategoria17;
        protected KryptonPanel PanelCategoria18;
        protected KryptonPanel PanelCategoria19;
        protected KryptonPanel PanelCategoria20;
        protected KryptonPanel _PanelFondo;

        private readonly ListBox _ListaCategorias;

        public List<PGCategoriaVentana> Categorias { get; } = new List<PGCategoriaVentana>();

        public PGServicio Servicio { get; set; }

        public string Titulo
        {
            get { return Text; }
            set { Text = value; }
        }

        public PGVentanaServicio()
        {
            _PanelFondo = new KryptonPanel { Dock = DockStyle.Fill, Name = "_PanelFondo" };
            _ListaCategorias = new ListBox { Dock = DockStyle.Left, Width = 200, IntegralHeight = false };
            // SelectedItem is the category object itself, so the list shows each entry by its
            // ToString.
            _ListaCategorias.SelectedIndexChanged += (s, e) => MostrarCategoria(_ListaCategorias.SelectedItem as PGCategoriaVentana);
            PanelCategoria1 = new KryptonPanel { Name = "PanelCategoria1" };
            PanelCategoria2 = new KryptonPanel { Name = "PanelCategoria2" };
            PanelCategoria3 = new KryptonPanel { Name = "PanelCategoria3" };
            PanelCategoria4 = new KryptonPanel { Name = "PanelCategoria4" };
            PanelCategoria5 = new KryptonPanel { Name = "PanelCategoria5" };
            PanelCategoria6 = new KryptonPanel { Name = "PanelCategoria6" };
            PanelCategoria7 = new KryptonPanel { Name = "PanelCategoria7" };
            PanelCategoria8 = new KryptonPanel { Name = "PanelCategoria8" };
            PanelCategoria9 = new KryptonPanel { Name = "PanelCategoria9" };
            PanelCategoria10 = new KryptonPanel { Name = "PanelCategoria10" };
            PanelCategoria11 = new KryptonPanel { Name = "PanelCategoria11" };
            PanelCategoria12 = new KryptonPanel { Name = "PanelCategoria12" };
            PanelCategoria13 = new KryptonPanel { Name = "PanelCategoria13" };
            PanelCategoria14 = new KryptonPanel { Name = "PanelCategoria14" };
            PanelCategoria15 = new KryptonPanel { Name = "PanelCategoria15" };
            PanelCategoria16 = new KryptonPanel { Name = "PanelCategoria16" };
            PanelCategoria17 = new KryptonPanel { Name = "PanelCategoria17" };
            PanelCategoria18 = new KryptonPanel { Name = "PanelCategoria18" };
            PanelCategoria19 = new KryptonPanel { Name = "PanelCategoria19" };
            PanelCategoria20 = new KryptonPanel { Name = "PanelCategoria20" };
            // All twenty go into _PanelFondo docked Fill and hidden; MostrarCategoria then keeps
            // at most one visible.
            foreach (KryptonPanel panel in new[] { PanelCategoria1, PanelCategoria2, PanelCategoria3, PanelCategoria4, PanelCategoria5, PanelCategoria6, PanelCategoria7, PanelCategoria8, PanelCategoria9, PanelCategoria10, PanelCategoria11, PanelCategoria12, PanelCategoria13, PanelCategoria14, PanelCategoria15, PanelCategoria16, PanelCategoria17, PanelCategoria18, PanelCategoria19, PanelCategoria20 })
            {
                panel.Dock = DockStyle.Fill;
                panel.Visible = false;
                _PanelFondo.Controls.Add(panel);
            }
            // _PanelFondo is added before the list so that, docked last, it fills the width the
            // 200-pixel list leaves.
            Controls.Add(_PanelFondo);
            Controls.Add(_ListaCategorias);
            Size = new System.Drawing.Size(900, 600);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A title set through Titulo before loading is kept; only an empty one takes the
            // service's name.
            if (Servicio != null && string.IsNullOrEmpty(Text))
                Text = Servicio.Nombre;
            _ListaCategorias.Items.Clear();
            // Only categories visible at load are listed; changing Visible later does not update
            // the list.
            foreach (PGCategoriaVentana categoria in Categorias.Where(c => c.Visible))
                _ListaCategorias.Items.Add(categoria);
            // With no visible category nothing is selected and every panel stays hidden.
            if (_ListaCategorias.Items.Count > 0)
                _ListaCategorias.SelectedIndex = 0;
            // A service's window reads what only a started service has; starting it refreshes the window.
            if (Servicio == null || Servicio.Iniciado)
                ActualizarControles();
        }

        private void MostrarCategoria(PGCategoriaVentana categoria)
        {
            foreach (Control panel in _PanelFondo.Controls)
                panel.Visible = categoria != null && panel == categoria.Panel;
        }

        /// <summary>Refreshes the window from its service, on the window's thread.</summary>
        public void ActualizarControles()
        {
            // Before the handle exists neither BeginInvoke nor drawing is possible, so the call is
            // dropped; OnLoad refreshes the window itself when its service is started or absent.
            if (!IsHandleCreated || IsDisposed)
                return;
            if (InvokeRequired)
                BeginInvoke(new Action(ActualizarControles));
            else
                OnActualizarControles(Servicio);
        }

        /// <summary>Refreshes the window from that service (the services call it with themselves).</summary>
        public void ActualizarControles(PGServicio servicio)
        {
            // The argument is ignored: the window always refreshes from its own Servicio.
            ActualizarControles();
        }

        /// <summary>
        /// Does nothing here; an override receives Servicio, which may be null, and when reached
        /// through ActualizarControles it runs on the UI thread.
        /// </summary>
        protected virtual void OnActualizarControles(PGServicio servicio)
        {
        }

        /// <summary>Closing hides the window: it lives as long as its service.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Other close reasons, such as application exit or the owner closing, still close the
            // form.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
