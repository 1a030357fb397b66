/*
 * Holds the terminal requests as plain data classes deriving from Peticion, with no behaviour of
 * their own. Numbers keep fixed widths, byte, ushort and uint, so a wider value has to be cast
 * down and is then truncated. Constructors only copy their arguments into the properties; in
 * classes without one, every property starts at its default, so lists and byte arrays start null
 * until assigned.
 */
using System;
using System.Collections.Generic;

namespace Protocolo
{
    // Requests the server sends to a terminal (coded by Trama; each gets its Respuesta*).

    /// <summary>Why the terminal called: answered by RespuestaCausa.</summary>
    public class PeticionCausa : Peticion
    {
    }

    /// <summary>
    /// Declares no members; anything it carries comes from Peticion.
    /// </summary>
    public class PeticionNumEventos : Peticion
    {
    }

    /// <summary>Asks for Cantidad stored events from Primero on.</summary>
    public class PeticionDescargaEventos : Peticion
    {
        /// <summary>
        /// Both are bytes, so each is 0 to 255; a wider value cast down is truncated, for example
        /// (byte)300 gives 44.
        /// </summary>
        public byte Primero { get; set; }
        public byte Cantidad { get; set; }

        public PeticionDescargaEventos(byte primero, byte cantidad)
        {
            Primero = primero;
            Cantidad = cantidad;
        }
    }

    /// <summary>Deletes the stored events up to Hasta.</summary>
    public class PeticionBorrarEventos : Peticion
    {
        /// <summary>
        /// A byte, so the bound is 0 to 255, the same range as Primero in PeticionDescargaEventos.
        /// </summary>
        public byte Hasta { get; set; }

        public PeticionBorrarEventos(byte hasta)
        {
            Hasta = hasta;
        }
    }

    public class PeticionNumPruebas : Peticion
    {
    }

    /// <summary>
    /// Same two byte fields and constructor as PeticionDescargaEventos.
    /// </summary>
    public class PeticionDescargaPruebas : Peticion
    {
        public byte Primero { get; set; }
        public byte Cantidad { get; set; }

        public PeticionDescargaPruebas(byte primero, byte cantidad)
        {
            Primero = primero;
            Cantidad = cantidad;
        }
    }

    /// <summary>
    /// Unlike PeticionBorrarEventos it carries no bound, only its type.
    /// </summary>
    public class PeticionBorrarPruebas : Peticion
    {
    }

    public class PeticionHora : Peticion
    {
    }

    public class PeticionPonerEnHora : Peticion
    {
        /// <summary>
        /// Fecha keeps whatever Kind the caller's DateTime has; nothing here converts it to local
        /// or UTC.
        /// </summary>
        public DateTime Fecha { get; set; }

        public PeticionPonerEnHora(DateTime fecha)
        {
            Fecha = fecha;
        }
    }

    public class PeticionFinalizarLlamada : Peticion
    {
        public MotivoFinalizacion Motivo { get; set; }

        public PeticionFinalizarLlamada(MotivoFinalizacion motivo)
        {
            Motivo = motivo;
        }
    }

    public class PeticionControlAudio : Peticion
    {
        public ControlAudio Control { get; set; }
        public byte Canal { get; set; }

        public PeticionControlAudio(ControlAudio control, byte canal)
        {
            Control = control;
            Canal = canal;
        }
    }

    /// <summary>Asks for the terminal's data-flash geometry.</summary>
    public class PeticionDatosTerminal : Peticion
    {
    }

    /// <summary>A parameter and the value to write.</summary>
    public class Teleprogramacion
    {
        public ParametroTeleprog Parametro { get; set; }
        /// <summary>
        /// Valor is unsigned 32-bit, 0 to 4294967295.
        /// </summary>
        public uint Valor { get; set; }
    }

    public class TeleprogramacionTexto
    {
        public ParametroTeleprogTexto Parametro { get; set; }
        /// <summary>
        /// Valor is raw bytes, not a string, so the text's encoding is the filler's choice; it
        /// starts null.
        /// </summary>
        public byte[] Valor { get; set; }
    }

    /// <summary>A parameter whose value becomes (value AND ValorAnd) OR ValorOr.</summary>
    public class TeleprogramacionAndOr
    {
        public ParametroTeleprog Parametro { get; set; }
        /// <summary>
        /// Example: a current value 0x0F with ValorAnd 0x0C and ValorOr 0x01 becomes (0x0F AND
        /// 0x0C) OR 0x01 = 0x0D; ValorAnd 0xFFFFFFFF with ValorOr 0 leaves the value unchanged.
        /// </summary>
        public uint ValorAnd { get; set; }
        public uint ValorOr { get; set; }
    }

