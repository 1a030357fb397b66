/*
 * Works out where a detected tag is from the signal strengths its receivers report, and records
 * that position. The floor comes from the tag's stored last floor or is estimated from the
 * strengths, and only readings on that floor are used. The position comes from the strongest
 * receiver, a single receiver, the midpoint of two receivers, or a weighted centroid of three or
 * more. The result is written into the shared _PosicionesTag entry and passed to
 * ProcesarPosicionTag. A button alarm postponed on the tag's entry is raised once per pass, on
 * most exits.
 */
using BD;
using static Servicio_IntegracionRoamAlert.BusRoamAlert;
using PAComun;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert;
using PGNucleo;
using Servicio_IntegracionRoamAlert.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Servicio_IntegracionRoamAlert
{
	public partial class Servicio_IntegracionRoamAlert : PGServicio, INotificacion
	{
		/// <summary>
		/// Each stage sets paso before it runs, so the wrapped exception reports how far the method
		/// got. alarmaDiferida can only become true for a tag that already has an entry in
		/// _PosicionesTag.
		/// </summary>
		private void TriangularTag(TagRecibido tag, BDDataContext dc)
		{
			List<PotenciaRecibida> potenciasRecibidas = tag.PotenciasRecibidas;
			int idPlanta = 0;
			bool alarmaDiferida = false;
			int paso = 0;
			int? idZona = null;
			try
			{
				paso = 0;
				// For a known tag, the postponed alarm flag is read and then cleared at once. From
				// here on, it is raised only through the local copy.
				if (this._PosicionesTag.ContainsKey(tag.Tag))
				{
					this.SetPotenciasTag(tag.Tag, this._PosicionesTag[tag.Tag].IDPlanta.GetValueOrDefault(), tag.PotenciasRecibidas);
					alarmaDiferida = this._PosicionesTag[tag.Tag].AlarmaDiferida;
					this._PosicionesTag[tag.Tag].AlarmaDiferida = false;
					// With IgnorarPosicionDeAntenas, no triangulation is done. The tag is
					// refreshed through ActualizarPosicionTag, and the method returns before any
					// floor logic.
					if ((base.Configuracion as ConfiguracionServicioRoamAlert).IgnorarPosicionDeAntenas)
					{
						this.ActualizarPosicionTag(dc, tag.Tag);
						if (alarmaDiferida)
						{
							this.GenerarAlarmaBoton(tag.Tag);
						}
						return;
					}
					else
					{
						paso = 1;
						// The tag code is matched as six uppercase hex digits, so 0x1A2B becomes
						// "001A2B".
						VREC_Persona_TAGLocalizacion miTag = dc.VREC_Persona_TAGLocalizacions.FirstOrDefault((VREC_Persona_TAGLocalizacion x) => x.Codigo == tag.Tag.ToString("X6"));
						if (miTag != null)
						{
							// Takes the zone of the resource's most recent localization, ordered
							// by Fecha. idZona stays null when there is none.
							idZona = (from x in dc.LOC_Localizacions
							where x.IDRecursoTag == miTag.IDRecurso
							orderby x.Fecha descending
							select x.IDZona).FirstOrDefault<int?>();
							// In AreaPanico mode, a missing zone falls back to the first id from
							// the union of the three triangulation sets. If all three are empty,
							// FirstOrDefault gives 0, so idZona becomes 0 rather than null.
							if (idZona == null && ((ConfiguracionServicioRoamAlert)base.Configuracion).ModoTriangulacion == ConfiguracionServicioRoamAlert.TipoTriangulacion.AreaPanico)
							{
								idZona = new int?(Servicio_IntegracionRoamAlert.triangulacionMasPotente.Union(Servicio_IntegracionRoamAlert.triangulacionExterior).Union(Servicio_IntegracionRoamAlert.triangulacionInterior).FirstOrDefault<int>());
							}
						}
						paso = 2;
						// The floor is estimated only when the entry has no UltimoPiso yet. After
						// that it is reused, so later readings do not re-estimate the floor.
						if (this._PosicionesTag[tag.Tag].UltimoPiso == null)
						{
							paso = 6;
							idPlanta = this.EstimarPlantaPotencias(tag.PotenciasRecibidas);
							paso = 7;
							this._PosicionesTag[tag.Tag].UltimoPiso = new int?(idPlanta);
						}
						// This test always passes at this point, because the block above fills
						// UltimoPiso when it was null.
						if (this._PosicionesTag[tag.Tag].UltimoPiso != null)
						{
							paso = 3;
							idPlanta = this._PosicionesTag[tag.Tag].UltimoPiso.Value;
							// Unless PosicionarMenos3 is set, at least three of this reading's
							// receivers must belong to the chosen floor. With fewer, the tag is
							// marked POCAS_ANTENAS, any postponed alarm is raised, and the method
							// returns.
							if (!(base.Configuracion as ConfiguracionServicioRoamAlert).PosicionarMenos3)
							{
								int antenasEnPlanta = 0;
								paso = 4;
								foreach (PotenciaRecibida recv in tag.PotenciasRecibidas)
								{
									if (this._Receivers.FirstOrDefault((Receiver x) => x.Identificador == recv.IdentificadorReceiver && x.IDPlanta == idPlanta) != null)
									{
										antenasEnPlanta++;
									}
								}
								paso = 5;
								if (antenasEnPlanta < 3)
								{
									this.SetInfoActualizacionPosicionTag(tag.Tag, FServicioRoamAlert.InfoPosicionTag.POCAS_ANTENAS);
									if (alarmaDiferida)
									{
										this.GenerarAlarmaBoton(tag.Tag);
									}
									return;
								}
							}
						}
					}
				}
				else
				{
					// A tag without an entry always gets its floor estimated from the current
					// readings.
					paso = 8;
					idPlanta = this.EstimarPlantaPotencias(tag.PotenciasRecibidas);
				}
				paso = 9;
				// A floor id of 0 means no floor could be chosen, so nothing is positioned;
				// a postponed button alarm is raised at the last known position.
				if (idPlanta == 0)
				{
					this.SetInfoActualizacionPosicionTag(tag.Tag, FServicioRoamAlert.InfoPosicionTag.NO_PLANTA);
					if (alarmaDiferida)
					{
						this.GenerarAlarmaBoton(tag.Tag);
					}
				}
				else
				{
					paso = 10;
					// Readings from other floors are dropped, so every later choice uses only
					// same-floor receivers.
					potenciasRecibidas = potenciasRecibidas.Where((PotenciaRecibida x) => x.Planta == idPlanta).ToList<PotenciaRecibida>();
					// The dictionary updates and the ProcesarPosicionTag calls below all run while
					// holding the lock on _PosicionesTag.
					lock (this._PosicionesTag)
					{
						bool cambioPlanta = false;
						paso = 11;
						// With no zone, or a zone in triangulacionMasPotente, the tag is placed on
						// the single strongest receiver.
						if (idZona == null || Servicio_IntegracionRoamAlert.triangulacionMasPotente.Contains(idZona.Value))
						{
							paso = 12;
							// Readings whose receiver identifier matches no entry in _Receivers
							// are dropped by the join. If none match, the tag is marked
							// POCAS_ANTENAS.
							ReceiverRecibido receiverRecibido = (from x in potenciasRecibidas
							orderby x.Potencia descending
							join y in this._Receivers on x.IdentificadorReceiver equals y.Identificador
							select new ReceiverRecibido(x, y)).FirstOrDefault<ReceiverRecibido>();
							paso = 13;
							if (receiverRecibido != null)
							{
								paso = 14;
								// cambioPlanta is true for a new entry, or when the stored floor
								// is missing or differs from idPlanta. The same rule is repeated
								// in each branch below.
								if (!this._PosicionesTag.ContainsKey(tag.Tag))
								{
									this._PosicionesTag.Add(tag.Tag, new PosicionTag());
									cambioPlanta = true;
								}
								else
								{
									int? plantaAnterior = this._PosicionesTag[tag.Tag].IDPlanta;
									cambioPlanta = !(plantaAnterior.HasValue && plantaAnterior.Value == idPlanta);
								}
								paso = 15;
								this._PosicionesTag[tag.Tag].X = new int?(receiverRecibido.Posicion.X);
								this._PosicionesTag[tag.Tag].Y = new int?(receiverRecibido.Posicion.Y);
								this._PosicionesTag[tag.Tag].UltimaVezVisto = new DateTime?(DateTime.Now);
								this._PosicionesTag[tag.Tag].UltimaDeteccion = new DateTime?(DateTime.Now);
								this._PosicionesTag[tag.Tag].IDPlanta = new int?(idPlanta);
								paso = 16;
								PGLog.LogInfoDebug("Calculando posicion de tag " + tag.Tag.ToString("X6") + " 26");
								// The single area passed is the strongest receiver's rectangle,
								// built from its position, width and height.
								this.ProcesarPosicionTag(dc, tag.Tag, receiverRecibido.Posicion.X, receiverRecibido.Posicion.Y, cambioPlanta, new int?(idPlanta), new List<AreaReceiver>
								{
									new AreaReceiver(receiverRecibido.Posicion.X, receiverRecibido.Posicion.Y, receiverRecibido.Ancho, receiverRecibido.Alto)
								});
								paso = 17;
								PGLog.LogInfoDebug("Calculando posicion de tag " + tag.Tag.ToString("X6") + " 27");
							}
							else
							{
								this.SetInfoActualizacionPosicionTag(tag.Tag, FServicioRoamAlert.InfoPosicionTag.POCAS_ANTENAS);
							}
						}
						else
						{
							paso = 18;
							// Matched receivers are ordered by descending strength, so index 0 is
							// the strongest.
							List<ReceiverRecibido> receiversRecibidos = (from x in potenciasRecibidas
							orderby x.Potencia descending
							join y in this._Receivers on x.IdentificadorReceiver equals y.Identificador
							select new ReceiverRecibido(x, y)).ToList<ReceiverRecibido>();
							paso = 19;
							// One or two receivers are only used when PosicionarMenos3 is set.
							// Otherwise these counts fall through to the final POCAS_ANTENAS
							// branch.
							if (receiversRecibidos.Count == 1 && (base.Configuracion as ConfiguracionServicioRoamAlert).PosicionarMenos3)
							{
								paso = 20;
								if (!this._PosicionesTag.ContainsKey(tag.Tag))
								{
									this._PosicionesTag.Add(tag.Tag, new PosicionTag());
									cambioPlanta = true;
								}
								else
								{
									int? plantaAnterior = this._PosicionesTag[tag.Tag].IDPlanta;
									cambioPlanta = !(plantaAnterior.HasValue && plantaAnterior.Value == idPlanta);
								}
								paso = 21;
								this._PosicionesTag[tag.Tag].X = new int?(receiversRecibidos[0].Posicion.X);
								this._PosicionesTag[tag.Tag].Y = new int?(receiversRecibidos[0].Posicion.Y);
								this._PosicionesTag[tag.Tag].UltimaVezVisto = new DateTime?(DateTime.Now);
								this._PosicionesTag[tag.Tag].UltimaDeteccion = new DateTime?(DateTime.Now);
								this._PosicionesTag[tag.Tag].IDPlanta = new int?(idPlanta);
								paso = 22;
								this.ProcesarPosicionTag(dc, tag.Tag, receiversRecibidos[0].Posicion.X, receiversRecibidos[0].Posicion.Y, cambioPlanta, new int?(idPlanta), new List<AreaReceiver>
								{
									new AreaReceiver(receiversRecibidos[0])
								});
								paso = 23;
							}
							else if (receiversRecibidos.Count == 2 && (base.Configuracion as ConfiguracionServicioRoamAlert).PosicionarMenos3)
							{
								// With two receivers, the tag is placed at the point
								// ExtraerPuntoMedio returns for the strongest pair.
								paso = 24;
								Point puntoMedio = this.ExtraerPuntoMedio(receiversRecibidos[0], receiversRecibidos[1]);
								paso = 25;
								if (!this._PosicionesTag.ContainsKey(tag.Tag))
								{
									this._PosicionesTag.Add(tag.Tag, new PosicionTag());
									cambioPlanta = true;
								}
								else
								{
									int? plantaAnterior = this._PosicionesTag[tag.Tag].IDPlanta;
									cambioPlanta = !(plantaAnterior.HasValue && plantaAnterior.Value == idPlanta);
								}
								paso = 26;
								this._PosicionesTag[tag.Tag].X = new int?(puntoMedio.X);
								this._PosicionesTag[tag.Tag].Y = new int?(puntoMedio.Y);
								this._PosicionesTag[tag.Tag].UltimaVezVisto = new DateTime?(DateTime.Now);
								this._PosicionesTag[tag.Tag].UltimaDeteccion = new DateTime?(DateTime.Now);
								this._PosicionesTag[tag.Tag].IDPlanta = new int?(idPlanta);
								paso = 27;
								this.ProcesarPosicionTag(dc, tag.Tag, puntoMedio.X, puntoMedio.Y, cambioPlanta, new int?(idPlanta), new List<AreaReceiver>
								{
									new AreaReceiver(receiversRecibidos[0]),
									new AreaReceiver(receiversRecibidos[1])
								});
								paso = 28;
							}
							else if (receiversRecibidos.Count<ReceiverRecibido>() >= 3)
							{
								paso = 29;
								// Unlike receiversRecibidos, these arrays keep the order of
								// potenciasRecibidas and include unmatched readings, so index i
								// lines up across receivers, tamañosPantalla and potencias.
								Receiver[] receivers = (from x in potenciasRecibidas
								select new Receiver(x)).ToArray<Receiver>();
								double?[] tamañosPantalla = (from x in receivers
								select x.TamañoPantalla).ToArray<double?>();
								// The default of 255 is kept when every size is null: Max then
								// returns null, .Value throws, and the empty catch swallows the
								// exception.
								double tamañoMaximo = 255.0;
								paso = 30;
								try
								{
									tamañoMaximo = (double)tamañosPantalla.Max().Value;
								}
								catch
								{
								}
								double sumaX = 0.0;
								double sumaY = 0.0;
								double[] potencias = (from x in potenciasRecibidas
								select (double)x.Potencia).ToArray<double>();
								paso = 31;
								// Each power is scaled by the ratio of the largest size to its own
								// size. For example, with a maximum of 200, a power of 40 at size
								// 100 becomes 80. Null or zero sizes leave the power unchanged.
								for (int i = 0; i < potencias.Length; i++)
								{
									if (tamañosPantalla[i] != null && tamañosPantalla[i].Value != 0.0)
									{
										potencias[i] *= tamañoMaximo / tamañosPantalla[i].Value;
									}
								}
								paso = 32;
								// Each scaled power is turned into a weight by the static
								// PonderarPotencia.
								Func<double, double> func = Servicio_IntegracionRoamAlert.PonderarPotencia;
								Func<double, double> ponderar = (double x) => func(x);
								paso = 33;
								double[] pesos = (from x in potencias
								select ponderar(x)).ToArray<double>();
								double sumaPesos = 0.0;
								// The position is the weighted average of receiver positions,
								// counting only readings with a positive scaled power. For
								// example, weights 1 and 3 at X = 0 and X = 100 give X = 75.
								for (int i = 0; i < potenciasRecibidas.Count; i++)
								{
									Receiver receiver = receivers[i];
									if (receiver != null && potencias[i] > 0.0)
									{
										sumaX += pesos[i] * (double)receiver.Posicion.X;
										sumaY += pesos[i] * (double)receiver.Posicion.Y;
										sumaPesos += pesos[i];
									}
								}
								sumaX /= sumaPesos;
								sumaY /= sumaPesos;
								paso = 34;
								PosicionTag posicionTag;
								if (!this._PosicionesTag.ContainsKey(tag.Tag))
								{
									paso = 35;
									posicionTag = new PosicionTag();
									this._PosicionesTag.Add(tag.Tag, posicionTag);
									cambioPlanta = true;
									paso = 36;
								}
								else
								{
									paso = 37;
									posicionTag = this._PosicionesTag[tag.Tag];
									cambioPlanta = !(posicionTag.IDPlanta.HasValue && posicionTag.IDPlanta.Value == idPlanta);
									paso = 38;
								}
								paso = 39;
								// The cast to int drops the fractional part, so 75.9 is stored as
								// 75.
								posicionTag.X = new int?((int)sumaX);
								posicionTag.Y = new int?((int)sumaY);
								posicionTag.UltimaVezVisto = new DateTime?(DateTime.Now);
								posicionTag.UltimaDeteccion = new DateTime?(DateTime.Now);
								posicionTag.IDPlanta = new int?(idPlanta);
								paso = 40;
								// Only the three strongest matched receivers are passed as areas,
								// even when more took part in the average.
								this.ProcesarPosicionTag(dc, tag.Tag, posicionTag.X.Value, posicionTag.Y.Value, cambioPlanta, new int?(idPlanta), new List<AreaReceiver>
								{
									new AreaReceiver(receiversRecibidos[0]),
									new AreaReceiver(receiversRecibidos[1]),
									new AreaReceiver(receiversRecibidos[2])
								});
								paso = 41;
							}
							else
							{
								// Reached when too few receivers remain, or when there are one or
								// two without PosicionarMenos3.
								this.SetInfoActualizacionPosicionTag(tag.Tag, FServicioRoamAlert.InfoPosicionTag.POCAS_ANTENAS);
							}
						}
					}
					paso = 42;
					// The postponed button alarm is raised after a floor is found, even if
					// the position itself was rejected.
					if (alarmaDiferida)
					{
						EscribirLogPotenciasRecibidas("Lanzando alarma postpuesta de botón del tag " + tag.Tag.ToString("X6"));
						paso = 43;
						this.GenerarAlarmaBoton(tag.Tag);
						paso = 44;
					}
				}
			}
			catch (Exception inner)
			{
				// The exception is wrapped with the step number, and the original is kept as its
				// inner exception.
				PGLog.LogInfo("Detectado error al triangular un tag. Código de error: " + paso.ToString());
				throw new Exception("Detectado error " + paso.ToString(), inner);
			}
		}
	}
}
