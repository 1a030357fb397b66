/*
 * Holds the settings of the IP terminal configuration service and the events that travel with it,
 * all marked Serializable. NewCfgServicioConfiguracionIP is a PGConfiguracion whose initializers
 * give the defaults: every start check and on-change update is on, and each periodic check runs
 * hourly. EventoConfiguracionIP pairs one TipoAccion with the terminal IDs it targets.
 * NotificarEstadoConfiguracionTerminalIP reports one terminal's state, and
 * NotificarEliminarConfiguracionTerminalIP reports a terminal being dropped.
 */
using System;
using System.Collections.Generic;
using PGNucleo;

namespace PAComun.NewServicioConfiguracionIP
{
    /// <summary>Settings of the IP terminal configuration service (PGT_Servicios row 32): what each terminal checks at
    /// start, every how many minutes (0: never) and on which changes; the UDP port and where requests are broadcast.</summary>
    [Serializable]
    public partial class NewCfgServicioConfiguracionIP : PGConfiguracion
    {
        public int PuertoUDP { get; set; } = 10379;
        /// <summary>Where the terminals' UDP requests go (port 10378).</summary>
        public string DireccionBroadcast { get; set; } = "255.255.255.255";
        /// <summary>
        /// Minutes between searches for new terminals, so the default looks every 5 minutes, more
        /// often than the hourly checks below.
        /// </summary>
        public int ComprobarNuevosTerminalesPeriodicamente { get; set; } = 5;
        /// <summary>
        /// Milliseconds a terminal has to answer a ping; the default 1000 is one second.
        /// </summary>
        public int MaxMilisegundosRespuestaPING { get; set; } = 1000;
        /// <summary>
        /// Caps how many boards may be updating firmware at the same time, 5 by default.
        /// </summary>
        public int MaxNumeroPlacasActualizandoFirmware { get; set; } = 5;
        /// <summary>
        /// Left at false by default, unlike the start and on-change flags around it.
        /// </summary>
        public bool CualquierTarjetaAtiendeAlarmas { get; set; }

        /// <summary>
        /// Each flag here turns one check on or off when the service starts, with one flag per data
        /// kind that the periodic and on-change groups also cover.
        /// </summary>
        public bool ComprobarParametrosRedAlInicio { get; set; } = true;
        public bool ComprobarVersionFirmwareAlInicio { get; set; } = true;
        public bool ComprobarConfiguracionAlInicio { get; set; } = true;
        public bool ComprobarTarjetasAlInicio { get; set; } = true;
        public bool ComprobarUCRAlInicio { get; set; } = true;
        public bool ComprobarMotivosCodificacionAlInicio { get; set; } = true;
        public bool ComprobarClientesAlInicio { get; set; } = true;
        public bool ComprobarAgendaAlInicio { get; set; } = true;

        /// <summary>
        /// Minutes between checks of each kind; 60 means once an hour, and 0 turns that periodic
        /// check off.
        /// </summary>
        public int ComprobarParametrosRedPeriodicamente { get; set; } = 60;
        public int ComprobarVersionFirmwarePeriodicamente { get; set; } = 60;
        public int ComprobarConfiguracionPeriodicamente { get; set; } = 60;
        public int ComprobarTarjetasPeriodicamente { get; set; } = 60;
        public int ComprobarUCRPeriodicamente { get; set; } = 60;
        public int ComprobarMotivosCodificacionPeriodicamente { get; set; } = 60;
        public int ComprobarClientesPeriodicamente { get; set; } = 60;
        public int ComprobarAgendaPeriodicamente { get; set; } = 60;

        /// <summary>
        /// Each flag here lets a change to its kind of data be pushed to the terminals without
        /// waiting for the periodic check.
        /// </summary>
        public bool ActualizarTerminalesSiCambios { get; set; } = true;
        public bool ActualizarParametrosRedSiCambios { get; set; } = true;
        public bool ActualizarConfiguracionSiCambios { get; set; } = true;
        public bool ActualizarTarjetasSiCambios { get; set; } = true;
        public bool ActualizarUCRSiCambios { get; set; } = true;
        public bool ActualizarMotivosCodificacionSiCambios { get; set; } = true;
        public bool ActualizarClientesSiCambios { get; set; } = true;
        public bool ActualizarAgendasSiCambios { get; set; } = true;
    }

    /// <summary>Asks the IP terminal configuration service to act on the terminals IdTerminales (all when empty).</summary>
    [Serializable]
    public class EventoConfiguracionIP : PGEvento
    {
        /// <summary>
        /// The action the service is asked to carry out on the targeted terminals.
        /// </summary>
        public enum TipoAccion
        {
            Reiniciar,
            RealizarReconfiguracionForzada,
            Deshabilitar,
            DeshabilitarHastaComprobacion,
            ActualizarSiCambios,
            ActualizarFuncionesTrabajadoresSiCambios,
            GestionarParamentrosRed,
            GestionarVersionFirmware,
            GestionarConfiguracion,
            GestionarFuncionesTrabajadores,
            GestionarUCRs,
            GestionarMotivosCodificacion,
            GestionarClientes,
            GestionarAgenda,
            GestionarImagenes,
            NuevaVersionFirmware,
            /// <summary>
            /// These two tracing actions are the ones that read Tiempo.
            /// </summary>
            ActivarSeguimientoFichero,
            ActivarSeguimientoTerminalFichero
        }

        public TipoAccion Accion { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so a new event targets all terminals until IDs
        /// are added.
        /// </summary>
        public List<int> IdTerminales { get; set; } = new List<int>();
        /// <summary>Minutes that the window's logs are copied to file (ActivarSeguimiento*).</summary>
        public int Tiempo { get; set; }
    }

    /// <summary>State of an IP terminal as the configuration service sees it.</summary>
    [Serializable]
    public class NotificarEstadoConfiguracionTerminalIP : PGEvento
    {
        /// <summary>
        /// Apart from IdTerminal, every field is plain text, FechaEstado included, so the receiver
        /// gets values as they were formatted.
        /// </summary>
        public int IdTerminal { get; set; }
        public string Modelo { get; set; }
        public string VersionFirmwareHW { get; set; }
        public string Nombre { get; set; }
        public string Estado { get; set; }
        public string FechaEstado { get; set; }
        public string BDDireccionIP { get; set; }
        public string HWDireccionIP { get; set; }
        public string DireccionMAC { get; set; }
    }

    /// <summary>The configuration service dropped the terminal idTerminal (0: all).</summary>
    [Serializable]
    public class NotificarEliminarConfiguracionTerminalIP : PGEvento
    {
        public int idTerminal { get; set; }
    }
}
