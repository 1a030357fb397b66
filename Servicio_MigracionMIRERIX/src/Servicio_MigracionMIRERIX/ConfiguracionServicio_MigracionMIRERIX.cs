/*
 * Holds the settings for migrating data from a remote web service into the local database, and
 * adds the interactive parts of its configuration form. InicializarConfiguracion inserts a
 * connection-test button and three buttons that open a matching dialog for zones, workers and
 * residents. PostLayoutGestorClase then hooks the change handlers and applies the task licence.
 * Each matching dialog pairs a remote list with a local list read from a fresh BDDataContext. The
 * remote list comes from creating a MigradorMIRERIX, connecting, enumerating a specialised
 * migrator's ListaObjetosAMigrar and disconnecting, with the static Migrador._DC created on
 * demand. Validar enforces the minimum interval between runs and the valid hour for daily runs.
 */
namespace Servicio_MigracionMIRERIX
{
    using BD;
    using PAComun.Clases.ServicioMigracion;
    using PGNucleo;
    using static PGNucleo.GestorClase;
    using Servicio_Migracion.Clases.ServicioMigracion;
    using global::Servicio_MigracionMIRERIX.Migradores;
    using static Servicio_Migracion.Migrador;
    using Migrador = Servicio_Migracion.Migrador;
    using static Servicio_Migracion.Ventanas.UCRelacionarElementos;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Settings for the Mirerix migration. Fields marked Browsable(false) stay out of the property
    /// grid but are still serialized; the buttons and the licence-driven visibility are added at
    /// layout time.
    /// </summary>
    public class ConfiguracionServicio_MigracionMIRERIX : Servicio_Migracion.Clases.ServicioMigracion.ConfiguracionServicioMigracion
    {
        /// <summary>
        /// Connection parameters for the remote service, grouped under one category.
        /// Obligatorio(true) marks each of them as mandatory in the form. ComprobarConexionWS_Click
        /// reads the first three by their exact property names, so a rename must also be made
        /// there. The connection-test button is inserted right after MirerixIdCentroResidencial.
        /// </summary>
        [Category("0_ParametrosAPI")]
        [Obligatorio(true)]
        public string URLMirerixService { get; set; } = "";

        [Category("0_ParametrosAPI")]
        [Obligatorio(true)]
        public string MirerixUser { get; set; } = "";

        [Category("0_ParametrosAPI")]
        [Obligatorio(true)]
        public string MirerixPassword { get; set; } = "";

        /// <summary>
        /// Defaults to 1 on a new instance. The value is saved with the rest of the settings and is
        /// not read anywhere in this class.
        /// </summary>
        [Category("0_ParametrosAPI")]
        [Obligatorio(true)]
        public int MirerixIdCentroResidencial { get; set; } = 1;

        /// <summary>
        /// Zone type IDs used to pick which local zones are offered for matching. Zones of the
        /// first type are labelled as rooms and those of the second as beds (see
        /// GetListaZonasQualeto).
        /// </summary>
        private Nullable<int> _IDZonaHabitacion = 1;

        private Nullable<int> _IDZonaCama = 2;

        private int _DiasImportarTareas;

        /// <summary>
        /// Optional default access profile for workers. The combo takes its choices from
        /// _PerfilesAccesoTrabajadores, showing each ParCombo's Texto and storing its Valor.
        /// Leaving it unset keeps the value null.
        /// </summary>
        [Category("9_PerfilesDefecto")]
        [Combo("_PerfilesAccesoTrabajadores", "Texto", "Valor")]
        [ObligatorioAttribute(false)]
        public Nullable<int> PerfilAccesoTrabajadores { get; set; }

        [XmlIgnore()]
        [Browsable(false)]
        public List<ParCombo> _PerfilesAccesoTrabajadores
        {
            get
            {
                // A new data context is opened on every read of the property. ToList runs the
                // query before the using block disposes the context, so the returned list no
                // longer depends on the database connection. The profiles come back ordered by
                // Nombre, each as a name/ID pair.
                using (BDDataContext dc = new BDDataContext())
                { 
                    return dc.ACC_Perfils.OrderBy(t => t.Nombre).Select(t => new ParCombo(t.Nombre, t.ID)).ToList(); 
                }
            }
        }

        [Category("9_PerfilesDefecto")]
        [Combo("_PerfilesPresenciaTrabajadores", "Texto", "Valor")]
        [ObligatorioAttribute(false)]
        public Nullable<int> PerfilPresenciaTrabajadores { get; set; }

        [XmlIgnore()]
        [Browsable(false)]
        public List<ParCombo> _PerfilesPresenciaTrabajadores
        {
            get
            {
                // Same pattern as _PerfilesAccesoTrabajadores, but reading the presence profiles.
                // XmlIgnore keeps this computed list out of the saved settings.
                using (BDDataContext dc = new BDDataContext())
                {
                    return dc.PREA_Perfils.OrderBy(t => t.Nombre).Select(t => new ParCombo(t.Nombre, t.ID)).ToList();
                }
            }
        }

        [Browsable(false)]
        public bool MigrarTrabajadoresBaja { get; set; }

        [Browsable(false)]
        public bool MigrarGruposTrabajadores { get; set; } = true;

