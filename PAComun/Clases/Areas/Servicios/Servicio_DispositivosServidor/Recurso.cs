namespace PAComun.Clases.Areas.Servicios.Servicio_DispositivosServidor.ConfiguracionRecursos
{
    /// <summary>Resource types (REC_TipoRecursos.ID) and states of the devices that alarms reach; this build's values.</summary>
    public static class Recurso
    {
        public enum TipoRecurso
        {
            TelefonoDelCentro = -20,
            Android = -68,
            DispositivoMovil = -77,
            Movil = DispositivoMovil
        }
    }
}

namespace PAComun
{
    /// <summary>The same resource types and states under the names the alarm rules use.</summary>
    public static class EnumTipoRecurso
    {
        /// <summary>The two phone terminals (LineaFenbenia.DarTerminal's -5 and -26) that are looked up by their Telefono.</summary>
        public const int TELEFONO = -5, TELEFONO_NO_DISPONIBLE = -26;

        public enum TipoRecurso
        {
            DispositivoTelefonico = Clases.Areas.Servicios.Servicio_DispositivosServidor.ConfiguracionRecursos.Recurso.TipoRecurso.TelefonoDelCentro
        }
    }

    public static class EnumTipoEstadoRecurso
    {
        public enum TipoEstadoRecurso
        {
            Operativo = EstadoRecurso.DISPONIBLE
        }
    }
}
