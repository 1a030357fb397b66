/*
 * Builds the list of event types the telephony line control handles, and shapes caller names for
 * NEC. Reflection creates one instance of each concrete ATLinea subclass in the running assembly,
 * gathers the event types each one reports, and records them per line type in _ListaEventosLineas.
 * A fixed set of call, teleprogramming, firmware, DataFlash, deletion and alarm event types is
 * then appended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using PAComun;
using PAComun.ServicioTelefonia;

namespace Servicio_Telefonia
{
    public partial class ATControlLineas
    {

        internal static List<Type> OnPeticionEventos()
        {
            List<Type> eventos = new List<Type>();
            foreach (
              Type myType in Assembly.GetExecutingAssembly().GetTypes().Where(x => x.IsSubclassOf(typeof(ATLinea)) && x != typeof(ATLinea) && !x.IsAbstract))
            {
                // Needs a parameterless constructor on each subclass, or this call throws and
                // stops the whole scan.
                var atLinea = (ATLinea)Activator.CreateInstance(myType);
                var tiposEventos=atLinea.OnPeticionEventos();
                if (tiposEventos != null)
                {
                    eventos.AddRange(tiposEventos);
                }
                // The entry is stored even when the list is null, so a line type with no events is
                // still registered.
                _ListaEventosLineas.Add(atLinea.GetType(), tiposEventos);
            }
            // These shared events are added after the line-specific ones, whether or not any line
            // type was found.
            eventos.Add(typeof(EfectuarLlamada));
            eventos.Add(typeof(ColgarLlamada));

            eventos.Add(typeof(TeleprogramarParametros));
            eventos.Add(typeof(TeleleerParametros));
            eventos.Add(typeof(ConsultarEstadoTeleprogramacion));

            eventos.Add(typeof(ActualizarFirmware));
            eventos.Add(typeof(ConsultarEstadoFirmware));

            eventos.Add(typeof(ActualizarDataFlash));
            eventos.Add(typeof(ConsultarEstadoDataFlash));

            eventos.Add(typeof(ActualizarFirmwarePeriferico));
            eventos.Add(typeof(ConsultarEstadoFirmwarePeriferico));

            eventos.Add(typeof(EliminarTeleprogramacion));
            eventos.Add(typeof(EliminarActualizacionFirmware));
            eventos.Add(typeof(EliminarActualizacionFirmwarePeriferico));
            eventos.Add(typeof(EliminarActualizacionDataFlash));

            eventos.Add(typeof(PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal));
            eventos.Add(typeof(PAComun.ServicioTelefonia.ConsultarDatoTerminal));
            eventos.Add(typeof(PAComun.ServicioTelefonia.DesviarAlarma));

            eventos.Add(typeof(EfectuarLlamadaAlarma));
            eventos.Add(typeof(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.AlarmaCreada));
            eventos.Add(typeof(Eventos.EventoAlarmaAperturaNocturna));
            return eventos;
        }

        private string ProcesarLlamanteNEC(string texto)
        {
            // Example: "Peña García" becomes "Pena.Garcia". Only lowercase accented vowels and
            // both cases of ñ are replaced, so "Á" passes through unchanged.
            texto = texto.Replace(" ", ".");
            texto = texto.Replace("á", "a");
            texto = texto.Replace("é", "e");
            texto = texto.Replace("í", "i");
            texto = texto.Replace("ó", "o");
            texto = texto.Replace("ú", "u");
            texto = texto.Replace("ñ", "n");
            texto = texto.Replace("Ñ", "N");

            // Longer names keep only their first 19 characters.
            if (texto.Length > 19)
            {
                return texto.Substring(0, 19);
            }
            return texto;
        }
    }


}
