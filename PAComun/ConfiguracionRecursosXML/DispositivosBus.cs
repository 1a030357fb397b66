using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Where a device sits on its terminal's bus.</summary>
    public class DispositivoBus
    {
        public int Posicion { get; set; }
    }

    /// <summary>A device with a network address (the IP terminals and boards under a terminal).</summary>
    public partial class Dispositivo_IP : ConfiguracionRecursoXML
    {
        public string IP { get; set; }
        public string Mac { get; set; }
        public string Mascara { get; set; }
        public string Gateway { get; set; }
    }

    /// <summary>NX0390 keypad/display on a terminal's bus (module ModuloBus); it may also have its own IP link.</summary>
    public partial class NX0390 : Dispositivo_IP
    {
        public enum EnumModulo { Base = 0, Modulo1, Modulo2, Modulo3, Modulo4, Modulo5, Modulo6, Modulo7, Modulo8, Modulo9, Modulo10, Modulo11, Modulo12, Modulo13, Modulo14, Modulo15 }

        public EnumModulo ModuloBus { get; set; }
        public bool UsarConexionIP { get; set; }
        public bool SoloInicioTarjeta { get; set; }
        public bool HabilitarMarcacionTelefonia { get; set; }
        public bool HabilitarMenuMegafonia { get; set; }
    }

    /// <summary>NX0392 input board on a terminal's bus.</summary>
    public partial class NX0392 : ConfiguracionRecursoXML
    {
        public enum EnumModulo { Base = 0, Modulo1, Modulo2, Modulo3, Modulo4, Modulo5, Modulo6, Modulo7, Modulo8, Modulo9, Modulo10, Modulo11, Modulo12, Modulo13, Modulo14, Modulo15 }

        public EnumModulo ModuloBus { get; set; }
        public bool SoloInicioTarjeta { get; set; }
    }

    /// <summary>The newer bus devices: they keep their position in DispositivoBus.</summary>
    public partial class NewNX0392 : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0120 : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0125 : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    /// <summary>A MEDIP terminal (resource type -200), reached by SIP at its extension through the Dravavio gateway.</summary>
    public partial class TerminalMEDIP : ConfiguracionRecursoXML
    {
        public string ExtensionSIP { get; set; }
    }

    /// <summary>Resource types (REC_TipoRecursos.ID) of the terminals the telephony service programs or calls.</summary>
    public enum TeleprogramacionRecursos
    {
        TerminalTelefonico = -5,
        NX0015 = -44
    }

    public enum TahoTipoRecurso
    {
        TERMINAL_TELEFONICO = -5,
        TERMINAL_IP = -200
    }

    /// <summary>Parameters (TER_Configuracion IDs) of an NX0015 board that the service names.</summary>
    public enum TeleprogramacionParametros
    {
        NX0045_VIDEO_ESTADO_AVISO_360 = 360
    }
}
