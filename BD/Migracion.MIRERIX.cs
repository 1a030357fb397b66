/*
 * Adds what the client and worker migration needs: a person's social-security number and address,
 * postal addresses, the client's situation history, and helpers that stage a leave or a zone
 * deletion. The helpers only change entities tracked by the given BDDataContext or queue deletes
 * on it; nothing is written until the caller calls SubmitChanges. Association setters here keep
 * the foreign-key column in step with the referenced entity, except PGT_Usuario_Perfil on null.
 * The constants and the SBA_PersonalEnHabitacion view are read by other code through the context.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace BD
{
    // What the MIRERIX migration (part 045) reads and writes beside the columns others map.

    public partial class PAC_Persona
    {
        private EntityRef<PAC_Direccion> _PAC_Direccion;

        [Column] public string NSS { get; set; }

        /// <summary>
        /// Nullable: a person may have no address.
        /// </summary>
        [Column] public int? IDDireccion { get; set; }

        [Association(Storage = "_PAC_Direccion", ThisKey = "IDDireccion", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Direccion PAC_Direccion
        {
            get { return _PAC_Direccion.Entity; }
            // Writes IDDireccion together with the reference; assigning null clears both.
            set { _PAC_Direccion.Entity = value; IDDireccion = value?.ID; }
        }

        /// <summary>The full name as kept, or made of the name and surnames.</summary>
        public string DarNombreCompleto()
        {
            // A non-blank NombreCompleto wins; otherwise blank parts are dropped before joining,
            // e.g. Nombre "X", a blank Apellido1 and Apellido2 "Z" give "X Z", and all blank give
            // an empty string.
            return !string.IsNullOrWhiteSpace(NombreCompleto) ? NombreCompleto : string.Join(" ", new[] { Nombre, Apellido1, Apellido2 }.Where(s => !string.IsNullOrWhiteSpace(s)));
        }
    }

    /// <summary>A postal address.</summary>
    [Table(Name = "dbo.PAC_Direccions")]
    public partial class PAC_Direccion
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column] public string Calle { get; set; }

        [Column] public string Direccion { get; set; }

        [Column] public string CodigoPostal { get; set; }

        [Column] public string Ciudad { get; set; }

        [Column] public int? IDProvincia { get; set; }
    }

    /// <summary>A step of a client's situation (admission, leave...) from Fecha on.</summary>
    [Table(Name = "dbo.CLI_SituacionClientes")]
    public partial class CLI_SituacionCliente
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        /// <summary>
        /// Holds the client's IDPersona, as the association on CLI_Cliente joins on that column.
        /// </summary>
        [Column] public int IDCliente { get; set; }

        [Column] public int IDTipoSituacionCliente { get; set; }

        [Column] public int IDTipoMotivoSituacionCliente { get; set; }

        [Column] public DateTime Fecha { get; set; }

        [Column] public string Observaciones { get; set; }
    }

    public partial class CLI_Cliente
    {
        private EntitySet<CLI_SituacionCliente> _CLI_SituacionClientes = new EntitySet<CLI_SituacionCliente>();

        /// <summary>
        /// Joins on IDPersona, not on an ID, so the client's situations are those whose IDCliente
        /// equals its person ID.
        /// </summary>
        [Association(Storage = "_CLI_SituacionClientes", ThisKey = "IDPersona", OtherKey = "IDCliente")]
        public EntitySet<CLI_SituacionCliente> CLI_SituacionClientes
        {
            get { return _CLI_SituacionClientes; }
            set { _CLI_SituacionClientes.Assign(value); }
        }

        /// <summary>The client leaves: no longer active, its current place ended (saved by the caller).</summary>
        public void DarDeBajaEnBD(BDDataContext dc)
        {
            // Needs a linked person; with none, this line throws NullReferenceException before any
            // place is touched.
            PAC_Persona.Activo = false;
            PLA_AsignacionPlaza plaza = PlazaActual();
            // With no current place, the leave only clears Activo.
            if (plaza != null)
                plaza.FechaFin = DateTime.Now;
        }
    }

    public partial class TRA_Trabajador
    {
        /// <summary>The worker leaves: no longer active (saved by the caller).</summary>
        public void DarDeBajaEnBD(BDDataContext dc)
        {
            // First throws InvalidOperationException when no person has this IDPersona, and
            // nothing is changed then.
            dc.PAC_Personas.First(p => p.ID == IDPersona).Activo = false;
        }
    }

    public partial class PLA_Zona
    {
        /// <summary>
        /// Zones whose IDPadre is this zone's ID; the zone tree is held in that one column.
        /// </summary>
        private EntitySet<PLA_Zona> _PLA_Zona_PLA_Zonas = new EntitySet<PLA_Zona>();

        private EntityRef<PLA_TipoZona> _PLA_TipoZona;

        /// <summary>The zones right below this one.</summary>
        [Association(Storage = "_PLA_Zona_PLA_Zonas", ThisKey = "ID", OtherKey = "IDPadre")]
        public EntitySet<PLA_Zona> PLA_Zona_PLA_Zonas
        {
            get { return _PLA_Zona_PLA_Zonas; }
            set { _PLA_Zona_PLA_Zonas.Assign(value); }
        }

        [Association(Storage = "_PLA_TipoZona", ThisKey = "IDTipoZona", OtherKey = "ID", IsForeignKey = true)]
        public PLA_TipoZona PLA_TipoZona
        {
            get { return _PLA_TipoZona.Entity; }
            // Keeps IDTipoZona in step; null clears it.
            set { _PLA_TipoZona.Entity = value; IDTipoZona = value?.ID; }
        }

        /// <summary>Deletes the zone; its resources are deleted too (eliminarRecursos) or left without zone and handed
        /// back in recursos (saved by the caller).</summary>
        public void EliminarDeBD(BDDataContext dc, bool eliminarRecursos, out List<REC_Recurso> recursos)
        {
            // Copied to a local so the query sends a plain int parameter.
            int id = ID;
            // ToList runs the query at once, so the list is fixed before any resource is deleted
            // or unlinked.
            recursos = dc.REC_Recursos.Where(r => r.IDZona == id).ToList();
            if (eliminarRecursos)
                dc.REC_Recursos.DeleteAllOnSubmit(recursos);
            else
                recursos.ForEach(r => r.IDZona = null);
            // Queued only; the zone and any resource deletes run at the caller's SubmitChanges.
            dc.PLA_Zonas.DeleteOnSubmit(this);
        }
    }

    public partial class PGT_Usuario_Perfil
    {
        private EntityRef<PGT_Perfil> _PGT_Perfil;

        [Association(Storage = "_PGT_Perfil", ThisKey = "IDPerfil", OtherKey = "ID", IsForeignKey = true)]
        public PGT_Perfil PGT_Perfil
        {
            get { return _PGT_Perfil.Entity; }
            // A null value clears only the reference: IDPerfil keeps its last value.
            set { _PGT_Perfil.Entity = value; if (value != null) IDPerfil = value.ID; }
        }
    }

    public partial class PREA_Perfil
    {
        [Column] public string Nombre { get; set; }
    }

    public partial class REC_Recurso
    {
        /// <summary>Resource types of the care-management terminals (this build's numbers).</summary>
        public const int TIPORECURSO_ID_TERMINALGESTERAPIA = -140;
        public const int TIPORECURSO_ID_TERMINALGESTERAPIA_CERCO = -141;
        public const int TIPORECURSO_ID_TERMINALGESTERAPIA_MDC = -142;
    }

    /// <summary>View: the staff who were in the room during each firing (their presences).</summary>
    [Table(Name = "dbo.SBA_PersonalEnHabitacion")]
    public partial class SBA_PersonalEnHabitacion
    {
        [Column] public int IDDisparoAviso { get; set; }

        /// <summary>
        /// Nullable: a presence can be stored without a staff member.
        /// </summary>
        [Column] public int? IDPersonal { get; set; }

        [Column] public DateTime FechaInicio { get; set; }

        [Column] public DateTime? FechaFin { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<PAC_Direccion> PAC_Direccions => GetTable<PAC_Direccion>();

        public Table<CLI_SituacionCliente> CLI_SituacionClientes => GetTable<CLI_SituacionCliente>();

        public Table<SBA_PersonalEnHabitacion> SBA_PersonalEnHabitacions => GetTable<SBA_PersonalEnHabitacion>();
    }
}
