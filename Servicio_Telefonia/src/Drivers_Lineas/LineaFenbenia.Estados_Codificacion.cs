/*
 * Collects DTMF tones for a coding call, sends the finished request to the service, and handles
 * the service's replies. Tones fill the configured fields one at a time. On the ACTION field, '*'
 * switches to a mode that lists action codes from the database level by level. Once every field is
 * valid, a Codificacion request is sent and its Guid is kept in _EjecucionEsperada.
 * ProcesarEventoCodifiacion then pairs each reply with _ConsultaEsperada or _EjecucionEsperada by
 * reference. _NodoEsperado decides whether the reply is spoken or moves the download state machine
 * on this line, or is forwarded to a node through _CommTerminal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PGNucleo;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using Servicio_Telefonia.Properties;
using Protocolo;
using BD;
using System.Xml.Serialization;
using PAComun.ServicioAlarmas;
using PAComun;
using System.Threading;
using PAComun.SistemaAvisos;
using System.Data.Linq;
using PAComun.ConfiguracionRecursosXML;

namespace Servicio_Telefonia.Drivers_Lineas
{
    partial class LineaFenbenia : LineaLogGenerico, IFSK, IProgramacion, IAccion, IAlarmaOnline
    {
        /// <summary>
        /// Static, so one list is shared by every LineaFenbenia instance rather than held per line.
        /// </summary>
        static List<int> _ListaTerminalesFenbenia = new List<int>() { 3, 4 };
        List<ATControlLineas.Teleprogramacion> _TeleprogsActuales = new List<ATControlLineas.Teleprogramacion>();

        /// <summary>
        /// Pairs an alarm operation with two unsigned parameters; the one-argument constructor
        /// leaves Param1 and Param2 at their default of 0.
        /// </summary>
        class OperacionConParams
        {
            public OperacionAlarma Accion { get; set; }
            public UInt32 Param1 { get; set; }
            public UInt32 Param2 { get; set; }

            public OperacionConParams(OperacionAlarma accion)
            {
                this.Accion = accion;
            }

            public OperacionConParams(OperacionAlarma accion, UInt32 param1, UInt32 param2)
            {
                this.Accion = accion;
                this.Param1 = param1;
                this.Param2 = param2;
            }
        }
        /// <summary>
        /// Per-line list of operations with their parameters, each built as an OperacionConParams.
        /// </summary>
        List<OperacionConParams> _AccionesATX = new List<OperacionConParams>();
        /// <summary>
        /// Terminal model starts at 1 for every new line instance.
        /// </summary>
        UInt16 _ModeloTerminal = 1;

        List<Evento> _ListaEventosPendientes = new List<Evento>();

        /// <summary>
        /// OnDTMFCodificar tests only for CONSULTACODIGOS (browsing action codes); any other value
        /// is treated as field entry. CODIFICANDO is set when browsing ends at the top level and
        /// when the request is sent.
        /// </summary>
        enum EstadoCodificacion { RECIBIENDO, CODIFICANDO, CONSULTACODIGOS, NINGUNO }

        /// <summary>
        /// ProcesarEventoCodifiacion sets COLGAR right before it speaks the result of a coding that
        /// this line entered by tone.
        /// </summary>
        enum EstadoColgarAcabar { NO, COLGAR, ESPERANDOFIN }

        /// <summary>
        /// States of the line's exchange with the terminal; the code below reads only RXCAUSA and
        /// DELAY and moves to FINALIZAR or TXACTIVARCODIFICACIONONLINE through CambiarEstado.
        /// </summary>
        enum EstadoDescarga
        {
            REPOSO,
            DESCOLGANDO,
            TXCAUSA,
            RXCAUSA,
            ESPERANDOLLAMADAS,
            CONVERSACION,
            TXCONECTARAUDIO,
            RXCONECTARAUDIO,
            COLGAR,
            COLGARNORESP,
            COLGANDO,
            FINALIZAR,
            TXMOTIVOFIN,
            RXMOTIVOFIN,
            TXNUMEVENTOS,
            RXNUMEVENTOS,
            TXFECHA,
            RXFECHA,
            TXPETICIONEVENTOS,
            RXPETICIONEVENTOS,
            TXBORRAREVENTOS,
            RXBORRAREVENTOS,
            TXPONERENHORA,
            RXPONERENHORA,
            DELAY,
            INICIARTP,
            LLAMANDOTP,
            TXTRAMATP,
            RXTRAMATP,
            ERRORTP,
            INICIARFW,
            LLAMANDOFW,
            TXTRAMAFW,
            RXTRAMAFW,
            TXVALIDARFW,
            RXVALIDARFW,
            TXACTUALIZARFW,
            RXACTUALIZARFW,
            ERRORFW,
            INICIARFWPERI,
            LLAMANDOFWPERI,
            TXTIPOSPERI,
            RXTIPOSPERI,
            TXTRAMAFWPERI,
            RXTRAMAFWPERI,
            TXVALIDARFWPERI,
            RXVALIDARFWPERI,
            TXACTUALIZARFWPERI,
            RXACTUALIZARFWPERI,
            ERRORFWPERI,
            TXNUMPRUEBAS,
            RXNUMPRUEBAS,
            TXPETICIONPRUEBAS,
            RXPETICIONPRUEBAS,
            TXBORRARPRUEBAS,
            RXBORRARPRUEBAS,
            TXVERUCR,
            RXVERUCR,
            TXVERPERIS,
            RXVERPERIS,
            INICIARDF,
            LLAMANDODF,
            TXTIPODF,
            RXTIPODF,
            TXTRAMADF,
            RXTRAMADF,
            ERRORDF,
            TXACCION,
            RXACCION,
            TXTRAMAACCESOS,
            RXTRAMAACCESOS,
            TXTRAMAATENCION,
            RXTRAMAATENCION,
            TXACTIVARCODIFICACIONONLINE,
            RXACTIVARCODIFICACIONONLINE,
            CODIFICANDO,
            FINPROTOCONV,
            INICIAROVL,
            LLAMANDOOVL,
            TXTRAMAOVL,
            RXTRAMAOVL,
            TXVALIDAROVL,
            RXVALIDAROVL,
            TXACTUALIZAROVL,
            RXACTUALIZAROVL,
            ERROROVL,
            TXRESETOVL,
            RXRESETOVL,
            INICIARCONSULTA,
            LLAMANDOCONSULTA,
            TXTRAMACONSULTA,
            RXTRAMACONSULTA,
            ERRORCONSULTA,
            TXACEPTARYCOLGAR,
            RXACEPTARYCOLGAR,
            INICIARLLAMADA,
            LLAMANDOLLAMADA,
            TXSETALARMA,
            RXSETALARMA,
            ERRORLLAMADA,
            RXMODOCODIFICAR,
            MODOCODIFICACIONCONSULTA,
            NINGUNO
        }

        /// <summary>
        /// Steps of an access-programming exchange, ELEGIR being the extra choice state.
        /// </summary>
        enum EstadoProgramacionAcceso { Seleccionando, Escribiendo, Aplicando, ELEGIR }

        /// <summary>
        /// How a coding is run: DESCONOCIDO until a task or alarm mode is known.
        /// </summary>
        enum ModoCodificacion { DESCONOCIDO, MODO_TAREA, MODO_ALARMA }

        /// <summary>
        /// Digits typed while browsing action codes; cleared after each complete code, whether it
        /// matched or not, and on entering browsing.
        /// </summary>
        string _TonosCodigo = "";
        #region Codificación

        /// <summary>
        /// Handles one tone in coding mode; every tone resets the timeout and stops the buffer. In
        /// browsing mode '#' goes up a level and digits select a child. In field mode '#' restarts
        /// all fields and digits fill the current field until it is long enough to validate. When
        /// the last field validates, the request is sent. Any exception is logged and the tone is
        /// dropped.
        /// </summary>
        private void OnDTMFCodificar(char tono)
        {
            try
            {
                this._TiempoUltimoTono = DateTime.Now;

                // Fetched before both branches; an index outside _ConfiguracionCampos throws, and
                // the catch below only logs it.
                LineaCodificar.CampoCodificacion campoActual = this._ConfiguracionCampos[this._CampoActual];

                ResetTimeout();
                this.StopBuffer();
                Log("Tono Recibido " + tono.ToString());

                if (this._EstadoCodificacion == EstadoCodificacion.CONSULTACODIGOS)
                {
                    if (tono == '#')
                    {
                        // At the top level, '#' leaves browsing and prompts the current field
                        // again. Its value is cleared because it still holds the '*' that opened
                        // browsing.
                        if (!this._IDCodigoPadre.HasValue)
                        {
                            _EstadoCodificacion = EstadoCodificacion.CODIFICANDO; //Fijamos estado aquí para que dé igual que venga del 101 o del 100
                            this.DecirTextoCampo(false);
                            campoActual.Valor = "";
                        }
                        else
                        {
                            // One level up: the parent of the current code becomes the new level,
                            // and a code no longer found in the table falls back to the top level
                            // (null).
                            using (BDDataContext dc = new BDDataContext())
                            {
                                var d = dc.SBA_TipoMotivoAccions.FirstOrDefault(x => x.ID == this._IDCodigoPadre.Value);
                                if (d == null)
                                    this._IDCodigoPadre = null;
                                else
                                    this._IDCodigoPadre = d.IDPadre;

                                DecirCodigos(this._IDCodigoPadre);
                                campoActual.Valor = "";
                            }
                        }
                    }
                    else
                    {
                        this._TonosCodigo += tono.ToString();

                        // A code is looked up only once exactly DigitosAccion digits are typed;
                        // with 3, tones '1','2','5' give "125" on the third tone.
                        if (this._TonosCodigo.Length == this._ControlLineas.Servicio.MiConfiguracion.DigitosAccion)
                        {
                            using (BDDataContext dc = new BDDataContext())
                            {
                                SBA_TipoMotivoAccion accion = this.DarAccion(this._TonosCodigo, dc);

                                // Unknown code: message 2009 is spoken, the digits are cleared and
                                // the same level is listed again, passing true as the second
                                // argument.
                                if (accion == null)
                                {
                                    this.Decir(2009);
                                    this._TonosCodigo = "";
                                    this.DecirCodigos(this._IDCodigoPadre, true);
                                    return;
                                }

                                using (BDDataContext dc2 = new BDDataContext())
                                {
                                    // A code with no children cannot be opened, so the list stays
                                    // at the current level and that code is not selected.
                                    if (dc2.SBA_TipoMotivoAccions.Count(x => x.IDPadre == accion.ID) == 0)
                                    {
                                        this._TonosCodigo = "";
                                        Decir(Resources.LineaCodificar_ElCodigoIndicadoNoContieneMasMotivos);
                                        DecirCodigos(this._IDCodigoPadre, true);
                                        return;
                                    }

                                    // Step down into the chosen code and list its children.
                                    this._IDCodigoPadre = accion.ID;
                                    this._TonosCodigo = "";
                                    DecirCodigos(this._IDCodigoPadre);
                                }
                            }
                        }
                    }
                }
                else
                {
                    bool campoValidado = false;

                    // '#' restarts entry: every field gets back its value from _ValoresInicio,
                    // _CampoActual is set to -1, then SiguienteCampo picks the field to prompt.
                    if (tono == '#')
                    {
                        this._CampoActual = -1;

                        for (int x = 0; x < this._ConfiguracionCampos.Length; x++)
                        {
                            this._ConfiguracionCampos[x].Valor = this._ValoresInicio[x];
                        }

                        this.SiguienteCampo();
                        this.DecirTextoCampo(false);

                        return;
                    }

                    // The tone is appended before the '*' check, so '*' stays in the ACTION value
                    // until browsing clears it.
                    campoActual.Valor += tono.ToString();

                    if (campoActual.Campo == LineaCodificar.CampoCodificacion.TipoCampo.ACCION && tono == '*')
                    {
                        this._EstadoCodificacion = EstadoCodificacion.CONSULTACODIGOS;
                        this._IDCodigoPadre = null;
                        this._TonosCodigo = "";
                        DecirCodigos(this._IDCodigoPadre);
                        return;
                    }

                    // Validation waits until the value reaches Tamano; with Tamano 2 the first
                    // tone only waits and the second calls ValidarCampo. A failed value is cleared
                    // and the same field is asked again.
                    if (campoActual.Valor.Length >= campoActual.Tamano)
                    {
                        Log("Validando " + campoActual.Campo.ToString() + "=" + campoActual.Valor);

                        campoValidado = this.ValidarCampo();

                        if (!campoValidado)
                        {
                            Log("Valor incorrecto");
                            campoActual.Valor = "";
                            this.DecirTextoCampoMal();
                            this.DecirTextoCampo(true);
                        }
                        else
                        {
                            Log("Valor correcto");

                            // True means another field remains to prompt; false means all fields
                            // are filled and the request can be built.
                            if (this.SiguienteCampo())
                            {
                                this.OnCambioEstado();
                                GeneraSilencio(500);
                                this.DecirTextoCampo(true);
                            }
                            else
                            {
                                Log("Petición de campos completada, efectuando codificación");
                                this._EstadoCodificacion = EstadoCodificacion.CODIFICANDO;
                                this.OnCambioEstado();

                                Codificacion peticion = new Codificacion();

                                BDDataContext dc = new BDDataContext();

                                // A non-numeric or empty PERSONAL value sends the request with
                                // IDPersona null instead of failing.
                                string personaId = this._ConfiguracionCampos
                                    .FirstOrDefault(x => x.Campo == LineaCodificar.CampoCodificacion.TipoCampo.PERSONAL).Valor;
                                int id = 0;
                                if (int.TryParse(personaId, out id))
                                {
                                    peticion.IDPersona = id;
                                }
                                else
                                {
                                    peticion.IDPersona = null;
                                }
                                // These lookups expect an ACTION, HABITACION and CAMA field to be
                                // configured and their codes to resolve. Otherwise a null
                                // dereference, or int.Parse on a non-numeric bed, ends in the
                                // catch and no request is sent.
                                peticion.IDAccion = this.DarAccion(this._ConfiguracionCampos.FirstOrDefault(x => x.Campo ==
                                                        LineaCodificar.CampoCodificacion.TipoCampo.ACCION).Valor, dc).ID;
                                peticion.IDHabitacion = this.DarHabitacion2(this._ConfiguracionCampos
                                                            .FirstOrDefault(x => x.Campo == LineaCodificar.CampoCodificacion.TipoCampo.HABITACION).Valor, dc).ID;
                                peticion.Cama = int.Parse(this._ConfiguracionCampos.FirstOrDefault(x => x.Campo ==
                                                        LineaCodificar.CampoCodificacion.TipoCampo.CAMA).Valor);

                                // The terminal resource is optional; when the phone has none,
                                // IDRecursoMedio is left unset.
                                REC_Recurso terminal = ATControlLineas.DarDect(_Telefono, dc);
                                if (terminal != null)
                                {
                                    peticion.IDRecursoMedio = terminal.ID;
                                }

                                peticion.FechaCodificacion = DateTime.Now;

                                // The Guid lets ProcesarEventoCodifiacion recognise the matching
                                // RespuestaCodificacion. Setting _NodoEsperado to null makes that
                                // reply be spoken on this call rather than forwarded.
                                Guid guid = this._ControlLineas.Servicio.EjecutarCodificacion(peticion);
                                this._EjecucionEsperada = guid;
                                this._NodoEsperado = null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PGLog.LogError("Error procesando DTMF", e);
            }
        }

        /// <summary>
        /// Handles replies from the service; each kind is acted on only when its Referencia matches
        /// the pending Guid, so stale or foreign replies are ignored.
        /// </summary>
        private void ProcesarEventoCodifiacion(PGEvento evento)
        {
            if (evento is RespuestaConsultaTarjeta)
            {
                RespuestaConsultaTarjeta r = evento as RespuestaConsultaTarjeta;

                // The pending card query is cleared on a match, so a repeated reply with the same
                // reference is ignored.
                if (this._ConsultaEsperada != null && this._ConsultaEsperada == r.Referencia)
                {
                    this._RespuestaCodificacion = r.Resultado;
                    this._ConsultaEsperada = null;

                    // With no node waiting, the reply drives this line's download state, and only
                    // while in RXCAUSA or DELAY; in any other state it is stored and nothing else
                    // happens.
                    if (this._NodoEsperado == null)
                    {
                        if (this._EstadoDescarga == EstadoDescarga.RXCAUSA || this._EstadoDescarga == EstadoDescarga.DELAY)
                        {
                            if (r.Resultado == RespuestaConsultaTarjeta.ResultadoConsulta.PERSONANOEXISTE)
                            {
                                this.CambiarEstado(EstadoDescarga.FINALIZAR);
                                return;
                            }
                            else if (r.Resultado == RespuestaConsultaTarjeta.ResultadoConsulta.PERSONACORRECTA)
                            {
                                // Both branches go to the same state, so the 265 version threshold
                                // does not change the outcome here.
                                if (this._VersionTerminal >= 265)
                                {
                                    this.CambiarEstado(EstadoDescarga.TXACTIVARCODIFICACIONONLINE);
                                    return;
                                }
                                else
                                {
                                    //Temporalmente le mandamos la codificación online pero vemos después del mensaje lo que hacemos
                                    this.CambiarEstado(EstadoDescarga.TXACTIVARCODIFICACIONONLINE);
                                    return;
                                }
                            }
                            else if (r.Resultado == RespuestaConsultaTarjeta.ResultadoConsulta.PERSONAOTRASACCIONES)
                            {
                                this.CambiarEstado(EstadoDescarga.TXACTIVARCODIFICACIONONLINE);
                                return;
                            }
                            else if (r.Resultado == RespuestaConsultaTarjeta.ResultadoConsulta.PERSONANOTIENEACCIONES)
                            {
                                this.CambiarEstado(EstadoDescarga.FINALIZAR);
                                return;
                            }
                            else if (r.Resultado == RespuestaConsultaTarjeta.ResultadoConsulta.PERSONACADUCADA)
                            {
                                this.CambiarEstado(EstadoDescarga.FINALIZAR);
                                return;
                            }
                        }
                    }
                    else //Nodo pasado (consulta desde operativos)
                    {
                        // The query result is sent to the waiting node as a single byte taken from
                        // the enum value.
                        NotificacionConsultaAccionTarjeta n = new NotificacionConsultaAccionTarjeta(this._NodoEsperado.Value, (byte)r.Resultado);

                        Thread.Sleep(500); //Un delay para que el teléfono esté recibiendo

                        this._CommTerminal.EnviarPeticion(n);
                        // Cleared after sending, so later replies take the local path unless a new
                        // node is set.
                        this._NodoEsperado = null;
                        return;
                    }
                }
            }
            else if (evento is RespuestaCodificacion)
            {
                RespuestaCodificacion r = evento as RespuestaCodificacion;

                if (this._EjecucionEsperada != null && this._EjecucionEsperada == r.Referencia)
                {
                    if (this._NodoEsperado == null)
                    {
                        this.StopBuffer();
                        // The line is marked to hang up, then one message is chosen: 2010 for
                        // success, 2015 and 2016 for those two errors, 2011 for any other result.
                        this._ColgarAlAcabar = EstadoColgarAcabar.COLGAR;

                        if (r.Resultado == RespuestaCodificacion.ResultadoCodificacion.EXITO)
                            this.Decir(2010);
                        else if (r.Resultado == RespuestaCodificacion.ResultadoCodificacion.ERROR_RESULTADOESPERADO)
                            this.Decir(2015);
                        else if (r.Resultado == RespuestaCodificacion.ResultadoCodificacion.ERROR_PERSONANOEXISTE)
                            this.Decir(2016);
                        else
                            this.Decir(2011);
                    }
                    else
                    {
                        // Replies for a node are forwarded with the result as a byte instead of
                        // being spoken.
                        NotificarResultadoCodificacion h = new NotificarResultadoCodificacion(
                            this._NodoEsperado.Value, (byte)r.Resultado);

                        this._NodoEsperado = null;

                        this._CommTerminal.EnviarPeticion(h);
                    }
                    // Cleared on both paths, so a duplicate reply with the same Guid is ignored.
                    this._EjecucionEsperada = null;
                    return;
                }
            }
            else if (evento is RespuestaAccionesPendientes)
            {
                RespuestaAccionesPendientes r = evento as RespuestaAccionesPendientes;

                // Pending actions are sent only to a waiting node; without one, the reply just
                // clears the pending Guid.
                if (this._EjecucionEsperada != null && this._EjecucionEsperada == r.Referencia)
                {
                    if (this._NodoEsperado != null)
                    {
                        using (BDDataContext dc = new BDDataContext())
                        {
                            var accionesPendientes = r.AccionesPendientes;

                            // At most 9 entries are sent; with 12 pending, only the first 9 in the
                            // reply's order go out.
                            if (accionesPendientes.Count > 9)
                            {
                                accionesPendientes = accionesPendientes.Take(9).ToList();
                            }

                            List<CodificacionPendiente> pendientes = new List<CodificacionPendiente>();

                            foreach (var accion in accionesPendientes)
                            {
                                CodificacionPendiente cod = new CodificacionPendiente();

                                cod.ID = (uint)accion.IDAviso;

                                // Notifications are type 0 and carry their own text. Other notice
                                // types are type 1 and carry "T:" plus the zone name. Both are cut
                                // to 18 characters.
                                if (accion.Tipo == SATipoAviso.Notificación)
                                {
                                    cod.Tipo = 0;

                                    if (accion.Texto.Length > 18)
                                    {
                                        // The shortened text is written back into the action
                                        // object from the reply, not into a copy.
                                        accion.Texto = accion.Texto.Substring(0, 18);
                                    }

                                    // Code page 1251 is single-byte, so 18 characters give at most
                                    // 18 bytes.
                                    cod.Nombre = Encoding.GetEncoding(1251).GetBytes(accion.Texto);
                                }
                                else
                                {
                                    cod.Tipo = 1;

                                    PLA_Zona zona = dc.PLA_Zonas.FirstOrDefault(x => x.ID == accion.IDZona);

                                    string texto = "T:";
                                    if (zona != null)
                                    {
                                        texto += zona.Nombre;
                                    }
                                    else
                                    {
                                        // Used when the notice's zone is not in PLA_Zonas.
                                        texto += Resources.LineaFenbenia_PruebaDesconocida;
                                    }

                                    // The 18-character limit includes the "T:" prefix; a
                                    // 20-character zone name keeps only its first 16 characters.
                                    if (texto.Length > 18)
                                    {
                                        texto = texto.Substring(0, 18);
                                    }

                                    cod.Nombre = Encoding.GetEncoding(1251).GetBytes(texto);
                                }

                                pendientes.Add(cod);
                            }

                            NotificacionPendientes a = new NotificacionPendientes(this._NodoEsperado.Value, pendientes);

                            Thread.Sleep(1000); //Un delay para que el teléfono esté recibiendo

                            // Transmission is started and reset before the request is sent, in
                            // that order.
                            this._CommTerminal.IniciarTransmision();
                            this._CommTerminal.Reset();
                            this._CommTerminal.EnviarPeticion(a);
                        }
                    }
                    // Cleared whether or not a node was waiting, so each request is answered at
                    // most once.
                    this._EjecucionEsperada = null;
                }
            }
        }
        #endregion
    }
}
