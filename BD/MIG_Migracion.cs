/*
 * Maps three LINQ to SQL tables and adds columns to two partially declared classes: records that
 * tie an object from a migration source to a local ID, place assignments of clients, and person
 * and worker-group fields. Rows come from the BDDataContext table properties at the end and are
 * only written when the context submits.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>What a migration brought in: the source's object Objeto of table Tabla is IDQualeto here; Migrado marks
    /// those seen in the current run.</summary>
    [Table(Name = "dbo.MIG_Migracion")]
    public partial class MIG_Migracion
    {
        /// <summary>
        /// Filled in by the database; AutoSync.OnInsert copies the new value back into the object
        /// after the insert.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string Tabla { get; set; }

        /// <summary>
        /// Tabla and Objeto are plain strings, so a lookup must match both exactly as the source
        /// wrote them.
        /// </summary>
        [Column]
        public string Objeto { get; set; }

        [Column]
        public int IDQualeto { get; set; }

        /// <summary>
        /// Plain bool, so every row holds true or false and an insert without a value stores false.
        /// </summary>
        [Column]
        public bool Migrado { get; set; }
    }

    /// <summary>A place (bed) given to a client from FechaInicio until FechaFin.</summary>
    [Table(Name = "dbo.PLA_AsignacionPlazas")]
    public partial class PLA_AsignacionPlaza
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int IDCliente { get; set; }

        [Column]
        public int IDPlaza { get; set; }

        [Column]
        public DateTime FechaInicio { get; set; }

        /// <summary>
        /// Nullable, unlike FechaInicio: a row can stay open with no end date.
        /// </summary>
        [Column]
        public DateTime? FechaFin { get; set; }
    }

    public partial class PAC_Persona
    {
        [Column]
        public string Nombre { get; set; }

        [Column]
        public string Apellido1 { get; set; }

        [Column]
        public string Apellido2 { get; set; }

        [Column]
        public string Documento { get; set; }

        [Column]
        public DateTime? FechaNacimiento { get; set; }

        /// <summary>
        /// Nullable, so a person can be active, inactive or unknown; code that only tests for false
        /// treats null as active.
        /// </summary>
        [Column]
        public bool? Activo { get; set; }
    }

    public partial class TRA_GrupoTrabajador
    {
        [Column]
        public string Nombre { get; set; }
    }

    public partial class BDDataContext
    {
        /// <summary>
        /// GetTable returns the context's table for the type, so calling this property again is
        /// cheap and reaches the same tracked rows.
        /// </summary>
        public Table<MIG_Migracion> MIG_Migracions => GetTable<MIG_Migracion>();

        public Table<PLA_AsignacionPlaza> PLA_AsignacionPlazas => GetTable<PLA_AsignacionPlaza>();
    }
}
