/*
 * Builds the button bar in the constructor: Boton makes each button, adds it to the bar in
 * creation order and wires its Click to raise the matching event. While SoloLectura is true,
 * clicks raise nothing. The properties pass each button's Enabled and Visible state, and the
 * extras' Image, straight to the button, so callers adjust the bar without reaching the buttons
 * themselves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PGNucleo
{
    /// <summary>A panel with a bar of management buttons (New, Edit, Delete, Up, Down and two extras) above its content;
    /// each button raises its event with the panel as sender.</summary>
    public class PGControlPanelGestion : Panel
    {
        public delegate void Delegate_BotonPulsado(object sender);

        public event Delegate_BotonPulsado BotonNuevoPulsado, BotonEditarPulsado, BotonEliminarPulsado, BotonSubirPulsado, BotonBajarPulsado, BotonExtra1Pulsado, BotonExtra2Pulsado;

        /// <summary>
        /// Docked to the top at 30 px; the buttons flow left to right in the order Boton adds them.
        /// </summary>
        readonly FlowLayoutPanel _Barra = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30 };
        readonly Button _Nuevo, _Editar, _Eliminar, _Subir, _Bajar, _Extra1, _Extra2;

        public PGControlPanelGestion()
        {
            _Nuevo = Boton("Nuevo", () => BotonNuevoPulsado?.Invoke(this));
            _Editar = Boton("Editar", () => BotonEditarPulsado?.Invoke(this));
            _Eliminar = Boton("Eliminar", () => BotonEliminarPulsado?.Invoke(this));
            _Subir = Boton("Subir", () => BotonSubirPulsado?.Invoke(this));
            _Bajar = Boton("Bajar", () => BotonBajarPulsado?.Invoke(this));
            // The extras have empty text, so both get the Name "Boton" and show only what
            // BotonExtra1Imagen or BotonExtra2Imagen sets.
            _Extra1 = Boton("", () => BotonExtra1Pulsado?.Invoke(this));
            _Extra2 = Boton("", () => BotonExtra2Pulsado?.Invoke(this));
            Controls.Add(_Barra);
        }

        Button Boton(string texto, Action accion)
        {
            var b = new Button { Text = texto, AutoSize = true, Name = "Boton" + texto };
            // SoloLectura is read at click time, so changing it takes effect at once while the
            // buttons keep their enabled look.
            b.Click += (s, e) => { if (!SoloLectura) accion(); };
            _Barra.Controls.Add(b);
            return b;
        }

        public Image Imagen { get; set; }
        public bool SoloLectura { get; set; }
        /// <summary>
        /// Hiding a button removes it from the flow, so the buttons after it move left.
        /// </summary>
        public bool BotonNuevoEnabled { get => _Nuevo.Enabled; set => _Nuevo.Enabled = value; }
        public bool BotonNuevoVisible { get => _Nuevo.Visible; set => _Nuevo.Visible = value; }
        public bool BotonEditarEnabled { get => _Editar.Enabled; set => _Editar.Enabled = value; }
        public bool BotonEditarVisible { get => _Editar.Visible; set => _Editar.Visible = value; }
        public bool BotonEliminarEnabled { get => _Eliminar.Enabled; set => _Eliminar.Enabled = value; }
        public bool BotonEliminarVisible { get => _Eliminar.Visible; set => _Eliminar.Visible = value; }
        public bool BotonSubirEnabled { get => _Subir.Enabled; set => _Subir.Enabled = value; }
        public bool BotonSubirVisible { get => _Subir.Visible; set => _Subir.Visible = value; }
        public bool BotonBajarEnabled { get => _Bajar.Enabled; set => _Bajar.Enabled = value; }
        public bool BotonBajarVisible { get => _Bajar.Visible; set => _Bajar.Visible = value; }
        public bool BotonExtra1Enabled { get => _Extra1.Enabled; set => _Extra1.Enabled = value; }
        public bool BotonExtra1Visible { get => _Extra1.Visible; set => _Extra1.Visible = value; }
        public Image BotonExtra1Imagen { get => _Extra1.Image; set => _Extra1.Image = value; }
        public bool BotonExtra2Enabled { get => _Extra2.Enabled; set => _Extra2.Enabled = value; }
        public bool BotonExtra2Visible { get => _Extra2.Visible; set => _Extra2.Visible = value; }
        public Image BotonExtra2Imagen { get => _Extra2.Image; set => _Extra2.Image = value; }
    }
}
