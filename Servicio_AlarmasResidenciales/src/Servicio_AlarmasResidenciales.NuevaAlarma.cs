using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System.Linq.Expressions;
using System.Data;
using PGNucleo;
using Microsoft.Win32;

using BD;

using PAComun;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using PAComun.SistemaAvisos;
using Servicio_AlarmasResidenciales.Clases;
using PAComun.Clases.NewSistemaCodificaciones.Presencia;
using PAComun.ConfiguracionRecursosXML;
using Servicio_AlarmasResidenciales.Properties;
using System.Runtime;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
        private void OnNuevaAlarma(BDDataContext dc, AlarmaPendiente alarma, bool esInicial, SAAccion_Pendiente accionPendiente) {
            // Si tenemos una acción pendiente y esta no es notificada, omitimos
            if (accionPendiente != null && !accionPendiente.DisparoAviso.NotificarDisparo) {
                return;
            }

            if (alarma.Aviso.Origen.IDTipoActor == (int)SBA_TipoActor.EnumTipoActor.Trabajador) {
                var acciones = from x in dc.SAT_ReglaAccionesDeAlama(alarma.Aviso.Origen.ID, alarma.Aviso.IDZona, (int)alarma.TipoAlarma) 
                               orderby x.Orden
                               select x;


                if (alarma.Aviso == null) {
                    return;
                }

                if (acciones.Count() == 0) {
#if !DEBUG
                    ErrorEjecucionAcciones errorEjecucion = new ErrorEjecucionAcciones();
                    errorEjecucion.IDAviso = (int)alarma.Aviso.IDAviso;
                    errorEjecucion.LineaOrigen = alarma.LineaOrigen;
                    EnviarEventoAServidor(this, errorEjecucion);

                    using (BDDataContext dcInterno = new BDDataContext()) {
                        // Crear una incidencia indicando que no hay reglas de alarma
                        dcInterno.REC_CrearNuevaIncidencia(DateTime.Now, alarma.Aviso.Origen.ID, -17, Resources.Servicio_AlarmasResidenciales_Recurso + ": " + alarma.Aviso.Origen.ID);
                        dcInterno.SubmitChanges();
                    }
#endif
                } else {
                    alarma.Acciones = new List<ListaAcciones>();

                    foreach (SAT_ReglaAccionesDeAlamaResult accion in acciones) {
                        if (accion.Configuracion != null) {
                            ConfiguracionAccionesAlarma cfg;

                            try {
                                cfg = (ConfiguracionAccionesAlarma)PGObjetoSerializableXML.Deserializar(accion.Configuracion.ToString());
                            } catch (Exception ex) {
                                string mensajeError = ex.Message;
                                continue;
                            }

                            // Comprobar si tenemos que ejecutar el resto de acciones
                            if (alarma.EjecutarAcciones == true) {
                                // Llamaremos automáticamente a los terminales que nos proporcionaron
                                var llamadasAEnviar = cfg.AccionesAlarma.Where(x => x.Retraso == 0 &&
                                                                        (x is AccionAlarma_LlamarTelefonos ||
                                                                         x is AccionAlarma_LlamarATodosLosTelefonos ||
                                                                        (x is AccionAlarma_EnviarDispositivoMovil && ((AccionAlarma_EnviarDispositivoMovil)x).LlamarDispositivo)));

                                if(llamadasAEnviar.Count() > 0) {
                                    foreach (AccionAlarma accionLlamada in llamadasAEnviar) {
                                        // AccionLlamarTelefonos
                                        if (accionLlamada is AccionAlarma_LlamarTelefonos) {
                                            AccionAlarma_LlamarTelefonos aatel = accionLlamada as AccionAlarma_LlamarTelefonos;
                                            EfectuarLlamada llamada = new EfectuarLlamada();
                                            llamada.Inicial = true;
                                            llamada.IDLlamada = Guid.NewGuid();
                                            alarma.IDLlamada = llamada.IDLlamada;
                                            llamada.Tipo = EfectuarLlamada.TipoLlamada.Alarma;
                                            llamada.IDAviso = alarma.Aviso.IDAviso;
                                            if (String.IsNullOrEmpty(alarma.TextoCorto)) {
                                                llamada.TextoLlamada = alarma.Aviso.Texto;
                                            } else {
                                                llamada.TextoLlamada = alarma.TextoCorto;
                                            }
                                            llamada.TextoMedio = alarma.TextoMedio;
                                            llamada.TextoLargo = alarma.Aviso.Texto;
                                            llamada.ExtensionOrigen = alarma.ExtensionOrigen;
                                            llamada.LineaOrigen = alarma.LineaOrigen;
                                            llamada.SinAudio = alarma.SinAudio;
                                            llamada.Extensiones = new List<EfectuarLlamada.ExtensionLlamada>();

                                            SBA_TipoAlarma ta = dc.SBA_TipoAlarmas.FirstOrDefault(x => x.ID == (int)alarma.TipoAlarma);
                                            llamada.PrioridadLlamada = ta == null ? 0 : ta.Prioridad;
                                            llamada.GuidAlarma = alarma.GuidAlarma;
                                            foreach (string extension in aatel.Telefonos) {
                                                if (extension != alarma.ExtensionOrigen) {
                                                    llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(extension, false));
                                                }
                                            }
                                            if (UsaSigueme(alarma.TipoAlarma)) {
                                                // Calcular la lista de zonas por la que hay que averiguar el sigueme
                                                List<int?> idsZonasSipa = null;
                                                SAT_ReglaAlarma ra = dc.SAT_ReglaAlarmas.FirstOrDefault(x => x.ID == accion.ID);
                                                if (ra != null) {
                                                    if (ra.IDZona == null) {
                                                        idsZonasSipa = new List<int?>(); idsZonasSipa.AddRange(from x in dc.PLA_Zonas select (int?)x.ID);
                                                    } else {
                                                        idsZonasSipa = (from x in dc.PLA_LeerZonasHijas(ra.IDZona) select x.IDZona).ToList();
                                                        idsZonasSipa.Add(ra.IDZona);
                                                    }
                                                }

                                                foreach (SAPresencia pres in _GestorPresencias.PresenciasConPersonalIdentificado) {
                                                    if (idsZonasSipa != null) {
                                                        REC_Recurso r = dc.REC_Recursos.FirstOrDefault(x => x.ID == pres.IdTerminal);
                                                        if (r != null) {
                                                            if (idsZonasSipa.Contains(r.IDZona) == false) {
                                                                continue;
                                                            }
                                                        }
                                                    }

                                                    if (pres.Extension != alarma.ExtensionOrigen) {
                                                        switch (pres.IDTipoTerminal) {
                                                            case -44: // Movil
                                                            case -500: // Unidades móviles dispatcher
                                                            case -516: // Unidades móviles extensión por sticker
                                                                llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(pres.Extension, pres.IP, true) { IDPersonaAsignada = pres.IdTrabajador });
                                                                break;

                                                            case -200: // Terminal VHI
                                                                llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(pres.Extension, pres.IP, true) { IDPersonaAsignada = pres.IdTrabajador });
                                                                break;

                                                            case -5: // Teléfono fijo
                                                                if (pres.IdTerminal == alarma.IDTerminalOrigen) {
                                                                    continue;
                                                                }
                                                                llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(pres.Extension, true) { IDPersonaAsignada = pres.IdTrabajador });
                                                                break;
                                                        }
                                                    }
                                                }
                                                foreach (SAPresencia pres in _GestorPresencias.PresenciasAnonimas.Where(x => x.TipoTrabajador == (SBA_TipoTrabajador.EnumTipoSistema)(-1))) {
                                                    if (idsZonasSipa != null) {
                                                        REC_Recurso r = dc.REC_Recursos.FirstOrDefault(x => x.ID == pres.IdTerminal);
                                                        if (r != null) {
                                                            if (idsZonasSipa.Contains(r.IDZona) == false) {
                                                                continue;
                                                            }
                                                        }
                                                    }

                                                    if (pres.Extension != alarma.ExtensionOrigen) {
                                                        switch (pres.IDTipoTerminal) {
                                                            case -44: // Movil
                                                            case -500: // Unidades móviles dispatcher
                                                            case -516: // Unidades móviles extensión por sticker
                                                                if (pres.IdTerminal == alarma.IDTerminalOrigen) {
                                                                    continue;
                                                                }
                                                                llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(pres.Extension, pres.IP, true));
                                                                break;

                                                            default:
                                                                llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(pres.Extension, true));
                                                                break;
                                                        }
                                                    }
                                                }
                                            }
                                            EnviarEventoAServidor(this, llamada);
                                        }

                                        // AccionLlamarATodosLosTelefonos
                                        else if (accionLlamada is AccionAlarma_LlamarATodosLosTelefonos) {
                                            EfectuarLlamada llamada = new EfectuarLlamada();
                                            llamada.Inicial = true;
                                            llamada.IDLlamada = Guid.NewGuid();
                                            alarma.IDLlamada = llamada.IDLlamada;
                                            llamada.Tipo = EfectuarLlamada.TipoLlamada.Alarma;
                                            llamada.IDAviso = alarma.Aviso.IDAviso;
                                            if (String.IsNullOrEmpty(alarma.TextoCorto)) {
                                                llamada.TextoLlamada = alarma.Aviso.Texto;
                                            } else {
                                                llamada.TextoLlamada = alarma.TextoCorto;
                                            }
                                            
                                            llamada.TextoMedio = alarma.TextoMedio;
                                            llamada.TextoLargo = alarma.Aviso.Texto;
                                            llamada.ExtensionOrigen = alarma.ExtensionOrigen;
                                            llamada.LineaOrigen = alarma.LineaOrigen;
                                            llamada.SinAudio = alarma.SinAudio;

                                            SBA_TipoAlarma ta = dc.SBA_TipoAlarmas.FirstOrDefault(x => x.ID == (int)alarma.TipoAlarma);
                                            llamada.PrioridadLlamada = ta == null ? 0 : ta.Prioridad;
                                            llamada.GuidAlarma = alarma.GuidAlarma;

                                            llamada.Extensiones = new List<EfectuarLlamada.ExtensionLlamada>();
                                            foreach (REC_Recurso dispositivo in dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)EnumTipoRecurso.TipoRecurso.DispositivoTelefonico && x.IDTipoEstadoRecurso == (int)EnumTipoEstadoRecurso.TipoEstadoRecurso.Operativo).ToList()) {
                                                var cdt = dispositivo.LeerConfiguracion() as Dispositivo_Telefonico;
                                                if (cdt != null && String.IsNullOrEmpty(cdt.Telefono) == false) {
                                                    if (cdt.Telefono != alarma.ExtensionOrigen) {
                                                        llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(cdt.Telefono, false));
                                                    }
                                                }
                                            }
                                            if (UsaSigueme(alarma.TipoAlarma)) {
                                                // Calcular la lista de zonas por la que hay que averiguar el sigueme
                                                List<int?> idsZonasSipa = null;
                                                SAT_ReglaAlarma ra = dc.SAT_ReglaAlarmas.FirstOrDefault(x => x.ID == accion.ID);
                                                if (ra != null) {
                                                    if (ra.IDZona == null) {
                                                        idsZonasSipa = new List<int?>(); idsZonasSipa.AddRange(from x in dc.PLA_Zonas select (int?)x.ID);
                                                    } else {
                                                        idsZonasSipa = (from x in dc.PLA_LeerZonasHijas(ra.IDZona) select x.IDZona).ToList();
                                                        idsZonasSipa.Add(ra.IDZona);
                                                    }
                                                }

                                                foreach (SAPresencia pres in _GestorPresencias.PresenciasConPersonalIdentificado) {
                                                    if (idsZonasSipa != null) {
                                                        REC_Recurso r = dc.REC_Recursos.FirstOrDefault(x => x.ID == pres.IdTerminal);
                                                        if (r != null) {
                                                            if (idsZonasSipa.Contains(r.IDZona) == false) {
                                                                continue;
                                                            }
                                                        }
                                                    }

                                                    if (pres.Extension != alarma.ExtensionOrigen) {
                                                        switch (pres.IDTipoTerminal) {
                                                            case -44: // Movil
                                                            case -500: // Unidades móviles dispatcher
                                                            case -516: // Unidades móviles extensión por sticker
                                                                llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(pres.Extension, pres.IP, true) { IDPersonaAsignada = pres.IdTrabajador });
                                                                break;

                                                            case -200: // Terminal VHI
                                                                llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(pres.Extension, pres.IP, true) { IDPersonaAsignada = pres.IdTrabajador });
                                                                break;

                                                            case -5: // Teléfono fijo
                                                                llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(pres.Extension, true) { IDPersonaAsignada = pres.IdTrabajador });
                                                                break;
                                                        }
                                                    }
                                                }
                                                foreach (SAPresencia pres in _GestorPresencias.PresenciasAnonimas.Where(x => x.TipoTrabajador == (SBA_TipoTrabajador.EnumTipoSistema)(-1))) {
                                                    if (idsZonasSipa != null) {
                                                        REC_Recurso r = dc.REC_Recursos.FirstOrDefault(x => x.ID == pres.IdTerminal);
                                                        if (r != null) {
                                                            if (idsZonasSipa.Contains(r.IDZona) == false) {
                                                                continue;
                                                            }
                                                        }
                                                    }

                                                    if (pres.Extension != alarma.ExtensionOrigen) {
                                                        switch (pres.IDTipoTerminal) {
                                                            case -44: // Movil
                                                            case -500: // Unidades móviles dispatcher
                                                            case -516: // Unidades móviles extensión por sticker
                                                                if(pres.IdTerminal == alarma.IDTerminalOrigen) {
                                                                    continue;
                                                                }
                                                                llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(pres.Extension, pres.IP, true));
                                                                break;

                                                            default:
                                                                llamada.Extensiones.Add(new EfectuarLlamada.ExtensionLlamada(pres.Extension, true));
                                                                break;
                                                        }
                                                    }
                                                }
                                            }

                                            EnviarEventoAServidor(this, llamada);
                                        }
                                    }

                                    // Llamadas pendientes de acciones retardadas
                                    foreach (AccionAlarma decaar in cfg.AccionesAlarma.Where(x => x.Retraso > 0 && (x is AccionAlarma_LlamarTelefonos ||
                                                                                                                            x is AccionAlarma_LlamarATodosLosTelefonos))) {
                                        ListaAcciones la = new ListaAcciones();
                                        la.Ejecutada = false;
                                        la.Accion = decaar;
                                        alarma.Acciones.Add(la);
                                    }
                                } else {
                                    // No se pueden enviar llamadas de las acciones dadas
                                    var llamadasRetardadas = cfg.AccionesAlarma.Where(x => x.Retraso > 0 && (x is AccionAlarma_LlamarTelefonos ||
                                                                                                                            x is AccionAlarma_LlamarATodosLosTelefonos ||
                                                                                                                            (x is AccionAlarma_EnviarDispositivoMovil && ((AccionAlarma_EnviarDispositivoMovil)x).LlamarDispositivo)));
                                    foreach (AccionAlarma decaar in llamadasRetardadas) {
                                        ListaAcciones la = new ListaAcciones();
                                        la.Ejecutada = false;
                                        la.Accion = decaar;
                                        alarma.Acciones.Add(la);
                                    }

                                    if (llamadasRetardadas.Count() == 0) {
#if !DEBUG
                                        ErrorEjecucionAcciones errorEjecucion = new ErrorEjecucionAcciones();
                                        errorEjecucion.IDAviso = (int)alarma.Aviso.IDAviso;
                                        errorEjecucion.LineaOrigen = alarma.LineaOrigen;
                                        EnviarEventoAServidor(this, errorEjecucion);

                                        using (BDDataContext dcInterno = new BDDataContext()) {
                                            // Crear una incidencia indicando que no hay reglas de alarma
                                            dcInterno.REC_CrearNuevaIncidencia(DateTime.Now, alarma.Aviso.Origen.ID, -17, Resources.Servicio_AlarmasResidenciales_Recurso + ": " + alarma.Aviso.Origen.ID);
                                            dcInterno.SubmitChanges();
                                        }
#endif
                                    }
                                }
                            }

                            // Realizar el resto de acciones
                            foreach (AccionAlarma accionMasAlarma in cfg.AccionesAlarma.Where(x => x.Retraso == 0 &&
                                                                                                    (x is AccionAlarma_LlamarTelefonos == false &&
                                                                                                     x is AccionAlarma_LlamarATodosLosTelefonos == false))) {
                                // AccionEnviarDispositivoMovil
                                if (accionMasAlarma is AccionAlarma_EnviarDispositivoMovil) {
                                    EnviarADispositivoMovil(alarma, accionMasAlarma as AccionAlarma_EnviarDispositivoMovil, dc, new List<SAAccion_Realizada>(), accionPendiente, esInicial == false);
                                }

                                // Para avisos que no sean inicial ejecutamos no críticas
                                else if (esInicial == false) {
                                    // AccionEnviarSMS
                                    if (accionMasAlarma is AccionAlarma_EnviarSMS) {
                                        EnviarSMS(alarma, accionMasAlarma as AccionAlarma_EnviarSMS);
                                    }

                                    // AccionEnviarAPCCliente
                                    else if (accionMasAlarma is AccionAlarma_EnviarAPCCliente) {
                                        EnviarAPC(alarma, accionMasAlarma as AccionAlarma_EnviarAPCCliente);
                                    }

                                    // AccionEnviarEMail
                                    else if (accionMasAlarma is AccionAlarma_EnviarEmail) {
                                        EnviarEmail(alarma, accionMasAlarma as AccionAlarma_EnviarEmail);
                                    }

                                    // AccionEnviarADisplay
                                    else if (accionMasAlarma is AccionAlarma_EnviarADisplay) {
                                        EnviarADisplay(alarma, accionMasAlarma as AccionAlarma_EnviarADisplay);
                                    }

                                    // AccionEnviarBusca
                                    else if (accionMasAlarma is AccionAlarma_EnviarBusca) {
                                        EnviarABusca(alarma, accionMasAlarma as AccionAlarma_EnviarBusca);
                                    }

                                    // AccionEnviarConsolaEnfermera
                                    else if (accionMasAlarma is AccionAlarma_EnviarConsolaEnfermera) {
                                        EnviarAConsolaEnfermera(alarma, accionMasAlarma as AccionAlarma_EnviarConsolaEnfermera);
                                    }

                                    // AccionEnviarDispositivoAndroid
                                    else if (accionMasAlarma is AccionAlarma_EnviarDispositivoAndroid) {
                                        EnviarADispositivoAndroid(alarma, accionMasAlarma as AccionAlarma_EnviarDispositivoAndroid, dc, accionPendiente);
                                    }
                                }
                            }

                            // Acciones retardadas
                            foreach (AccionAlarma decaar in cfg.AccionesAlarma.Where(x => x.Retraso > 0 && (x is AccionAlarma_LlamarTelefonos == false &&
                                                                                                               x is AccionAlarma_LlamarATodosLosTelefonos == false))) {
                                ListaAcciones la = new ListaAcciones();
                                la.Ejecutada = false;
                                la.Accion = decaar;
                                alarma.Acciones.Add(la);
                            }
                        }
                    }
                }
            }

            // Enviar información de en qué terminates se están llamando, para que puedan grabarlo tal cual
            if (alarma.IDTerminalesDestino != null) {
                if (alarma.IDLlamada.HasValue) {
                    if (alarma.Aviso.IDAviso.HasValue && alarma.SinAudio == false) {
                        EfectuarLlamadaAlarma efectuarLlamada = new EfectuarLlamadaAlarma();
                        efectuarLlamada.IDTerminalOrigen = alarma.IDTerminalOrigen;
                        efectuarLlamada.IDAviso = alarma.Aviso.IDAviso.Value;
                        efectuarLlamada.IDTerminalesLlamada = alarma.IDTerminalesDestino.ToList();
                        efectuarLlamada.IDLlamada = alarma.IDLlamada.Value;
                        efectuarLlamada.GuidAlarma = alarma.GuidAlarma;
                        EnviarEventoAServidor(this, efectuarLlamada);
                    }
                }
            }           
        }
    }
}
