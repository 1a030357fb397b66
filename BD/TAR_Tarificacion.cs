/*
 * Maps the call accounting tables for LINQ to SQL: outgoing calls with their steps, incoming
 * calls, operators, and tariff versions priced by time or by steps. It also maps module settings,
 * report permissions and client contacts, and extends clients, places, place assignments and
 * resources with the associations these need. A call points to the tariff version it used through
 * IDVersionTarifa. Each version has at most one time tariff and at most one steps tariff, each
 * keyed by the version's ID, and a time tariff belongs to an operator.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A priced outgoing call of the PBX (part 054): from an extension (of a room, a bed, a resident) to a number.</summary>
    [Table(Name = "dbo.TAR_Llamadas")]
    public partial class TAR_Llamada
    {
        /// <summary>
        /// Built in the constructor with callbacks, so adding an activity points it back at this
        /// call and removing one clears that link.
        /// </summary>
        private EntitySet<TAR_LlamadaActividad> _TAR_LlamadaActividads;
        private EntityRef<TAR_VersionTarifa> _TAR_VersionTarifa;

        public TAR_Llamada()
        {
            // Adding an activity copies this call's ID at that moment into IDLlamada. Removing one
            // sets its TAR_Llamada to null, which leaves IDLlamada as it was.
            _TAR_LlamadaActividads = new EntitySet<TAR_LlamadaActividad>(a => a.TAR_Llamada = this, a => a.TAR_Llamada = null);
        }

        /// <summary>
        /// Generated by the database and read back by AutoSync once the insert is submitted; until
        /// then it is 0.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public DateTime HoraInicio { get; set; }
        [Column] public int Duracion { get; set; }
        [Column] public int Pasos { get; set; }
        [Column] public string TelefonoDestino { get; set; }
        [Column] public string ExtensionOrigen { get; set; }
        [Column] public int IDTipoTarificacion { get; set; }
        /// <summary>
        /// Cama is not nullable, unlike IDCliente, IDPlaza and IDHabitacionOrigen, so every row
        /// stores a number for it.
        /// </summary>
        [Column] public int Cama { get; set; }
        [Column] public int? IDCliente { get; set; }
        [Column] public int? IDPlaza { get; set; }
        [Column] public int? IDHabitacionOrigen { get; set; }
        [Column] public bool LlamadaCliente { get; set; }
        [Column] public string TextoError { get; set; }
        [Column] public float IncrementoPrecio { get; set; }
        /// <summary>
        /// Null leaves the call with no linked tariff version.
        /// </summary>
        [Column] public int? IDVersionTarifa { get; set; }

        [Association(Storage = "_TAR_LlamadaActividads", ThisKey = "ID", OtherKey = "IDLlamada")]
        public EntitySet<TAR_LlamadaActividad> TAR_LlamadaActividads
        {
            get { return _TAR_LlamadaActividads; }
            // Assign replaces the activities in the set with the ones given.
            set { _TAR_LlamadaActividads.Assign(value); }
        }

        [Association(Storage = "_TAR_VersionTarifa", ThisKey = "IDVersionTarifa", OtherKey = "ID", IsForeignKey = true)]
        public TAR_VersionTarifa TAR_VersionTarifa
        {
            get { return _TAR_VersionTarifa.Entity; }
            // Setting null also sets IDVersionTarifa to null. Setting a version copies its current
            // ID, which is 0 for a version not yet inserted.
            set { _TAR_VersionTarifa.Entity = value; IDVersionTarifa = value?.ID; }
        }
    }

    /// <summary>One step of a call (a conversation, a transfer).</summary>
    [Table(Name = "dbo.TAR_LlamadaActividads")]
    public partial class TAR_LlamadaActividad
    {
        private EntityRef<TAR_Llamada> _TAR_Llamada;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDLlamada { get; set; }
        [Column] public int Orden { get; set; }
        [Column] public string Origen { get; set; }
        [Column] public string Destino { get; set; }
        [Column] public int Duracion { get; set; }
        [Column] public int Pasos { get; set; }
        [Column] public string Actividad { get; set; }

        [Association(Storage = "_TAR_Llamada", ThisKey = "IDLlamada", OtherKey = "ID", IsForeignKey = true)]
        public TAR_Llamada TAR_Llamada
        {
            get { return _TAR_Llamada.Entity; }
            set
            {
                // A null value clears only the reference, and IDLlamada keeps its old value.
                _TAR_Llamada.Entity = value;
                if (value != null)
                    IDLlamada = value.ID;
            }
        }
    }

    /// <summary>An incoming call to a room's extension, with the resident and the caller when known.</summary>
    [Table(Name = "dbo.TAR_LlamadaEntrantes")]
    public partial class TAR_LlamadaEntrante
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public DateTime Fecha { get; set; }
        [Column] public int Duracion { get; set; }
        [Column] public string TfnoOrigen { get; set; }
        /// <summary>
        /// These three IDs are nullable, so a row can be stored without a zone, a client or a
        /// person.
        /// </summary>
        [Column] public int? IDZonaDestino { get; set; }
        [Column] public int? IDClienteDestino { get; set; }
        [Column] public int? IDPersonaOrigen { get; set; }
        [Column] public string TextoError { get; set; }
    }

    /// <summary>A telephone operator, as the tariff server knows it (IDOperadorRemoto).</summary>
    [Table(Name = "dbo.TAR_Operadors")]
    public partial class TAR_Operador
    {
        private EntitySet<TAR_VersionTarifaTiempo> _TAR_VersionTarifaTiempos;

        public TAR_Operador()
        {
            // Adding a time tariff sets its operator to this one, which copies this operator's ID
            // into IDOperador. Removing one sets the operator to null and leaves IDOperador
            // unchanged.
            _TAR_VersionTarifaTiempos = new EntitySet<TAR_VersionTarifaTiempo>(v => v.TAR_Operador = this, v => v.TAR_Operador = null);
        }

        /// <summary>
        /// A local key generated by the database. IDOperadorRemoto is a separate number, so do not
        /// mix the two when matching operators.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDOperadorRemoto { get; set; }
        [Column] public string Nombre { get; set; }

        [Association(Storage = "_TAR_VersionTarifaTiempos", ThisKey = "ID", OtherKey = "IDOperador")]
        public EntitySet<TAR_VersionTarifaTiempo> TAR_VersionTarifaTiempos
        {
            get { return _TAR_VersionTarifaTiempos; }
            set { _TAR_VersionTarifaTiempos.Assign(value); }
        }
    }

    /// <summary>A version of a tariff, applied from FechaAplicacion: by time (an operator's) or by the PBX's steps.</summary>
    [Table(Name = "dbo.TAR_VersionTarifas")]
    public partial class TAR_VersionTarifa
    {
        private EntityRef<TAR_VersionTarifaTiempo> _TAR_VersionTarifaTiempo;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        /// <summary>
        /// Only the start date is kept here. The prices are in a TAR_VersionTarifaTiempo or
        /// TAR_VersionTarifaPaso row keyed by this version's ID.
        /// </summary>
        [Column] public DateTime FechaAplicacion { get; set; }

        /// <summary>
        /// One-to-one: the time tariff's primary key is this version's ID, so each version has at
        /// most one. The steps tariff is reached only through TAR_VersionTarifaPaso's own
        /// reference.
        /// </summary>
        [Association(Storage = "_TAR_VersionTarifaTiempo", ThisKey = "ID", OtherKey = "IDVersionTarifa", IsUnique = true, IsForeignKey = false)]
        public TAR_VersionTarifaTiempo TAR_VersionTarifaTiempo
        {
            get { return _TAR_VersionTarifaTiempo.Entity; }
            set
            {
                // Setting a time tariff also sets its back reference, which copies this version's
                // ID into its key. Setting null clears only this side.
                _TAR_VersionTarifaTiempo.Entity = value;
                if (value != null)
                    value.TAR_VersionTarifa = this;
            }
        }
    }

    /// <summary>A time tariff of an operator: the set-up price and the price of a minute.</summary>
    [Table(Name = "dbo.TAR_VersionTarifaTiempos")]
    public partial class TAR_VersionTarifaTiempo
    {
        private EntityRef<TAR_VersionTarifa> _TAR_VersionTarifa;
        private EntityRef<TAR_Operador> _TAR_Operador;

        /// <summary>
        /// The primary key is also the reference to the version, so the database does not generate
        /// it. An insert needs the version's ID first, or the version assigned through
        /// TAR_VersionTarifa.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDVersionTarifa { get; set; }
        [Column] public int IDOperador { get; set; }
        [Column] public int? IDVersionRemota { get; set; }
        [Column] public float PrecioEstablecimiento { get; set; }
        [Column] public float PrecioMinuto { get; set; }

        [Association(Storage = "_TAR_VersionTarifa", ThisKey = "IDVersionTarifa", OtherKey = "ID", IsForeignKey = true)]
        public TAR_VersionTarifa TAR_VersionTarifa
        {
            get { return _TAR_VersionTarifa.Entity; }
            set
            {
                // As in the other setters here, null clears only the reference, and the key column
                // keeps its value.
                _TAR_VersionTarifa.Entity = value;
                if (value != null)
                    IDVersionTarifa = value.ID;
            }
        }

        [Association(Storage = "_TAR_Operador", ThisKey = "IDOperador", OtherKey = "ID", IsForeignKey = true)]
        public TAR_Operador TAR_Operador
        {
            get { return _TAR_Operador.Entity; }
            set
            {
                _TAR_Operador.Entity = value;
                if (value != null)
                    IDOperador = value.ID;
            }
        }
    }

    /// <summary>A steps tariff: the price of one PBX step.</summary>
    [Table(Name = "dbo.TAR_VersionTarifaPasos")]
    public partial class TAR_VersionTarifaPaso
    {
        private EntityRef<TAR_VersionTarifa> _TAR_VersionTarifa;

        /// <summary>
        /// The key is shared with the version, so each version has at most one steps tariff.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDVersionTarifa { get; set; }
        [Column] public float PrecioPaso { get; set; }

        [Association(Storage = "_TAR_VersionTarifa", ThisKey = "IDVersionTarifa", OtherKey = "ID", IsForeignKey = true)]
        public TAR_VersionTarifa TAR_VersionTarifa
        {
            get { return _TAR_VersionTarifa.Entity; }
            set { _TAR_VersionTarifa.Entity = value; if (value != null) IDVersionTarifa = value.ID; }
        }
    }

    /// <summary>A licensed module's settings (XML), such as the call accounting module's operator.</summary>
    [Table(Name = "dbo.PGT_Modulos")]
    public partial class PGT_Modulo
    {
        /// <summary>
        /// Set by the caller; the database does not generate module IDs.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        /// <summary>
        /// Stored as raw XML text, which nothing here parses.
        /// </summary>
        [Column] public string Configuracion { get; set; }
    }

    /// <summary>A report (IDInforme) that a profile may open.</summary>
    [Table(Name = "dbo.PGT_Permiso_Perfil_Informes")]
    public partial class PGT_Permiso_Perfil_Informe
    {
        /// <summary>
        /// Both columns form the key, so each profile and report pair appears at most once; having
        /// the row is the permission.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDPerfil { get; set; }
        [Column(IsPrimaryKey = true)] public int IDInforme { get; set; }
    }

    /// <summary>A contact person of a client (resident).</summary>
    [Table(Name = "dbo.CLI_Cliente_Contactos")]
    public partial class CLI_Cliente_Contacto
    {
        private EntityRef<PAC_Persona> _PAC_Persona;

        /// <summary>
        /// Composite key: a person is a contact of a given client at most once.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDCliente { get; set; }
        [Column(IsPrimaryKey = true)] public int IDPersona { get; set; }

        [Association(Storage = "_PAC_Persona", ThisKey = "IDPersona", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Persona PAC_Persona
        {
            get { return _PAC_Persona.Entity; }
            // Setting the person does not change IDPersona, which is part of the key.
            set { _PAC_Persona.Entity = value; }
        }
    }

    public partial class CLI_Cliente
    {
        /// <summary>
        /// Created without callbacks, so adding a contact does not set its IDCliente.
        /// </summary>
        private EntitySet<CLI_Cliente_Contacto> _CLI_Cliente_Contactos = new EntitySet<CLI_Cliente_Contacto>();

        /// <summary>
        /// The client's side of the join is IDPersona, so a client is identified by its person's
        /// ID.
        /// </summary>
        [Association(Storage = "_CLI_Cliente_Contactos", ThisKey = "IDPersona", OtherKey = "IDCliente")]
        public EntitySet<CLI_Cliente_Contacto> CLI_Cliente_Contactos
        {
            get { return _CLI_Cliente_Contactos; }
            set { _CLI_Cliente_Contactos.Assign(value); }
        }
    }

    public partial class PLA_Plaza
    {
        /// <summary>Types of place (IDTipoPlaza).</summary>
        public enum TipoPlaza
        {
            Habitacion = 1,
            Cama = 2
        }

        /// <summary>
        /// Created without callbacks, so adding an assignment does not set its IDPlaza.
        /// </summary>
        private EntitySet<PLA_AsignacionPlaza> _PLA_AsignacionPlazas = new EntitySet<PLA_AsignacionPlaza>();

        /// <summary>
        /// Nullable, so a place may have no type; when set, it holds a TipoPlaza value.
        /// </summary>
        [Column] public int? IDTipoPlaza { get; set; }

        [Association(Storage = "_PLA_AsignacionPlazas", ThisKey = "ID", OtherKey = "IDPlaza")]
        public EntitySet<PLA_AsignacionPlaza> PLA_AsignacionPlazas
        {
            get { return _PLA_AsignacionPlazas; }
            set { _PLA_AsignacionPlazas.Assign(value); }
        }
    }

    public partial class PLA_AsignacionPlaza
    {
        private EntityRef<CLI_Cliente> _CLI_Cliente;
        private EntityRef<PLA_Plaza> _PLA_Plaza;

        /// <summary>
        /// Joins IDCliente to the client's IDPersona, the same key that CLI_Cliente_Contactos uses.
        /// </summary>
        [Association(Storage = "_CLI_Cliente", ThisKey = "IDCliente", OtherKey = "IDPersona", IsForeignKey = true)]
        public CLI_Cliente CLI_Cliente
        {
            get { return _CLI_Cliente.Entity; }
            // Both reference setters store the object only, and neither changes IDCliente or
            // IDPlaza.
            set { _CLI_Cliente.Entity = value; }
        }

        [Association(Storage = "_PLA_Plaza", ThisKey = "IDPlaza", OtherKey = "ID", IsForeignKey = true)]
        public PLA_Plaza PLA_Plaza
        {
            get { return _PLA_Plaza.Entity; }
            set { _PLA_Plaza.Entity = value; }
        }
    }

    public partial class REC_Recurso
    {
        /// <summary>Resource types (REC_TipoRecursos.ID) that the call accounting service looks for.</summary>
        public enum TipoRecurso
        {
            /// <summary>A telephone line: its extension is the resource's code (NSerie).</summary>
            Linea = -3
        }
    }

    public partial class BDDataContext
    {
        public Table<TAR_Llamada> TAR_Llamadas => GetTable<TAR_Llamada>();
        public Table<TAR_LlamadaActividad> TAR_LlamadaActividads => GetTable<TAR_LlamadaActividad>();
        public Table<TAR_LlamadaEntrante> TAR_LlamadaEntrantes => GetTable<TAR_LlamadaEntrante>();
        public Table<TAR_Operador> TAR_Operadors => GetTable<TAR_Operador>();
        public Table<TAR_VersionTarifa> TAR_VersionTarifas => GetTable<TAR_VersionTarifa>();
        public Table<TAR_VersionTarifaTiempo> TAR_VersionTarifaTiempos => GetTable<TAR_VersionTarifaTiempo>();
        public Table<TAR_VersionTarifaPaso> TAR_VersionTarifaPasos => GetTable<TAR_VersionTarifaPaso>();
        public Table<PGT_Modulo> PGT_Modulos => GetTable<PGT_Modulo>();
        public Table<PGT_Permiso_Perfil_Informe> PGT_Permiso_Perfil_Informes => GetTable<PGT_Permiso_Perfil_Informe>();
        public Table<CLI_Cliente_Contacto> CLI_Cliente_Contactos => GetTable<CLI_Cliente_Contacto>();
    }
}
