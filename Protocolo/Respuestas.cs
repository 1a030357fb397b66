/*
 * Reply messages of the line protocol, as property bags with no behaviour of their own. Trama
 * gives each one its message code by its place in Trama's type table, and writes and reads its
 * public read-write properties in declaration order. Adding, removing, reordering or retyping a
 * property therefore changes that message's bytes on the line. Classes with no properties travel
 * as code and checksum only. FlagsRespuesta lets one int field be tested with several flag enums.
 * The replies at the end take their fields through constructors when built, but through property
 * setters when decoded.
 */
using System;
using System.Collections.Generic;

namespace Protocolo
{
    /// <summary>
    /// The flag word of a terminal's cause reply. Its bits are read under the names of several flag sets
    /// (FlagsCausa, FlagsEvento, FlagsMotivoFinalizacion), so it takes any of them: (flags &amp; X) != 0.
    /// </summary>
    public struct FlagsRespuesta : IEquatable<FlagsRespuesta>
    {
        /// <summary>
        /// Get-only, so Trama's field scan skips it; Trama writes a FlagsRespuesta as this value in
        /// four big-endian bytes through a case of its own.
        /// </summary>
        public int Valor { get; }

        public FlagsRespuesta(int valor)
        {
            Valor = valor;
        }

        public static implicit operator FlagsRespuesta(int v) => new FlagsRespuesta(v);
        public static implicit operator FlagsRespuesta(FlagsCausa v) => new FlagsRespuesta((int)v);
        public static implicit operator FlagsRespuesta(FlagsEvento v) => new FlagsRespuesta((int)v);
        public static implicit operator FlagsRespuesta(FlagsMotivoFinalizacion v) => new FlagsRespuesta((int)v);
        /// <summary>
        /// With the int and enum conversions above, (flags &amp; FlagsEvento.X) != 0 compiles: both
        /// operands become FlagsRespuesta, &amp; combines their Valor, and the literal 0 converts
        /// to a FlagsRespuesta with Valor 0 for the != below.
        /// </summary>
        public static FlagsRespuesta operator &(FlagsRespuesta a, FlagsRespuesta b) => new FlagsRespuesta(a.Valor & b.Valor);
        public static FlagsRespuesta operator |(FlagsRespuesta a, FlagsRespuesta b) => new FlagsRespuesta(a.Valor | b.Valor);
        /// <summary>
        /// Compares Valor alone, so values built from different flag enums with the same bits are
        /// equal; GetHashCode returning Valor keeps hashing consistent with this.
        /// </summary>
        public static bool operator ==(FlagsRespuesta a, FlagsRespuesta b) => a.Valor == b.Valor;
        public static bool operator !=(FlagsRespuesta a, FlagsRespuesta b) => a.Valor != b.Valor;
        public bool Equals(FlagsRespuesta other) => Valor == other.Valor;
        public override bool Equals(object obj) => obj is FlagsRespuesta f && Equals(f);
        public override int GetHashCode() => Valor;
        /// <summary>
        /// Hexadecimal with no prefix or padding: Valor 0x105 gives "105", and 0 gives "0".
        /// </summary>
        public override string ToString() => Valor.ToString("X");
    }

    /// <summary>Who the terminal is, why it called (Flags) and the events it holds for the call.</summary>
    public class RespuestaCausa : Respuesta
    {
        public uint IDTerminal { get; set; }
        public uint NumSerie { get; set; }
        /// <summary>Major version in the high byte, minor in the low one.</summary>
        public ushort VersionTerminal { get; set; }
        public ushort ModeloTerminal { get; set; }
        /// <summary>
        /// Travels as seven bytes with no milliseconds; when the decoded fields don't form a valid
        /// date, Trama gives DateTime.MinValue instead of failing the frame.
        /// </summary>
        public DateTime FechaTerminal { get; set; }
        public FlagsRespuesta Flags { get; set; }
        /// <summary>
        /// A one-byte count goes first, so at most 255 events. A null list is encoded as count 0
        /// and decodes as an empty list, never null.
        /// </summary>
        public List<Evento> Eventos { get; set; }
    }

    public class RespuestaNumEventos : Respuesta
    {
        /// <summary>
        /// One byte, 0 to 255.
        /// </summary>
        public byte NumEventos { get; set; }
    }

