/*
 * Describes, as plain settable classes with no logic, the configuration of access-control hubs and
 * of the readers, doors, keypads and antennas on their buses. LectorMatrix holds the output
 * settings shared by every reader. ConcentradorMatrix extends it with network settings, so the
 * NX0410 and NX0346 hubs carry reader outputs as well as addresses. Every class derives from
 * ConfiguracionRecursoXML, whose constants give the resource type IDs.
 */
using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    // Configurations of the access-control hubs (NX0410, NX0346) and of what hangs from them, as part 031 reads them.

    /// <summary>A door: the relay output that opens it (module serial, output, pulses) and its door sensor alarms.</summary>
    public class PuntoAcceso : ConfiguracionRecursoXML
    {
        /// <summary>
        /// ACTIVADO_POR_APERTURA is an alias of Abierto, and both are 0; Cerrado is 1.
        /// </summary>
        public enum TEstadoEntrada { Abierto, Cerrado, ACTIVADO_POR_APERTURA = Abierto }

        /// <summary>
        /// NumeroCiclos repeats the ON/OFF pulse that opens the door. A null here means unset,
        /// which is distinct from 0.
        /// </summary>
        public string NSerieModuloES { get; set; }
        public int? SalidaModuloES { get; set; }
        public int? NumeroCiclos { get; set; }
        public double? DuracionPulsoON { get; set; }
        public double? DuracionPulsoOFF { get; set; }
        public int? CalendarioApertura { get; set; }
        /// <summary>
        /// Names which module input watches the door and which state counts as rest.
        /// </summary>
        public string NSerieSensor { get; set; }
        public int? EntradaSensor { get; set; }
        public TEstadoEntrada EstadoReposoSensor { get; set; }
        /// <summary>
        /// The flags, delays and message IDs come in pairs: one set for a door left open and one
        /// for a forced opening.
        /// </summary>
        public bool? GenerarAlarmaPuertaAbierta { get; set; }
        public bool? GenerarAlarmaAperturaForzada { get; set; }
        public bool? GenerarLlamadaPuertaAbierta { get; set; }
        public bool? GenerarLlamadaAperturaForzada { get; set; }
        public int? NumeroSegundosPuertaAbierta { get; set; }
        public int? NumeroSegundosAperturaForzada { get; set; }
        public int? MensajePuertaAbierta { get; set; }
        public int? MensajeAperturaForzada { get; set; }
    }

    /// <summary>A hub keypad: PIN access, card-holder access and dialling (direct start, ten speed dials).</summary>
    public class Teclado : ConfiguracionRecursoXML
    {
        /// <summary>
        /// The values 1, 2 and 4 are separate bits, so the three functions can be combined in one
        /// number, with 7 meaning all of them. They are listed in the same order as the bool
        /// properties below.
        /// </summary>
        public const int T_TECLADO_FUNCIONABILIDAD_ACCESOS_PIN = 1;
        public const int T_TECLADO_FUNCIONABILIDAD_ACCESOS_TARJETERO = 2;
        public const int T_TECLADO_FUNCIONABILIDAD_MARCACION = 4;

        public bool FuncionalidadAccesosPIN { get; set; }
        public bool FuncionalidadAccesosTarjetero { get; set; }
        public bool FuncionalidadMarcacion { get; set; }
        public int? DispositivoAsociado { get; set; }
        public int? PuntoAcceso { get; set; }
        public bool InvertirTeclaAceptar { get; set; }
        /// <summary>
        /// Held as text, so leading zeros and symbols in the numbers stay as typed.
        /// </summary>
        public string InicioMarcacionDirecta { get; set; }
        public string MarcacionAbreviada0 { get; set; }
        public string MarcacionAbreviada1 { get; set; }
        public string MarcacionAbreviada2 { get; set; }
        public string MarcacionAbreviada3 { get; set; }
        public string MarcacionAbreviada4 { get; set; }
        public string MarcacionAbreviada5 { get; set; }
        public string MarcacionAbreviada6 { get; set; }
        public string MarcacionAbreviada7 { get; set; }
        public string MarcacionAbreviada8 { get; set; }
        public string MarcacionAbreviada9 { get; set; }
    }

    /// <summary>Network settings of a hub and whether its communications (COM) and tables are configured.</summary>
    public abstract class ConcentradorMatrix : LectorMatrix
    {
        /// <summary>
        /// Configurado and ConfiguradoCOM are nullable, so null is a third state, distinct from
        /// false.
        /// </summary>
        public string DireccionMAC { get; set; }
        public string DireccionIP { get; set; }
        public string MascaraRed { get; set; }
        public string Gateway { get; set; }
        public bool? Configurado { get; set; }
        public bool? ConfiguradoCOM { get; set; }
    }

    /// <summary>NX0410 hub (resource type -20).</summary>
    public class NX0410 : ConcentradorMatrix
    {
        /// <summary>
        /// By position, M_Bus is 0, RBUS is 1 and RS485 is 2.
        /// </summary>
        public enum TTipoDeBus { M_Bus, RBUS, RS485 }

        /// <summary>An input of a bus module (Origen, Entrada) that drives an output (Destino, Salida) for a time.</summary>
        public class Accion
        {
            /// <summary>
            /// TiempoAbierto and TiempoCerrado form one cycle, repeated NumCiclos times. They are
            /// plain ints with no range check.
            /// </summary>
            public string Origen { get; set; }
            public int Entrada { get; set; }
            public string Destino { get; set; }
            public int Salida { get; set; }
            public int TiempoAbierto { get; set; }
            public int TiempoCerrado { get; set; }
            public int NumCiclos { get; set; }
        }

        public string VersionFW { get; set; }
        /// <summary>
        /// TipoDeBus and the four numbered bus settings are independent. A new hub starts with
        /// M_Bus in all five, because that is the enum default.
        /// </summary>
        public TTipoDeBus TipoDeBus { get; set; }
        public TTipoDeBus TipoDeBus1 { get; set; }
        public TTipoDeBus TipoDeBus2 { get; set; }
        public TTipoDeBus TipoDeBus3 { get; set; }
        public TTipoDeBus TipoDeBus4 { get; set; }
        /// <summary>
        /// Starts empty rather than null, so callers can add rules directly; the setter can still
        /// replace the list, including with null.
        /// </summary>
        public List<Accion> Acciones { get; set; } = new List<Accion>();
    }

    /// <summary>NX0346 controller (resource type -49): its own readers, the outputs that its cards and calls open, its phone settings.</summary>
    public class NX0346 : ConcentradorMatrix
    {
        /// <summary>
        /// Same members as NX0120_En_NX0410.AccionTarjeta, but a separate type. Moving a value
        /// between them needs a cast that relies on both lists keeping the same order.
        /// </summary>
        public enum AccionTarjeta { Acceso, Acceso_y_ajustar_calendario, Solo_guardar_movimiento, APERTURA_AUTORIZADA_PUNTO_ACCESO, APERTURA_AUTORIZADA_CODIGO_PIN, USO_LECTOR_ACTIVOS }

        /// <summary>
        /// The NX0410 bus rule, plus an optional access point and a nullable flag that says whether
        /// to use it.
        /// </summary>
        public class TipoAccion : NX0410.Accion
        {
            public bool? UsarPuntoAcceso { get; set; }
            public int? PuntoAcceso { get; set; }
        }

        /// <summary>
        /// This Accion is the card action enum, not the NX0410 rule class of the same name; the
        /// rules are held in Acciones.
        /// </summary>
        public AccionTarjeta Accion { get; set; }
        public List<TipoAccion> Acciones { get; set; } = new List<TipoAccion>();
        public bool? UsarPuntoAcceso { get; set; }
        /// <summary>
        /// Opening by phone call, with separate day and night numbers. HoraInicioDia and
        /// HoraInicioNoche are plain ints with no range check.
        /// </summary>
        public bool AperturaPorLlamada { get; set; }
        public bool UsarPuntoAccesoLlamada { get; set; }
        public bool UsarPuntoAccesoPrincipal { get; set; }
        public bool? UsarPuntoAccesoSecundario { get; set; }
        public string TelefonoDia { get; set; }
        public string TelefonoNoche { get; set; }
        public int HoraInicioDia { get; set; }
        public int HoraInicioNoche { get; set; }
        /// <summary>
        /// The main and secondary opening codes are held as text.
        /// </summary>
        public string CodigoAperturaPrincipal { get; set; }
        public string CodigoAperturaSecundario { get; set; }
    }

    /// <summary>A reader on a hub's bus and the output it opens.</summary>
    public class LectorMatrix : ConfiguracionRecursoXML
    {
        /// <summary>
        /// Five parallel groups of opening settings follow: the unsuffixed one, then Principal,
        /// Secundario, Llamada and UCR. Each has an access point, module serial, output, pulse
        /// count, ON and OFF durations, a calendar and an internal-relay flag. Adding a setting to
        /// one group means adding it to all of them to keep them parallel.
        /// </summary>
        public int? PuntoAcceso { get; set; }
        public string NSerieModuloES { get; set; }
        /// <summary>
        /// The output enum is declared in the Lector_RFID_NX0125 subclass, yet every reader and hub
        /// uses it through this base class. Reordering it changes the number behind each output.
        /// </summary>
        public Lector_RFID_NX0125.SalidaModulo? SalidaModuloCA { get; set; }
        public int? NumeroPulsos { get; set; }
        public double? DuracionPulsoON { get; set; }
        public double? DuracionPulsoOFF { get; set; }
        public int? CalendarioApertura { get; set; }
        public bool ActivarReleInterno { get; set; }
        public bool InvertirPolaridadSalida { get; set; }
        /// <summary>
        /// The incidence output has its own module serial, so it can sit on a different module from
        /// the opening output.
        /// </summary>
        public string NSerieModuloESIncidencia { get; set; }
        public Lector_RFID_NX0125.SalidaModulo? SalidaIncidencia { get; set; }
        /// <summary>
        /// A plain int, 0 by default, with no unit stated.
        /// </summary>
        public int MinTiempoEntreLecturas { get; set; }
        public int? PuntoAccesoPrincipal { get; set; }
        public string NSerieModuloESPrincipal { get; set; }
        public Lector_RFID_NX0125.SalidaModulo? SalidaModuloCAPrincipal { get; set; }
        public int? NumeroPulsosPrincipal { get; set; }
        public double? DuracionPulsoONPrincipal { get; set; }
        public double? DuracionPulsoOFFPrincipal { get; set; }
        public int? CalendarioAperturaPrincipal { get; set; }
        public bool ActivarReleInternoPrincipal { get; set; }
        public int? PuntoAccesoSecundario { get; set; }
        public string NSerieModuloESSecundario { get; set; }
        public Lector_RFID_NX0125.SalidaModulo? SalidaModuloCASecundario { get; set; }
        public int? NumeroPulsosSecundario { get; set; }
        public double? DuracionPulsoONSecundario { get; set; }
        public double? DuracionPulsoOFFSecundario { get; set; }
        public int? CalendarioAperturaSecundario { get; set; }
        public bool ActivarReleInternoSecundario { get; set; }
        public int? PuntoAccesoLlamada { get; set; }
        public string NSerieModuloESLlamada { get; set; }
        public Lector_RFID_NX0125.SalidaModulo? SalidaModuloCALlamada { get; set; }
        public int? NumeroPulsosLlamada { get; set; }
        public double? DuracionPulsoONLlamada { get; set; }
        public double? DuracionPulsoOFFLlamada { get; set; }
        public int? CalendarioAperturaLlamada { get; set; }
        public bool ActivarReleInternoLlamada { get; set; }
        public int? PuntoAccesoUCR { get; set; }
        public string NSerieModuloESUCR { get; set; }
        public Lector_RFID_NX0125.SalidaModulo? SalidaModuloCAUCR { get; set; }
        public int? NumeroPulsosUCR { get; set; }
        public double? DuracionPulsoONUCR { get; set; }
        public double? DuracionPulsoOFFUCR { get; set; }
        public int? CalendarioAperturaUCR { get; set; }
        public bool ActivarReleInternoUCR { get; set; }
    }

    /// <summary>NX0125 RFID access reader (resource type -17).</summary>
    public partial class Lector_RFID_NX0125 : LectorMatrix
    {
        /// <summary>
        /// By position, card actions run from no action (0) to add-and-save access control (3).
        /// </summary>
        public enum AccionTarjeta { NoSeRealizanAccionesConTarjetas, ControlAccesosPendientesProsec, Añadir, AñadirGuardarControlAccesos }

        /// <summary>
        /// RELE_CA to RELE_CD are 0 to 3, and K1 to K4 are 4 to 7.
        /// </summary>
        public enum SalidaModulo { RELE_CA, RELE_CB, RELE_CC, RELE_CD, K1, K2, K3, K4 }

        public AccionTarjeta Accion { get; set; }
        /// <summary>
        /// Names one output by number and module serial, separately from the inherited output
        /// groups, with a single nullable pulse length.
        /// </summary>
        public int SalidaControlAccesos { get; set; }
        public string NumeroSerieSalida { get; set; }
        public double? DuracionPulso { get; set; }
    }

    /// <summary>NX0126 RFID access reader with hand detection (resource type -23).</summary>
    public class Lector_RFID_NX0126 : Lector_RFID_NX0125
    {
    }

    /// <summary>NX0120 reader on an NX0410 hub: what its cards do.</summary>
    public class NX0120_En_NX0410 : LectorMatrix
    {
        public enum AccionTarjeta { Acceso, Acceso_y_ajustar_calendario, Solo_guardar_movimiento, APERTURA_AUTORIZADA_PUNTO_ACCESO, APERTURA_AUTORIZADA_CODIGO_PIN, USO_LECTOR_ACTIVOS }

        public AccionTarjeta Accion { get; set; }
        /// <summary>A special reader: visitors leave their card there.</summary>
        public bool EsLectorEspecial { get; set; }
        /// <summary>Incidence type (PREA_TipoIncidencia) of a presence reader's clock-ins.</summary>
        public int? AccionPresencia { get; set; }
        /// <summary>
        /// These flags pair by name with the inherited output groups. Three are plain bools that
        /// default to false; UsarPuntoAcceso and UsarPuntoAccesoSecundario are nullable.
        /// </summary>
        public bool? UsarPuntoAcceso { get; set; }
        public bool UsarPuntoAccesoPrincipal { get; set; }
        public bool? UsarPuntoAccesoSecundario { get; set; }
        public bool UsarPuntoAccesoLlamada { get; set; }
        public bool UsarPuntoAccesoUCR { get; set; }
        public bool AperturaPorLlamada { get; set; }
    }

    /// <summary>
    /// These four subclasses add nothing. The configuration carries the reader model only as its
    /// type, with identical settings.
    /// </summary>
    public class NX0125_En_NX0410 : NX0120_En_NX0410 { }

    public class NX0126_En_NX0410 : NX0120_En_NX0410 { }

    public class NX0010_En_NX0410 : NX0120_En_NX0410 { }

    public class NX0340_En_NX0410 : NX0120_En_NX0410 { }

    /// <summary>UHF antenna (asset reader).</summary>
    public class AntenaMatrix : LectorMatrix
    {
        /// <summary>
        /// Lectura_tarjetas is 0, the default, so a new antenna reads cards unless it is set to
        /// ACTIVOS.
        /// </summary>
        public enum FuncionalidadAntena { Lectura_tarjetas, ACTIVOS }

        /// <summary>
        /// LectorMatrix has no address field, so antennas keep their own IP here.
        /// </summary>
        public string DireccionIP { get; set; }
        public FuncionalidadAntena Funcionalidad { get; set; }
        public bool UsarPuntoAcceso { get; set; }
    }

    /// <summary>
    /// Adds no settings; only the type marks an RCRD antenna.
    /// </summary>
    public class AntenaRCRD : AntenaMatrix { }

    public class Antena_UDL500 : AntenaMatrix
    {
        /// <summary>
        /// UDL500RC (0) is the default model.
        /// </summary>
        public enum TModelo { UDL500RC, UDL500USB, Larga }

        public TModelo Modelo { get; set; }
    }

    /// <summary>NX0361 turnstile/barrier controller: two ways and its timings.</summary>
    public class NX0361 : LectorMatrix
    {
        /// <summary>
        /// TOTAL (0) is the default opening mode.
        /// </summary>
        public enum ModoApertura { TOTAL, Control_de_vida_util }

        public ModoApertura TipoApertura { get; set; }
        public bool? UsarPuntoAcceso { get; set; }
        public bool? UsarPuntoAccesoSecundario { get; set; }
        /// <summary>
        /// All five timings start at 0. Nothing here checks how they relate, for instance that
        /// SegundosMinimo stays below SegundosMaximo.
        /// </summary>
        public int SegundosComprobacion { get; set; }
        public int SegundosEntreApertura { get; set; }
        public int SegundosMaximo { get; set; }
        public int SegundosMinimo { get; set; }
        public int SegundosPulsacion { get; set; }
    }

    /// <summary>Base of the hub configurations; its constants are the resource type IDs of the hubs and their readers (REC_TipoRecursos).</summary>
    public class ConfiguracionRecursoXML : PGObjetoSerializableXML
    {
        /// <summary>
        /// Each model has its own negative ID, and all of them are distinct. These are compile-time
        /// constants, so if one changes, other assemblies keep the old value until they are
        /// rebuilt.
        /// </summary>
        public const int TIPO_RECURSO_NX0346 = -49;
        public const int TIPO_RECURSO_NX0125 = -17;
        public const int TIPO_RECURSO_NX0126 = -23;
        public const int TIPO_RECURSO_NX0120 = -120;
        public const int TIPO_RECURSO_NX0340 = -46;
        public const int TIPO_RECURSO_NX0131 = -47;
        public const int TIPO_RECURSO_NX0361 = -48;
        public const int TIPO_RECURSO_UDL500 = -50;
        public const int TIPO_RECURSO_ANTENA_RCRD = -51;
        public const int TIPO_RECURSO_TECLADO = -52;
    }
}

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>NX0015 IP terminal (resource type -44): its network settings.</summary>
    public partial class NX0015 : ConfiguracionRecursoXML
    {
        /// <summary>
        /// NX0015 uses shorter names than the hubs' DireccionMAC and DireccionIP, so code that
        /// copies settings between them must map each name.
        /// </summary>
        public string Mac { get; set; }
        public string IP { get; set; }
        public string Mascara { get; set; }
        public string Gateway { get; set; }
        public string VersionFW { get; set; }
    }

    /// <summary>IP terminal of the -500/-516 types: its network settings.</summary>
    public partial class NewTerminalIP : ConfiguracionRecursoXML
    {
        /// <summary>
        /// Declared partial. The red button texts, the parameter lists and their merge into a
        /// terminal configuration are added in the other NewTerminalIP declaration.
        /// </summary>
        public string DireccionMAC { get; set; }
        public string DireccionIP { get; set; }
        public string MascaraIP { get; set; }
        public string Gateway { get; set; }
    }
}
