/*
 * Holds the shared state and the per-object write logic of the migration: a static data context,
 * the service used to send events, and a map of notices waiting for their ID. Each ObjetoMigrable
 * runs Migrar. It first calls Validar. ExisteEnDestino then looks up the source ID in
 * MIG_Migracion for its table and marks the row as seen. The object is then updated, or it is
 * created and its mapping is recorded. Subclasses handle zones, rooms, beds, workers, clients,
 * reasons with their parameters and list values, terminals and plans. Plans are not written
 * directly; they are sent as an event and return a placeholder ID. The object classes read _DC
 * directly, so CrearDC, or one of the lookup helpers that creates the context lazily, must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using PAComun.Clases.ServicioMigracion;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_Migracion.Clases.ServicioMigracion;

namespace Servicio_Migracion
{
    /// <summary>
    /// The newer migrators (045, 048): a migrator hands lists of ObjetoMigrable to MigradorObjetosMigrables, which
    /// writes each one here and keeps in MIG_Migracion what it became (Migrado: seen in the current run). Finished
    /// notices come back from part 016 through Export*, which each migrator overrides.
    /// </summary>
    public abstract partial class Migrador
    {
        /// <summary>The product's database during a run (CrearDC).</summary>
        public static BDDataContext _DC;

        /// <summary>The service that runs the migrator: events are sent in its name.</summary>
        public static global::Servicio_Migracion.Servicio_Migracion ServicioMigracion;

        /// <summary>Plans sent to part 016 as new notices, by the notice's GUID, until it tells their ID.</summary>
        public static Dictionary<string, TareaCuidadoMigrada> TareasCuidadosMigradas = new Dictionary<string, TareaCuidadoMigrada>();

        public ConfiguracionServicioMigracion Configuracion { get; set; }

        /// <summary>True until the first run (a full one) has ended.</summary>
        public bool MigracionInicial { get; set; } = true;

        /// <summary>
        /// Default kind for migrators that do not override it.
        /// </summary>
        public virtual TipoMigracion GetTipoMigrador => TipoMigracion.Otro;

        public static void CrearDC()
        {
            // Replaces any previous context with a new one, so entities tracked by the old context
            // are no longer used. The ObjetoMigrable classes read _DC directly and would hit a
            // null reference if neither this nor a lookup helper had created it.
            _DC = new BDDataContext();
        }

        /// <summary>
        /// Lazily creates the context for the static helpers. It is the same instance as _DC, so
        /// lookups and writes share one change tracker.
        /// </summary>
        private static BDDataContext DC => _DC ?? (_DC = new BDDataContext());

        /// <summary>A run: connect, migrate, disconnect; the first run is the full one.</summary>
        public virtual void ProcesoMigracion()
        {
            // Connecting happens outside the try. If it throws, Desconectar is not called and
            // MigracionInicial stays true, so the next run is still a full one.
            Conectar();
            try
            {
                Migrar();
            }
            finally
            {
                Desconectar();
                // Set in finally, so even a failed first run ends the full-run phase and later
                // runs see false.
                MigracionInicial = false;
            }
        }

        /// <summary>
        /// Empty by default: a migrator that does not override these ignores finished alarms and
        /// tasks.
        /// </summary>
        public virtual void ExportaAlarmaFinalizada(SAAviso aviso, SADisparoAviso disparo)
        {
        }

        public virtual void ExportarTareaProgramadaFinalizada(SAAviso aviso, SADisparoAviso disparo)
        {
        }

        public virtual void ExportarTareaNoProgramadaFinalizada(SAAviso aviso, SADisparoAviso disparo)
        {
        }

        public static int? BuscarIDQualetoDesdeIDOrigen(object idOrigen, string tabla)
        {
            // The source ID is converted to text because MIG_Migracion stores it as a string. For
            // example, an int 42 is looked up as "42".
            return MigradorBase.BuscarIDQualetoDesdeIDOrigen(DC, idOrigen?.ToString(), tabla);
        }

        public static int? BuscarIDMigracionDesdeIDOrigen(object idOrigen, string tabla)
        {
            string objeto = idOrigen?.ToString();
            // Returns the ID of the mapping row itself, not of the destination item. The cast to
            // int? makes FirstOrDefault give null instead of 0 when nothing matches.
            return DC.MIG_Migracions.Where(m => m.Tabla == tabla && m.Objeto == objeto).Select(m => (int?)m.ID).FirstOrDefault();
        }

        public static int? BuscarIDQualetoPorIDMigracion(int idMigracion)
        {
            // The int? cast makes a missing mapping row give null rather than 0.
            return DC.MIG_Migracions.Where(m => m.ID == idMigracion).Select(m => (int?)m.IDQualeto).FirstOrDefault();
        }

        public static void NuevoRegistroMigracion(object objeto, int idQualeto, string tabla)
        {
            // Inserts without checking for an existing row, so callers look the ID up first, as
            // Migrar does through ExisteEnDestino. The new row starts marked Migrado.
            // SubmitChanges also writes any other pending changes on the shared context.
            DC.MIG_Migracions.InsertOnSubmit(new MIG_Migracion { Tabla = tabla, Objeto = objeto?.ToString(), IDQualeto = idQualeto, Migrado = true });
            DC.SubmitChanges();
        }

        public static void MarcarComoMigrado(int idQualeto, string tabla)
        {
            // Marks every unmarked row that maps to this destination item in this table. Rows
            // already marked are skipped, and a submit with nothing changed writes nothing.
            foreach (MIG_Migracion m in DC.MIG_Migracions.Where(m => m.Tabla == tabla && m.IDQualeto == idQualeto && !m.Migrado))
                m.Migrado = true;
            DC.SubmitChanges();
        }

        public static void EnviarEvento(PGEvento evento)
        {
            // When ServicioMigracion is null, nothing is sent.
            ServicioMigracion?.Servidor.EnviarEvento(ServicioMigracion, evento);
        }

        /// <summary>A plan sent as a notice: its source object, and whether it is a plan of cares.</summary>
        public class TareaCuidadoMigrada
        {
            /// <summary>
            /// Kept so the mapping can be written against this source ID once the notice's ID
            /// arrives.
            /// </summary>
            public object IDObjetoAMigrar { get; set; }

            public bool EsPlan { get; set; }

            public TareaCuidadoMigrada(object idObjetoAMigrar, bool esPlan)
            {
                IDObjetoAMigrar = idObjetoAMigrar;
                EsPlan = esPlan;
            }
        }

        /// <summary>The source's reason of an exported task (its ID there).</summary>
        public class TipoMotivo
        {
            public int ID { get; }

            public TipoMotivo(int id)
            {
                ID = id;
            }
        }

        /// <summary>A short pause between the reads of a long export, so the database serves others meanwhile.</summary>
        public static void Descansa()
        {
            // Each call waits 50 ms. An export that calls it after each of 200 reads waits about
            // 10 seconds in total.
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>A row whose item here is known by text (an ID of the destination, or "" for none).</summary>
        public static void NuevoRegistroMigracion(object objeto, string idQualeto, string tabla)
        {
            // Text that is not a whole number, such as "" or "abc", is recorded as destination ID
            // 0; "17" is recorded as 17.
            NuevoRegistroMigracion(objeto, int.TryParse(idQualeto, out int id) ? id : 0, tabla);
        }

        /// <summary>
        /// One object of the source: Validar, then found by its ID in MIG_Migracion (ExisteEnDestino) it is updated
        /// (ActualizarObjetoEnDestino), else it is created (NuevoObjetoEnDestino) and recorded there.
        /// </summary>
        public abstract class ObjetoMigrable
        {
            /// <summary>
            /// Sentinel ID. InsertarObjetoEnDestino writes no mapping row when it sees it, and
            /// ObjetoMigrablePlan returns it because the notice's real ID arrives later.
            /// </summary>
            public const int IDQualetoTemporal = int.MinValue;

            /// <summary>
            /// The source entity. Each subclass casts it to its own type, so an object of the wrong
            /// type throws InvalidCastException in IDObjetoAMigrar or in the writers.
            /// </summary>
            public object ObjetoAMigrar { get; set; }

            public object ObjetoDestino { get; set; }

            /// <summary>False: what is made is not recorded in MIG_Migracion (the source keeps its own mark).</summary>
            public bool GuardarObjetoEnTablaMigracion { get; set; } = true;

            /// <summary>Whether the object's zones are migrated too.</summary>
            public bool MigrarZonas { get; set; }

            /// <summary>
            /// Value of MIG_Migracion.Tabla for this kind of object. Room and bed override it, so
            /// their mappings are kept apart from plain zones.
            /// </summary>
            public abstract string TablaMigracion { get; }

            public abstract object IDObjetoAMigrar { get; }

            protected virtual void Validar()
            {
            }

            protected virtual void GuardarComoObjetoDestino()
            {
                // Default: the destination is the source object itself.
                ObjetoDestino = ObjetoAMigrar;
            }

            public virtual int? ExisteEnDestino
            {
                get
                {
                    // Marking the row Migrado during the lookup records that the object was seen
                    // in this run, even when the update that follows changes nothing.
                    int? id = BuscarIDQualetoDesdeIDOrigen(IDObjetoAMigrar, TablaMigracion);
                    if (id != null)
                        MarcarComoMigrado(id.Value, TablaMigracion);
                    return id;
                }
            }

            public abstract int NuevoObjetoEnDestino();

            /// <summary>
            /// The default update writes nothing and returns the existing ID unchanged.
            /// </summary>
            public virtual int? ModificarObjetoEnDestino(int id)
            {
                return id;
            }

            public virtual int InsertarObjetoEnDestino()
            {
                int id = NuevoObjetoEnDestino();
                // Skips the mapping for the placeholder ID or when the object keeps its own mark.
                // For example, a plan returns int.MinValue and gets no row here.
                if (id != IDQualetoTemporal && GuardarObjetoEnTablaMigracion)
                    NuevoRegistroMigracion(IDObjetoAMigrar, id, TablaMigracion);
                return id;
            }

            public virtual int? ActualizarObjetoEnDestino(int id)
            {
                return ModificarObjetoEnDestino(id);
            }

            public int? Migrar()
            {
                // Validar runs before anything is looked up or written, so it can throw or rewrite
                // inputs, such as a bed's parent ID, first.
                Validar();
                int? id = ExisteEnDestino;
                // A null lookup result means create; otherwise update. The int from creation is
                // widened to int?.
                return id == null ? InsertarObjetoEnDestino() : ActualizarObjetoEnDestino(id.Value);
            }
        }

        /// <summary>A zone (PLA_Zona) under IDPadre, of type IDTipoZona; a zone with a place type gets its place.</summary>
        public class ObjetoMigrableZona : ObjetoMigrable
        {
            /// <summary>
            /// Static, so other classes such as a plan or a bed's validation can name the table
            /// without an instance. The room and bed classes hide it with new.
            /// </summary>
            public static string NombreTablaMigracion => "Zona";

            public int? IDTipoZona { get; set; }

            /// <summary>
            /// Before BuscarPadre runs, this is the parent's source ID, and BuscarPadre swaps it
            /// for the destination ID. A value of 0 keeps the source zone's own parent.
            /// </summary>
            public int IDPadre { get; set; }

            public override string TablaMigracion => NombreTablaMigracion;

            public override object IDObjetoAMigrar => ((PLA_Zona)ObjetoAMigrar).ID;

            protected void BuscarPadre(string tablaPadre, string error)
            {
                int? id = BuscarIDQualetoDesdeIDOrigen(IDPadre, tablaPadre);
                // The source parent ID fills {0}. For example, a bed whose room 12 was not
                // migrated fails with 12 in the message.
                if (id == null)
                    throw new Exception(string.Format(error, IDPadre));
                IDPadre = id.Value;
            }

            protected override void GuardarComoObjetoDestino()
            {
                PLA_Zona origen = (PLA_Zona)ObjetoAMigrar;
                // Copies only name, description, type and parent. IDPadre 0 falls back to the
                // source parent: with a source parent of 5, IDPadre 0 gives 5, while IDPadre 9
                // gives 9.
                ObjetoDestino = new PLA_Zona { Nombre = origen.Nombre, Descripcion = origen.Descripcion, IDTipoZona = IDTipoZona, IDPadre = IDPadre == 0 ? origen.IDPadre : IDPadre };
            }

            /// <summary>Creates the zone, under the source's ID when no zone holds it (so others may name it).</summary>
            public override int NuevoObjetoEnDestino()
            {
                GuardarComoObjetoDestino();
                PLA_Zona zona = (PLA_Zona)ObjetoDestino;
                int id = ((PLA_Zona)ObjetoAMigrar).ID;
                // The raw insert writes only ID, name and type; the update at the end fills
                // description and parent. An ID of 0, or an ID already taken, goes to the normal
                // insert, where the database assigns the ID.
                if (id != 0 && !_DC.PLA_Zonas.Any(z => z.ID == id))
                    _DC.ExecuteCommand("INSERT INTO PLA_Zonas (ID, Nombre, IDTipoZona) VALUES ({0}, {1}, {2})", id, zona.Nombre, zona.IDTipoZona);
                else
                {
                    _DC.PLA_Zonas.InsertOnSubmit(zona);
                    _DC.SubmitChanges();
                    id = zona.ID;
                }
                // Creation always ends through the update, which copies the remaining fields and
                // may create the zone's place. The cast holds because that update always returns
                // the ID.
                return (int)ModificarObjetoEnDestino(id);
            }

            public override int? ModificarObjetoEnDestino(int id)
            {
                GuardarComoObjetoDestino();
                PLA_Zona origen = (PLA_Zona)ObjetoDestino;
                // First throws if the zone is missing. After the raw insert, this query reads the
                // new row from the database.
                PLA_Zona zona = _DC.PLA_Zonas.First(z => z.ID == id);
                zona.Nombre = origen.Nombre;
                zona.Descripcion = origen.Descripcion;
                zona.IDTipoZona = origen.IDTipoZona;
                zona.IDPadre = origen.IDPadre;
                PLA_TipoZona tipo = _DC.PLA_TipoZonas.FirstOrDefault(t => t.ID == zona.IDTipoZona);
                // A place is created only when the zone has none and its type names a place type.
                // A zone with no type, or with a type lacking a place type, gets no place.
                if (zona.IDPlaza == null && tipo?.IDTipoPlaza != null)
                    zona.CrearPlaza();
                _DC.SubmitChanges();
                return id;
            }
        }

        public class ObjetoMigrableHabitacion : ObjetoMigrableZona
        {
            /// <summary>
            /// The new keyword hides the zone's static name. TablaMigracion is overridden as well,
            /// because a static member is not virtual.
            /// </summary>
            public static new string NombreTablaMigracion => "Habitacion";

            public override string TablaMigracion => NombreTablaMigracion;
        }

        public class ObjetoMigrableCama : ObjetoMigrableZona
        {
            public static new string NombreTablaMigracion => "Cama";

            public override string TablaMigracion => NombreTablaMigracion;

            /// <summary>The bed's room must be migrated already.</summary>
            protected override void Validar()
            {
                // Looks up the room in the Habitacion table and replaces IDPadre with the
                // destination room's ID. A missing room throws before anything is written.
                BuscarPadre(ObjetoMigrableHabitacion.NombreTablaMigracion, "No se ha migrado la habitación {0} de la cama");
            }
        }

        /// <summary>A person (PAC_Persona); workers and clients add their own rows.</summary>
        public abstract class ObjetoMigrablePersona : ObjetoMigrable
        {
            /// <summary>
            /// Photo bytes from the source. A null value leaves the stored photo unchanged.
            /// </summary>
            public byte[] Imagen { get; set; }

            /// <summary>
            /// A subclass can return false to keep the existing photo even when Imagen is set.
            /// </summary>
            public virtual bool ActualizarImagen => true;

            public override object IDObjetoAMigrar => ((PAC_Persona)ObjetoAMigrar).ID;

            /// <summary>
            /// The default keeps the source document type ID; an override can map it to a
            /// destination type.
            /// </summary>
            public virtual int? BuscarTipoDocumento(int? idTipoDoc)
            {
                return idTipoDoc;
            }

            public override int NuevoObjetoEnDestino()
            {
                PAC_Persona persona = new PAC_Persona();
                // The person is inserted before Copiar and submitted, so the database assigns
                // persona.ID, which the update and the subclass rows need.
                _DC.PAC_Personas.InsertOnSubmit(persona);
                Copiar(persona);
                _DC.SubmitChanges();
                // The new person then goes through the full update, so Copiar runs a second time
                // and the worker or client rows are added there.
                return (int)ModificarObjetoEnDestino(persona.ID);
            }

            public override int? ModificarObjetoEnDestino(int id)
            {
                PAC_Persona persona = _DC.PAC_Personas.First(p => p.ID == id);
                Copiar(persona);
                // The person's values are stored before Actualizar adds the subclass rows, and a
                // second submit stores those rows.
                _DC.SubmitChanges();
                Actualizar(persona);
                _DC.SubmitChanges();
                return id;
            }

            private void Copiar(PAC_Persona persona)
            {
                PAC_Persona origen = (PAC_Persona)ObjetoAMigrar;
                persona.Nombre = origen.Nombre;
                persona.Apellido1 = origen.Apellido1;
                persona.Apellido2 = origen.Apellido2;
                // Joins only the non-blank parts with single spaces. For example, "A", null and
                // "B" give "A B".
                persona.NombreCompleto = string.Join(" ", new[] { origen.Nombre, origen.Apellido1, origen.Apellido2 }.Where(s => !string.IsNullOrWhiteSpace(s)));
                persona.Documento = origen.Documento;
                persona.IDTipoDocumento = BuscarTipoDocumento(origen.IDTipoDocumento);
                // A null source birth date keeps the stored date instead of clearing it.
                persona.FechaNacimiento = origen.FechaNacimiento ?? persona.FechaNacimiento;
                // A null source Activo counts as active.
                persona.Activo = origen.Activo ?? true;
                if (CopiarPIN)
                    persona.PIN = origen.PIN;
                if (Imagen != null && ActualizarImagen)
                    persona.Foto = new System.Data.Linq.Binary(Imagen);
            }

            /// <summary>
            /// Off by default, so PINs are copied only when a subclass turns this on; workers do so
            /// through MigrarPINTrabajador.
            /// </summary>
            protected virtual bool CopiarPIN => false;

            /// <summary>The worker's or client's rows of the person.</summary>
            protected abstract void Actualizar(PAC_Persona persona);

            /// <summary>Gives the client the place from fechaInicio on.</summary>
            public static void AsignarPlaza(CLI_Cliente cliente, int idPlaza, string observaciones, DateTime? fechaInicio)
            {
                // Adds an assignment without closing any other, and submits it at once. IDCliente
                // is the client's person ID, and a null start date becomes the current time.
                _DC.PLA_AsignacionPlazas.InsertOnSubmit(new PLA_AsignacionPlaza { IDCliente = cliente.IDPersona, IDPlaza = idPlaza, Observaciones = observaciones, FechaInicio = fechaInicio ?? DateTime.Now });
                _DC.SubmitChanges();
            }
        }

        /// <summary>A worker (TRA_Trabajador); with IDUsuario, a user too, recorded in TablaMigracionUsuario.</summary>
        public class ObjetoMigrableTrabajador : ObjetoMigrablePersona
        {
            public static string NombreTablaMigracion => "Trabajador";

            public override string TablaMigracion => NombreTablaMigracion;

            /// <summary>
            /// Mapping table for the user created from IDUsuario, kept separate from the worker's
            /// own table.
            /// </summary>
            public string TablaMigracionUsuario => "Usuario";

            /// <summary>
            /// Source user ID. It also becomes the new user's login as text, so 35 gives the login
            /// "35".
            /// </summary>
            public int? IDUsuario { get; set; }

            public int? IDGrupo { get; set; }

            public string TarjetaRFID { get; set; }

            /// <summary>Access profile (ACC_Perfils) given to the worker, if any.</summary>
            public int? IDPerfilAccesos { get; set; }

            /// <summary>Presence profile (PREA_Perfil) given to the worker, if any.</summary>
            public int? IDPerfilPresencia { get; set; }

            public virtual bool MigrarPINTrabajador => false;

            protected override void Actualizar(PAC_Persona persona)
            {
                // Reuses the person's worker row or creates one. NombreCompleto is refreshed on
                // every run.
                TRA_Trabajador trabajador = _DC.TRA_Trabajadors.FirstOrDefault(t => t.IDPersona == persona.ID);
                if (trabajador == null)
                    _DC.TRA_Trabajadors.InsertOnSubmit(trabajador = new TRA_Trabajador { IDPersona = persona.ID });
                trabajador.NombreCompleto = persona.NombreCompleto;
                if (IDUsuario != null)
                {
                    // A user is created only when the worker has none, so an existing user is kept
                    // even if IDUsuario changes.
                    if (trabajador.PGT_Usuario == null)
                    {
                        trabajador.PGT_Usuario = new PGT_Usuario { Login = IDUsuario.ToString() };
                        _DC.PGT_Usuarios.InsertOnSubmit(trabajador.PGT_Usuario);
                    }
                    // This submit assigns the new user's ID before that ID is recorded in the
                    // mapping table.
                    _DC.SubmitChanges();
                    // Checked first so that repeated runs do not add a second mapping for the same
                    // source user.
                    if (BuscarIDQualetoDesdeIDOrigen(IDUsuario, TablaMigracionUsuario) == null)
                        NuevoRegistroMigracion(IDUsuario, trabajador.PGT_Usuario.ID, TablaMigracionUsuario);
                }
                // The card becomes a Wiegand resource of the person only when no resource with
                // that serial is already linked to them. Blank cards are skipped.
                if (!string.IsNullOrWhiteSpace(TarjetaRFID) && !_DC.REC_Recursos.Any(r => r.NSerie == TarjetaRFID && r.IDPersona == persona.ID))
                    _DC.REC_Recursos.InsertOnSubmit(new REC_Recurso { Nombre = TarjetaRFID, NSerie = TarjetaRFID, IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.Wiegand, IDPersona = persona.ID });
                // Access and presence profiles are set only when the person has none yet, so a
                // later profile change in the source is not applied.
                if (IDPerfilAccesos != null && !_DC.ACC_Personas.Any(a => a.IDPersona == persona.ID))
                    _DC.ACC_Personas.InsertOnSubmit(new ACC_Persona { IDPersona = persona.ID, IDPerfil = IDPerfilAccesos });
                if (IDPerfilPresencia != null && !_DC.PREA_Perfil_Trabajadors.Any(p => p.IDTrabajador == persona.ID))
                    _DC.PREA_Perfil_Trabajadors.InsertOnSubmit(new PREA_Perfil_Trabajador { IDTrabajador = persona.ID, IDPerfil = IDPerfilPresencia.Value });
                _DC.SubmitChanges();
                // Runs after the submit, so the worker and the user exist when a subclass links
                // the user to a group. It is empty by default.
                AsociarUsuarioGrupo();
            }

            protected override bool CopiarPIN => MigrarPINTrabajador;

            protected virtual void AsociarUsuarioGrupo()
            {
            }
        }

        /// <summary>A client (CLI_Cliente) and the place the source gives it.</summary>
        public class ObjetoMigrableCliente : ObjetoMigrablePersona
        {
            public static string NombreTablaMigracion => "Cliente";

            public override string TablaMigracion => NombreTablaMigracion;

            protected override void Actualizar(PAC_Persona persona)
            {
                // The client row is created once per person. The submit and the link on persona
                // let ActualizarPlazaCliente read destino.CLI_Cliente.
                if (!_DC.CLI_Clientes.Any(c => c.IDPersona == persona.ID))
                {
                    CLI_Cliente cliente = new CLI_Cliente { IDPersona = persona.ID };
                    _DC.CLI_Clientes.InsertOnSubmit(cliente);
                    _DC.SubmitChanges();
                    persona.CLI_Cliente = cliente;
                }
                // Places are synced only when the source person carries client data.
                if (((PAC_Persona)ObjetoAMigrar).CLI_Cliente != null)
                    ActualizarPlazaCliente(persona, (PAC_Persona)ObjetoAMigrar);
            }

            /// <summary>The place of the source's first assignment becomes the client's current one.</summary>
            public virtual void ActualizarPlazaCliente(PAC_Persona destino, PAC_Persona origen)
            {
                PLA_AsignacionPlaza actual = destino.CLI_Cliente.PlazaActual();
                PLA_AsignacionPlaza nueva = origen.CLI_Cliente.PLA_AsignacionPlazas.FirstOrDefault();
                // Returns early when the source has no assignment or its place is already current.
                // For example, a current place of 4 and a source place of 4 change nothing.
                if (nueva == null || actual?.IDPlaza == nueva.IDPlaza)
                    return;
                // The current assignment is closed at the current time before the new one opens at
                // the source's start date, or at the current time if that date is null.
                if (actual != null)
                    actual.FechaFin = DateTime.Now;
                ObjetoMigrablePersona.AsignarPlaza(destino.CLI_Cliente, nueva.IDPlaza, nueva.Observaciones, nueva.FechaInicio);
            }
        }

        /// <summary>A reason of action (SBA_TipoMotivoAccion) with its parameters.</summary>
        public class ObjetoMigrableTipoMotivosAccion : ObjetoMigrable
        {
            public static string NombreTablaMigracion => "TipoMotivoAccion";

            public override string TablaMigracion => NombreTablaMigracion;

            public override object IDObjetoAMigrar => ((SBA_TipoMotivoAccion)ObjetoAMigrar).ID;

            /// <summary>
            /// Action type ID in the destination, set by the migrator rather than copied from the
            /// source.
            /// </summary>
            public int IDTipoAccion { get; set; }

            /// <summary>
            /// Only ObjetoMigrableTipoMotivosAccionParametro items in this list are migrated; other
            /// items are ignored.
            /// </summary>
            public List<ObjetoMigrable> ListaParametros { get; set; } = new List<ObjetoMigrable>();

            public override int NuevoObjetoEnDestino()
            {
                SBA_TipoMotivoAccion motivo = new SBA_TipoMotivoAccion();
                _DC.SBA_TipoMotivoAccions.InsertOnSubmit(motivo);
                // Insert and update share Guardar. The cast holds because Guardar always returns
                // the reason's ID.
                return (int)Guardar(motivo);
            }

            public override int? ModificarObjetoEnDestino(int id)
            {
                return Guardar(_DC.SBA_TipoMotivoAccions.First(m => m.ID == id));
            }

            private int? Guardar(SBA_TipoMotivoAccion motivo)
            {
                SBA_TipoMotivoAccion origen = (SBA_TipoMotivoAccion)ObjetoAMigrar;
                motivo.Nombre = origen.Nombre;
                motivo.Descripcion = origen.Descripcion;
                motivo.IDTipoAccion = IDTipoAccion;
                motivo.RealizarEnHabitacion = origen.RealizarEnHabitacion;
                motivo.Activo = origen.Activo;
                // Submitted before the parameters, so a new reason has its ID when each parameter
                // is linked to it.
                _DC.SubmitChanges();
                foreach (ObjetoMigrableTipoMotivosAccionParametro parametro in ListaParametros.OfType<ObjetoMigrableTipoMotivosAccionParametro>())
                {
                    parametro.IDTipoMotivoAccion = motivo.ID;
                    // Each parameter runs its own Migrar, so it is looked up in its own mapping
                    // table and inserted or updated independently.
                    parametro.Migrar();
                }
                return motivo.ID;
            }
        }

        /// <summary>A parameter of a reason, with its list values.</summary>
        public class ObjetoMigrableTipoMotivosAccionParametro : ObjetoMigrable
        {
            public static string NombreTablaMigracion => "TipoMotivoAccionParametro";

            public override string TablaMigracion => NombreTablaMigracion;

            public bool GenerateCustomId { get; set; }

            public string CustomId { get; set; }

            /// <summary>
            /// With GenerateCustomId, the mapping key is CustomId instead of the source row's ID. A
            /// null CustomId gives a null key.
            /// </summary>
            public override object IDObjetoAMigrar => GenerateCustomId ? CustomId : (object)((SBA_TipoMotivoAccionParam)ObjetoAMigrar).ID;

            public int IDTipoMotivoAccion { get; set; }

            public List<ObjetoMigrable> ListaValores { get; set; } = new List<ObjetoMigrable>();

            public override int NuevoObjetoEnDestino()
            {
                SBA_TipoMotivoAccionParam parametro = new SBA_TipoMotivoAccionParam();
                _DC.SBA_TipoMotivoAccionParams.InsertOnSubmit(parametro);
                return (int)Guardar(parametro);
            }

            public override int? ModificarObjetoEnDestino(int id)
            {
                return Guardar(_DC.SBA_TipoMotivoAccionParams.First(p => p.ID == id));
            }

            private int? Guardar(SBA_TipoMotivoAccionParam parametro)
            {
                SBA_TipoMotivoAccionParam origen = (SBA_TipoMotivoAccionParam)ObjetoAMigrar;
                parametro.IDTipoMotivoAccion = IDTipoMotivoAccion;
                parametro.Nombre = origen.Nombre;
                parametro.Prioridad = origen.Prioridad;
                parametro.Activo = origen.Activo;
                parametro.Obligatorio = origen.Obligatorio;
                parametro.IDTipoParametro = origen.IDTipoParametro;
                parametro.ValorPorDefecto = origen.ValorPorDefecto;
                parametro.Configuracion = origen.Configuracion;
                // Submitted first, so a new parameter has its ID before its list values are
                // linked.
                _DC.SubmitChanges();
                foreach (ObjetoMigrableValorLista valor in ListaValores.OfType<ObjetoMigrableValorLista>())
                {
                    valor.IDParametro = parametro.ID;
                    valor.Migrar();
                }
                return parametro.ID;
            }
        }

        /// <summary>A value of a list parameter.</summary>
        public class ObjetoMigrableValorLista : ObjetoMigrable
        {
            public static string NombreTablaMigracion => "ValorLista";

            public override string TablaMigracion => NombreTablaMigracion;

            public bool GenerateCustomId { get; set; }

            public string CustomId { get; set; }

            /// <summary>
            /// Same key choice as the parameter: CustomId when GenerateCustomId is set, otherwise
            /// the source row's ID.
            /// </summary>
            public override object IDObjetoAMigrar => GenerateCustomId ? CustomId : (object)((SBA_TipoMotivoAccionParam_ListaValore)ObjetoAMigrar).ID;

            public int IDParametro { get; set; }

            public override int NuevoObjetoEnDestino()
            {
                SBA_TipoMotivoAccionParam_ListaValore valor = new SBA_TipoMotivoAccionParam_ListaValore();
                _DC.SBA_TipoMotivoAccionParam_ListaValores.InsertOnSubmit(valor);
                return (int)Guardar(valor);
            }

            public override int? ModificarObjetoEnDestino(int id)
            {
                return Guardar(_DC.SBA_TipoMotivoAccionParam_ListaValores.First(v => v.ID == id));
            }

            private int? Guardar(SBA_TipoMotivoAccionParam_ListaValore valor)
            {
                SBA_TipoMotivoAccionParam_ListaValore origen = (SBA_TipoMotivoAccionParam_ListaValore)ObjetoAMigrar;
                valor.IDParametro = IDParametro;
                valor.Texto = origen.Texto;
                valor.Prioridad = origen.Prioridad;
                // Deleted values are copied with their Eliminado flag rather than skipped.
                valor.Eliminado = origen.Eliminado;
                _DC.SubmitChanges();
                return valor.ID;
            }
        }

        /// <summary>
        /// A plan (an SBA_Aviso with its periodic schedule) sent to part 016 as a new notice; its MIG_Migracion row is
        /// written when 016 tells the notice's ID (Servicio_Migracion, SAEvento_NuevoAvisoCreado). A plan counts as
        /// existing only while its row is marked Migrado.
        /// </summary>
        public class ObjetoMigrablePlan : ObjetoMigrable
        {
            public static string NombreTablaMigracion => "Plan";

            public override string TablaMigracion => NombreTablaMigracion;

            /// <summary>
            /// Source plan key as text, used as the mapping key.
            /// </summary>
            public string IDPlan { get; set; }

            public override object IDObjetoAMigrar => IDPlan;

            /// <summary>Source ID of the plan's reason (in the reasons' migration table).</summary>
            public object IDMotivoAccion { get; set; }

            public int IDMotivoAccionResiplus { get; set; }

            public int? IDUsuario { get; set; }

            public string ParamTypeId { get; set; }

            public string ValueId { get; set; }

            /// <summary>
            /// Schedule passed into the notice unchanged.
            /// </summary>
            public SAProgramacionAviso ProgramacionPeriodica { get; set; }

            /// <summary>
            /// When null, the reason is loaded from the destination using the mapped
            /// IDMotivoAccion.
            /// </summary>
            public SAMotivoCodificacion Motivo { get; set; }

            public override int? ExisteEnDestino
            {
                get
                {
                    string id = IDPlan;
                    // Unlike the base lookup, rows not marked Migrado are ignored and nothing is
                    // marked. A plan whose row exists but is unmarked therefore counts as missing
                    // and is sent again as a new notice.
                    return _DC.MIG_Migracions.Where(m => m.Tabla == TablaMigracion && m.Objeto == id && m.Migrado).Select(m => (int?)m.IDQualeto).FirstOrDefault();
                }
            }

            public override int NuevoObjetoEnDestino()
            {
                SBA_Aviso plan = (SBA_Aviso)ObjetoAMigrar;
                // The event's GUID becomes the notice's GuidAviso, which keys
                // TareasCuidadosMigradas so the reply can be matched back to this plan.
                SAEvento_CrearNuevoAviso evento = new SAEvento_CrearNuevoAviso();
                // The source's integer assignment type is cast directly to SATipoAsignacionAviso,
                // so both must use the same values.
                SAAviso aviso = new SAAviso
                {
                    GuidAviso = evento.GUID.ToString(),
                    IDTipoAviso = plan.IDTipoAviso,
                    TipoAsignacion = (SATipoAsignacionAviso)plan.IDTipoAsignacion,
                    FechaCreacion = plan.FechaCreacion,
                    Texto = plan.Texto,
                    TextoExtra = plan.TextoExtra,
                    Prioridad = plan.Prioridad,
                    HoraFinEsperada = plan.HoraFinEsperada,
                    Programacion = ProgramacionPeriodica,
                    Motivo = Motivo
                };
                int? idMotivo = BuscarIDQualetoDesdeIDOrigen(IDMotivoAccion, ObjetoMigrableTipoMotivosAccion.NombreTablaMigracion);
                // An explicit Motivo wins; otherwise the mapped reason is loaded. With neither,
                // the notice has no reason and IDTipoMotivo stays null.
                if (aviso.Motivo == null && idMotivo != null)
                    aviso.Motivo = SAMotivoCodificacion.DeBD(idMotivo.Value, _DC, default(UsoDelTipoMotivoAccion), true);
                aviso.IDTipoMotivo = aviso.Motivo?.ID;
                // The plan's reference is looked up as a migrated client. When found, the notice
                // refers to that client and takes the first zone listed for them, or no zone if
                // none is listed.
                int? idCliente = plan.IDReferencia == null ? null : BuscarIDQualetoDesdeIDOrigen(plan.IDReferencia, ObjetoMigrableCliente.NombreTablaMigracion);
                if (idCliente != null)
                {
                    aviso.Referencia = new SAActorAviso_Cliente { ID = idCliente.Value };
                    aviso.IDZona = _DC.VPLA_ClienteZonas.Where(v => v.IDCliente == idCliente.Value).Select(v => (int?)v.IDZona).FirstOrDefault();
                }
                evento.Aviso = aviso;
                // Registered before the event is sent, so the entry exists before any reply to it.
                // The lock guards the shared static map.
                lock (TareasCuidadosMigradas)
                    TareasCuidadosMigradas[aviso.GuidAviso] = new TareaCuidadoMigrada(IDObjetoAMigrar, true);
                EnviarEvento(evento);
                // Returns the placeholder, so InsertarObjetoEnDestino writes no mapping row now.
                return IDQualetoTemporal;
            }
        }

        /// <summary>A finished task sent to the source.</summary>
        public class ObjetoMigrableTarea
        {
            public static string NombreTablaMigracion => "Tarea";
        }

        /// <summary>A finished alarm sent to the source.</summary>
        public class ObjetoMigrableAlarma
        {
            public static string NombreTablaMigracion => "Alarma";

            /// <summary>How the dates of an exported alarm are written.</summary>
            public const string FORMATO_FECHA = "yyyy-MM-dd HH:mm:ss";
        }

        /// <summary>A terminal (REC_Recurso) of the source related to one here.</summary>
        public class ObjetoMigrableTerminal : ObjetoMigrable
        {
            public static string NombreTablaMigracion => "Terminal";

            public override string TablaMigracion => NombreTablaMigracion;

            public override object IDObjetoAMigrar => ((REC_Recurso)ObjetoAMigrar).ID;

            public override int NuevoObjetoEnDestino()
            {
                // Copies only name, serial and type. There is no update override, so an existing
                // terminal is left as it is and the base update returns its ID.
                REC_Recurso recurso = new REC_Recurso { Nombre = ((REC_Recurso)ObjetoAMigrar).Nombre, NSerie = ((REC_Recurso)ObjetoAMigrar).NSerie, IDTipoRecurso = ((REC_Recurso)ObjetoAMigrar).IDTipoRecurso };
                _DC.REC_Recursos.InsertOnSubmit(recurso);
                _DC.SubmitChanges();
                // Submitted so the new ID is known for the mapping row that
                // InsertarObjetoEnDestino writes.
                return recurso.ID;
            }
        }
    }
}
