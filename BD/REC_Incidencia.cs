using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>An incidence recorded for a resource (or for none), of a type, with its text.</summary>
    [Table(Name = "dbo.REC_Incidencias")]
    public partial class REC_Incidencia
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public DateTime Fecha { get; set; }

        [Column]
        public int? IDRecurso { get; set; }

        [Column]
        public int? IDTipoIncidencia { get; set; }

        [Column]
        public string Descripcion { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<REC_Incidencia> REC_Incidencias => GetTable<REC_Incidencia>();

        /// <summary>Stored procedure: records at once an incidence of that type for the resource.</summary>
        public int REC_CrearNuevaIncidencia(DateTime? fecha, int? idRecurso, int? idTipoIncidencia, string descripcion)
        {
            REC_Incidencias.InsertOnSubmit(new REC_Incidencia
            {
                Fecha = fecha ?? DateTime.Now,
                IDRecurso = idRecurso,
                IDTipoIncidencia = idTipoIncidencia,
                Descripcion = descripcion
            });
            SubmitChanges();
            return 0;
        }
    }
}
