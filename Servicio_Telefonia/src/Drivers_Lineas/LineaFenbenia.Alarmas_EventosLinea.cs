/*
 * Groups the alarm and test-call helpers with the call-handling overrides of a line that receives
 * calls from Fenbenia terminals. Static helpers map system codes to alarm types, pick who gets
 * alarm notices from worker-group settings, and turn downloaded test events into readable database
 * rows. On start the line creates its terminal protocol object, and DTMF tones are routed between
 * that protocol and online coding. Hang-up cleanup runs in a fixed order: it notifies, answers
 * pending queries, closes teleprogrammings, resets _EstadoDescarga, then runs follow-up work
 * flagged during the call (_LeerTodoAlAcabar, _CIUMal, _AccionesATX) for the terminal found by
 * _Telefono.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoIP;
using PAComun;
using Protocolo;
using BD;
using PGNucleo;
using ComponentFactory.Krypton.Toolkit;
using Servicio_Telefonia.Properties;
using System.Data.Linq;
using ConfiguracionRecursosXML = PAComun.ConfiguracionRecursosXML;
using ServicioTelefonia = PAComun.ServicioTelefonia;

namespace Servicio_Telefonia.Drivers_Lineas
{
    partial class LineaFenbenia : LineaLogGenerico, IFSK, IProgramacion, IAccion, IAlarmaOnline
    {
        /// <summary>
        /// Codes 1 to 4 map to intrusion, fire, assistance and technical; any other value,
        /// including 0 or a negative, falls back to intrusion, so an unknown code is never
        /// rejected.
        /// </summary>
        internal static BD.SBA_TipoAlarma.EnumTipoSistema DarTipoAlarma(int codigoSistema)
        {
            switch (codigoSistema)
            {
                case 1: return BD.SBA_TipoAlarma.EnumTipoSistema.INTRUSION;
                case 2: return BD.SBA_TipoAlarma.EnumTipoSistema.INCENDIO;
                case 3: return BD.SBA_TipoAlarma.EnumTipoSistema.ASISTENCIA;
                case 4: return BD.SBA_TipoAlarma.EnumTipoSistema.TECNICA;
                default: return BD.SBA_TipoAlarma.EnumTipoSistema.INTRUSION;
            }
        }

        /// <summary>
        /// Runs one group lookup per profile ID, so the cost grows with the number of profiles.
        /// </summary>
        internal static List<int> DarListaGruposAlarmas(BD.BDDataContext dc)
        {
            List<int> lista = new List<int>();

            // Profile IDs are used directly as group IDs: each one is looked up in
            // SAT_GrupoTrabajadors by IDGrupoTrabajador.
            foreach (int grupo in from x in dc.PGT_Perfils select x.ID)
            {
                SAT_GrupoTrabajador g = dc.SAT_GrupoTrabajadors.FirstOrDefault(x => x.IDGrupoTrabajador == grupo);
                // A missing group row or a null Configuracion skips the ID before
                // LeerConfiguracion is called.
                if (g != null && g.Configuracion != null && g.LeerConfiguracion().PuedeAtenderAlarmas)
                {
                    lista.Add(grupo);
                }
            }
            return lista;
        }

        internal static List<PAComun.SistemaAvisos.SAActorAviso> DestinosAlarmas(BD.BDDataContext dc)
        {
            List<int> grupos = DarListaGruposAlarmas(dc);
            // When no group can handle alarms the notice goes to all workers instead of nobody, so
            // the returned list is never empty.
            if (grupos.Count == 0)
                return new List<PAComun.SistemaAvisos.SAActorAviso> { new PAComun.SistemaAvisos.SAActorAviso_TodosTrabajadores() };

            List<PAComun.SistemaAvisos.SAActorAviso> destinos = new List<PAComun.SistemaAvisos.SAActorAviso>();
            foreach (int grupo in grupos)
            {
                PAComun.SistemaAvisos.SAActorAviso_GrupoTrabajador d = new PAComun.SistemaAvisos.SAActorAviso_GrupoTrabajador { ID = grupo };
                destinos.Add(d);
            }
            return destinos;

        }

        /// <summary>
        /// Stores one downloaded test event for the terminal whose extension is given; motivo is
        /// passed by ref to DarIDTerminal2, which may change it.
        /// </summary>
        internal static void RegistrarPrueba(Evento prueba, string extension, DateTime horaTerminal, ref MotivoFinalizacion motivo)
        {
            BD.BDDataContext dc = new BDDataContext();
            SAT_PruebaDescargada sprueba = new SAT_PruebaDescargada();
            sprueba.IDRecurso = DarIDTerminal2(extension, dc, ref motivo);
            // diff is how far the server clock is ahead of the terminal clock at download time, in
            // seconds.
            double diff = (DateTime.Now - horaTerminal).TotalSeconds;
            // Without HeraDstOptimo the event time is on the terminal clock and is shifted by
            // diff. For example, a terminal reading 10:00:00 while the server reads 10:00:30 gives
            // diff 30, so an event at 09:59:00 is stored as 09:59:30. The result is capped at now.
            if ((prueba.Flags & FlagsEvento.HeraDstOptimo) == 0)
            {
                sprueba.Fecha = prueba.Fecha.AddSeconds(diff);
                if (sprueba.Fecha > DateTime.Now)
                    sprueba.Fecha = DateTime.Now;
            }
            else
            {
                sprueba.Fecha = prueba.Fecha;
            }
            sprueba.DatosPrueba = prueba.DatosEvento;

            string texto;
            // Events not from PRUEBAS get a generic text and their data bytes are not interpreted.
            if (prueba.Origen != Origen.PRUEBAS)
            {
                texto = Resources.LineaFenbenia_PruebaDesconocida;
            }
            else
            {
                // Byte 0 gives the source: 0 is the terminal itself; 128 or more is a wireless
                // device numbered from the low 7 bits plus one (0x83 gives device 4); anything
                // else is a peripheral number shown as is.
                if (prueba.DatosEvento[0] == 0)
                {
                    texto = Resources.LineaFenbenia_PruebaOrigenTerminal;
                }
                else if (prueba.DatosEvento[0] >= 128)
                {
                    texto = Resources.LineaFenbenia_DispositivoInalambrico +
                        " " + ((prueba.DatosEvento[0] & 0x7F) + 1) + ": ";
                }
                else
                {
                    texto = String.Format(Resources.LineaFenbenia_PruebaOrigenPeriferico,
                        prueba.DatosEvento[0].ToString());
                }

                // Byte 1 selects the event kind; values not listed leave only the source text.
                switch (prueba.DatosEvento[1])
                {
                    case 1:
                        // A card event appends bytes 2 to 6 as ten uppercase hex digits, byte 2
                        // first.
                        texto += " " + Resources.LineaFenbenia_PruebaEventoTarjeta + " " + prueba.DatosEvento[2].ToString("X2") +
                            prueba.DatosEvento[3].ToString("X2") + prueba.DatosEvento[4].ToString("X2") +
                            prueba.DatosEvento[5].ToString("X2") + prueba.DatosEvento[6].ToString("X2");
                        break;
                    case 2:
                        // On the terminal itself, input values of 4 or more are push buttons
                        // counted from 1 (4 gives button 1); all other inputs are counted from 1
                        // (0 gives input 1).
                        if (prueba.DatosEvento[0] == 0 && prueba.DatosEvento[2] >= 4)
                        {
                            texto += " " + Resources.LineaFenbenia_PruebaEventoPulsador + " " + (prueba.DatosEvento[2] - 3);
                        }
                        else
                        {
                            texto += " " + Resources.LineaFenbenia_PruebaEventoEntrada + " " + (prueba.DatosEvento[2] + 1);
                        }
                        break;
                    case 3:
                        UInt32 udd = 0;
                        // Bytes 2 to 5 form a little-endian 32-bit value, with byte 2 lowest. For
                        // example, 01 00 00 00 gives 1, shown zero-padded as 0000000001.
                        for (int i = 0; i < 4; i++)
                            udd |= (UInt32)(prueba.DatosEvento[i + 2]) << (8 * i);
                        texto += " " + Resources.LineaFenbenia_PruebaEventoUCR + " " + udd.ToString("D10");
                        break;
                    case 8:
                        texto += Resources.LineaFenbenia_Salida + " " + (prueba.DatosEvento[2] + 1);
                        break;
                }
            }

            sprueba.TextoPrueba = texto;
            // The row is written at once by SubmitChanges on this context.
            dc.SAT_PruebaDescargadas.InsertOnSubmit(sprueba);
            dc.SubmitChanges();
        }

        #region Implementación ProtocoloTerminal
        /// <summary>
        /// Each start builds a new ProtocoloTerminal bound to this line, after the base start, and
        /// clears the flag that ends FSK on finish.
        /// </summary>
        public override void OnIniciar()
        {
            base.OnIniciar();
            _CommTerminal = new ProtocoloTerminal();
            _CommTerminal.Iniciar(this);
            _FinFSKAlTerminar = false;
        }

        #endregion

        public override string TextoEstado
        {
            get
            {
               // While the line is in SIP_ACTIVA the status shows the current download state;
               // otherwise it shows the resting text.
               if (Estado == EstadoLinea.SIP_ACTIVA ||
                   Estado == EstadoLinea.SIP_ACTIVA)
                    return _EstadoDescarga.ToString();
               else
                    return Resources.ATLinea_Reposo;
            }
        }

        public override string NombreTipoLinea
        {
            get
            {
                return Resources.LineaFenbenia_RecepcionDeLlamadasDeTerminalesFenbenia;
            }
        }


        /// <summary>
        /// The line keeps no settings: reads give an empty string and writes are ignored.
        /// </summary>
        public override string ConfiguracionXML
        {
            get
            {
                return "";
            }
            set
            {
                
            }
        }

        public override bool TieneConfiguracion
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The input is returned unchanged.
        /// </summary>
        public override string Configurar(string config)
        {
            return config;
        }

        public override List<PAComun.ServicioVoz.MensajePregrabado> OnPeticionMensajesPregrabados()
        {
            // Returns null, not an empty list, so callers get no message list.
            return null;
        }

        public override void OnMensajeAudioRecibido()
        {
        }

        public override void OnColgar(string CallID, VoIP.LineaVoIP.CallEndReason Razon, bool Pendiente, uint q931)
        {
            // The Q.931 cause code is logged only when the call ended by such a cause.
            Log("Colgar, razón {0} {1}", Razon.ToString(), Razon == VoIP.LineaVoIP.CallEndReason.EndedByQ931Cause ? q931.ToString() : "");

            // A forwarded-call end is dropped before any cleanup, so state and teleprogrammings
            // stay as they were.
            if (Razon == VoIP.LineaVoIP.CallEndReason.EndedByCallForwarded)   // Causado por Unhold 
            {
                return;
            }

            ColgadoUltimoTelefono = DateTime.Now;

            // Any line linked to this call is hung up as well.
            if (_LineaAsociada != null)
            {
                _LineaAsociada.Colgar();
            }

            _ControlLineas.NotificarColgadoLineaIP(this, Razon);

            // Only when waiting for calls with no linked line does the server get a ColgarLlamada
            // event for IDLlamadaAlarma.
            if (_EstadoDescarga == EstadoDescarga.ESPERANDOLLAMADAS && _LineaAsociada == null)
            {
                // Llamar ha colgado
                ServicioTelefonia.ColgarLlamada evt = new ServicioTelefonia.ColgarLlamada();
                evt.IDLlamada = IDLlamadaAlarma;
                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, evt);
            }

            // A data query still open when the call ends is answered NO_ENCONTRADO so its
            // requester gets a reply; it is then cleared.
            if (_ConsultaDatos != null)
            {
                ServicioTelefonia.RespuestaDatoTerminal resp = new ServicioTelefonia.RespuestaDatoTerminal();
                resp.Referencia = _ConsultaDatos.GUID;
                resp.Respuesta = ServicioTelefonia.RespuestaDatoTerminal.TipoRespuesta.NO_ENCONTRADO;
                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, resp);
            }

            _ConsultaDatos = null;

            // The list is locked for the status updates so other code locking the same list cannot
            // change it meanwhile.
            lock (_TeleprogsActuales)
            {
                // After a firmware send or receive, only the first teleprogramming is marked
                // finished. If the firmware for that terminal's type has a non-empty overlay, an
                // overlay update is requested for the terminal.
                if (_EstadoDescarga == EstadoDescarga.RXACTUALIZARFW || _EstadoDescarga == EstadoDescarga.TXACTUALIZARFW)
                {
                    _TeleprogsActuales[0].Estado = ServicioTelefonia.EstadoTeleprogramacion.TERMINADO;
                    using (BD.BDDataContext dc = new BDDataContext())
                    {
                        BD.REC_Recurso r = dc.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[0].IDTerminal);
                        ConfiguracionRecursosXML.Terminal term = r.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                        if (term != null)
                        {
                            BD.SAT_Firmware f = dc.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == (int)term.TipoTerminal);
                            if (f.Overlay.Length > 0)
                            {
                                _ControlLineas.ActualizarOverlay(_TeleprogsActuales[0].IDTerminal);
                            }
                        }
                    }
                }
                else if(_EstadoDescarga == EstadoDescarga.TXRESETOVL || _EstadoDescarga == EstadoDescarga.RXRESETOVL)
                {
                    _TeleprogsActuales[0].Estado = ServicioTelefonia.EstadoTeleprogramacion.TERMINADO;
                }
                else if (Teleprogramando)
                {
                    // Colgado con teleprogramaciones pendientes
                    foreach (ATControlLineas.Teleprogramacion tp in _TeleprogsActuales)
                    {
                        // Every teleprogramming still in the list is marked as failed, with the
                        // hung-up text as its error.
                        tp.Estado = ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                        tp.TextoError = Resources.LineaFenbenia_ElTerminalHaColgadoMientrasSeTeleprogramaba;
                    }
                }
            }

            // The reset comes after the checks above because they read the state the call ended
            // in.
            _EstadoDescarga = EstadoDescarga.REPOSO;

            using (BD.BDDataContext dc = new BD.BDDataContext())
            {
                List<BD.REC_Recurso> listaTerms = null;
                BD.REC_Recurso termNuevo = null;
                // A full parameter read runs only if it was flagged and auto-teleprogramming is
                // on. The terminal is found by its Telefono field among phone resources that have
                // a configuration. With auto-teleprogramming off the flag stays set for a later
                // hang-up.
                if (_LeerTodoAlAcabar && _ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion)
                {
                    listaTerms = (from x in dc.REC_Recursos where (x.IDTipoRecurso == (int)PAComun.EnumTipoRecurso.TELEFONO ||
                        x.IDTipoRecurso == (int)PAComun.EnumTipoRecurso.TELEFONO_NO_DISPONIBLE) && x.Configuracion != null select x).ToList();
                    termNuevo = ATControlLineas.BuscarTerminalPorCampo(listaTerms, "Telefono", _Telefono);
                    if (termNuevo != null)
                    {
                        LeerTodosLosParametros(termNuevo.ID);
                    }
                    _LeerTodoAlAcabar = false;
                }

                if (_CIUMal)
                {
                    // Reuses the terminal list and match from the full-read step when that step
                    // loaded them.
                    if (listaTerms == null)
                    {
                        listaTerms = (from x in dc.REC_Recursos where (x.IDTipoRecurso == (int)PAComun.EnumTipoRecurso.TELEFONO ||
                           x.IDTipoRecurso == (int)PAComun.EnumTipoRecurso.TELEFONO_NO_DISPONIBLE) && x.Configuracion != null select x).ToList();
                        termNuevo = ATControlLineas.BuscarTerminalPorCampo(listaTerms, "Telefono", _Telefono);
                    }
                    if (termNuevo != null)
                    {
                        Resincronizar(termNuevo);
                    }
                    // The flag is cleared even when no terminal matched, so resynchronization is
                    // not retried.
                    _CIUMal = false;
                }

                // Queued alarm actions become teleprogrammings for the terminal found by phone
                // number. CERRAR_ABRIR_ZONA and RESTABLECER_ZONA both send CERRAR_ZONA, with
                // parameter 1 and 0.
                if (_AccionesATX.Count > 0)
                {
                    BD.BDDataContext dc2 = new BDDataContext();
                    termNuevo = DarTerminal(_Telefono, dc2);
                    foreach (OperacionConParams op in _AccionesATX)
                    {
                        if (op.Accion == OperacionAlarma.ACEPTAR)
                        {
                            _ControlLineas.Teleprogramar(termNuevo.ID, (int)EnumAccionesFenbenia.ACEPTAR, "", null);
                        }
                        else if (op.Accion == OperacionAlarma.CERRAR_ABRIR_ZONA)
                        {
                            _ControlLineas.Teleprogramar(termNuevo.ID, (int)EnumAccionesFenbenia.CERRAR_ZONA, "1", null);
                        }
                        else if (op.Accion == OperacionAlarma.RESTABLECER_ZONA)
                        {
                            _ControlLineas.Teleprogramar(termNuevo.ID, (int)EnumAccionesFenbenia.CERRAR_ZONA, "0", null);
                        }
                        else if (op.Accion == OperacionAlarma.ANULAR_EMAS)
                        {
                            // Param1 fills the low 32 bits and Param2 the high ones. For example,
                            // Param1 = 1 and Param2 = 1 give 4294967297, sent as a decimal string.
                            UInt64 emas = (UInt64)op.Param1 | (((UInt64)op.Param2) << 32);

                            _ControlLineas.Teleprogramar(termNuevo.ID, (int)EnumAccionesFenbenia.ANULAR_ZONAS, emas.ToString(), null);
                        }
                    }
                    // The queue is emptied only after every action has been handed to
                    // Teleprogramar.
                    _AccionesATX.Clear();
                }
                // The phone number is cleared so the next call starts without it.
                _Telefono = null;
            }
        }

        public override void OnDTMF(char tono, int duracion)
        {
            Log("DTMF: {0}", tono);
            // A 'D' tone while activating online coding resets the protocol, turns off FSK, starts
            // coding and moves to CODIFICANDO with 30 and COLGAR; the tone is then still passed to
            // the protocol below.
            if (tono == 'D' && _EstadoDescarga == EstadoDescarga.RXACTIVARCODIFICACIONONLINE)
            {
                _CommTerminal.Reset();
                ActivarFSK(false);
                IniciarCodificacion();
                CambiarEstado(EstadoDescarga.CODIFICANDO, 30, EstadoDescarga.COLGAR);
            }
            else if (_EstadoDescarga == EstadoDescarga.CODIFICANDO)
            {
                OnDTMFCodificar(tono);
                return;
            }
            _CommTerminal.OnDtmf(tono, duracion);
            // Each 'B' tone during conversation calls CambiarEstado again for CONVERSACION with
            // 300 and COLGAR.
            if (tono == 'B' && _EstadoDescarga == EstadoDescarga.CONVERSACION)
            {
                CambiarEstado(EstadoDescarga.CONVERSACION, 300, EstadoDescarga.COLGAR);
            }
        }

    }

}
