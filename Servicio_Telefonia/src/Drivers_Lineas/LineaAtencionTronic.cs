/*
 * Turns calls from light extensions into attentions instead of talking to the caller. OnLlamando
 * maps the calling number to a resource whose serial is "LUZ_" followed by that number, and on a
 * match hands the service an Atencion for that resource's zone. The call itself is rejected in
 * every case. The other call callbacks are empty, and the line has no settings, prerecorded
 * messages or event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoIP;
using PAComun;
using PGNucleo;
using BD;

namespace Servicio_Telefonia.Drivers_Lineas
{
    class LineaAtencionTronic : LineaLogGenerico
    {
        public override string TextoEstado
        {
            get { return Properties.Resources.ATLinea_Reposo; }
        }
        public override string NombreTipoLinea
        {
            get { return Properties.Resources.LineaAtencionAlarmasTronic; }
        }

        public override string ConfiguracionXML
        {
            get { return ""; }
            set { }
        }



        public override bool TieneConfiguracion
        {
            get { return false; }
        }

        /// <summary>
        /// Ignores the given configuration and returns an empty string.
        /// </summary>
        public override string Configurar(string config)
        {
            return "";
        }

        public override System.Collections.Generic.List<PAComun.ServicioVoz.MensajePregrabado> OnPeticionMensajesPregrabados()
        {
            return new List<PAComun.ServicioVoz.MensajePregrabado>();
        }

        public override void OnEventoRecibido(PGNucleo.PGEvento evento)
        {
        }

        public override List<Type> OnPeticionEventos()
        {
            return new List<Type>() { };
        }

        public override void OnMensajeAudioRecibido()
        {
        }

        public override void OnColgar(string CallID, VoIP.LineaVoIP.CallEndReason Razon, bool Pendiente, uint q931)
        {
            
        }

        public override void OnDTMF(char tono, int duracion)
        {
            
        }

        public override void OnDescolgar(string CallID)
        {
           
        }

        public override void OnFSK(VoIP.LineaVoIP.DatoFSK TipoDato, byte valor)
        {
            
        }



        public override VoIP.LineaVoIP.RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            // For example, extension 205 is looked up as serial LUZ_205.
            string nombre = "LUZ_" + Numero;
            Log("Llamada Recibida de extension {0} ({1}) URI: {2} ", Numero, CallID, URI);
          
                using (BDDataContext dc = new BDDataContext())
                {
                    REC_Recurso r = (from x in dc.REC_Recursos
                                     where x.NSerie == nombre
                    select x).FirstOrDefault();
                    if (r != null)
                    {
                        // Counts as an attention only, not an activity, and carries no person or
                        // medium. AtenderTodo is on and EncolarSiNoPendientes is off. The room
                        // comes from the resource's IDZona and the terminal from its parent
                        // resource.
                        PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion aten = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                        aten.PuedeSerActividad = false;
                        aten.PuedeSerAtencion = true;
                        aten.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.NoAlterar;
                        aten.FechaAtencion = DateTime.Now;
                        aten.IDHabitacion = r.IDZona.Value;
                        aten.IDTerminal = r.IDRecursoPadre;
                        aten.IDPersona = null;
                        aten.IDRecursoMedio = null; 
                        aten.FechaRecepcion = DateTime.Now;
                        aten.EncolarSiNoPendientes = false;
                        aten.AtenderTodo = true;
                        _ControlLineas.Servicio.EjecutarAtencion(aten);
                    }
                    else
                        Log("No hay ninguna luz asignada a la extensión {0}", Numero);

                    // The call is turned down whether or not a resource matched; all the work is
                    // done before this reply.
                    return VoIP.LineaVoIP.RespuestaEntrante.RECHAZAR;

                }
        }

        /// <summary>
        /// No periodic work, since calls are never accepted.
        /// </summary>
        public override void Worker()
        {
            
        }
    }
}