    public class RespuestaDescargaEventos : Respuesta
    {
        public List<Evento> Eventos { get; set; }
    }

    /// <summary>
    /// No fields: the frame holds only the message code and the checksum.
    /// </summary>
    public class RespuestaBorrarEventos : Respuesta
    {
    }

    public class RespuestaNumPruebas : Respuesta
    {
        public byte NumPruebas { get; set; }
    }

    public class RespuestaDescargaPruebas : Respuesta
    {
        public List<Evento> Pruebas { get; set; }
    }

    public class RespuestaBorrarPruebas : Respuesta
    {
    }

    public class RespuestaHora : Respuesta
    {
        public DateTime Hora { get; set; }
    }

    public class RespuestaPonerEnHora : Respuesta
    {
    }

    public class RespuestaFinalizarLlamada : Respuesta
    {
    }

    public class RespuestaControlAudio : Respuesta
    {
    }

    public class RespuestaDatosTerminal : Respuesta
    {
        /// <summary>
        /// Each of these three is two big-endian bytes, 0 to 65535, sent in this order.
        /// </summary>
        public ushort DFPaginas { get; set; }
        public ushort DFPageSize { get; set; }
        public ushort DFEraseSize { get; set; }
    }

    /// <summary>Result of writing one parameter.</summary>
    public class ResultadoTeleprogramacion
    {
        public ushort Parametro { get; set; }
        /// <summary>
        /// Written as its enum's underlying integer type; any number read back becomes an enum
        /// value, whether or not a member is named for it.
        /// </summary>
        public ResultadoTeleprogramacionVal Resultado { get; set; }
    }

    /// <summary>A parameter read back: its number, whether it exists, and its value.</summary>
    public class ParametroLeido<TParametro, TValor>
    {
        /// <summary>
        /// In the replies below TParametro is an enum or ushort and TValor a uint or byte[]. Trama
        /// writes each item as Parametro, Resultado, Valor, and a byte[] value carries a one-byte
        /// length, so it holds at most 255 bytes.
        /// </summary>
        public TParametro Parametro { get; set; }
        public ResultadoTeleprogramacionVal Resultado { get; set; }
        public TValor Valor { get; set; }
    }

    public class RespuestaTeleprogramar : Respuesta
    {
        /// <summary>
        /// At most 255 items, each written as Parametro then Resultado.
        /// </summary>
        public List<ResultadoTeleprogramacion> Resultado { get; set; }
    }

    public class RespuestaTeleprogramarTexto : Respuesta
    {
        public List<ResultadoTeleprogramacion> Resultado { get; set; }
    }

    public class RespuestaTeleprogramarAndOr : Respuesta
    {
        public List<ResultadoTeleprogramacion> Resultado { get; set; }
    }

    public class RespuestaTeleprogramarExtra : Respuesta
    {
        public List<ResultadoTeleprogramacion> Resultado { get; set; }
    }

    public class RespuestaTeleprogramarTextoExtra : Respuesta
    {
        public List<ResultadoTeleprogramacion> Resultado { get; set; }
    }

    public class RespuestaLeerTeleprog : Respuesta
    {
        public List<ParametroLeido<ParametroTeleprog, uint>> Parametros { get; set; }
    }

    public class RespuestaLeerTeleprogTexto : Respuesta
    {
        public List<ParametroLeido<ParametroTeleprogTexto, byte[]>> Parametros { get; set; }
    }

    public class RespuestaLeerTeleprogExtra : Respuesta
    {
        public List<ParametroLeido<ushort, uint>> Parametros { get; set; }
    }

    public class RespuestaLeerTeleprogTextoExtra : Respuesta
    {
        public List<ParametroLeido<ushort, byte[]>> Parametros { get; set; }
    }

    /// <summary>Reply to a firmware, overlay or data-flash step: Correcto 1 when done.</summary>
    public abstract class RespuestaCorrecto : Respuesta
    {
        public byte Correcto { get; set; }
    }

    public class RespuestaEscribirFirmware : RespuestaCorrecto
    {
    }

    public class RespuestaOperacionFirmware : RespuestaCorrecto
    {
    }

    public class RespuestaEscribirOverlay : RespuestaCorrecto
    {
    }