    /// <summary>A parameter of the extra table (by number).</summary>
    public class TeleprogramacionParamExtra
    {
        /// <summary>
        /// Parametro is a plain ushort number, 0 to 65535, rather than the ParametroTeleprog enum.
        /// </summary>
        public ushort Parametro { get; set; }
        public uint Valor { get; set; }
    }

    public class TeleprogramacionTextoExtra
    {
        /// <summary>
        /// Like TeleprogramacionTexto, but the parameter is a ushort number; Valor starts null.
        /// </summary>
        public ushort Parametro { get; set; }
        public byte[] Valor { get; set; }
    }

    public class PeticionTeleprogramar : Peticion
    {
        /// <summary>
        /// Teleprogramaciones starts null and must be assigned; one request can carry several
        /// parameters at once.
        /// </summary>
        public List<Teleprogramacion> Teleprogramaciones { get; set; }
    }

    public class PeticionTeleprogramarTexto : Peticion
    {
        /// <summary>
        /// Same as PeticionTeleprogramar, for text parameters whose values are byte arrays.
        /// </summary>
        public List<TeleprogramacionTexto> Teleprogramaciones { get; set; }
    }

    public class PeticionTeleprogramarAndOr : Peticion
    {
        /// <summary>
        /// Each entry carries its own AND and OR masks, so parameters in one request are changed
        /// independently.
        /// </summary>
        public List<TeleprogramacionAndOr> Teleprogramaciones { get; set; }
    }

    public class PeticionTeleprogramarExtra : Peticion
    {
        public List<TeleprogramacionParamExtra> Teleprogramaciones { get; set; }
    }

    public class PeticionTeleprogramarTextoExtra : Peticion
    {
        public List<TeleprogramacionTextoExtra> Teleprogramaciones { get; set; }
    }

    public class PeticionLeerTeleprog : Peticion
    {
        /// <summary>
        /// Parametros starts null and must be assigned; it names parameters without values.
        /// </summary>
        public List<ParametroTeleprog> Parametros { get; set; }
    }

    public class PeticionLeerTeleprogTexto : Peticion
    {
        public List<ParametroTeleprogTexto> Parametros { get; set; }
    }

    public class PeticionLeerTeleprogExtra : Peticion
    {
        /// <summary>
        /// Extra parameters are addressed by ushort number, as in TeleprogramacionParamExtra.
        /// </summary>
        public List<ushort> Parametros { get; set; }
    }

    public class PeticionLeerTeleprogTextoExtra : Peticion
    {
        public List<ushort> Parametros { get; set; }
    }

    /// <summary>A block of the terminal's firmware image at Direccion.</summary>
    public class PeticionEscribirFirmware : Peticion
    {
        /// <summary>
        /// Direccion is unsigned 32-bit; Datos is the caller's list itself, so changing that list
        /// after construction changes the request.
        /// </summary>
        public uint Direccion { get; set; }
        public List<byte> Datos { get; set; }
        public ushort Version { get; set; }

        public PeticionEscribirFirmware(uint direccion, List<byte> datos, ushort version)
        {
            Direccion = direccion;
            Datos = datos;
            Version = version;
        }
    }

    /// <summary>
    /// Takes no data block; Operacion and Tamanyo are all it carries beyond Peticion.
    /// </summary>
    public class PeticionOperacionFirmware : Peticion
    {
        public OperacionFirmware Operacion { get; set; }
        public uint Tamanyo { get; set; }

        public PeticionOperacionFirmware(OperacionFirmware operacion, uint tamanyo)
        {
            Operacion = operacion;
            Tamanyo = tamanyo;
        }
    }

    /// <summary>
    /// Same shape as PeticionEscribirFirmware: a uint address, the caller's byte list and a ushort
    /// version.
    /// </summary>
    public class PeticionEscribirOverlay : Peticion
    {
        public uint Direccion { get; set; }
        public List<byte> Datos { get; set; }
        public ushort Version { get; set; }

        public PeticionEscribirOverlay(uint direccion, List<byte> datos, ushort version)
        {
            Direccion = direccion;
            Datos = datos;
            Version = version;
        }
    }

    /// <summary>
    /// Pairs a uint Tamanyo with a 16-bit Crc and carries no data.
    /// </summary>
    public class PeticionVerificarOverlay : Peticion
    {
        public uint Tamanyo { get; set; }
        public ushort Crc { get; set; }

