/*
 * Raises an alarm for a tag reported as detected outside the centre. GenerarAlarmaFueraCentro
 * looks up the tag's resource in the database and picks the alarm's reference and text from the
 * resource type and the tag's high bits. It then fills the shared fields of an SAAviso and hands
 * it to GenerarAlarma. GenerarAlarma wraps the notice in a CrearAlarma event, sends it through the
 * server and flags the tag's entry in the shared _PosicionesTag collection as in alarm.
 */
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.SistemaAvisos;
using Servicio_IntegracionRoamAlert.Interfaces;
using Servicio_IntegracionRoamAlert.Properties;
using System;
using System.Collections.Concurrent;
using System.Data.Linq;
using System.Linq;

namespace Servicio_IntegracionRoamAlert
{
    public partial class Servicio_IntegracionRoamAlert : PGNucleo.PGServicio, INotificacion
    {
        /// <summary>
        /// Acts only on tags that already have an entry in _PosicionesTag; any other tag returns
        /// silently, with no log line and no alarm.
        /// </summary>
        private void GenerarAlarmaFueraCentro(uint tag)
        {
            SAAviso aviso = new SAAviso();
            SAActorAviso_Recurso origen = new SAActorAviso_Recurso();
            string texto = "";
            string ubicacioFichero = "";
            // The X6 format writes the tag as at least six uppercase hex digits, so 0xA00123 is
            // logged as A00123.
            EscribirLogPotenciasRecibidas("Generando alarma por detección fuera del centro del tag " + tag.ToString("X6"));
            using (BDDataContext BDD = new BDDataContext())
            {
                // GenerarAlarma indexes _PosicionesTag by this same tag at its end, so this check
                // is what lets that lookup find an entry.
                if (_PosicionesTag.ContainsKey(tag))
                {
                    // An unknown tag is logged as an error and stops here, before any notice is
                    // built.
                    REC_Recurso REC = DarTag(BDD, tag);
                    if (REC == null)
                    {
                        MensajeLog("", "Tag fuera de centro --> Tag desconocido (" + tag.ToString("X6") + ") -- > No genera alarma", FServicioRoamAlert.TipoMensajeLog.ERROR, false, false);
                        return;
                    }
                    
                    aviso.IDZona = null;
                    // For resource type -100 the reference is the parent resource, and the text
                    // names the parent's description; with no parent, only the short text is set.
                    if (REC.IDTipoRecurso == -100)
                    {
                        origen.IDTipoRecurso = REC.IDTipoRecurso;
                        if (REC.IDRecursoPadre != null)
                        {
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
                            aviso.Referencia.ID = REC.IDRecursoPadre.Value;
                            aviso.Texto = Resources.Servicio_IntegracionRoamAlert_AlarmaTagNoDetectado + " " + REC.IDRecursoPadreREC_Recurso.Descripcion;                            
                        }
                        texto = Resources.Servicio_IntegracionRoamAlert_TagNoDetectado;
                    }
                    else
                    {
                        // Tests bits 20 to 23 of the tag. For 0xA00123, shifting right by 20 gives
                        // 0xA, which is 10, so this branch runs. For 0x300123 the result is 3, so
                        // the else branch runs.
                        if (((tag >> 20) & 15u) == 10u)
                        {
                            origen.IDTipoRecurso = REC.IDTipoRecurso;
                            if (REC.PAC_Persona != null)
                            {
                                // A person who is also a worker gets a worker reference; any other
                                // person is treated as a client.
                                if (REC.PAC_Persona.TRA_Trabajador != null)
                                {
                                    aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Trabajador();
                                    aviso.Referencia.ID = REC.IDPersona.Value;
                                    aviso.Texto = Resources.Servicio_IntegracionRoamAlert_AlarmaTagNoDetectado + " " + REC.PAC_Persona.NombreCompleto;
                                    texto = Resources.Servicio_IntegracionRoamAlert_TagNoDetectado;
                                }
                                else
                                {
                                    aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                    aviso.Referencia.ID = REC.IDPersona.Value;
                                    
                                    // When the service configuration asks for the place name, the
                                    // text names the zone of the client's place instead of the
                                    // client.
                                    if (((PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.ConfiguracionServicioRoamAlert)this.Configuracion).DecirNombrePlaza)
                                    {
                                        // Reads the client's places for the current time; the -1
                                        // argument is passed as it stands.
                                        var plazas = BDD.PLA_LeerPlazasCliente(REC.PAC_Persona.ID, -1, DateTime.Now).ToList();

                                        if (plazas.Count() >= 1)
                                        {
                                            var plaza = plazas.FirstOrDefault();

                                            // Takes the first zone linked to the first place. If
                                            // no zone or no place is found, the text falls back to
                                            // the person's full name.
                                            var zona = BDD.PLA_Zonas.FirstOrDefault(x => x.IDPlaza == plaza.IDPlaza);

                                            if (zona != null)
                                            {
                                                aviso.Texto = Resources.Servicio_IntegracionRoamAlert_AlarmaTagNoDetectado + " " + zona.Nombre;
                                            }
                                            else
                                            {
                                                aviso.Texto = Resources.Servicio_IntegracionRoamAlert_AlarmaTagNoDetectado + " " + REC.PAC_Persona.NombreCompleto;
                                            }
                                        }
                                        else
                                        {
                                            aviso.Texto = Resources.Servicio_IntegracionRoamAlert_AlarmaTagNoDetectado + " " + REC.PAC_Persona.NombreCompleto;
                                        }
                                    }
                                    else
                                    {
                                        aviso.Texto = Resources.Servicio_IntegracionRoamAlert_AlarmaTagNoDetectado + " " + REC.PAC_Persona.NombreCompleto;
                                    }
                                    texto = Resources.Servicio_IntegracionRoamAlert_TagNoDetectado;
                                }
                            }
                            else
                            {
                                // With no linked person, the only identifier left for the text is
                                // the tag in hex.
                                aviso.Texto = Resources.Servicio_IntegracionRoamAlert_AlarmaTagNoDetectado + " " + tag.ToString("X6");
                                texto = Resources.Servicio_IntegracionRoamAlert_TagNoDetectado;
                            }
                        }
                        else
                        {
                            // Any other tag type produces a client alarm: the text names the
                            // person, and the short text uses the general client-alarm wording.
                            origen.IDTipoRecurso = REC.IDTipoRecurso;
                            if (REC.PAC_Persona != null)
                            {
                                aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                aviso.Referencia.ID = REC.IDPersona.Value;
                                aviso.Texto = Resources.Servicio_IntegracionRoamAlert_AlarmaDe + " " + REC.PAC_Persona.NombreCompleto;
                                if (ubicacioFichero != "")
                                {
                                    aviso.Texto += " " + Resources.Servicio_IntegracionRoamAlert_En + " " + ubicacioFichero;
                                }
                            }
                            texto = Resources.Servicio_IntegracionRoamAlert_AlarmaCliente + ubicacioFichero;
                        }
                        
                    }
                    // Only the steps below are guarded. An exception here is logged and swallowed,
                    // so no alarm is raised and no error reaches the caller.
                    try
                    {
                        origen.ID = REC.ID;
                        // Whenever the resource has a person, the reference chosen above is
                        // replaced by a worker or client reference with the person's ID. This
                        // includes a parent reference set for type -100.
                        if (REC.IDPersona != null)
                        {
                            if (REC.PAC_Persona.TRA_Trabajador != null)
                            {
                                aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Trabajador();
                            }
                            else
                            {
                                aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                            }
                            aviso.Referencia.ID = REC.IDPersona.Value;
                        }
                        aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.LocalGuardias;
                        aviso.IDTipoAviso = 3; //Alarma
                        aviso.Origen = origen;

                        // Falls back to the short text when no branch set a full text, for example
                        // type -100 without a parent, or the last branch without a person.
                        if (String.IsNullOrEmpty(aviso.Texto))
                            aviso.Texto = texto;

                        aviso.FechaCreacion = DateTime.Now;
                        // The recipients come from DestinosAlarmas, using the same data context.
                        aviso.Destinos = DestinosAlarmas(BDD);

                        MensajeLog("", "Tag no detectado " + tag.ToString("X6") , FServicioRoamAlert.TipoMensajeLog.ERROR, false, false);
                        // Passes ejecutarAcciones true, esRedisparo true and abrirAudio false, so
                        // the event is sent with SinAudio set to true.
                        GenerarAlarma(tag, aviso, true, true, false, texto, BD.SBA_TipoAlarma.EnumTipoSistema.FueraCenter);

                        EscribirLogPotenciasRecibidas("Alarma de tag " + tag.ToString("X6") + ". Texto: " + aviso.Texto);
                    }
                    catch (Exception ex)
                    {
                        PGNucleo.PGLog.LogError("Error procesando botón", ex);
                    }
                    return;
                }
                return;
            }
        }
        /// <summary>
        /// Sends the notice as a CrearAlarma event to the server and then marks the tag as in
        /// alarm. The caller must make sure _PosicionesTag has an entry for the tag.
        /// </summary>
        internal void GenerarAlarma(uint tag, SAAviso aviso, bool ejecutarAcciones, bool esRedisparo, bool abrirAudio, string textoCorto, BD.SBA_TipoAlarma.EnumTipoSistema tipoAlarma)
        {
            // SinAudio is false only when abrirAudio and ejecutarAcciones are both true. Either
            // flag being false silences audio, so (true, false) gives SinAudio true.
            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma evento = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma
            {
                TipoAlarma = (int)tipoAlarma,
                Aviso = aviso,
                EjecutarAcciones = ejecutarAcciones,
                EsRedisparo = esRedisparo,
                SinAudio = (!abrirAudio || !ejecutarAcciones),
                DescripcionAlarmaCorto = textoCorto,
                IDTerminalOrigen = null,
                ExtensionOrigen = ""
            };
            // The event goes out before the tag is flagged; if EnviarEvento throws, the tag's
            // entry is not marked as in alarm.
            base.Servidor.EnviarEvento(this, evento);
            // Indexing assumes the tag is present; GenerarAlarmaFueraCentro ensures this by
            // checking ContainsKey before it calls here.
            _PosicionesTag[tag].SetEstaEnAlarma(tag, true);
        }
    }
}
