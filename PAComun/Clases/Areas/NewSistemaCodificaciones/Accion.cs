/*
 * LINQ to SQL mapping of one dbo.HORARIO_Codificaciones row. The database generates ID, and
 * AutoSync writes it back onto the object on insert. A null FechaUltimaRealizacion column loads as
 * null.
 */
using System;
using System.Data.Linq.Mapping;

namespace PAComun.Clases.Areas.NewSistemaCodificaciones
{
    /// <summary>An hourly coding (HORARIO_Codificaciones) that terminals report as done.</summary>
    [Table(Name = "dbo.HORARIO_Codificaciones")]
    public partial class Accion
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public string Nombre { get; set; }
        [Column] public DateTime? FechaUltimaRealizacion { get; set; }
    }
}
