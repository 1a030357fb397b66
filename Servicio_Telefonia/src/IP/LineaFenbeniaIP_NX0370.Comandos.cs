/*
 * Answers requests that arrive from the line's device protocol, choosing a branch by the runtime
 * type of the request. Some branches reply at once from the database. The event-notification and
 * peripheral-firmware branches instead move the download state machine on through CambiarEstado or
 * CambiarEstadoMs. Personal-query and coding branches send an event to the server and keep its
 * GUID and the requesting node in _ConsultaEsperada, _EjecucionEsperada and _NodoEsperado. The
 * coding branch sets _ModoCodificacion before DarAccion reads it, so the action lookup is filtered
 * by the mode of the current request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Protocolo;
using BD;
using System.Data.Linq;
using PGNucleo;
using Servicio_Telefonia.Properties;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using System.Data;
using PAComun.ServicioAlarmas;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0370 : LineaFenbeniaIP, IFSK
    {
		/// <summary>
		/// Dispatches on the request's runtime type with a chain of is checks, and any type not
		/// matched falls through to RespuestaDesconocida.
		/// </summary>
		public Respuesta OnComandoRecibido(Peticion peticion)
		{
			if (peticion is NotificacionEvento)
			{
				NotificacionEvento evento = peticion as NotificacionEvento;
				// A too-early card notification resets the retry counter, and the next state then
				// depends on where the download currently stands.
				if (evento.Origen == Origen.TarjetaDemasiadoPronto)
				{
					_NReintentos = 0;
					if (_EstadoDescarga == EstadoDescarga.ESPERANDOLLAMADADIRECTA)
					{
						CambiarEstado(EstadoDescarga.ESPERANDOLLAMADAS2, 10, EstadoDescarga.ERRORLLAMADA);
					}
					else if (_EstadoDescarga == EstadoDescarga.RXACTIVARCODIFICACIONONLINE)
					{
						Colgar();
					}
					else
					{
						// Any other state goes through DELAY with 200 toward TXCAUSA.
						CambiarEstadoMs(EstadoDescarga.DELAY, 200, EstadoDescarga.TXCAUSA);
					}
				}
				else
				{
					try
					{
						using (BDDataContext dc = new BDDataContext())
						{
							// Other events are processed with a data context that is disposed
							// right after; an exception is only logged, so the notification is
							// still acknowledged below.
							this.ProcesarEvento(evento.Origen, FlagsEvento.Ninguno, evento.DatosEvento, DateTime.Now,
								_ExtensionPadre, dc, true, true, false);
						}
					}
					catch (Exception ex)
					{
						PGLog.LogError("Error procesando comando", ex);
					}
				}
				return new RespuestaNotificacion();
			}
			else if (peticion is NotificacionFinTeleprogPeriferico)
			{
				NotificacionFinTeleprogPeriferico fwperi = peticion as NotificacionFinTeleprogPeriferico;
				// An incident is recorded when the peripheral reported is not the one at
				// _PosicionFW or its result is not 1. The text uses _TeleprogsActuales[0], so a
				// current teleprogramming entry is assumed here.
				if (fwperi.Periferico != _PosicionFW || fwperi.Resultado != 1)
				{
					using (BDDataContext dc = new BDDataContext())
					{
						dc.REC_CrearNuevaIncidencia(DateTime.Now, null, -10, Resources.LineaFenbenia_Extension + " " 
							+ _TeleprogsActuales[0].Extension + " " +
							Resources.ATControlLineas_Periferico + " " + _PosicionFW + " " +
							Resources.LineaFenbenia_ErrorActualizando);
						dc.SubmitChanges();
					}
				}
				// Advances to the next peripheral whose type matches the device type of the
				// current teleprogramming. Example: types [A,B,A] for device A, finishing position
				// 0 skips B at 1 and stops at 2; finishing 2 reaches 3, equal to Count.
				_PosicionFW++;
				while (_PosicionFW < _TiposPeri.Count)
				{
					if (_TiposPeri[_PosicionFW].Tipo == _TeleprogsActuales[0].TipoDispositivo)
						break;
					_PosicionFW++;
				}
				_NReintentos = 0;
				// Running past the end of _TiposPeri marks the teleprogramming completed and heads
				// for COLGAR; otherwise the next matching peripheral is sent its update.
				if (_PosicionFW == _TiposPeri.Count)
				{
					_TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Completada;
					CambiarEstadoMs(EstadoDescarga.DELAY, 200, EstadoDescarga.COLGAR);
				}
				else
				{
					CambiarEstadoMs(EstadoDescarga.DELAY, 200, EstadoDescarga.TXACTUALIZARFWPERI);
				}
				return new RespuestaFinTeleprogPeriferico();
			}
			else if (peticion is PeticionConsultaPinTarjeta)
			{
				PeticionConsultaPinTarjeta codigoTarjetaPin = peticion as PeticionConsultaPinTarjeta;
				BDDataContext dc = new BDDataContext();
				ConsultarAccionPendienteTarjeta evento = new ConsultarAccionPendienteTarjeta();
				// The zone of the query is the room of the parent extension.
				evento.IDZona = Drivers_Lineas.LineaFenbenia.DarHabitacion(_ExtensionPadre, dc).ID; 
				evento.Fecha = DateTime.Now;
				RespuestaConsultaPinTarjeta respuesta;
				// A PIN of 0xFFFF means the request carries a tag instead of a PIN.
				if (codigoTarjetaPin.PIN == 0xFFFF)
				{ //Tag
					ulong tag = 0;
					// The first five tag bytes are packed big-endian, so bytes 01 02 03 04 05 give
					// 0x0102030405.
					for (int i = 0; i < 5; i++)
					{
						tag <<= 8;
						tag |= codigoTarjetaPin.Tag[i];
					}
					// Loads every resource of type -2 that has a configuration, then parses each
					// CodigoRFID as hex in memory and compares it with the tag; the first match
					// wins.
					REC_Recurso tarjeta = dc.REC_Recursos.Where(
                          x => x.IDTipoRecurso == -2 && x.Configuracion != null).ToList().Where(x => {
                              return ulong.Parse(((Dispositivo_RFID)x.LeerConfiguracion()).CodigoRFID, System.Globalization.NumberStyles.HexNumber) == tag; }).FirstOrDefault();
					if (tarjeta != null && tarjeta.PAC_Persona != null)
					{
						evento.IDPersona = tarjeta.PAC_Persona.ID;
						// Found: result 1 and the full name in Windows-1252. Not found: result 0
						// and 20 zero bytes.
						respuesta = new RespuestaConsultaPinTarjeta(codigoTarjetaPin.Nodo, (byte)1,
						    System.Text.Encoding.GetEncoding(1252).GetBytes(tarjeta.PAC_Persona.NombreCompleto));
					}
					else
					{
						respuesta = new RespuestaConsultaPinTarjeta(codigoTarjetaPin.Nodo, (byte)0, new byte[20]);
					}
				}
				else
				{
					// The PIN is compared as four uppercase hex digits, so 0x00AB is looked up as
					// "00AB".
					PAC_Persona p = dc.PAC_Personas.FirstOrDefault(x => x.PIN == codigoTarjetaPin.PIN.ToString("X4"));
					if (p != null)
					{
						evento.IDPersona = p.ID;
						respuesta = new RespuestaConsultaPinTarjeta(codigoTarjetaPin.Nodo, (byte)1, System.Text.Encoding.GetEncoding(1252).GetBytes(p.NombreCompleto));
					}
					else
					{
						respuesta = new RespuestaConsultaPinTarjeta(codigoTarjetaPin.Nodo, (byte)0,
							new byte[20]);
					}
				}

                // The pending-action query goes to the server only when a person was identified.
                // Its GUID and the node are kept for later; the reply sent now carries just the
                // name.
                if (evento.IDPersona != null)
                {
                    _ConsultaEsperada = evento.GUID;
                    _NodoEsperado = codigoTarjetaPin.Nodo;
                    _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, evento);
                }

				return respuesta;
			}
			else if (peticion is PeticionConsultaCodigosCodificacion)
			{
				PeticionConsultaCodigosCodificacion cd = peticion as PeticionConsultaCodigosCodificacion;
				RespuestaConsultaCodigosCodificacion rta;

                using (BDDataContext dc = new BDDataContext())
                {
                    List<CodigoCodificacion> lista = new List<CodigoCodificacion>();
                    List<SAT_TipoMotivoAccion> accs;
                    // Tipo 0 lists actions of type 5, any other value type 2, the same split
                    // DarAccion applies through _ModoCodificacion.
                    if (cd.Tipo == 0)
                    {
                        accs = dc.SAT_TipoMotivoAccions.Where(x => x.SBA_TipoMotivoAccion.IDTipoAccion == 5).ToList();
                    }
                    else
                    {
                        accs = dc.SAT_TipoMotivoAccions.Where(x => x.SBA_TipoMotivoAccion.IDTipoAccion == 2).ToList();
                    }
                    foreach (SAT_TipoMotivoAccion acc in accs)
                    {
                        if (!String.IsNullOrEmpty(acc.Codigo))
                        {
                            // PrimerDigito is a digit value, and adding 0x30 turns it into its
                            // ASCII character. So 3 matches codes starting with '3', such as "31"
                            // or "35".
                            if (acc.Codigo[0] == (cd.PrimerDigito + 0x30))
                            {
                                CodigoCodificacion cod = new CodigoCodificacion();
                                cod.Codigo = byte.Parse(acc.Codigo);
                                string nom = acc.SBA_TipoMotivoAccion.Nombre;
                                if (nom.Length > 17)
                                { //17 es nuestro maximo para que el IWIN no se queje
                                    nom = nom.Substring(0, 17); //Truncamos.
                                }
                                cod.Nombre = System.Text.Encoding.GetEncoding(1252).GetBytes(nom);
                                lista.Add(cod);
                            }
                        }
                    }
                    rta = new RespuestaConsultaCodigosCodificacion(cd.Nodo, lista);
                }
                return rta;

			}
			else if (peticion is PeticionEjecutarCodificacion)
			{
				
                using (BDDataContext dc = new BDDataContext())
				{
					RespuestaEjecutarCodificacion respuesta;
					PeticionEjecutarCodificacion ev = peticion as PeticionEjecutarCodificacion;
					try
					{
                        PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion eventCodificar = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion();
						// The mode must be set before DarAccion is called below, because DarAccion
						// rejects actions whose type does not match it.
						if (ev.Tipo == 0)
						{
							eventCodificar.SoloAlarmas = true;
							_ModoCodificacion = ModoCodificacion.MODO_ALARMA;
						}
						else
						{
							_ModoCodificacion = ModoCodificacion.MODO_TAREA;
							eventCodificar.SoloAlarmas = false;
						}

						eventCodificar.Cama = ev.Cama;
						eventCodificar.FechaCodificacion = DateTime.Now;
						// The code is looked up as at least two decimal digits, so byte 12 becomes
						// "12". If no action matches, DarAccion returns null, .ID throws, and the
						// catch answers with result 0.
						eventCodificar.IDAccion = DarAccion(ev.Codigo.ToString("D2"), dc).ID;
						eventCodificar.IDHabitacion = Drivers_Lineas.LineaFenbenia.DarHabitacion(_ExtensionPadre, dc).ID;
						// An ID of 0 means no notice is attached, so IDAviso is left unset.
						if (ev.ID != 0)
						{
							eventCodificar.IDAviso = (int)ev.ID;
						}
						

						// UsarPin 1 identifies the person by PIN, otherwise by tag. A person not
						// found makes .ID throw, and the catch then replies with result 0.
						if (ev.UsarPin == 1)
						{
							eventCodificar.IDPersona = DarPersona(ev.Pin.ToString("X4"), dc).ID;
						}
						else
						{
							ulong tag = 0;
							MotivoFinalizacion motivo = default(MotivoFinalizacion);
							for (int i = 0; i < 5; i++)
							{
								tag <<= 8;
								tag |= ev.Tag[i];
							}
                            // With excepcion false, an unknown card makes DarPersonaPorTag return
                            // null instead of throwing.
                            eventCodificar.IDPersona = DarPersonaPorTag(this._ExtensionPadre, tag, dc, false, ref motivo).ID;
						}

                        eventCodificar.IDRecursoMedio = Drivers_Lineas.LineaFenbenia.DarTerminal(this._ExtensionPadre, dc).ID;

                        // The GUID returned for the coding is kept together with the node in
                        // _EjecucionEsperada and _NodoEsperado.
                        Guid idCodificacion = this._ControlLineas.Servicio.EjecutarCodificacion(eventCodificar);
                        _EjecucionEsperada = idCodificacion;
						_NodoEsperado = ev.Nodo;

						respuesta = new RespuestaEjecutarCodificacion(ev.Nodo, (byte)1);
					}
					catch
					{
						respuesta = new RespuestaEjecutarCodificacion(ev.Nodo, (byte)0);
					}
					return respuesta;
				}
			}
			else if (peticion is PeticionFinalizarModoCodificar)
			{
				// Ending coding mode is only acknowledged; no state is changed here.
				return new RespuestaFinalizarModoCodificar();
			}
			else if (peticion is PeticionConsultaPendientes)
			{
				PeticionConsultaPendientes cp = peticion as PeticionConsultaPendientes;
				// DeHabitacion 1 asks for the room's pending actions through the zone of the
				// parent terminal. A missing terminal or zone answers 2.
				if (cp.DeHabitacion == 1)
				{//Pide pendientes de la habitacion 
					using (BDDataContext dc = new BDDataContext())
					{
						ConsultarAccionesPendientesZona eventoPendientes = new ConsultarAccionesPendientesZona();
						REC_Recurso recTerminal = dc.REC_Recursos.FirstOrDefault(x => x.ID == _IDTerminalPadre);
						if (recTerminal != null && recTerminal.IDZona.HasValue)
						{
                            eventoPendientes.IDZona = recTerminal.IDZona.Value;
							eventoPendientes.Fecha = DateTime.Now;
							_NodoEsperado = cp.Nodo;
							_EjecucionEsperada = eventoPendientes.GUID;
							_ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, eventoPendientes);
						}
						else
						{
                            return new RespuestaConsultaPendientes(cp.Nodo, (byte)2);
						}
					}
				}
				else
				{ //Pide pendientes de la persona
					BDDataContext dc = new BDDataContext();
					ConsultarAccionesPendientesPersona eventoPendientes = new ConsultarAccionesPendientesPersona();
					PAC_Persona p = null;
					if (cp.PIN == 0xFFFF)
					{ //Es un tag
						ulong tag = 0;
						for (int i = 0; i < 5; i++)
						{
							tag <<= 8;
							tag |= cp.Tag[i];
						}
                        REC_Recurso tarjeta = dc.REC_Recursos.Where(x => x.IDTipoRecurso == -2 && x.Configuracion != null).ToList().Where(x => {
                            return ulong.Parse(((Dispositivo_RFID)x.LeerConfiguracion()).CodigoRFID, System.Globalization.NumberStyles.HexNumber) == tag; }).FirstOrDefault();
                        p = tarjeta != null ? tarjeta.PAC_Persona : null;
					}
					else
					{
						p = DarPersona(cp.PIN.ToString("X4"), dc);
					}
					// An unknown person answers 1 and sends no query.
					if (p != null)
					{
						eventoPendientes.IDPersona = p.ID;
						eventoPendientes.Fecha = DateTime.Now;
						_NodoEsperado = cp.Nodo;
						_EjecucionEsperada = eventoPendientes.GUID;
						_ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, eventoPendientes);
					}
					else
					{
                        return new RespuestaConsultaPendientes(cp.Nodo, (byte)1);
					}
				}
                // Result 0 only says that the query was sent; the pending actions themselves are
                // not part of this reply.
                return new RespuestaConsultaPendientes(cp.Nodo, (byte)0);
			}
			return new RespuestaDesconocida();
		}
		#region Helper Funcs
        /// <summary>
        /// Returns the action type of the first motive action whose trimmed code equals codigo. It
        /// returns null when there is none or when the type does not fit the mode: 5 for alarms, 2
        /// for tasks. Any exception also yields null, and in any other mode no type filter applies.
        /// </summary>
        private SBA_TipoMotivoAccion DarAccion(string codigo, BDDataContext dc)
        {
            try
            {
                SAT_TipoMotivoAccion a = dc.SAT_TipoMotivoAccions.FirstOrDefault(x => x.Codigo.Trim() == codigo);
                if (a == null)
                    return null;
                if (_ModoCodificacion == ModoCodificacion.MODO_ALARMA && a.SBA_TipoMotivoAccion.IDTipoAccion != 5)
                    return null;
                if (_ModoCodificacion == ModoCodificacion.MODO_TAREA && a.SBA_TipoMotivoAccion.IDTipoAccion != 2)
                    return null;
                return a.SBA_TipoMotivoAccion;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Exact string match on the PIN, returning the first person found or null.
        /// </summary>
        private PAC_Persona DarPersona(string codigo, BDDataContext dc)
        {
            return dc.PAC_Personas.FirstOrDefault(x => x.PIN == codigo);
        }

        /// <summary>
        /// Uses the same in-memory hex comparison as the tag queries above. An unknown card with
        /// excepcion set records incident -7 against the terminal and throws; without it, the
        /// method returns null. A card with no person records incident -15 against the card and
        /// returns null. Incidents are written through their own context.
        /// </summary>
        internal static PAC_Persona DarPersonaPorTag(string extension, ulong tag, BDDataContext dc, bool excepcion, ref MotivoFinalizacion motivo)
        {
            REC_Recurso rec = dc.REC_Recursos.Where(x => x.IDTipoRecurso == -2 && x.Configuracion != null).ToList().Where(x => {
                return ulong.Parse(((Dispositivo_RFID)x.LeerConfiguracion()).CodigoRFID, System.Globalization.NumberStyles.HexNumber) == tag; }).FirstOrDefault();
            if (rec == null)
            {
                if (excepcion)
                {
                    using (BDDataContext dcInner = new BDDataContext())
                    {
                        dcInner.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal2(extension, dc, ref motivo), -7,
                        String.Format(Resources.LineaFenbenia_Tarjeta0, tag.ToString("X10")));
                        dcInner.SubmitChanges();
                        throw new Exception("No se ha encontrado la tarjeta " + tag.ToString("X10") +
                            " en la BD");
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                if (rec.PAC_Persona == null)
                {
                    using (BDDataContext dcInner = new BDDataContext())
                    {
                        dcInner.REC_CrearNuevaIncidencia(DateTime.Now, rec.ID, -15,
                        String.Format(Resources.LineaFenbenia_Tarjeta0, tag.ToString("X10")));
                        dcInner.SubmitChanges();
                    }
                }
            }
            return rec.PAC_Persona;
        }

        /// <summary>
        /// Returns the ID of the terminal for the extension. If there is none, it records incident
        /// -3, sets motivo to ResourceNotFoundException and throws. DarPersonaPorTag can therefore
        /// fail here before its own exception.
        /// </summary>
        internal static int DarIDTerminal2(string extension, BDDataContext dc, ref MotivoFinalizacion motivo)
        {
			REC_Recurso rec = Drivers_Lineas.LineaFenbenia.DarTerminal(extension, dc);
			if (rec == null)
			{
				using (BDDataContext dcInner = new BDDataContext())
				{
					dcInner.REC_CrearNuevaIncidencia(DateTime.Now, null, -3, Resources.LineaFenbenia_Extension + " " + extension);
					dcInner.SubmitChanges();
					motivo = MotivoFinalizacion.ResourceNotFoundException;
					throw new Exception("No se ha encontrado el terminal");
				}
			}
			return rec.ID;
        }
		#endregion
		
		/// <summary>
		/// Send errors trigger no action on this line.
		/// </summary>
		public void OnErrorEnvio()
		{

		}
    }
}
