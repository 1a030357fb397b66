using System.Linq;
using VoIP;

namespace Servicio_Telefonia
{
    /// <summary>The states and roles of a line that the line controller asks for by name.</summary>
    public abstract partial class ATLinea
    {
        /// <summary>Idle: registered and with no call.</summary>
        public bool Reposo => Registrada && Estado == EstadoLinea.SIP_REPOSO;

        /// <summary>A calling line (ILlamada) that is idle.</summary>
        public bool Libre => this is ILlamada && Reposo;

        /// <summary>An alarm-diverting line (ILineaDesvioAlarma) that is idle.</summary>
        public bool Idle => this is ILineaDesvioAlarma && Reposo;

        /// <summary>A line that places alarm calls to terminals (IAlarmaOnline).</summary>
        public bool Alarma => this is IAlarmaOnline;

        /// <summary>A line that acts on the terminals of the exchange (IAccion).</summary>
        public bool Central => this is IAccion;

        /// <summary>The line as an actor on terminals, or null when it cannot act on them.</summary>
        internal IAccion Recurso => this as IAccion;

        /// <summary>Whether this is the line of that extension (its own, or the terminal it last spoke with).</summary>
        public bool SoyTerminal(string extension) => !string.IsNullOrEmpty(extension) && (Extension == extension || UltimoTelefono == extension);

        /// <summary>How many roles (action, alarm, call, diversion) the line has; lines with more roles are preferred.</summary>
        public int GetRoles() => new[] { this is IAccion, this is IAlarmaOnline, this is ILlamada, this is ILineaDesvioAlarma }.Count(x => x);
    }
}

namespace Servicio_Telefonia
{
    public abstract partial class ATLinea
    {
        /// <summary>Says the text once (the drivers' short form of Decir).</summary>
        public void Decir(string texto) => Decir(texto, false);

        /// <summary>Says the prerecorded message ID once.</summary>
        public void Decir(int ID) => Decir(ID, false);
    }
}
