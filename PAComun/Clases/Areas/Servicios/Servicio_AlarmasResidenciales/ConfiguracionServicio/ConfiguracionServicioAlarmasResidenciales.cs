using PGNucleo;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Enum;

namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio
{
    /// <summary>How the green button's tasks are done: with an entry and an exit, at once, or not at all.</summary>
    public enum TModoRealizacionTareasBVerde
    {
        Nada,
        EntradaSalida,
        Todo
    }

    /// <summary>
    /// Configuration of the alarm engine (part 016, IDServicio 5). Minutes of association: how far apart in time an
    /// attention, coding or re-trigger may be from an alarm to be joined to it (0: no limit).
    /// </summary>
    public partial class ConfiguracionServicioAlarmasResidenciales : PGConfiguracion
    {
        public int MinutosAsociacionAtencion { get; set; }

        public int MinutosAsociacionCodificacion { get; set; }

        public int MinutosAsociacionRedisparo { get; set; }

        /// <summary>Minutes after which a DECT or card coding with no action is given up.</summary>
        public int MinutosCodificacionDECTTarjeta { get; set; }

        /// <summary>Hours after which queued attentions and codings become micro-notices.</summary>
        public int HorasEsperaGeneradorMicroavisos { get; set; }

        /// <summary>Hours back within which the triggers of pending actions are notified again.</summary>
        public int HorasParaRecuperarTareasProgramadas { get; set; } = 1;

        /// <summary>Hours a terminal may go without downloading before an incidence is raised.</summary>
        public int MaximoHorasSinDescarga { get; set; } = 24;

        public bool PermitirCodificacionDiferida { get; set; }

        /// <summary>Base address of the alarm export (ExportarDatos types); empty: the shipped placeholder.</summary>
        public string UrlExportacionAlarmas { get; set; }

        public bool ObligatorioPresenciaParaAtenderAlarma { get; set; }

        public TPresenciaParaAtenderTareas PresenciaParaAtenderTareas { get; set; }

        /// <summary>Programs the attention cards' permissions on the terminals (TablaAcceso).</summary>
        public bool ProgramarPermisosTarjetas { get; set; }

        public bool ActivarSiguemeNormal { get; set; }

        public bool ActivarSiguemeMedico { get; set; }

        public bool ActivarSiguemeBanyo { get; set; }

        public bool ActivarSiguemeMonitor { get; set; }

        public bool ActivarSiguemeAyuda { get; set; }

        public int? BotonVerdeCodigoAccionPorDefecto { get; set; }

        public TModoRealizacionTareasBVerde BotonVerdeModoTarea { get; set; }

        public bool BotonVerdeAutocodificacion { get; set; }

        public bool BotonVerdeRequiereCodigoCama { get; set; }

        public int BotonVerdeTiempoMaximoTarea { get; set; }
    }
}