        [Browsable(false)]
        public bool SoloSituacionActualCliente { get; set; }

        [Browsable(false)]
        public bool MigrarObservacionesClientes { get; set; }

        [Browsable(false)]
        public int DiasImportarTareas { get; set; }

        [Browsable(false)]
        public string ServidorBD { get; set; }

        [Browsable(false)]
        public string BaseDatos { get; set; }

        [Browsable(false)]
        public string UsuarioBD { get; set; }

        [Browsable(false)]
        public string PasswordBD { get; set; }

        [Browsable(false)]
        public string URL { get; set; }

        [Browsable(false)]
        public string EmpresaGesterapia { get; set; }

        [Browsable(false)]
        public string URLResiPlusWebService { get; set; }

        [Browsable(false)]
        public int PuertoResiPlusWebService { get; set; }

        [Browsable(false)]
        public string UsuarioResiPlusWebService { get; set; }

        [Browsable(false)]
        public string PasswordResiPlusWebService { get; set; }

        [Browsable(false)]
        public int IDOrigenDatos { get; set; }

        /// <summary>
        /// The default is computed when the object is constructed: the day before the current date,
        /// at midnight. A value loaded from saved settings replaces it.
        /// </summary>
        [Browsable(false)]
        public DateTime FechaInicioExportarAlarmas { get; set; } = DateTime.Today.AddDays(-1);

        [Browsable(false)]
        public bool UsarTrabajadorCodificacion { get; set; }

        [Browsable(false)]
        public Nullable<int> IDZonaHabitacion { get; set; }

        [Browsable(false)]
        public Nullable<int> IDZonaCama { get; set; }

        [Browsable(false)]
        public int IDTipoTerminal { get; set; }

        [Browsable(false)]
        public long IDUltimoFichajeMigrado { get; set; }

        /// <summary>
        /// Passed to the three matching click handlers. Those lambdas read this.Tipo when the
        /// button is clicked, so a value set after InicializarConfiguracion is still the one they
        /// see.
        /// </summary>
        [Browsable(false)]
        public TipoMigracion Tipo { get; set; } = TipoMigracion.Configuracion;

        public ConfiguracionServicio_MigracionMIRERIX()
        {
        }

        /// <summary>
        /// LIST and YESNO share the value -1. Casting -1 to this enum therefore gives a value that
        /// compares equal to both names.
        /// </summary>
        public enum TipoParametro
        {
            TEXT = -3,

            CHECK = -4,

            NUMERIC = -2,

            LIST = -1,

            YESNO = -1,
        }
        
        /// <summary>
        /// Turns the interval unit into a minute factor, then requires factor × TiempoMigracion to
        /// be at least 5. HoraMigracion is checked only for daily runs and for any unrecognised
        /// unit.
        /// </summary>
        public override void Validar()
        {
            int minutos;

            // Worked values: Minutos with TiempoMigracion 3 gives 1 × 3 = 3, which throws. Horas
            // with TiempoMigracion 1 gives 60, which passes. Dias with HoraMigracion 24 throws
            // before the interval is checked.
            switch (base.UnidadesMigracion)
            {
                case PAComun.Clases.ServicioMigracion.TipoUnidadTiempoMigracion.Minutos:
                    minutos = 1;
                    break;

                case PAComun.Clases.ServicioMigracion.TipoUnidadTiempoMigracion.Horas:
                    minutos = 60;
                    break;

                case PAComun.Clases.ServicioMigracion.TipoUnidadTiempoMigracion.Dias:
                    minutos = 1440; // 24 horas * 60 minutos
                    if (base.HoraMigracion < 0 || base.HoraMigracion > 23)
                    {
                        throw new Exception(PAComun.Properties.Resources.ServicioMigracion_LaHoraDeMigracionDebeEstarComprendidaEntreLas0_Etc);
                    }
                    break;
                // Any other unit is treated like days: factor 1440, and HoraMigracion must be
                // within 0–23.
                default:
                    minutos = 1440;
                    if (base.HoraMigracion < 0 || base.HoraMigracion > 23)
                    {
                        throw new Exception(PAComun.Properties.Resources.ServicioMigracion_LaHoraDeMigracionDebeEstarComprendidaEntreLas0_Etc);
                    }
                    break;
            }


            // The base class's TiempoMigracion is multiplied here without a separate check. A zero
            // or negative interval gives a product below 5 and is rejected too.
            if ((minutos * base.TiempoMigracion) < 5)
            {
                throw new Exception(PAComun.Properties.Resources.ServicioMigracion_ElTiempoMinimoEntreDosMigracionesConsecutivasE_Etc);
            }
        }
        
