namespace Servicio_Telefonia.Drivers_Lineas
{
    /// <summary>Terminal models, ATX actions and waits of LineaFenbenia. The waits are those its IP twin
    /// (LineaFenbeniaIP_NX0370) writes as numbers; the actions are the codes that twin queues for the same ATX actions.</summary>
    internal partial class LineaFenbenia
    {
        /// <summary>Terminal models told by the cause frame (model 2, the NX0507, raises its alarms as -26).</summary>
        internal static class ModeloTerminal
        {
            internal const ushort _NX0507 = 2;
        }

        /// <summary>ATX actions queued as teleprogramming codes: accept (9002), close/restore zone (9004, "1"/"0"),
        /// cancel zones (9005, the 64-bit mask).</summary>
        enum EnumAccionesFenbenia { ACEPTAR = 9002, CERRAR_ZONA = 9004, ANULAR_ZONAS = 9005 }

        /// <summary>Seconds a state waits: for the server's card answer, before asking the UCR version, before ending,
        /// before sending the end reason and after the conversation protocol ends.</summary>
        const int _TamanyoDelayTarjeta = 5, _TamanyoDelayVerUCR = 2, _TamanyoDelayTerminar = 2, _PausaTXMotivoFin = 2, _PausaFinProtoConv = 3;
    }
}
