/*
 * Defines the field model and its layout. Each Campo subclass chooses the editor it creates and
 * how it shows its value, and EndInit creates editors anew, one row per visible field, starting at
 * SeparacionCabecera. Valor falls back to ValorInicial until set, and setting it pushes the value
 * into the current editor, so values can be set before or after layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace PGNucleo
{
    /// <summary>How a date field shows its value.</summary>
    public enum PGFormatoFecha { Fecha, Hora, FechaHora, FechaHoraCompleta }

    /// <summary>
    /// Form generator: shows one row (caption and editor) per field of <see cref="Configuracion"/>; the fields
    /// marked <c>EnOrigenDatos</c> read and write the property of the same name of <c>OrigenDatos.Objeto</c>.
    /// </summary>
    public partial class GestorClase : UserControl, ISupportInitialize
    {
        public class TListaConfiguracion : List<Campo> { }

        public partial class OrigenDatos_Objeto
        {
            public string ClaseOrigenString { get; set; }
            public object Objeto { get; set; }
        }

        /// <summary>One field of the form; its editor is made when the form is laid out.</summary>
        public partial class Campo
        {
            object _Valor;
            public string Nombre { get; set; }
            public string Texto { get; set; }
            public object Tag { get; set; }
            public bool EnOrigenDatos { get; set; }
            public int SeparacionVertical { get; set; }
            public bool Visible { get; set; } = true;
            public bool Obligatorio { get; set; }
            public bool SoloLectura { get; set; }
            public int Altura { get; set; } = 22;
            public object ValorInicial { get; set; }
            /// <summary>
            /// Set by EndInit: null before layout and for fields without an editor, and replaced on
            /// every layout.
            /// </summary>
            internal Control Editor;

            public virtual object Valor
            {
                // Setting Valor to null brings back ValorInicial: with ValorInicial 5, Valor =
                // null then reads 5.
                get { return _Valor ?? ValorInicial; }
                set { _Valor = value; MostrarValor(); }
            }

            /// <summary>
            /// ReadOnly is fixed when the editor is made, so a later change to SoloLectura needs a
            /// new layout.
            /// </summary>
            internal virtual Control CrearEditor() => new TextBox { ReadOnly = SoloLectura };
            internal virtual void MostrarValor() { if (Editor != null) Editor.Text = Valor?.ToString() ?? ""; }
        }

        public partial class CampoRotulo : Campo
        {
            /// <summary>
            /// No editor: EndInit shows only the caption, in a 22 px row.
            /// </summary>
            internal override Control CrearEditor() => null;
        }

        public class CampoSaltoColumna : Campo
        {
            public int? PorcentajeAncho { get; set; }
            internal override Control CrearEditor() => null;
        }

        public partial class CampoTexto : Campo
        {
            public char SeparadorMAC { get; set; }
        }

        public partial class CampoNumero : CampoTexto
        {
            public decimal? Maximo { get; set; }
            public decimal? Minimo { get; set; }
        }

        public class CampoFecha : Campo
        {
            public PGFormatoFecha FormatoDateTime { get; set; }
            internal override void MostrarValor()
            {
                // Values that are not a DateTime, such as imported strings, leave the text
                // unchanged; FechaHora and FechaHoraCompleta both use the default ToString.
                if (Editor != null && Valor is DateTime f)
                    Editor.Text = FormatoDateTime == PGFormatoFecha.Fecha ? f.ToShortDateString() : FormatoDateTime == PGFormatoFecha.Hora ? f.ToLongTimeString() : f.ToString();
            }
        }

        public partial class CampoCheck : Campo
        {
            internal override Control CrearEditor() => new CheckBox { Enabled = !SoloLectura };
            /// <summary>
            /// Anything but a true bool shows unchecked, including the string "True".
            /// </summary>
            internal override void MostrarValor() { if (Editor is CheckBox c) c.Checked = Valor is bool b && b; }
        }

        public partial class CampoCombo : Campo
        {
            object _DataSource;
            /// <summary>
            /// Members are set before DataSource on a live combo, so the new binding uses them.
            /// </summary>
            public object DataSource { get { return _DataSource; } set { _DataSource = value; if (Editor is ComboBox c) { c.DisplayMember = DisplayMember; c.ValueMember = ValueMember; c.DataSource = value; } } }
            public string DisplayMember { get; set; }
            public string ValueMember { get; set; }
            internal override Control CrearEditor() => new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = DisplayMember, ValueMember = ValueMember, DataSource = DataSource };
            internal override void MostrarValor()
            {
                // Without a bound list and a ValueMember the selection is left as it is.
                if (!(Editor is ComboBox c) || c.DataSource == null || string.IsNullOrEmpty(ValueMember)) return;
                c.DisplayMember = DisplayMember;
                c.ValueMember = ValueMember;
                c.SelectedValue = Valor;
            }
        }

        public class CampoBoton : Campo
        {
            public delegate void BotonPulsado_Delegate(object sender, CampoBoton campo, EventArgs e);
            public event BotonPulsado_Delegate Click;
            public bool CentrarTexto { get; set; }
            public bool MostrarEtiqueta { get; set; } = true;
            string _TextoBoton;
            public string TextoBoton { get { return _TextoBoton; } set { _TextoBoton = value; if (Editor != null) Editor.Text = value; } }
            internal override Control CrearEditor()
            {
                // The button shows TextoBoton; MostrarValor does nothing, so Valor never appears
                // on it.
                Button b = new Button { Text = TextoBoton, Height = Altura, TextAlign = CentrarTexto ? System.Drawing.ContentAlignment.MiddleCenter : System.Drawing.ContentAlignment.MiddleLeft };
                b.Click += (s, e) => Click?.Invoke(this, this, e);
                return b;
            }
            internal override void MostrarValor() { }
        }

        public TListaConfiguracion Configuracion { get; } = new TListaConfiguracion();
        public OrigenDatos_Objeto OrigenDatos { get; set; }
        public System.Drawing.Image ImagenCabecera { get; set; }
        public bool MostrarCabecera { get; set; }
        public bool MostrarColumnaChecks { get; set; }
        public int SeparacionCabecera { get; set; }
        public int SeparacionVertical { get; set; }
        public bool SoloLectura { get; set; }

        public Campo CampoNombre(string nombre) => Configuracion.FirstOrDefault(x => x.Nombre == nombre);

        /// <summary>
        /// BeginInit does nothing; EndInit does all the work.
        /// </summary>
        public void BeginInit() { }

        /// <summary>Lays out a caption and an editor per visible field, top to bottom.</summary>
        public void EndInit()
        {
            // All earlier labels and editors are removed, and any Editor reference held from an
            // earlier layout goes stale.
            Controls.Clear();
            int y = SeparacionCabecera;
            foreach (Campo c in Configuracion.Where(x => x.Visible))
            {
                // Caption at x 3, 120 px wide; the editor starts at x 126 and is 200 px wide.
                Controls.Add(new Label { Text = c.Texto ?? c.Nombre, Left = 3, Top = y, Width = 120 });
                c.Editor = c.CrearEditor();
                if (c.Editor != null)
                {
                    c.Editor.SetBounds(126, y, 200, c.Editor.Height);
                    Controls.Add(c.Editor);
                    // The change handler is already attached by OnControlAdded, so showing the
                    // value can raise ValorCambiado during layout.
                    c.MostrarValor();
                }
                // Rows are at least 22 px: a 30 px editor with SeparacionVertical 5 moves y by 35,
                // and a caption-only row with 0 moves it by 22.
                y += Math.Max(c.Editor?.Height ?? 22, 22) + c.SeparacionVertical;
            }
        }
    }
}
