/*
 * Handles the call side of a VoIP line driver: screening incoming calls, choosing the first
 * protocol step once a call is answered, passing received FSK data to the terminal protocol, and
 * hanging up. OnLlamando either answers busy or accepts and stores the caller number in _Telefono.
 * OnDescolgar then clears all per-call state and calls CambiarEstado with a starting state. That
 * state depends on whether the service dialled out (_EstadoDescarga is one of the LLAMANDO*
 * states) or a call registered with _ControlLineas was expected. OnFSK and OnFinBuffer then feed
 * _CommTerminal under lock(this) until Colgar sets _Colgando. Two static helpers fold one byte at
 * a time into a 16-bit CRC.
 */
using System;
using System.Threading;
using System.Linq;
using Protocolo;
using VoIP;
using PGNucleo;
using PAComun;
using PAComun.ServicioTelefonia;
using PAComun.ServicioAlarmas;
using BD;
using PAComun.ConfiguracionRecursosXML;
using static Servicio_Telefonia.ATControlLineas;

namespace Servicio_Telefonia.Drivers_Lineas
{
    partial class LineaFenbenia : LineaLogGenerico, IFSK, IProgramacion, IAccion, IAlarmaOnline
    {
        /// <summary>
        /// Runs once the line is off-hook. Every path ends in one of two ways: a CambiarEstado
        /// call, or Colgar after the teleprogramming entries are marked as failed.
        /// </summary>
        public override void OnDescolgar(string CallID)
        {

            // Clears everything left from the previous call before the branch is chosen. Setting
            // _Colgando back to false is what lets OnFSK and OnFinBuffer process data again.
            _CommTerminal.Reset();
            _NReintentos = 0;
            _Colgando = false;
            _LineaAsociada = null;
            _FueraDeHora = false;
            _EsAutochk = false;
            _PruebasPendientes = false;
            _LeerTodoAlAcabar = false;
            _CIUMal = false;
            _Motivo = MotivoFinalizacion.SATISFACTORIO;
            _HayTarjeta = false;
            _TeleprogKeepAlive = false;
            _NumTramasEnviadas = 0;
            _Audio = false;
            _VolverAConv = false;
            _EntrarEnModoCodificacionAlAcabar = false;
            _ListaEventosPendientes.Clear();
            _AccionesATX.Clear();
            // Stays ERROR unless the CODIFICACION branch below replaces it with the value carried
            // by the expected call.
            _RespuestaCodificacion = RespuestaConsultaTarjeta.ResultadoConsulta.ERROR;
                        
            Log("Descolgado");
            // A call placed by this service that was answered starts with the TXSETALARMA step,
            // with 5 passed as the interval.
            if (_EstadoDescarga == EstadoDescarga.LLAMANDOLLAMADA)
            {
                _NReintentos = 0;
                CambiarEstado(EstadoDescarga.TXSETALARMA, 5, EstadoDescarga.TXSETALARMA);
            }
            else
            {
                LlamadaEsperada le;
                // The bool result is not used. Only the out value le decides the branch, and a
                // null le means no call is registered for this number.
                _ControlLineas.HayLlamadaEsperada(_Telefono, out le);
                // Only NORMAL, ALARMADIRECTA and CODIFICACION expected calls are handled here. Any
                // other type, or no registration at all, falls through to the outgoing-call and
                // default handling below.
                if (le != null && (le.TipoLlamada == LlamadaEsperada.TTipoLlamada.NORMAL || le.TipoLlamada == LlamadaEsperada.TTipoLlamada.ALARMADIRECTA || le.TipoLlamada == LlamadaEsperada.TTipoLlamada.CODIFICACION))
                {
                    if (le.TipoLlamada == LlamadaEsperada.TTipoLlamada.NORMAL)
                    {
                        // Stamps the start of the wait and marks no call in progress. The
                        // configured TiempoMaxRespuesta is paired with COLGARNORESP, and the
                        // control object is told which line picked up the expected call.
                        _TiempoEsperandoLlamadas = DateTime.Now;
                        _LlamadaEnCurso = false;
                        CambiarEstado(EstadoDescarga.ESPERANDOLLAMADAS, _ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, EstadoDescarga.COLGARNORESP);
                        _ControlLineas.LlamadaEsperadaRecibida(le, this);
                    }
                    else if (le.TipoLlamada == LlamadaEsperada.TTipoLlamada.ALARMADIRECTA)
                    {
                        _ControlLineas.LlamadaEsperadaRecibida(le, this);
                        // The return value tells whether the direct alarm call is internal.
                        // Internal calls go straight to connecting audio; others wait like a
                        // NORMAL call.
                        bool llamadainterna = _ControlLineas.OnLlamadaDirectaDescolgada(this);
                        _Audio = true;
                        _NReintentos = 0;
                        // Transmission to the terminal is started before the state change, for
                        // both the internal and the external case.
                        _CommTerminal.IniciarTransmision();
                        if (llamadainterna)
                        {
                            CambiarEstado(EstadoDescarga.TXCONECTARAUDIO, 5, EstadoDescarga.FINPROTOCONV);
                        }
                        else
                        {
                            _TiempoEsperandoLlamadas = DateTime.Now;
                            _LlamadaEnCurso = false;
                            CambiarEstado(EstadoDescarga.ESPERANDOLLAMADAS, _ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, EstadoDescarga.COLGARNORESP);
                        }
                        
                    }
                    else if (le.TipoLlamada == LlamadaEsperada.TTipoLlamada.CODIFICACION)
                    {
                        // Extra must hold a boxed int and Extra2 a boxed ResultadoConsulta;
                        // otherwise these unboxing casts throw.
                        _IDPersonaTarjeta = (int)le.Extra;
                        _RespuestaCodificacion = (RespuestaConsultaTarjeta.ResultadoConsulta)le.Extra2;
                        CambiarEstado(EstadoDescarga.TXACTIVARCODIFICACIONONLINE, 2, EstadoDescarga.COLGAR);
                    }
                }
                else
                {
                    // No matching expected call. The current _EstadoDescarga tells which outgoing
                    // job this answered call belongs to; any other state means a terminal called
                    // in on its own.
                    _IDAvisoAsociado = null;
                    if (_EstadoDescarga == EstadoDescarga.LLAMANDOTP)
                    {
                        _Motivo = MotivoFinalizacion.USUARIOANULA;
                        // With a bridge extension configured, the answered call is routed by DTMF.
                        // The configured text is only tested for emptiness; the digits sent are
                        // the optional prefix plus the target extension. For example, prefix "0"
                        // and extension "123" send 0,1,2,3, each followed by 100 of silence.
                        if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                        {
                            // The teleprogram and query branches add a 1000 pause before the
                            // digits; the firmware, overlay, dataflash and peripheral branches
                            // dial straight away.
                            GeneraSilencio(1000);
                            if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog))
                            {
                                string Numero = _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog;
                                for (int i = 0; i < Numero.Length; i++)
                                {
                                    char d = Numero[i];
                                    GeneraDTMF(d);
                                    GeneraSilencio(100);
                                }
                            }
                            // Only the first pending teleprogramming entry supplies the extension
                            // to dial.
                            string Extension = _TeleprogsActuales[0].Extension;
                            for (int j = 0; j < Extension.Length; j++)
                            {
                                char c = Extension[j];
                                GeneraDTMF(c);
                                GeneraSilencio(100);
                            }
                            // The interval is 5 when digits were dialled and 1 otherwise. Either
                            // way the state after DESCOLGANDO is TXTRAMATP.
                            CambiarEstado(EstadoDescarga.DESCOLGANDO, 5, EstadoDescarga.TXTRAMATP);
                        }
                        else
                            CambiarEstado(EstadoDescarga.DESCOLGANDO, 1, EstadoDescarga.TXTRAMATP);
                    }
                    else if (_EstadoDescarga == EstadoDescarga.LLAMANDOFW)
                    {
                        _Motivo = MotivoFinalizacion.USUARIOANULA;
                        // A full firmware load always starts from byte 0, unlike the dataflash
                        // branch, which resumes at a stored position.
                        _PosicionFW = 0;
                        using (BDDataContext bdd = new BDDataContext())
                        {
                            // The terminal record and its parsed configuration are looked up from
                            // the first entry's IDTerminal. The firmware row is then picked by the
                            // terminal type.
                            REC_Recurso Recurso = bdd.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[0].IDTerminal);
                            Terminal TerminalConfig = Recurso.LeerConfiguracion() as Terminal;
                            if (TerminalConfig != null)
                            {
                                SAT_Firmware FirmBD = bdd.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == (int)TerminalConfig.TipoTerminal);
                                if (FirmBD != null && FirmBD.Firmware != null)
                                {
                                    // The image is copied into a byte array held for the whole
                                    // transfer, and its version is read out of those bytes. Both
                                    // happen only here, not in the overlay or dataflash branches.
                                    _Firmware = FirmBD.Firmware.ToArray();
                                    _VersionArchivoFW = Utilidades.VersionFirmwareFenbeniaUShort(_Firmware);
                                    if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                    {
                                        if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog))
                                        {
                                            string Numero = _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog;
                                            for (int i = 0; i < Numero.Length; i++)
                                            {
                                                char d = Numero[i];
                                                GeneraDTMF(d);
                                                GeneraSilencio(100);
                                            }
                                        }
                                        string Extension = _TeleprogsActuales[0].Extension;
                                        for (int j = 0; j < Extension.Length; j++)
                                        {
                                            char c = Extension[j];
                                            GeneraDTMF(c);
                                            GeneraSilencio(100);
                                        }
                                        CambiarEstado(EstadoDescarga.DESCOLGANDO, 5, EstadoDescarga.TXTRAMAFW);
                                    }
                                    else
                                        CambiarEstado(EstadoDescarga.DESCOLGANDO, 1, EstadoDescarga.TXTRAMAFW);
                                }
                                else
                                {
                                    // A missing image fails every entry in _TeleprogsActuales, not
                                    // just the first, before hanging up. The lock keeps other
                                    // users of the list from seeing it half updated.
                                    lock (_TeleprogsActuales)
                                    {
                                        foreach (ATControlLineas.Teleprogramacion teleprogFW in _TeleprogsActuales)
                                        {
                                            teleprogFW.Estado = EstadoTeleprogramacion.ERROR;
                                            teleprogFW.TextoError = Properties.Resources.LineaFenbenia_NoHayFirmwareParaElTerminalEspecificado;
                                        }
                                    }
                                    Colgar();  
                                }
                            }
                            else
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion teleprogFW in _TeleprogsActuales)
                                    {
                                        teleprogFW.Estado = EstadoTeleprogramacion.ERROR;
                                        teleprogFW.TextoError = Properties.Resources.LineaFenbenia_NoHayFirmwareParaElTerminalEspecificado;
                                    }
                                }
                                Colgar();
                            }
                        }
                    }
                    else if (_EstadoDescarga == EstadoDescarga.LLAMANDOOVL)
                    {
                        _Motivo = MotivoFinalizacion.USUARIOANULA;
                        _PosicionFW = 0;
                        using (BDDataContext bdd = new BDDataContext())
                        {
                            // Same steps as the firmware branch, but the image comes from the
                            // Overlay column, no version is read, and the next state is
                            // TXTRAMAOVL.
                            REC_Recurso Recurso = bdd.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[0].IDTerminal);
                            Terminal TerminalConfig = Recurso.LeerConfiguracion() as Terminal;
                            if (TerminalConfig != null)
                            {
                                SAT_Firmware FirmBD = bdd.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == (int)TerminalConfig.TipoTerminal);
                                if (FirmBD != null && FirmBD.Overlay != null)
                                {
                                    // The check above is on Overlay, the same data read here, so
                                    // a record without an overlay goes to the error branch.
                                    _Firmware = FirmBD.Overlay.ToArray();
                                    if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                    {
                                        if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog))
                                        {
                                            string Numero = _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog;
                                            for (int i = 0; i < Numero.Length; i++)
                                            {
                                                char d = Numero[i];
                                                GeneraDTMF(d);
                                                GeneraSilencio(100);
                                            }
                                        }
                                        string Extension = _TeleprogsActuales[0].Extension;
                                        for (int j = 0; j < Extension.Length; j++)
                                        {
                                            char c = Extension[j];
                                            GeneraDTMF(c);
                                            GeneraSilencio(100);
                                        }
                                        CambiarEstado(EstadoDescarga.DESCOLGANDO, 5, EstadoDescarga.TXTRAMAOVL);
                                    }
                                    else
                                        CambiarEstado(EstadoDescarga.DESCOLGANDO, 1, EstadoDescarga.TXTRAMAOVL);
                                }
                                else
                                {
                                    lock (_TeleprogsActuales)
                                    {
                                        foreach (ATControlLineas.Teleprogramacion teleprogOVL in _TeleprogsActuales)
                                        {
                                            teleprogOVL.Estado = EstadoTeleprogramacion.ERROR;
                                            teleprogOVL.TextoError = Properties.Resources.LineaFenbenia_NoHayFirmwareParaElTerminalEspecificado;
                                        }
                                    }
                                    Colgar();
                                }
                            }
                            else
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion teleprogOVL in _TeleprogsActuales)
                                    {
                                        teleprogOVL.Estado = EstadoTeleprogramacion.ERROR;
                                        teleprogOVL.TextoError = Properties.Resources.LineaFenbenia_NoHayFirmwareParaElTerminalEspecificado;
                                    }
                                }
                                Colgar();
                            }
                        }
                    }
                    else if (_EstadoDescarga == EstadoDescarga.LLAMANDODF)
                    {
                        _Motivo = MotivoFinalizacion.USUARIOANULA;
                        // A dataflash load restarts at the first entry's PosDF rather than at 0,
                        // and the image comes from the DataFlash column.
                        _PosicionFW = _TeleprogsActuales[0].PosDF;
                        using (BDDataContext bdd = new BDDataContext())
                        {
                            REC_Recurso Recurso = bdd.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[0].IDTerminal);
                            Terminal TerminalConfig = Recurso.LeerConfiguracion() as Terminal;
                            if (TerminalConfig != null)
                            {
                                SAT_Firmware FirmBD = bdd.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == (int)TerminalConfig.TipoTerminal);
                                if (FirmBD != null && FirmBD.DataFlash != null)
                                {
                                    _Firmware = FirmBD.DataFlash.ToArray();
                                    if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                    {
                                        if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog))
                                        {
                                            string Numero = _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog;
                                            for (int i = 0; i < Numero.Length; i++)
                                            {
                                                char d = Numero[i];
                                                GeneraDTMF(d);
                                                GeneraSilencio(100);
                                            }
                                        }
                                        string Extension = _TeleprogsActuales[0].Extension;
                                        for (int j = 0; j < Extension.Length; j++)
                                        {
                                            char c = Extension[j];
                                            GeneraDTMF(c);
                                            GeneraSilencio(100);
                                        }
                                        // TXTIPODF follows here, instead of a data frame as in the
                                        // firmware and overlay branches.
                                        CambiarEstado(EstadoDescarga.DESCOLGANDO, 5, EstadoDescarga.TXTIPODF);
                                    }
                                    else
                                        CambiarEstado(EstadoDescarga.DESCOLGANDO, 1, EstadoDescarga.TXTIPODF);
                                }
                                else
                                {
                                    lock (_TeleprogsActuales)
                                    {
                                        foreach (ATControlLineas.Teleprogramacion teleprogDF in _TeleprogsActuales)
                                        {
                                            teleprogDF.Estado = EstadoTeleprogramacion.ERROR;
                                            // Failure here uses the dataflash-specific error text,
                                            // for every entry in the list.
                                            teleprogDF.TextoError = Properties.Resources.LineaFenbenia_NoHayDataflashParaElTerminalEspecificado;
                                        }
                                    }
                                    Colgar();
                                }
                            }
                            else
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion teleprogDF in _TeleprogsActuales)
                                    {
                                        teleprogDF.Estado = EstadoTeleprogramacion.ERROR;
                                        teleprogDF.TextoError = Properties.Resources.LineaFenbenia_NoHayDataflashParaElTerminalEspecificado;
                                    }
                                }
                                Colgar();
                            }
                        }
                    }
                    else if (_EstadoDescarga == EstadoDescarga.LLAMANDOFWPERI)
                    {
                        // Unlike the branches above, this context is not in a using block.
                        // Failures here mark only the first entry and also record an incident
                        // through it.
                        BDDataContext bdd = new BDDataContext();
                        _Motivo = MotivoFinalizacion.USUARIOANULA;
                        _PosicionFW = 0;
                        SAT_FirmwareDispositivo FirmDispositivo = bdd.SAT_FirmwareDispositivos.FirstOrDefault(x => x.IDTipoDispositivo == _TeleprogsActuales[0].TipoDispositivo);
                        if (FirmDispositivo != null)
                        {
                            // The stored column is turned into text and deserialized as XML into a
                            // FirmwareDispositivoFenbenia holding both the firmware and updater
                            // images. A result that is not that type gives null and takes the
                            // error path below.
                            FirmwareDispositivoFenbenia object2serialize = PGObjetoSerializableXML.Deserializar(typeof(FirmwareDispositivoFenbenia), FirmDispositivo.Firmware.ToString()) as FirmwareDispositivoFenbenia;
                            if (object2serialize != null)
                            {
                                _S19Firmware = object2serialize.Firmware;
                                _S19Updater = object2serialize.Updater;
                                // The image's own peripheral type must equal the type requested by
                                // the first entry. A mismatch is reported as a wrong firmware, and
                                // nothing is dialled.
                                if (_S19Firmware.TipoPeriferico != _TeleprogsActuales[0].TipoDispositivo)
                                {
                                    _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.ERROR;
                                    // The incident is tied to the terminal found from the first
                                    // entry's extension, with -10 as the third argument.
                                    // SubmitChanges stores it right away.
                                    bdd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bdd), -10, Properties.Resources.LineaFenbenia_ElFirmwareDelDispositivoSeleccionadoNoEsCorrec_Etc);
                                    bdd.SubmitChanges();

                                    // With a bridge extension, the call is dropped at once.
                                    // Without one, the call moves on to the TXMOTIVOFIN step
                                    // instead.
                                    if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                        Colgar();
                                    else
                                        CambiarEstado(EstadoDescarga.DESCOLGANDO, 1, EstadoDescarga.TXMOTIVOFIN);
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                    {
                                        if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog))
                                        {
                                            string Numero = _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog;
                                            for (int i = 0; i < Numero.Length; i++)
                                            {
                                                char d = Numero[i];
                                                GeneraDTMF(d);
                                                GeneraSilencio(100);
                                            }
                                        }
                                        string Extension = _TeleprogsActuales[0].Extension;
                                        for (int j = 0; j < Extension.Length; j++)
                                        {
                                            char c = Extension[j];
                                            GeneraDTMF(c);
                                            GeneraSilencio(100);
                                        }
                                        CambiarEstado(EstadoDescarga.DESCOLGANDO, 5, EstadoDescarga.TXTIPOSPERI);
                                    }
                                    else
                                        CambiarEstado(EstadoDescarga.DESCOLGANDO, 1, EstadoDescarga.TXTIPOSPERI);

                                }
                            }
                            else
                            {
                                _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.ERROR;
                                bdd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bdd), -10, Properties.Resources.LineaFenbenia_ElFirmwareAlmacenadoNoEsCorrecto);
                                bdd.SubmitChanges();
                                if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                    Colgar();
                                else
                                    CambiarEstado(EstadoDescarga.DESCOLGANDO, 1, EstadoDescarga.TXMOTIVOFIN);
                            }
                        }
                        else
                        {
                            _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.ERROR;
                            bdd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bdd), -10, Properties.Resources.LineaFenbenia_NoExisteFirmwareParaElDispositivoSeleccionado);
                            bdd.SubmitChanges();
                            if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                Colgar();
                            else
                                CambiarEstado(EstadoDescarga.DESCOLGANDO, 1, EstadoDescarga.TXMOTIVOFIN);

                        }

                    }
                    else if (_EstadoDescarga == EstadoDescarga.LLAMANDOCONSULTA)
                    {
                        // A query call dials _ExtensionConsulta rather than an extension from the
                        // teleprogramming list, then moves to TXTRAMACONSULTA.
                        _Motivo = MotivoFinalizacion.USUARIOANULA;
                        if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                        {
                            GeneraSilencio(1000);
                            if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog))
                            {
                                string Numero = _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog;
                                for (int i = 0; i < Numero.Length; i++)
                                {
                                    char d = Numero[i];
                                    GeneraDTMF(d);
                                    GeneraSilencio(100);
                                }
                            }
                            string Extension = _ExtensionConsulta;
                            for (int j = 0; j < Extension.Length; j++)
                            {
                                char c = Extension[j];
                                GeneraDTMF(c);
                                GeneraSilencio(100);
                            }
                            CambiarEstado(EstadoDescarga.DESCOLGANDO, 5, EstadoDescarga.TXTRAMACONSULTA);
                        }
                        else
                            CambiarEstado(EstadoDescarga.DESCOLGANDO, 1, EstadoDescarga.TXTRAMACONSULTA);
                    }
                    else
                    {
                        // Default for calls started by a terminal. The interval before TXCAUSA is
                        // 3 when an IP line is connected for this number and 1 otherwise.
                        if (_ControlLineas.HayLineaIPConectada(_Telefono))
                            CambiarEstado(EstadoDescarga.DESCOLGANDO, 3, EstadoDescarga.TXCAUSA);
                        else
                            CambiarEstado(EstadoDescarga.DESCOLGANDO, 1, EstadoDescarga.TXCAUSA);

                        
                    }
                }
            }
        }

        /// <summary>
        /// Passes the end-of-buffer event to the terminal protocol. The event is dropped once
        /// Colgar has set _Colgando.
        /// </summary>
        public override void OnFinBuffer()
        {
            if (_Colgando)
                return;
            // Shares lock(this) with OnFSK, so the protocol object never sees a buffer end and a
            // data byte at the same time.
            lock (this)
            {
                _CommTerminal.OnFinBuffer();
            }
        }

        /// <summary>
        /// Receives one demodulated FSK event. Only FSK_DATO bytes reach the protocol; other kinds
        /// are ignored, and so is everything after hang-up starts.
        /// </summary>
        public override void OnFSK(LineaVoIP.DatoFSK TipoDato, byte valor)
        {
            if (_Colgando)
                return;
            lock (this)
            {
                if (TipoDato == LineaVoIP.DatoFSK.FSK_DATO)
                {
                    try
                    {
                        _CommTerminal.OnFSK(valor);
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged with the byte as two hex digits (for example, 10
                        // is logged as "0A") and then swallowed. Later bytes are still processed.
                        PGLog.LogError(string.Format("Error procesando byte FSK: {0}", valor.ToString("X2")), ex);
                    }
                }
            }
        }
                
        /// <summary>
        /// Decides whether to take an incoming call. When accepted, it also sets _Telefono and
        /// UltimoTelefono, which OnDescolgar uses to look up an expected call.
        /// </summary>
        public override LineaVoIP.RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            Log("Llamada Recibida de extension {0} ({1}) URI: {2} ", Numero, CallID, URI);

            // A line already in a call gives the caller a busy answer (while it is asked, the line rings).
            if (base.Estado == LineaVoIP.EstadoLinea.SIP_ACTIVA)
            {
                Log("Ocupado", URI);
                return LineaVoIP.RespuestaEntrante.OCUPADO;
            }
            // With an Asterisk exchange the caller is identified by CallID; with any other
            // exchange type, by Numero.
            if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.ASTERISK)
                _Telefono = string.Copy(CallID);
            else
                _Telefono = string.Copy(Numero);
            // The processed number, not the raw one, becomes the line's phone and the last-number
            // record.
            _Telefono = ProcesarTelefonoRecibido(_Telefono);
            UltimoTelefono = _Telefono;
            // With NoDescolgadoInmediato set, this thread is held for one second before the call
            // is accepted.
            if (_ControlLineas.Servicio.MiConfiguracion.NoDescolgadoInmediato)
                Thread.Sleep(1000);
            Log("Extensión: {0}", _Telefono);
            
            Log("Aceptada", URI);
            return LineaVoIP.RespuestaEntrante.ACEPTAR;   
        }

        /// <summary>
        /// Marks the line as hanging up before asking the base class to hang up. FSK and buffer
        /// events that arrive during the teardown are then dropped.
        /// </summary>
        public void Colgar()
        {
            _Colgando = true;
            // The hang-up time is stamped together with the flag, before the base call.
            ColgadoUltimoTelefono = DateTime.Now;
            base.Colgar();
        }

        /// <summary>
        /// Folds one byte into a running 16-bit CRC, most significant bit first. The caller starts
        /// the value and passes each result into the next call.
        /// </summary>
        internal static ushort crcAdd(ushort crc16, byte n)
        {
            for (ushort i = 0; i < 8; i++)
            {
                // 32768 is 0x8000. Shifting the CRC's top bit right by 8 lines it up with the data
                // byte's top bit (128), and the XOR is nonzero when the two bits differ.
                if ((((crc16 & 32768) >> 8) ^ (n & 128)) != 0)
                {
                    // When they differ, the shifted CRC is XORed with 32773 (0x8005), and the
                    // ushort cast drops the bit shifted out. For example, crcAdd(0, 0x01) shifts
                    // seven times with no feedback. On the eighth bit n is 0x80, so the result is
                    // 0x8005.
                    crc16 = (ushort)((crc16 << 1) ^ 32773);
                }
                else
                {
                    crc16 = (ushort)(crc16 << 1);
                }
                // The byte shifts left too, and the cast keeps only 8 bits, so each pass tests the
                // next lower data bit.
                n = (byte)(n << 1);
            }
            return crc16;
        }

        /// <summary>
        /// Same MSB-first scheme as crcAdd, with 0x1021 as the feedback value. The data byte is
        /// placed in the high half of a 16-bit word instead of being masked with 128.
        /// </summary>
        internal static ushort CrcDFAdd(ushort antCRC, byte val)
        {

            ushort newCRC, i;
            // For example, val 0x01 becomes 0x0100. From antCRC 0, no feedback happens until the
            // eighth bit, when the value reaches 0x8000, so CrcDFAdd(0, 0x01) returns 0x1021.
            ushort byteValue = (ushort)(val << 8);
            newCRC = antCRC;
            for (i = 0; i < 8; i++)
            {
                // Bit 15 of the CRC XOR the data word is the same top-bit comparison that crcAdd
                // makes.
                if (((newCRC ^ byteValue) & 0x8000) != 0)
                    newCRC = (ushort)((newCRC << 1) ^ 0x1021);
                else
                    newCRC <<= 1;
                byteValue = (ushort)(byteValue << 1);//Prepare next bit
            }
            return newCRC;
        }
    }
}
