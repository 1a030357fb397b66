/*
 * Removes resources from a terminal's programming and reads or rewrites the terminal's whole
 * parameter set over the line, as part of the LineaFenbenia driver. A removal first drops the
 * resource from the terminal's stored RecursosProgramados list while keeping the terminal's
 * CambioConfiguracion value as it was. It then sends "0" to the terminal parameters the resource
 * held; for bus devices, DarAccionBase finds these action slots by counting the devices on modules
 * up to the resource's own. NX0247 terminals are routed to DesprogramarRecursoPortero.
 * DesprogramarRecurso, LeerTodosLosParametros and ProgramarTodosLosParametros do nothing unless
 * AutoTeleprogramacion is on, and the bulk read and write skip parameters whose MaxVersion is set
 * below 265.
 */
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using System.Timers;
using System.Linq;
using System.Xml.Serialization;
using Protocolo;
using System.Reflection;
using BD;

namespace Servicio_Telefonia.Drivers_Lineas
{
	partial class LineaFenbenia : LineaLogGenerico, Protocolo.IFSK, IProgramacion, IAccion, IAlarmaOnline
	{
        /// <summary>
        /// Finds the slot just below a bus device's action slots on the terminal. Starting from 32,
        /// it subtracts the slot count of each child of the terminal whose module is at or before
        /// posicion. Example: a corridor light on module 1 and a Lector_RFID_Fenbenia on module 2
        /// give 32 - 4 - 1 = 27 for posicion 2, so the reader uses slot 28. For posicion 1 the
        /// light alone gives 28, so the light uses slots 29 to 32.
        /// </summary>
        private int DarAccionBase(BD.REC_Recurso terminal, int posicion)
        {
            // Slots are counted down from 32, so devices on lower modules get the higher slot
            // numbers.
            int accionBase = 32;
            foreach (BD.REC_Recurso rec in terminal.REC_Recurso_REC_Recursos)
            {
                // Only the types below take slots. Any other child type leaves accionBase
                // unchanged.
                if (rec.IDTipoRecurso == (int)TipoRecurso.LuzPasillo)
                {
                    // A child whose configuration does not read as the expected type gives null
                    // and takes no slots.
                    var conf = ExtensionBD.LeerConfiguracion(rec) as Luz_Pasillo_NX0171;
                    // The <= counts the device at posicion itself, so its own slots are subtracted
                    // and accionBase + 1 becomes its first slot. Two devices on the same module
                    // are both counted.
                    if (conf != null && (int)conf.ModuloBus <= posicion)
                    {
                        // A corridor light uses four slots, from accionBase + 1 to accionBase + 4.
                        accionBase -= 4;
                    }
                }
                else if (rec.IDTipoRecurso == (int)TipoRecurso.LectorRFID_Fenbenia)
                {
                    var conf = ExtensionBD.LeerConfiguracion(rec) as Lector_RFID_Fenbenia;
                    if (conf != null && (int)conf.ModuloBus <= posicion)
                    {
                        accionBase--;
                    }
                }
                else if (rec.IDTipoRecurso == (int)TipoRecurso.LectorRFID_NX0125 || rec.IDTipoRecurso == (int)TipoRecurso.LectorRFID_NX0126)
                {
                    // Both reader models share this branch and are placed by the ModuloBus of a
                    // Lector_RFID_NX0125 configuration.
                    var conf = ExtensionBD.LeerConfiguracion(rec) as Lector_RFID_NX0125;
                    if (conf != null && (int)conf.ModuloBus <= posicion)
                    {
                        accionBase--;
                    }
                }
                else if (rec.IDTipoRecurso == (int)TipoRecurso.General_NX0340)
                {
                    var conf = ExtensionBD.LeerConfiguracion(rec) as NX0340Esclavo;
                    if (conf != null && (int)conf.ModuloBus <= posicion)
                    {
                        accionBase--;
                    }
                }
                else if (rec.IDTipoRecurso == (int)TipoRecurso.BotonEnclavamiento)
                {
                    var conf = ExtensionBD.LeerConfiguracion(rec) as Boton_Enclavamiento;
                    // Boton_Enclavamiento and Tirador_NX0062 are placed by Modulo, and
                    // Pulsador_Multifuncion by ModuloOrigen. The other types are placed by
                    // ModuloBus.
                    if (conf != null && (int)conf.Modulo <= posicion)
                    {
                        accionBase--;
                    }
                }
                else if (rec.IDTipoRecurso == (int)TipoRecurso.PulsadorMultifuncion)
                {
                    var conf = ExtensionBD.LeerConfiguracion(rec) as Pulsador_Multifuncion;
                    if (conf != null && (int)conf.ModuloOrigen <= posicion)
                    {
                        // Three slots, the same three that DesprogramarRecurso clears for this
                        // device.
                        accionBase -= 3;
                    }
                }
                else if (rec.IDTipoRecurso == (int)TipoRecurso.Tirador_NX0062)
                {
                    var conf = ExtensionBD.LeerConfiguracion(rec) as Tirador_NX0062;
                    if (conf != null && (int)conf.Modulo <= posicion)
                    {
                        // Two slots, matching the accionBase + 1 and + 2 that DesprogramarRecurso
                        // clears.
                        accionBase -= 2;
                    }
                }
                else if (rec.IDTipoRecurso == (int)TipoRecurso.TecladoAntivandalico)
                {
                    var conf = ExtensionBD.LeerConfiguracion(rec) as Teclado_Antivandalico;
                    if (conf != null && (int)conf.ModuloBus <= posicion)
                    {
                        accionBase--;
                    }
                }
            }
            // Callers address the device's first slot as accionBase + 1.
            return accionBase;
        }

