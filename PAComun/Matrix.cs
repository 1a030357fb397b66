using System.Linq;
using BD;

namespace PAComun
{
    // Codes of the access-control hubs' integration (part 031).

    /// <summary>Resource types (REC_TipoRecursos) of presence cards, alarm transmitters and placeholders.</summary>
    public enum TiposRecursos
    {
        PHONY = 0,
        TarjetasPresencia_3 = -3,
        TarjetasPresencia_5 = -5,
        TarjetasPresencia_6 = -6,
        TransmisioresDeAlarma = -30,
        TrasmisoresTelemandoRoamAlert = -31,
    }

    /// <summary>Result of a card pass as the hub stores it (<c>_PasoTarjeta.Resultado</c>).</summary>
    public enum TipoResultadosMarca
    {
        ERROR_DESCONOCIDO = 0,
        TarjetaDesconocida_TarjeteroDesconocido = 1,
        Presencia = 2,
        TarjetaDesconocida_TarjeteroDesconocido_2 = 3,
    }

    /// <summary>Incidence types (REC_TipoIncidencias) that the hubs report.</summary>
    public enum Incidencia
    {
        BateriaBajaReceptor = 20,
        TagNoConfigurado = 21,
        // The telephony service's terminals (this build's numbers, after REC_Incidencia's 40-47).
        BateriaBajaUCR = 48,
        FalloSupervisionUCR = 49,
        DispositivoInalambricoNoemparejado = 50,
        DispositivoConectado = 51,
        DesconexionTerminal = 52,
    }

    /// <summary>Hub codes of element types and resource types.</summary>
    public static class Comun
    {
        public enum TIPO_ELEMENTO
        {
            Supervisor_puntos = 39,
            CierreContactoSeco = 5,
            Control_Llamada_Entrante = 6,
            Teclado = 12,
        }

        public enum TIPO_RECURSO
        {
            Lector_RFID_NX0125 = -17,
        }
    }

    /// <summary>Order (<c>_ParametroElemento.Orden</c>) of each parameter of a hub element.</summary>
    public static class ConstantesParametrosElemento
    {
        public const int NSERIE_MODULO_ES = 0;
        public const int SALIDA_MODULO_ES = 1;
        public const int NUMERO_CICLOS = 2;
        public const int DURACION_PULSO_ON = 3;
        public const int DURACION_PULSO_OFF = 4;
        public const int RTC_Calendario_Apertura = 5;
        public const int ENTRADA_MODULO_ES = 1;
        public const int TIPO_SENSOR_P_ABIERTA = 2;
        public const int GENERAR_ALARMA_P_ABIERTA = 3;
        public const int GENERAR_ALARMA_A_FORZADA = 4;
        public const int TIEMPO_PUERTA_ABIERTA = 5;
        public const int TIEMPO_APERTURA_FORZADA = 6;
        public const int MENSAJE = 7;
        public const int RECURSO = 0;
        public const int RECURSO_ASOCIADO = 1;
        public const int PUNTO_CONTROL_RECURSOS = 0;
        public const int NSERIE_TECLADO = 0;
        public const int FUNCIONALIDAD = 1;
        public const int TECLADO_INVERTIR_TECLA_ACEPTAR = 2;
        public const int MARCACION_DIRECTA = 3;
        public const int MARCACION_ABREVIADA_0 = 4;
    }

    /// <summary>The extra fields (PAC_Configuracion_CamposExtras) of one row of a managed table.</summary>
    public class DatosInfoPersonalizada
    {
        private int _ID;

        public string TablaGestionada { get; set; }

        public void LeerDatosDeBD(int id)
        {
            _ID = id;
        }

        /// <summary>The value of the column campo of the row read, as text (null when none).</summary>
        public string GetValorCampo(string campo)
        {
            using (BDDataContext dc = new BDDataContext())
                return dc.ExecuteQuery<string>("SELECT CAST(" + campo + " AS TEXT) FROM " + TablaGestionada + " WHERE IDPersona = {0}", _ID).FirstOrDefault();
        }
    }
}
