/*
 * Turns a raw byte stream into alarm events. Procesar runs a byte-by-byte state machine that needs
 * 0x10 0x10, four header bytes, a type byte of 0x1a or 0x16, and then ASCII text closed by 0x0d.
 * When a frame closes, the text is matched against ASCOM resources in the database through a chain
 * of fallback queries. The matched resource is passed to one of two GenerarAlarma overloads, which
 * build a CrearAlarma event and send it through Servidor on behalf of Servicio. Bytes of a frame
 * that has not closed are written back into the ref parameter, and NotificadorInterfaz, when set,
 * receives a progress message at each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Windows.Forms;
using Servicio_IntegracionASCOM.Clases;
using PGNucleo;
using PAComun.Clases.Log;
using PGNucleo.LibChunghwa;
using BD;
using Servicio_IntegracionASCOM.Properties;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;

namespace Servicio_IntegracionASCOM.Clases
{
    /// <summary>
    /// Keeps no parsing state between calls; everything Procesar needs lives in locals, so each
    /// call starts again in state 0.
    /// </summary>
    class CProcesador2 : CProcesadorBasico
    {
        /// <summary>
        /// Receives every built alarm through EnviarEvento; it must be set before a complete frame
        /// reaches Procesar, or sending throws.
        /// </summary>
        public PGNucleo.PGIContenedorServidor Servidor
        {
            get;
            set;
        }

        /// <summary>
        /// Para saber la instancia del servicio que ordena crear alarmas.
        /// </summary>
        public PGNucleo.PGServicio Servicio
        {
            get;
            set;
        }

        /// <summary>
        /// Applies each "from=to" pair of the Abreviaturas resource in order, so a later pair sees
        /// the output of earlier ones. Every ';'-separated entry needs an '=' and a non-empty left
        /// side, because partes[1] and Replace would otherwise throw.
        /// </summary>
        internal static string AcortarNombre(string texto)
        {
            foreach(var par in global::Servicio_IntegracionASCOM.Properties.Resources.Abreviaturas.Split(';'))
            {
                var partes = par.Split('=');
                texto = texto.Replace(partes[0], partes[1]);
            }
            return texto;
        }

        /// <summary>
        /// Necesario para notificar de los eventos.
        /// </summary>
        public NotificadorInterfaz NotificadorInterfaz
        {
            get;
            set;
        }

        /// <summary>
        /// Silently does nothing when no NotificadorInterfaz is attached, so parsing never depends
        /// on a listener.
        /// </summary>
        private void NotificarInterfazEvento(string evento)
        {
            if (this.NotificadorInterfaz == null)
                return;

            this.NotificadorInterfaz.SetEvento(evento);
        }

        private void NotificarInterfazAlarma(string evento)
        {
            if (this.NotificadorInterfaz == null)
                return;

            this.NotificadorInterfaz.SetAlarma(evento);
        }

        /// <summary>
        /// Uses ASCII decoding, so any byte above 0x7F in the frame text becomes '?' and can no
        /// longer match a stored name.
        /// </summary>
        private string GetDescripcion(List<byte> listaDescripcion)
        {
            return System.Text.ASCIIEncoding.ASCII.GetString(listaDescripcion.ToArray());
        }

        /// <summary>
        /// Returns every byte from the first 0x10 at or after contadorIni to the end of the array,
        /// or null if there is none; for example, {01,10,10,05} from index 0 gives {10,10,05}.
        /// </summary>
        private byte[] GetPendiente(byte[] pregunta, int contadorIni)
        {
            bool esPendiente = true;
            List<byte> bytesPdte = null;
            for (int i = contadorIni; i < pregunta.Count(); i++)
            {
                if (esPendiente)
                {
                    if (pregunta[i] == 0x10)
                    {
                        esPendiente = false;
                        bytesPdte = new List<byte>();
                        bytesPdte.Add(pregunta[i]);
                    }
                }
                else
                {
                    bytesPdte.Add(pregunta[i]);
                }
            }
            if (bytesPdte == null)
            {
                return null;
            }
            else
            {
                return bytesPdte.ToArray();
            }
        }

        /// <summary>
        /// States are 0 = waiting for the first 0x10, 1 = waiting for the second 0x10, 2 =
        /// collecting the header up to six bytes and then the type byte, and 3 = collecting text
        /// until 0x0d. On return, pregunta holds the unfinished frame, starting with its 0x10, or
        /// null when no frame is open. A later call that begins with those bytes rebuilds the same
        /// state from scratch.
        /// </summary>
        public void Procesar(ref byte[] pregunta, out byte[] respuesta)
        {
            respuesta = null;
            List<byte> bytesTramaISO = new List<byte>();
            List<byte> bytesPdte = null;

            int indicacionCI = 0;
            int estadoV2 = 0;

            // A null buffer leaves respuesta null and pregunta untouched; respuesta is never
            // filled by this method.
            if (pregunta == null) return;

            for (int i = 0; i < pregunta.Count(); i++)
            {
                switch (estadoV2)
                {
                    case 0:
                        if (pregunta[i] == 0x10)
                        {
                            NotificarInterfazEvento("Se detecta el inicio de una trama");
                            NotificarInterfazAlarma("Se detecta el inicio de una trama");
                            estadoV2 = 1;
                            bytesPdte = new List<byte>();
                            bytesPdte.Add(pregunta[i]);
                        }
                        else
                        {
                            // Drops any partial frame so stray bytes between frames are discarded.
                            if (bytesPdte != null)
                            {
                                bytesPdte = null;
                            }
                        }
                        break;
                    case 1:
                        // Only a doubled 0x10 starts a frame. Any other byte returns to state 0
                        // and is consumed, so it is not retried as a start byte.
                        if (pregunta[i] == 0x10)
                        {
                            estadoV2 = 2;
                            bytesPdte.Add(pregunta[i]);
                            NotificarInterfazEvento("Se ha detectado un mensaje de alarma");
                            NotificarInterfazAlarma("Se ha detectado un mensaje de alarma");
                        }
                        else
                        {
                            NotificarInterfazEvento("No es un mensaje de alarma");
                            NotificarInterfazAlarma("No es un mensaje de alarma");
                            estadoV2 = 0;
                            bytesPdte = null;
                        }
                        break;
                    case 2:
                        // The count is 2 on entering state 2, so the next four bytes are stored
                        // without being inspected, even if one is 0x10. Only the seventh byte of
                        // the frame is tested as the type.
                        if (bytesPdte.Count() == 6)
                        {
                            if (pregunta[i] == 0x1a || pregunta[i] == 0x16)
                            {
                                estadoV2 = 3;
                                bytesPdte.Add(pregunta[i]);
                                bytesTramaISO = new List<byte>();
                                // The type byte is remembered here and later passed to
                                // GenerarAlarma, which does not use it to pick a resource.
                                indicacionCI = pregunta[i];
                                NotificarInterfazEvento("Detectado un tipo de alarmas correcto");
                                NotificarInterfazAlarma("Detectado un tipo de alarmas correcto");
                            }
                            else
                            {
                                // A 0x10 in the type position abandons the frame. The next byte
                                // must then start over with 0x10 0x10.
                                if (pregunta[i] == 0x10)
                                {
                                    estadoV2 = 0;
                                    bytesPdte = null;
                                    NotificarInterfazEvento("Detectada una cancelación");
                                    NotificarInterfazAlarma("Detectada una cancelación");
                                }
                                else
                                {
                                    estadoV2 = 0;
                                    bytesPdte = null;
                                    NotificarInterfazEvento("Detectado tipo de alarma desconocido: " + pregunta[i].ToString("X2"));
                                    NotificarInterfazAlarma("Detectado tipo de alarma desconocido: " + pregunta[i].ToString("X2"));
                                }
                            }
                        }
                        else
                        {
                            bytesPdte.Add(pregunta[i]);
                        }
                        break;
                    case 3:
                        // The 0x0d terminator is not stored. Only bytes after the type byte make
                        // up the text, so the header bytes never reach the resource search.
                        if (pregunta[i] == 0x0d)
                        {
                            NotificarInterfazEvento("Se va a generar una alarma");
                            NotificarInterfazAlarma("Se va a generar una alarma");
                            string txtAlarma = GetDescripcion(bytesTramaISO);
                            GenerarAlarma(txtAlarma, indicacionCI);
                            estadoV2 = 0;
                            bytesPdte = null;
                        }
                        else
                        {
                            // Text bytes go into both lists: bytesPdte so the whole frame can be
                            // returned if the call ends early, and bytesTramaISO for decoding.
                            bytesPdte.Add(pregunta[i]);
                            bytesTramaISO.Add(pregunta[i]);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Writing back through ref replaces the caller's array. A fully consumed buffer
            // becomes null, and a partial frame becomes a new, shorter array.
            if (bytesPdte == null)
            {
                pregunta = null;
            }
            else
            {
                pregunta = bytesPdte.ToArray();
            }
        }

        /// <summary>
        /// Returns the first run of consecutive digits and stops at the first non-digit after it;
        /// "HAB 12B-3" gives "12", and text without digits gives "".
        /// </summary>
        private string GetNumeroHabitacion(string txtAlarma)
        {
            string numeroHabitacion = "";
            bool esInicio = true;
            foreach (char caracter in txtAlarma)
            {
                if (caracter >= '0' && caracter <= '9')
                {
                    numeroHabitacion += caracter;
                    esInicio = false;
                }
                else
                {
                    if (!esInicio)
                    {
                        break;
                    }
                }
            }

            return numeroHabitacion;
        }

        /// <summary>
        /// Tries five lookups, each limited to Ascom resources, and stops at the first hit: an
        /// exact serial number, then an exact description (both ignoring case), then a serial
        /// number containing the digit run, then a description containing it, and finally a
        /// resource described as "ASCOM".
        /// </summary>
        private void GenerarAlarma(string txtAlarma, int tipoAlarma)
        {
            NotificarInterfazAlarma("Buscando el recurso ASCOM: " + txtAlarma);
            using (BD.BDDataContext conexionDatos = new BD.BDDataContext())
            {
                // FirstOrDefault makes duplicates harmless but arbitrary: if several resources
                // share the serial number, one of them is used with no defined order.
                REC_Recurso recurso = (from x in conexionDatos.REC_Recursos
                                       where x.IDTipoRecurso == (int)WCOMEnumTipoRecurso.Ascom &&
                                       x.NSerie.ToUpper() == txtAlarma.ToUpper()
                                       select x).FirstOrDefault();

                if (recurso == null)
                {
                    recurso = (from x in conexionDatos.REC_Recursos
                               where x.IDTipoRecurso == (int)WCOMEnumTipoRecurso.Ascom &&
                               x.Descripcion.ToUpper() == txtAlarma.ToUpper()
                               select x).FirstOrDefault();
                    if (recurso == null)
                    {
                        // When the text has no digits, numeroHabitacion is empty and the
                        // numeroHabitacion != "" condition makes both Contains queries match
                        // nothing. This stops every serial number or description from matching.
                        String numeroHabitacion = GetNumeroHabitacion(txtAlarma);
                        recurso = (from x in conexionDatos.REC_Recursos
                                   where x.IDTipoRecurso == (int)WCOMEnumTipoRecurso.Ascom &&
                                   numeroHabitacion != "" && x.NSerie.ToUpper().Contains(numeroHabitacion)
                                   select x).FirstOrDefault();
                        if (recurso == null)
                        {
                            NotificarInterfazAlarma("Se busca recurso ASCOM por numero de habitacion: " + txtAlarma);
                            recurso = (from x in conexionDatos.REC_Recursos
                                       where x.IDTipoRecurso == (int)WCOMEnumTipoRecurso.Ascom &&
                                       numeroHabitacion != "" && x.Descripcion.ToUpper().Contains(numeroHabitacion)
                                       select x).FirstOrDefault();
                            if (recurso == null)
                            {
                                // The catch-all resource goes to the overload that takes the
                                // received text, so the alarm names what was received rather than
                                // that resource's zone.
                                String txtASCOMDefecto = "ASCOM";
                                NotificarInterfazAlarma("Se busca recurso ASCOM por defecto: " + txtASCOMDefecto);
                                recurso = (from x in conexionDatos.REC_Recursos
                                           where x.IDTipoRecurso == (int)WCOMEnumTipoRecurso.Ascom &&
                                           x.Descripcion.ToUpper() == txtASCOMDefecto.ToUpper()
                                           select x).FirstOrDefault();
                                if (recurso != null)
                                {
                                    // Returning here skips the not-found branch and the zone-named
                                    // overload below, which both still run for the earlier
                                    // matches.
                                    GenerarAlarma(recurso, txtAlarma);
                                    return;
                                }
                            }
                        }
                    }
                }
                // When nothing matches, no alarm is sent. Instead, an ASCOM_No_Encontrado incident
                // with the received text is stored and committed at once.
                if (recurso == null)
                {
                    conexionDatos.REC_CrearNuevaIncidencia(DateTime.Now, null,
                            ((int)EnumREC_Incidencia.ASCOM_No_Encontrado).ToNullable<int>(),
                            "No se ha encontrador el dispositivo ASCOM :" + txtAlarma);
                    conexionDatos.SubmitChanges();
                    NotificarInterfazAlarma("No se ha encontrado recurso ASCOM: " + txtAlarma);
                    return;
                }
                // Runs inside the open outer context, so the resource's PLA_Zona navigation can
                // still be loaded from it.
                GenerarAlarma(recurso);
            }
        }

        /// <summary>
        /// Builds an immediate alarm notice originating from the resource, titled with its zone
        /// name, and targets only that resource. It uses a second data context of its own for the
        /// zone and client queries.
        /// </summary>
        private void GenerarAlarma(BD.REC_Recurso recurso)
        {
            using (BD.BDDataContext conexionDatos = new BD.BDDataContext())
            {
                CrearAlarma evAlarma = new CrearAlarma()
                {
                    Aviso = new PAComun.SistemaAvisos.SAAviso(),
                };

                evAlarma.Aviso.IDTipoAviso = PAComun.Clases.Areas.SistemaAvisos.SAEnum.TipoAviso.alarma;
                evAlarma.Aviso.Origen = PAComun.SistemaAvisos.SAActorAviso.De(PAComun.SistemaAvisos.SATipoActor.REC_Recurso, recurso.ID);
                // The resource must have a zone; Value throws when IDZona is null.
                evAlarma.Aviso.IDZona = recurso.IDZona.Value.ToNullable<int>();
                evAlarma.Aviso.Programacion = (new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato()) as PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso;
                evAlarma.Aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.Aceptase;

                evAlarma.Aviso.Texto = String.Format("Alarma en {0}", recurso.PLA_Zona.Nombre);

                evAlarma.EjecutarAcciones = true;
                evAlarma.EsRedisparo = false;
                // The short description is "Alarma." followed by the zone name after the
                // abbreviation pairs are applied; with a pair "Habitacion=Hab", zone "Habitacion
                // 5" gives "Alarma.Hab 5".
                evAlarma.DescripcionAlarmaCorto = String.Format("Alarma.{0}", AcortarNombre(recurso.PLA_Zona.Nombre));
                evAlarma.TipoAlarma = (int)PAComun.Clases.Areas.Controles_Comunes.CtrlBehaviour_AlarmasResidenciales.TipoAlarma.ASCOM;
                evAlarma.Solo1Disparo = true;
                evAlarma.SinAudio = false;

                evAlarma.IDTerminalOrigen = recurso.ID.ToNullable<int>();

                // The zone starts as the resource's own IDZona. Because Origen was just built from
                // this resource, the query reloads the same resource and takes its stored zone
                // from this context.
                int? zona = evAlarma.Aviso.IDZona;

                if (evAlarma.Aviso.Origen != null && evAlarma.Aviso.Origen.IDTipoActor == (int)PAComun.SistemaAvisos.SATipoActor.REC_Recurso)
                {
                    var terminal = (from x in conexionDatos.REC_Recursos where x.ID == evAlarma.Aviso.Origen.ID select x).FirstOrDefault();
                    if (terminal != null)
                    {
                        zona = terminal.IDZona;
                    }
                }

                // Establecido la zona...
                if (zona.HasValue)
                {
                    // Collects client-zone rows for the zone itself and for every zone that
                    // PLA_LeerZonasHijas returns for it.
                    List<BD.VPLA_ClienteZona> clientesZona = (from x in conexionDatos.VPLA_ClienteZonas
                                                              where x.IDZona == zona ||
                                                              (conexionDatos.PLA_LeerZonasHijas(zona).Where(w => w.IDZona == x.IDZona).Count() != 0)
                                                              select x).ToList();
                    // A client is linked only when exactly one row matches. With zero rows, or two
                    // or more, the notice goes out without a Referencia.
                    if (clientesZona.Count() == 1)
                    {
                        evAlarma.Aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                        evAlarma.Aviso.Referencia.ID = clientesZona.ElementAt(0).IDCliente;
                    }
                }

                NotificarInterfazAlarma(evAlarma.Aviso.Texto);
                // The destination list holds only the originating resource, and the event is sent
                // while this context is still open.
                evAlarma.IDRecursosDestino = new List<int>();
                evAlarma.IDRecursosDestino.Add(recurso.ID);
                Servidor.EnviarEvento(Servicio, evAlarma);
            }
        }

        /// <summary>
        /// Matches the one-argument overload step by step, except that Descripcion replaces the
        /// zone name in both the notice text and the short description.
        /// </summary>
        private void GenerarAlarma(BD.REC_Recurso recurso, String Descripcion)
        {
            using (BD.BDDataContext conexionDatos = new BD.BDDataContext())
            {
                CrearAlarma evAlarma = new CrearAlarma()
                {
                    Aviso = new PAComun.SistemaAvisos.SAAviso(),
                };

                evAlarma.Aviso.IDTipoAviso = PAComun.Clases.Areas.SistemaAvisos.SAEnum.TipoAviso.alarma;
                evAlarma.Aviso.Origen = PAComun.SistemaAvisos.SAActorAviso.De(PAComun.SistemaAvisos.SATipoActor.REC_Recurso, recurso.ID);
                evAlarma.Aviso.IDZona = recurso.IDZona.Value.ToNullable<int>();
                evAlarma.Aviso.Programacion = (new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato()) as PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso;
                evAlarma.Aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.Aceptase;

                // Here Descripcion is the text decoded from the frame, so "Alarma en" shows
                // exactly what was received.
                evAlarma.Aviso.Texto = String.Format("Alarma en {0}", Descripcion);

                evAlarma.EjecutarAcciones = true;
                evAlarma.EsRedisparo = false;
                evAlarma.DescripcionAlarmaCorto = String.Format("Alarma.{0}", AcortarNombre(Descripcion));
                evAlarma.TipoAlarma = (int)PAComun.Clases.Areas.Controles_Comunes.CtrlBehaviour_AlarmasResidenciales.TipoAlarma.ASCOM;
                evAlarma.Solo1Disparo = true;
                evAlarma.SinAudio = false;

                evAlarma.IDTerminalOrigen = recurso.ID.ToNullable<int>();

                int? zona = evAlarma.Aviso.IDZona;

                if (evAlarma.Aviso.Origen != null && evAlarma.Aviso.Origen.IDTipoActor == (int)PAComun.SistemaAvisos.SATipoActor.REC_Recurso)
                {
                    var terminal = (from x in conexionDatos.REC_Recursos where x.ID == evAlarma.Aviso.Origen.ID select x).FirstOrDefault();
                    if (terminal != null)
                    {
                        zona = terminal.IDZona;
                    }
                }

                // Establecido la zona...
                if (zona.HasValue)
                {
                    List<BD.VPLA_ClienteZona> clientesZona = (from x in conexionDatos.VPLA_ClienteZonas
                                                              where x.IDZona == zona ||
                                                              (conexionDatos.PLA_LeerZonasHijas(zona).Where(w => w.IDZona == x.IDZona).Count() != 0)
                                                              select x).ToList();
                    if (clientesZona.Count() == 1)
                    {
                        evAlarma.Aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                        evAlarma.Aviso.Referencia.ID = clientesZona.ElementAt(0).IDCliente;
                    }
                }

                NotificarInterfazAlarma(evAlarma.Aviso.Texto);
                evAlarma.IDRecursosDestino = new List<int>();
                evAlarma.IDRecursosDestino.Add(recurso.ID);
                Servidor.EnviarEvento(Servicio, evAlarma);
            }
        }
    }
}