        /// <summary>
        /// Returns false, after an error message, when the form has no MirerixPassword field. In
        /// that case no buttons are added. Otherwise it masks the password field and inserts four
        /// buttons, each placed directly after the field it relates to. Those fields are
        /// MirerixIdCentroResidencial, MigrarZonas, MigrarTrabajadores and MigrarClientes, and all
        /// of them must be present in gc.
        /// </summary>
        public override bool InicializarConfiguracion(GestorClase gc, bool contextoServidor)
        {
            Campo campoPassword = gc["MirerixPassword"];

            if (campoPassword == null)
            {
                PGMessageBox.Error("Contraseña de acceso al servicio Mirerix no configurada.");
                return false;
            }

            (campoPassword as CampoTexto).Password = true;

            // Botón comprobar conexión con el servicio Mirerix
            CampoBoton botonTestConexion = new CampoBoton()
            {
                Nombre = "ComprobarConexionWS",
                Etiqueta = PAComun.Properties.Resources.ServicioMigracion_ComprobarConexionConElWebService,
                TextoAyuda = PAComun.Properties.Resources.ServicioMigracion_PulseEnElBotonParaComprobarSiLaDireccionDelWeb_Etc,
                TextoBoton = PAComun.Properties.Resources.ServicioMigracion_PulseAquiParaValidarLaConexion,                
            };

            // The lambda captures gc and passes it as the eventSender argument.
            // ComprobarConexionWS_Click casts that argument back to GestorClase to read the
            // current form values, so the handler depends on receiving gc here rather than the
            // event's own sender.
            botonTestConexion.Click += (object sender, CampoBoton campo, EventArgs e) => { ComprobarConexionWS_Click(gc, botonTestConexion, e); };
            
            // The button goes one position after the centre ID field, so it appears below the four
            // connection parameters.
            gc.Configuracion.Insert(gc.Configuracion.IndexOf(gc["MirerixIdCentroResidencial"]) + 1, botonTestConexion);

            // Botón relacionar zonas
            CampoBoton btnRelacionarZonasMellera = new PGNucleo.GestorClase.CampoBoton()
            {
                Nombre = "RelacionarZonas",
                Etiqueta = Properties.Resources.RelacionarZonas,
                TextoAyuda = Properties.Resources.PulseEnElBotonParaAbrirLaVentanaYRelacionarZonas,
                TextoBoton = Properties.Resources.PulseAquiParaRelacionarZonas
            };

            // The handler receives the event's own arguments plus this.Tipo, read at click time.
            btnRelacionarZonasMellera.Click += (object sender, CampoBoton campo, EventArgs e) => { RelacionarZonas_Click(sender, campo, e, this.Tipo); };

            // Places the zone-matching button directly after the MigrarZonas option.
            gc.Configuracion.Insert(gc.Configuracion.IndexOf(gc["MigrarZonas"]) + 1, btnRelacionarZonasMellera);

            // Botón relacionar trabajadores
            CampoBoton btnRelacionarTrabajadoresMellera = new PGNucleo.GestorClase.CampoBoton()
            {
                Nombre = "RelacionarTrabajadores",
                Etiqueta = "Relacionar trabajadores",
                TextoAyuda = "Pulse el botón para abrir la ventana y relacionar trabajadores",
                TextoBoton = "Relacionar trabajadores"
            };

            btnRelacionarTrabajadoresMellera.Click += (object sender, CampoBoton campo, EventArgs e) => { RelacionarTrabajadores_Click(sender, campo, e, this.Tipo); };

            // Places the worker-matching button directly after the MigrarTrabajadores option.
            gc.Configuracion.Insert(gc.Configuracion.IndexOf(gc["MigrarTrabajadores"]) + 1, btnRelacionarTrabajadoresMellera);

            // Botón relacionar residentes
            CampoBoton btnRelacionarClientesMellera = new PGNucleo.GestorClase.CampoBoton()
            {
                Nombre = "RelacionarClientes",
                Etiqueta = "Relacionar residentes",
                TextoAyuda = "Pulse el botón para abrir la ventana y relacionar residentes",
                TextoBoton = "Relacionar residentes"
            };

            btnRelacionarClientesMellera.Click += (object sender, CampoBoton campo, EventArgs e) => { RelacionarClientes_Click(sender, campo, e, this.Tipo); };

            // Places the resident-matching button directly after the MigrarClientes option.
            gc.Configuracion.Insert(gc.Configuracion.IndexOf(gc["MigrarClientes"]) + 1, btnRelacionarClientesMellera);

            return true;
        }

        /// <summary>
        /// Tests the connection with the URL, user and password currently typed in the form, so
        /// unsaved edits can be checked. Each value is read in its own try block, so a missing
        /// field or an empty value produces its own specific message. Every failure ends in the
        /// outer catch, which shows the message as a warning rather than letting it escape the
        /// click.
        /// </summary>
        void ComprobarConexionWS_Click(object eventSender, CampoBoton campo, EventArgs eventArgs)
        {
            try
            {
                GestorClase gc = eventSender as GestorClase;

                string url;
                string usuario;
                string password;

                try
                {
                    url = gc["URLMirerixService"].Valor.ToString();
                }
                catch
                {
                    throw new Exception(Properties.Resources.Servicio_Migracion_Mirerix_TestConexionFalloURL);
                }

                try
                {
                    usuario = gc["MirerixUser"].Valor.ToString();
                }
                catch
                {
                    throw new Exception(Properties.Resources.Servicio_Migracion_Mirerix_TestConexionFalloUsuario);
                }

                try
                {
                    password = gc["MirerixPassword"].Valor.ToString();
                }
                catch
                {
                    throw new Exception(Properties.Resources.Servicio_Migracion_Mirerix_TestConexionFalloPassword);
                }

                // The migrator is built from this configuration object. The values under test are
                // the ones passed explicitly to ComprobarConexion on the next lines.
                MigradorMIRERIX migrador = new MigradorMIRERIX(this);

                try
                {
                    migrador.ComprobarConexion(url, usuario, password);
                    PGNucleo.PGMessageBox.Mensaje(Properties.Resources.Servicio_Migracion_Mirerix_TestConexionCorrecta);
                }
                catch (Exception)
                {
                    // Any exception from the connection test is replaced by a fixed two-line
                    // message, so the underlying error text is not shown to the user.
                    throw new Exception(Properties.Resources.Servicio_Migracion_Mirerix_TestConexionFalloConexion + Environment.NewLine + Properties.Resources.Servicio_Migracion_Mirerix_TestConexionFalloConexion2);
                }
            }
            catch (Exception ex)
            {
                PGNucleo.PGMessageBox.Avisar(ex.Message);
            }
        }