        /// <summary>
        /// Removal path for NX0247 terminals, whose terminal configuration is a
        /// ConfiguracionNX0340. It updates RecursosProgramados the same way DesprogramarRecurso
        /// does. On the terminal it clears a slot only for RFID readers; other resource types send
        /// nothing. It does not check AutoTeleprogramacion itself; DesprogramarRecurso checks that
        /// before calling it.
        /// </summary>
        public void DesprogramarRecursoPortero(BD.REC_Recurso recurso, BD.REC_Recurso terminal)
        {
            object rConf = ExtensionBD.LeerConfiguracion(recurso);
            using (BD.BDDataContext bd = new BD.BDDataContext())
            {
                // The terminal is reloaded through bd, so the row handed to EscribirConfiguracion
                // is the one bd.SubmitChanges saves.
                BD.REC_Recurso r = bd.REC_Recursos.FirstOrDefault(x => x.ID == terminal.ID);
                Terminal terminalConf = ExtensionBD.LeerConfiguracion(r) as Terminal;
                ConfiguracionNX0340 config = null;
                if (terminalConf != null)
                {
                    config = terminalConf.ConfiguracionTerminal as ConfiguracionNX0340;
                }

                // Nothing is written if the terminal configuration is not ConfiguracionNX0340, if
                // the resource is the terminal itself, or if the resource is not listed.
                if (config != null && recurso.ID != terminal.ID && config.RecursosProgramados.Exists(x => x.IDRecurso == recurso.ID))
                {
                    // RemoveAll also drops any duplicate entries for the same resource.
                    config.RecursosProgramados.RemoveAll(x => x.IDRecurso == recurso.ID);
                    // The state row is read before the write, so its CambioConfiguracion still
                    // holds the value from before the change.
                    var estConf = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                    ExtensionBD.EscribirConfiguracion(r, terminalConf);
                    bd.SubmitChanges();
                    // After the submit, a fresh context writes that earlier CambioConfiguracion
                    // back, so removing the entry leaves the stored value as it was. Both lookups
                    // expect a state row to exist for the terminal.
                    using (BD.BDDataContext bdInt = new BD.BDDataContext())
                    {
                        bdInt.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID).CambioConfiguracion = estConf.CambioConfiguracion;
                        bdInt.SubmitChanges();
                    }
                }

                // Removing the terminal itself clears no slots on this path.
                if (rConf is Terminal)
                {
                    return;
                }
                if (rConf is Lector_RFID_Fenbenia)
                {
                    Lector_RFID_Fenbenia conf = (rConf as Lector_RFID_Fenbenia);
                    // A reader has one slot. Both its action and its exclusion parameter at
                    // accionBase + 1 are set to "0".
                    int accionBase = DarAccionBase(terminal, (int)conf.ModuloBus);
                    _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1, "0");
                    _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1, "0");
                }
                else if (rConf is Lector_RFID_NX0125 || rConf is Lector_RFID_NX0126)
                {
                    Lector_RFID_NX0125 conf = (rConf as Lector_RFID_NX0125);
                    int accionBase = DarAccionBase(terminal, (int)conf.ModuloBus);
                    _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1, "0");
                    _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1, "0");
                }
            }
        }

        /// <summary>
        /// Removes one resource from a terminal. First the stored RecursosProgramados list is
        /// updated. Then the terminal parameters the resource used are cleared, chosen by the
        /// runtime type of the resource's configuration. DarAccionBase counts the children carried
        /// by the passed terminal entity, so the slots it picks depend on that child list at call
        /// time.
        /// </summary>
        public void DesprogramarRecurso(BD.REC_Recurso recurso, BD.REC_Recurso terminal)
        {
            // With automatic teleprogramming off, neither the database list nor the terminal is
            // touched.
            if (!_ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion)
                return;

            object rConf = ExtensionBD.LeerConfiguracion(recurso);
            using (BD.BDDataContext bd = new BD.BDDataContext())
            {
                BD.REC_Recurso r = bd.REC_Recursos.FirstOrDefault(x => x.ID == terminal.ID);
                Terminal terminalConf = ExtensionBD.LeerConfiguracion(r) as Terminal;
                // NX0247 terminals take their own removal path. The Fenbenia slot logic below is
                // never applied to them.
                if (terminalConf != null && terminalConf.TipoTerminal == Terminal.TipoModeloTerminal.NX0247)//Desprogramar por el portero
                {
                    // DesprogramarRecursoPortero opens its own context while bd is still open
                    // here.
                    DesprogramarRecursoPortero(recurso, terminal);

                    return;
                }

                ConfiguracionTerminalFenbenia config = null;
                if (terminalConf != null)
                {
                    config = terminalConf.ConfiguracionTerminal as ConfiguracionTerminalFenbenia;
                }

                // Same bookkeeping as in DesprogramarRecursoPortero, applied here to a
                // ConfiguracionTerminalFenbenia. CambioConfiguracion is restored after the write
                // in the same way.
                if (config != null && recurso.ID != terminal.ID && config.RecursosProgramados.Exists(x => x.IDRecurso == recurso.ID))
                {
                    config.RecursosProgramados.RemoveAll(x => x.IDRecurso == recurso.ID);
                    var estConf = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                    ExtensionBD.EscribirConfiguracion(r, terminalConf);
                    bd.SubmitChanges();
                    using (BD.BDDataContext bdInt = new BD.BDDataContext())
                    {
                        bdInt.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID).CambioConfiguracion = estConf.CambioConfiguracion;
                        bdInt.SubmitChanges();
                    }
                }

                // For a terminal resource, and for a Sensor_CAMA_NX0320 below, no single
                // parameters are cleared; ReprogramarTodasUCRs is called for the terminal instead.
                if (rConf is Terminal)
                {
                    ReprogramarTodasUCRs(terminal);
                }
                else if (rConf is Dispositivo_RF)
                {
                    if (recurso.IDTipoRecurso == (int)TipoRecurso.Sensor_CAMA_NX0320)//Sensores de Cama
                    {
                        ReprogramarTodasUCRs(terminal);
                    }
                    else if (recurso.IDTipoRecurso == (int)TipoRecurso.TiradorPerimetral_NX0324)//Tirador Perimetral NX0324
                    {
                        // The NX0324 configuration is read as Sensor_Cama_NX0320, and Posicion
                        // must have a value. Four RF parameters at that offset are set to "0":
                        // relay, relay exclusion, tamper input and input. Example: Posicion 3
                        // clears RelesRFBase + 3, and likewise for the other three bases.
                        Sensor_Cama_NX0320 conf = (rConf as Sensor_Cama_NX0320);
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.RelesRFBase + conf.Posicion.Value, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.RelesRFExcluirBase + conf.Posicion.Value, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.EntradasRFTamperBase + conf.Posicion.Value, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.EntradasRFBase + conf.Posicion.Value, "0");
                    }
                    else if (rConf is Tirador_Inalambrico)
                    {
                        Tirador_Inalambrico conf = (rConf as Tirador_Inalambrico);
                        // Only the relay parameter is cleared, and only when a position was
                        // assigned.
                        if (conf.Posicion != null)
                        {
                            _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.RelesRFBase + conf.Posicion.Value, "0");
                        }
                    }
                }
                else
                {
                    // Bus devices: the slots come from DarAccionBase, based on the module the
                    // device sits on.
                    if (rConf is Lector_RFID_Fenbenia)
                    {
                        Lector_RFID_Fenbenia conf = (rConf as Lector_RFID_Fenbenia);
                        int accionBase = DarAccionBase(terminal, (int)conf.ModuloBus);
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1, "0");
                    }
                    else if (rConf is Lector_RFID_NX0125 || rConf is Lector_RFID_NX0126)
                    {
                        Lector_RFID_NX0125 conf = (rConf as Lector_RFID_NX0125);
                        int accionBase = DarAccionBase(terminal, (int)conf.ModuloBus);
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1, "0");
                    }
                    else if (rConf is Luz_Pasillo_NX0171)
                    {
                        Luz_Pasillo_NX0171 conf = (rConf as Luz_Pasillo_NX0171);
                        // With a light alone on module 1, accionBase is 28, so slots 29 to 32 get
                        // both their action and exclusion parameters set to "0".
                        int accionBase = DarAccionBase(terminal, (int)conf.ModuloBus);
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1, "0");
                        // These offsets clear four slots, starting at accionBase + 1.
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1 + 1, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1 + 1, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1 + 2, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1 + 2, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1 + 3, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1 + 3, "0");
                    }
                    else if (rConf is Boton_Atencion)
                    {
                        Boton_Atencion conf = (rConf as Boton_Atencion);
                        // Boton_Atencion takes no action slot. Its input at Modulo and Posicion is
                        // reset through TeleprogramarAccionEntrada, and Posicion must have a
                        // value.
                        TeleprogramarAccionEntrada(terminal.ID, (int)conf.Modulo, conf.Posicion.Value);
                    }
                    else if (rConf is Boton_Enclavamiento)
                    {
                        Boton_Enclavamiento conf = (rConf as Boton_Enclavamiento);
                        int accionBase = DarAccionBase(terminal, (int)conf.Modulo);
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1, "0");
                    }
                    else if (rConf is Pulsador_Multifuncion)
                    {
                        Pulsador_Multifuncion conf = (rConf as Pulsador_Multifuncion);
                        // Three slots, accionBase + 1 to + 3. After each slot is cleared, the
                        // matching input E1, E2 or E3 is reset through TeleprogramarAccionEntrada
                        // when that input has a position.
                        int accionBase = DarAccionBase(terminal, (int)conf.ModuloOrigen);
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1, "0");
                        if (conf.ConfigE1.Posicion != null)
                        {
                            TeleprogramarAccionEntrada(terminal.ID, (int)conf.ModuloOrigen, conf.ConfigE1.Posicion.Value);
                        }
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1 + 1, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1 + 1, "0");
                        if (conf.ConfigE2.Posicion != null)
                        {
                            TeleprogramarAccionEntrada(terminal.ID, (int)conf.ModuloOrigen, conf.ConfigE2.Posicion.Value);
                        }
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1 + 2, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1 + 2, "0");
                        if (conf.ConfigE3.Posicion != null)
                        {
                            TeleprogramarAccionEntrada(terminal.ID, (int)conf.ModuloOrigen, conf.ConfigE3.Posicion.Value);
                        }
                    }
                    else if (rConf is Tirador_NX0062)
                    {
                        Tirador_NX0062 conf = (rConf as Tirador_NX0062);
                        // Two slots: accionBase + 1 and accionBase + 2, with their exclusion
                        // parameters.
                        int accionBase = DarAccionBase(terminal, (int)conf.Modulo);
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 1, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 1, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.Accion + accionBase + 2, "0");
                        _ControlLineas.Teleprogramar(terminal.ID, (int)TeleParTerminalFenbenia.ExcluirAccion + accionBase + 2, "0");
                    }
                }

            }
        }

        /// <summary>
        /// Returns the MaxVersion set on the ConfiguracionFenbenia property that carries this
        /// parameter ID. It returns 0 when no property matches or the matching property has no
        /// MaxVersion. Only the first match counts.
        /// </summary>
        private int MaxVersionParam(int idParam)
        {
            foreach (PropertyInfo pi in typeof(Protocolo.ConfiguracionFenbenia).GetProperties())
            {
                object[] attrs = pi.GetCustomAttributes(false);
                // Attributes are matched by exact type, so a subclass of IDParametro or MaxVersion
                // is not found.
                Protocolo.Configuracion.IDParametro idParam2 = (Protocolo.Configuracion.IDParametro)attrs.FirstOrDefault(x => x.GetType() == typeof(Protocolo.Configuracion.IDParametro));
                if (idParam2 != null && idParam2.Parametro == idParam)
                {
                    Protocolo.Configuracion.MaxVersion max = (Protocolo.Configuracion.MaxVersion)attrs.FirstOrDefault(x => x.GetType() == typeof(Protocolo.Configuracion.MaxVersion));
                    if (max != null)
                    {
                        return max.Ver;
                    }
                    // Properties after the first one with this ID are never looked at, even if
                    // that first one has no MaxVersion.
                    break;
                }
            }
            return 0;
        }
        public void LeerTodosLosParametrosPortero(int idTerminal)
        {
        }
        /// <summary>
        /// Asks the terminal for every known Fenbenia parameter, and then for its position tables.
        /// </summary>
        public void LeerTodosLosParametros(int idTerminal)
        {
            if (!_ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion)
                return;

            using (BD.BDDataContext bd = new BD.BDDataContext())
            {
                // The terminal type comes from the stored configuration. The NX0247 call does not
                // return afterwards, so the Fenbenia reads below also run for these terminals.
                if (((PAComun.ExtensionBD.LeerConfiguracion(bd.REC_Recursos.FirstOrDefault(x => x.ID == idTerminal)) as Terminal)).TipoTerminal == PAComun.ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.NX0247)
                {
                    LeerTodosLosParametrosPortero(idTerminal);
                }

                // The parameter list comes from serializing a default ConfiguracionFenbenia. Only
                // each entry's IDParametro is used, not its default value.
                foreach (Protocolo.Configuracion.ParConfig par in Protocolo.Configuracion.Serializar(new Protocolo.ConfiguracionFenbenia()))
                {
                    int version = MaxVersionParam(par.IDParametro);
                    // 0 means no MaxVersion is set, so the parameter is read. Otherwise,
                    // MaxVersion 264 is skipped and 265 or higher is read.
                    if (version == 0 || version >= 265)
                    {
                        _ControlLineas.TeleLeer(idTerminal, par.IDParametro);
                    }
                }

                //Leer posiciones
                for (int i = 0; i < 15; i++)
                {
                    // As i runs from 0 to 14, this requests 1301 to 1315, 1321 to 1335 and 1341 to
                    // 1355: 45 reads in all.
                    _ControlLineas.TeleLeer(idTerminal, 1300 + i + 1);
                    _ControlLineas.TeleLeer(idTerminal, 1320 + i + 1);
                    _ControlLineas.TeleLeer(idTerminal, 1340 + i + 1);
                }

            }
        }

        /// <summary>
        /// Resends the terminal's stored current programming from SAT_ProgramacionActual, one
        /// Teleprogramar per row, using the same MaxVersion filter as LeerTodosLosParametros.
        /// Afterwards it calls ResincronizarAccesos with the terminal's row, if that row exists.
        /// </summary>
        public void ProgramarTodosLosParametros(int idTerminal)
        {
            if (!_ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion)
                return;

            using (BD.BDDataContext bd = new BD.BDDataContext())
            {

                // Unlike the read path, this sends every stored row for the terminal without
                // checking the terminal model.
                foreach (BD.SAT_ProgramacionActual prog in bd.SAT_ProgramacionActuals.Where(x => x.IDRecurso == idTerminal))
                {
                    int version = MaxVersionParam(prog.IDParametro);
                    if (version == 0 || version >= 265)
                    {
                        _ControlLineas.Teleprogramar(idTerminal, prog.IDParametro, prog.Valor);
                    }
                }

                BD.REC_Recurso terminalPadre = bd.REC_Recursos.FirstOrDefault(x => x.ID == idTerminal);
                if (terminalPadre != null)
                {
                    ResincronizarAccesos(terminalPadre);
                }
            }
        }

        /// <summary>
        /// Accepts any action at any time; neither the terminal nor the action is examined.
        /// </summary>
        public bool PuedeEjecutarAhora(BD.REC_Recurso terminal, PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion accion)
        {
            return true;
        }
        /// <summary>
        /// Tells whether the terminal has a light for tasks. If a corridor light child's
        /// configuration reads, its ActivarEnTareas decides, even when it is false. Otherwise the
        /// result is true only when the terminal's ConfiguracionTerminalFenbenia has ModoHospital
        /// set.
        /// </summary>
        internal static bool HayLuzTareas(BD.REC_Recurso terminal)
        {
            using (BD.BDDataContext bd = new BD.BDDataContext())
            {
                // Only the first corridor light child found is consulted.
                BD.REC_Recurso luz = bd.REC_Recursos.FirstOrDefault(x => x.IDRecursoPadre == terminal.ID && x.IDTipoRecurso == (int)TipoRecurso.LuzPasillo);
                if (luz != null)
                {
                    Luz_Pasillo_NX0171 conf = ExtensionBD.LeerConfiguracion(luz) as Luz_Pasillo_NX0171;
                    if (conf != null)
                    {
                        return conf.AccionesLuz.ActivarEnTareas;
                    }
                }

                // The terminal configuration is read from the passed entity, not reloaded through
                // bd.
                Terminal termConf = ExtensionBD.LeerConfiguracion(terminal) as Terminal;
                if (termConf != null)
                {
                    ConfiguracionTerminalFenbenia config = termConf.ConfiguracionTerminal as ConfiguracionTerminalFenbenia;
                    if (config != null && config.ModoHospital)
                        return true;

                }
                return false;

            }
        }
    }
}
