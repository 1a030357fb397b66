/*
 * Turns message objects into line frames, and frame bodies back into objects, by reflection over
 * the message classes rather than by code per message. Codificar takes the code from the type's
 * place in Tipos, lets Escribir walk the fields, appends the XOR checksum and wraps the result.
 * Decodificar expects STX, ETX and any escaping already removed, checks checksum and code, and
 * rebuilds the object through Leer. Escribir and Leer mirror each other case by case and both take
 * field order from Campos, so a change to one needs the same change to the other. Inserting or
 * moving a Tipos entry renumbers every later message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Protocolo
{
    /// <summary>
    /// Codes a request or reply to the bytes of one frame and back. A frame is STX, the message code (its place in
    /// <see cref="Tipos"/>), the fields, a checksum (XOR of code and fields) and ETX. Fields are the message's
    /// public read-write properties in declaration order, big-endian: integers and enums at their size (enums as
    /// their underlying type), bool one byte, DateTime seven bytes (year as two, month, day, hour, minute, second),
    /// byte[] and strings (code page 1252) a one-byte length and the bytes, lists a one-byte count and the items,
    /// nested classes their own fields. When the frame is escaped (FSK), STX, ETX and DLE inside it go as DLE and the
    /// byte XOR 0x20.
    /// </summary>
    public static class Trama
    {
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        /// <summary>
        /// DLE is escaped too, because a bare DLE in the data would read as the start of an escape.
        /// </summary>
        public const byte DLE = 0x10;

        /// <summary>Every message that crosses the line; the index is the message code.</summary>
        private static readonly Type[] Tipos =
        {
            null,
            typeof(PeticionCausa), typeof(RespuestaCausa),
            typeof(PeticionNumEventos), typeof(RespuestaNumEventos),
            typeof(PeticionDescargaEventos), typeof(RespuestaDescargaEventos),
            typeof(PeticionBorrarEventos), typeof(RespuestaBorrarEventos),
            typeof(PeticionNumPruebas), typeof(RespuestaNumPruebas),
            typeof(PeticionDescargaPruebas), typeof(RespuestaDescargaPruebas),
            typeof(PeticionBorrarPruebas), typeof(RespuestaBorrarPruebas),
            typeof(PeticionHora), typeof(RespuestaHora),
            typeof(PeticionPonerEnHora), typeof(RespuestaPonerEnHora),
            typeof(PeticionFinalizarLlamada), typeof(RespuestaFinalizarLlamada),
            typeof(PeticionControlAudio), typeof(RespuestaControlAudio),
            typeof(PeticionDatosTerminal), typeof(RespuestaDatosTerminal),
            typeof(PeticionTeleprogramar), typeof(RespuestaTeleprogramar),
            typeof(PeticionTeleprogramarTexto), typeof(RespuestaTeleprogramarTexto),
            typeof(PeticionTeleprogramarAndOr), typeof(RespuestaTeleprogramarAndOr),
            typeof(PeticionTeleprogramarExtra), typeof(RespuestaTeleprogramarExtra),
            typeof(PeticionTeleprogramarTextoExtra), typeof(RespuestaTeleprogramarTextoExtra),
            typeof(PeticionLeerTeleprog), typeof(RespuestaLeerTeleprog),
            typeof(PeticionLeerTeleprogTexto), typeof(RespuestaLeerTeleprogTexto),
            typeof(PeticionLeerTeleprogExtra), typeof(RespuestaLeerTeleprogExtra),
            typeof(PeticionLeerTeleprogTextoExtra), typeof(RespuestaLeerTeleprogTextoExtra),
            typeof(PeticionEscribirFirmware), typeof(RespuestaEscribirFirmware),
            typeof(PeticionOperacionFirmware), typeof(RespuestaOperacionFirmware),
            typeof(PeticionEscribirOverlay), typeof(RespuestaEscribirOverlay),
            typeof(PeticionVerificarOverlay), typeof(RespuestaVerificarOverlay),
            typeof(PeticionEscribirDataflash), typeof(RespuestaEscribirDataflash),
            typeof(PeticionEscribirFirmwarePeriferico), typeof(RespuestaEscribirFirmwarePeriferico),
            typeof(PeticionOperacionFirmwarePeriferico), typeof(RespuestaOperacionFirmwarePeriferico),
            typeof(PeticionEstadoUCRs), typeof(RespuestaEstadoUCRs),
            typeof(PeticionAccionAlarma), typeof(RespuestaAccionAlarma),
            typeof(PeticionAccionAlarmaParams), typeof(RespuestaAccionAlarmaParams),
            typeof(PeticionActivarCodificacionOnline), typeof(RespuestaActivarCodificacionOnline),
            typeof(PeticionConsultarDato), typeof(RespuestaConsultarDato),
            typeof(PeticionAlarmaRemota), typeof(RespuestaAlarmaRemota),
            typeof(PeticionActivarModoCodificar), typeof(RespuestaActivarModoCodificar),
            typeof(PeticionFinalizarModoCodificar), typeof(RespuestaFinalizarModoCodificar),
            typeof(PeticionReset), typeof(RespuestaDesconocida),
            typeof(PeticionTablaAccesos), typeof(RespuestaTablaAccesos),
            typeof(PeticionEscribirElementoAccesos), typeof(RespuestaEscribirElementoAccesos),
            typeof(NotificacionEvento), typeof(RespuestaNotificacion),
            typeof(NotificacionFinTeleprogPeriferico), typeof(RespuestaFinTeleprogPeriferico),
            typeof(PeticionConsultaPinTarjeta), typeof(RespuestaConsultaPinTarjeta),
            typeof(PeticionConsultaCodigosCodificacion), typeof(RespuestaConsultaCodigosCodificacion),
            typeof(PeticionEjecutarCodificacion), typeof(RespuestaEjecutarCodificacion),
            typeof(PeticionConsultaPendientes), typeof(RespuestaConsultaPendientes),
            typeof(NotificacionConsultaAccionTarjeta), typeof(NotificarResultadoCodificacion),
            typeof(NotificacionPendientes),
        };

        /// <summary>
        /// Code page 1252 uses one byte per character, so a string's byte length equals its
        /// character count.
        /// </summary>
        private static readonly Encoding Texto = Encoding.GetEncoding(1252);

        /// <summary>The frame of a message; escaped for FSK.</summary>
        public static byte[] Codificar(object mensaje, bool escapar)
        {
            // The exact runtime type is looked up, so a subclass of a listed message has no code.
            // Slot 0 holds null and never matches, which leaves -1 as the only failing result. The
            // (byte) cast below keeps codes right only while Tipos has at most 256 entries.
            int codigo = Array.IndexOf(Tipos, mensaje.GetType());
            if (codigo <= 0)
                throw new ArgumentException("Mensaje sin código: " + mensaje.GetType().Name);
            MemoryStream cuerpo = new MemoryStream();
            cuerpo.WriteByte((byte)codigo);
            Escribir(cuerpo, mensaje.GetType(), mensaje);
            // XOR of code and fields: code 0x05 with one field byte 0x01 gives 0x04. XOR-ing the
            // whole body including this byte then gives 0, which is the test Decodificar applies.
            byte suma = 0;
            foreach (byte b in cuerpo.ToArray())
                suma ^= b;
            cuerpo.WriteByte(suma);

            // Escaping runs after the checksum, which is computed on unescaped bytes and is itself
            // escaped when it equals STX, ETX or DLE. A body byte 0x03 goes out as 0x10 0x23. The
            // framing STX and ETX are never escaped, so only they mark the frame edges.
            MemoryStream trama = new MemoryStream();
            trama.WriteByte(STX);
            foreach (byte b in cuerpo.ToArray())
            {
                if (escapar && (b == STX || b == ETX || b == DLE))
                {
                    trama.WriteByte(DLE);
                    trama.WriteByte((byte)(b ^ 0x20));
                }
                else
                    trama.WriteByte(b);
            }
            trama.WriteByte(ETX);
            return trama.ToArray();
        }

        /// <summary>The message of an unescaped frame body (code, fields, checksum; no STX/ETX), or null when the
        /// checksum or the code is wrong or the fields don't fit.</summary>
        public static object Decodificar(byte[] cuerpo)
        {
            if (cuerpo == null || cuerpo.Length < 2)
                return null;
            byte suma = 0;
            foreach (byte b in cuerpo)
                suma ^= b;
            // Rejects a nonzero XOR, a code past the end of Tipos and the null slot 0.
            if (suma != 0 || cuerpo[0] >= Tipos.Length || Tipos[cuerpo[0]] == null)
                return null;
            try
            {
                // A window over the fields only, skipping the code byte at the start and the
                // checksum at the end.
                MemoryStream ms = new MemoryStream(cuerpo, 1, cuerpo.Length - 2);
                object mensaje = Leer(ms, Tipos[cuerpo[0]]);
                // Bytes left over mean the body does not fit the type's layout, so it is rejected
                // like a short one.
                return ms.Position == ms.Length ? mensaje : null;
            }
            catch (EndOfStreamException)
            {
                // Only running out of bytes becomes null; any other exception from Leer reaches
                // the caller.
                return null;
            }
        }

        /// <summary>
        /// Public instance, read-write, non-indexed properties, base-class ones included; get-only
        /// ones such as FlagsRespuesta.Valor are left out. The order comes from MetadataToken
        /// because GetProperties itself promises no order, and it is the wire order in both
        /// directions.
        /// </summary>
        private static IEnumerable<PropertyInfo> Campos(Type t)
        {
            return t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .OrderBy(p => p.MetadataToken);
        }

        private static void Escribir(Stream s, Type t, object v)
        {
            if (t.IsEnum)
            {
                // Convert.ChangeType turns the boxed enum into a boxed integer of the underlying
                // type, so the switch below unboxes it with the matching cast.
                Escribir(s, Enum.GetUnderlyingType(t), Convert.ChangeType(v, Enum.GetUnderlyingType(t)));
                return;
            }
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: s.WriteByte((bool)v ? (byte)1 : (byte)0); return;
                case TypeCode.Byte: s.WriteByte((byte)v); return;
                case TypeCode.SByte: s.WriteByte((byte)(sbyte)v); return;
                // Signed values are cast to the unsigned type of the same width, keeping the bit
                // pattern: a short -2 goes out as 0xFF 0xFE.
                case TypeCode.Int16: EscribirEntero(s, (ushort)(short)v, 2); return;
                case TypeCode.UInt16: EscribirEntero(s, (ushort)v, 2); return;
                case TypeCode.Int32: EscribirEntero(s, (uint)(int)v, 4); return;
                case TypeCode.UInt32: EscribirEntero(s, (uint)v, 4); return;
                case TypeCode.Int64: EscribirEntero(s, (ulong)(long)v, 8); return;
                case TypeCode.UInt64: EscribirEntero(s, (ulong)v, 8); return;
                // Milliseconds and Kind are not sent, so a value decodes to whole seconds with
                // Kind Unspecified.
                case TypeCode.DateTime:
                    DateTime f = (DateTime)v;
                    EscribirEntero(s, (ulong)f.Year, 2);
                    foreach (int n in new[] { f.Month, f.Day, f.Hour, f.Minute, f.Second })
                        s.WriteByte((byte)n);
                    return;
                case TypeCode.String:
                    // A null string is written like an empty one, so both decode as ""; a null
                    // byte[] below likewise decodes as an empty array.
                    EscribirBytes(s, Texto.GetBytes((string)v ?? ""));
                    return;
            }
            if (t == typeof(byte[]))
                EscribirBytes(s, (byte[])v ?? new byte[0]);
            else if (t == typeof(FlagsRespuesta))
                EscribirEntero(s, (uint)((FlagsRespuesta)v).Valor, 4);
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList lista = (IList)v ?? new object[0];
                if (lista.Count > 255)
                    throw new ArgumentException("Lista de más de 255 elementos");
                s.WriteByte((byte)lista.Count);
                foreach (object e in lista)
                    Escribir(s, t.GetGenericArguments()[0], e);
            }
            else
            {
                // Any other type is treated as a class or struct made of its own fields,
                // recursively; a type with no read-write properties adds no bytes.
                foreach (PropertyInfo p in Campos(t))
                    Escribir(s, p.PropertyType, p.GetValue(v, null));
            }
        }

        private static void EscribirEntero(Stream s, ulong v, int bytes)
        {
            // Most significant byte first, and bits above the width are dropped: 0x1234 with two
            // bytes gives 0x12 0x34.
            for (int i = bytes - 1; i >= 0; i--)
                s.WriteByte((byte)(v >> (8 * i)));
        }

        private static void EscribirBytes(Stream s, byte[] b)
        {
            if (b.Length > 255)
                throw new ArgumentException("Campo de más de 255 bytes");
            s.WriteByte((byte)b.Length);
            s.Write(b, 0, b.Length);
        }

        private static ulong LeerEntero(Stream s, int bytes)
        {
            ulong v = 0;
            for (int i = 0; i < bytes; i++)
                v = (v << 8) | LeerByte(s);
            return v;
        }

        private static byte LeerByte(Stream s)
        {
            int b = s.ReadByte();
            // ReadByte gives -1 at the end of the window; the exception unwinds to Decodificar,
            // which returns null.
            if (b < 0)
                throw new EndOfStreamException();
            return (byte)b;
        }

        private static byte[] LeerBytes(Stream s)
        {
            byte[] b = new byte[LeerByte(s)];
            // A short read means the length byte promised more than the body holds; a length of 0
            // gives an empty array.
            if (s.Read(b, 0, b.Length) != b.Length)
                throw new EndOfStreamException();
            return b;
        }

        private static object Leer(Stream s, Type t)
        {
            if (t.IsEnum)
                return Enum.ToObject(t, Leer(s, Enum.GetUnderlyingType(t)));
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: return LeerByte(s) != 0;
                case TypeCode.Byte: return LeerByte(s);
                case TypeCode.SByte: return (sbyte)LeerByte(s);
                // The narrowing casts keep the low bits: 0xFFFE read for a short gives -2,
                // matching the write side.
                case TypeCode.Int16: return (short)LeerEntero(s, 2);
                case TypeCode.UInt16: return (ushort)LeerEntero(s, 2);
                case TypeCode.Int32: return (int)LeerEntero(s, 4);
                case TypeCode.UInt32: return (uint)LeerEntero(s, 4);
                case TypeCode.Int64: return (long)LeerEntero(s, 8);
                case TypeCode.UInt64: return LeerEntero(s, 8);
                case TypeCode.DateTime:
                    int anyo = (int)LeerEntero(s, 2);
                    int[] r = new int[5];
                    for (int i = 0; i < 5; i++)
                        r[i] = LeerByte(s);
                    // Bytes that don't form a valid date, such as month 0 or year 0, give
                    // DateTime.MinValue. MinValue itself is written as year 1, month 1, day 1 at
                    // midnight and reads back equal.
                    try
                    {
                        return new DateTime(anyo, r[0], r[1], r[2], r[3], r[4]);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        return DateTime.MinValue;
                    }
                case TypeCode.String:
                    return Texto.GetString(LeerBytes(s));
            }
            if (t == typeof(byte[]))
                return LeerBytes(s);
            if (t == typeof(FlagsRespuesta))
                return new FlagsRespuesta((int)LeerEntero(s, 4));
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList lista = (IList)Activator.CreateInstance(t);
                // The count byte comes first, 0 to 255; the list is created empty with Activator,
                // so it is never null.
                int n = LeerByte(s);
                for (int i = 0; i < n; i++)
                    lista.Add(Leer(s, t.GetGenericArguments()[0]));
                return lista;
            }
            // No constructor runs, so classes with only a parameterized constructor can be built.
            // Any member not set from the stream below keeps its default of zero or null.
            object v = FormatterServices.GetUninitializedObject(t);
            foreach (PropertyInfo p in Campos(t))
                p.SetValue(v, Leer(s, p.PropertyType), null);
            return v;
        }
    }
}
