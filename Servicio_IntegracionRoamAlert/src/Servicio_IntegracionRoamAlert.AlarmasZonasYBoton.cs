/*
 * Turns RoamAlert tag events into alarm notices: a tag seen in a forbidden zone, a tag missing
 * from its required zones, and a tag button press. Each method opens one database context, looks
 * the tag up with DarTag, optionally refreshes the tag's position, and works out a zone ID and
 * name. It then picks the notice text and reference from the resource type, the linked person and
 * whether that person is a worker. A shared tail fills the fixed notice fields and hands
 * everything to GenerarAlarma. The last two methods read the tag's tracked position from
 * _PosicionesTag, so they do nothing until that position exists.
 */
using System;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using BD;
using ComponentFactory.Krypton.Toolkit;
using PAComun;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_IntegracionRoamAlert.Interfaces;

namespace Servicio_IntegracionRoamAlert
{
    /// <summary>
    /// Servicio para la integración de los sistemas RoamAlert.
    /// Lee las alarmas y eventos provenientes de integración con los sistemas de RoamAlert y los almacena en BBDD.
    /// </summary>
    public partial class Servicio_IntegracionRoamAlert : PGServicio, INotificacion
    {
        /// <summary>
        /// Genera alarma de zona no permitida.
        /// </summary>
        /// <param name="tag">TAG</param>
        /// <param name="idZona">id de la zona</param>
        /// <param name="idRecursoAntena">Si es un tag de prendas, debe ir un id de un recurso del sistema que sea una antena (una etiqueta con un código EPC válido)</param>
        private void GenerarAlarmaZonaNoPermitida(uint tag, int idZona, int idRecursoAntena = 0)
        {
            // The notice is filled in step by step below, and recursoAlarma becomes its origin
            // (aviso.Origen) in the final block.
            PAComun.SistemaAvisos.SAAviso aviso = new PAComun.SistemaAvisos.SAAviso();
            PAComun.SistemaAvisos.SAActorAviso_Recurso recursoAlarma = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
            // textoCorto is passed to GenerarAlarma as the short text. It also fills aviso.Texto
            // when no branch below sets a long text.
            string textoCorto = "";
            string nombreZona = "";
            string tip = "";
            // One context serves DarTag, ActualizarPosicionTag, the zone queries, EsZonaErrantes
            // and DestinosAlarmas, and it is disposed when the method ends.
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                // When the tag is unknown, the method logs an error and returns without an alarm.
                // "X6" prints the tag as at least six uppercase hex digits, e.g. 10560325 prints
                // as "A12345".
                BD.REC_Recurso recurso = DarTag(db, tag);
                if (recurso == null)
                {
                    MensajeLog("", "Tag en Zona no permitida --> Tag desconocido (" + tag.ToString("X6") + ") --> No se genera alarma", FServicioRoamAlert.TipoMensajeLog.ERROR, false, false);
                    return;
                }


                // Actualizar la posición del TAG si es necesario
                if ((Configuracion as PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.ConfiguracionServicioRoamAlert).IgnorarPosicionDeAntenas) ActualizarPosicionTag(db, tag);

                // Unlike the other two methods, the zone comes from the caller, not from the tag's
                // tracked position.
                aviso.IDZona = idZona;

                // Lo primero es hacer el target 'zona'
                BD.PLA_Zona z = db.PLA_Zonas.FirstOrDefault(x => x.ID == aviso.IDZona);
                // When no zone matches the ID, the name falls back to the "unknown zone" resource
                // text, so the "in <zone>" suffixes below still get a value.
                if (z != null) nombreZona = z.Nombre;
                else nombreZona = Properties.Resources.Servicio_IntegracionRoamAlert_ZonaDesconocida;

                

                // 
                // Si el nombre de la zona es muy largo, lo cortamos
                // 
                tip = AcortarNombre(nombreZona);

                // The branch is chosen by resource type: -100 for Estancia, then the bracelet
                // case, then everything else. Only the Estancia long text uses the shortened name
                // tip; the other branches append the full zone name.
                if (recurso.IDTipoRecurso == -100) // Estancia
                {
                    recursoAlarma.IDTipoRecurso = recurso.IDTipoRecurso;
                    // A -100 resource with no parent gets no long text here, so aviso.Texto later
                    // falls back to textoCorto.
                    if (recurso.IDRecursoPadre.HasValue)
                    {
                        aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
                        aviso.Referencia.ID = recurso.IDRecursoPadre.Value;
                        aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeEstanciaNoPermitidaDe + " " + recurso.IDRecursoPadreREC_Recurso.Descripcion;
                        if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + tip;
                    }
                    textoCorto = Properties.Resources.Servicio_IntegracionRoamAlert_EstanciaNoPermitidaCorto + tip;
                }
                else if (((tag >> 20) & 0x0F) == 10 || recurso.IDTipoRecurso == -88) // Brazalete
                {
                    // This branch runs when bits 20–23 of the tag equal 10 or the type is -88. For
                    // example, tag 0xA12345 >> 20 is 0xA, and 0xA & 0x0F is 10.
                    recursoAlarma.IDTipoRecurso = recurso.IDTipoRecurso;
                    // With no linked person, the text names only the zone (the else below).
                    if (recurso.PAC_Persona != null)
                    {
                        if (recurso.PAC_Persona.TRA_Trabajador != null)
                        {
                            // A person who is also a worker becomes a worker reference, and the
                            // wording is always "forbidden stay", never "possible escape".
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Trabajador();
                            aviso.Referencia.ID = recurso.IDPersona.Value;
                            aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeEstanciaNoPermitidaDe + " " + recurso.PAC_Persona.NombreCompleto;
                            if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                            textoCorto = Properties.Resources.Servicio_IntegracionRoamAlert_EstanciaNoPermitidaCorto + tip;
                        }
                        else
                        {
                            // For a non-worker person, EsZonaErrantes picks between "possible
                            // escape" and "forbidden stay" wording, for both the long and the
                            // short text.
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                            aviso.Referencia.ID = recurso.IDPersona.Value;
                            if (EsZonaErrantes(db, idZona)) aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDePosibleFugaDe + " " + recurso.PAC_Persona.NombreCompleto;
                            else aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeEstanciaNoPermitidaDe + " " + recurso.PAC_Persona.NombreCompleto;
                            if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                            // EsZonaErrantes is evaluated a second time here for the short text,
                            // with the same db and idZona.
                            if (EsZonaErrantes(db, idZona)) textoCorto = Properties.Resources.Servicio_IntegracionRoamAlert_FugasCorto + tip;
                            else textoCorto = Properties.Resources.Servicio_IntegracionRoamAlert_EstanciaNoPermitidaCorto + tip;
                        }
                    }
                    else
                    {
                        // Without a person, the escape text already contains the zone name, and
                        // the following line appends " En <zone>" as well.
                        if (EsZonaErrantes(db, idZona)) aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDePosibleFugaEn + " " + nombreZona;
                        else aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeEstanciaNoPermitida;
                        if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                        if (EsZonaErrantes(db, idZona)) textoCorto = Properties.Resources.Servicio_IntegracionRoamAlert_FugasCorto + tip;
                        else textoCorto = Properties.Resources.Servicio_IntegracionRoamAlert_EstanciaNoPermitidaCorto + tip;
                    }
                }
                else // Cualquier otro tipo (tag de armario por ejemplo)
                {
                    // Any other resource type gets a client reference only when a person is
                    // linked. The short text is set either way.
                    recursoAlarma.IDTipoRecurso = recurso.IDTipoRecurso;
                    if (recurso.PAC_Persona != null)
                    {
                        aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                        aviso.Referencia.ID = recurso.IDPersona.Value;
                        if (EsZonaErrantes(db, idZona)) aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDePosibleFugaDe + " " + recurso.PAC_Persona.NombreCompleto;
                        else aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeEstanciaNoPermitidaDe + " " + recurso.PAC_Persona.NombreCompleto;
                        if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                    }
                    // The short text is set outside the person check, so it exists even when
                    // aviso.Texto is left empty.
                    if (EsZonaErrantes(db, idZona)) textoCorto = Properties.Resources.Servicio_IntegracionRoamAlert_FugasCorto + tip;
                    else textoCorto = Properties.Resources.Servicio_IntegracionRoamAlert_EstanciaNoPermitidaCorto + tip;
                }

                // Exceptions inside this block are logged and swallowed. Exceptions from the
                // lookups and text building above are not caught here and reach the caller.
                try
                {
                    // For a -88 resource, the origin becomes the antenna resource with type -87,
                    // replacing the type set above. With the default idRecursoAntena of 0, the
                    // origin ID is 0.
                    if (recurso.IDTipoRecurso == -88) // Es tag de prendas
                    {
                        recursoAlarma.IDTipoRecurso = -87;
                        recursoAlarma.ID = idRecursoAntena; // Es aviso de armario
                        MensajeLog("", "Tag en Zona no permitida --> Generando alarma por detección de tag de prendas de " + (recurso.PAC_Persona != null ? recurso.PAC_Persona.NombreCompleto : tag.ToString("X6")), FServicioRoamAlert.TipoMensajeLog.ATENCION, false, false);
                    }
                    else
                    {
                        // For every other type, the origin is the tag's own resource.
                        recursoAlarma.ID = recurso.ID;
                        MensajeLog("", "Tag en Zona no permitida --> Generando alarma del tag " + tag.ToString("X6"), FServicioRoamAlert.TipoMensajeLog.ATENCION, false, false);
                    }
                    // Whenever the resource has a person ID, the reference is rebuilt as worker or
                    // client from that person. This replaces whatever the branch above chose,
                    // including an Estancia's parent-resource reference. The code reads
                    // PAC_Persona here without a null check.
                    if (recurso.IDPersona.HasValue)
                    {
                        if (recurso.PAC_Persona.TRA_Trabajador != null)
                        {
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Trabajador();
                        }
                        else
                        {
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                        }
                        aviso.Referencia.ID = recurso.IDPersona.Value;
                    }
                    // The three alarm methods set the same assignment type and notice type 3.
                    aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.Conocimiento;
                    aviso.IDTipoAviso = 3;
                    aviso.Origen = recursoAlarma;
                    // The long text takes priority. The short text is used only when no branch
                    // produced a long text.
                    if (string.IsNullOrEmpty(aviso.Texto)) aviso.Texto = textoCorto;
                    aviso.FechaCreacion = DateTime.Now;
                    // Recipients come from DestinosAlarmas, queried through the same context.
                    aviso.Destinos = DestinosAlarmas(db); // Lo prepara una función

                    // The short text and the RFID_ZonaNoPermitida system type go to GenerarAlarma
                    // together with the built notice.
                    GenerarAlarma(tag, aviso, true, true, false, textoCorto, BD.SBA_TipoAlarma.EnumTipoSistema.RFID_ZonaNoPermitida);

                    PGLog.LogInfo("Alarma de zona no permitida [" + tag.ToString("X6") + "]: " + aviso.Texto);
                }
                catch (Exception ex) { PGLog.LogError("Error al generar alarma de zona prohibida", ex); }
            }
        }

