using System;
using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ServicioTelefonia
{
    /// <summary>Asks the telephony service to call one or more extensions (staff handsets, rooms, mobiles).</summary>
    [Serializable]
    public class EfectuarLlamada : PGEvento
    {
        public enum TipoLlamada
        {
            Simple,
            Alarma,
            LlamadaAlarma = Alarma,
            Entrante,
            Saliente,
            SalienteTransferida
        }

        /// <summary>One extension to call; at IP when it is not reached through the exchange.</summary>
        [Serializable]
        public class ExtensionLlamada
        {
            public string Extension { get; set; }
            public string IP { get; set; }
            public bool EsHabitacion { get; set; }
            public int? IDPersonaAsignada { get; set; }

            public ExtensionLlamada()
            {
            }

            public ExtensionLlamada(string extension, bool esHabitacion)
                : this(extension, null, esHabitacion)
            {
            }

            public ExtensionLlamada(string extension, string ip, bool esHabitacion)
            {
                Extension = extension;
                IP = ip;
                EsHabitacion = esHabitacion;
            }
        }

        public List<ExtensionLlamada> Extensiones { get; set; } = new List<ExtensionLlamada>();
        public string ExtensionOrigen { get; set; }
        public Guid IDLlamada { get; set; }
        public int? IDAviso { get; set; }
        public string GuidAlarma { get; set; }
        public bool Inicial { get; set; }
        public Guid? LineaOrigen { get; set; }
        public bool SinAudio { get; set; }
        public string TextoLlamada { get; set; }
        public string TextoMedio { get; set; }
        public string TextoLargo { get; set; }
        public TipoLlamada Tipo { get; set; }
        public int PrioridadLlamada { get; set; }
    }

    /// <summary>Answer to an EfectuarLlamada for one extension.</summary>
    [Serializable]
    public class RespuestaLlamada : PGEvento
    {
        public enum ResultadoLlamada
        {
            Correcto,
            En_cola,
            Rechazado,
            Ocupado,
            Error,
            ABORTADO
        }

        public int? IDAviso { get; set; }
        public string Extension { get; set; }
        public Guid IDLlamada { get; set; }
        /// <summary>The line that took the call (its GUID), when one did.</summary>
        public Guid? IDLinea { get; set; }
        public Guid? IDLineaOrigen { get; set; }
        public ResultadoLlamada Resultado { get; set; }
    }

    /// <summary>What happened to a call in progress.</summary>
    [Serializable]
    public class ProgresoLlamada : PGEvento
    {
        public enum TipoAccion
        {
            DESCONOCIDO,
            ErrorDesconocido = DESCONOCIDO,
            ALERTANDO,
            Descolgada,
            Ocupado,
            OCUPADO = Ocupado,
            NoHayRespuesta,
            CuelgueRemoto,
            ConversacionIniciada,
            ConversacionFinalizada
        }

        public string Extension { get; set; }
        public int? IDAviso { get; set; }
        public TipoAccion Accion { get; set; }
        public Guid IDLinea { get; set; }
    }

    /// <summary>Hangs up a call, by line or by call ID.</summary>
    [Serializable]
    public class ColgarLlamada : PGEvento
    {
        public Guid? IDLinea { get; set; }
        public Guid? IDLlamada { get; set; }
    }

    /// <summary>Diverts an alarm call to an extension at an address.</summary>
    [Serializable]
    public class DesviarAlarma : PGEvento
    {
        public int? IDAviso { get; set; }
        public string ExtensionDestino { get; set; }
        public string IPDestino { get; set; }
        public string NombreOrigen { get; set; }
    }

    /// <summary>Asks for an alarm call to the terminals of an alarm.</summary>
    [Serializable]
    public class EfectuarLlamadaAlarma : PGEvento
    {
        public int IDAviso { get; set; }
        public Guid IDLlamada { get; set; }
        public int? IDTerminalOrigen { get; set; }
        public List<int> IDTerminalesLlamada { get; set; } = new List<int>();
        public string GuidAlarma { get; set; }
    }
}
