/*
 * Holds one IP terminal's identity and network properties, its list of state objects, and helpers
 * that turn peripheral settings into numbered bus configuration parameters. The periodic-check
 * members find a state object by its exact runtime type in Estados and either mark it for an
 * initial check or set its period, converting minutes to seconds. For inputs,
 * GetIdentificadorPeriferico maps a device enum to a model identifier and the
 * GetValorConfiguracion helpers build the value codes. ConfigurarEntradaPeriferico shifts those
 * codes into the slot of one input and merges them into the five ParConfig entries for that
 * position. Estados must be assigned before any of the check members are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Protocolo;
using static Protocolo.Configuracion;
using System.Reflection;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using BD;
using System.Security.Cryptography;

namespace NewServicioConfiguracionIPLib
{
    using MySql.Data.MySqlClient;
    using static Protocolo.Configuracion.ParConfig;

    public partial class TerminalIP
    {
        /// <summary>
        /// ParConfig lists of the same kind that ConfigurarEntradaPeriferico edits in place, with
        /// entries keyed by IDParametro.
        /// </summary>
        private List<ParConfig> _NewConfiguracionSW;
        private List<ParConfig> _OldConfiguracionSW;
        private List<ParametroConfiguracionHW> _ConfiguracionHW;
        private List<ParConfig> _ConfiguracionDefectoHW;
        private List<ParConfig> _VolverConfiguracionFabrica;

        /// <summary>
        /// Peripheral lists held separately for the hardware (HW), software (SW), default (Def) and
        /// wireless variants.
        /// </summary>
        private List<PerifericoBus> _PerifericosHW;
        private List<PerifericoBus> _PerifericosSW;
        private List<PerifericoBus> _PerifericosDef;
        private List<PerifericoBus> _PerifericosInalambricosHW;
        private List<PerifericoBus> _PerifericosInalambricosSW;

        //Identificadores de Modelos en la tabla Referencias de BD
        protected const int IdentificadorTerminal = 0;
        protected const int IdentificadorNX0030 = 1;
        protected const int IdentificadorNX0120 = 2;
        protected const int IdentificadorNX0171 = 3;
        protected const int IdentificadorNX0125 = 4;
        protected const int IdentificadorNX0126 = 5;
        protected const int IdentificadorNX0173 = 6;
        protected const int IdentificadorNX0392 = 7;
        protected const int IdentificadorNX0390 = 8;
        protected const int IdentificadorNX0053 = 9;
        protected const int IdentificadorNX0037 = 10;
        protected const int IdentificadorNX0034 = 11;
        protected const int IdentificadorNX0396 = 12;
        /// <summary>
        /// NX0393, NX0394 and NX0395 share the value 7 with NX0392, so a comparison against any of
        /// these four constants cannot tell them apart, and a switch can name only one of them as a
        /// case label.
        /// </summary>
        protected const int IdentificadorNX0393 = 7;
        protected const int IdentificadorNX0394 = 7;
        protected const int IdentificadorNX0395 = 7;
        protected const int IdentificadorNX0172 = 17;

        /// <summary>
        /// Action codes placed in the low bits of an input configuration byte by
        /// GetValorConfiguracion; every action code is at most 15, so it fits in the low nibble
        /// below the polarity bits 0x10 and 0x20.
        /// </summary>
        private const int IdAccionAlarmaNormal = 0;
        private const int IdAccionNinguna = 2;
        private const int IdAccionAlarmaSoloNoche = 3;
        private const int IdAccionAlarmaSinAudio = 4;
        private const int IdAccionAlarmaSinAudioSoloNoche = 5;
        private const int IdAccionNotificar = 6;
        private const int IdAccionAlarmaAtender = 9;
        private const int IdAccionAlarmaBaño = 10;
        private const int IdAccionAlarmaMonitor = 11;
        private const int IdAccionAlarmaMedico = 12;
        private const int IdAccionAlarmaBañoSilenciosa = 13;
        private const int IdAccionSalida = 15;
        private const int IdEntradaNormalmenteAbierta = 0;
        private const int IdEntradaNormalmenteCerrada = 1;
        private const int IdEntradaCambio = 2;
        private const int IdEntradaDesactivada = 2;

        //Estados... los estados del terminal
        public EstadosTerminalIP.IEstadoTerminalIP EstadoActivo = null;
        public EstadosTerminalIP.IEstadoTerminalIP EstadoReposo = null;
        public EstadosTerminalIP.IEstadoTerminalIP EstadoInicial = null;

        // Fecha del último envío UDP
        private DateTime? _FechaUltimoEnvioUDP = null;
        /// <summary>
        /// Bounds for the UDP resend interval, in milliseconds: 30000 is 30 seconds and 300000 is 5
        /// minutes.
        /// </summary>
        private int _NumMiliSegundosMinReenvioUDP = 30000;
        private int _NumMiliSegundosMaxReenvioUDP = 300000;
        private int _NumMiliSegundosReenvioUDP;
        private Random _Aleatorio;


        private DateTime? _SiguienteComprobacionPeriodicaMotivosCodificacion = null;
        private bool _PendienteComprobacionManualMotivosCodificacion = false;
        private bool _PendienteComprobacionMotivosCodificacionPorCambios = false;

        private List<InfoCliente> _Clientes;


        //Propiedades básicas
        public int Identificador
        {
            get;
            set;
        }

        public string Nombre
        {
            get;
            set;
        }

        public string DireccionMAC
        {
            get;
            set;
        }

        public string BDDireccionIP
        {
            get;
            set;
        }

        public string HWDireccionIP
        {
            get;
            set;
        }

        public string BDGateway
        {
            get;
            set;
        }

        public string HWGateway
        {
            get;
            set;
        }

        public string BDMascaraRed
        {
            get;
            set;
        }

        public string HWMascaraRed
        {
            get;
            set;
        }

        public string Modelo
        {
            get;
            set;
        }

        public string VersionFirmwareHW
        {
            get;
            set;
        }

        public int? IdZona
        {
            get;
            set;
        }

        public bool Procesado
        {
            get;
            set;
        }

        //Otras propiedades
        public NewServicioConfiguracionIP ServicioConfiguracion
        {
            get;
            set;
        }

        public string NombreServicio
        {
            get
            {
                return this.ServicioConfiguracion.Nombre;
            }
        }

        /// <summary>
        /// The state objects searched by GetEstado; foreach over a null list throws, so this must
        /// be set before any ComprobarInicio or Minutos member is called.
        /// </summary>
        private List<EstadosTerminalIP.IEstadoTerminalIP> Estados
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a fixed placeholder while no state is active, so callers that log this text
        /// never get a null reference from EstadoActivo.
        /// </summary>
        public string MotivoEstado
        {
            get
            {
                if (this.EstadoActivo == null)
                {
                    return "??????????";
                }
                else
                {
                    return this.EstadoActivo.strMotivoEstadoTerminal;
                }
            }
        }

        /// <summary>
        /// Linear search that matches the exact runtime type, not subclasses, and returns the first
        /// match or null when none is registered.
        /// </summary>
        private EstadosTerminalIP.IEstadoTerminalIP GetEstado(Type tipo)
        {
            foreach (EstadosTerminalIP.IEstadoTerminalIP Estado in Estados)
            {
                if (Estado.GetType() == tipo)
                    return Estado;
            }
            return null;
        }

        //Setters para las distintas comprobaciones periódicas
        public void ComprobarInicioParametrosRed()
        {
            // Each ComprobarInicio method follows the same pattern: it marks the state object of
            // its type so that state's next run is treated as an initial check, and it does
            // nothing if that state is absent.
            EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarParametrosRed));
            if (estado != null)
            {
                estado.MotivoEstadoTerminal = EstadosTerminalIP.IEstadoTerminalIP.TipoMotivoEstadoTerminal.ComprobacionInicial;
            }
        }

        /// <summary>
        /// Write-only; the state stores its period in seconds, so 5 minutes becomes 300, and the
        /// value is dropped silently when no state of this type is registered.
        /// </summary>
        public int MinutosComprobarParametrosRed
        {
            set
            {
                EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarParametrosRed));
                if (estado != null)
                {
                    estado.NumSegundosComprobacionPeriodica = (value * 60);
                }
            }
        }

        /// <summary>
        /// Same pattern as ComprobarInicioParametrosRed, aimed at the firmware-version state.
        /// </summary>
        public void ComprobarInicioVersionFirmware()
        {
            EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarVersionFirmware));
            if (estado != null)
            {
                estado.MotivoEstadoTerminal = EstadosTerminalIP.IEstadoTerminalIP.TipoMotivoEstadoTerminal.ComprobacionInicial;
            }
        }

        public int MinutosComprobarVersionFirmware
        {
            set
            {
                EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarVersionFirmware));
                if (estado != null)
                {
                    estado.NumSegundosComprobacionPeriodica = (value * 60);
                }
            }
        }

        public void ComprobarInicioConfiguracion()
        {
            EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarConfiguracion));
            if (estado != null)
            {
                estado.MotivoEstadoTerminal = EstadosTerminalIP.IEstadoTerminalIP.TipoMotivoEstadoTerminal.ComprobacionInicial;
            }
        }

        /// <summary>
        /// Like the other Minutos setters: minutes are multiplied by 60 with no range check, so a
        /// negative value yields a negative period.
        /// </summary>
        public int MinutosComprobarConfiguracion
        {
            set
            {
                EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarConfiguracion));
                if (estado != null)
                {
                    estado.NumSegundosComprobacionPeriodica = (value * 60);
                }
            }
        }

        public void ComprobarInicioFuncionesTrabajadores()
        {
            EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoActualizarFuncionesTrabajadores));
            if (estado != null)
            {
                estado.MotivoEstadoTerminal = EstadosTerminalIP.IEstadoTerminalIP.TipoMotivoEstadoTerminal.ComprobacionInicial;
            }
        }

        public int MinutosComprobarFuncionesTrabajadores
        {
            set
            {
                EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoActualizarFuncionesTrabajadores));
                if (estado != null)
                {
                    estado.NumSegundosComprobacionPeriodica = (value * 60);
                }
            }
        }

        public bool EliminarTarjetas { get; set; } = false;

        public void ComprobarInicioUCRsProgramadas()
        {
            EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarUCR));
            if (estado != null)
            {
                estado.MotivoEstadoTerminal = EstadosTerminalIP.IEstadoTerminalIP.TipoMotivoEstadoTerminal.ComprobacionInicial;
            }
        }

        public int MinutosComprobarUCRsProgramadas
        {
            set
            {
                EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarUCR));
                if (estado != null)
                {
                    estado.NumSegundosComprobacionPeriodica = (value * 60);
                }
            }
        }

        public void ComprobarInicioMotivosCodificacion()
        {
            EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarMotivosCodificacion));
            if (estado != null)
            {
                estado.MotivoEstadoTerminal = EstadosTerminalIP.IEstadoTerminalIP.TipoMotivoEstadoTerminal.ComprobacionInicial;
            }
        }

        /// <summary>
        /// Despite the different verb in its name, this sets the period in the same way, minutes
        /// times 60, for the coding-reasons state.
        /// </summary>
        public int MinutosActualizarMotivosCodificacion
        {
            set
            {
                EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarMotivosCodificacion));
                if (estado != null)
                {
                    estado.NumSegundosComprobacionPeriodica = (value * 60);
                }
            }
        }

        public void ComprobarInicioClientes()
        {
            EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarClientes));
            if (estado != null)
            {
                estado.MotivoEstadoTerminal = EstadosTerminalIP.IEstadoTerminalIP.TipoMotivoEstadoTerminal.ComprobacionInicial;
            }
        }
        /// <summary>
        /// Sets the period of the clients state; 10 minutes is stored as 600 seconds.
        /// </summary>
        public int MinutosActualizarClientes
        {
            set
            {
                EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarClientes));
                if (estado != null)
                {
                    estado.NumSegundosComprobacionPeriodica = (value * 60);
                }
            }
        }

        public void ComprobarInicioAgenda()
        {
            EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarAgenda));
            if (estado != null)
            {
                estado.MotivoEstadoTerminal = EstadosTerminalIP.IEstadoTerminalIP.TipoMotivoEstadoTerminal.ComprobacionInicial;
            }
        }

        /// <summary>
        /// Sets the period of the agenda state, which is the last of the per-state setters.
        /// </summary>
        public int MinutosActualizarAgenda
        {
            set
            {
                EstadosTerminalIP.IEstadoTerminalIP estado = GetEstado(typeof(EstadosTerminalIP.EstadoGestionarAgenda));
                if (estado != null)
                {
                    estado.NumSegundosComprobacionPeriodica = (value * 60);
                }
            }
        }

        public DateTime? HoraInicioConfiguracion
        {
            get;
            set;
        }

        public DateTime? HoraFinConfiguracion
        {
            get;
            set;
        }

        public string Comentarios { get; set; }

        //Métodos de utilidad
        private string ValidarNumeroSerie(string numeroSerie, int idReferencia)
        {
            // A missing or non-numeric serial number is treated as 0, and 0 later means that only
            // the model prefix is returned.
            int intNumSerie = 0;
            if (!string.IsNullOrEmpty(numeroSerie))
            {
                if (!int.TryParse(numeroSerie, out intNumSerie))
                {
                    intNumSerie = 0;
                }
            }
            int identificadorModelo = 0;

            // The top byte of a serial number identifies the model; references not listed here
            // keep the prefix 0.
            switch (idReferencia)
            {
                case IdentificadorNX0030:
                    identificadorModelo = 0x02000000;
                    break;
                case IdentificadorNX0034:
                    identificadorModelo = 0x0D000000;
                    break;
                case IdentificadorNX0120:
                    identificadorModelo = 0x01000000;
                    break;
                case IdentificadorNX0125:
                    identificadorModelo = 0x04000000;
                    break;
                case IdentificadorNX0126:
                    identificadorModelo = 0x05000000;
                    break;
                case IdentificadorNX0390:
                    identificadorModelo = 0x0A000000;
                    break;
                case IdentificadorNX0171:
                    identificadorModelo = 0x03000000;
                    break;
                case IdentificadorNX0173:
                    identificadorModelo = 0x07000000;
                    break;
                case IdentificadorNX0172:
                    identificadorModelo = 0x06000000;
                    break;
                case IdentificadorNX0392:
                    identificadorModelo = 0x53000000;
                    break;
                case IdentificadorNX0053:
                    identificadorModelo = 0x58000000;
                    break;
                case IdentificadorNX0396:
                    identificadorModelo = 0x59000000;
                    break;
            }

            // With no usable serial number, the result is the bare prefix padded to ten digits, so
            // for NX0030 it is 0x02000000 = 33554432, formatted as "0033554432".
            if (intNumSerie == 0)
            {
                return string.Format("{0:0000000000}", identificadorModelo);
            }
            else
            {
                // Keeps the given serial only when its top byte matches the model; for example,
                // "33554433" is 0x02000001, and masking it gives 0x02000000, which equals the
                // NX0030 prefix.
                if ((intNumSerie & 0xFF000000) == identificadorModelo)
                {
                    // numeroSerie is passed as a string, and string does not implement
                    // IFormattable, so the numeric format is not applied and the text comes back
                    // exactly as given.
                    return string.Format("{0:0000000000}", numeroSerie);
                }
                else
                {
                    return string.Format("{0:00000000000}", identificadorModelo);
                }
            }
        }

        /// <summary>
        /// Finds an attribute by its class name with the "Attribute" suffix appended, so "Required"
        /// matches RequiredAttribute; inherited attributes are not searched, and the result is null
        /// for a null property or when nothing matches.
        /// </summary>
        private object DarAtributo(PropertyInfo propiedad, string atributo)
        {
            if (propiedad == null)
            {
                return null;
            }
            else
            {
                return propiedad.GetCustomAttributes(false).FirstOrDefault(x => x.GetType().Name == atributo + "Attribute");
            }
        }

        /// <summary>
        /// Right-pads with '0' to 20 characters, turning null into twenty zeros; longer text is
        /// returned unchanged, not cut down.
        /// </summary>
        private string CompletarConfigNX0034(string texto)
        {
            if (texto == null)
            {
                texto = "";
            }
            for (int indice = texto.Length; indice < 20; indice++)
            {
                texto = texto + "0";
            }

            return texto;
        }

        /// <summary>
        /// Rebuilds a 20-character text made of ten two-character slots, putting pareja at the slot
        /// that starts at posicion. Only even positions can match, and texto must have at least 20
        /// characters. For example, posicion 6 with "1A" replaces characters 6 and 7.
        /// </summary>
        private string Sustituir(string texto, string pareja, int posicion)
        {
            string resultado = "";
            for (int indice = 0; indice < 20; indice += 2)
            {
                if (indice == posicion)
                {
                    resultado = resultado + pareja[0].ToString();
                    resultado = resultado + pareja[1].ToString();
                }
                else
                {
                    resultado = resultado + texto[indice].ToString();
                    resultado = resultado + texto[indice + 1].ToString();
                }
            }

            return resultado;
        }

        /// <summary>
        /// Rebuilds a 20-character text one character at a time, replacing only the character at
        /// posicion; texto must have at least 20 characters, and any characters past index 19 are
        /// dropped.
        /// </summary>
        private string Sustituir(string texto, char caracter, int posicion)
        {
            string resultado = "";
            for (int indice = 0; indice < 20; indice++)
            {
                if (indice == posicion)
                {
                    resultado = resultado + caracter.ToString();
                }
                else
                {
                    resultado = resultado + texto[indice].ToString();
                }
            }

            return resultado;
        }

        /// <summary>
        /// Maps each device type to the model identifier used by ConfigurarEntradaPeriferico to
        /// choose its bit layout; any unlisted type falls back to IdentificadorTerminal (0), which
        /// gets no shifting there.
        /// </summary>
        private int GetIdentificadorPeriferico(NewGeneradorAlarma.TipoDispositivo tipoDispositivo)
        {
            switch (tipoDispositivo)
            {                
                case NewGeneradorAlarma.TipoDispositivo.PulsadorCoaxial:
                    return IdentificadorNX0030;
                case NewGeneradorAlarma.TipoDispositivo.PulsadorUniversal:
                    return IdentificadorNX0034;
                case NewGeneradorAlarma.TipoDispositivo.SirenaCoaxial:
                    return IdentificadorNX0125;
                case NewGeneradorAlarma.TipoDispositivo.SirenaCoaxialDobleCable:
                    return IdentificadorNX0126;
                case NewGeneradorAlarma.TipoDispositivo.UsbAdaptadorHF_2_4GHz:
                    return IdentificadorNX0390;
                default:
                    return IdentificadorTerminal;
            }
        }

        /// <summary>
        /// Same mapping as the previous overload, for the LED-control device enum.
        /// </summary>
        private int GetIdentificadorPeriferico(NewControlLEDAlarma.TipoDispositivoLED tipoDispositivo)
        {
            switch (tipoDispositivo)
            {                
                case NewControlLEDAlarma.TipoDispositivoLED.PulsadorCoaxial:
                    return IdentificadorNX0030;
                case NewControlLEDAlarma.TipoDispositivoLED.PulsadorUniversal:
                    return IdentificadorNX0034;
                case NewControlLEDAlarma.TipoDispositivoLED.SirenaCoaxial:
                    return IdentificadorNX0125;
                case NewControlLEDAlarma.TipoDispositivoLED.SirenaCoaxialDobleCable:
                    return IdentificadorNX0126;
                case NewControlLEDAlarma.TipoDispositivoLED.UsbAdaptadorHF_2_4GHz:
                    return IdentificadorNX0390;
                default:
                    return IdentificadorTerminal;
            }
        }

        /// <summary>
        /// Same mapping again, for the output-with-input control device enum.
        /// </summary>
        private int  GetIdentificadorPeriferico(NewControlSalidaConEntrada.TipoDispositivoControl tipoDispositivo)
        {
            switch (tipoDispositivo)
            {                
                case NewControlSalidaConEntrada.TipoDispositivoControl.PulsadorCoaxial:
                    return IdentificadorNX0030;
                case NewControlSalidaConEntrada.TipoDispositivoControl.PulsadorUniversal:
                    return IdentificadorNX0034;
                case NewControlSalidaConEntrada.TipoDispositivoControl.SirenaCoaxial:
                    return IdentificadorNX0125;
                case NewControlSalidaConEntrada.TipoDispositivoControl.SirenaCoaxialDobleCable:
                    return IdentificadorNX0126;
                case NewControlSalidaConEntrada.TipoDispositivoControl.UsbAdaptadorHF_2_4GHz:
                    return IdentificadorNX0390;
                default:
                    return IdentificadorTerminal;
            }
        }

        /// <summary>
        /// Builds one input configuration byte: polarity goes in bits 4 and 5 (Normal 0x10,
        /// Invertida 0x20, Desactivada 0) and the alarm action goes in the low nibble. For example,
        /// Invertida with AlarmaMedico gives 0x20 | 12 = 0x2C = 44, and an unlisted alarm type
        /// leaves only the polarity bits.
        /// </summary>
        private int GetValorConfiguracion(NewGeneradorAlarma.TipoPolaridad tipoPolaridad, NewGeneradorAlarma.TipoAlarma tipoAlarma)
        {
            int valor = 0;

            if (tipoPolaridad == NewGeneradorAlarma.TipoPolaridad.Normal)
            {
                valor = 0x10;
            }
            else if (tipoPolaridad == NewGeneradorAlarma.TipoPolaridad.Desactivada)
            {
                valor = 0;
            }
            else if (tipoPolaridad == NewGeneradorAlarma.TipoPolaridad.Invertida)
            {
                valor = 0x20;
            }

            if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.Normal)
            {
                valor = valor | IdAccionAlarmaNormal;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaSoloNoche)
            {
                valor = valor | IdAccionAlarmaSoloNoche;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaSinAudio)
            {
                valor = valor | IdAccionAlarmaSinAudio;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaSinAudioSoloNoche)
            {
                valor = valor | IdAccionAlarmaSinAudioSoloNoche;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaAtender)
            {
                valor = valor | IdAccionAlarmaAtender;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaBaño)
            {
                valor = valor | IdAccionAlarmaBaño;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaMonitor)
            {
                valor = valor | IdAccionAlarmaMonitor;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaMedico)
            {
                valor = valor | IdAccionAlarmaMedico;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaBañoSilenciosa)
            {
                valor = valor | IdAccionAlarmaBañoSilenciosa;
            }

            return valor;
        }

        /// <summary>
        /// Polarity bits alone, with the same values as the combined overload, for callers that
        /// keep the action in a separate parameter.
        /// </summary>
        private int GetValorConfiguracion(NewGeneradorAlarma.TipoPolaridad tipoPolaridad)
        {
            int valor = 0;

            if (tipoPolaridad == NewGeneradorAlarma.TipoPolaridad.Normal)
            {
                valor = 0x10;
            }
            else if (tipoPolaridad == NewGeneradorAlarma.TipoPolaridad.Desactivada)
            {
                valor = 0;
            }
            else if (tipoPolaridad == NewGeneradorAlarma.TipoPolaridad.Invertida)
            {
                valor = 0x20;
            }

            return valor;
        }

        /// <summary>
        /// Action code alone, without polarity; Normal and any unlisted alarm type both give 0.
        /// </summary>
        private int GetValorConfiguracionTipoAlarma(NewGeneradorAlarma.TipoAlarma tipoAlarma)
        {
            int valor = 0;

            if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.Normal)
            {
                valor = valor | IdAccionAlarmaNormal;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaSoloNoche)
            {
                valor = valor | IdAccionAlarmaSoloNoche;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaSinAudio)
            {
                valor = valor | IdAccionAlarmaSinAudio;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaSinAudioSoloNoche)
            {
                valor = valor | IdAccionAlarmaSinAudioSoloNoche;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaAtender)
            {
                valor = valor | IdAccionAlarmaAtender;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaBaño)
            {
                valor = valor | IdAccionAlarmaBaño;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaMonitor)
            {
                valor = valor | IdAccionAlarmaMonitor;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaMedico)
            {
                valor = valor | IdAccionAlarmaMedico;
            }
            else if (tipoAlarma == NewGeneradorAlarma.TipoAlarma.AlarmaBañoSilenciosa)
            {
                valor = valor | IdAccionAlarmaBañoSilenciosa;
            }

            return valor;
        }

        /// <summary>
        /// Delays up to 127 are stored as they are, in seconds; longer delays set the top bit and
        /// store whole minutes. For example, 300 seconds gives 128 + 5 = 133, while 150 seconds
        /// gives 128 + 2 = 130 because the division truncates.
        /// </summary>
        private int GetValorConfiguracionTiempoRetraso(int tiempoRetraso)
        {
            if (tiempoRetraso <= 127)
            {
                return tiempoRetraso;
            }
            else
            {
                return 128 + (tiempoRetraso / 60);
            }
        }

        /// <summary>
        /// Configura los parámetros de bus que describen la configuración de una entrada de un periférico.
        /// </summary>
        /// <param name="configuracion">La configuración en que se añaden los parámetros de bus.</param>
        /// <param name="posicion">La posición lógica del periférico en el terminal.</param>
        /// <param name="entrada">El número de entrada (base 0) del periférico.</param>
        /// <param name="idTipoPeriferico">El identificador del tipo de periférico.</param>
        /// <param name="numeroSeriePeriferico">El número de serie del periférico.</param>
        /// <param name="valor">Los valores de configuración de la entrada del periférico.</param>
        private void ConfigurarEntradaPeriferico(List<ParConfig> configuracion, int posicion, int entrada, int idTipoPeriferico, string numeroSeriePeriferico, int[] valor)
        {
            //Identificador del periférico...
            ConfigurarPosicionPeriferico(configuracion, posicion, numeroSeriePeriferico);

            //Identificadores de los parámetros de configuración de BUS
            int id1 = (1351 + posicion);
            // Each of the five bus parameters has its own block of identifiers offset by position;
            // for posicion 3 they are 1354, 1404, 1454, 1504 and 1554.
            int id2 = (1401 + posicion);
            int id3 = (1451 + posicion);
            int id4 = (1501 + posicion);
            int id5 = (1551 + posicion);

            //Buscamos si, para esta posición, ya hay configuración de entradas por parte de alarmas, avisos u órdenes.
            ParConfig param1 = configuracion.FirstOrDefault(x => x.IDParametro == id1);
            // Existing entries are reused so that several inputs at the same position accumulate
            // in the same five parameters instead of overwriting one another.
            ParConfig param2 = configuracion.FirstOrDefault(x => x.IDParametro == id2);
            ParConfig param3 = configuracion.FirstOrDefault(x => x.IDParametro == id3);
            ParConfig param4 = configuracion.FirstOrDefault(x => x.IDParametro == id4);
            ParConfig param5 = configuracion.FirstOrDefault(x => x.IDParametro == id5);

            // These new objects are added to the list only for the parameters found missing
            // further down.
            ParConfig p1 = new ParConfig();
            ParConfig p2 = new ParConfig();
            ParConfig p3 = new ParConfig();
            ParConfig p4 = new ParConfig();
            ParConfig p5 = new ParConfig();

            //Desplazamos segun la entrada
            if (idTipoPeriferico == IdentificadorNX0030)
            {
                // The caller's array is modified in place. For NX0030, parameters 0 and 2 get one
                // byte per input, parameter 3 gets one nibble, parameter 4 gets one bit, and
                // parameter 1 is not shifted. For example, valor[0] = 0x13 for input 2 becomes
                // 0x130000.
                valor[0] = valor[0] << (entrada * 8);
                valor[2] = valor[2] << (entrada * 8);
                valor[3] = valor[3] << (entrada * 4);
                valor[4] = valor[4] << entrada;
            }
            else if ((idTipoPeriferico == IdentificadorNX0125) || (idTipoPeriferico == IdentificadorNX0126) || (idTipoPeriferico == IdentificadorNX0390))
            {
                // These models use a full byte per input for parameter 3 as well; a 32-bit int
                // holds four byte slots, so the byte shifts only fit inputs 0 to 3.
                valor[0] = valor[0] << (entrada * 8);
                valor[2] = valor[2] << (entrada * 8);
                valor[3] = valor[3] << (entrada * 8);
                valor[4] = valor[4] << entrada;
            }
            else if (idTipoPeriferico == IdentificadorNX0034)
            {
                // NX0034 keeps its parameters as hexadecimal text, not decimal numbers: two
                // characters per input in parameters 0 and 2, one character per input in parameter
                // 3, and a decimal bitmask in parameter 4.
                string cadena0 = "00000000000000000000";
                string cadena1 = "00000000000000000000";
                string cadena2 = "00000000000000000000";
                string cadena3 = "00000000000000000000";
                string cadena4 = "0";

                if (param1 != null)
                {
                    cadena0 = param1.Valor;
                }

                if (param2 != null)
                {
                    cadena1 = param2.Valor;
                }

                if (param3 != null)
                {
                    cadena2 = param3.Valor;
                }

                if (param4 != null)
                {
                    cadena3 = param4.Valor;
                }

                if (param5 != null)
                {
                    cadena4 = param5.Valor;
                }

                // Padding guarantees the 20 characters that Sustituir indexes; the bitmask text in
                // cadena4 is not padded because it is parsed as a number.
                cadena0 = CompletarConfigNX0034(cadena0);
                cadena1 = CompletarConfigNX0034(cadena1);
                cadena2 = CompletarConfigNX0034(cadena2);
                cadena3 = CompletarConfigNX0034(cadena3);

                // "X2" gives at least two hex digits, so 0x11 becomes "11"; Sustituir copies only
                // the first two characters of a longer result.
                string cadenaValor0 = valor[0].ToString("X2");
                string cadenaValor1 = valor[1].ToString("X2");
                string cadenaValor2 = valor[2].ToString("X2");
                string cadenaValor3 = valor[3].ToString("X1");

                // Inputs 0 to 9 fill the ten two-character slots; for example, input 3 writes
                // characters 6 and 7 of parameters 0 and 2.
                if (entrada < 10)
                {
                    cadena0 = Sustituir(cadena0, cadenaValor0, entrada * 2);
                    cadena2 = Sustituir(cadena2, cadenaValor2, entrada * 2);
                }
                else
                {
                    // Inputs 10 and above put both codes together in parameter 1, replacing its
                    // previous contents rather than filling a slot.
                    cadena1 = cadenaValor0 + cadenaValor2;
                    cadena1 = CompletarConfigNX0034(cadena1);
                }

                // Parameter 3 takes one hex character per input, at index entrada, so inputs 0 to
                // 19 fit the 20 characters.
                cadena3 = Sustituir(cadena3, cadenaValor3[0], entrada);

                // The bit for this input is OR-ed into the stored decimal mask; for example, a
                // mask of "1" with input 2 and valor[4] = 1 becomes 1 | 4 = 5, stored as "5".
                int valor5 = int.Parse(cadena4);
                valor5 = valor5 | (valor[4] << entrada);
                cadena4 = valor5.ToString();

                // Each parameter is created and appended only if the lookup above did not find it;
                // existing entries are updated in place.
                if (param1 == null)
                {
                    param1 = p1;
                    p1.IDParametro = id1;
                    configuracion.Add(p1);
                }

                param1.Valor = cadena0;

                if (param1 == null)
                {
                    param1 = p1;
                    p1.IDParametro = id1;
                    configuracion.Add(p1);
                }

                param1.Valor = cadena0;

                if (param2 == null)
                {
                    param2 = p2;
                    p2.IDParametro = id2;
                    configuracion.Add(p2);
                }

                param2.Valor = cadena1;

                if (param3 == null)
                {
                    param3 = p3;
                    p3.IDParametro = id3;
                    configuracion.Add(p3);
                }

                param3.Valor = cadena2;
                if (param4 == null)
                {
                    param4 = p4;
                    p4.IDParametro = id4;
                    configuracion.Add(p4);
                }
                param4.Valor = cadena3;

                if (param5 == null)
                {
                    param5 = p5;
                    p5.IDParametro = id5;
                    configuracion.Add(p5);
                }
                param5.Valor = cadena4;
                // Returns early so that the decimal merge below never reads these hexadecimal
                // texts.
                return;
            }

            //...obtenemos los valores...
            int parametro1 = 0;
            // Parameters already present are parsed as decimal integers; a value that is not
            // decimal makes int.Parse throw.
            int parametro2 = 0;
            int parametro3 = 0;
            int parametro4 = 0;
            int parametro5 = 0;

            if (param1 != null)
            {
                parametro1 = int.Parse(param1.Valor);
            }

            if (param2 != null)
            {
                parametro2 = int.Parse(param2.Valor);
            }

            if (param3 != null)
            {
                parametro3 = int.Parse(param3.Valor);
            }

            if (param4 != null)
            {
                parametro4 = int.Parse(param4.Valor);
            }

            if (param5 != null)
            {
                parametro5 = int.Parse(param5.Valor);
            }

            //...y añadimos el nuevo valor de configuración, completándolo con los valores anteriores.
            valor[0] = valor[0] + parametro1;
            // The merge adds the new value to the old one, which equals a bitwise union only while
            // each input's slot is still empty. For example, an old "19" (0x13 at input 0) plus
            // 0x130000 for input 2 gives 1245203.
            valor[1] = valor[1] + parametro2;
            valor[2] = valor[2] + parametro3;
            valor[3] = valor[3] + parametro4;
            valor[4] = valor[4] + parametro5;

            // Missing parameters are appended with their identifiers, and every parameter is then
            // written back as decimal text.
            if (param1 == null)
            {
                param1 = p1;
                p1.IDParametro = id1;
                configuracion.Add(p1);
            }

            param1.Valor = valor[0].ToString();

            if (param2 == null)
            {
                param2 = p2;
                p2.IDParametro = id2;
                configuracion.Add(p2);
            }

            param2.Valor = valor[1].ToString();

            if (param3 == null)
            {
                param3 = p3;
                p3.IDParametro = id3;
                configuracion.Add(p3);
            }

            param3.Valor = valor[2].ToString();

            if (param4 == null)
            {
                param4 = p4;
                p4.IDParametro = id4;
                configuracion.Add(p4);
            }

            param4.Valor = valor[3].ToString();

            if (param5 == null)
            {
                param5 = p5;
                p5.IDParametro = id5;
                configuracion.Add(p5);
            }

            param5.Valor = valor[4].ToString();
        }
    }
}
