/*
 * Drives alarm actions, on-demand calls and the transfer of access-control tables to a terminal
 * over the line's protocol. Alarm actions are either queued as teleprogrammings or, during a call,
 * appended to _AccionesATX. Access programming starts in IniciarProgramacionAccesos and walks
 * tables 1 to 10, one at a time. For each table, WorkerAccesos sends a begin frame, then element
 * blocks from DarBloqueAccesos, then a commit, and the response handlers advance that sequence.
 * When the last table is committed, the applied state is written back to the database and the next
 * teleprogramming is taken. A parallel path reprograms one table from SAR_TagsAtencion.xml.
 */
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PGNucleo;
using Protocolo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
using static PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos;

#pragma warning disable 162

namespace Servicio_Telefonia.Drivers_Lineas
{
    partial class LineaFenbenia : LineaLogGenerico, IFSK, IProgramacion, IAccion, IAlarmaOnline
    {
        /// <summary>
        /// Applies an alarm action to the terminal. With encolar set, the action becomes a
        /// teleprogramming through _ControlLineas, with its numeric code passed as it is. Otherwise
        /// it is added to _AccesosATX-style pending actions in _AccionesATX for the call in
        /// progress.
        /// </summary>
        public void EjecutarAccionAlarma(REC_Recurso terminal, PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion accion, bool encolar, string param)
        {
            // Nothing happens, in either mode, unless AutoTeleprogramacion is enabled in the
            // service configuration.
            if (!_ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion)
                return;

            // Luxup actions are acted on in both modes only when HayLuzTareas(terminal) is true.
            // Actions other than the four handled ones are ignored.
            if (encolar)
            {
                if (accion == PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.EncenderRelay)
                {
                    // Teleprogramar receives the terminal ID, a numeric code and a string
                    // parameter. Only the Luxup and print cases send a non-empty parameter.
                    _ControlLineas.Teleprogramar(terminal.ID, 9002, "");
                }
                else if (accion == PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.LuxupOn)
                {
                    // On is sent as "1" and off as "0", under the same code.
                    if(HayLuzTareas(terminal))
                        _ControlLineas.Teleprogramar(terminal.ID, 9004, "1");
                }
                else if (accion == PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.LuxupOff)
                {
                    if (HayLuzTareas(terminal))
                        _ControlLineas.Teleprogramar(terminal.ID, 9004, "0");
                }
                else if (accion == PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.Imprimir)
                {
                    _ControlLineas.Teleprogramar(terminal.ID, 9005, param);
                }
            }
            else
            {
                // Immediate mode: the operation is appended to _AccionesATX and the retry counter
                // is cleared. The state changes only if the line is currently in conversation.
                if (accion == PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.EncenderRelay)
                {
                    // From CONVERSACION, _VolverAConv is set before switching to TXACCION with a
                    // value of 5. In any other state the operation waits in the list.
                    _AccionesATX.Add(new OperacionConParams(OperacionAlarma.EncenderRelep));
                    _NReintentos = 0;

                    if (_EstadoDescarga == EstadoDescarga.CONVERSACION)
                    {
                        _VolverAConv = true;
                        CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                    }
                }
                else if (accion == PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.LuxupOn)
                {
                    if (HayLuzTareas(terminal))
                    {
                        _AccionesATX.Add(new OperacionConParams(OperacionAlarma.EncenderLuxup));
                        _NReintentos = 0;

                        if (_EstadoDescarga == EstadoDescarga.CONVERSACION)
                        {
                            _VolverAConv = true;
                            CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                        }
                    }
                }
                else if (accion == PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.LuxupOff)
                {
                    if (HayLuzTareas(terminal))
                    {
                        _AccionesATX.Add(new OperacionConParams(OperacionAlarma.ApagarLuxup));
                        _NReintentos = 0;

                        if (_EstadoDescarga == EstadoDescarga.CONVERSACION)
                        {
                            _VolverAConv = true;
                            CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                        }
                    }
                }
                else if (accion == PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.Imprimir)
                {
                    // The print parameter is a hexadecimal number. Any exception, from a null,
                    // non-hex or too-long string, or from the queuing and state change inside this
                    // try, is swallowed, and in that case nothing is queued.
                    try
                    {
                        ulong val = ulong.Parse(param, System.Globalization.NumberStyles.HexNumber);
                        // The parsed value is split into its low 32 bits and bits 32 to 39. For
                        // example, "1200000005" parses to 0x1200000005 and gives 5 and 0x12. Bits
                        // above 39 are dropped.
                        _AccionesATX.Add(new OperacionConParams(OperacionAlarma.ImprimirJusitifcanteAlarma, (uint)(val & 0xFFFFFFFF), (uint)((val >> 32) & 0xFF)));
                        _NReintentos = 0;

                        if (_EstadoDescarga == EstadoDescarga.CONVERSACION)
                        {
                            _VolverAConv = true;
                            CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Prepares the line for a data query: it clears per-call flags and the associated alarm
        /// and line, sets the finish reason to TERMINADO, stores the query and extension, and moves
        /// to INICIARCONSULTA with 10 and ERRORCONSULTA.
        /// </summary>
        public void ConsultarDatoTerminal(string extension, PAComun.ServicioTelefonia.ConsultarDatoTerminal consulta)
        {
            _Colgando = false;
            // Unlike the alarm call methods, a query clears _IDAvisoAsociado, so
            // DarIDAvisoAsociado returns null during it.
            _IDAvisoAsociado = null;
            _LineaAsociada = null;
            _FueraDeHora = false;
            _PruebasPendientes = false;
            _LeerTodoAlAcabar = false;
            _CIUMal = false;

            _Motivo = MotivoFinalizacion.TERMINADO;

            UltimoTelefono = extension;
            _ConsultaDatos = consulta;
            _ExtensionConsulta = extension;
            CambiarEstado(EstadoDescarga.INICIARCONSULTA, 10, EstadoDescarga.ERRORCONSULTA);
        }

        /// <summary>
        /// Starts an alarm call to extension. It resets the same per-call flags as
        /// ConsultarDatoTerminal, keeps idAviso as the associated alarm, and moves to
        /// INICIARLLAMADA with 5 and ERRORLLAMADA.
        /// </summary>
        public void LlamarAlarma(string extension, int? idAviso, string guidAlarma = null)
        {
            _Colgando = false;
            _LineaAsociada = null;
            _FueraDeHora = false;
            _PruebasPendientes = false;
            _LeerTodoAlAcabar = false;
            _CIUMal = false;

            _Motivo = MotivoFinalizacion.TERMINADO;

            UltimoTelefono = extension;
            _IDAvisoAsociado = idAviso;
            _ExtensionConsulta = extension;
            CambiarEstado(EstadoDescarga.INICIARLLAMADA, 5, EstadoDescarga.ERRORLLAMADA);
        }

        /// <summary>
        /// Performs the same resets, assignments and state change as LlamarAlarma.
        /// </summary>
        public void LlamarAlarmaDirecta(string extension, int? idAviso)
        {
            _Colgando = false;
            _LineaAsociada = null;
            _FueraDeHora = false;
            _PruebasPendientes = false;
            _LeerTodoAlAcabar = false;
            _CIUMal = false;

            _Motivo = MotivoFinalizacion.TERMINADO;

            UltimoTelefono = extension;
            _IDAvisoAsociado = idAviso;
            _ExtensionConsulta = extension;
            CambiarEstado(EstadoDescarga.INICIARLLAMADA, 5, EstadoDescarga.ERRORLLAMADA);
        }

        public int? DarIDAvisoAsociado()
        {
            return _IDAvisoAsociado;
        }

        /// <summary>
        /// Connected means a line is associated. All three call-start methods set _LineaAsociada to
        /// null, so this is false right after any of them.
        /// </summary>
        public override bool EstaConectada
        {
            get { return _LineaAsociada != null; }
        }

        public void SetLlamadaEnCurso()
        {
            _LlamadaEnCurso = true;
        }

        /// <summary>
        /// Handles the terminal's reply to a table begin or commit during access programming. It
        /// decides whether to write blocks, skip the table, or record its checksum and move on.
        /// </summary>
        private void AccesosRespuestaOperacionTabla(RespuestaTablaAccesos respuesta)
        {
            // A failed non-sync begin is skipped over only while selecting tables 8 and later. For
            // tables below 8, this method does nothing on that error.
            if (respuesta.Resultado == Protocolo.ResultadoOperacionTablaAccesos.ErrorBeginNoSincro && _EstadoProgramacionAcceso == EstadoProgramacionAcceso.Seleccionando && _TablaActual >= 8)
                SeleccionarSiguienteTabla();

            if (respuesta.Resultado == Protocolo.ResultadoOperacionTablaAccesos.ListoParaTransmitir)
            {
                if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Seleccionando) // Empezando la escritura de la tabla
                {
                    // Sending only the differences is valid only if the terminal's current
                    // checksum equals the checksum stored for the previous version of this table.
                    // With no previous table or with a mismatch, the whole table is sent.
                    if (_TransmitirSoloDif)
                    {
                        TablaAcceso t = TablaDeID(_AccesosAnt, _TablaActual);
                        if (t == null || respuesta.ChecksumActual != t.Checksum)
                            _TransmitirSoloDif = false;
                    }

                    // DarBloqueAccesos starts at _ElemActual, which SeleccionarSiguienteTabla
                    // reset to 0. A null result means no element needs writing, so the table is
                    // skipped without a commit.
                    _PeticionAccesosPendiente = DarBloqueAccesos();
                    if (_PeticionAccesosPendiente == null) // No hay cambios en esta tabla
                    {
                        SeleccionarSiguienteTabla();
                        return;
                    }
                    _EstadoProgramacionAcceso = EstadoProgramacionAcceso.Escribiendo;
                    _NReintentos = 0;
                    CambiarEstado(EstadoDescarga.TXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
                }
                else if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Aplicando) // Completado y aplicando
                {
                    // After the commit, the checksum reported by the terminal is kept in the new
                    // state. It is persisted as AccesosAnterior and drives the next run's diff
                    // decision.
                    TablaDeID(_AccesosNuevo, _TablaActual).Checksum = (int) respuesta.ChecksumActual;
                    SeleccionarSiguienteTabla();
                }
            }
        }

        /// <summary>
        /// Byte-by-byte equality of two elements. Differing lengths count as different. A null
        /// array throws, and DarBloqueAccesos catches that and returns null.
        /// </summary>
        private bool CompararElemento(byte[] e1, byte[] e2)
        {
            if (e1.Length != e2.Length)
                return false;
            for (int n = 0; n < e1.Length; n++)
            {
                if (e1[n] != e2[n])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the next write request for table _TablaActual, using _ElemActual as a cursor that
        /// persists between calls. Each call resumes where the previous block stopped. It returns
        /// null when nothing is left, and also on any exception, which callers read as end of
        /// table.
        /// </summary>
        private PeticionEscribirElementoAccesos DarBloqueAccesos()
        {
            try
            {
                PeticionEscribirElementoAccesos devolver;
                // Full mode takes consecutive elements. In diff mode, elements equal to the
                // previous version are passed over.
                if (!_TransmitirSoloDif) // Transmisión de todos los elementos
                {
                    devolver = new PeticionEscribirElementoAccesos(new List<ElementoAccesos>());
                    TablaAcceso tabla = TablaDeID(_AccesosNuevo, _TablaActual);
                    int maximaTabla = MaxElementoTabla(_TablaActual);

                    // Tabla/Elemento incorrecto
                    if (tabla == null)
                    {
                        // A missing table moves the cursor to the table's maximum and yields no
                        // block.
                        _ElemActual = maximaTabla;
                        return null;
                    }

                    // A break leaves _ElemActual on the element that did not fit, so the next call
                    // starts there. For example, with _MaxElemsTrama 10 and 25 elements, the calls
                    // send positions 0–9, 10–19 and 20–24, and the fourth call returns null.
                    for (; _ElemActual < tabla.Elementos.Count; _ElemActual++)
                    {
                        // Elements stop at the table's maximum from MaxElementoTabla. The block
                        // keeps growing while it holds fewer than _MaxElemsTrama elements.
                        if (_ElemActual != maximaTabla && devolver.Elementos.Count < _MaxElemsTrama)
                        {
                            ElementoAccesos eleAcc = new ElementoAccesos();
                            eleAcc.Posicion = (ushort)_ElemActual;
                            eleAcc.Datos = tabla.Elementos[_ElemActual];
                            devolver.Elementos.Add(eleAcc);
                            continue;
                        }
                        break;
                    }
                    // An empty block, meaning the cursor is already past the last element, returns
                    // null.
                    if (devolver.Elementos.Count > 0)
                        return devolver;
                }
                else // Transmisión sólo de elementos diferentes
                {
                    // Diff mode assumes both the new and the old table exist. A null here throws
                    // and is turned into a null result by the catch.
                    PeticionEscribirElementoAccesos peticionDiferencias = new PeticionEscribirElementoAccesos(new List<ElementoAccesos>());
                    TablaAcceso tabla = TablaDeID(_AccesosNuevo, _TablaActual);
                    TablaAcceso tablaVieja = TablaDeID(_AccesosAnt, _TablaActual);
                    int maximaTabla = MaxElementoTabla(_TablaActual);

                    // Equal elements only advance the cursor. The block holds positions that may
                    // not be contiguous, each tagged with its own Posicion.
                    for (; _ElemActual < tabla.Elementos.Count; _ElemActual++)
                    {
                        if (_ElemActual == maximaTabla || peticionDiferencias.Elementos.Count >= _MaxElemsTrama)
                            break;
                        // Elements past the end of the old table always count as changed.
                        if (_ElemActual >= tablaVieja.Elementos.Count || !CompararElemento(tablaVieja.Elementos[_ElemActual], tabla.Elementos[_ElemActual]))
                        {
                            ElementoAccesos eleAcc = new ElementoAccesos();
                            eleAcc.Posicion = (ushort)_ElemActual;
                            eleAcc.Datos = tabla.Elementos[_ElemActual];
                            peticionDiferencias.Elementos.Add(eleAcc);
                            continue;
                        }
                    }
                    if (peticionDiferencias.Elementos.Count > 0)
                        return peticionDiferencias;
                }
            }
            catch (Exception ex) { }
            // Reached when no block was built or an exception was thrown.
            return null;
        }

        /// <summary>
        /// After the terminal acknowledges a written block, fetches the next one. When none is
        /// left, it switches to Aplicando so that WorkerAccesos sends the commit. The response
        /// contents are not examined.
        /// </summary>
        private void AccesosRespuestaEscribirElemento(RespuestaEscribirElementoAccesos respuesta)
        {
            _PeticionAccesosPendiente = DarBloqueAccesos();
            if (_PeticionAccesosPendiente == null)
            {
                // Aplicando makes the next TXTRAMAACCESOS pass send CommitWrite instead of a data
                // block.
                _EstadoProgramacionAcceso = EstadoProgramacionAcceso.Aplicando;
                _NReintentos = 0;
                CambiarEstado(EstadoDescarga.TXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
                return;
            }
            _NReintentos = 0;
            CambiarEstado(EstadoDescarga.TXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
        }

        /// <summary>
        /// Handles the transmit states of access programming. Each pass sends one frame for the
        /// current phase and then waits in the matching receive state.
        /// </summary>
        private void WorkerAccesos()
        {
            switch (_EstadoDescarga)
            {
                case EstadoDescarga.TXTRAMAACCESOS:
                    // _NReintentos counts sends of the current frame and is cleared whenever a
                    // response advances the sequence. The sixth visit without a reset hangs up.
                    if (_NReintentos > 5)
                    {
                        Colgar();
                        return;
                    }
                    // A resend, when the counter is not zero, restarts transmission on the
                    // terminal link first.
                    if (_NReintentos != 0)
                    {
                        _CommTerminal.IniciarTransmision();
                    }

                    // Once three or more frames have been sent and keep-alive is enabled, an
                    // event-count request is sent instead. It does not count as a send of the
                    // pending frame or as a retry.
                    if (_NumTramasEnviadas >= 3 && _TeleprogKeepAlive)
                    {
                        _CommTerminal.EnviarPeticion(new Protocolo.PeticionNumEventos());

                        CambiarEstado(EstadoDescarga.RXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
                        break;
                    }

                    if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Seleccionando)
                    {
                        // Internal table numbers 9 and 10 map to protocol tables 10 and 11.
                        // Protocol table 9 is used only by the atención path below.
                        int tabla = _TablaActual;
                        if (tabla >= 9)
                            tabla++;
                        // Diff mode opens the table with BeginNoSync. Full mode uses
                        // BeginClearGlobal.
                        if (_TransmitirSoloDif)
                            _CommTerminal.EnviarPeticion(new Protocolo.PeticionTablaAccesos(Protocolo.OperacionTablaAccesos.BeginNoSync, (Protocolo.TablaAccesos)tabla));
                        else
                            _CommTerminal.EnviarPeticion(new Protocolo.PeticionTablaAccesos(Protocolo.OperacionTablaAccesos.BeginClearGlobal, (Protocolo.TablaAccesos)tabla));

                        _NReintentos++;
                    }
                    else if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Aplicando)
                    {
                        int tabla = _TablaActual;
                        if (tabla >= 9)
                            tabla++;
                        // Commits the table after its last block. The reply is handled by
                        // AccesosRespuestaOperacionTabla in the Aplicando branch.
                        _CommTerminal.EnviarPeticion(new Protocolo.PeticionTablaAccesos(Protocolo.OperacionTablaAccesos.CommitWrite, (Protocolo.TablaAccesos)tabla));
                        _NReintentos++;
                    }
                    else // Escribiendo
                    {
                        _CommTerminal.EnviarPeticion(_PeticionAccesosPendiente);
                        _NReintentos++;
                    }
                    _NumTramasEnviadas++;
                    CambiarEstado(EstadoDescarga.RXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
                    break;

                // Same send, retry and keep-alive scheme for the atención table. It always targets
                // protocol table 9 and always opens it with BeginClearGlobal.
                case EstadoDescarga.TXTRAMAATENCION:
                    if (_NReintentos > 5)
                    {
                        Colgar();
                        return;
                    }
                    if (_NReintentos != 0)
                    {
                        _CommTerminal.IniciarTransmision();
                    }

                    if (_NumTramasEnviadas >= 3 && _TeleprogKeepAlive)
                    {
                        _CommTerminal.EnviarPeticion(new Protocolo.PeticionNumEventos());

                        CambiarEstado(EstadoDescarga.RXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
                        break;
                    }

                    if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Seleccionando)
                    {
                        _CommTerminal.EnviarPeticion(new Protocolo.PeticionTablaAccesos(Protocolo.OperacionTablaAccesos.BeginClearGlobal, (Protocolo.TablaAccesos)9));
                        _NReintentos++;
                    }
                    else if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Aplicando)
                    {
                        _CommTerminal.EnviarPeticion(new Protocolo.PeticionTablaAccesos(Protocolo.OperacionTablaAccesos.CommitWrite, (Protocolo.TablaAccesos)9));
                        _NReintentos++;
                    }
                    else // Escribiendo
                    {
                        _CommTerminal.EnviarPeticion(_PeticionAccesosPendiente);
                        _NReintentos++;
                    }
                    _NumTramasEnviadas++;
                    CambiarEstado(EstadoDescarga.RXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
                    break;
            }
        }

        /// <summary>
        /// Maps table numbers 1 to 10 to the tables of an access state. It returns whatever the
        /// state holds, possibly null, and throws for any other number.
        /// </summary>
        private TablaAcceso TablaDeID(EstadoConfiguracionAccesos estado, int idtabla)
        {
            switch (idtabla)
            {
                case 1:
                    return estado.PerfilesLectores;
                case 2:
                    return estado.ReglasCalendario;
                case 3:
                    return estado.ReglasHorario;
                case 4:
                    return estado.Tags;
                case 5:
                    return estado.DiasEspeciales;
                case 6:
                    return estado.TiposDia;
                case 7:
                    return estado.TiposDiaInclusion;
                case 8:
                    return estado.RangoTipoDias;
                case 9:
                    return estado.TablaPin;
                case 10:
                    return estado.TablaTelefonos;
            }
            throw new Exception("Intento de escribir una tabla de accesos desconocida");
        }

        /// <summary>
        /// Per-table element size for tables 1 to 10. Tables 2 and 7 return _MaxElemsTrama. Other
        /// numbers throw.
        /// </summary>
        private int TamanoElementoTabla(int idtabla)
        {
            switch (idtabla)
            {
                case 1:
                    return 16;
                case 2:
                    return _MaxElemsTrama;
                case 3:
                    return 8;
                case 4:
                    return 6;
                case 5:
                    return 8;
                case 6:
                    return 8;
                case 7:
                    return _MaxElemsTrama;
                case 8:
                    return 4;
                case 9:
                    return 2;
                case 10:
                    return 5;
            }
            throw new Exception("Intento de escribir una tabla de accesos desconocida");
        }

        /// <summary>
        /// Upper bound on element positions per table. DarBloqueAccesos stops at this index even if
        /// the table holds more elements.
        /// </summary>
        private int MaxElementoTabla(int idtabla)
        {
            switch (idtabla)
            {
                case 1:
                    return 64;
                case 2:
                    return 128;
                case 3:
                    return 256;
                case 4:
                    return 512;
                case 5:
                    return 128;
                case 6:
                    return 128;
                case 7:
                    return 64;
                case 8:
                    return 128;
                case 9:
                    return 512;
                case 10:
                    return 512;
            }
            throw new Exception("Intento de escribir una tabla de accesos desconocida");
        }

        /// <summary>
        /// Advances to the next table. Starting from 0, successive calls visit tables 1 to 10 in
        /// order and return false once table 10 has been reached.
        /// </summary>
        private bool BuscarSiguienteTablaPendiente()
        {
            if (_TablaActual == 10)
                return false;
            _TablaActual++;
            return true;
        }

        /// <summary>
        /// Moves access programming to the next table, or, after table 10, finishes it. Finishing
        /// persists the applied state, closes the current teleprogramming and chooses the next
        /// state.
        /// </summary>
        private void SeleccionarSiguienteTabla()
        {
            if (!BuscarSiguienteTablaPendiente()) // Se han escrito todas las tablas necesitadas
            {
                using (BDDataContext bdd = new BDDataContext())
                {
                    // The terminal is looked up from the first current teleprogramming. If it or
                    // its configuration is missing, nothing is persisted, but the teleprogramming
                    // is still finished below.
                    REC_Recurso terminal = (from x in bdd.REC_Recursos where x.ID == _TeleprogsActuales[0].IDTerminal select x).FirstOrDefault();
                    if (terminal != null)
                    {
                        Terminal config = PAComun.ExtensionBD.LeerConfiguracion(terminal) as Terminal;
                        if (config != null)
                        {
                            ConfiguracionTerminalFenbenia configFenbenia = config.ConfiguracionTerminal as ConfiguracionTerminalFenbenia;
                            if (configFenbenia != null)
                            {
                                // The pending flag is cleared, and the state just written,
                                // including the commit checksums, becomes the previous version for
                                // the next diff.
                                configFenbenia.ConfiguracionAccesos.ProgAccesosPendiente = false;
                                configFenbenia.ConfiguracionAccesos.AccesosAAplicar = null;
                                configFenbenia.ConfiguracionAccesos.AccesosAnterior = _AccesosNuevo;
                                config.ConfiguracionTerminal = configFenbenia;

                                // CambioConfiguracion is read before the configuration is written.
                                // Afterwards, the row is re-read in a separate context and
                                // assigned its negation and then the value read earlier, before
                                // submitting.
                                bool CambioOldValue = false;
                                var estConfRecu = (from x in bdd.REC_EstadoConfiguracionRecursos where x.IDRecurso == _TeleprogsActuales[0].IDTerminal select x).FirstOrDefault();
                                if (estConfRecu != null)
                                    CambioOldValue = estConfRecu.CambioConfiguracion;
                                PAComun.ExtensionBD.EscribirConfiguracion(terminal, config);
                                bdd.SubmitChanges();
                                if (estConfRecu != null)
                                {
                                    using (BDDataContext bddAction = new BDDataContext())
                                    {
                                        estConfRecu = (from x in bddAction.REC_EstadoConfiguracionRecursos where x.IDRecurso == _TeleprogsActuales[0].IDTerminal select x).FirstOrDefault();
                                        estConfRecu.CambioConfiguracion = !CambioOldValue;
                                        estConfRecu.CambioConfiguracion = CambioOldValue;
                                        bddAction.SubmitChanges();
                                    }
                                }
                            }
                            {
                                // This block is not an else: it is entered whether or not the
                                // previous cast matched. It acts only if the configuration is a
                                // ConfiguracionNX0340, with the same persistence steps.
                                ConfiguracionNX0340 confFenbenia2 = config.ConfiguracionTerminal as ConfiguracionNX0340;

                                if (confFenbenia2 != null)
                                {
                                    confFenbenia2.ConfiguracionAccesos.ProgAccesosPendiente = false;
                                    confFenbenia2.ConfiguracionAccesos.AccesosAAplicar = null;
                                    confFenbenia2.ConfiguracionAccesos.AccesosAnterior = _AccesosNuevo;
                                    config.ConfiguracionTerminal = confFenbenia2;

                                    bool CambioOldValue = false;
                                    var estConfRecu = (from x in bdd.REC_EstadoConfiguracionRecursos where x.IDRecurso == _TeleprogsActuales[0].IDTerminal select x).FirstOrDefault();
                                    if (estConfRecu != null)
                                        CambioOldValue = estConfRecu.CambioConfiguracion;
                                    PAComun.ExtensionBD.EscribirConfiguracion(terminal, config);
                                    bdd.SubmitChanges();
                                    if (estConfRecu != null)
                                    {
                                        using (BDDataContext bddAction = new BDDataContext())
                                        {
                                            estConfRecu = (from x in bddAction.REC_EstadoConfiguracionRecursos where x.IDRecurso == _TeleprogsActuales[0].IDTerminal select x).FirstOrDefault();
                                            estConfRecu.CambioConfiguracion = !CambioOldValue;
                                            estConfRecu.CambioConfiguracion = CambioOldValue;
                                            bddAction.SubmitChanges();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Forzar el sacar los avisos actuales de en medio
                    _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Finalizada;
                    // The current teleprogramming is marked finished before
                    // DarBloqueTeleprogs(null) is called. The remaining count then selects the
                    // finish frame or the next teleprogramming frame.
                    _NReintentos = 0;
                    DarBloqueTeleprogs(null);

                    if (_TeleprogsActuales.Count == 0)
                    {
                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        return;
                    }
                    CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);

                }
                return;
            }
            // Hay que escribir más tablas
            _ElemActual = 0;
            // A new table starts at element 0 in the selection phase with a clean retry counter.
            _EstadoProgramacionAcceso = EstadoProgramacionAcceso.Seleccionando;
            _NReintentos = 0;
            // Diff mode starts on and is turned off when there is no previous state, the new table
            // is missing, or its checksum is -1. AccesosRespuestaOperacionTabla can still turn it
            // off after comparing checksums.
            _TransmitirSoloDif = true;
            if (_AccesosAnt == null)
                _TransmitirSoloDif = false;
            TablaAcceso tab = TablaDeID(_AccesosNuevo, _TablaActual);
            if(tab == null || tab.Checksum == -1)
                _TransmitirSoloDif = false;
            CambiarEstado(EstadoDescarga.TXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
        }

        /// <summary>
        /// Entry point of access programming for a terminal. It loads the pending and previous
        /// access states from the stored configuration, and either starts at table 1 or, if nothing
        /// is pending, finishes the teleprogramming at once.
        /// </summary>
        private void IniciarProgramacionAccesos(int idTerminal)
        {
            using (BDDataContext bdd = new BDDataContext())
            {
                REC_Recurso terminal = (from x in bdd.REC_Recursos where x.ID == idTerminal select x).FirstOrDefault();
                if (terminal != null)
                {
                    Terminal config = PAComun.ExtensionBD.LeerConfiguracion(terminal) as Terminal;
                    if (config != null)
                    {
                        ConfiguracionTerminalFenbenia configFenbenia = config.ConfiguracionTerminal as ConfiguracionTerminalFenbenia;
                        if (configFenbenia != null)
                        {
                            // Table 0 is a starting value: SeleccionarSiguienteTabla increments it
                            // before any table is looked up.
                            _TablaActual = 0;
                            _ElemActual = 0;
                            // With no pending access state, the teleprogramming is marked finished
                            // and the line moves to the next teleprogramming or to the finish
                            // frame.
                            if (configFenbenia.ConfiguracionAccesos.AccesosAAplicar == null)
                            {
                                // Forzar el sacar los avisos actuales de en medio
                                _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Finalizada;
                                _NReintentos = 0;
                                DarBloqueTeleprogs(null);

                                if (_TeleprogsActuales.Count == 0)
                                {
                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                    return;
                                }
                                CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                return;
                            }
                            // The previous state may be null. SeleccionarSiguienteTabla then
                            // forces full transmission.
                            _AccesosAnt = configFenbenia.ConfiguracionAccesos.AccesosAnterior;
                            _AccesosNuevo = configFenbenia.ConfiguracionAccesos.AccesosAAplicar;
                            SeleccionarSiguienteTabla();
                            return;
                        }
                        else
                        {
                            // Same handling for a ConfiguracionNX0340 configuration.
                            ConfiguracionNX0340 configNX0340 = config.ConfiguracionTerminal as ConfiguracionNX0340;

                            if (configNX0340 != null)
                            {
                                _TablaActual = 0;
                                _ElemActual = 0;
                                if (configNX0340.ConfiguracionAccesos.AccesosAAplicar == null)
                                {
                                    // Forzar el sacar los avisos actuales de en medio
                                    _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Finalizada;
                                    _NReintentos = 0;
                                    DarBloqueTeleprogs(null);

                                    if (_TeleprogsActuales.Count == 0)
                                    {
                                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                        return;
                                    }
                                    CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                    return;
                                }
                                _AccesosAnt = configNX0340.ConfiguracionAccesos.AccesosAnterior;
                                _AccesosNuevo = configNX0340.ConfiguracionAccesos.AccesosAAplicar;
                                SeleccionarSiguienteTabla();
                                return;
                            }
                        }

                    }
                }
                // Forzar el sacar los avisos actuales de en medio
                _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Corrupta;
                // Reached when the terminal or configuration is missing, or the configuration is
                // of neither type. The teleprogramming is marked corrupt and the line moves on as
                // in the other cases.
                _NReintentos = 0;
                DarBloqueTeleprogs(null);

                if (_TeleprogsActuales.Count == 0)
                {
                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                    return;
                }
                CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);

            }
        }

        /// <summary>
        /// Loads the atención tag table from SAR_TagsAtencion.xml into _TarjetasAtencion. Any load
        /// failure leaves it null. It then records the file's modification time.
        /// </summary>
        private void DeserializarPresencia()
        {
            _TarjetasAtencion = null;
            try
            {
                _TarjetasAtencion = (PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso) PGObjetoSerializableXML.DeserializarFichero(typeof(PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso), "SAR_TagsAtencion.xml");
            }
            catch
            {

            }
            // For a missing file, GetLastWriteTime returns a fixed default time rather than
            // throwing, so the timestamp is always recorded.
            _FechaCambioTarjetas = File.GetLastWriteTime("SAR_TagsAtencion.xml");
        }
        
        /// <summary>
        /// Closes the atención teleprogramming. It stays Pendiente instead of Finalizada when the
        /// tag file exists and its modification time differs from the one last recorded.
        /// </summary>
        private void FinAtencion()
        {
            _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Finalizada;
            // A file changed after it was loaded means the data just sent is out of date, so the
            // teleprogramming is left pending.
            if (_FechaCambioTarjetas != File.GetLastWriteTime("SAR_TagsAtencion.xml") && File.Exists("SAR_TagsAtencion.xml")) // Ha cambiado la configuración, no vale finalizar la anterior
                _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Pendiente;
            _FechaCambioTarjetas = File.GetLastWriteTime("SAR_TagsAtencion.xml");
        }
        
        /// <summary>
        /// Reply handler for the atención table, the counterpart of AccesosRespuestaOperacionTabla
        /// for protocol table 9.
        /// </summary>
        private void AccesosRespuestaOperacionTablaAtencion(RespuestaTablaAccesos respuesta)
        {
            // On this error the teleprogramming is closed, and the line goes straight to the
            // finish frame without taking further teleprogrammings.
            if (respuesta.Resultado == Protocolo.ResultadoOperacionTablaAccesos.ErrorBeginNoSincro) // TAG Vacío
            {
                FinAtencion();
                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
            }

            if (respuesta.Resultado == Protocolo.ResultadoOperacionTablaAccesos.ListoParaTransmitir)
            {
                if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Seleccionando) // Empezando la escritura de la tabla
                {
                    // A null block means nothing to write. The table is not committed, and the
                    // line moves to the next teleprogramming or finishes.
                    _PeticionAccesosPendiente = DarBloqueAtencion();
                    if (_PeticionAccesosPendiente == null) // No hay cambios en esta tabla
                    {
                        FinAtencion();
                        _NReintentos = 0;
                        DarBloqueTeleprogs(null);

                        if (_TeleprogsActuales.Count == 0)
                        {
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            return;
                        }
                        CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                        return;
                    }
                    _EstadoProgramacionAcceso = EstadoProgramacionAcceso.Escribiendo;
                    _NReintentos = 0;
                    CambiarEstado(EstadoDescarga.TXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
                }
                else if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Aplicando) // Completado y aplicando
                {
                    // After the commit is accepted, the teleprogramming is closed and the next one
                    // is taken, or the line finishes when none remain.
                    FinAtencion();
                    _NReintentos = 0;
                    DarBloqueTeleprogs(null);

                    if (_TeleprogsActuales.Count == 0)
                    {
                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        return;
                    }
                    CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                }
            }
        }
    }
}
