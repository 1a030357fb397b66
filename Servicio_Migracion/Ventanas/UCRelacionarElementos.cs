using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BD;
using PGNucleo;

namespace Servicio_Migracion.Ventanas
{
    /// <summary>
    /// Relates the items of a migration's source (ListaResiPlus) to those here (ListaQualeto), kind by kind
    /// (TablaTipo). The pairs are the migrations' own MIG_Migracion rows (Tabla: the kind, Objeto: the source's ID,
    /// IDQualeto: the item here), so a related item is updated by the next run instead of created again.
    /// </summary>
    public class UCRelacionarElementos : UserControl
    {
        /// <summary>An item of either side; a source item whose number means nothing is known by IDString.</summary>
        public class ElementoAsociable
        {
            public int ID { get; set; }

            public string IDString { get; set; }

            public bool UsarIDString { get; set; }

            public string Nombre { get; set; }

            public string TablaTipo { get; set; }

            public string Clave => UsarIDString ? IDString : ID.ToString();

            public override string ToString() => Nombre;
        }

        private readonly DataGridView _Lista = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        private Dictionary<ElementoAsociable, ElementoAsociable> _Asociaciones = new Dictionary<ElementoAsociable, ElementoAsociable>();

        public List<ElementoAsociable> ListaResiPlus { get; set; } = new List<ElementoAsociable>();

        public List<ElementoAsociable> ListaQualeto { get; set; } = new List<ElementoAsociable>();

        public UCRelacionarElementos(string nombreOrigen)
        {
            Size = new Size(600, 400);
            _Lista.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = nombreOrigen, ReadOnly = true });
            _Lista.Columns.Add(new DataGridViewComboBoxColumn { HeaderText = "QualeTo" });
            Controls.Add(_Lista);
        }

        /// <summary>The pairs shown (source item, item here or null); setting them fills the list.</summary>
        public Dictionary<ElementoAsociable, ElementoAsociable> ListaAsociaciones
        {
            get { return _Asociaciones; }
            set
            {
                _Asociaciones = value ?? new Dictionary<ElementoAsociable, ElementoAsociable>();
                _Lista.Rows.Clear();
                foreach (ElementoAsociable origen in ListaResiPlus)
                {
                    DataGridViewRow fila = _Lista.Rows[_Lista.Rows.Add(origen.Nombre)];
                    fila.Tag = origen;
                    DataGridViewComboBoxCell celda = (DataGridViewComboBoxCell)fila.Cells[1];
                    celda.Items.AddRange(ListaQualeto.Where(q => q.TablaTipo == origen.TablaTipo).ToArray());
                    if (_Asociaciones.TryGetValue(origen, out ElementoAsociable destino) && destino != null)
                        celda.Value = destino;
                }
            }
        }

        /// <summary>The stored pairs of a kind: the source's ID and the item here.</summary>
        public List<KeyValuePair<string, int>> GetListaAsociaciones(string tabla)
        {
            using (BDDataContext dc = new BDDataContext())
                return dc.MIG_Migracions.Where(m => m.Tabla == tabla).ToList().Select(m => new KeyValuePair<string, int>(m.Objeto, m.IDQualeto)).ToList();
        }

        /// <summary>Keeps the pairs of the list: a source item related to nothing loses its row.</summary>
        public bool Guardar()
        {
            foreach (DataGridViewRow fila in _Lista.Rows)
                _Asociaciones[(ElementoAsociable)fila.Tag] = fila.Cells[1].Value as ElementoAsociable;
            try
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    foreach (KeyValuePair<ElementoAsociable, ElementoAsociable> par in _Asociaciones)
                    {
                        string tabla = par.Key.TablaTipo, clave = par.Key.Clave;
                        MIG_Migracion m = dc.MIG_Migracions.FirstOrDefault(x => x.Tabla == tabla && x.Objeto == clave);
                        if (par.Value == null)
                        {
                            if (m != null)
                                dc.MIG_Migracions.DeleteOnSubmit(m);
                            continue;
                        }
                        if (m == null)
                            dc.MIG_Migracions.InsertOnSubmit(m = new MIG_Migracion { Tabla = tabla, Objeto = clave });
                        m.IDQualeto = par.Value.ID;
                        m.Migrado = true;
                    }
                    dc.SubmitChanges();
                }
                return true;
            }
            catch (Exception e)
            {
                PGLog.LogError("Error guardando las relaciones", e);
                PGMessageBox.Avisar(e.Message);
                return false;
            }
        }
    }
}
