using System;

namespace Protocolo
{
    // The data of an event (Evento.DatosEvento) read by its origin. Multi-byte values are big-endian; missing bytes
    // read as 0.

    /// <summary>A card event: the tag in bytes 0-4.</summary>
    public class OrigenTarjeta
    {
        public ulong Codigo { get; }

        public OrigenTarjeta(byte[] datos)
        {
            Codigo = Datos.Entero(datos, 0, 5);
        }
    }

    /// <summary>A pendant (UCR) event: its code in bytes 0-3, flags in byte 4, extra data in byte 5.</summary>
    public class OrigenUCR
    {
        public uint Codigo { get; }
        public FlagsPulsarte Flags { get; }
        public byte Extra { get; }
        public bool EsSensorCama => (Flags & FlagsPulsarte.SensorCama) != 0;

        public OrigenUCR(byte[] datos)
        {
            Codigo = (uint)Datos.Entero(datos, 0, 4);
            Flags = (FlagsPulsarte)Datos.Entero(datos, 4, 1);
            Extra = (byte)Datos.Entero(datos, 5, 1);
        }
    }

    /// <summary>An activity event: the tag in bytes 0-4, the activity in byte 5.</summary>
    public class OrigenActividad
    {
        public ulong Codigo { get; }
        public TipoActividad Actividad { get; }

        public OrigenActividad(byte[] datos)
        {
            Codigo = Datos.Entero(datos, 0, 5);
            Actividad = (TipoActividad)Datos.Entero(datos, 5, 1);
        }
    }

    internal static class Datos
    {
        public static ulong Entero(byte[] datos, int inicio, int bytes)
        {
            ulong v = 0;
            for (int i = inicio; i < inicio + bytes; i++)
                v = (v << 8) | (datos != null && i < datos.Length ? datos[i] : (byte)0);
            return v;
        }
    }
}
