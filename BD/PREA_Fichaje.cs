/*
 * Maps the punch engine's tables: real punches, scheduled punches, incidence types, hour types,
 * hand-made links between a real and a scheduled punch, and special days. Incidence types and
 * scheduled punches point at hour types, and CrearTipoHora turns an hour-type row into
 * ProcesadorFichajesLib's TipoHora while keeping the row. Association setters write the matching
 * foreign-key column, so code can set either the entity or the ID. The BDDataContext properties at
 * the end give the query roots.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using ProcesadorFichajesLib;

namespace BD
{
    /// <summary>A real punch of a worker, of an incidence type (none: the terminal's default).</summary>
    [Table(Name = "dbo.PREA_Fichaje")]
    public partial class PREA_Fichaje
    {
        private EntityRef<PREA_TipoIncidencia> _PREA_TipoIncidencia;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int IDTrabajador { get; set; }

        [Column]
        public DateTime Fecha { get; set; }

        /// <summary>
        /// Nullable, so a real punch can be stored with no incidence type.
        /// </summary>
        [Column]
        public int? IDTipoIncidencia { get; set; }

        [Column]
        public bool EsFichajeManual { get; set; }

        /// <summary>
        /// Nullable: a test for true treats null as enabled.
        /// </summary>
        [Column]
        public bool? Deshabilitado { get; set; }

        [Association(Storage = "_PREA_TipoIncidencia", ThisKey = "IDTipoIncidencia", OtherKey = "ID", IsForeignKey = true)]
        public PREA_TipoIncidencia PREA_TipoIncidencia
        {
            get { return _PREA_TipoIncidencia.Entity; }
            set
            {
                _PREA_TipoIncidencia.Entity = value;
                // Assigning null clears the ID as well.
                IDTipoIncidencia = value?.ID;
            }
        }
    }

    /// <summary>
    /// A scheduled punch of a worker: the day (Fecha) plus Minutos, of an incidence type, in the schedule (list of
    /// scheduled punches) IDFichajesTeoricos. A period's start keeps the hour type of the period (IDTipoHora).
    /// </summary>
    [Table(Name = "dbo.PREA_FichajeTeorico")]
    public partial class PREA_FichajeTeorico
    {
        private EntityRef<PREA_TipoIncidencia> _PREA_TipoIncidencia;
        private EntityRef<PREA_TipoHora> _PREA_TipoHora;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int IDTrabajador { get; set; }

        [Column]
        public DateTime Fecha { get; set; }

        /// <summary>
        /// Added to the day in Fecha: Minutos 510 on a given day means 08:30 that day.
        /// </summary>
        [Column]
        public int Minutos { get; set; }

        /// <summary>
        /// Unlike on PREA_Fichaje, this is required, so a scheduled punch always has an incidence
        /// type.
        /// </summary>
        [Column]
        public int IDTipoIncidencia { get; set; }

        /// <summary>
        /// Groups the punches of one schedule; no association is mapped for it here.
        /// </summary>
        [Column]
        public int IDFichajesTeoricos { get; set; }

        /// <summary>
        /// Nullable: only some scheduled punches carry an hour type.
        /// </summary>
        [Column]
        public int? IDTipoHora { get; set; }

        [Association(Storage = "_PREA_TipoHora", ThisKey = "IDTipoHora", OtherKey = "ID", IsForeignKey = true)]
        public PREA_TipoHora PREA_TipoHora
        {
            get { return _PREA_TipoHora.Entity; }
            set
            {
                _PREA_TipoHora.Entity = value;
                IDTipoHora = value?.ID;
            }
        }

        [Association(Storage = "_PREA_TipoIncidencia", ThisKey = "IDTipoIncidencia", OtherKey = "ID", IsForeignKey = true)]
        public PREA_TipoIncidencia PREA_TipoIncidencia
        {
            get { return _PREA_TipoIncidencia.Entity; }
            set
            {
                _PREA_TipoIncidencia.Entity = value;
                // IDTipoIncidencia is a non-nullable int, so a null entity clears only the
                // reference and the ID keeps its last value.
                if (value != null)
                    IDTipoIncidencia = value.ID;
            }
        }
    }

    /// <summary>An incidence type: its action (IDTipoAccion, the values of TipoIncidencia.TipoAccion) and hour type.</summary>
    [Table(Name = "dbo.PREA_TipoIncidencia")]
    public partial class PREA_TipoIncidencia
    {
        private EntityRef<PREA_TipoHora> _PREA_TipoHora;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string Descripcion { get; set; }

        /// <summary>
        /// Required, while the hour type is optional.
        /// </summary>
        [Column]
        public int IDTipoAccion { get; set; }

        [Column]
        public int? IDTipoHora { get; set; }

        [Association(Storage = "_PREA_TipoHora", ThisKey = "IDTipoHora", OtherKey = "ID", IsForeignKey = true)]
        public PREA_TipoHora PREA_TipoHora
        {
            get { return _PREA_TipoHora.Entity; }
            set
            {
                _PREA_TipoHora.Entity = value;
                IDTipoHora = value?.ID;
            }
        }
    }

    /// <summary>An hour type; ID -2 is the error type.</summary>
    [Table(Name = "dbo.PREA_TipoHora")]
    public partial class PREA_TipoHora
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string Descripcion { get; set; }

        /// <summary>The punch engine's hour type for this row (Parametro holds the row).</summary>
        public TipoHora CrearTipoHora()
        {
            TipoHora tipoHora = new TipoHora();
            tipoHora.Identificador = ID;
            tipoHora.Descripcion = Descripcion;
            // Keeps a reference to this row, so engine results can be traced back to it.
            tipoHora.Parametro = this;
            return tipoHora;
        }
    }

    /// <summary>A real punch assigned by hand to a scheduled punch.</summary>
    [Table(Name = "dbo.PREA_RelacionFichajes")]
    public partial class PREA_RelacionFichajes
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        /// <summary>
        /// Two plain IDs with no mapped associations, and nothing here stops the same pair from
        /// being stored twice.
        /// </summary>
        [Column]
        public int IDFichajeReal { get; set; }

        [Column]
        public int IDFichajeTeorico { get; set; }
    }

    /// <summary>A special day of a worker's calendar: its hour type, and whether the day is flexible.</summary>
    [Table(Name = "dbo.PREA_DiaEspecial")]
    public partial class PREA_DiaEspecial
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int IDTrabajador { get; set; }

        [Column]
        public DateTime Fecha { get; set; }

        /// <summary>
        /// Nullable, so a special day can be stored without an hour type.
        /// </summary>
        [Column]
        public int? IDTipoHora { get; set; }

        [Column]
        public bool Flexible { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<PREA_Fichaje> PREA_Fichajes => GetTable<PREA_Fichaje>();

        public Table<PREA_FichajeTeorico> PREA_FichajeTeoricos => GetTable<PREA_FichajeTeorico>();

        public Table<PREA_TipoIncidencia> PREA_TipoIncidencias => GetTable<PREA_TipoIncidencia>();

        public Table<PREA_TipoHora> PREA_TipoHoras => GetTable<PREA_TipoHora>();

        /// <summary>
        /// Named like the entity class, so inside BDDataContext a bare PREA_RelacionFichajes refers
        /// to this property, not the type.
        /// </summary>
        public Table<PREA_RelacionFichajes> PREA_RelacionFichajes => GetTable<PREA_RelacionFichajes>();

        public Table<PREA_DiaEspecial> PREA_DiaEspecials => GetTable<PREA_DiaEspecial>();
    }
}
