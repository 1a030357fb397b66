/*
 * Reacts to call events raised by lines and queues remote-programming jobs for terminals, as part
 * of the line controller. Alarm calls are matched to lines through IDLlamadaAlarma: a pickup links
 * the calling lines to the line that answered, and a failure hands the pending alarm to the next
 * terminal in its list that has an idle line. Ordinary calls share one ID across several ringing
 * lines; a normal pickup hangs up the others, and a hang-up is reported back to the origin line
 * only once every line for that ID has failed. Teleprogramming, firmware and overlay requests
 * build Teleprogramacion entries from the terminal's stored configuration, add them to
 * _ListaTeleprogramaciones under its lock, announce them with NotificarCambioEstadoTeleprog and
 * persist the list with SerializarLista.
 */
using CSTA;
using PAComun;
using PAComun.ServicioTelefonia;
using PGNucleo;
using Servicio_Telefonia.Drivers_Lineas;
using Servicio_Telefonia.IP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using VoIP;

namespace Servicio_Telefonia
{
    public partial class ATControlLineas
    {
        /// <summary>
        /// Called when a line answers an alarm call. Every line in _Lineas whose call ID equals the
        /// answering line's IDLlamadaAlarma is asked to take that line as its origin, and the
        /// result is true if at least one of them accepted. The pending alarm record is then
        /// dropped, and the first IP line waiting on the same alarm ID gets the answering line as
        /// LineaAlarma.
        /// </summary>
        internal bool OnLlamadaDirectaDescolgada(ATLinea linea)
        {
            bool encontrado = false;

            // The loop does not stop at the first success, so every line sharing the alarm ID
            // receives the same origin GUID.
            foreach (var item in _Lineas.Where(w => w is ILlamada && (w as ILlamada).DarIDLlamada() == linea.IDLlamadaAlarma))
            {
                if ((item as LineaLlamar).SetLineaOrigenAsociada(linea.GUID))
                    encontrado = true;

            }
            // With the alarm answered, its pending record is removed so that OnErrorLlamadaDirecta
            // no longer finds it and cannot hand it to another terminal.
            lock (_LlamadasAlarmaPendientes)
                _LlamadasAlarmaPendientes.RemoveAll(x => x.IDLlamada == linea.IDLlamadaAlarma);

            // Only the first IP line with this alarm ID is linked; if none matches, nothing else
            // changes.
            var l = _LineasIP.FirstOrDefault(x => x.IDLlamadaAlarma == linea.IDLlamadaAlarma);
            if (l != null)
                l.LineaAlarma = linea;
            return encontrado;
        }
        /// <summary>
        /// Hands a failed alarm call to the next terminal of its pending record. Terminals are
        /// tried in list order, and the first one with a usable idle line receives the call. If no
        /// terminal finds a line, the record is left as it was; an idLlamada with no pending record
        /// does nothing.
        /// </summary>
        internal void OnErrorLlamadaDirecta(Guid? idLlamada)
        {
            var llamada = _LlamadasAlarmaPendientes.FirstOrDefault(x => x.IDLlamada == idLlamada);
            if (llamada != null)
            {
                int? teminalAlarma = null;
                // One database context serves every terminal lookup and the service lookup further
                // down.
                using (BD.BDDataContext bd = new BD.BDDataContext())
                {
                    // Each chosen terminal is removed from the list afterwards, so successive
                    // failures walk through it. Example: with terminals [5, 8], the first failure
                    // calls 5 and leaves [8]; the next failure calls 8, empties the list and drops
                    // the record.
                    foreach (int idt in llamada.IDTerminalesLlamada)
                    {

                        var t = bd.REC_Recursos.FirstOrDefault(x => x.ID == idt);
                        if (t != null)
                        {
                            if (t.IDTipoRecurso == (int)PAComun.ConfiguracionRecursosXML.TahoTipoRecurso.TERMINAL_TELEFONICO)
                            {
                                var configLinea = (t.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal);
                                // A phone terminal is tried first through an IP line whose
                                // IDTerminalPadre is this terminal and which is both idle and
                                // connected. No number is passed here, unlike the VoIP fallback
                                // below, which dials the terminal's Telefono.
                                var lineaIP = _LineasIP.FirstOrDefault(x => x.IDTerminalPadre == t.ID && x.Reposo && x.Conectada);
                                if (lineaIP != null)
                                {
                                    teminalAlarma = idt;
                                    lineaIP.IDLlamadaAlarma = llamada.IDLlamada;
                                    lineaIP.LlamarAlarma(llamada.IDAviso, null);
                                    break;
                                }
                                else
                                {
                                    // Fallback: any idle VoIP line that implements IAlarmaOnline
                                    // and lists 3 among its known types is used. It need not
                                    // belong to this terminal.
                                    var lineaVoIP = Lineas.FirstOrDefault(x => x.Estado == LineaVoIP.EstadoLinea.SIP_REPOSO && x is IAlarmaOnline && x.ListaTiposConocidos.Contains(3));
                                    if (lineaVoIP != null)
                                    {
                                        teminalAlarma = idt;
                                        lineaVoIP.IDLlamadaAlarma = llamada.IDLlamada;
                                        (lineaVoIP as IAlarmaOnline).LlamarAlarma(configLinea.Telefono, llamada.IDAviso, null);
                                        break;
                                    }
                                }
                            }
                            else if (t.IDTipoRecurso == (int)PAComun.ConfiguracionRecursosXML.TahoTipoRecurso.TERMINAL_IP)
                            {
                                var configLinea = (t.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.TerminalMEDIP);
                                // IP terminals are reached through any idle line implementing
                                // ILineaDesvioAlarma. The target is a SIP URI built from the
                                // terminal's ExtensionSIP and the IPSIPDravavio address found in
                                // the service record with ID 16; for example, extension 200 gives
                                // "sip:200@" followed by that address.
                                var lineaVoIP = Lineas.FirstOrDefault(x => x.Estado == LineaVoIP.EstadoLinea.SIP_REPOSO && x is ILineaDesvioAlarma);
                                if (lineaVoIP != null)
                                {
                                    teminalAlarma = idt;
                                    lineaVoIP.IDLlamadaAlarma = llamada.IDLlamada;

                                    // The break sits inside this check, so without the service
                                    // record the loop continues with the next terminal, which may
                                    // replace teminalAlarma.
                                    var servicioDravavio = bd.PGT_Servicios.FirstOrDefault(x => x.ID == 16);

                                    if (servicioDravavio != null)
                                    {
                                        var configServicioDravavio = (PAComun.ServicioIntegracionDravavio.ConfiguracionServicioDravavio)servicioDravavio.LeerConfiguracion();
                                        (lineaVoIP as ILineaDesvioAlarma).LlamarAlarma("sip:" + configLinea.ExtensionSIP + "@" + configServicioDravavio.IPSIPDravavio, llamada.IDAviso);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Only the terminal held in teminalAlarma is removed, under the same lock that
                    // OnLlamadaDirectaDescolgada uses. Once no terminals remain, the whole pending
                    // record is removed.
                    if (teminalAlarma != null)
                        lock (_LlamadasAlarmaPendientes)
                        {
                            llamada.IDTerminalesLlamada.Remove(teminalAlarma.Value);
                            if (llamada.IDTerminalesLlamada.Count == 0)
                                _LlamadasAlarmaPendientes.Remove(llamada);


                        }
                }
            }
        }
        /// <summary>
        /// Handles a pickup on a line of an ordinary call; lines that are not ILlamada are ignored.
        /// Unless the line is a LineaLlamar marked SinAudio and the service allows several pickups,
        /// every other active line with the same call ID is hung up and cleared to Guid.Empty, so
        /// only the answering line keeps the call. A Descolgada progress event is then sent, and
        /// the call's pending and in-progress records are removed.
        /// </summary>
        internal void OnLlamadaDescolgada(ATLinea linea)
        {
            if (linea is ILlamada)
            {
                ILlamada llamada = linea as ILlamada;

                var sinAudio = false;
                if (linea is LineaLlamar && (linea as LineaLlamar).SinAudio == true && this.Servicio.MiConfiguracion.PermitirMultiplesDescolgados)
                    sinAudio = true;
                if (!sinAudio)
                    lock (_MutexConexion)
                    {
                        // Idle lines are skipped. _MutexConexion is also held by AbortarLlamadas,
                        // so a pickup and an abort never hang up lines at the same time.
                        foreach (ATLinea l in this.Lineas.Where(x => x.Estado != LineaVoIP.EstadoLinea.SIP_REPOSO && x is ILlamada))
                        {
                            ((ILlamada)l).DarIDLlamada();
                            llamada.DarIDLlamada();
                            if (((ILlamada)l).DarIDLlamada() == llamada.DarIDLlamada())
                            {
                                // The answering line matches its own call ID as well and is
                                // excluded here, so that it does not hang itself up.
                                if (l.GUID != linea.GUID)
                                {
                                    l.SolicitarColgar();
                                    ((ILlamada)l).SetIDLlamada(Guid.Empty);
                                }
                            }
                        }
                    }
                // The progress event is sent even after a SinAudio pickup that left the other
                // lines ringing.
                ProgresoLlamada ev = new ProgresoLlamada();
                ev.Extension = llamada.DarExtensionDestino();
                ev.IDAviso = llamada.DarIDAvisoAsociado();
                ev.Accion = ProgresoLlamada.TipoAccion.Descolgada;
                ev.IDLinea = linea.GUID;
                Servicio.Servidor.EnviarEvento(Servicio, ev);

                // After a pickup, no copy of the call remains in _LlamadasPendientes or
                // _LlamadasEnCurso, so OnLlamadaColgada no longer adds queued copies to its total
                // for this ID.
                lock (_LlamadasPendientes)
                    _LlamadasPendientes.RemoveAll(x => x.IDLlamada == llamada.DarIDLlamada());

                lock (_LlamadasEnCurso)
                    _LlamadasEnCurso.RemoveAll(x => x.IDLlamada == llamada.DarIDLlamada());

            }
            
            
        }
        /// <summary>
        /// Hangs up every active ILlamada line carrying idLlamada and clears its ID to Guid.Empty.
        /// Idle lines and lines with another ID are left alone, and pending records are not touched
        /// here.
        /// </summary>
        internal void AbortarLlamadas(Guid idLlamada)
        {
            lock (_MutexConexion)
            {
                foreach (ATLinea l in this.Lineas.Where(x => x.Estado != LineaVoIP.EstadoLinea.SIP_REPOSO && x is ILlamada))
                {
                    if (((ILlamada)l).DarIDLlamada() == idLlamada)
                    {
                        l.SolicitarColgar();
                        ((ILlamada)l).SetIDLlamada(Guid.Empty);

                    }
                }
            }
        }
        /// <summary>
        /// Sends a progress event for a line's hang-up with the given cause, then checks whether
        /// the whole call has failed. The origin line receives a RespuestaLlamada only when the
        /// call has an origin line and the failure count described below matches the total.
        /// </summary>
        internal void OnLlamadaColgada(ATLinea linea, ProgresoLlamada.TipoAccion causa)
        {
            if (linea is ILlamada)
            {
                ILlamada llamada = linea as ILlamada;
                ProgresoLlamada ev = new ProgresoLlamada();
                ev.Extension = llamada.DarExtensionDestino();
                ev.IDAviso = llamada.DarIDAvisoAsociado();
                ev.Accion = causa;
                ev.IDLinea = linea.GUID;
                Servicio.Servidor.EnviarEvento(Servicio, ev);
                if (causa == ProgresoLlamada.TipoAccion.NoHayRespuesta || causa == ProgresoLlamada.TipoAccion.Ocupado)
                {
                    if (!(linea as ILlamada).DarLineaOrigenAsociada().HasValue)
                    {
                        lock (_LlamadasEnCurso)
                        {
                            var conexion = _LlamadasEnCurso.FirstOrDefault(x => x.IDLlamada == llamada.DarIDLlamada() && x.ExtensionDestino.Extension == llamada.DarExtensionDestino());

                            if (conexion != null)
                            {
                                lock (_LlamadasPendientes)
                                {

                                }
                            }
                        }
                    }
                }

                //Si todas las líneas dan timeout/ocupado, contestar a la línea origen que no ha habido respuesta en ninguna
                var lineas = this._Lineas.Where(y => y is ILlamada).Where(x => ((ILlamada)x).DarIDLlamada() == llamada.DarIDLlamada());
                // Both Ocupado and NoHayRespuesta count as failed. Example: three lines, two with
                // no answer and one busy, gives 3 against 3 and the reply is sent.
                int totalLineas = 0, totalOcupadoEnCola = 0;
                // The hung-up line is counted too while it still carries the call ID. Each line's
                // own progress state, not causa, decides whether it counts as failed.
                foreach (ATLinea x in lineas)
                {
                    var estadoProgreso = (x as ILlamada).DarEstadoProgresoLlamada();
                    if (estadoProgreso == ProgresoLlamada.TipoAccion.NoHayRespuesta || estadoProgreso == ProgresoLlamada.TipoAccion.Ocupado)
                        totalOcupadoEnCola++;
                    totalLineas++;
                }
                // Queued copies add to the total but can never count as failed.
                lock (_LlamadasPendientes)
                    totalLineas += _LlamadasPendientes.Count(x => x.IDLlamada == llamada.DarIDLlamada());

                // A call counts as failed only when every line sharing its ID reports
                // NoHayRespuesta or Ocupado and no copy is still queued; the queued copies raise the total,
                // so any queued copy keeps the origin line waiting.
                if (totalOcupadoEnCola == totalLineas)
                {
                    // A call with no origin line has nobody to answer, so an all-failed call
                    // produces no RespuestaLlamada.
                    if (llamada.DarLineaOrigenAsociada().HasValue)
                    {
                        lock (_LlamadasPendientes)
                            _LlamadasPendientes.RemoveAll(x => x.IDLlamada == llamada.DarIDLlamada());

                        RespuestaLlamada respuesta = new RespuestaLlamada();

                        respuesta.IDAviso = llamada.DarIDAvisoAsociado();
                        respuesta.Extension = llamada.DarExtensionDestino();
                        respuesta.IDLlamada = llamada.DarIDLlamada();
                        respuesta.IDLineaOrigen = llamada.DarLineaOrigenAsociada();
                        // The reported result is Ocupado whether the lines ended with
                        // NoHayRespuesta, Ocupado or a mix of both.
                        respuesta.Resultado = RespuestaLlamada.ResultadoLlamada.Ocupado;
                        this.Servicio.Servidor.EnviarEvento(this.Servicio, respuesta);

                    }

                }
            }
        }
        /// <summary>
        /// Forwards a configuration change to every line in Lineas, whatever its state.
        /// </summary>
        internal void OnConfiguracionCambiada()
        {
            foreach (ATLinea linea in this.Lineas)
            {
                linea.OnConfiguracionCambiada();
            }
        }

        /// <summary>
        /// Queues a parameter change for a terminal and returns false only when the terminal
        /// resource or its configuration cannot be read. An open job (Pendiente or Reintento) for
        /// the same terminal and parameter is reused: its value is replaced and its attempts are
        /// reset, so repeated requests collapse into one job. Example: if value 7 is queued and 9
        /// arrives before it is sent, one Pendiente job with 9 remains. A reused job keeps its
        /// original idBD.
        /// </summary>
        internal bool Teleprogramar(int IDTerminal, int parametro, string valor, int? idBD)
        {
            lock (_ListaTeleprogramaciones)
            {
                var lista = _ListaTeleprogramaciones.FirstOrDefault(x => x.IDTerminal == IDTerminal && x.Parametro == parametro && (x.Estado == EstadoTeleprogramacion.Pendiente || x.Estado == EstadoTeleprogramacion.Reintento));
                if (lista != null)
                {
                    lista.Valor = valor;
                    lista.Estado = EstadoTeleprogramacion.Pendiente;
                    lista.nIntentos = 0;
                }
                else
                {
                    using (BD.BDDataContext bd = new BD.BDDataContext())
                    {
                        Teleprogramacion tel = new Teleprogramacion();
                        var t = bd.REC_Recursos.FirstOrDefault(x => x.ID == IDTerminal);
                        // Returning here leaves the block before SerializarLista, so nothing is
                        // added or saved.
                        if (t == null)
                            return false;

                        // NX0015 resources are addressed by their configured IP instead of a phone
                        // number and take the NX0015 code as TipoTerminal. Every other resource
                        // must carry a Terminal configuration, whose Telefono and TipoTerminal are
                        // used.
                        if (t.IDTipoRecurso == (int)PAComun.ConfiguracionRecursosXML.TeleprogramacionRecursos.NX0015)
                        {
                            var configTerminal = t.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.NX0015;
                            if (configTerminal == null)
                                return false;
                            tel.ControlLineas = this;
                            tel.IDTerminal = IDTerminal;
                            tel.Estado = EstadoTeleprogramacion.Pendiente;
                            tel.Extension = configTerminal.IP;
                            tel.Parametro = parametro;
                            tel.Valor = valor;
                            tel.TipoTerminal = (int)PAComun.ConfiguracionRecursosXML.TeleprogramacionRecursos.NX0015;
                            tel.Tipo = Teleprogramacion.TipoProgramacion.TELEPROGRAMAR;
                            tel.PorcentajeFirmware = 0;
                            tel.IDTeleprogBD = idBD;
                            // Only jobs for this parameter are marked NoCaduca.
                            if (parametro == (int)PAComun.ConfiguracionRecursosXML.TeleprogramacionParametros.NX0045_VIDEO_ESTADO_AVISO_360)
                                tel.NoCaduca = true;
                        }
                        else
                        {
                            var configTerminal = t.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                            if (configTerminal == null)
                                return false;

                            tel.ControlLineas = this;
                            tel.IDTerminal = IDTerminal;
                            tel.Estado = EstadoTeleprogramacion.Pendiente;
                            tel.Extension = configTerminal.Telefono;
                            tel.Parametro = parametro;
                            tel.Valor = valor;
                            tel.TipoTerminal = (int)configTerminal.TipoTerminal;
                            tel.Tipo = Teleprogramacion.TipoProgramacion.TELEPROGRAMAR;
                            tel.PorcentajeFirmware = 0;
                            tel.IDTeleprogBD = idBD;
                            if (parametro == (int)PAComun.ConfiguracionRecursosXML.TeleprogramacionParametros.NX0045_VIDEO_ESTADO_AVISO_360)
                                tel.NoCaduca = true;

                        }
                        // New jobs start as Pendiente with PorcentajeFirmware 0 and are announced
                        // through NotificarCambioEstadoTeleprog; a reused job is not announced
                        // again.
                        _ListaTeleprogramaciones.Add(tel);
                        NotificarCambioEstadoTeleprog(tel);
                    }
                }
                // The list is saved after both a reuse and an addition, while the lock is still
                // held.
                this.SerializarLista();
            }

            return true;
        }
        /// <summary>
        /// Works like Teleprogramar, but the value travels with a bit mask, and merging into an
        /// open job combines the bits instead of replacing the value.
        /// </summary>
        internal bool TeleprogramarMascara(int IDTerminal, int parametro, string valor, string mascara, int? idBD)
        {
            lock (_ListaTeleprogramaciones)
            {
                var lista = _ListaTeleprogramaciones.FirstOrDefault(x => x.IDTerminal == IDTerminal && x.Parametro == parametro && (x.Estado == EstadoTeleprogramacion.Pendiente || x.Estado == EstadoTeleprogramacion.Reintento));
                if (lista != null)
                {
                    // An empty stored mask or value counts as 0 for the merge.
                    uint existente_mascara = 0;
                    uint existente_valor = 0;
                    if (!string.IsNullOrEmpty(lista.Mascara))
                        existente_mascara = uint.Parse(lista.Mascara);
                    if (!string.IsNullOrEmpty(lista.Valor))
                        existente_valor = uint.Parse(lista.Valor);

                    // The masks are combined with AND and the values with OR. Example: a stored
                    // mask of 12 and value of 1, with a new mask of 10 and value of 2, give mask 8
                    // and value 3. uint.Parse throws on text that is not an unsigned decimal
                    // number in range, and the exception reaches the caller once the lock is
                    // released.
                    lista.Mascara = ((existente_mascara) & uint.Parse(mascara)).ToString();
                    lista.Valor = ((existente_valor) | uint.Parse(valor)).ToString();
                    lista.Estado = EstadoTeleprogramacion.Pendiente;
                    lista.nIntentos = 0;
                }
                else
                {
                    using (BD.BDDataContext bd = new BD.BDDataContext())
                    {
                        Teleprogramacion tel = new Teleprogramacion();
                        var t = bd.REC_Recursos.FirstOrDefault(x => x.ID == IDTerminal);
                        if (t == null)
                            return false;
                        if (t.IDTipoRecurso == Convert.ToInt32(PAComun.ConfiguracionRecursosXML.TeleprogramacionRecursos.NX0015))
                        {
                            var configTerminal = t.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.NX0015;
                            if (configTerminal == null)
                                return false;
                            tel.ControlLineas = this;
                            tel.IDTerminal = IDTerminal;
                            tel.Estado = EstadoTeleprogramacion.Pendiente;
                            tel.Extension = configTerminal.IP;
                            tel.Parametro = parametro;
                            tel.Valor = valor;
                            tel.TipoTerminal = (int)PAComun.ConfiguracionRecursosXML.TeleprogramacionRecursos.NX0015;
                            tel.Tipo = Teleprogramacion.TipoProgramacion.TELEPROGRAMAR;
                            tel.PorcentajeFirmware = 0;
                            // A new job stores the mask and value as given, without parsing; they
                            // are parsed only when a later request merges into this job.
                            tel.Mascara = mascara;
                            tel.IDTeleprogBD = idBD;
                            if (parametro == (int)PAComun.ConfiguracionRecursosXML.TeleprogramacionParametros.NX0045_VIDEO_ESTADO_AVISO_360)
                                tel.NoCaduca = true;
                        }
                        else
                        {
                            var configTerminal = t.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                            if (configTerminal == null)
                                return false;
                            tel.ControlLineas = this;
                            tel.IDTerminal = IDTerminal;
                            tel.Estado = EstadoTeleprogramacion.Pendiente;
                            tel.Extension = configTerminal.Telefono;
                            tel.Parametro = parametro;
                            tel.Valor = valor;
                            tel.TipoTerminal = (int)configTerminal.TipoTerminal;
                            tel.Tipo = Teleprogramacion.TipoProgramacion.TELEPROGRAMAR;
                            tel.PorcentajeFirmware = 0;
                            tel.Mascara = mascara;
                            tel.IDTeleprogBD = idBD;
                            if (parametro == (int)PAComun.ConfiguracionRecursosXML.TeleprogramacionParametros.NX0045_VIDEO_ESTADO_AVISO_360)
                                tel.NoCaduca = true;
                        }
                        _ListaTeleprogramaciones.Add(tel);
                        NotificarCambioEstadoTeleprog(tel);
                    }
                }
                this.SerializarLista();
            }

            return true;
        }
        /// <summary>
        /// Queues a firmware update for a terminal. If a Pendiente firmware job already exists for
        /// it, the method returns true and changes nothing. A job in Reintento does not count, so a
        /// new job is added beside it.
        /// </summary>
        internal bool ActualizarFirmware(int IDTerminal)
        {
            lock (_ListaTeleprogramaciones)
            {
                if (_ListaTeleprogramaciones.FirstOrDefault(x =>

                    x.Tipo == Teleprogramacion.TipoProgramacion.FIRMWARE && x.IDTerminal == IDTerminal && x.Estado == EstadoTeleprogramacion.Pendiente) != null)
                {
                    return true;
                }

                using (BD.BDDataContext bd = new BD.BDDataContext())
                {
                    Teleprogramacion tel = new Teleprogramacion();
                    var t = bd.REC_Recursos.FirstOrDefault(x => x.ID == IDTerminal);
                    if (t == null)
                        return false;
                    if (t.IDTipoRecurso == Convert.ToInt32(PAComun.ConfiguracionRecursosXML.TeleprogramacionRecursos.NX0015))
                    {
                        var configTerminal = t.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.NX0015;
                        if (configTerminal == null)
                            return false;
                        tel.ControlLineas = this;
                        tel.IDTerminal = IDTerminal;
                        tel.Estado = EstadoTeleprogramacion.Pendiente;
                        tel.Extension = configTerminal.IP;
                        tel.TipoTerminal = (int)PAComun.ConfiguracionRecursosXML.TeleprogramacionRecursos.NX0015;
                        // Firmware jobs carry no Parametro or Valor.
                        tel.Tipo = Teleprogramacion.TipoProgramacion.FIRMWARE;
                    }
                    else
                    {
                        var cfg = t.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                        if (cfg == null)
                            return false;
                        // Among the lines whose known types include this terminal's type, the one
                        // with the highest Extension is chosen. If it implements IProgramacion, it
                        // is asked to read all of the terminal's parameters before the firmware
                        // job is queued.
                        var linea = _Lineas.Where(x => x.ListaTiposConocidos != null && x.ListaTiposConocidos.Contains((int)cfg.TipoTerminal)).OrderByDescending(x => x.Extension).FirstOrDefault();
                        if (linea != null)
                        {
                            if (linea is IProgramacion)
                            {
                                (linea as IProgramacion).LeerTodosLosParametros(IDTerminal);
                            }
                        }
                        tel.ControlLineas = this;
                        tel.IDTerminal = IDTerminal;
                        tel.Estado = EstadoTeleprogramacion.Pendiente;
                        tel.Extension = cfg.Telefono;
                        tel.TipoTerminal = (int)cfg.TipoTerminal;
                        tel.Tipo = Teleprogramacion.TipoProgramacion.FIRMWARE;
                    }
                    _ListaTeleprogramaciones.Add(tel);
                    NotificarCambioEstadoTeleprog(tel);
                }
                this.SerializarLista();
            }
            return true;
        }

        /// <summary>
        /// Queues an overlay job, skipping it when an overlay job for the terminal is already
        /// Pendiente, just as ActualizarFirmware does. There is no NX0015 branch here: the resource
        /// must carry a Terminal configuration, or the method returns false.
        /// </summary>
        internal bool ActualizarOverlay(int IDTerminal)
        {
            lock (_ListaTeleprogramaciones)
            {
                if (_ListaTeleprogramaciones.FirstOrDefault(x =>

                    x.Tipo == Teleprogramacion.TipoProgramacion.OVERLAY && x.IDTerminal == IDTerminal && x.Estado == EstadoTeleprogramacion.Pendiente) != null)
                {
                    return true;
                }

                using (BD.BDDataContext bd = new BD.BDDataContext())
                {
                    Teleprogramacion tel = new Teleprogramacion();
                    var t = bd.REC_Recursos.FirstOrDefault(x => x.ID == IDTerminal);
                    if (t == null)
                        return false;
                    var cfg = t.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                    if (cfg == null)
                        return false;
                    tel.ControlLineas = this;
                    tel.IDTerminal = IDTerminal;
                    tel.Estado = EstadoTeleprogramacion.Pendiente;
                    tel.Extension = cfg.Telefono;
                    tel.TipoTerminal = (int)cfg.TipoTerminal;
                    tel.Tipo = Teleprogramacion.TipoProgramacion.OVERLAY;
                    // Overlay jobs start at PosDF 0 and are marked NoCaduca.
                    tel.PosDF = 0;
                    tel.NoCaduca = true;
                    _ListaTeleprogramaciones.Add(tel);
                    NotificarCambioEstadoTeleprog(tel);
                }
                this.SerializarLista();
            }
            return true;
        }


    }
}
