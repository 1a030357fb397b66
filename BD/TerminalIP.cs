/*
 * Maps a worker-type timeout column and a set of views to LINQ to SQL classes, and exposes each as
 * a table on BDDataContext. The views cover worker PINs, cards, worker types, touch-screen
 * permissions, menu order, and client and worker-type agendas. None of the view classes declares a
 * primary key, so LINQ to SQL can query them but cannot insert, update or delete their rows
 * through SubmitChanges. Each property maps to the column of the same name, because no Column
 * attribute gives a Name.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    // Part 018 (IP terminal configuration): workers' PINs, cards, types, touch-screen permissions and menus; agendas.

    [Table(Name = "dbo.SBA_TipoTrabajadors")]
    public partial class SBA_TipoTrabajador
    {
        /// <summary>Minutes a worker of this type stays logged in at a terminal.</summary>
        [Column] public int? TiempoTimeoutEnTerminal { get; set; }
    }

    [Table(Name = "dbo.VTRA_Trabajador_PIN")]
    public partial class VTRA_Trabajador_PIN
    {
        /// <summary>
        /// ID is not marked IsPrimaryKey, so rows of this view are read-only to the data context.
        /// </summary>
        [Column] public int ID { get; set; }
        [Column] public string NombreCompleto { get; set; }
        [Column] public string PIN { get; set; }
        [Column] public bool Activo { get; set; }
    }

    [Table(Name = "dbo.VREC_Trabajador_Tarjeta")]
    public partial class VREC_Trabajador_Tarjeta
    {
        [Column] public int IDPersona { get; set; }
        [Column] public int IDRecurso { get; set; }
        [Column] public string Codigo { get; set; }
    }

    [Table(Name = "dbo.VTRA_Trabajador_TipoTrabajador")]
    public partial class VTRA_Trabajador_TipoTrabajador
    {
        [Column] public int IDPersona { get; set; }
        [Column] public int ID { get; set; }
    }

    [Table(Name = "dbo.VSBA_PermisosPantallaTactil_Trabajador")]
    public partial class VSBA_PermisosPantallaTactil_Trabajador
    {
        [Column] public int IDPersona { get; set; }
        [Column] public int IDTipoTrabajador { get; set; }
        [Column] public int IDTipoPermisoPantallaTactil { get; set; }
    }

    [Table(Name = "dbo.VSBA_PantallaTactil_OrdenMenu_Trabajador")]
    public partial class VSBA_PantallaTactil_OrdenMenu_Trabajador
    {
        [Column] public int IDPersona { get; set; }
        [Column] public int IDTipoTrabajador { get; set; }
        [Column] public int IDPantallaTactilTipoPermiso { get; set; }
        /// <summary>
        /// Posicion is nullable, so any ordering of menu entries by it must decide where null rows
        /// go.
        /// </summary>
        [Column] public int? Posicion { get; set; }
    }

    [Table(Name = "dbo.VPAC_AgendaClientes")]
    public partial class VPAC_AgendaCliente
    {
        [Column] public int IDCliente { get; set; }
        [Column] public string Nombre { get; set; }
        [Column] public string Alias { get; set; }
        [Column] public string Telefono { get; set; }
        [Column] public bool Favorito { get; set; }
        [Column] public bool Visible { get; set; }
        [Column] public int TelefonoCentro { get; set; }
    }

    [Table(Name = "dbo.VPAC_AgendaTipoTrabajadors")]
    public partial class VPAC_AgendaTipoTrabajador
    {
        [Column] public int IDTelefonoCentro { get; set; }
        /// <summary>
        /// The property keeps the view's column name Expr1. Renaming it would break the mapping
        /// unless the Column attribute is given that Name.
        /// </summary>
        [Column] public string Expr1 { get; set; }
        [Column] public string Telefono { get; set; }
        [Column] public bool Favorito { get; set; }
        [Column] public bool Visible { get; set; }
        [Column] public int IDTipoTrabajador { get; set; }
    }

    public partial class BDDataContext
    {
        /// <summary>
        /// This part gives SBA_TipoTrabajador its table name, while its primary key ID is declared
        /// in the part in SBA_Presencia.cs. The class needs both for GetTable to track and update
        /// its rows.
        /// </summary>
        public Table<SBA_TipoTrabajador> SBA_TipoTrabajadors => GetTable<SBA_TipoTrabajador>();
        public Table<VTRA_Trabajador_PIN> VTRA_Trabajador_PINs => GetTable<VTRA_Trabajador_PIN>();
        public Table<VREC_Trabajador_Tarjeta> VREC_Trabajador_Tarjetas => GetTable<VREC_Trabajador_Tarjeta>();
        public Table<VTRA_Trabajador_TipoTrabajador> VTRA_Trabajador_TipoTrabajadors => GetTable<VTRA_Trabajador_TipoTrabajador>();
        public Table<VSBA_PermisosPantallaTactil_Trabajador> VSBA_PermisosPantallaTactil_Trabajadors => GetTable<VSBA_PermisosPantallaTactil_Trabajador>();
        public Table<VSBA_PantallaTactil_OrdenMenu_Trabajador> VSBA_PantallaTactil_OrdenMenu_Trabajadors => GetTable<VSBA_PantallaTactil_OrdenMenu_Trabajador>();
        public Table<VPAC_AgendaCliente> VPAC_AgendaClientes => GetTable<VPAC_AgendaCliente>();
        public Table<VPAC_AgendaTipoTrabajador> VPAC_AgendaTipoTrabajadors => GetTable<VPAC_AgendaTipoTrabajador>();
    }
}
