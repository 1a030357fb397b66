/*
 * Runs the periodic maintenance pass of ATControlLineas and routes connection, DTMF and hang-up
 * events between lines. ActualizacionPeriodica passes new database teleprogramming rows to
 * TeleLeer or Teleprogramar. It then sends queued entries of _ListaTeleprogramaciones to a
 * connected IP line or a free ordinary line, times out stalled entries, drops old errors and saves
 * the list only when something changed. After that it runs queued whole-terminal read or program
 * actions and expires waiting calls, all through one BDDataContext. The routing methods look up
 * the target GUID among ordinary lines first and then among connected IP lines.
 */
using PAComun;
using PAComun.ServicioTelefonia;
using Protocolo;
using System;
using System.Collections.Generic;

using System.Linq;
using VoIP;
using System.Data.Linq;
using Servicio_Telefonia.Properties;
using BD;

using Servicio_Telefonia.IP;

namespace Servicio_Telefonia
{
    public partial class ATControlLineas
    {
        /// <summary>
        /// Meant to be called repeatedly: entries left waiting in one pass, such as busy terminals,
        /// no free line or outside firmware hours, are simply tried again in a later pass.
        /// </summary>
        internal void ActualizacionPeriodica()
        {
            // One data context serves the whole pass; every error path calls SubmitChanges on it
            // right after creating its incident.
            using (BDDataContext dbtemp = new BDDataContext())
            {
                // Evaluated once, so every firmware-type entry in this pass uses the same answer
                // even if the hour window closes mid-pass.
                bool EsHoraFW = EstaEnRangoHoras(DateTime.Now, _Servicio.MiConfiguracion.HorasActualizarFW);
                // Las programaciones pendientes procesan las teleprogramaciones
                if (dbtemp.SAT_ProgramacionPendientes.Count() != 0)
                {
                    // Rows stay in the pending table across passes, so the IDTeleprogBD check
                    // below stops the same row from being queued again every time.
                    foreach (SAT_ProgramacionPendiente telep in dbtemp.SAT_ProgramacionPendientes)
                    {
                        // The lock is taken per row, so other users of the list can run between
                        // rows.
                        lock (_ListaTeleprogramaciones)
                        {
                            // Si no existe ya en la lista
                            if (_ListaTeleprogramaciones.FirstOrDefault(x => x.IDTeleprogBD == telep.IDTeleprogramacion) == null)
                            {
                                // A null EsLectura counts as a write; reads are queued with a
                                // value of 0.
                                if (telep.EsLectura.HasValue && telep.EsLectura.Value)
                                {
                                    // Programación de lectura
                                    TeleLeer(telep.IDRecurso, telep.IDParametro, 0, telep.IDTeleprogramacion);
                                }
                                else
                                {
                                    // Programación de escritura
                                    Teleprogramar(telep.IDRecurso, telep.IDParametro, telep.Valor, telep.IDTeleprogramacion);
                                }
                            }
                        }
                    }
                }

                // A continuación, gestionamos las teleprogramaciones en curso:
                lock (_ListaTeleprogramaciones)
                {
                    // Set whenever an entry changes state or is removed, so SerializarLista runs
                    // at most once per pass and only when needed.
                    bool seguardaLog = false;
                    // Teleprogramaciones aún no enviadas
                    IEnumerable<Teleprogramacion> pendientes = _ListaTeleprogramaciones.
                        Where(x => x.Estado == EstadoTeleprogramacion.NOTELEPROGRAMADO);
                    // With TeleprogSoloAutochk set, nothing is sent from here, but the timeout and
                    // cleanup steps below still run.
                    if (!_Servicio.MiConfiguracion.TeleprogSoloAutochk)
                    {
                        foreach (Teleprogramacion teleprog in pendientes)
                        {
                            // Retry gate: with TiempoEntreReintentos = 5 and a last attempt 3
                            // minutes ago, 3 < 5, so the entry waits; entries never tried have no
                            // date and pass straight through.
                            if (teleprog.FechaUltimoIntento != null && (DateTime.Now - teleprog.FechaUltimoIntento.Value).TotalMinutes < _Servicio.MiConfiguracion.TiempoEntreReintentos)
                            {
                                continue;
                            }
                            // Si ya hay otra teleprogramación en curso para el mismo terminal, se espera
                            if (_ListaTeleprogramaciones.Exists(x => x.Estado == EstadoTeleprogramacion.PROGRAMANDO && x.IDTerminal == teleprog.IDTerminal))
                            {
                                continue;
                            }

                            // Comprobar si es una línea IP
                            bool EsLineaNormal = true;
                            // An IP line matches through IDTerminalPadre, not through its own ID.
                            LineaFenbeniaIP lineaip = _LineasIP.FirstOrDefault(x => x.IDTerminalPadre == teleprog.IDTerminal);
                            if (lineaip != null)
                            {
                                if (lineaip.Conectada == false)
                                {
                                    // A disconnected IP line falls through to the ordinary-line
                                    // path below.
                                    EsLineaNormal = true; // Si no está conectada, es como si no lo fuera
                                }
                                else
                                {
                                    EsLineaNormal = false;

                                    // Si no está en reposo, no se hacen las cosas.
                                    if (lineaip.Reposo == false)
                                    {
                                        // A busy IP line leaves the entry untouched, with no
                                        // attempt counted and no date set, so it is tried again
                                        // next pass without the retry delay.
                                        continue;
                                    }

                                    // Comprobar si existe en Recursos
                                    if (dbtemp.REC_Recursos.FirstOrDefault(x => x.ID == teleprog.IDTerminal) == null)
                                    {
                                        // The entry is marked failed instead of removed; the
                                        // cleanup below drops it once FechaUltimoIntento is more
                                        // than 10 minutes old.
                                        teleprog.Estado = EstadoTeleprogramacion.ERRORDURANTE;
                                        teleprog.FechaUltimoIntento = DateTime.Now;
                                        teleprog.TextoError = Resources.ATControlLineas_LaProgramacionCorrespondeAUnTerminalQueYaNoExiste;

                                        // The incident is created with a null resource, because
                                        // the terminal no longer exists, and the extension is
                                        // appended to the error text.
                                        dbtemp.REC_CrearNuevaIncidencia(DateTime.Now, null, -10, teleprog.TextoError + ": " + teleprog.Extension);
                                        dbtemp.SubmitChanges();
                                        continue;
                                    }

                                    // State and counters are set before calling Teleprogramar, so
                                    // the entry already counts as in progress for the
                                    // same-terminal check and for the timeout step.
                                    teleprog.FechaUltimoIntento = DateTime.Now;
                                    teleprog.Estado = EstadoTeleprogramacion.PROGRAMANDO;
                                    teleprog.nIntentos++;
                                    teleprog.PorcentajeFirmware = 0;
                                    lineaip.Teleprogramar(teleprog);
                                    seguardaLog = true;
                                }
                            }

                            if (EsLineaNormal == true)
                            {
                                // This is break, not continue: once the limit is reached, for
                                // example 2 of MaxLineasTeleprog = 2, the rest of the pending
                                // entries, IP ones included, wait until the next pass.
                                if (_Lineas.Count(x => x.Teleprogramando) >= _Servicio.MiConfiguracion.MaxLineasTeleprog)
                                {
                                    break; // Si ya hay N teleprogramaciones en proceso, no hacemos nada, esperamos al término.
                                }

                                // Only these three types are held to the firmware hour window.
                                if (teleprog.Tipo == Teleprogramacion.TipoProgramacion.FIRMWARE ||
                                    teleprog.Tipo == Teleprogramacion.TipoProgramacion.DATAFLASH ||
                                    teleprog.Tipo == Teleprogramacion.TipoProgramacion.OVERLAY)
                                {
                                    if (!EsHoraFW)
                                    {
                                        continue; // Si no es hora de FW, y es un FW, no se hace.
                                    }

                                    // Una teleprogramación FW sólo se ejecuta en solitario, así que si ya hay activas otra teleprog, se ignora
                                    if (_ListaTeleprogramaciones.Count(x =>
                                        (x.Tipo != Teleprogramacion.TipoProgramacion.FIRMWARE &&
                                        x.Tipo != Teleprogramacion.TipoProgramacion.FIRMWAREDISPOSITIVO &&
                                        x.Tipo != Teleprogramacion.TipoProgramacion.DATAFLASH &&
                                        x.Tipo != Teleprogramacion.TipoProgramacion.OVERLAY) &&
                                        (x.Estado == EstadoTeleprogramacion.NOTELEPROGRAMADO ||
                                        x.Estado == EstadoTeleprogramacion.PROGRAMANDO ||
                                        x.Estado == EstadoTeleprogramacion.OKESPERANDOREINICIO)) != 0)
                                    {
                                        continue;
                                    }
                                }

                                // Si otra línea OVP ya está conectada a este terminal, no hacemos nada, esperamos a que termine.
                                // Una línea colgada hace menos de 10 segundos aún se considera ocupada.
                                if (_Lineas.Count(x => x.UltimoTelefono == teleprog.Extension && (x.Estado != LineaVoIP.EstadoLinea.SIP_REPOSO || ((x.Estado == LineaVoIP.EstadoLinea.SIP_REPOSO) && (DateTime.Now - x.ColgadoUltimoTelefono).TotalSeconds < 10))) == 0 &&
                                    _Lineas.Count(x => x.UltimoTelefono == teleprog.Extension && x.Estado != LineaVoIP.EstadoLinea.SIP_REPOSO) == 0)
                                {
                                    // Tras comprobar esto, buscamos una línea libre que sea del tipo de terminal
                                    ATLinea lineato = _Lineas.FirstOrDefault(x => x.Estado == LineaVoIP.EstadoLinea.SIP_REPOSO &&
                                      x.ListaTiposConocidos != null && x.ListaTiposConocidos.Contains(teleprog.TipoTerminal) &&
                                      x.Teleprogramando == false);
                                    // With no suitable line the entry stays NOTELEPROGRAMADO with
                                    // no date change and is retried next pass.
                                    if (lineato != null)
                                    {
                                        // Comprobar si existe en Recursos
                                        if (dbtemp.REC_Recursos.FirstOrDefault(x => x.ID == teleprog.IDTerminal) == null)
                                        {
                                            // Same failure handling as on the IP path: mark
                                            // failed, stamp the time, record an incident and
                                            // submit.
                                            teleprog.Estado = EstadoTeleprogramacion.ERRORDURANTE;
                                            teleprog.FechaUltimoIntento = DateTime.Now;
                                            teleprog.TextoError = Resources.ATControlLineas_LaProgramacionCorrespondeAUnTerminalQueYaNoExiste;
                                            dbtemp.REC_CrearNuevaIncidencia(DateTime.Now, null, -10, teleprog.TextoError + ": " + teleprog.Extension);
                                            dbtemp.SubmitChanges();
                                            continue;
                                        }

                                        // Same dispatch order as on the IP path, so timeouts and
                                        // retry gating apply to both kinds of line in the same
                                        // way.
                                        teleprog.FechaUltimoIntento = DateTime.Now;
                                        teleprog.Estado = EstadoTeleprogramacion.PROGRAMANDO;
                                        teleprog.nIntentos++;
                                        teleprog.PorcentajeFirmware = 0;
                                        lineato.Teleprogramar(teleprog);
                                        seguardaLog = true;
                                    }
                                }
                            }
                        }
                    }

                    // Comprobamos las teleprogramaciones en proceso y las que esperan reinicio
                    foreach (Teleprogramacion teleerror in _ListaTeleprogramaciones.Where(x =>
                        x.Estado == EstadoTeleprogramacion.OKESPERANDOREINICIO ||
                        x.Estado == EstadoTeleprogramacion.PROGRAMANDO)
                        )
                    {
                        // Entries with no attempt date are never timed out here.
                        if (teleerror.FechaUltimoIntento != null)
                        {
                            // Las programaciones de firmware en curso no se revisan aquí
                            if (teleerror.Estado == EstadoTeleprogramacion.PROGRAMANDO &&
                                (teleerror.Tipo == Teleprogramacion.TipoProgramacion.FIRMWARE ||
                                teleerror.Tipo == Teleprogramacion.TipoProgramacion.DATAFLASH ||
                                teleerror.Tipo == Teleprogramacion.TipoProgramacion.OVERLAY))
                            {
                                // Running firmware-type jobs are skipped, so the 2-minute timeout
                                // below never resets them.
                                continue;
                            }

                            // Two minutes without a result ends the attempt: with nIntentos = 6
                            // and NoCaduca false, 6 > 5 and the entry fails; with nIntentos = 3 it
                            // goes back to the queue.
                            if ((DateTime.Now - teleerror.FechaUltimoIntento.Value).TotalMinutes >= 2)
                            {
                                if (teleerror.nIntentos > 5 && teleerror.NoCaduca == false)
                                {
                                    teleerror.Estado = EstadoTeleprogramacion.ERRORDURANTE;
                                    teleerror.FechaUltimoIntento = DateTime.Now;

                                    // The incident is recorded only while the terminal still
                                    // exists, and it uses TextoError as it stands.
                                    if (dbtemp.REC_Recursos.FirstOrDefault(x => x.ID == teleerror.IDTerminal) != null)
                                    {
                                        dbtemp.REC_CrearNuevaIncidencia(DateTime.Now, teleerror.IDTerminal, -10, teleerror.TextoError);
                                        dbtemp.SubmitChanges();
                                    }
                                }
                                else
                                {
                                    // FechaUltimoIntento is kept, so the retry gate above measures
                                    // from the last dispatch.
                                    teleerror.Estado = EstadoTeleprogramacion.NOTELEPROGRAMADO; // Se dan nuevas oportunidades de procesar en la próxima pasada
                                }
                                seguardaLog = true;
                            }
                        }
                    }

                    // Las teleprogramaciones con error de hace más de 10 minutos se eliminan de nuestra lista.
                    IEnumerable<Teleprogramacion> aux = _ListaTeleprogramaciones.Where(x =>
                        x.Estado == EstadoTeleprogramacion.ERRORDURANTE ||
                        x.Estado == EstadoTeleprogramacion.ERROROK);
                    // Matches are collected first so the enumeration over _ListaTeleprogramaciones
                    // is finished before EliminarTeleprogs runs.
                    List<Teleprogramacion> eliminarprog = new List<Teleprogramacion>();
                    foreach (Teleprogramacion t in aux.Where(x => x.FechaUltimoIntento != null))
                    {
                        // Counted from the last stamp: an entry marked failed at 10:00 goes on the
                        // first pass after 10:10.
                        if ((DateTime.Now - t.FechaUltimoIntento.Value).TotalMinutes > 10)
                        {
                            eliminarprog.Add(t);
                            seguardaLog = true;
                        }
                    }
                    if (eliminarprog.Count != 0)
                    {
                        EliminarTeleprogs(eliminarprog);
                    }

                    if (seguardaLog)
                    {
                        // Runs while still holding the list lock, so the saved list matches the
                        // state just computed.
                        SerializarLista();
                    }
                }

                // Comprobar las acciones de mantenimiento pendientes
                List<AccionTeleprogPendiente> rm;
                lock (_AccionTeleprog)
                {
                    // A snapshot is taken and the queue emptied under the lock, and the database
                    // work runs outside it; actions queued meanwhile wait for the next pass, and
                    // actions that find no terminal or line are dropped.
                    rm = _AccionTeleprog.ToList();
                    _AccionTeleprog.Clear(); // Se borran aquí directamente
                }

                foreach (AccionTeleprogPendiente l in rm)
                {
                    if (l.Accion == AccionTeleprogPendiente.TAccionTeleprog.PROGRAMARTODO)
                    {
                        // Busca si alguna linea puede hacer esta teleprogramación
                        // Buscamos si existe una línea de tipo del terminal (según su configuración)

                        // Comprobar si existe en Recursos
                        BD.REC_Recurso dbrec = dbtemp.REC_Recursos.FirstOrDefault(x => x.ID == l.IDTerminal);
                        // Terminals missing from the database, or whose configuration is not a
                        // Terminal, are skipped.
                        if (dbrec != null)
                        {
                            PAComun.ConfiguracionRecursosXML.Terminal cfg = PAComun.ExtensionBD.LeerConfiguracion(dbrec) as PAComun.ConfiguracionRecursosXML.Terminal;
                            if (cfg != null)
                            {
                                // The first line that knows the terminal type is chosen whatever
                                // its state; the idle and teleprogramming checks used above are
                                // not applied here.
                                ATLinea lineato = Lineas.FirstOrDefault(x => x.ListaTiposConocidos != null
                                    && x.ListaTiposConocidos.Contains((int)cfg.TipoTerminal));

                                // A line that matches the type but does not implement
                                // IProgramacion gets nothing, and no other line is tried.
                                if (lineato != null && lineato is IProgramacion)
                                {
                                    (lineato as IProgramacion).ProgramarTodosLosParametros(l.IDTerminal);
                                }
                            }
                        }
                    }

                    // Same lookup as PROGRAMARTODO, but it asks the line to read every parameter.
                    if (l.Accion == AccionTeleprogPendiente.TAccionTeleprog.LEERTODO)
                    {
                        // Comprobamos si existe una de este tipo
                        BD.REC_Recurso dbrec = dbtemp.REC_Recursos.FirstOrDefault(x => x.ID == l.IDTerminal);
                        if (dbrec != null)
                        {
                            PAComun.ConfiguracionRecursosXML.Terminal cfg = PAComun.ExtensionBD.LeerConfiguracion(dbrec) as PAComun.ConfiguracionRecursosXML.Terminal;
                            if (cfg != null)
                            {
                                ATLinea lineato = Lineas.FirstOrDefault(x => x.ListaTiposConocidos != null
                                    && x.ListaTiposConocidos.Contains((int)cfg.TipoTerminal));

                                if (lineato != null && lineato is IProgramacion)
                                {
                                    (lineato as IProgramacion).LeerTodosLosParametros(l.IDTerminal);
                                }
                            }
                        }
                    }
                }


                lock (_LlamadaEsperada)
                {
                    // Waiting calls expire 10 seconds after FechaInicio: one started 12 s ago is
                    // removed.
                    _LlamadaEsperada.RemoveAll(x => (DateTime.Now - x.FechaInicio).TotalSeconds >= 10);
                }


            } // Finalización de db
        }

