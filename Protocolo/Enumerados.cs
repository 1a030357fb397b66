using System;

namespace Protocolo
{
    /// <summary>Origen of an event sent by a terminal.</summary>
    public enum Origen
    {
        Boton,
        Tarjeta,
        TarjetaHabitacion,
        TarjetaDemasiadoPronto,
        Acceso,
        AccionamientoPasillo,
        Actividad,
        AlarmaInactividad,
        AlarmaTemperatura,
        AlimCorteSuministro,
        AlimFinCorteSuministro,
        AnularAlarma,
        AusenciaPeriferico,
        CancelarAreasPrivadas,
        CancelarLlamada,
        DesactPulsarte,
        EntradaBinaria,
        ErrorArranque,
        FinProgramacion,
        Identificacion,
        IdentificacionAyuda,
        InaTarBat,
        InaTarRes,
        KeyFob,
        Panico,
        Parametrizaciones,
        PerdidaDispositivoSerie,
        PresenciaMedico,
        PRUEBAS,
        PulsarteIBLCA,
        PulsarteIBLCA_bateria,
        Recuperada,
        SolicitudAyuda,
        Tamper,
    }

    /// <summary>Flags of a terminal event.</summary>
    [Flags]
    public enum FlagsEvento
    {
        Nada = 0,
        Boton = 1,
        Sensores = 2,
        Online = 4,
        NoMostrar = 8,
        DOBON = 16,
        HeraDstOptimo = 32,
        OmitirAlarmar = 64,
        Adicion = 128,
        Adicion_Backup = 256,
        Adicion_Pasillo_Pendiente = 512,
        Ninguno = Nada
    }

    /// <summary>Flags of the cause a terminal gives for its call.</summary>
    [Flags]
    public enum FlagsCausa
    {
        Nada = 0,
        ProgramsDone = 1,
        ErrProgram = 2,
        ReqConf = 4,
        TX_Pruebas = 8,
        Teleupdate = 16,
        RX_Overlay = 32,
        ModoHospital = 64,
        LeerTodoAlAcabar = 128,
        FuerasDeHora = 256,
        CambioProgramacionTareas = 512,
        CambioProgramacionPresencia = 1024,
    }

    /// <summary>Flags of a pendant (UCR) event.</summary>
    [Flags]
    public enum FlagsPulsarte
    {
        Nada = 0,
        Prueba = 1,
    }

    /// <summary>Flags of a terminal reply.</summary>
    [Flags]
    public enum FlagsRespuesta
    {
        Nada = 0,
    }

    /// <summary>Why a conversation with a terminal ended.</summary>
    public enum MotivoFinalizacion
    {
        Normal,
        Abortada,
        Rechazada,
        FINALIZACIONCICLO,
        FINPARATX,
        TerminalNoEncontrado,
        ErrorMemoria,
        Correcto,
        OK = Correcto,
        SATISFACTORIO = Correcto,
        TERMINADO,
        CorrectoServicioFin,
        TerminarTodas,
        SoloLlamada,
        USUARIO,
        USUARIOANULA,
        COMUNICACIONESOLICITADA,
        ColgadoDesdeTerminal,
        Alarma,
        PruebaSupervision,
        Error,
        ErrorCausa,
        CODIGOERR,
        ERROR_PROGRAMANDO,
        ERRAUDIO,
        NoSeRecibioVoz,
        Calidad,
        NoDisponible,
        ResourceNotFoundException,
        Desconocido
    }

    /// <summary>Action a terminal performs on an alarm.</summary>
    public enum OperacionAlarma
    {
        ACEPTAR,
        QuitarAlarma,
        KAT,
        Sirena,
        Sirena_ON,
        Sirena_OFF,
        Prueba,
        RESET,
        Custom,
        EncenderLuxup,
        ApagarLuxup,
        EncenderLuzVigilancia,
        ApagarLuzVigilancia,
        EncenderRelep,
        PararEncender,
        PararApagar,
        EnviarSecuencial,
        EnviarSinParar,
        ImprimirJusitifcanteAlarma,
        REFRESCARPERIFERICOS,
        ANULAR_EMAS,
        CERRAR_ABRIR_ZONA,
        ESCENARIO_ACTIVAR,
        RESTABLECER_ZONA,
        RETARDO_ACTIVAR,
        RETARDO_DESACTIVAR,
    }

    /// <summary>Operation on an access table of a terminal.</summary>
    public enum OperacionTablaAccesos
    {
        VALIDAR,
        BORRAR,
        CONFIRMAR,
        BeginNoSync,
        BeginClearGlobal,
        CommitWrite,
    }

    /// <summary>Result of an access table operation.</summary>
    public enum ResultadoOperacionTablaAccesos
    {
        ListoParaTransmitir,
        ErrorBeginNoSincro,
    }

    /// <summary>Result of programming one parameter.</summary>
    public enum ResultadoTeleprogramacionVal
    {
        ProgramacionCorrecta,
        Ok = ProgramacionCorrecta,
    }

    /// <summary>Kind of pendant (UCR).</summary>
    public enum TipoUCR
    {
        Pulsador,
    }

    /// <summary>Activity reported by a presence sensor.</summary>
    public enum TipoActividad
    {
        Entrada,
        Salida,
        Acostado,
        Levantando,
    }

    /// <summary>Audio control request to a terminal.</summary>
    public enum ControlAudio
    {
        Conectar,
        Desconectar,
        ASOCIAR,
        ASOCIAR_LLAMADA_FULL,
        TX_Activar,
    }

    /// <summary>Value asked of a terminal.</summary>
    public enum ConsultaDato
    {
        ALIVE,
        Estado,
    }

    /// <summary>What a wired input of a terminal does.</summary>
    public enum PosibleAccionEntradaCableada
    {
        AbrirPuerta,
        TransferirEstado,
    }

    /// <summary>Programmable parameters of a terminal.</summary>
    public enum ParametroTeleprog
    {
        TELEFONO,
    }

    /// <summary>Programmable parameters of a Velbevel terminal.</summary>
    public enum ParametroTeleprogramacionVelbevel
    {
        LEER_TIPO_TERMINAL,
    }
}
