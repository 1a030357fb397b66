/*
 * Maps the laundry tables that the laundry service reads, and adds a raw SQL runner to the
 * context. Garments link to the state of their last reading through IDEstado, and persons link to
 * the garments they own through IDPropietario. EjecutarConsultaSQL runs a query on the context's
 * own connection and transaction. It then rebuilds the result, narrowing 64-bit columns to int
 * where every value fits.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace BD
{
    /// <summary>What the laundry service (parts 057, 039) reads of a garment; its stamp grows with each change.</summary>
    public partial class LAV_Prenda
    {
        private EntityRef<LAV_TipoAntenaLog> _LAV_TipoAntenaLog;

        [Column] public int? IDEmpresa { get; set; }
        [Column] public int? IDColor { get; set; }
        [Column] public int? IDTemporada { get; set; }
        [Column] public int? IDTipoLavado { get; set; }
        [Column] public int? IDTipoPlanchado { get; set; }
        [Column] public int IDTipoPrenda { get; set; }
        [Column] public int? IDTipoSecado { get; set; }
        [Column] public int? NumLavados { get; set; }
        [Column] public int? NumLavadosCiclo { get; set; }
        [Column] public int? IDEstado { get; set; }
        [Column] public int? IDTalla { get; set; }
        [Column] public int? IDColorClasificacion { get; set; }
        [Column] public int? IDPropietario { get; set; }
        [Column] public string Propietario { get; set; }
        [Column] public string Situacion { get; set; }
        [Column] public string CodigoClasificacion { get; set; }
        [Column] public DateTime? FechaCompra { get; set; }
        [Column] public DateTime? FechaRegistro { get; set; }
        [Column] public string SituacionEspecial { get; set; }
        [Column] public bool AltaEnCliente { get; set; }
        [Column] public bool Perdida { get; set; }
        [Column] public int? IDPlaza { get; set; }
        [Column] public int? IDPlazaReposo { get; set; }
        [Column] public DateTime? FechaUltimaDeteccion { get; set; }

        /// <summary>The state of its last reading.</summary>
        [Association(Storage = "_LAV_TipoAntenaLog", ThisKey = "IDEstado", OtherKey = "ID", IsForeignKey = true)]
        public LAV_TipoAntenaLog LAV_TipoAntenaLog
        {
            get { return _LAV_TipoAntenaLog.Entity; }
            // This writes IDEstado from the state's ID, so changing the state reference also
            // changes the stored key; assigning null clears it.
            set { _LAV_TipoAntenaLog.Entity = value; IDEstado = value?.ID; }
        }
    }

    /// <summary>A state that a reading gives a garment; Error marks a failed one.</summary>
    [Table(Name = "dbo.LAV_TipoAntenaLog")]
    public partial class LAV_TipoAntenaLog
    {
        /// <summary>
        /// The database does not generate this ID, so a new state needs its ID set before insert.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string Nombre { get; set; }
        [Column] public bool? Error { get; set; }
    }

    /// <summary>A search saved on a handheld.</summary>
    [Table(Name = "dbo.LAV_Busqueda")]
    public partial class LAV_Busqueda
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public string Titulo { get; set; }
        [Column] public DateTime Fecha { get; set; }
        [Column] public int Version { get; set; }
        [Column] public string Csv { get; set; }
    }

    /// <summary>A client company of the laundry; Usuario and Pass identify its remote client.</summary>
    [Table(Name = "dbo.LAV_Empresa")]
    public partial class LAV_Empresa
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string Usuario { get; set; }
        [Column] public string Nombre { get; set; }
        [Column] public string Pass { get; set; }
    }

    /// <summary>A place (bed, room).</summary>
    [Table(Name = "dbo.PLA_Plaza")]
    public partial class PLA_Plaza
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public string Nombre { get; set; }
    }

    public partial class VPLA_ClienteZona
    {
        [Column] public int IDPlaza { get; set; }
    }

    public partial class PAC_Persona
    {
        private EntitySet<LAV_Prenda> _LAV_Prendas = new EntitySet<LAV_Prenda>();

        /// <summary>The garments that the person owns.</summary>
        [Association(Storage = "_LAV_Prendas", ThisKey = "ID", OtherKey = "IDPropietario")]
        public EntitySet<LAV_Prenda> LAV_Prendas
        {
            get { return _LAV_Prendas; }
            set { _LAV_Prendas.Assign(value); }
        }
    }

    public partial class BDDataContext
    {
        public Table<LAV_Busqueda> LAV_Busquedas => GetTable<LAV_Busqueda>();
        public Table<LAV_Empresa> LAV_Empresas => GetTable<LAV_Empresa>();
        public Table<LAV_TipoAntenaLog> LAV_TipoAntenaLogs => GetTable<LAV_TipoAntenaLog>();
        public Table<PLA_Plaza> PLA_Plazas => GetTable<PLA_Plaza>();

        /// <summary>
        /// Runs SQL text and gives its rows. SQL Server's int columns and counts come back as int (SQLite keeps every
        /// integer in 64 bits), so 64-bit columns whose values all fit are given as int.
        /// </summary>
        public DataTable EjecutarConsultaSQL(string sql)
        {
            // The connection is opened only when it is not already open, and it is left open
            // afterwards.
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
            DataTable leida = new DataTable();
            using (DbCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                // The command runs inside the context's current transaction, if there is one. SQL
                // Server refuses a command on a connection with a pending local transaction unless
                // the command carries that transaction. The query then also sees that
                // transaction's uncommitted changes.
                cmd.Transaction = Transaction;
                using (DbDataReader r = cmd.ExecuteReader())
                    leida.Load(r);
            }
            // Clone copies the columns but no rows, because a column's DataType can no longer be
            // changed once the column holds data.
            DataTable tabla = leida.Clone();
            foreach (DataColumn c in tabla.Columns)
            {
                // A long column becomes int when every non-null value lies within int's range.
                // Values 5, null and 70 give int, while a value of 3000000000 keeps the column
                // long. With no rows, All is true, so every long column becomes int.
                if (c.DataType == typeof(long) && leida.Rows.Cast<DataRow>().All(f => f.IsNull(c.Ordinal) || ((long)f[c.Ordinal] >= int.MinValue && (long)f[c.Ordinal] <= int.MaxValue)))
                    c.DataType = typeof(int);
            }
            // Values are copied in column order, which matches the clone's ordinals. Long values
            // placed in a narrowed column are converted to int, and the check above keeps them
            // within range.
            foreach (DataRow f in leida.Rows)
                tabla.Rows.Add(f.ItemArray);
            return tabla;
        }
    }
}
