/*
 * Drives the state changes of this line's download and teleprogramming state machine.
 * CambiarEstado and CambiarEstadoMs store the new state, its timeout and the state to use when
 * that timeout is reached, restart the timer, and then publish an IP status event. In
 * CambiarEstado, leaving REPOSO runs OnDescolgar, which clears per-call fields, and entering
 * REPOSO runs OnColgar. OnColgar does deferred database work, turns queued alarm actions into
 * teleprogrammings, and resets terminal communication. OnDesconexion decides how the current
 * teleprogrammings end when the terminal drops.
 */
using System;
using System.Linq;
using BD;
using PAComun;
using Servicio_Telefonia.Drivers_Lineas;
using ConfiguracionRecursosXML = PAComun.ConfiguracionRecursosXML;
using static Servicio_Telefonia.Servicio_Telefonia;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0370 : LineaFenbeniaIP, Protocolo.IFSK
    {
        /// <summary>
        /// During a firmware update, the line does not hang up at once: it waits in DELAY for 10
        /// seconds and then moves on to SETPROGOVL.
        /// </summary>
        void OnDesconexion()
        {
            if (_EstadoDescarga == EstadoDescarga.RXACTUALIZARFW ||
               _EstadoDescarga == EstadoDescarga.TXACTUALIZARFW)
            {
                // Only the first current teleprogramming is marked; any others keep their state.
                _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;

                CambiarEstado(EstadoDescarga.DELAY, 10, EstadoDescarga.SETPROGOVL);
                return;
            }

            //Si nos quedamos a la espera de terminar el reset oval y el terminal ha colgado, damos por
            //buena la teleprog
            if (_EstadoDescarga == EstadoDescarga.TXRESETOVL ||
                _EstadoDescarga == EstadoDescarga.RXRESETOVL)
            {
                _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;
                Colgar();
                return;
            }

            // In any other active state, every current teleprogramming is marked failed with the
            // hang-up message before the line returns to REPOSO.
            if (Teleprogramando)
            {
                foreach (var t in _TeleprogsActuales)
                {
                    t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Fallida;
                    t.TextoError = Properties.Resources.LineaFenbenia_ElTerminalHaColgadoMientrasSeTeleprogramaba;
                }

                Colgar();
            }
        }

        /// <summary>
        /// Flags the terminal's configuration-state row as new and changed, and creates the row if
        /// there is none. Any database error is swallowed, so a failure leaves the flags untouched
        /// and does not interrupt the hang-up path that calls this.
        /// </summary>
        void Resincronizar(REC_Recurso terminal)
        {
            using (var dc = new BDDataContext())
            {
                try
                {
                    var p = dc.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                    if (p == null)
                    {
                        p = new REC_EstadoConfiguracionRecurso();
                        dc.REC_EstadoConfiguracionRecursos.InsertOnSubmit(p);
                        // The ID can be set after InsertOnSubmit because nothing is written until
                        // SubmitChanges.
                        p.IDRecurso = terminal.ID;
                    }

                    p.Nuevo = true;
                    p.CambioConfiguracion = true;

                    dc.SubmitChanges();
                }
                catch { }
            }
        }

        void OnDescolgar()
        {
            _Audio = false;
            _LineaAlarma = null;
            _LineaAsociada = null;
        }

        void OnColgar()
        {
            // The flag is cleared only when auto-teleprogramming is enabled; otherwise it stays
            // set and is checked again on the next hang-up.
            if (_LeerTodoAlAcabar)
            {
                if (_ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion)
                {
                    using (var dc = new BDDataContext())
                    {
                        // ToList brings the candidate resources into memory so the XML
                        // configuration can be parsed per row. A configuration that fails to parse
                        // counts as no match, and the first resource whose phone equals the parent
                        // extension wins.
                        var t = dc.REC_Recursos.Where(x =>
                            (x.IDTipoRecurso == -5 ||
                             x.IDTipoRecurso == -26) && x.Configuracion != null
                        ).ToList()
                         .FirstOrDefault(x =>
                         {
                             try
                             {
                                 return ((ConfiguracionRecursosXML.Dispositivo_Telefonico)ExtensionBD.LeerConfiguracion(x)).Telefono == _ExtensionPadre;
                             }
                             catch
                             {
                                 return false;
                             }
                         });
                        if (t != null)
                        {
                            _ControlLineas.LeerTodo(t.ID);
                        }

                        _LeerTodoAlAcabar = false;
                    }
                }
            }

            // Same terminal lookup as above, but it resynchronises the configuration instead of
            // reading everything.
            if (_CIUMal)
            {
                using (var dc = new BDDataContext())
                {
                    var t = dc.REC_Recursos.Where(x =>
                            (x.IDTipoRecurso == -5 ||
                             x.IDTipoRecurso == -26) && x.Configuracion != null
                        ).ToList()
                         .FirstOrDefault(x =>
                         {
                             try
                             {
                                 return ((ConfiguracionRecursosXML.Dispositivo_Telefonico)ExtensionBD.LeerConfiguracion(x)).Telefono == _ExtensionPadre;
                             }
                             catch
                             {
                                 return false;
                             }
                         });
                    if (t != null)
                    {
                        Resincronizar(t);
                    }

                    _CIUMal = false;
                }
            }

            // Each queued alarm action becomes a teleprogramming on the parent terminal: 9002 with
            // an empty value, 9004 with "1" or "0", or 9005 with a KAT code.
            if (_AccionesATX.Count != 0)
            {
                using (var dc = new BDDataContext())
                {
                    var t = LineaFenbenia.DarTerminal(_ExtensionPadre, dc);
                    foreach (var a in _AccionesATX)
                    {
                        if (a.Accion == Protocolo.OperacionAlarma.QuitarAlarma)
                        {
                            _ControlLineas.Teleprogramar(t.ID, 9002, "", null);
                        }
                        else if (a.Accion == Protocolo.OperacionAlarma.Sirena_OFF)
                        {
                            _ControlLineas.Teleprogramar(t.ID, 9004, "1", null);
                        }
                        else if (a.Accion == Protocolo.OperacionAlarma.Sirena_ON)
                        {
                            _ControlLineas.Teleprogramar(t.ID, 9004, "0", null);
                        }
                        else if (a.Accion == Protocolo.OperacionAlarma.KAT)
                        {
                            // Param1 fills both halves of the 64-bit value, e.g. Param1 = 1 gives
                            // 2^32 + 1, sent as "4294967297".
                            ulong otp = a.Param1 | ((ulong)a.Param1 << 32);
                            _ControlLineas.Teleprogramar(t.ID, 9005, otp.ToString(), null);
                        }
                    }

                    // The queue is cleared only after all actions are issued, so each action is
                    // sent once per hang-up.
                    _AccionesATX.Clear();
                }
            }

            // Communication state, retry count and line references are reset on every return to
            // REPOSO, whatever work ran above.
            _CommTerminal.Reset();

            _NReintentos = 0;
            _LineaAlarma = null;
            _LineaAsociada = null;
        }

        /// <summary>
        /// The event carries only this line's ID and is sent after every state change.
        /// </summary>
        void OnCambioEstado()
        {
            ATEvento_ActualizarEstadoIP e = new ATEvento_ActualizarEstadoIP()
            {
                IDLinea = ID
            };

            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, e);
        }

        /// <summary>
        /// Timeout is given in seconds and stored in milliseconds; Colgar passes 1, which stores
        /// 1000. The state, timeout and fallback change together under the lock, and the event is
        /// raised after the lock is released.
        /// </summary>
        void CambiarEstado(EstadoDescarga nuevoEstado, int timeout, EstadoDescarga estadoTimeout)
        {
            lock (this)
            {
                // Only a change out of REPOSO counts as going off-hook, but OnColgar runs whenever
                // the new state is REPOSO, even from REPOSO itself.
                if (_EstadoDescarga == EstadoDescarga.REPOSO && nuevoEstado != EstadoDescarga.REPOSO)
                {
                    OnDescolgar();
                }

                Console.WriteLine("Cambio de {0} a {1}, timeout de {2}s a {3}", _EstadoDescarga, nuevoEstado, timeout, estadoTimeout);

                // Restarting the timestamp makes the new timeout count from this change.
                ResetTimeout();

                _TimeoutEstado = timeout * 1000;
                _EstadoTimeout = estadoTimeout;
                _EstadoDescarga = nuevoEstado;

                if (nuevoEstado == EstadoDescarga.REPOSO)
                {
                    OnColgar();
                }
            }

            OnCambioEstado();
        }

        /// <summary>
        /// The timeout is stored as given, in milliseconds. Unlike CambiarEstado, this never runs
        /// OnDescolgar or OnColgar.
        /// </summary>
        void CambiarEstadoMs(EstadoDescarga nuevoEstado, int timeout, EstadoDescarga estadoTimeout)
        {
            lock (this)
            {
                Console.WriteLine("Cambio de {0} a {1}, timeout de {2}s a {3}", _EstadoDescarga, nuevoEstado, timeout, estadoTimeout);

                ResetTimeout();

                _TimeoutEstado = timeout;
                _EstadoTimeout = estadoTimeout;
                _EstadoDescarga = nuevoEstado;
            }

            OnCambioEstado();
        }

        void ResetTimeout()
        {
            _TiempoUltimoEstado = DateTime.Now;
        }

        void Colgar()
        {
            CambiarEstado(EstadoDescarga.REPOSO, 1, EstadoDescarga.REPOSO);
        }

        /// <summary>
        /// The parent extension is answered from the cached ID without a query. Any other extension
        /// is looked up, and an unknown one records an incident, sets the end reason and throws.
        /// </summary>
        int DarIDTerminal(string extension, BDDataContext dc)
        {
            if (extension == _ExtensionPadre)
            {
                return _IDTerminalPadre;
            }
            else
            {
                var t = LineaFenbenia.DarTerminal(extension, dc);
                if (t == null)
                {
                    using (var dcIncidencia = new BDDataContext())
                    {
                        // A separate context submits only the incident, not any changes pending in
                        // the caller's context.
                        dcIncidencia.REC_CrearNuevaIncidencia(DateTime.Now, null, -3, global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Extension + " " + extension);
                        dcIncidencia.SubmitChanges();

                        _Motivo = Protocolo.MotivoFinalizacion.TerminalNoEncontrado;
                        throw new Exception("No se ha encontrado el terminal");
                    }
                }
                else
                {
                    return t.ID;
                }
            }
        }
    }
}
