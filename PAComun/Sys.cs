namespace PAComun
{
    /// <summary>The numbers the IP terminals (-500/-516) and their messages use: the types of what hangs from them
    /// (NewNX0030, NewNX0320 and NX1301 as the IP terminal configuration service numbers them, Telefono the centre's
    /// phone; the others are this build's choice), the alarm-type mask of an alarm message and the alarm types it gives
    /// (as LineaFenbeniaTerminalIP's note translates them), and the offsets of the coding items (parameter ID + 2^30,
    /// list value ID + 2^29, as the service codes them).</summary>
    public static class Sys
    {
        public enum NewTiposRecursos
        {
            NewNX0004 = -704,
            NewNX0005 = -705,
            NewNX0007 = -707,
            NewNX0008 = -708,
            NewNX0009 = -709,
            NewNX0011 = -711,
            NewNX0014 = -714,
            NewNX0015 = -715,
            NewNX0016 = -716,
            NewNX0017 = -717,
            NewNX0019 = -719,
            NewNX0020 = -720,
            NewNX0021 = -721,
            NewNX0022 = -722,
            NewNX0023 = -723,
            NewNX0024 = -724,
            NewNX0025 = -725,
            NewNX0026 = -726,
            NewNX0027 = -727,
            NewNX0028 = -728,
            NewNX0029 = -729,
            NewNX0030 = -508,
            NewNX0031 = -731,
            NewNX0061 = -761,
            NewNX0081 = -781,
            NewNX0103 = -703,
            NewNX0320 = -513,
            NX1301 = -82,
            Telefono = Clases.Areas.Servicios.Servicio_DispositivosServidor.ConfiguracionRecursos.Recurso.TipoRecurso.TelefonoDelCentro
        }

        /// <summary>Image (IDImagen) of an alarm raised by a pressed button.</summary>
        public enum NewRecursoAlarmaLinea
        {
            NewBotonPulsado = 1
        }

        /// <summary>Bits of an alarm message's TipoMascara: 1 residential, 2 hospital (button), 4 help, 8 doctor.</summary>
        public enum MascaraTipoAlarma
        {
            Residencial = 1,
            Boton = 2,
            Ayuda = 4,
            Medico = 8
        }

        public enum NewMascaraTipoAlarma
        {
            NewAlarmaResidencial = MascaraTipoAlarma.Residencial
        }

        /// <summary>Alarm types (SBA_TipoAlarmas.ID) an alarm message gives: mask 0 → 1, 4 → 4, 8 → 5, 8+4 → 7.</summary>
        public enum TiposAlarma
        {
            NewAlarmaResidencial = 1,
            NewAlarmaHospital = 2,
            NewAlarmaAyudaHospital = 4,
            NewAlarmaMedico = 5,
            NewAlarmaAyuda = 6,
            NewAlarmaAyudaMedico = 7
        }

        public enum NewItemsCodificacion
        {
            NewItemLista = 1 << 29,
            NewParametroCodificacion = 1 << 30
        }
    }
}
