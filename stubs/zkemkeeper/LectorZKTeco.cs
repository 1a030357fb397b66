// Part of the stand-in for ZKTeco's zkemkeeper COM object (see CZKEMClass.cs): a reader as it
// keeps its data, registered at an address for CZKEMClass.Connect_Net to reach (no network).
namespace zkemkeeper
{
    using System;
    using System.Collections.Generic;

    public class LectorZKTeco
    {
        private static readonly Dictionary<string, LectorZKTeco> _Lectores = new Dictionary<string, LectorZKTeco>();

        public class Usuario
        {
            public string EnrollNumber, Nombre, Password, Tarjeta = "0";
            public int Privilegio, EstiloVerificacion;
            public bool Habilitado = true;
            /// <summary>Finger index (0-9) → template.</summary>
            public SortedDictionary<int, string> Plantillas = new SortedDictionary<int, string>();
        }

        public class Registro
        {
            public string EnrollNumber;
            public int ModoVerificacion, Tipo, WorkCode;
            public DateTime Fecha;
        }

        public class TeclaRapida
        {
            public int Funcion, Estado, CambioAutomatico;
            public string Nombre, HoraCambio;
        }

        public string DireccionIP { get; }
        public int Puerto { get; set; } = 4370;
        public string MAC { get; set; } = "";
        public string NumeroSerie { get; set; } = "";
        public string Firmware { get; set; } = "";
        public int ClaveComunicacion { get; set; }
        public int AnchoPIN2 { get; set; } = 9;
        public bool Habilitado { get; internal set; } = true;
        /// <summary>Clock offset to the machine's; SetDeviceTime sets it to zero.</summary>
        public TimeSpan DesfaseReloj { get; set; }
        public int Conexiones { get; internal set; }
        public readonly SortedDictionary<string, Usuario> Usuarios = new SortedDictionary<string, Usuario>(StringComparer.Ordinal);
        public readonly List<Registro> Registros = new List<Registro>();
        public readonly SortedDictionary<int, string> WorkCodes = new SortedDictionary<int, string>();
        public readonly SortedDictionary<int, TeclaRapida> TeclasRapidas = new SortedDictionary<int, TeclaRapida>();

        /// <summary>Registers the reader at the address (replacing any other there).</summary>
        public LectorZKTeco(string direccionIP)
        {
            DireccionIP = direccionIP;
            lock (_Lectores) _Lectores[direccionIP] = this;
        }

        public void Retirar()
        {
            lock (_Lectores) if (_Lectores.TryGetValue(DireccionIP, out LectorZKTeco l) && l == this) _Lectores.Remove(DireccionIP);
        }

        internal static LectorZKTeco Buscar(string direccionIP, int puerto)
        {
            lock (_Lectores) return _Lectores.TryGetValue(direccionIP, out LectorZKTeco l) && l.Puerto == puerto ? l : null;
        }
    }
}
