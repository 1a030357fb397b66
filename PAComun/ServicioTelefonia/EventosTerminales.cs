/*
 * Events for individual terminals through the telephony service. One asks a terminal to carry out
 * an alarm-related action, another asks it for a value, and the reply returns that value as an int
 * matched by Referencia.
 */
using System;
using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ServicioTelefonia
{
    /// <summary>Asks the telephony service to make a terminal act on an alarm (lights, relays, presence, calls…).</summary>
    [Serializable]
    public class NotificarAccionAlarmaTerminal : PGEvento
    {
        /// <summary>
        /// FIN_ALARMA and APAGAR_LUZ_TAREAS are aliases. After FIN_ALARMA the count resumes from
        /// FinAlarmaTerminal (5), so INICIO_PRESENCIA is 6.
        /// </summary>
        public enum TipoAccion
        {
            ACEPTAR,
            ConectarAlarma,
            Colgar,
            LLAMAR,
            Codificando,
            FinAlarmaTerminal,
            FIN_ALARMA = FinAlarmaTerminal,
            INICIO_PRESENCIA,
            FIN_PRESENCIA,
            TareaPendiente,
            ENCENDER_LUZ_TAREAS,
            ApagarTareaLuz,
            APAGAR_LUZ_TAREAS = ApagarTareaLuz,
            ActualizarEstadosLuces,
            EncenderLuzObservacion,
            ApagarLuzObservacion,
            ParpadearLuz,
            LuxupOn,
            LuxupOff,
            EncenderRelay,
            EncenderSirena,
            PonerSOS,
            DejarSOS,
            Imprimir
        }

        public int IDTerminal { get; set; }
        public TipoAccion Accion { get; set; }
        /// <summary>
        /// Param is free text whose meaning depends on Accion; this type puts no format on it.
        /// </summary>
        public string Param { get; set; }
        public bool EncolarSiempre { get; set; }
        public Guid? GuidAlarma { get; set; }
    }

    /// <summary>Asks a terminal for a value (temperature, state…); answered by RespuestaDatoTerminal.</summary>
    [Serializable]
    public class ConsultarDatoTerminal : PGEvento
    {
        public enum TipoConsulta
        {
            /// <summary>
            /// TemperaturaAmbiente is TEMPERATURA (3), so LOCALIZACION is 4.
            /// </summary>
            NINGUNA,
            ALIVE,
            Estado,
            TEMPERATURA,
            TemperaturaAmbiente = TEMPERATURA,
            LOCALIZACION,
            TAREAS,
            HORAS,
            FICHAJE
        }

        public int IDTerminal { get; set; }
        public TipoConsulta Consulta { get; set; }
    }

    [Serializable]
    public class RespuestaDatoTerminal : PGEvento
    {
        public enum TipoRespuesta
        {
            /// <summary>
            /// Acked equals Correcto (0) and ERROR equals Error (1), so NotAcked is 2, and a test
            /// for Acked also matches Correcto.
            /// </summary>
            Correcto,
            Acked = Correcto,
            Error,
            ERROR = Error,
            NotAcked,
            NO_ENCONTRADO,
            Fallo_Interno
        }

        public Guid Referencia { get; set; }
        public TipoRespuesta Respuesta { get; set; }
        /// <summary>
        /// One int whatever was asked; its meaning follows the Consulta of the query it answers.
        /// </summary>
        public int Valor { get; set; }
    }
}