    public class RespuestaVerificarOverlay : RespuestaCorrecto
    {
    }

    public class RespuestaEscribirDataflash : RespuestaCorrecto
    {
    }

    public class RespuestaEscribirFirmwarePeriferico : RespuestaCorrecto
    {
    }

    /// <summary>Result of a peripheral firmware operation, with the peripherals the terminal has.</summary>
    public class RespuestaOperacionFirmwarePeriferico : RespuestaCorrecto
    {
        /// <summary>
        /// At most 255 entries, written as a count and then each TipoPeriferico at the size of its
        /// underlying type.
        /// </summary>
        public List<TipoPeriferico> TiposPerifericos { get; set; }
    }

    public class RespuestaEstadoUCRs : Respuesta
    {
        public List<TipoUCR> UCRs { get; set; }
    }

    public class RespuestaAccionAlarma : Respuesta
    {
    }

    public class RespuestaAccionAlarmaParams : Respuesta
    {
    }

    public class RespuestaActivarCodificacionOnline : Respuesta
    {
    }

    public class RespuestaConsultarDato : RespuestaCorrecto
    {
        /// <summary>
        /// Four bytes big-endian; a negative value goes as its two's-complement bit pattern and
        /// comes back with its sign.
        /// </summary>
        public int Resultado { get; set; }
    }

    public class RespuestaAlarmaRemota : Respuesta
    {
    }

    public class RespuestaActivarModoCodificar : Respuesta
    {
    }

    public class RespuestaFinalizarModoCodificar : Respuesta
    {
    }

    /// <summary>What the server answers to a request it does not know.</summary>
    public class RespuestaDesconocida : Respuesta
    {
    }

    // Replies the server gives to a terminal's requests.

    public class RespuestaNotificacion : Respuesta
    {
    }

    public class RespuestaFinTeleprogPeriferico : Respuesta
    {
    }

    /// <summary>Resultado 1 and the person's name, or 0 when nobody has that PIN or tag.</summary>
    public class RespuestaConsultaPinTarjeta : Respuesta
    {
        public byte Nodo { get; set; }
        public byte Resultado { get; set; }
        public byte[] Nombre { get; set; }

        /// <summary>
        /// Trama decodes without calling any constructor and sets the three properties through
        /// their setters, in the order Nodo, Resultado, Nombre. A Nombre longer than 255 bytes
        /// makes Codificar throw, and a null one goes as length 0.
        /// </summary>
        public RespuestaConsultaPinTarjeta(byte nodo, byte resultado, byte[] nombre)
        {
            Nodo = nodo;
            Resultado = resultado;
            Nombre = nombre;
        }
    }

    /// <summary>A coding code and its name.</summary>
    public class CodigoCodificacion
    {
        public byte Codigo { get; set; }
        /// <summary>
        /// Raw bytes behind a one-byte length, not text passed through the 1252 code page that
        /// string properties get.
        /// </summary>
        public byte[] Nombre { get; set; }
    }

    public class RespuestaConsultaCodigosCodificacion : Respuesta
    {
        public byte Nodo { get; set; }
        public List<CodigoCodificacion> Codigos { get; set; }

        /// <summary>
        /// Keeps the caller's list as given; it is walked only when Codificar runs, and more than
        /// 255 entries then throws.
        /// </summary>
        public RespuestaConsultaCodigosCodificacion(byte nodo, List<CodigoCodificacion> codigos)
        {
            Nodo = nodo;
            Codigos = codigos;
        }
    }

    public class RespuestaEjecutarCodificacion : Respuesta
    {
        public byte Nodo { get; set; }
        public byte Resultado { get; set; }

        public RespuestaEjecutarCodificacion(byte nodo, byte resultado)
        {
            Nodo = nodo;
            Resultado = resultado;
        }
    }

    /// <summary>0 the query went out (the list follows in NotificacionPendientes), 1 unknown person, 2 no room.</summary>
    public class RespuestaConsultaPendientes : Respuesta
    {
        public byte Nodo { get; set; }
        public byte Resultado { get; set; }

        public RespuestaConsultaPendientes(byte nodo, byte resultado)
        {
            Nodo = nodo;
            Resultado = resultado;
        }
    }
}
