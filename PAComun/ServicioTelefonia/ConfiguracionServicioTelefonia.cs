/*
 * Serializable settings of the telephony service. They cover the SIP lines it handles (each with
 * its own driver XML), the exchange and proxy addresses and prefixes, teleprogramming, DTMF/FSK
 * audio and digit counts, call time limits, and a CSTA monitor that maps alarm types to virtual
 * extensions. A new instance starts with an empty line list, a CSTA block with no addresses, and
 * the defaults set on the properties.
 */
using System;
using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ServicioTelefonia
{
    /// <summary>Settings of the telephony service (service 3): its SIP lines, exchange, proxy and CSTA monitor.</summary>
    [Serializable]
    public class ConfiguracionServicioTelefonia : PGConfiguracion
    {
        /// <summary>
        /// NoAplica comes first, so it is the value a new TipoCentral starts with (0).
        /// </summary>
        public enum TipoCentralIP
        {
            NoAplica,
            ASTERISK,
            ATIPASTERISK,
            INTEGRADO_EXTERNALINUX,
            Panasonic,
            Bticino,
            Archcom,
            ALCATEL_400,
            ALCATEL_OXE,
            Broadworks,
            DinstarDX0X,
            GrandstreamUCM6xxx,
            MOTOROLA,
            MitelSip,
            PhoneIM,
            TECHNOSCAN,
            TrunkSIP,
            YEASTAR,
            YETICO_NEC,
            OJO_EL_SIP_TRUNK_NO_SE_EN_QUE_CONSISTE
        }

        /// <summary>The alarm types that a DECT handset can raise by calling a virtual terminal's extension.</summary>
        public enum TipoAlarma
        {
            BOTON,
            PULSADOR_1,
            PULSADOR_2,
            TIRADOR_1,
            TIRADOR_2,
            TIRADOR_INALAMBRICO_1,
            TIRADOR_INALAMBRICO_2,
            UCR_1,
            UCR_2,
            UCR_3,
            UCR_4,
            UCR_5,
            UCR_6
        }

        /// <summary>One configured line: its driver class (full type name) and that driver's XML.</summary>
        [Serializable]
        public class ConfigLinea
        {
            public Guid GUID { get; set; }
            public string Extension { get; set; }
            public string TipoLinea { get; set; }
            /// <summary>
            /// Configuracion is plain text here; only the line type named by TipoLinea gives it
            /// meaning.
            /// </summary>
            public string Configuracion { get; set; }
        }

        /// <summary>The extension that stands for one alarm type over CSTA.</summary>
        [Serializable]
        public class TerminalVirtual
        {
            public TipoAlarma Tipo { get; set; }
            public string Extension { get; set; }
        }

        [Serializable]
        public class ConfiguracionMonitorCSTA
        {
            /// <summary>
            /// This IPCentral belongs to the CSTA monitor and is separate from the class-level
            /// IPCentral.
            /// </summary>
            public string IPCentral { get; set; }
            /// <summary>
            /// Each TerminalVirtual pairs one TipoAlarma with one extension; nothing here prevents
            /// two entries for the same type.
            /// </summary>
            public List<TerminalVirtual> TiposAlarma { get; set; } = new List<TerminalVirtual>();
        }

        /// <summary>
        /// Starts empty. Each ConfigLinea is one line, identified by its own GUID and Extension.
        /// </summary>
        public List<ConfigLinea> Lineas { get; set; } = new List<ConfigLinea>();
        /// <summary>
        /// PuertoBase starts at 5070 in a new instance. The other non-zero starting values below
        /// are set the same way and apply until changed: 2 teleprogramming lines, 5, digit counts
        /// of 2, 4 and 4, gains of 1, and 30, 10 and 30.
        /// </summary>
        public int PuertoBase { get; set; } = 5070;
        public bool UsarProxyLocal { get; set; } = true;
        public string IPForzada { get; set; }
        public bool SaltoEnSIP { get; set; }
        public string IPProxy { get; set; }
        public string IPCentral { get; set; }
        public string IPCentralReentrante { get; set; }
        public string PrefijoEntrante { get; set; }
        public string PrefijoSaliente { get; set; }
        public string ExtensionPuenteSaliente { get; set; }
        public bool EnviarExtensionTextoAlarma { get; set; }
        public TipoCentralIP TipoCentral { get; set; }
        public string IPCentralTeleprog { get; set; }
        public string PrefijoSalienteTeleprog { get; set; }
        public string ExtensionPuenteTeleprog { get; set; }
        public string CallIDTeleprog { get; set; }
        public int MaxLineasTeleprog { get; set; } = 2;
        public int TiempoEntreReintentos { get; set; } = 5;
        public bool TeleprogSoloAutochk { get; set; }
        public bool AutoTeleprogramacion { get; set; }
        public PGRangoFecha? HorasActualizarFW { get; set; }
        /// <summary>
        /// The action, room and staff digit counts default to 2, 4 and 4; DigitosEliminar starts at
        /// 0.
        /// </summary>
        public int DigitosAccion { get; set; } = 2;
        public int DigitosHabitacion { get; set; } = 4;
        public int DigitosPersonal { get; set; } = 4;
        public int DigitosEliminar { get; set; }
        public float AmplificacionDTMF { get; set; } = 1;
        public float AmplificacionFSK { get; set; } = 1;
        public bool DTMFsOutOfBand { get; set; }
        public int TiempoMaxRespuesta { get; set; } = 30;
        public int SegundosCodificacionTarjeta { get; set; }
        public int MinutosMaximoLlamadas { get; set; } = 10;
        public int DuracionLlamadaSinAudio { get; set; } = 30;
        public bool UsarCIUExtension { get; set; }
        public bool MensajeAlarma { get; set; }
        public bool NoDescolgadoInmediato { get; set; }
        public bool PermitirCodExtDesc { get; set; }
        public bool PermitirMultiplesDescolgados { get; set; }
        public bool FinalizarMsgVozSinHablar { get; set; }
        public bool MonitorizacionCSTA { get; set; }
        public bool AtenderConDECT { get; set; }
        /// <summary>
        /// Created with the settings, so ConfiguracionCSTA is not null unless replaced, even when
        /// MonitorizacionCSTA is false.
        /// </summary>
        public ConfiguracionMonitorCSTA ConfiguracionCSTA { get; set; } = new ConfiguracionMonitorCSTA();
    }
}
