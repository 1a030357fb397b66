/*
 * Handles the requests that a terminal's controller sends over this line, answering each with a
 * matching response object, and drives the line's download state machine through CambiarEstado.
 * OnComandoRecibido picks a branch by the runtime type of the request: event notices are processed
 * against the database, peripheral firmware notices move _PosicionFW through _TiposPeri, and PIN,
 * tag, code and pending-action queries read the database. Some branches raise an event to the
 * service and keep its GUID and the requesting node in shared fields. Static helpers detect erased
 * flash pages and trim trailing ones from a dataflash image.
 */
using BD;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.ConfiguracionRecursosXML;
using PGNucleo;
using Protocolo;
using Servicio_Telefonia.Properties;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Text;

namespace Servicio_Telefonia.Drivers_Lineas
{
    partial class LineaFenbenia : LineaLogGenerico, Protocolo.IFSK,
                        IProgramacion, IAccion, IAlarmaOnline
    {
        /// <summary>
        /// Moves the state machine to a new state that lasts timeout seconds and then gives way to
        /// estadoTimeout (by default 2 seconds, then COLGAR). The four fields are written inside
        /// one lock on the instance, so code that also locks this instance sees them change
        /// together.
        /// </summary>
        void CambiarEstado(EstadoDescarga nuevoEstado, int timeout = 2, EstadoDescarga estadoTimeout = EstadoDescarga.COLGAR)
        {
            lock (this)
            {
                // Logged before the assignment, so the first value shown is still the state being
                // left.
                Log("Cambio de {0} a {1}, timeout de {2}s a {3}", _EstadoDescarga, nuevoEstado, timeout, estadoTimeout);
                // The clock restarts before the new limit is stored, so the new state gets its
                // full timeout counted from now.
                ResetTimeout();
                _TimeoutEstado = timeout;
                _EstadoTimeout = estadoTimeout;
                _EstadoDescarga = nuevoEstado;
            }

            // Raised outside the lock, after all the fields already hold the new state.
            OnCambioEstado();
        }

        private void ResetTimeout()
        {
            // Local clock time from which the current state's timeout is measured.
            _TiempoUltimoEstado = DateTime.Now;
        }

        #region Líneas modem GSM

        /// <summary>
        /// Indica si se reciben o transmiten senales tonales
        /// </summary>
        /// <param name="activar"></param>
        public void ActivarFSK(bool activar)
        {
            // Detection is switched first; the transmit audio then takes the opposite setting,
            // muted while FSK is active and restored when it is turned off.
            base.DetectarFSK(activar);

            if (activar)
            {
                // Audio a 0
                base.SetTXAudio(false);
            }
            else
            {
                base.SetTXAudio(true);
            }
        }

        #endregion

        #region Procesar comandos del controlador del terminal

        /// <summary>
        /// The type tests run in order and the first match answers; any request type not listed
        /// falls through to RespuestaDesconocida.
        /// </summary>
        public Respuesta OnComandoRecibido(Peticion peticion)
        {
            #region Eventos
            if (peticion is NotificacionEvento)
            {
                var evento = peticion as NotificacionEvento;

                // Failures while storing the event are logged and swallowed, so the controller
                // still gets a RespuestaNotificacion.
                try
                {
                    using (BDDataContext bd = new BDDataContext())
                    {
                        // Passes the event origin and data with the current time and this line's
                        // phone number; the literal 0 and the three flags are passed as they
                        // stand.
                        ProcesarEvento(evento.Origen, 0, evento.DatosEvento, DateTime.Now, _Telefono, bd, true, true, false);
                    }
                }
                catch (Exception ex)
                {
                    PGLog.LogError("Error procesando comando", ex);
                }

                return new RespuestaNotificacion();
            }
            #endregion
            #region Finalización teleprogramación periférico
            else if (peticion is NotificacionFinTeleprogPeriferico)
            {
                // Notificación de finalización de teleprogramación de periferico
                var finTP = peticion as NotificacionFinTeleprogPeriferico;

                // El periférico reporta problemas actualizando firmware
                if (finTP.Periferico != _PosicionFW || finTP.Resultado != 1)
                {
                    // An incident is written when the notice names a position other than the one
                    // being updated or its result is not 1; the text names the extension of the
                    // first current teleprogramming and the peripheral position.
                    using (BDDataContext bd = new BDDataContext())
                    {
                        // Resultado 1 correcto
                        bd.REC_CrearNuevaIncidencia(DateTime.Now,
                                                    null,
                                                    -10,
                                                    Resources.LineaFenbenia_Extension + " " +
                                                    _TeleprogsActuales[0].Extension + " " +
                                                    Resources.ATControlLineas_Periferico + " " +
                                                    _PosicionFW + " " +
                                                    Resources.LineaFenbenia_ErrorActualizando);
                        bd.SubmitChanges();
                    }
                }

                // Buscar el siguiente periférico compatible
                _PosicionFW++;
                // Skips positions whose type differs from the first teleprogramming's device type;
                // with types [A, B, A] and device A, leaving position 0 stops at 2, and leaving 2
                // ends at 3, which equals Count.
                while (_PosicionFW < _TiposPeri.Count)
                {
                    if (_TiposPeri[_PosicionFW].Tipo == _TeleprogsActuales[0].TipoDispositivo)
                    {
                        // Periférico compatible
                        break;
                    }

                    _PosicionFW++;
                }

                // The retry counter starts again for whichever step comes next.
                _NReintentos = 0;

                // Position equal to Count means no compatible peripheral is left; the extension is
                // then marked Actualizado even if an incident was written for an earlier
                // peripheral, and the line waits 2 seconds before TXMOTIVOFIN.
                if (_PosicionFW == _TiposPeri.Count)
                {
                    //La extensión se ha actualizado con éxito
                    _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Actualizado;

                    // Esperar y colgar
                    CambiarEstado(EstadoDescarga.DELAY, 2, EstadoDescarga.TXMOTIVOFIN);
                }
                else
                {
                    // Siguiente periférico
                    CambiarEstado(EstadoDescarga.DELAY, 2, EstadoDescarga.TXACTUALIZARFWPERI);
                }

                // By the time this response is built, the state has already been changed above.
                return new RespuestaFinTeleprogPeriferico();
            }
            #endregion
            #region Consulta PIN / Tag
            else if (peticion is PeticionConsultaPinTarjeta)
            {
                var consulta = peticion as PeticionConsultaPinTarjeta;
                RespuestaConsultaPinTarjeta rp;

                BDDataContext bd = new BDDataContext();

                // Disparar evento
                PAComun.ServicioAlarmas.ConsultarAccionPendienteTarjeta evento = new PAComun.ServicioAlarmas.ConsultarAccionPendienteTarjeta();
                // The zone is taken from the room bound to this line's phone number.
                evento.IDZona = DarHabitacion(_Telefono, bd).ID;
                evento.Fecha = DateTime.Now;

                // A PIN of 65535 means the five tag bytes identify the person instead.
                if (consulta.PIN != 65535)
                {
                    // PIN
                    var persona = bd.PAC_Personas.FirstOrDefault(x => x.PIN == consulta.PIN.ToString("X4"));

                    if (persona != null)
                    {
                        evento.IDPersona = persona.ID;
                        // A match answers status 1 with the full name in Windows-1252; no match
                        // answers status 0 with 20 zero bytes.
                        rp = new RespuestaConsultaPinTarjeta(consulta.Nodo, 1, Encoding.GetEncoding(1252).GetBytes(persona.NombreCompleto));
                    }
                    else
                    {
                        rp = new RespuestaConsultaPinTarjeta(consulta.Nodo, 0, new byte[20]);
                    }
                }
                else
                {
                    // Tag
                    ulong tag = 0;
                    // Packs the first five tag bytes big-endian into a 40-bit number: 00 00 12 34
                    // 56 gives 0x123456.
                    for (int i = 0; i < 5; i++)
                    {
                        tag <<= 8;
                        tag |= consulta.Tag[i];
                    }

                    // Loads every resource of type -2 that has a configuration, parses each RFID
                    // code as hex and keeps the first equal to the tag; a code that is not valid
                    // hex makes ulong.Parse throw out of this method.
                    REC_Recurso persona = bd.REC_Recursos.Where(x => x.IDTipoRecurso == -2 && x.Configuracion != null).ToList().Where(x =>
                    {
                        var configPulsera = (Dispositivo_RFID)x.LeerConfiguracion();
                        return ulong.Parse(configPulsera.CodigoRFID, System.Globalization.NumberStyles.HexNumber) == tag;
                    }).FirstOrDefault();

                    // A matching bracelet with no linked person is answered as not found.
                    if (persona != null && persona.PAC_Persona != null)
                    {
                        evento.IDPersona = persona.PAC_Persona.ID;
                        rp = new RespuestaConsultaPinTarjeta(consulta.Nodo, 1, Encoding.GetEncoding(1252).GetBytes(persona.PAC_Persona.NombreCompleto));
                    }
                    else
                    {
                        rp = new RespuestaConsultaPinTarjeta(consulta.Nodo, 0, new byte[20]);
                    }
                }

                // Whatever the lookup found, the line waits in MODOCODIFICACIONCONSULTA for up to
                // 30 seconds and then goes to FINALIZAR.
                CambiarEstado(EstadoDescarga.MODOCODIFICACIONCONSULTA, 30, EstadoDescarga.FINALIZAR);

                // The event is only raised when a person was identified; its GUID and the node are
                // kept in _ConsultaEsperada and _NodoEsperado.
                if (evento.IDPersona != null)
                {
                    _ConsultaEsperada = evento.GUID;
                    _NodoEsperado = consulta.Nodo;
                    _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, evento);
                }

                return rp;
            }
            #endregion
            #region Consulta códigos codificación
            else if (peticion is PeticionConsultaCodigosCodificacion)
            {
                PeticionConsultaCodigosCodificacion cons = peticion as PeticionConsultaCodigosCodificacion;
                List<CodigoCodificacion> codigos = new List<CodigoCodificacion>();
                List<SAT_TipoMotivoAccion> codigosBD;
                using (var bd = new BDDataContext())
                {
                    // Tipo 0 lists action type 5, for alarms; any other value lists type 2, for
                    // tasks.
                    if (cons.Tipo == 0)
                    {
                        // Consulta alarmas
                        codigosBD = bd.SAT_TipoMotivoAccions.Where(x => x.SBA_TipoMotivoAccion.IDTipoAccion == 5).ToList();
                    }
                    else
                    {
                        // Consulta de tareas
                        codigosBD = bd.SAT_TipoMotivoAccions.Where(x => x.SBA_TipoMotivoAccion.IDTipoAccion == 2).ToList(); // Tarea = 2
                    }

                    foreach (SAT_TipoMotivoAccion codigoBD in codigosBD)
                    {
                        // Keeps codes whose first character is the requested digit: PrimerDigito 3
                        // becomes '3' and matches "31" and "35".
                        if (!string.IsNullOrEmpty(codigoBD.Codigo) && codigoBD.Codigo[0] == cons.PrimerDigito + '0')
                        {
                            CodigoCodificacion codigo = new CodigoCodificacion();
                            // The stored code must parse as a byte (0 to 255) or byte.Parse
                            // throws.
                            codigo.Codigo = byte.Parse(codigoBD.Codigo);
                            string nombre = codigoBD.SBA_TipoMotivoAccion.Nombre;
                            // Names are cut to 17 characters before being encoded one byte per
                            // character in Windows-1252.
                            if (nombre.Length > 17)
                                nombre = nombre.Substring(0, 17);
                            codigo.Nombre = Encoding.GetEncoding(1252).GetBytes(nombre);
                            codigos.Add(codigo);
                        }
                    }
                }

                // Finalizar
                CambiarEstado(EstadoDescarga.MODOCODIFICACIONCONSULTA, 30, EstadoDescarga.FINALIZAR);

                // The list may be empty when no code starts with the digit.
                return new RespuestaConsultaCodigosCodificacion(cons.Nodo, codigos);
            }
            #endregion
            #region Ejecutar codificación
            else if (peticion is PeticionEjecutarCodificacion)
            {
                var bd = new BDDataContext();

                var ej = peticion as PeticionEjecutarCodificacion;

                // Any exception during the lookups or the execution answers status 0 to the node
                // instead of propagating.
                try
                {
                    // Ejecutar acción
                    _ModoCodificacion = ModoCodificacion.MODO_ALARMA;
                    Codificacion cod = new Codificacion();
                    // Tipo 0 restricts the coding to alarms; any other value codes a task.
                    if (ej.Tipo == 0)
                    {
                        cod.SoloAlarmas = true;
                        _ModoCodificacion = ModoCodificacion.MODO_ALARMA;
                    }
                    else
                    {
                        _ModoCodificacion = ModoCodificacion.MODO_TAREA;
                        cod.SoloAlarmas = false;
                    }

                    cod.Cama = ej.Cama;
                    cod.FechaCodificacion = DateTime.Now;
                    // The action code is formatted with two digits, so 7 looks up "07".
                    cod.IDAccion = DarAccion(ej.Codigo.ToString("D2"), bd).ID;
                    cod.IDHabitacion = DarHabitacion(_Telefono, bd).ID;
                    // An ID of 0 leaves IDAviso unset.
                    if (ej.ID != 0)
                        cod.IDAviso = (int)ej.ID;

                    // Cargar persona
                    if (ej.UsarPin == 1)
                    {
                        // PIN
                        cod.IDPersona = DarPersona(ej.Pin.ToString("X4"), bd).ID;
                    }
                    else
                    {
                        // TAG
                        ulong tag = 0;
                        // Same big-endian packing of five tag bytes as the tag query above.
                        for (int i = 0; i < 5; i++)
                        {
                            tag <<= 8;
                            tag |= ej.Tag[i];
                        }

                        MotivoFinalizacion motivo = MotivoFinalizacion.TerminarTodas; // este valor no se usará al no estar el parámetro crearNuevaTarea con valor true
                        cod.IDPersona = DarPersonaPorTag(_Telefono, tag, bd, false, ref motivo).ID;
                    }

                    cod.IDRecursoMedio = DarTerminal(_Telefono, bd).ID;
                    // Ejecutar
                    Guid evento = _ControlLineas.Servicio.EjecutarCodificacion(cod);

                    // The GUID returned by the service and the requesting node are kept before
                    // status 1 is answered.
                    _EjecucionEsperada = evento;
                    _NodoEsperado = ej.Nodo;

                    return new RespuestaEjecutarCodificacion(ej.Nodo, 1);
                }
                catch
                {
                    return new RespuestaEjecutarCodificacion(ej.Nodo, 0);
                }
            }
            #endregion
            else if (peticion is PeticionConsultaPendientes)
            {
                var consulta = peticion as PeticionConsultaPendientes;

                // DeHabitacion 1 asks for the pending actions of the room; any other value asks
                // for those of one person.
                if (consulta.DeHabitacion == 1)
                {
                    // Consulta de habitación

                    var bd = new BDDataContext();

                    // Disparar evento
                    PAComun.ServicioAlarmas.ConsultarAccionesPendientesZona evento = new PAComun.ServicioAlarmas.ConsultarAccionesPendientesZona();

                    // The terminal ID is resolved first and the record is then read from this
                    // context to get its zone.
                    int idterminal = DarTerminal(_Telefono,bd).ID;
                    REC_Recurso terminal = bd.REC_Recursos.FirstOrDefault(x => x.ID == idterminal);
                    // A missing terminal or zone answers status 2 without raising any event.
                    if (terminal != null && terminal.IDZona != null)
                    {
                        evento.IDZona = (int)terminal.IDZona;
                        evento.Fecha = DateTime.Now;

                        _NodoEsperado = consulta.Nodo;
                        // Both pending-action branches keep the GUID in _EjecucionEsperada, the
                        // same field used by code execution, not in _ConsultaEsperada.
                        _EjecucionEsperada = evento.GUID;
                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, evento);
                    }
                    else
                    {
                        return new RespuestaConsultaPendientes(consulta.Nodo, 2);
                    }
                }
                else
                {
                    // Consulta de persona

                    var bd = new BDDataContext();

                    // Disparar evento
                    PAComun.ServicioAlarmas.ConsultarAccionesPendientesPersona evento = new PAComun.ServicioAlarmas.ConsultarAccionesPendientesPersona();
                    PAC_Persona persona = null;
                    // Same tag decoding and bracelet search as the tag query; the ?. gives null
                    // when no bracelet matches.
                    if (consulta.PIN == 65535)
                    {
                        // TAG
                        ulong tag = 0;
                        for (int i = 0; i < 5; i++)
                        {
                            tag <<= 8;
                            tag |= consulta.Tag[i];
                        }

                        persona = bd.REC_Recursos.Where(x => x.IDTipoRecurso == -2 && x.Configuracion != null).ToList().Where(x =>
                        {
                            Dispositivo_RFID configPulsera = (Dispositivo_RFID)x.LeerConfiguracion();
                            ulong tag2 = ulong.Parse(configPulsera.CodigoRFID, System.Globalization.NumberStyles.HexNumber);
                            return tag == tag2;
                        }).FirstOrDefault()?.PAC_Persona;
                    }
                    else
                        persona = DarPersona(consulta.PIN.ToString("X4"), bd);

                    // No person found answers status 1 without raising any event.
                    if (persona != null)
                    {
                        evento.IDPersona = persona.ID;
                        evento.Fecha = DateTime.Now;

                        _NodoEsperado = consulta.Nodo;
                        _EjecucionEsperada = evento.GUID;
                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, evento);
                    }
                    else
                    {
                        return new RespuestaConsultaPendientes(consulta.Nodo, 1);
                    }
                }

