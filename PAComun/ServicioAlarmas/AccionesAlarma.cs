using System.Collections.Generic;
using System.Xml.Serialization;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDispositivosMoviles.ConfiguracionServicio;

namespace PAComun.ServicioAlarmas
{
    /// <summary>Calls the telephones Telefonos (extensions).</summary>
    public partial class AccionAlarma_LlamarTelefonos : AccionAlarma
    {
        public List<string> Telefonos { get; set; } = new List<string>();

        public override bool EjecutarSoloSiDisparada() { return true; }
    }

    /// <summary>Calls every working telephone device.</summary>
    public partial class AccionAlarma_LlamarATodosLosTelefonos : AccionAlarma
    {
        public override bool EjecutarSoloSiDisparada() { return true; }
    }

    /// <summary>Sends an SMS to the numbers Telefonos.</summary>
    public partial class AccionAlarma_EnviarSMS : AccionAlarma
    {
        public List<string> Telefonos { get; set; } = new List<string>();
    }

    /// <summary>Sends a mail to the addresses EMails.</summary>
    public partial class AccionAlarma_EnviarEmail : AccionAlarma
    {
        public List<string> EMails { get; set; } = new List<string>();
    }

    /// <summary>Shows the alarm on the client PCs Puestos (resources).</summary>
    public partial class AccionAlarma_EnviarAPCCliente : AccionAlarma
    {
        public List<int> Puestos { get; set; } = new List<int>();
    }

    /// <summary>Shows the alarm on the displays Displays (resources).</summary>
    public partial class AccionAlarma_EnviarADisplay : AccionAlarma
    {
        public List<int> Displays { get; set; } = new List<int>();
    }

    /// <summary>Sends the alarm to the pagers Buscas (resources).</summary>
    public partial class AccionAlarma_EnviarBusca : AccionAlarma
    {
        public List<int> Buscas { get; set; } = new List<int>();
    }

    /// <summary>Sends the alarm to the Android devices Dispositivos (resources).</summary>
    public partial class AccionAlarma_EnviarDispositivoAndroid : AccionAlarma
    {
        public List<int> Dispositivos { get; set; } = new List<int>();
    }

    /// <summary>Sends the alarm to the mobiles Dispositivos (resources), notified as Notificacion says, and calls them if LlamarDispositivo.</summary>
    public partial class AccionAlarma_EnviarDispositivoMovil : AccionAlarma
    {
        public List<int> Dispositivos { get; set; } = new List<int>();

        public bool LlamarDispositivo { get; set; }

        public ServicioNotificacionMovil.TipoNotificacion Notificacion { get; set; }
    }

    /// <summary>Sends the alarm to the nurse consoles ConsolasEnfermera (resources).</summary>
    public partial class AccionAlarma_EnviarConsolaEnfermera : AccionAlarma
    {
        public List<int> ConsolasEnfermera { get; set; } = new List<int>();
    }

    /// <summary>
    /// Retraso: seconds after the alarm's last trigger before the action runs (0: at once). Actions that only make
    /// sense while nobody has answered the alarm (calls) run only while it is triggered and not yet heard.
    /// </summary>
    [XmlInclude(typeof(AccionAlarma_LlamarTelefonos)), XmlInclude(typeof(AccionAlarma_LlamarATodosLosTelefonos)),
     XmlInclude(typeof(AccionAlarma_EnviarSMS)), XmlInclude(typeof(AccionAlarma_EnviarEmail)),
     XmlInclude(typeof(AccionAlarma_EnviarAPCCliente)), XmlInclude(typeof(AccionAlarma_EnviarADisplay)),
     XmlInclude(typeof(AccionAlarma_EnviarBusca)), XmlInclude(typeof(AccionAlarma_EnviarDispositivoAndroid)),
     XmlInclude(typeof(AccionAlarma_EnviarDispositivoMovil)), XmlInclude(typeof(AccionAlarma_EnviarConsolaEnfermera))]
    public abstract partial class AccionAlarma
    {
        public int Retraso { get; set; }

        public virtual bool EjecutarSoloSiDisparada() { return false; }
    }
}
