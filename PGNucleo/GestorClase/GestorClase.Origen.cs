/*
 * Connects GestorClase to its bound object by reflection. Setting Objeto copies each EnOrigenDatos
 * property into its field, RegenerarConfiguracionDefecto builds one field per writable property,
 * and LeerDatosDeControles converts editor values back into each property's type. EndInit adds new
 * editors as child controls, and OnControlAdded hooks their change events to raise ValorCambiado
 * and the field's OnValorCambiado. The field classes' convenience constructors set Texto, Nombre,
 * EnOrigenDatos and a description kept in Tag.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PGNucleo
{
    /// <summary>The form bound to an object: fields made from its properties, values read back from the editors, and
    /// ValorCambiado raised when the user changes a field.</summary>
    public partial class GestorClase
    {
        public delegate void Delegate_ValorCambiado(object sender, Campo campo, EventArgs e);

        public event Delegate_ValorCambiado ValorCambiado;

        /// <summary>While true the form is not laid out again (set around bulk changes of Configuracion).</summary>
        public bool SuspenderRepintado { get; set; }

        /// <summary>The object whose properties the fields marked EnOrigenDatos show and write.</summary>
        public object Objeto
        {
            get { return OrigenDatos?.Objeto; }
            set
            {
                // Only the first assignment creates the source and records ClaseOrigenString;
                // later ones just swap the object, so that name keeps the first object's type.
                if (OrigenDatos == null) OrigenDatos = new OrigenDatos_Objeto(value);
                else OrigenDatos.Objeto = value;
                // Fields are matched to properties by Nombre; a null object or a missing property
                // sets Valor to null, and the Valor setter refreshes any existing editor.
                foreach (Campo c in Configuracion.Where(x => x.EnOrigenDatos))
                    c.Valor = value?.GetType().GetProperty(c.Nombre)?.GetValue(value);
            }
        }

        public partial class OrigenDatos_Objeto
        {
            public OrigenDatos_Objeto() { }

            public OrigenDatos_Objeto(object objeto)
            {
                Objeto = objeto;
                ClaseOrigenString = objeto?.GetType().FullName;
            }
        }

        /// <summary>One field per public read-write property of the bound object (bool: check, enum: combo, else text).</summary>
        public void RegenerarConfiguracionDefecto()
        {
            // Removes every field, including hand-made ones; with no bound object the list stays
            // empty and no layout is done.
            Configuracion.Clear();
            object o = OrigenDatos?.Objeto;
            if (o == null) return;
            // Indexers are excluded because GetValue without index arguments would throw for them.
            foreach (PropertyInfo p in o.GetType().GetProperties().Where(x => x.CanRead && x.CanWrite && x.GetIndexParameters().Length == 0))
            {
                Campo c;
                // Only exact bool gets a check box, and before the attribute test, so a Combo
                // attribute on a bool is ignored; bool? and nullable enums fall through to a text
                // field.
                if (p.PropertyType == typeof(bool)) c = new CampoCheck();
                else if (p.GetCustomAttribute<ComboAttribute>() is ComboAttribute combo)
                    c = new CampoCombo { DataSource = o.GetType().GetProperty(combo.Origen)?.GetValue(o), DisplayMember = combo.DisplayMember, ValueMember = combo.ValueMember };
                else if (p.PropertyType.IsEnum)
                    c = new CampoCombo { DataSource = Enum.GetValues(p.PropertyType).Cast<object>().Select(v => new ParCombo(v.ToString(), v)).ToList(), DisplayMember = "Texto", ValueMember = "Valor" };
                else c = new CampoTexto();
                c.Nombre = p.Name;
                c.Texto = p.Name;
                c.EnOrigenDatos = true;
                // ValorInicial, not Valor, so Valor reads this until something sets it.
                c.ValorInicial = p.GetValue(o);
                Configuracion.Add(c);
            }
            ActualizarPosicionCampos();
        }

        /// <summary>Lays the fields out again (unless SuspenderRepintado).</summary>
        public void ActualizarPosicionCampos()
        {
            // EndInit rebuilds all editors from scratch.
            if (!SuspenderRepintado) EndInit();
        }

        /// <summary>Copies each field's editor value into the field and, for EnOrigenDatos fields, into the bound object.</summary>
        public void LeerDatosDeControles()
        {
            object o = OrigenDatos?.Objeto;
            foreach (Campo c in Configuracion)
            {
                // Fields with no editor, such as captions, column breaks or hidden fields, are
                // skipped, so their Valor is kept.
                object valor = ValorEditor(c);
                if (c.Editor == null) continue;
                c.Valor = valor;
                // Fields not in the data source only update their own Valor.
                PropertyInfo p = c.EnOrigenDatos ? o?.GetType().GetProperty(c.Nombre) : null;
                if (p == null || !p.CanWrite) continue;
                Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                // An empty editor gives a non-nullable value property its default (an int becomes
                // 0) and a nullable or reference property null.
                if (valor == null || valor as string == "") p.SetValue(o, t.IsValueType && t == p.PropertyType ? Activator.CreateInstance(t) : null);
                else if (t.IsEnum) p.SetValue(o, Enum.ToObject(t, valor is string s ? Enum.Parse(t, s) : valor));
                else p.SetValue(o, Convert.ChangeType(valor, t));
            }
        }

        static object ValorEditor(Campo c)
        {
            switch (c.Editor)
            {
                case CheckBox ch: return ch.Checked;
                // SelectedValue is used when ValueMember resolves; otherwise the selected item
                // itself is used.
                case ComboBox co: return co.SelectedValue ?? co.SelectedItem;
                case null: return c.Valor;
                // Other editors give their text, so numbers and dates arrive as strings and are
                // converted above.
                default: return c.Editor.Text;
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // Only a field's editor gets a handler; the caption labels EndInit adds are skipped.
            Campo campo = Configuracion.FirstOrDefault(x => x.Editor == e.Control);
            if (campo == null) return;
            // campo is captured, so the handler reports the field whose editor fired.
            EventHandler cambio = (s, a) => { ValorCambiado?.Invoke(this, campo, a); campo.OnValorCambiado(this, a); };
            if (e.Control is CheckBox ch) ch.CheckedChanged += cambio;
            else if (e.Control is ComboBox co) co.SelectedIndexChanged += cambio;
            else e.Control.TextChanged += cambio;
        }

        public partial class CampoRotulo
        {
            public CampoRotulo() { }
            public CampoRotulo(string texto) { Texto = texto; }
        }

        public partial class CampoTexto
        {
            public CampoTexto() { }
            public CampoTexto(string texto, string nombre, string descripcion, bool enOrigenDatos)
            {
                Texto = texto; Nombre = nombre; Tag = descripcion; EnOrigenDatos = enOrigenDatos;
            }
        }

        public partial class CampoNumero
        {
            public CampoNumero() { }
            public CampoNumero(string texto, string nombre, string descripcion, bool enOrigenDatos) : base(texto, nombre, descripcion, enOrigenDatos) { }
        }

        public partial class CampoCheck
        {
            public CampoCheck() { }
            public CampoCheck(string texto, string nombre, string descripcion, bool enOrigenDatos)
            {
                Texto = texto; Nombre = nombre; Tag = descripcion; EnOrigenDatos = enOrigenDatos;
            }
        }

        public partial class CampoCombo
        {
            public CampoCombo() { }
            public CampoCombo(string texto, string nombre, string descripcion, object dataSource, string displayMember, string valueMember, bool enOrigenDatos)
            {
                Texto = texto; Nombre = nombre; Tag = descripcion; DisplayMember = displayMember; ValueMember = valueMember; DataSource = dataSource; EnOrigenDatos = enOrigenDatos;
            }
        }
    }
}
