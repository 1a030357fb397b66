/*
 * Serves mobile Android devices through a single WCF service instance that handles one call at a
 * time: registering and unregistering a device, logging a worker in by PIN, confirming an alarm,
 * returning an image and asking for a fresh alarm list. Because the instance is shared, the public
 * Servicio and Notificador fields are shared state that must be set before any request arrives.
 * Each call opens its own BDDataContext. Device changes are written back into the resource's
 * configuration and then reported through Notificador. Several paths end by calling
 * Routing.servicio.pedirAlarmas so the devices get an updated alarm list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using BD;
using PAComun;
using PAComun.SistemaAvisos;
using PAComun.ConfiguracionRecursosXML;
using PGNucleo;

namespace Servicio_IntegracionMovil
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                  ConcurrencyMode = ConcurrencyMode.Single,
                  IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]

    public class RestAlarmsServices : IRestAlarmsServices 
    {
        /// <summary>
        /// Used by acceptAlarm to send the action event, and also passed as the sender of that
        /// event.
        /// </summary>
        public PGServicio Servicio;
        /// <summary>
        /// Receives event texts and device-state updates; every method that uses it dereferences it
        /// without a null check.
        /// </summary>
        public NotificadorInterfaz Notificador;

        /// <summary>
        /// Finds the device whose configured Identificador equals code, stores the Android ID and
        /// token on it and answers "ok". It returns null when no resource matches, and only the
        /// first match is updated.
        /// </summary>
        public string registerDevice(string token, string androidID, string code)
        {
            using (BDDataContext contextdata = new BDDataContext())
            {
                foreach (REC_Recurso recurso in contextdata.REC_Recursos.Where(x => x.IDTipoRecurso == -68).ToList())
                {

                    // A configuration of another type makes the cast throw; a null one is skipped
                    // by the check below.
                    DispositivoAndroid disp = (DispositivoAndroid)ExtensionBD.LeerConfiguracion(recurso);

                    if (disp != null && disp.Identificador == code)
                    {
                        Notificador.SetEvento("Nuevo registro en dispositivo " + recurso.Nombre);
                        disp.Android_ID = androidID;
                        disp.Android_Token = token;
                        // The changed object is written back into the resource before
                        // SubmitChanges, which persists it through this same context.
                        ExtensionBD.EscribirConfiguracion(recurso, disp);
                        contextdata.SubmitChanges();
                        Notificador.ActualizarEstadoDispositivo(recurso.ID, disp.Identificador, disp.Android_Token);
                        // Registration triggers a new alarm request so the newly linked device
                        // receives the current list.
                        Routing.servicio.pedirAlarmas();
                        Notificador.SetEvento("Solicitando lista de alarmas para actualizar el dispositivo " + recurso.Nombre);
                        return "ok";
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Clears the ID and token of the first device whose stored Android ID equals androidID;
        /// token plays no part in the match. An empty androidID matches a device already cleared
        /// this way, since cleared devices hold empty strings.
        /// </summary>
        public string deRegisterDevice(string token, string androidID)
        {
            using (BDDataContext contextdata = new BDDataContext())
            {
                foreach (REC_Recurso recurso in contextdata.REC_Recursos.Where(x => x.IDTipoRecurso == -68).ToList())
                {

                    DispositivoAndroid disp = (DispositivoAndroid)ExtensionBD.LeerConfiguracion(recurso);

                    if (disp != null && disp.Android_ID == androidID)
                    {
                        Notificador.SetEvento("Eliminado el registro del dispositivo " + recurso.Nombre);
                        disp.Android_ID = "";
                        disp.Android_Token = "";
                        ExtensionBD.EscribirConfiguracion(recurso, disp);
                        contextdata.SubmitChanges();
                        // Passes the now empty token, so the reported state reflects the cleared
                        // registration.
                        Notificador.ActualizarEstadoDispositivo(recurso.ID, disp.Identificador, disp.Android_Token);
                        return "ok";
                    }
                    
                }
                return null;
            }
        }

        /// <summary>
        /// Looks up the worker by the PIN of the linked person and returns their IDPersona and full
        /// name, in that order, only when GetPermisosTrabajador sets permisos; otherwise it returns
        /// null.
        /// </summary>
        public List<string> loginUser(string pin)
        {
            using (BDDataContext contextdata = new BDDataContext())
            {
                TRA_Trabajador trabajador = contextdata.TRA_Trabajadors.FirstOrDefault(x => x.PAC_Persona.PIN == pin);

                bool permisos = false;
                bool trabajadorTactil = false;
                bool trabajadorEstablecimiento = false;
                bool trabajadorGestionEvaluaciones = false;
                ExtensionBD.GetPermisosTrabajador(trabajador, out permisos, out trabajadorTactil, out trabajadorEstablecimiento, out trabajadorGestionEvaluaciones);

                if (trabajador != null && permisos)
                {
                    Notificador.SetEvento(String.Format("Nueva sesión abierta por el usuario {0}",trabajador.NombreCompleto));
                    return new List<string>() { trabajador.IDPersona.ToString() , trabajador.NombreCompleto };
                }
                return null;
            }
        }

        /// <summary>
        /// Confirms the alarm on behalf of the worker by sending an SAEvento_RealizarAccion to the
        /// server. The event is sent only when the alarm's pending action is of type Confirmar or
        /// the lookup of that action throws; otherwise the alarm list is re-requested and "ok" is
        /// returned without sending. Any exception, such as a non-numeric alarm or a null
        /// trabajador reaching Equals, re-requests the alarms and returns "failed".
        /// </summary>
        public string acceptAlarm(string alarm, string trabajador)
        {
            System.Console.WriteLine("Received -> Accept Alarm:"+alarm+". Trabajador: "+trabajador);

            string idPaciente = null;            

            try
            {
                
                int alarmID = Int32.Parse(alarm);
                // An empty trabajador leaves the ID at 0, so the action is recorded against worker
                // 0.
                int trabajadorID = 0; 
                if(!trabajador.Equals(""))
                {
                    trabajadorID = Int32.Parse(trabajador); 
                }

                using (BDDataContext bd = new BDDataContext())
                {
                    SAEvento_RealizarAccion envio = new SAEvento_RealizarAccion();

                    envio.AccionRealizada = new SAAccion_Realizada();
                    envio.AccionRealizada.DisparoAviso = new SADisparoAviso();
                    envio.AccionRealizada.DisparoAviso.IDDisparoAviso = alarmID;
                    envio.AccionRealizada.DisparoAviso.Fecha = DateTime.Now;

                    if (idPaciente != null)
                    {
                        PAC_Persona paciente = bd.PAC_Personas.FirstOrDefault(p => p.ID.ToString() == idPaciente);
                        if (paciente != null)
                        {
                            envio.AccionRealizada.Referencia = SAActorAviso.De(SATipoActor.Paciente, paciente.ID);
                        }
                    }

                    try
                    {
                        // Only the first pending action found for this alarm is examined.
                        SBA_AccionPendiente accionPendiente = bd.SBA_AccionPendientes.FirstOrDefault(y => y.IDDisparoAviso == alarmID);

                        if (accionPendiente != null)
                        {
                            if (accionPendiente.IDTipoAccion == (int)SATipoAccion.Confirmar)
                            {
                                envio.AccionRealizada.IDAccionPendiente = accionPendiente.ID;
                            }
                            else
                            {
                                
                                // A pending action of another kind is not confirmed here; the
                                // devices only get a refreshed list.
                                Routing.servicio.pedirAlarmas();
                                return "ok";
                            }
                            
                        }
                        else
                        {
                            
                            // No pending action means there is nothing to confirm, so only the
                            // list is refreshed.
                            Routing.servicio.pedirAlarmas();
                            return "ok";
                        }
                    }
                    catch (Exception)
                    {
                        // A failed lookup is only logged; execution falls through and sends the
                        // confirmation without IDAccionPendiente.
                        PGLog.LogInfo("Servicio Móvil: Error al buscar una accion pendiente asociada al IDDisparoAviso " + alarmID);
                    }

                    envio.AccionRealizada.Fecha = DateTime.Now;
                    // Every event sent from here is Confirmar with reason 0, whichever path
                    // reached this point.
                    envio.AccionRealizada.IDTipoAccion = (int)SATipoAccion.Confirmar;
                    envio.AccionRealizada.IDMotivoAccion = 0;
                    envio.AccionRealizada.Realizador = SAActorAviso.De(SATipoActor.Trabajador, trabajadorID);
                    envio.AccionRealizada.Observaciones = "";
                    {                    
                        Servicio.Servidor.EnviarEvento(Servicio, envio);
                    }
                }
            }
            catch (Exception)
            {                
                Routing.servicio.pedirAlarmas();
                return "failed";
            }

            return "ok";
            
        }


        /// <summary>
        /// Returns the bytes of the PAC_Imagen with ID imageID as a base64 string; a non-numeric
        /// imageID makes Int32.Parse throw.
        /// </summary>
        public string getImage(string imageID)
        {
            System.Console.WriteLine("Received -> getimage with id: " + imageID);

            int id = Int32.Parse(imageID); 

            using (BDDataContext bd = new BDDataContext())
            {
                return Convert.ToBase64String(bd.PAC_Imagens.FirstOrDefault(x => x.ID == id).Imagen.ToArray());
            }
        }

        /// <summary>
        /// Only triggers the alarm request and answers "ok" at once; the list itself does not come
        /// back through this call.
        /// </summary>
        public string getAlarms()
        {
            Routing.servicio.pedirAlarmas();
            return "ok";
        }

    }
}