        /// <summary>
        /// Builds the remote zone list first. If that list is empty, the method returns without
        /// opening the dialog; a read error has already been reported inside ObtenerListaZonasWS.
        /// </summary>
        private void RelacionarZonas_Click(object sender, CampoBoton campo, EventArgs e, TipoMigracion tipo)
        {
            List<ElementoAsociable> listaMellera1 = new List<ElementoAsociable>();
            listaMellera1 = ObtenerListaZonasWS();

            if (listaMellera1.Count == 0)
            {
                return;
            }

            Servicio_Migracion.Ventanas.UCRelacionarElementos ucRelacionarZonas = new Servicio_Migracion.Ventanas.UCRelacionarElementos("Mirerix");

            ucRelacionarZonas.ListaResiPlus = listaMellera1;
            ucRelacionarZonas.ListaQualeto = GetListaZonasQualeto();
            // Zones use the IDString variant because remote zone entries carry their identifier in
            // IDString and have ID set to -1.
            ucRelacionarZonas.ListaAsociaciones = GetAsociacionesIdString(ucRelacionarZonas, ucRelacionarZonas.ListaQualeto, ucRelacionarZonas.ListaResiPlus);

            // The dialog is modal and disposed when it closes. Accept returns whatever
            // UCRelacionarElementos.Guardar returns, while Cancel always returns true.
            using (PGDialogoModal dialogo = new PGDialogoModal())
            {
                dialogo.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;

                dialogo.OnCancelar += DialogoModalUCRelacionarZonas_OnCancelar;

                dialogo.OnAceptar += DialogoModalUCRelacionarZonas_OnAceptar;

                dialogo.Mostrar("Relacionar Zonas", "Relaciona las Zonas de Mirerix y QualeTo", ucRelacionarZonas, PGDialogoModal.TModo.DialogoAceptarCancelar);
            }
        }

        /// <summary>
        /// Connects, lists the remote zone objects as ElementoAsociable entries, then disconnects.
        /// On any exception it warns the user, tries to disconnect while ignoring any error from
        /// that, and returns an empty list, which makes the caller skip the dialog.
        /// </summary>
        private List<ElementoAsociable> ObtenerListaZonasWS()
        {
            List<ElementoAsociable> listaMellera = new List<ElementoAsociable>();
            MigradorMIRERIX migrador = null;

            try
            {                
                migrador = new MigradorMIRERIX(this);
                
                migrador.Configuracion = this;

                migrador.Conectar();

                // The zone migrator receives the same configuration both through its constructor
                // and through the assignment on the next line.
                MigradorZonasMirerix migradorZonas = new MigradorZonasMirerix(true, migrador.Configuracion, null);
                migradorZonas.Configuracion = this;

                // Migrador._DC is static and shared by all migrators. It is created only if
                // absent, and this happens before ListaObjetosAMigrar is enumerated; an existing
                // context is reused as it is.
                if (Migrador._DC == null)
                {
                    Migrador._DC = new BD.BDDataContext();
                }

                foreach (ObjetoMigrable objMigrable in migradorZonas.ListaObjetosAMigrar)
                {
                    ElementoAsociable elementoMellera = new ElementoAsociable();

                    // Two shapes of object arrive here. Zones are keyed by a string built from
                    // IDObjetoAMigrar, with ID set to -1. Anything else is cast to REC_Recurso and
                    // keyed by its numeric ID, with its NSerie used as the name.
                    if (objMigrable.ObjetoAMigrar is BD.PLA_Zona)
                    {
                        elementoMellera.ID = -1;
                        elementoMellera.UsarIDString = true;
                        elementoMellera.IDString = (objMigrable.IDObjetoAMigrar).ToString();
                        // Labels take the form "(table) name". For example, table Habitacion with
                        // zone 101 gives "(Habitacion) 101", so entries of different kinds can be
                        // told apart in one list.
                        elementoMellera.Nombre = string.Format("({0}) {1}", objMigrable.TablaMigracion, (objMigrable.ObjetoAMigrar as PLA_Zona).Nombre);
                    }
                    else
                    {
                        elementoMellera.ID = (objMigrable.ObjetoAMigrar as BD.REC_Recurso).ID;
                        elementoMellera.Nombre = string.Format("({0}) {1}", objMigrable.TablaMigracion, (objMigrable.ObjetoAMigrar as BD.REC_Recurso).NSerie);
                    }

                    // TablaTipo must match the TablaTipo of local entries for the association
                    // lookup to pair them, because both GetAsociaciones variants filter by equal
                    // TablaTipo on each side.
                    elementoMellera.TablaTipo = objMigrable.TablaMigracion;

                    listaMellera.Add(elementoMellera);
                }

                migrador.Desconectar();

                return listaMellera;
            }
            catch (Exception ex)
            {
                PGMessageBox.Avisar("Error leyendo las zonas de Mirerix: " + ex.Message);

                // Desconectar en caso de error
                try
                {
                    if (migrador != null)
                    {
                        migrador.Desconectar();
                    }
                }
                catch
                {
                }

                return new List<ElementoAsociable>();
            }
        }

