/*
 * Turns data from a DECT terminal call into a location report and, for some button and alarm
 * codes, an alarm event. On pickup with a dialed string set, OnDescolgar parses that string into
 * antenna/level pairs and button flags. It then builds a NotificarPosicionRecurso and, if an alarm
 * applies, queues a CrearAlarma keyed by that report's GUID. OnEventoRecibido sends the queued
 * alarm with the zone from the matching RespuestaPosicionRecurso, or sends it without one once the
 * 1-second timer finds it 2 s old. Worker hangs the line up 2 s after pickup, and SetNumeroMarcado
 * must be called before pickup for the parsing to run.
 */
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.ServicioTelefonia;
using PAComun.ServicioVoz;
using PAComun.SistemaAvisos;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert;
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VoIP;

namespace Servicio_Telefonia.Drivers_Lineas
{
    public sealed class LineaDECT500 : LineaLogGenerico
    {
        /// <summary>
        /// Alarm texts picked by index in OnDescolgar: 0 for the SOS button with function flag 0,
        /// and 1, 2 and 3 for alarm types 1, 3 and 4.
        /// </summary>
        List<String> Textos = new List<string>() { "Alarma de botón", "Alarma de caída", "Alarma de inactividad", "Alarma de impacto" }; 
        string _NumeroMarcado;
        string _SrcURI;
        string _Telefono;
        /// <summary>
        /// Stamp read by Worker: it is set on pickup or by SetIniciarLlamada, and cleared 1 s after
        /// the line leaves the active and ringing states.
        /// </summary>
        DateTime? _TiempoDescolgado;

        #region Eventos

        /// <summary>
        /// Alarm waiting for the zone of its location report; Referencia is that report's GUID and
        /// TiempoEnvio starts the 2 s wait.
        /// </summary>
        class LocalizacionPendiente
        {
            public Guid Referencia;
            public CrearAlarma Alarma;
            public DateTime TiempoEnvio;
        }
        /// <summary>
        /// Shared between OnDescolgar and OnEventoRecibido; every access takes a lock on the list
        /// itself.
        /// </summary>
        List<LocalizacionPendiente> _LocalizacionesPendientes = new List<LocalizacionPendiente>();

        #endregion

        public override void OnColgar(string CallID, LineaVoIP.CallEndReason Razon, bool Pendiente, uint q931)
        {
            Log("Colgado: {0}", Razon.ToString());
        }

        public override void OnDTMF(char tono, int duracion)
        {
            Log("Tono {0}", tono);
        }