                // Status 0 is answered only after the event has been sent.
                return new RespuestaConsultaPendientes(consulta.Nodo, 0);
            }

            return new RespuestaDesconocida();
        }

        #endregion

        #region Generales

        /// <summary>
        /// Evento de error de envío
        /// </summary>
        public void OnErrorEnvio()
        {
        }

        #endregion

        #region Métodos auxiliares

        /// <summary>
        /// Indica si una página está vacía
        /// </summary>
        /// <param name="dataflash">Cache de dataflash</param>
        /// <param name="offset">Offset en bytes</param>
        /// <param name="tamEraseBlock">Tamaño de bloque en bytes</param>
        /// <returns></returns>
        internal static bool PaginaVacia(byte[] dataflash, int offset, int tamEraseBlock)
        {
            // True only if every byte of the block starting at offset is 0xFF, the value of erased
            // flash; offset plus tamEraseBlock must not exceed the array length.
            for (int i = 0; i < tamEraseBlock; i++)
            {
                if (dataflash[offset + i] != 0xFF)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Eliminar páginas libres al final de la dataflash
        /// </summary>
        /// <param name="df"></param>
        /// <returns></returns>
        internal static byte[] OptimizarDataflash(byte[] df, int erasesize)
        {
            // Integer division: bytes after the last whole page are not examined and are not kept
            // in the result.
            int npaginas = df.Length / erasesize;
            int indiceUltimaPagina = npaginas - 1;

            // Walks back from the last page and stops at the first one holding data.
            for (int i=npaginas-1; i >= 0; i--)
            {
                if (!LineaFenbenia.PaginaVacia(df, i * erasesize, erasesize))
                {
                    indiceUltimaPagina = i;
                    break;
                }
            }

            // Turns the index into a page count: with 4 pages where page 1 is the last used, the
            // result keeps 2 pages; if all pages are empty, the index stays at 3 and all 4 pages
            // are kept.
            indiceUltimaPagina++;

            // Optimizar
            var df2 = df;
            // The new array is sized to the kept pages, and Array.Copy fills it with that prefix
            // of the original.
            df = new byte[indiceUltimaPagina * erasesize];
            Array.Copy(df2, df, df.Length);

            return df;
        }

        #endregion
    }
}