        /// <summary>
        /// Genera alarma de ausencia de zona obligatorio
        /// </summary>
        /// <param name="tag">id del tag</param>
        private void GenerarAlarmaAusenteZonas(uint tag)
        {
            // Builds the "absent from required zones" alarm. The zone comes from the tag's tracked
            // position instead of a parameter.
            PAComun.SistemaAvisos.SAAviso aviso = new PAComun.SistemaAvisos.SAAviso();
            PAComun.SistemaAvisos.SAActorAviso_Recurso recursoAlarma = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
            string textoAlarma = "";
            string nombreZona = "";
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                // A tag with no tracked position returns silently, before the lookup and without
                // any log line.
                if (!_PosicionesTag.ContainsKey(tag)) return;
                BD.REC_Recurso recurso = DarTag(db, tag);
                // Same unknown-tag handling as the forbidden-zone alarm: log an error and return
                // without an alarm.
                if (recurso == null)
                {
                    MensajeLog("", "Tag fuera de zona obligatoria --> Tag desconocido (" + tag.ToString("X6") + ") --> No se genera alarma", FServicioRoamAlert.TipoMensajeLog.ERROR, false, false);
                    return;
                }


                // Actualizar la posición del TAG si es necesario
                if ((Configuracion as PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.ConfiguracionServicioRoamAlert).IgnorarPosicionDeAntenas) ActualizarPosicionTag(db, tag);

                // Saco el nombre de la zona
                if (_PosicionesTag[tag].ListaZonas.Count != 0) aviso.IDZona = _PosicionesTag[tag].ListaZonas[0].IDZona; // Guardo la  Id zona del target
                else aviso.IDZona = _PosicionesTag[tag].IDPlanta; // Sino la planta

                // The ID looked up is the first listed zone, or the planta ID when the list is
                // empty. There is no fallback name here, so when no zone matches, nombreZona stays
                // empty and every " En <zone>" suffix is skipped.
                BD.PLA_Zona zona = db.PLA_Zonas.FirstOrDefault(x => x.ID == aviso.IDZona);
                if (zona != null)
                {
                    nombreZona = zona.Nombre; // Si encuentro el nombre de la Zona
                }

                // Construyo la alarma en función de si es un tag de estancia, brazalete, o cualquier otra cosa
                if (recurso.IDTipoRecurso == -100) // Estancia
                {
                    // Estancia: the reference is the parent resource, as in the forbidden-zone
                    // case, but with absence wording.
                    recursoAlarma.IDTipoRecurso = -100;
                    if (recurso.IDRecursoPadre.HasValue)
                    {
                        aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
                        aviso.Referencia.ID = recurso.IDRecursoPadre.Value;
                        aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeAusenciaDeZonasDe + " " + recurso.IDRecursoPadreREC_Recurso.Descripcion;
                        if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                    }
                    textoAlarma = Properties.Resources.Servicio_IntegracionRoamAlert_AusenciaDeZonas;
                }
                else if (((tag >> 20) & 0x0F) == 10) // Brazalete
                {
                    // Here the bracelet case depends only on bits 20–23 of the tag equalling 10,
                    // so a -88 resource whose tag bits differ falls into the generic branch.
                    recursoAlarma.IDTipoRecurso = recurso.IDTipoRecurso;
                    if (recurso.PAC_Persona != null)
                    {
                        if (recurso.PAC_Persona.TRA_Trabajador != null)
                        {
                            // Workers and clients get the same absence text. Only the reference
                            // type differs.
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Trabajador();
                            aviso.Referencia.ID = recurso.IDPersona.Value;
                            aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeAusenciaDeZonasDe + " " + recurso.PAC_Persona.NombreCompleto;
                            if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                            textoAlarma = Properties.Resources.Servicio_IntegracionRoamAlert_AusenciaDeZonas;
                        }
                        else
                        {
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                            aviso.Referencia.ID = recurso.IDPersona.Value;
                            aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeAusenciaDeZonasDe + " " + recurso.PAC_Persona.NombreCompleto;
                            if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                            textoAlarma = Properties.Resources.Servicio_IntegracionRoamAlert_AusenciaDeZonas;
                        }
                    }
                    else
                    {
                        // Without a linked person, the text names only the zone.
                        aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeAusenciaDeZonas;
                        if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                        textoAlarma = Properties.Resources.Servicio_IntegracionRoamAlert_AusenciaDeZonas;
                    }
                }
                else // Cualquier otro tipo (tag de armario por ejemplo)
                {
                    // Other types: a client reference when a person is linked, and the short text
                    // is set regardless.
                    recursoAlarma.IDTipoRecurso = recurso.IDTipoRecurso;
                    if (recurso.PAC_Persona != null)
                    {
                        aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                        aviso.Referencia.ID = recurso.IDPersona.Value;
                        aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeAusenciaDeZonasDe + " " + recurso.PAC_Persona.NombreCompleto;
                        if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                    }
                    textoAlarma = Properties.Resources.Servicio_IntegracionRoamAlert_AusenciaDeZonas;
                }

                // Errors from building or sending the notice are logged and swallowed. Lookup
                // errors above propagate.
                try
                {
                    // The origin is always the tag's own resource. This method has no antenna
                    // substitution for -88 resources.
                    recursoAlarma.ID = recurso.ID;
                    // As in the other methods, a linked person replaces the reference chosen above
                    // with a worker or client reference.
                    if (recurso.IDPersona.HasValue)
                    {
                        if (recurso.PAC_Persona.TRA_Trabajador != null)
                        {
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Trabajador();
                        }
                        else
                        {
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                        }
                        aviso.Referencia.ID = recurso.IDPersona.Value;
                    }
                    aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.Conocimiento;
                    aviso.IDTipoAviso = 3;
                    aviso.Origen = recursoAlarma;
                    // When no branch set a long text, the fixed absence text is used.
                    if (string.IsNullOrEmpty(aviso.Texto)) aviso.Texto = textoAlarma;
                    aviso.FechaCreacion = DateTime.Now;
                    aviso.Destinos = DestinosAlarmas(db); // Lo prepara una función

                    MensajeLog("", "Tag en Zona no permitida --> Generando alarma de tag " + tag.ToString("X6"), FServicioRoamAlert.TipoMensajeLog.ATENCION, false, false);
                    // The alarm goes out with the RFID_ZonaNoPermitida system type, the same one
                    // the forbidden-zone alarm uses.
                    GenerarAlarma(tag, aviso, true, true, false, textoAlarma, BD.SBA_TipoAlarma.EnumTipoSistema.RFID_ZonaNoPermitida);
                }
                catch (Exception ex) { PGLog.LogError("Error procesando alarma fuera de zona", ex); }
            }
        }

        /// <summary>
        /// Genera alarma.
        /// </summary>
        /// <param name="tag">ID del tag de origen.</param>
        private void GenerarAlarmaBoton(uint tag)
        {
            // Builds the button-press alarm. Its texts vary by resource type and by whether the
            // person is a worker.
            PAComun.SistemaAvisos.SAAviso aviso = new PAComun.SistemaAvisos.SAAviso();
            PAComun.SistemaAvisos.SAActorAviso_Recurso recursoAlarma = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
            string textoAlarma = "";
            string nombreZona = "";
            // The received-power log records the press before any check, so presses from untracked
            // or unknown tags are logged too.
            EscribirLogPotenciasRecibidas("Generando alarma de botón del tag " + tag.ToString("X6"));
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                // With no tracked position, the method returns silently after that power-log line.
                if (!_PosicionesTag.ContainsKey(tag)) return;
                BD.REC_Recurso recurso = DarTag(db, tag);
                // An unknown tag is logged as an error and raises no alarm.
                if (recurso == null)
                {
                    MensajeLog("", "Pulsación de botón de tag --> Tag desconocido (" + tag.ToString("X6") + ") -- > No genera alarma", FServicioRoamAlert.TipoMensajeLog.ERROR, false, false);
                    return;
                }


                // Actualizar la posición del TAG si es necesario
                if ((Configuracion as PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.ConfiguracionServicioRoamAlert).IgnorarPosicionDeAntenas) ActualizarPosicionTag(db, tag);

                // Saco el nombre de la zona
                if (_PosicionesTag[tag].IDZonaHabitacionFijada != null) aviso.IDZona = PosicionesTag[tag].IDZonaHabitacionFijada; // Si el tag esta fijado en una habitación, guardamos su id
                else if (_PosicionesTag[tag].ListaZonas.Count != 0) aviso.IDZona = _PosicionesTag[tag].ListaZonas[0].IDZona; // Guardo la  Id zona del target
                else aviso.IDZona = _PosicionesTag[tag].IDPlanta; // Sino la planta

                // Zone preference order: the fixed room if one is set, then the first listed zone,
                // then the planta ID. An unmatched ID falls back to the "unknown zone" text, so
                // nombreZona is filled even then.
                BD.PLA_Zona zona = db.PLA_Zonas.FirstOrDefault(x => x.ID == aviso.IDZona);
                if (zona != null)
                {
                    nombreZona = zona.Nombre; // Si encuentro el nombre de la Zona
                }
                else nombreZona = Properties.Resources.Servicio_IntegracionRoamAlert_ZonaDesconocida;

                // Construyo la alarma en función de si es un tag de estancia, brazalete o cualquier otra cosa
                if (recurso.IDTipoRecurso == -100) // Estancia
                {
                    // Estancia presses use manipulation wording. The short text joins the resource
                    // text and the zone name directly, with no separator added.
                    recursoAlarma.IDTipoRecurso = recurso.IDTipoRecurso;
                    if (recurso.IDRecursoPadre.HasValue)
                    {
                        aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
                        aviso.Referencia.ID = recurso.IDRecursoPadre.Value;
                        aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeManipulacionDe + " " + recurso.IDRecursoPadreREC_Recurso.Descripcion;
                        if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                    }
                    textoAlarma = Properties.Resources.Servicio_IntegracionRoamAlert_ManipulacionBienes + nombreZona;
                }
                else if (((tag >> 20) & 0x0F) == 10) // Brazalete
                {
                    // The bracelet case is chosen only by bits 20–23 of the tag equalling 10, as
                    // in the absence alarm.
                    recursoAlarma.IDTipoRecurso = recurso.IDTipoRecurso;
                    if (recurso.PAC_Persona != null)
                    {
                        if (recurso.PAC_Persona.TRA_Trabajador != null)
                        {
                            // A worker's press produces a help request naming the worker.
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Trabajador();
                            aviso.Referencia.ID = recurso.IDPersona.Value;
                            aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeAyudaDe + " " + recurso.PAC_Persona.NombreCompleto;
                            if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                            textoAlarma = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaPersonal + nombreZona;
                        }
                        else
                        {
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                            aviso.Referencia.ID = recurso.IDPersona.Value;

                            // For a client, the DecirNombrePlaza setting can replace the person's
                            // name with the name of the zone linked to their current place.
                            if ((Configuracion as PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.ConfiguracionServicioRoamAlert).DecirNombrePlaza)
                            {
                                // Reads the client's places as of now, passing -1 as the second
                                // argument. The result is materialized so it can be counted and
                                // read.
                                var plazaVig = db.PLA_LeerPlazasCliente(recurso.PAC_Persona.ID, -1, DateTime.Now).ToList();
                                if (plazaVig.Count() >= 1)
                                {
                                    // Only the first place is used. Its zone is found by IDPlaza,
                                    // and that zone's name goes into the text.
                                    var plaza = plazaVig.FirstOrDefault();
                                    BD.PLA_Zona vis = db.PLA_Zonas.FirstOrDefault(x => x.IDPlaza == plaza.IDPlaza);
                                    if (vis != null)
                                    {
                                        aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDe + " " + vis.Nombre;
                                    }
                                    else
                                    {
                                        // The person's name is used when no zone is linked to the
                                        // place, when the client has no place (next else), or when
                                        // the setting is off.
                                        aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDe + " " + recurso.PAC_Persona.NombreCompleto;
                                    }
                                }
                                else
                                {
                                    aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDe + " " + recurso.PAC_Persona.NombreCompleto;
                                }
                            }
                            else
                            {
                                aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDe + " " + recurso.PAC_Persona.NombreCompleto;
                            }
                            // The location suffix is appended after whichever name was chosen, so
                            // the text may name the place zone and the detected zone.
                            if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                            textoAlarma = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaCliente + nombreZona;
                        }
                    }
                    else
                    {
                        // A bracelet tag with no person yields a generic tag-button text.
                        aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDeBotonDeTag;
                        if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                        textoAlarma = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaBotonTag + nombreZona;
                    }
                }
                else // Cualquier otro tipo (tag de armario por ejemplo)
                {
                    // Other types use the client wording when a person is linked. The short text
                    // is the client alarm text either way.
                    recursoAlarma.IDTipoRecurso = recurso.IDTipoRecurso;
                    if (recurso.PAC_Persona != null)
                    {
                        aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                        aviso.Referencia.ID = recurso.IDPersona.Value;
                        aviso.Texto = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaDe + " " + recurso.PAC_Persona.NombreCompleto;
                        if (nombreZona != "") aviso.Texto += " " + Properties.Resources.Servicio_IntegracionRoamAlert_En + " " + nombreZona;
                    }
                    textoAlarma = Properties.Resources.Servicio_IntegracionRoamAlert_AlarmaCliente + nombreZona;
                }

                try
                {
                    // The origin is always the tag's own resource.
                    recursoAlarma.ID = recurso.ID;
                    // A linked person again replaces the reference chosen above, even the Estancia
                    // parent-resource reference.
                    if (recurso.IDPersona.HasValue)
                    {
                        if (recurso.PAC_Persona.TRA_Trabajador != null)
                        {
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Trabajador();
                        }
                        else
                        {
                            aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                        }
                        aviso.Referencia.ID = recurso.IDPersona.Value;
                    }
                    aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.Conocimiento;
                    aviso.IDTipoAviso = 3;
                    aviso.Origen = recursoAlarma;
                    // The short text fills the long text only when no branch set one, for example
                    // an Estancia with no parent.
                    if (string.IsNullOrEmpty(aviso.Texto)) aviso.Texto = textoAlarma;
                    aviso.FechaCreacion = DateTime.Now;
                    aviso.Destinos = DestinosAlarmas(db); // Lo prepara una función

                    MensajeLog("", "Pulsación de botón del tag " + tag.ToString("X6"), FServicioRoamAlert.TipoMensajeLog.ATENCION, false, false);
                    // Button presses use the PulsadorEmergencia system type, not the RFID zone
                    // type.
                    GenerarAlarma(tag, aviso, true, true, false, textoAlarma, BD.SBA_TipoAlarma.EnumTipoSistema.PulsadorEmergencia);
                    // This confirmation is not written when GenerarAlarma throws, since control
                    // goes straight to the catch.
                    EscribirLogPotenciasRecibidas("Alarma de botón generada del tag " + tag.ToString("X6") + ". Texto: " + aviso.Texto);
                }
                catch (Exception ex) { PGLog.LogError("Error procesando botón", ex); }
            }
        }
    }
}
