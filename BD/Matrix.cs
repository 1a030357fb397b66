namespace BD
{
    // Codes of the access-control hubs' own database (NexControl) and the resource types that part 031 names.

    /// <summary>Element types of a hub (<c>_Elemento.IdTipo</c>): 1 a reader, 2 a relay module output, 14 a UCR reader, 21 a call reader, 39 the asset control point (the numbers the code writes).</summary>
    public enum enumTipoElemento
    {
        NX0346_LectorPrincipal = 1,
        NX0346_ModuloRele = 2,
        NX0346_Concentrador_Entradas = 3,
        NX0346_Concentrador_Integrador = 4,
        NX0346_ControlAlarmaAccesos = 5,
        NX0346_ControlLlamada = 6,
        NX0346_LectorVideoPortero_v100 = 21,
        NX0346_TecladoRemoto = 8,
        NX0410_LectorPrincipalActivos = 1,
        NX0410_LectorUCRActivos = 14,
        NX0410_PuntoControlActivos = 39,
        NX0410_TecladoActivos = 12,
        NX0410_TecladoRemotoActivos = 13,
    }

    /// <summary>Parameters of a hub element (<c>_ParametroElemento.Orden</c>).</summary>
    public enum enumParametro
    {
        NX0346_NumSerie = 0,
        NX0346_PosicionRele = 1,
        NX0346_PosicionEntrada = 1,
        NX0346_NumPulsosAccesopuerta = 2,
        NX0346_DuracionPulsoON = 3,
        NX0346_DuracionPulsoOFF = 4,
        NX0346_CalendarioAccesoLibre_1 = 5,
        NX0346_CalendarioAccesoLibre_2 = 6,
        NX0346_CalendarioAccesoLibre_3 = 7,
        NX0346_ModoECR = 8,
        NX0346_TiempoReapertura = 9,
        NX0346_ModoApertura = 10,
        NX0346_TiempoMinimoPermanencia = 11,
        NX0346_TiempoMaxPermanencia = 12,
        NX0346_ModoSeguridad = 13,
        NX0346_TiempoValidezPulso = 14,
        NX0346_TiempoEntreComprAccesos_2 = 15,
        NX0346_ClaseControlLlamada = 16,
        NX0346_NumSerieLectorAlarma = 17,
        NX0346_NumSerieEntradaAlarma = 18,
        NX0346_PosicionEntradaAlarma = 19,
        NX0346_ZonaControlAlarmaAccesos = 20,
        NX0410_DireccionIP = 21,
        NX0410_DispositivoEspecial = 22,
        NX0410_Funcionalidad = 23,
        NX0410_InicMarcDirecta = 24,
        NX0410_MarcacionAbrev0 = 25,
        NX0410_MarcacionAbrev1 = 26,
        NX0410_MarcacionAbrev2 = 27,
        NX0410_MarcacionAbrev3 = 28,
        NX0410_MarcacionAbrev4 = 29,
        NX0410_MarcacionAbrev5 = 30,
        NX0410_MarcacionAbrev6 = 31,
        NX0410_MarcacionAbrev7 = 32,
        NX0410_MarcacionAbrev8 = 33,
        NX0410_MarcacionAbrev9 = 34,
    }

    /// <summary>Source position of a connection between hub elements (<c>_ConexionElementos.IdPosicionOrigen</c>).</summary>
    public enum enumTipoConexionOrigen
    {
        NX0346_RELE = 1,
        NX0346_SALIDA_2 = 2,
        NX0346_SALIDA_LECTORPORTERO_1 = 3,
        NX0346_SALIDA_LECTORPORTERO_2 = 4,
        NX0346_SALIDA_LECTORPORTERO_3 = 5,
    }

    /// <summary>Target position of a connection between hub elements (<c>_ConexionElementos.IdPosicionDestino</c>).</summary>
    public enum enumPosicionConexion
    {
        NX0346_RELE_1 = 1,
    }

    public partial class REC_Recurso
    {
        /// <summary>Resource types (REC_TipoRecursos) of the hubs, their readers and the cards.</summary>
        public enum Tipo
        {
            NX0410 = -20,
            NX0346 = -49,
            NX0120 = -120,
            Asignable_Tarjetas = -3,
            Reservado3_TarjetaEntrada = -60,
            NX0100_ANT = -61,
            NX0160_EtiquetasProteccion = -62,
            PL3000_Lector = -63,
            PL3000_Portero = -64,
        }
    }

    public partial class PLA_Zona
    {
        /// <summary>Zones of reserved IDs.</summary>
        public enum IdentificadoresReservados
        {
            ZonaPublica = -1,
            ZonasAcceso = -2,
        }
    }

    /// <summary>Alarm types (SBA_TipoAlarmas) that the hubs raise.</summary>
    public static class REC_Alarma
    {
        public enum TipoAlarma
        {
            AlarmaPersonal = 1,
            Tamper = 7,
        }
    }
}