        public PeticionVerificarOverlay(uint tamanyo, ushort crc)
        {
            Tamanyo = tamanyo;
            Crc = crc;
        }
    }

    /// <summary>A block of data flash: erase page, offset in it, data, whether it is the last (1) and the CRC so far.</summary>
    public class PeticionEscribirDataflash : Peticion
    {
        public uint Pagina { get; set; }
        public uint Offset { get; set; }
        public List<byte> Datos { get; set; }
        /// <summary>
        /// Ultimo is a byte, not a bool, so values other than 0 and 1 can be stored.
        /// </summary>
        public byte Ultimo { get; set; }
        /// <summary>
        /// Crc is passed in by the caller as the summary describes; nothing here computes it.
        /// </summary>
        public ushort Crc { get; set; }

        public PeticionEscribirDataflash(uint pagina, uint offset, List<byte> datos, byte ultimo, ushort crc)
        {
            Pagina = pagina;
            Offset = offset;
            Datos = datos;
            Ultimo = ultimo;
            Crc = crc;
        }
    }

    /// <summary>A block of a peripheral's firmware (Updater 1) or of its updater (0).</summary>
    public class PeticionEscribirFirmwarePeriferico : Peticion
    {
        /// <summary>
        /// Updater is a byte, not an enum or bool.
        /// </summary>
        public byte Updater { get; set; }
        /// <summary>
        /// Posicion is unsigned 32-bit; as in the other block requests, Datos keeps the caller's
        /// list.
        /// </summary>
        public uint Posicion { get; set; }
        public List<byte> Datos { get; set; }

        public PeticionEscribirFirmwarePeriferico(byte updater, uint posicion, List<byte> datos)
        {
            Updater = updater;
            Posicion = posicion;
            Datos = datos;
        }
    }

    public class PeticionOperacionFirmwarePeriferico : Peticion
    {
        public OperacionFirmwarePeriferico Operacion { get; set; }
        public uint Tamanyo { get; set; }
        public uint Base { get; set; }
        public ushort Crc { get; set; }
        public byte Periferico { get; set; }
        public byte TipoDispositivo { get; set; }

