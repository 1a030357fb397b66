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
        Evento_Alarma_TemperaturaAmbiente,
        Evento_Estado,
        Evento_Pase_Presencia,
        Evento_Pase_Presencia_Tarjeta,
        Evento_Pase_Presencia_UCR,
        Evento_Reinicio,
        // The names the FSK line's event switch gives the same events (same handling as under the names above).
        Evento_Alarma_Boton = Panico,
        Evento_Alarma_Dispositivo = EntradaBinaria,
        Evento_Alarma_UCR = PulsarteIBLCA,
        Evento_Alarma_Ayuda = IdentificacionAyuda,
        Evento_Alarma_Inactividad = AlarmaInactividad,
        Evento_Alarma_Presencia = SolicitudAyuda,
        Evento_Alarma_Temperatura = AlarmaTemperatura,
        Evento_Alarma_Mobile = PresenciaMedico,
        Evento_Aceptacion_Alarma = Actividad,
        Evento_ActividadUsuario = AusenciaPeriferico,
        Evento_BajaCarga = Recuperada,
        Evento_Boton_Husallasde = AnularAlarma,
        Evento_FalloPeriferico = PerdidaDispositivoSerie,
        Evento_Pase_Control = Identificacion,
        Evento_Pase_Pasillo_Autonomo = CancelarLlamada,
        Evento_Pase_Presencia_Mobile = Acceso,
        Evento_Paso_UCR = KeyFob,
        Evento_Problema_UCR = DesactPulsarte,
    }

    /// <summary>Flags of a terminal event.</summary>
    [Flags]
    public enum FlagsEvento
    {
        Nada = 0,
        /// <summary>The event's time is already in server time (bit 0).</summary>
        HeraDstOptimo = 1,
        Sensores = 2,
        Online = 4,
        NoMostrar = 8,
        DOBON = 16,
        Boton = 32,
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
        CorrupcionFirmware = 2048,
        TieneAlarmasRemotas = 4096,
        HayTerminalHospital = 8192,
        RtcNoConfigurado = 16384,
    }

    /// <summary>The cause flags under the names the IP (NX0370) lines give them.</summary>
    public static class CausaLlamadaFlags
    {
        public const FlagsCausa FueraHoraEN = FlagsCausa.FuerasDeHora;
        public const FlagsCausa CorrupcionFirmware = FlagsCausa.CorrupcionFirmware;
        public const FlagsCausa LeerTodoCuandoTermineLlamada = FlagsCausa.LeerTodoAlAcabar;
        public const FlagsCausa HayPruebasPendientesPorDescarga = FlagsCausa.TX_Pruebas;
        public const FlagsCausa TieneAlarmasRemotas = FlagsCausa.TieneAlarmasRemotas;
        public const FlagsCausa ComprobarCoherenciaTareasTxKoMasivo = FlagsCausa.CambioProgramacionTareas;
        public const FlagsCausa ComprobarCoherenciaPresenciaTerminal = FlagsCausa.CambioProgramacionPresencia;
        public const FlagsCausa ConfiguracionTerminalSeraLeida = FlagsCausa.ReqConf;
        public const FlagsCausa HayTerminalHospital = FlagsCausa.HayTerminalHospital;
        public const FlagsCausa ModoHospitalActual = FlagsCausa.ModoHospital;
        public const FlagsCausa RtcNoConfigurado = FlagsCausa.RtcNoConfigurado;
    }

    /// <summary>The event flags under the names the IP (NX0370) lines give them.</summary>
    public static class EventoFlags
    {
        public const FlagsEvento FechaCorrecta = FlagsEvento.HeraDstOptimo;
    }

    /// <summary>Flags of how a call ended, as the terminal reports them in its cause word.</summary>
    [Flags]
    public enum FlagsMotivoFinalizacion
    {
        Nada = 0,
        Colgada_desde_terminal = 0x8000,
    }

    /// <summary>Operation on the terminal's own firmware.</summary>
    public enum OperacionFirmware
    {
        Validar,
        VERIFICACION = Validar,
        Grabar,
        ACTUALIZACION = Grabar,
    }

    /// <summary>Operation on a peripheral's firmware.</summary>
    public enum OperacionFirmwarePeriferico
    {
        OBTENERVERSION,
        GetVersion = OBTENERVERSION,
        OPPVALIDARUPDATER,
        Validar = OPPVALIDARUPDATER,
        OPPVALIDAR,
        Grabar = OPPVALIDAR,
        OPPACTUALIZAR,
        Actualizar = OPPACTUALIZAR,
        OPPALIVE,
        SolicitarConfiguracion,
    }

    /// <summary>Alarm types of the IP (XML) protocol.</summary>
    public enum TipoAlarmaProtocolo
    {
        Generica,
    }

    /// <summary>Flags of a pendant (UCR) event.</summary>
    [Flags]
    public enum FlagsPulsarte
    {
        Nada = 0,
        Prueba = 1,
        SensorCama = 0x80,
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
    public static class ResultadoOperacionTablaAccesos
    {
        public const byte ErrorBeginNoSincro = 0;
        public const byte ListoParaTransmitir = 1;
    }

    /// <summary>Result of an attention (tag) table operation.</summary>
    public static class ResultadosTablaAccesos
    {
        public const byte FIN_TABLA = ResultadoOperacionTablaAccesos.ErrorBeginNoSincro;
        public const byte OK = ResultadoOperacionTablaAccesos.ListoParaTransmitir;
    }

    /// <summary>Result of programming one parameter.</summary>
    public enum ResultadoTeleprogramacionVal
    {
        ProgramacionCorrecta,
        Ok = ProgramacionCorrecta,
        ParametroInexistente,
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
        /// <summary>Base of the pendant (UCR) slots 1-8 (1001-1008).</summary>
        UCR = 1000,
        /// <summary>Base of the pull-cord slots 1-8 (1101-1108).</summary>
        TIRADOR = 1100,
    }

    /// <summary>Text parameters of a terminal (numbers 2000-2999).</summary>
    public enum ParametroTeleprogTexto
    {
        NOMBRE = 2000,
    }

    /// <summary>Programmable parameters of a Velbevel terminal.</summary>
    public enum ParametroTeleprogramacionVelbevel
    {
        LEER_TIPO_TERMINAL,
    }
}