        /// <summary>
        /// Conecta la línea origen con la línea destino indicada
        /// </summary>
        internal bool ConectarConLinea(ATLinea lineaOrigen, Guid lineaDestino)
        {
            // Ordinary lines are searched first; if the GUID matches one, the IP lines are never
            // checked.
            ATLinea lineaObjetivo = Lineas.FirstOrDefault(x => x.GUID == lineaDestino);
            if (lineaObjetivo != null)
            {
                //Cuando se llama a un monitor SELSAVIA (ATLinea),
                // la línea origen es la que primero ha pulsado #XX
                // la línea destino es la que va a escuchar los pitidos
                lock (_MutexConexion)
                {
                    // Checking and connecting under _MutexConexion keeps two callers from both
                    // seeing the target as free and bridging to it.
                    if (lineaObjetivo.EstaConectada == false)
                    {
                        lineaOrigen.ConectarLineaPuente(lineaObjetivo);

                        // The false flag marks an ordinary-line connection; the IP path below
                        // passes true.
                        lineaObjetivo.OnConexion(lineaOrigen, false);

                        return true;
                    }
                }
                // False here means the target exists but is busy, unlike the false at the end,
                // which means no target was found.
                return false; // Ya conectada
            }

            // Conexión con una "LINEA" para un dispositivo IP
            LineaFenbeniaIP linea = LineasIP.FirstOrDefault(x => x.GUID == lineaDestino && x.Conectada);
            // Only a connected IP line that has a LineaAlarma can be bridged; unlike the ordinary
            // path, it is not checked for an existing connection.
            if (linea != null && linea.LineaAlarma != null)
            {
                lock (_MutexConexion)
                {
                    lineaOrigen.ConectarLineaPuente(linea.LineaAlarma);

                    linea.LineaAlarma.OnConexion(lineaOrigen, true);
                    // The IP line is told as well, after its alarm line, still inside the lock.
                    linea.OnConexion(lineaOrigen);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Forwards a tone to the listening line; if the GUID matches no line, or a connected IP
        /// line with no LineaAlarma, the tone is dropped.
        /// </summary>
        internal void NotificarDTMF(ATLinea lineaOrigen, Guid lineaDestino, char tono, int duracion)
        {
            // La línea origen nos manda el tono pulsado
            // la línea destino es la que va a escuchar los pitidos
            ATLinea lineaObjetivo = Lineas.FirstOrDefault(x => x.GUID == lineaDestino);
            if (lineaObjetivo != null)
            {
                lineaObjetivo.OnLineaMasterDTMFPulsado(lineaOrigen, tono, duracion);
                return;
            }

            LineaFenbeniaIP linea = LineasIP.FirstOrDefault(x => x.GUID == lineaDestino && x.Conectada);
            if (linea != null)
            {
                if (linea.LineaAlarma != null)
                {
                    linea.LineaAlarma.OnLineaMasterDTMFPulsado(lineaOrigen, tono, duracion);
                }
            }
        }

        /// <summary>
        /// The hang-up reaches an ordinary line with flag false, or an IP line's alarm line with
        /// flag true; the IP line itself is notified even when it has no alarm line.
        /// </summary>
        internal void NotificarColgado(ATLinea lineaOrigen, Guid lineaDestino)
        {
            ATLinea lineaObjetivo = Lineas.FirstOrDefault(x => x.GUID == lineaDestino);
            if (lineaObjetivo != null)
            {
                lineaObjetivo.OnLineaMasterColgada(lineaOrigen, false);
                return;
            }

            LineaFenbeniaIP linea = LineasIP.FirstOrDefault(x => x.GUID == lineaDestino && x.Conectada);
            if (linea != null)
            {
                if (linea.LineaAlarma != null)
                {
                    linea.LineaAlarma.OnLineaMasterColgada(lineaOrigen, true);
                }
                linea.OnLineaMasterColgada(lineaOrigen);
            }
        }

        /// <summary>
        /// Only ordinary lines are handled; for any other GUID nothing happens, and the origin
        /// line's bridge is left as it is.
        /// </summary>
        internal void Desconectar(ATLinea lineaOrigen, Guid lineaDestino)
        {
            ATLinea lineaObjetivo = Lineas.FirstOrDefault(x => x.GUID == lineaDestino);
            if (lineaObjetivo != null)
            {
                lineaOrigen.DesconectarLineaPuente();
                lineaObjetivo.OnDesconexion(lineaOrigen);
            }
        }

        internal static string ConvertirTextoParametroTeleprog(Teleprogramacion t)
        {
            // Types 1 and 2 cast the parameter to the Velbevel enum. Types 3 and 4 look up the text
            // and cache it by parameter value, under a lock because the cache is static. Other
            // types return the raw number.
            if (t.TipoTerminal == 2 || t.TipoTerminal == 1)
            {
                // Casting an int to an enum always works; a value with no named member comes back
                // from ToString as its number.
                Protocolo.ParametroTeleprogramacionVelbevel tparam = (Protocolo.ParametroTeleprogramacionVelbevel)t.Parametro;
                return tparam.ToString();
            }
            else if (t.TipoTerminal == 3 || t.TipoTerminal == 4)
            {
                lock (_CacheParametrosTeleprog)
                {
                    // The key is the parameter alone, so a text found for a type 3 terminal is
                    // also returned for a type 4 terminal with the same parameter.
                    if (_CacheParametrosTeleprog.ContainsKey(t.Parametro))
                    {
                        return _CacheParametrosTeleprog[t.Parametro];
                    }
                    else
                    {
                        // The lookup runs while the lock is held, so each parameter is looked up
                        // once and other callers wait for it.
                        string aux = BuscarTextoParametroTeleprog(t);
                        _CacheParametrosTeleprog.Add(t.Parametro, aux);
                        return aux;
                    }
                }
            }
            else
            {
                // Terminal types other than 1 to 4 return the raw parameter number with no lookup.
                return t.Parametro.ToString();
            }
        }


    }
}
