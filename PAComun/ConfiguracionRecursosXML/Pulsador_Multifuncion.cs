/*
 * Holds the settings of a wired button with three inputs (ConfigE1, ConfigE2 and ConfigE3). All
 * three are created empty with the object, so they are never null unless a caller replaces them.
 */
using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a three-input multifunction button: each input's position, action and output.</summary>
    public partial class Pulsador_Multifuncion : Dispositivo_Cableado
    {
        public enum AccionEntrada
        {
            Ninguna,
            SinAccion,
            Supervisada,
            Directa,
            Alterna,
            Telerruptor,
            Temporizar,
            ActuarComoUnPuslador,
            ActuarComoUnSwitch
        }

        public enum ModuloCableado
        {
            /// <summary>
            /// NoDefinido is -1, so the default value of this type (0) is Base, not NoDefinido.
            /// </summary>
            NoDefinido = -1,
            Base = 0,
            Intelbus_ExpSal1 = 128
        }

        public enum EnumDestino
        {
            Base = 0
        }

        public enum TipoPolaridad
        {
            NormalmenteAbierto,
            NormalmenteCerrado
        }

        /// <summary>One input: where it is wired, what it does and which output it drives.</summary>
        public class ConfiguracionEntrada
        {
            /// <summary>
            /// Posicion, ModuloDestino and PosicionSalida are nullable, so an input can be left
            /// with no position or with no output it drives.
            /// </summary>
            public int? Posicion { get; set; }
            public EnumModulo Modulo { get; set; }
            public AccionEntrada Accion { get; set; }
            public TipoPolaridad Polaridad { get; set; }
            public ModuloCableado? ModuloDestino { get; set; }
            public int? PosicionSalida { get; set; }
        }

        public ConfiguracionEntrada ConfigE1 { get; set; } = new ConfiguracionEntrada();
        public ConfiguracionEntrada ConfigE2 { get; set; } = new ConfiguracionEntrada();
        public ConfiguracionEntrada ConfigE3 { get; set; } = new ConfiguracionEntrada();
        public EnumDestino ModuloOrigen { get; set; }
    }
}