        public override void OnDescolgar(string CallID)
        {
            // Without a dialed string there is nothing to parse, so only the pickup time is
            // stamped and Worker still hangs up.
            if (_NumeroMarcado != null)
            {
                Log("Descolgando {0} {1}", CallID, _NumeroMarcado);
                // Antenna index 0, 1 or 2 from the dialed string picks one of these positions.
                List<Point> posiciones = new List<Point>()
                {
                    new Point (515, 10),
                    new Point (568, 324),
                    new Point (44, 124)
                };
                // Each level digit 0–9 indexes this ten-entry table, and the value times 30
                // becomes the distance, so digit 5 gives 15.56 * 30 = 466.8 m.
                List<float> niveles = new List<float>()
                    {
                        1.56f,
                        2.38f,
                        3.73f,
                        6.11f,
                        9.44f,
                        15.56f,
                        23.77f,
                        37.3f,
                        61.11f,
                        94.44f
                    };

                // Localizar
                NotificarPosicionRecurso localizacion = new NotificarPosicionRecurso();
                localizacion.IDRecurso = 0x00F11AC6;
                localizacion.Potencias = new List<NotificarPosicionRecurso.PotenciaRecibida>();
                // The string is read as three 4-character groups at offsets 0, 4 and 8, each a
                // 3-digit antenna then a 1-digit level; for "0025" the antenna is 2 and the level
                // 5. Fewer than 17 characters, or non-digits, make Substring or int.Parse throw.
                for (int i = 0; i < 3; i++)
                {
                    int antena = int.Parse(_NumeroMarcado.Substring(i * 4 + 0, 3));
                    int nivel = int.Parse(_NumeroMarcado.Substring(i * 4 + 3, 1));
                    // Only antennas that have an entry in posiciones add a reading, so the report
                    // may hold zero to three readings.
                    if (antena != 256 && antena < posiciones.Count)
                    {
                        NotificarPosicionRecurso.PotenciaRecibida p = new NotificarPosicionRecurso.PotenciaRecibida();
                        p.IDPlanta = 11;
                        p.PosicionAntena = posiciones[antena];
                        p.DistanciaEnMetros = niveles[nivel] * 30;
                        localizacion.Potencias.Add(p);
                    }
                }
                // After the three groups come single-digit flags at offsets 12 to 16.
                int primT = int.Parse(_NumeroMarcado.Substring(3 * 4 + 0, 1));

                int alarmaTipo = int.Parse(_NumeroMarcado.Substring(3 * 4 + 1, 1));
                int inhibe = int.Parse(_NumeroMarcado.Substring(3 * 4 + 2, 1));
                int botonSOS = int.Parse(_NumeroMarcado.Substring(3 * 4 + 3, 1));
                int botonFuncion = int.Parse(_NumeroMarcado.Substring(3 * 4 + 4, 1));

                _TiempoDescolgado = DateTime.Now;

                // SOS
                bool disparaAlarma = false;
                String txtAlarma = "Alarma";
                // Button 1 raises an alarm, named as the button alarm only when the function flag
                // is 0; button 2 only changes the text and raises nothing; button 4 and
                // combinations not listed here raise nothing.
                if (botonSOS == 1)
                {
                    disparaAlarma = true;
                    if (botonFuncion == 0)
                    {
                        txtAlarma = Textos[0];
                    }
                }
                else if (botonSOS == 4)
                {
                    // Desconocido
                }
                else if (botonSOS == 2)
                {
                    txtAlarma = $"Alarma: " + alarmaTipo;
                }
                else if (botonSOS == 0 && botonFuncion == 1)
                {
                    // With button 0 and function 1 the alarm type picks the text; type 5 cancels
                    // the alarm, and other types keep the plain "Alarma" text.
                    disparaAlarma = true;
                    switch (alarmaTipo)
                    {
                        case 1: txtAlarma = Textos[1]; break;
                        case 3: txtAlarma = Textos[2]; break;
                        case 4: txtAlarma = Textos[3]; break;
                        case 5: disparaAlarma = false; break;
                    }
                }

                if (disparaAlarma)
                {
                    SAAviso aviso = new SAAviso();
                    SAActorAviso_Recurso actorRecurso = new SAActorAviso_Recurso();

                    // The terminal is looked up by the calling number stored in OnLlamando; if
                    // none is found, the notice keeps an origin actor with its ID unset and no
                    // reference.
                    using (BDDataContext dc = new BDDataContext())
                    {
                        REC_Recurso terminal = ATControlLineas.DarDect(_Telefono, dc);
                        if (terminal != null)
                        {
                            actorRecurso.ID = terminal.ID;
                            if (terminal.PAC_Persona != null)
                            {
                                if (terminal.PAC_Persona.TRA_Trabajador != null)
                                {
                                    // A person with a worker record is referenced as a worker and
                                    // any other person as a client, both by the person's ID.
                                    aviso.Referencia = new SAActorAviso_Trabajador();
                                    aviso.Referencia.ID = terminal.PAC_Persona.ID;
                                }
                                else
                                {
                                    aviso.Referencia = new SAActorAviso_Cliente();
                                    aviso.Referencia.ID = terminal.PAC_Persona.ID;
                                }
                            }
                        }
                    }
                    aviso.TipoAsignacion = SATipoAsignacionAviso.INDIVIDUAL;
                    aviso.IDTipoAviso = 3;
                    aviso.Origen = actorRecurso;
                    aviso.Texto = txtAlarma;
                    aviso.FechaCreacion = DateTime.Now;
                    // Recipients come from LineaFenbenia.DestinosAlarmas, read in a separate data
                    // context.
                    using (BDDataContext dc = new BDDataContext())
                    {
                        aviso.Destinos = LineaFenbenia.DestinosAlarmas(dc);
                    }

                    CrearAlarma eventoAlarma = new CrearAlarma();
                    eventoAlarma.Aviso = aviso;
                    eventoAlarma.EjecutarAcciones = true;
                    eventoAlarma.EsRedisparo = false;
                    eventoAlarma.SinAudio = true;
                    eventoAlarma.DescripcionAlarmaCorto = txtAlarma;
                    eventoAlarma.IDTerminalOrigen = null;
                    eventoAlarma.ExtensionOrigen = _Telefono;
                    eventoAlarma.TipoAlarma = 4;

                    // The alarm is not sent here: it is queued under the location report's GUID
                    // before the report goes out, so a reply that arrives straight away still
                    // finds it.
                    lock (_LocalizacionesPendientes)
                    {
                        LocalizacionPendiente lp = new LocalizacionPendiente();
                        lp.Alarma = eventoAlarma;
                        lp.Referencia = localizacion.GUID;
                        lp.TiempoEnvio = DateTime.Now;
                        _LocalizacionesPendientes.Add(lp);
                    }
                }

                // Enviar localización
                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, localizacion);
            }
            else
            {
                _TiempoDescolgado = DateTime.Now;
            }
        }

