using System.Collections.Generic;
using System.Linq;

namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// A peripheral of a terminal: on its bus (position 1-31, TER_Configuracion 1300+position holds
    /// its serial) or wireless (1100+position). A bus serial's top byte names the model; a serial
    /// that is the model byte alone is the default one of that model.
    /// </summary>
    public class PerifericoBus
    {
        // Resource type -> model byte of the serial (the prefixes of TerminalIP.ValidarNumeroSerie).
        private static readonly Dictionary<int, uint> _Modelos = new Dictionary<int, uint>
        {
            { -508, 0x02000000 }, // NX0030
            { -510, 0x0D000000 }, // NX0034
            { -505, 0x01000000 }, // NX0120
            { -506, 0x04000000 }, // NX0125
            { -507, 0x05000000 }, // NX0126
            { -503, 0x0A000000 }, // NX0390
            { -504, 0x03000000 }, // NX0171
            { -502, 0x07000000 }, // NX0173
            { -93, 0x06000000 },  // NX0172
            { -501, 0x53000000 }, // NX0392
        };

        /// <summary>A peripheral of that terminal.</summary>
        public PerifericoBus(TerminalIP terminal)
        {
        }

        public int Identificador { get; set; }
        public int Posicion { get; set; }
        public string NumeroSerie { get; set; }
        public string Nombre { get; set; }
        public int IdTipo { get; set; }
        /// <summary>Values of the four parameter banks 1401+50*bank+position.</summary>
        public string[] Configuracion { get; } = new string[4];

        private uint Serie => uint.TryParse(NumeroSerie, out uint serie) ? serie : 0;

        public bool EsNumeroSeriePorDefecto => Serie != 0 && (Serie & 0x00FFFFFF) == 0;

        /// <summary>Takes the type from the serial's model byte; false when no type has it.</summary>
        public bool ActualizarTipoByNumeroSerie()
        {
            uint modelo = Serie & 0xFF000000;
            if (Serie == 0 || !_Modelos.ContainsValue(modelo)) return false;
            IdTipo = _Modelos.First(x => x.Value == modelo).Key;
            return true;
        }

        /// <summary>Keeps a serial of the type's model, else gives the model's default serial; false for a type with no model.</summary>
        public bool ActualizarNumeroSerieByTipo()
        {
            if (!_Modelos.TryGetValue(IdTipo, out uint modelo)) return false;
            if ((Serie & 0xFF000000) != modelo) NumeroSerie = string.Format("{0:0000000000}", modelo);
            return true;
        }

        /// <summary>A wireless pairing code's top byte is 0x42-0x45.</summary>
        public bool ComprobarCodigoInalambrico()
        {
            uint grupo = Serie & 0xFF000000;
            return grupo >= 0x42000000 && grupo <= 0x45000000;
        }
    }
}
