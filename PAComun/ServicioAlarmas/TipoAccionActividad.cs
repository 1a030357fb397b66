/*
 * NoAlterar and TAC_Nada have the same value as Ninguna (0), and the TAA_ names are aliases of
 * Entrada and Salida.
 */
namespace PAComun.ServicioAlarmas
{
    /// <summary>The activity that an attention records.</summary>
    public enum TipoAccionActividad
    {
        Ninguna = 0,
        CONTESTADO = 1,
        Entrada,
        Salida,
        EntradaSalidaOAtender,
        Norma,
        CANCELAR_PRESENCIA_ALARMA_HAB,
        NoAlterar = Ninguna,
        TAC_Nada = Ninguna,
        TAA_EntradaHabitacion = Entrada,
        TAA_SalidaHabitacion = Salida,
        Levantarse,
        Acostarse
    }
}