        public override void OnFSK(LineaVoIP.DatoFSK TipoDato, byte valor)
        {
        }

        /// <summary>
        /// Stores the caller's number, later used to find the terminal, and refuses a second call
        /// while the line is already active.
        /// </summary>
        public override LineaVoIP.RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            Log("Llamada Recibida {0} {1} {2}", CallID, Numero, URI);
            _SrcURI = URI;
            _Telefono = Numero;
            if (Estado == LineaVoIP.EstadoLinea.SIP_ACTIVA)
            {
                Log("Respuesta: OCUPADO");
                return LineaVoIP.RespuestaEntrante.OCUPADO;
            }
            Log("Respuesta: ACEPTAR");
            return LineaVoIP.RespuestaEntrante.ACEPTAR;
        }

        public override void Worker()
        {
            // While active or ringing, hangs up once 2 s have passed since the stamp and restamps,
            // so the hangup repeats every 2 s while that state lasts; in other states the stamp is
            // dropped after 1 s.
            if (Estado == LineaVoIP.EstadoLinea.SIP_ACTIVA || Estado == LineaVoIP.EstadoLinea.SIP_RINGING)
            {
                if (_TiempoDescolgado != null)
                {
                    double s = (DateTime.Now - _TiempoDescolgado.Value).TotalSeconds;
                    if (s >= 2)
                    {
                        Colgar();
                        _TiempoDescolgado = DateTime.Now;
                    }
                }
            }
            else
            {
                if (_TiempoDescolgado != null)
                {
                    double s = (DateTime.Now - _TiempoDescolgado.Value).TotalSeconds;
                    if (s >= 1)
                    {
                        _TiempoDescolgado = null;
                    }
                }
            }
        }

        public override string TextoEstado => Properties.Resources.ATLinea_Reposo;

        public override string NombreTipoLinea => Properties.Resources.LineaRecepcionDeDatosDeDECT500;

        /// <summary>
        /// No stored configuration: the getter returns null and the setter ignores the value.
        /// </summary>
        public override string ConfiguracionXML
        {
            get { return null; }
            set { }
        }

        public override string Configurar(string config)
        {
            return config;
        }

        public override List<MensajePregrabado> OnPeticionMensajesPregrabados()
        {
            return new List<MensajePregrabado>();
        }

        public override bool TieneConfiguracion => false;

        public override void OnEventoRecibido(PGEvento evento)
        {
            // A position reply completes the matching queued alarm with its zone, sends it and
            // drops it; a reply with no matching entry is ignored.
            if (evento is RespuestaPosicionRecurso)
            {
                RespuestaPosicionRecurso respuesta = evento as RespuestaPosicionRecurso;
                lock (_LocalizacionesPendientes)
                {
                    LocalizacionPendiente lp = _LocalizacionesPendientes.FirstOrDefault(x => x.Referencia == respuesta.Referencia);
                    if (lp != null)
                    {
                        lp.Alarma.Aviso.IDZona = respuesta.IDZona;
                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, lp.Alarma);
                        _LocalizacionesPendientes.Remove(lp);
                    }
                }
            }
            else if (evento is Eventos.PGEvento_Timer1s)
            {
                // Each second, alarms waiting 2 s or more are sent without a zone; they are
                // collected first and removed after the loop because a List cannot change while it
                // is enumerated.
                lock (_LocalizacionesPendientes)
                {
                    List<LocalizacionPendiente> eliminar = new List<LocalizacionPendiente>();
                    foreach (LocalizacionPendiente lp in _LocalizacionesPendientes)
                    {
                        if ((DateTime.Now - lp.TiempoEnvio).TotalSeconds >= 2)
                        {
                            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, lp.Alarma);
                            eliminar.Add(lp);
                        }
                    }
                    foreach (LocalizacionPendiente lp in eliminar)
                    {
                        _LocalizacionesPendientes.Remove(lp);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes to exactly the two event types OnEventoRecibido handles.
        /// </summary>
        public override List<Type> OnPeticionEventos()
        {
            List<Type> l = new List<Type>();
            l.Add(typeof(RespuestaPosicionRecurso));
            l.Add(typeof(Eventos.PGEvento_Timer1s));
            return l;
        }

        public override void OnMensajeAudioRecibido()
        {
        }

        /// <summary>
        /// Must be set before pickup; the value stays until it is set again and is parsed on every
        /// later pickup.
        /// </summary>
        public void SetNumeroMarcado(string numero)
        {
            _NumeroMarcado = numero;
        }

        /// <summary>
        /// Stamps the time so that Worker hangs up 2 s later.
        /// </summary>
        public void SetIniciarLlamada()
        {
            _TiempoDescolgado = DateTime.Now;
        }
    }
}