        public PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico operacion, uint tamanyo, uint @base, ushort crc, byte periferico, byte tipoDispositivo)
        {
            Operacion = operacion;
            Tamanyo = tamanyo;
            Base = @base;
            Crc = crc;
            Periferico = periferico;
            TipoDispositivo = tipoDispositivo;
        }
    }

    public class PeticionEstadoUCRs : Peticion
    {
    }

    public class PeticionAccionAlarma : Peticion
    {
        public OperacionAlarma Operacion { get; set; }

        public PeticionAccionAlarma(OperacionAlarma operacion)
        {
            Operacion = operacion;
        }
    }

    /// <summary>
    /// Extends the shape of PeticionAccionAlarma with four uint parameters, all taken by the
    /// constructor.
    /// </summary>
    public class PeticionAccionAlarmaParams : Peticion
    {
        public OperacionAlarma Operacion { get; set; }
        public uint Param1 { get; set; }
        public uint Param2 { get; set; }
        public uint Param3 { get; set; }
        public uint Param4 { get; set; }

        public PeticionAccionAlarmaParams(OperacionAlarma operacion, uint param1, uint param2, uint param3, uint param4)
        {
            Operacion = operacion;
            Param1 = param1;
            Param2 = param2;
            Param3 = param3;
            Param4 = param4;
        }
    }

    /// <summary>The terminal waits Segundos for a card to code online.</summary>
    public class PeticionActivarCodificacionOnline : Peticion
    {
        /// <summary>
        /// A byte, so the wait is 0 to 255 seconds.
        /// </summary>
        public byte Segundos { get; set; }

        public PeticionActivarCodificacionOnline(byte segundos)
        {
            Segundos = segundos;
        }
    }

    public class PeticionConsultarDato : Peticion
    {
        /// <summary>
        /// No constructor sets Consulta, so it starts at the enum's default, the value 0.
        /// </summary>
        public ConsultaDato Consulta { get; set; }
    }

    public class PeticionAlarmaRemota : Peticion
    {
        public byte Numero { get; set; }
        /// <summary>
        /// Activar is a byte, not a bool.
        /// </summary>
        public byte Activar { get; set; }

        public PeticionAlarmaRemota(byte numero, byte activar)
        {
            Numero = numero;
            Activar = activar;
        }
    }

    public class PeticionActivarModoCodificar : Peticion
    {
    }

    public class PeticionFinalizarModoCodificar : Peticion
    {
    }

    public class PeticionReset : Peticion
    {
    }

    /// <summary>Result of a card query made from a keypad node (Nodo).</summary>
    public class NotificacionConsultaAccionTarjeta : Peticion
    {
        /// <summary>
        /// Same two byte fields and constructor as NotificarResultadoCodificacion.
        /// </summary>
        public byte Nodo { get; set; }
        public byte Resultado { get; set; }

        public NotificacionConsultaAccionTarjeta(byte nodo, byte resultado)
        {
            Nodo = nodo;
            Resultado = resultado;
        }
    }

    /// <summary>Result of a coding asked from a keypad node (Nodo).</summary>
    public class NotificarResultadoCodificacion : Peticion
    {
        public byte Nodo { get; set; }
        public byte Resultado { get; set; }

        public NotificarResultadoCodificacion(byte nodo, byte resultado)
        {
            Nodo = nodo;
            Resultado = resultado;
        }
    }

    /// <summary>A pending notice (Tipo 0) or task (1) shown on a keypad.</summary>
    public class CodificacionPendiente
    {
        public uint ID { get; set; }
        /// <summary>
        /// Tipo is a byte, so values other than 0 and 1 can be stored.
        /// </summary>
        public byte Tipo { get; set; }
        /// <summary>
        /// Nombre holds raw bytes and starts null.
        /// </summary>
        public byte[] Nombre { get; set; }
    }

    public class NotificacionPendientes : Peticion
    {
        public byte Nodo { get; set; }
        /// <summary>
        /// Pendientes is the caller's list itself, stored as given even when null.
        /// </summary>
        public List<CodificacionPendiente> Pendientes { get; set; }

        public NotificacionPendientes(byte nodo, List<CodificacionPendiente> pendientes)
        {
            Nodo = nodo;
            Pendientes = pendientes;
        }
    }

    // Requests a terminal sends to the server (answered by the line's OnComandoRecibido).

    public class NotificacionEvento : Peticion
    {
        /// <summary>
        /// The property has the same name as its type Origen, which C# allows.
        /// </summary>
        public Origen Origen { get; set; }
        /// <summary>
        /// DatosEvento stays raw bytes here and starts null.
        /// </summary>
        public byte[] DatosEvento { get; set; }
    }

    /// <summary>A peripheral ended its firmware update; Resultado 1 is correct.</summary>
    public class NotificacionFinTeleprogPeriferico : Peticion
    {
        public byte Periferico { get; set; }
        public byte Resultado { get; set; }
    }

    /// <summary>Who is this PIN, or (PIN 0xFFFF) this tag (five bytes)?</summary>
    public class PeticionConsultaPinTarjeta : Peticion
    {
        public byte Nodo { get; set; }
        public ushort PIN { get; set; }
        /// <summary>
        /// Any array length is accepted; the five-byte size is not checked here, and Tag starts
        /// null.
        /// </summary>
        public byte[] Tag { get; set; }
    }

    /// <summary>The coding codes (Tipo 0 alarms, else tasks) that begin with PrimerDigito.</summary>
    public class PeticionConsultaCodigosCodificacion : Peticion
    {
        public byte Nodo { get; set; }
        /// <summary>
        /// Tipo is a byte, so values beyond 0 and 1 can be stored.
        /// </summary>
        public byte Tipo { get; set; }
        public byte PrimerDigito { get; set; }
    }

    /// <summary>Codes notice ID (0 none) with Codigo for bed Cama, by PIN (UsarPin 1) or tag.</summary>
    public class PeticionEjecutarCodificacion : Peticion
    {
        public byte Nodo { get; set; }
        public byte Tipo { get; set; }
        public byte Cama { get; set; }
        public byte Codigo { get; set; }
        public uint ID { get; set; }
        /// <summary>
        /// Pin and Tag are both present whatever UsarPin says.
        /// </summary>
        public byte UsarPin { get; set; }
        public ushort Pin { get; set; }
        /// <summary>
        /// Tag starts null and any length is accepted.
        /// </summary>
        public byte[] Tag { get; set; }
    }

    /// <summary>Pending actions of the terminal's room (DeHabitacion 1) or of a person (PIN or tag).</summary>
    public class PeticionConsultaPendientes : Peticion
    {
        public byte Nodo { get; set; }
        /// <summary>
        /// DeHabitacion is a byte, not a bool; PIN and Tag are present either way.
        /// </summary>
        public byte DeHabitacion { get; set; }
        public ushort PIN { get; set; }
        /// <summary>
        /// Tag starts null and its length is not checked here.
        /// </summary>
        public byte[] Tag { get; set; }
    }
}