        /// <summary>
        /// Lists local zones of the room and bed types, followed by every terminal resource of the
        /// three listed types. Any database error is shown as a warning and gives an empty list.
        /// </summary>
        private List<ElementoAsociable> GetListaZonasQualeto()
        {
            List<ElementoAsociable> listaQualeto = new List<ElementoAsociable>();

            ObjetoMigrableCama omCama = new ObjetoMigrableCama();
            ObjetoMigrableHabitacion omHabitacion = new ObjetoMigrableHabitacion();
            ObjetoMigrableTerminal omTerminal = new ObjetoMigrableTerminal();

            try
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    // The filter uses the private fields _IDZonaHabitacion and _IDZonaCama, which
                    // hold 1 and 2, and not the serialized IDZonaHabitacion and IDZonaCama
                    // properties. A zone of any other type is left out.
                    foreach (BD.PLA_Zona zona in dc.PLA_Zonas.Where(x => x.IDTipoZona == this._IDZonaHabitacion || x.IDTipoZona == this._IDZonaCama))
                    {
                        ElementoAsociable elementoQualeto = new ElementoAsociable()
                        {
                            ID = zona.ID,
                            Nombre = zona.Nombre,
                            TablaTipo = zona.IDTipoZona == this._IDZonaHabitacion ? omHabitacion.TablaMigracion : omCama.TablaMigracion
                        };

                        elementoQualeto.Nombre = string.Format("({0}) {1}", elementoQualeto.TablaTipo, elementoQualeto.Nombre);

                        listaQualeto.Add(elementoQualeto);
                    }

                    //   RECURSOS Terminales
                    var qTerminales = dc.REC_Recursos.Where(x => x.IDTipoRecurso == BD.REC_Recurso.TIPORECURSO_ID_TERMINALGESTERAPIA
                        || x.IDTipoRecurso == BD.REC_Recurso.TIPORECURSO_ID_TERMINALGESTERAPIA_CERCO
                        || x.IDTipoRecurso == BD.REC_Recurso.TIPORECURSO_ID_TERMINALGESTERAPIA_MDC);

                    // Only ID and NSerie are projected, so the query fetches just those two
                    // columns for each terminal.
                    var listaTerminales = qTerminales.Select(x => new { x.ID, x.NSerie });

                    foreach (var item in listaTerminales)
                    {
                        ElementoAsociable elementoQualeto = new ElementoAsociable()
                        {
                            ID = item.ID,
                            Nombre = item.NSerie,
                            TablaTipo = omTerminal.TablaMigracion
                        };

                        elementoQualeto.Nombre = string.Format("({0}) {1}", elementoQualeto.TablaTipo, elementoQualeto.Nombre);

                        listaQualeto.Add(elementoQualeto);
                    }

                    return listaQualeto;
                }

            }
            catch (Exception ex)
            {
                PGMessageBox.Avisar("Error al leer la lista de Zonas de Qualeto: " + ex.Message);
                return new List<ElementoAsociable>();
            }
        }

        private bool DialogoModalUCRelacionarZonas_OnCancelar(object sender)
        {
            return true;
        }

        /// <summary>
        /// Guardar persists the pairings chosen in the control. Its boolean result is handed back
        /// to the dialog unchanged.
        /// </summary>
        private bool DialogoModalUCRelacionarZonas_OnAceptar(object sender)
        {
            if (((sender as PGDialogoModal).Control as Servicio_Migracion.Ventanas.UCRelacionarElementos).Guardar())
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Same flow as RelacionarZonas_Click, but for workers. Here the associations are matched
        /// on numeric IDs through GetAsociaciones, and an empty remote list again skips the dialog.
        /// </summary>
        private void RelacionarTrabajadores_Click(object sender, CampoBoton campo, EventArgs e, TipoMigracion tipo)
        {
            List<ElementoAsociable> listaMellera1 = new List<ElementoAsociable>();
            listaMellera1 = ObtenerListaTrabajadoresWS();

            if (listaMellera1.Count == 0)
            {
                return;
            }

            Servicio_Migracion.Ventanas.UCRelacionarElementos ucRelacionarTrabajadores = new Servicio_Migracion.Ventanas.UCRelacionarElementos("Mirerix");

            ucRelacionarTrabajadores.ListaResiPlus = listaMellera1;
            ucRelacionarTrabajadores.ListaQualeto = GetListaTrabajadoresQualeto();
            ucRelacionarTrabajadores.ListaAsociaciones = GetAsociaciones(ucRelacionarTrabajadores, ucRelacionarTrabajadores.ListaQualeto, ucRelacionarTrabajadores.ListaResiPlus);

            using (PGDialogoModal dialogo = new PGDialogoModal())
            {
                dialogo.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;

                dialogo.OnCancelar += DialogoModalUCRelacionarTrabajadores_OnCancelar;

                dialogo.OnAceptar += DialogoModalUCRelacionarTrabajadores_OnAceptar;

                dialogo.Mostrar("Relacionar Trabajadores", "Relaciona los trabajadores de Mirerix y QualeTo", ucRelacionarTrabajadores, PGDialogoModal.TModo.DialogoAceptarCancelar);
            }
        }

        /// <summary>
        /// Connects, lists the remote workers, and disconnects. On an exception it shows a warning
        /// and returns an empty list; unlike ObtenerListaZonasWS, this path makes no Desconectar
        /// call.
        /// </summary>
        private List<ElementoAsociable> ObtenerListaTrabajadoresWS()
        {
            List<ElementoAsociable> listaMellera = new List<ElementoAsociable>();
            try
            {
                MigradorMIRERIX migrador;

                migrador = new MigradorMIRERIX(this);

                migrador.Conectar();

                MigradorTrabajadoresMirerix migradorTrabajadores = new MigradorTrabajadoresMirerix(migrador.Configuracion, null);
                if (Migrador._DC == null)
                {
                    Migrador._DC = new BD.BDDataContext();
                }
                migradorTrabajadores.Configuracion = this;

                foreach (Migrador.ObjetoMigrable objMigrable in migradorTrabajadores.ListaObjetosAMigrar)
                {
                    ElementoAsociable elementoMellera = new ElementoAsociable();
                    // Every object in the list is cast to PAC_Persona. The person ID becomes the
                    // numeric key that GetAsociaciones compares against the stored association
                    // keys.
                    elementoMellera.ID = (objMigrable.ObjetoAMigrar as BD.PAC_Persona).ID;
                    elementoMellera.Nombre = (objMigrable.ObjetoAMigrar as BD.PAC_Persona).DarNombreCompleto();
                    elementoMellera.TablaTipo = objMigrable.TablaMigracion;
                    listaMellera.Add(elementoMellera);
                }

                migrador.Desconectar();

                return listaMellera;
            }
            catch (Exception ex)
            {
                PGMessageBox.Avisar("Error leyendo los trabajadores de Mirerix: " + ex.Message);
                return new List<ElementoAsociable>();
            }
        }

        /// <summary>
        /// Rebuilds the saved pairings for each distinct TablaTipo in the remote list. The
        /// control's stored keys are strings, and they are matched to remote entries through
        /// ID.ToString(). The stored values are ints, matched to local entries by ID within the
        /// same TablaTipo.
        /// </summary>
        private Dictionary<ElementoAsociable, ElementoAsociable> GetAsociaciones(Servicio_Migracion.Ventanas.UCRelacionarElementos ucRelacionarZonas, List<ElementoAsociable> listaQualeto, List<ElementoAsociable> listaResiplus)
        {
            Dictionary<ElementoAsociable, ElementoAsociable> listaAsociaciones = new Dictionary<ElementoAsociable, ElementoAsociable>();

            foreach (string tabla in listaResiplus.Select(x => x.TablaTipo).Distinct())
            {
                foreach (KeyValuePair<string, int> entry in ucRelacionarZonas.GetListaAsociaciones(tabla))
                {
                    // Example: a stored entry "42" → 7 for table T pairs the remote entry with ID
                    // 42 and TablaTipo T to the local entry with ID 7 and TablaTipo T.
                    var originElementoAsociable = listaResiplus.FirstOrDefault(x => x.ID.ToString() == entry.Key && x.TablaTipo == tabla);
                    var destinationElementoAsociable = listaQualeto.FirstOrDefault(x => x.ID == entry.Value && x.TablaTipo == tabla);

                    // A stored key with no remote entry is skipped. A stored value with no local
                    // entry still adds the pair, with null as the local side. A later entry for
                    // the same remote element overwrites the earlier one.
                    if (originElementoAsociable != null)
                    {
                        listaAsociaciones[originElementoAsociable] = destinationElementoAsociable;
                    }
                }
            }

            return listaAsociaciones;
        }

        /// <summary>
        /// Same as GetAsociaciones, except that remote entries are matched by IDString instead of
        /// ID.ToString(). This suits zone entries, whose numeric ID is -1.
        /// </summary>
        private Dictionary<ElementoAsociable, ElementoAsociable> GetAsociacionesIdString(Servicio_Migracion.Ventanas.UCRelacionarElementos ucRelacionarZonas, List<ElementoAsociable> listaQualeto, List<ElementoAsociable> listaResiplus)
        {
            Dictionary<ElementoAsociable, ElementoAsociable> listaAsociaciones = new Dictionary<ElementoAsociable, ElementoAsociable>();

            foreach (string tabla in listaResiplus.Select(x => x.TablaTipo).Distinct())
            {
                foreach (KeyValuePair<string, int> entry in ucRelacionarZonas.GetListaAsociaciones(tabla))
                {
                    var originElementoAsociable = listaResiplus.FirstOrDefault(x => x.IDString == entry.Key && x.TablaTipo == tabla);
                    var destinationElementoAsociable = listaQualeto.FirstOrDefault(x => x.ID == entry.Value && x.TablaTipo == tabla);

                    if (originElementoAsociable != null)
                    {
                        listaAsociaciones[originElementoAsociable] = destinationElementoAsociable;
                    }
                }
            }

            return listaAsociaciones;
        }

        /// <summary>
        /// Lists every local worker as that worker's person ID and full name. All entries get the
        /// worker table name as TablaTipo, and the remote list must use the same name for any
        /// pairing to match.
        /// </summary>
        private List<ElementoAsociable> GetListaTrabajadoresQualeto()
        {
            List<ElementoAsociable> listaQualeto = new List<ElementoAsociable>();

            ObjetoMigrableTrabajador omTrabajador = new ObjetoMigrableTrabajador();

            try
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    var qTrabajadores = dc.TRA_Trabajadors;
                    var listaTrabajadores = qTrabajadores.Select(x => new { x.PAC_Persona.ID, Nombre = x.PAC_Persona.DarNombreCompleto() });
                    foreach (var item in listaTrabajadores)
                    {
                        ElementoAsociable elementoQualeto = new ElementoAsociable()
                        {
                            ID = item.ID,
                            Nombre = item.Nombre,
                            TablaTipo = omTrabajador.TablaMigracion
                        };

                        listaQualeto.Add(elementoQualeto);
                    }

                    return listaQualeto;
                }

            }
            catch (Exception ex)
            {
                PGMessageBox.Avisar("Error al leer la lista de Trabajadores de Qualeto: " + ex.Message);
                return new List<ElementoAsociable>();
            }
        }

        private bool DialogoModalUCRelacionarTrabajadores_OnCancelar(object sender)
        {
            return true;
        }

        private bool DialogoModalUCRelacionarTrabajadores_OnAceptar(object sender)
        {
            if (((sender as PGDialogoModal).Control as Servicio_Migracion.Ventanas.UCRelacionarElementos).Guardar())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as the worker dialog, but for residents. There is no check for an empty remote
        /// list, so the dialog opens even when ObtenerListaClientesWS returns nothing.
        /// </summary>
        private void RelacionarClientes_Click(object sender, CampoBoton campo, EventArgs e, TipoMigracion tipo)
        {
            ObjetoMigrable objMigrableCliente = new ObjetoMigrableCliente();

            List<ElementoAsociable> listaMellera1 = new List<ElementoAsociable>();
            listaMellera1 = ObtenerListaClientesWS();

            Servicio_Migracion.Ventanas.UCRelacionarElementos ucRelacionarClientes = new Servicio_Migracion.Ventanas.UCRelacionarElementos("Mirerix");

            ucRelacionarClientes.ListaResiPlus = listaMellera1;
            ucRelacionarClientes.ListaQualeto = GetListaClientesQualeto();
            ucRelacionarClientes.ListaAsociaciones = GetAsociaciones(ucRelacionarClientes, ucRelacionarClientes.ListaQualeto, ucRelacionarClientes.ListaResiPlus);

            using (PGDialogoModal dialogo = new PGDialogoModal())
            {
                dialogo.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;

                dialogo.OnCancelar += DialogoModalUCRelacionarClientes_OnCancelar;

                dialogo.OnAceptar += DialogoModalUCRelacionarClientes_OnAceptar;

                dialogo.Mostrar("Relacionar Residentes", "Relaciona los Residentes de Mirerix y QualeTo", ucRelacionarClientes, PGDialogoModal.TModo.DialogoAceptarCancelar);
            }
        }

        /// <summary>
        /// Mirrors ObtenerListaTrabajadoresWS with the resident migrator. Each object is cast to
        /// PAC_Persona and keyed by person ID, and any exception gives an empty list after a
        /// warning.
        /// </summary>
        private List<ElementoAsociable> ObtenerListaClientesWS()
        {
            List<ElementoAsociable> listaMellera = new List<ElementoAsociable>();

            try
            {
                MigradorMIRERIX migrador;

                migrador = new MigradorMIRERIX(this);

                migrador.Conectar();

                MigradorClientesMirerix migradorClientes = new MigradorClientesMirerix(migrador.Configuracion, null);
                if (Migrador._DC == null)
                {
                    Migrador._DC = new BD.BDDataContext();
                }
                migradorClientes.Configuracion = (ConfiguracionServicio_MigracionMIRERIX)this;

                foreach (Migrador.ObjetoMigrable objMigrable in migradorClientes.ListaObjetosAMigrar)
                {
                    ElementoAsociable elementoMellera = new ElementoAsociable();
                    elementoMellera.ID = (objMigrable.ObjetoAMigrar as BD.PAC_Persona).ID;
                    elementoMellera.Nombre = (objMigrable.ObjetoAMigrar as BD.PAC_Persona).DarNombreCompleto();
                    elementoMellera.TablaTipo = objMigrable.TablaMigracion;
                    listaMellera.Add(elementoMellera);
                }

                migrador.Desconectar();

                return listaMellera;
            }
            catch (Exception ex)
            {
                PGMessageBox.Avisar("Error leyendo los residentes de Mirerix: " + ex.Message);
                return new List<ElementoAsociable>();
            }
        }

        /// <summary>
        /// Lists every local resident as that resident's person ID and full name, tagged with the
        /// resident table name. Any database error is shown as a warning and gives an empty list.
        /// </summary>
        private List<ElementoAsociable> GetListaClientesQualeto()
        {
            List<ElementoAsociable> listaQualeto = new List<ElementoAsociable>();

            ObjetoMigrableCliente omCliente = new ObjetoMigrableCliente();

            try
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    var qClientes = dc.CLI_Clientes;
                    var listaClientes = qClientes.Select(x => new { x.PAC_Persona.ID, Nombre = x.PAC_Persona.DarNombreCompleto() });
                    foreach (var item in listaClientes)
                    {
                        ElementoAsociable elementoQualeto = new ElementoAsociable()
                        {
                            ID = item.ID,
                            Nombre = item.Nombre,
                            TablaTipo = omCliente.TablaMigracion
                        };

                        listaQualeto.Add(elementoQualeto);
                    }

                    return listaQualeto;
                }

            }
            catch (Exception ex)
            {
                PGMessageBox.Avisar("Error al leer la lista de Residentes de Qualeto: " + ex.Message);
                return new List<ElementoAsociable>();
            }
        }

        private bool DialogoModalUCRelacionarClientes_OnCancelar(object sender)
        {
            return true;
        }

        private bool DialogoModalUCRelacionarClientes_OnAceptar(object sender)
        {
            if (((sender as PGDialogoModal).Control as Servicio_Migracion.Ventanas.UCRelacionarElementos).Guardar())
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Wires the change handlers and applies the licence. Without the MIRERIX tasks licence, the
        /// task sections are hidden and the task options are forced off, so an old saved value
        /// cannot stay active.
        /// </summary>
        public void PostLayoutGestorClase(GestorClase gc)
        {
            // Only these two handler hookups are guarded against a missing field. The licence
            // lookups below index gc directly, so every field named there must exist in the form.
            if (gc["UnidadesTiempoMigracion"] != null)
                gc["UnidadesTiempoMigracion"].ValorCambiado += ConfiguracionServicioMigracion_UnidadesCambiado;
            if (gc["MigrarTrabajadores"] != null)
                gc["MigrarTrabajadores"].ValorCambiado += ConfiguracionServicioMigracion_ValorCambiado;

            // The task licence flag drives all six visibility settings below and the forced values
            // that follow.
            bool antPresenciaMirerixWS = PGFContenedorServidor.IContenedorServidor.Licencia.TareasMIRERIX;
            gc["31Seccion_ExportarTareas"].Visible = antPresenciaMirerixWS;
            gc["ExportarTareas"].Visible = antPresenciaMirerixWS;
            gc["DiasExportarTareas"].Visible = antPresenciaMirerixWS;
            gc["30Seccion_SincronizarTareas"].Visible = antPresenciaMirerixWS;
            gc["ImportarTareas"].Visible = antPresenciaMirerixWS;
            gc["SeleccionZona"].Visible = antPresenciaMirerixWS;

            if (!antPresenciaMirerixWS)
            {
                gc["ExportarTareas"].Valor = false;
                // When the licence is absent, the three task fields are given the value false
                // regardless of what was loaded.
                gc["DiasExportarTareas"].Valor = false;
                gc["ImportarTareas"].Valor = false;
            }
        }

        /// <summary>
        /// HoraMigracion is shown only when the unit is Dias, which matches Validar checking the
        /// hour only for daily runs. Any exception while reading or casting the unit, such as a
        /// missing field or a null value, hides the field instead.
        /// </summary>
        private static void ActualizarHorariosMigracion(GestorClase gc)
        {
            try
            {
                if ((TipoUnidadTiempoMigracion)gc["UnidadesTiempoMigracion"].Valor == TipoUnidadTiempoMigracion.Dias)
                    gc["HoraMigracion"].Visible = true;
                else
                    gc["HoraMigracion"].Visible = false;
            }
            catch
            {
                gc["HoraMigracion"].Visible = false;
            }
        }

        /// <summary>
        /// Runs when the migration time unit changes; any other field name is ignored. The sender
        /// is cast to GestorClase so that HoraMigracion's visibility can be updated.
        /// </summary>
        void ConfiguracionServicioMigracion_UnidadesCambiado(object sender, Campo campo, EventArgs e)
        {
            GestorClase gc = sender as GestorClase;

            if (campo.Nombre == "UnidadesTiempoMigracion")
            {
                ActualizarHorariosMigracion(gc);
            }
        }

        void ConfiguracionServicioMigracion_ValorCambiado(object sender, Campo campo, EventArgs e)
        {

        }
    }
}
