/*
 * Declares the resource classes of the IP terminal family: enums for alarm generators and for LED
 * and output controls, a card-reader setting, bus and wireless devices with their positions, and
 * the terminal's parameter lists. Most classes are partial and hold only data. The one piece of
 * logic merges a terminal's input, action and zone-name parameters into a protocol configuration
 * list, replacing any entry with the same parameter ID, so the terminal's values win.
 */
using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    public partial class NewGeneradorAlarma : ConfiguracionRecursoXML
    {
        /// <summary>
        /// By position, PulsadorCoaxial is 0 through UsbAdaptadorHF_2_4GHz at 4.
        /// NewControlLEDAlarma and NewControlSalidaConEntrada repeat this list as their own enums,
        /// so a change here has to be copied there to keep the numbers aligned.
        /// </summary>
        public enum TipoDispositivo
        {
            PulsadorCoaxial,
            PulsadorUniversal,
            SirenaCoaxial,
            SirenaCoaxialDobleCable,
            UsbAdaptadorHF_2_4GHz
        }

        /// <summary>
        /// Desactivada is 0, so a polarity that is never set means disabled.
        /// </summary>
        public enum TipoPolaridad
        {
            Desactivada,
            Normal,
            Invertida
        }

        /// <summary>
        /// Normal (0) is the default. Night-only and silent behaviour are separate members rather
        /// than flags, so each combination is its own value; for example, AlarmaSinAudioSoloNoche
        /// is 3.
        /// </summary>
        public enum TipoAlarma
        {
            Normal,
            AlarmaSoloNoche,
            AlarmaSinAudio,
            AlarmaSinAudioSoloNoche,
            AlarmaAtender,
            AlarmaBaño,
            AlarmaMonitor,
            AlarmaMedico,
            AlarmaBañoSilenciosa
        }
    }

    public partial class NewControlLEDAlarma : ConfiguracionRecursoXML
    {
        /// <summary>
        /// Same members and order as NewGeneradorAlarma.TipoDispositivo, but a distinct type, so
        /// converting between them needs a cast that relies on that order.
        /// </summary>
        public enum TipoDispositivoLED
        {
            PulsadorCoaxial,
            PulsadorUniversal,
            SirenaCoaxial,
            SirenaCoaxialDobleCable,
            UsbAdaptadorHF_2_4GHz
        }
    }

    public partial class NewControlSalidaConEntrada : ConfiguracionRecursoXML
    {
        /// <summary>
        /// A third copy of the same device list, with the same cast concern.
        /// </summary>
        public enum TipoDispositivoControl
        {
            PulsadorCoaxial,
            PulsadorUniversal,
            SirenaCoaxial,
            SirenaCoaxialDobleCable,
            UsbAdaptadorHF_2_4GHz
        }
    }

    public partial class NewConfiguracionZona : ConfiguracionRecursoXML
    {
    }

    /// <summary>Card reader unit of a bus reader (NX0120/NX0125): what a read card does (Accion).</summary>
    public class TarjeteroRFID
    {
        /// <summary>
        /// An int rather than an enum, so any number is accepted; it is 0 by default.
        /// </summary>
        public int Accion { get; set; }
    }

    public partial class NewNX0120
    {
        /// <summary>
        /// Created together with the object, so it is not null unless a caller sets it to null.
        /// NewNX0125 does the same.
        /// </summary>
        public TarjeteroRFID TarjeteroRFID { get; set; } = new TarjeteroRFID();
    }

    public partial class NewNX0125
    {
        public TarjeteroRFID TarjeteroRFID { get; set; } = new TarjeteroRFID();
    }

    /// <summary>The bus devices of the IP terminals (resource types -300.., -5xx, -7x, -93): their bus position.</summary>
    public partial class NewNX0590R : ConfiguracionRecursoXML
    {
        /// <summary>
        /// Every bus device class below follows this pattern: a DispositivoBus created up front, so
        /// reading its position needs no null check. The classes differ only by type.
        /// </summary>
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0590G : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0590B : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0590RG : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0590GB : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0590RB : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0591R : ConfiguracionRecursoXML
    {
        /// <summary>
        /// The NX0591 classes repeat the NX0590 set one for one and again differ only by type.
        /// </summary>
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0591G : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0591B : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0591RG : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0591GB : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0591RB : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0389 : ConfiguracionRecursoXML
    {
        /// <summary>
        /// The remaining models keep the same single DispositivoBus property.
        /// </summary>
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0030 : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0034 : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0037 : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0171 : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0173 : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0172 : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0390 : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0397R : ConfiguracionRecursoXML
    {
        /// <summary>
        /// NX0397 comes in three variants, each with the same DispositivoBus property.
        /// </summary>
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0397G : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    public partial class NewNX0397B : ConfiguracionRecursoXML
    {
        public DispositivoBus DispositivoBus { get; set; } = new DispositivoBus();
    }

    /// <summary>The wireless devices of the IP terminals: pairing code (Codigo) and position.</summary>
    public partial class NewNX0320 : ConfiguracionRecursoXML
    {
        /// <summary>
        /// Codigo is unsigned, so a 32-bit code above int.MaxValue fits without going negative.
        /// Posicion defaults to 0. NX1301 and NewDispositivoInalambrico repeat both fields.
        /// </summary>
        public uint Codigo { get; set; }
        public int Posicion { get; set; }
    }

    public partial class NX1301 : ConfiguracionRecursoXML
    {
        public uint Codigo { get; set; }
        public int Posicion { get; set; }
    }

    public partial class NewDispositivoInalambrico : ConfiguracionRecursoXML
    {
        public uint Codigo { get; set; }
        public int Posicion { get; set; }
    }

    /// <summary>Room control unit (UCR, resource type Recurso.UCR): its code, the position it asks for and the one the
    /// IP terminal configuration service gave it.</summary>
    public partial class NewNX0130 : ConfiguracionRecursoXML
    {
        /// <summary>
        /// Both positions are nullable, so null means none, which is distinct from position 0. The
        /// wireless devices above use a plain int instead.
        /// </summary>
        public uint Codigo { get; set; }
        public int? Posicion { get; set; }
        public int? PosicionAsignada { get; set; }
    }

    /// <summary>IP terminal with a touch screen (type -516); its parameters as NewTerminalIP's (TagParametro).</summary>
    public partial class TerminalIPPantallaTactil : NewTerminalIP
    {
    }
}

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>A terminal parameter (TER_Configuracion IdParametro) and its value, as listed in a terminal's
    /// configuration for its inputs, actions and zone names.</summary>
    public class ParametroTerminalIP
    {
        /// <summary>
        /// IDParametro is the key that Anadir matches on. Valor stays text whatever the parameter's
        /// type.
        /// </summary>
        public int IDParametro { get; set; }
        public string Valor { get; set; }
    }

    public partial class NewTerminalIP
    {
        /// <summary>Texts of the red button's alarm (parameters 30000+, 31000+, 32000+).</summary>
        public string AlarmaBotonRojoTextoCorto { get; set; }
        public string AlarmaBotonRojoTextoMedio { get; set; }
        public string AlarmaBotonRojoTextoLargo { get; set; }

        /// <summary>
        /// The three lists start empty, so the Get methods below change nothing until the lists are
        /// filled. Each list is merged on its own.
        /// </summary>
        public System.Collections.Generic.List<ParametroTerminalIP> Entradas { get; set; } = new System.Collections.Generic.List<ParametroTerminalIP>();
        public System.Collections.Generic.List<ParametroTerminalIP> Acciones { get; set; } = new System.Collections.Generic.List<ParametroTerminalIP>();
        public System.Collections.Generic.List<ParametroTerminalIP> NombresZonas { get; set; } = new System.Collections.Generic.List<ParametroTerminalIP>();

        /// <summary>
        /// Despite their Get names, these methods write: each merges its list into the caller's
        /// configuration. Calling all three on one list applies the lists in call order, so if two
        /// lists share an ID, the value from the last call stays.
        /// </summary>
        public void GetConfiguracionEntradas(System.Collections.Generic.List<Protocolo.Configuracion.ParConfig> configuracion) => Anadir(Entradas, configuracion);
        public void GetConfiguracionAcciones(System.Collections.Generic.List<Protocolo.Configuracion.ParConfig> configuracion) => Anadir(Acciones, configuracion);
        public void GetConfiguracionNombresZonas(System.Collections.Generic.List<Protocolo.Configuracion.ParConfig> configuracion) => Anadir(NombresZonas, configuracion);

        /// <summary>
        /// For each parameter, RemoveAll drops every entry with its ID and then a new ParConfig is
        /// appended. Each ID therefore ends with exactly one entry, holding the list's value and
        /// moved to the end. For example, [(5,a),(7,b)] merged with [(5,x)] becomes [(7,b),(5,x)].
        /// If parametros holds an ID twice, the later value stays. Each step scans the whole
        /// configuration.
        /// </summary>
        private static void Anadir(System.Collections.Generic.List<ParametroTerminalIP> parametros, System.Collections.Generic.List<Protocolo.Configuracion.ParConfig> configuracion)
        {
            // An empty list never touches configuracion, so the call passes even when
            // configuracion is null; a null parametros throws at the foreach.
            foreach (ParametroTerminalIP p in parametros)
            {
                // Removing first is what keeps the IDs unique; adding alone would leave the old
                // entry beside the new one.
                configuracion.RemoveAll(x => x.IDParametro == p.IDParametro);
                configuracion.Add(new Protocolo.Configuracion.ParConfig(p.IDParametro, p.Valor));
            }
        }
    }
}
