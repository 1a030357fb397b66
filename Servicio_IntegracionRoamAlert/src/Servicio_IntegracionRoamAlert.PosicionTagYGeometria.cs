/*
 * Turns each raw tag reading into a stored position, and also answers the other bus notifications.
 * ProcesarPosicionTag rejects readings with no floor or negative coordinates. It averages the rest
 * with the tag's earlier raw points and refreshes the tag's per-zone presence list. It then either
 * accepts the position, snaps a tag that has stayed still to an assigned place, or drops the
 * reading as too small a move. Accepted results go to SetNuevaPosicionTag and a LOC_Localizacion
 * row, and all per-tag state lives in the shared _PosicionesTag entry. The static geometry helpers
 * turn receiver positions and RSSI radii into points, and the public handlers raise events, learn
 * receiver peak power and filter log output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAComun;
using PAComun.Zonas;
using PGNucleo;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert;
using System.Drawing;
using static Servicio_IntegracionRoamAlert.BusRoamAlert;
using PAComun.ConfiguracionRecursosXML;
using Servicio_IntegracionRoamAlert.Eventos;

namespace Servicio_IntegracionRoamAlert
{
	/// <summary>
	/// Clase que implementa el servicio de integración de RoamAlert.
	/// Además dispone de la capacidad de localizar tags.
	/// </summary>
	public partial class Servicio_IntegracionRoamAlert : PGServicio, Interfaces.INotificacion
	{
		#region métodos
		/// <summary>
		/// Expects _PosicionesTag to already hold an entry for tag, because the indexer below
		/// throws KeyNotFoundException otherwise. Every exit reports its outcome through
		/// SetInfoActualizacionPosicionTag.
		/// </summary>
		private void ProcesarPosicionTag(BDDataContext dc, uint tag, int x, int y, bool hayCambioPlanta, int? idPlanta, List<AreaReceiver> posReceivers)
		{
            PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 10");
            if (idPlanta == null)
            {
                // Ha ocurrido algo al calcularla
                SetInfoActualizacionPosicionTag(tag, FServicioRoamAlert.InfoPosicionTag.NO_PLANTA);
                return;
            }

            PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 11");
			if (x < 0 || y < 0)
			{
				// Ha ocurrido algo al calcularla
				SetInfoActualizacionPosicionTag(tag, FServicioRoamAlert.InfoPosicionTag.COORDENADAS_INCORR);
				return;
			}

            PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 12");
			bool aceptarPosicion = true;
			PosicionTag ptag = _PosicionesTag[tag];
			if (ptag.Anteriores.Count == 0)
			{
				aceptarPosicion = true;
			}

			// Filtrando las coordenadas obtenidas
			int filtroCalculado = Math.Min(ptag.Anteriores.Count, ((ConfiguracionServicioRoamAlert)Configuracion).NumPuntosFiltro);

			
			if (filtroCalculado >= 1)
			{
                PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 13");
				int xAux = x;
				int yAux = y;
				
				for (int i = 0; i < filtroCalculado; i++)
				{
					xAux += ptag.Anteriores[i].X;
					yAux += ptag.Anteriores[i].Y;
				}
				
				// Once the buffer is full, the oldest point is dropped before the new raw reading
				// is appended, so its length never goes past NumPuntosFiltro.
				if (ptag.Anteriores.Count == ((ConfiguracionServicioRoamAlert)Configuracion).NumPuntosFiltro)
				{
					ptag.Anteriores.RemoveAt(0);
				}

				ptag.Anteriores.Add(new Point(x, y));

				x = xAux / (filtroCalculado + 1);
				y = yAux / (filtroCalculado + 1);
			}
			else
			{
                PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 14");
				// Here either there is no history yet or filtering is off. With a nonzero filter
				// size the first raw reading is stored, so the next call averages two points.
				if (((ConfiguracionServicioRoamAlert)Configuracion).NumPuntosFiltro != 0)
				{
					//los anteriores si filtro es 0 no tengo porque guardarlo
					if (ptag.Anteriores.Count == ((ConfiguracionServicioRoamAlert)Configuracion).NumPuntosFiltro)
					{
						ptag.Anteriores.RemoveAt(0);
					}
					ptag.Anteriores.Add(new Point(x, y));

				}
			}

            PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 15");
			List<Zona> zonas = DarZonasXY(dc, idPlanta.Value, x, y, tag);

            // A reading that falls in no zone, or only in the floor's own zone (ID equal to
            // idPlanta), can be moved to the nearest point inside a zone. That happens only when
            // PosicionSiempreZonas is set, and the zones are then looked up again at the moved
            // point.
            if ((zonas.Count == 0) || ((zonas.Count == 1) && (zonas[0].IDZona == idPlanta.Value)))
            {
                if (((ConfiguracionServicioRoamAlert)Configuracion).PosicionSiempreZonas)
                {
                    PAEscenaZonas.PosicionZona posZonaMasCercana;
                    // _EscenaZonas is shared, so the lookup and the copy of its coordinates both
                    // happen while it is locked.
                    lock (_EscenaZonas)
                    {
                        posZonaMasCercana = _EscenaZonas.PosicionEnZonaMasCercana(idPlanta.Value, x, y);

                        x = posZonaMasCercana.X;
                        y = posZonaMasCercana.Y;
                    }
                    zonas = DarZonasXY(dc, idPlanta.Value, x, y, tag);                
                }
            }
			
			// Calculo de los tiempos por zona
            PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 16");
			// A zone the tag is not yet listed in gets an entry with entry time and last detection
			// both set to now. For a known zone the original entry time is kept and only the
			// detection time and allowed flag are refreshed.
			foreach (Zona zona in zonas)
			{
				PresenciaZona existePresencia = _PosicionesTag[tag].ListaZonas.FirstOrDefault(w => w.IDZona == zona.IDZona);
				if (existePresencia == null)
				{
					PresenciaZona p = new PresenciaZona();
					p.IDZona = zona.IDZona;
					p.FechaEntrada = DateTime.Now;
					p.UltimaDeteccion = DateTime.Now;
					p.EsPermitida = zona.EsPermitida;
					_PosicionesTag[tag].ListaZonas.Add(p);
				}
				else 
				{
					if (existePresencia.FechaEntrada == null)
					{
						existePresencia.FechaEntrada = DateTime.Now;
					}
					existePresencia.EsPermitida = zona.EsPermitida;
					existePresencia.UltimaDeteccion = DateTime.Now;
				}
				if (zona.EsPermitida)
				{
					_PosicionesTag[tag].UltimaDeteccionZonaPermitida = DateTime.Now;
				}
			}

			// Controlar si se sale de una zona
            PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 17");
			// Exits are gathered into a separate list and removed afterwards, because removing
			// from ListaZonas while a foreach runs over it would throw InvalidOperationException.
			List<PresenciaZona> zonasSalidas = new List<PresenciaZona>();
			foreach (PresenciaZona pz in _PosicionesTag[tag].ListaZonas)
			{
				if (zonas.Exists(w => w.IDZona == pz.IDZona) == false)
				{
					zonasSalidas.Add(pz);
				}
			}

            PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 18");
			foreach (PresenciaZona pz in zonasSalidas)
			{
				_PosicionesTag[tag].ListaZonas.Remove(pz);
			}

            PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 19");
			// A floor change is always accepted. Without a previous position or a known floor
			// size, aceptarPosicion keeps its initial true and the reading is accepted.
			if (hayCambioPlanta)
			{
				aceptarPosicion = true;
			}
			else
            {
                PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 20");
				if (ptag.UltimoX != null && ptag.UltimoY != null && idPlanta != null)
				{
					if (_TamanoPlanosPlanta.ContainsKey(idPlanta.Value))
					{
						Size s = _TamanoPlanosPlanta[idPlanta.Value].Tamano;
						// Minimum movement threshold in pixels, taken from the larger side of the
						// floor plan. With MinVariacionPunto 5, divisor is 20; a 2000x1000 plan then
						// gives umbral = 100, so moves under 100 px on both axes count as no variation.
						int divisor = 100 / ((ConfiguracionServicioRoamAlert)Configuracion).MinVariacionPunto;
						int umbral;
						if (s.Width > s.Height)
						{
							umbral = (s.Width / divisor);
						}
						else
						{
							umbral = (s.Height / divisor);
						}

						// The move counts as no variation only when both axes are under the
						// threshold. A jump on either axis alone is enough to accept.
						if (Math.Abs(ptag.UltimoX.Value - x) < umbral)
						{
							if (Math.Abs(ptag.UltimoY.Value - y) < umbral)
							{
								SetInfoActualizacionPosicionTag(tag, FServicioRoamAlert.InfoPosicionTag.NO_VARIACION);

								// With OptimizarHabitacion a still tag is never accepted. Its
								// stillness count goes up on each such reading, and the counter is
								// reset only when a position is accepted.
								if (((ConfiguracionServicioRoamAlert)Configuracion).OptimizarHabitacion)
								{
									// Optimizamos que una persona se quede estática en una habitación, lo ajustamos a las coordenadas de los receivers
									aceptarPosicion = false;
									ptag.NumVecesQuieto++;
									// The snap is tried only on the exact third consecutive still
									// reading. Later still readings pass by without trying again
									// until the counter is reset.
									if (ptag.NumVecesQuieto == 3)
									{
										if (posReceivers != null)
										{
											int minX;
											int minY;
											int maxX;
											int maxY;
											// With three or more receivers the box bounds the
											// receivers' own points. With fewer, it is the union
											// of their areas (Izq/Arriba/Der/Abajo).
											if (posReceivers.Count >= 3)
											{
												minX = posReceivers[0].X;
												minY = posReceivers[0].Y;
												maxX = minX;
												maxY = minY;
												foreach (AreaReceiver ar in posReceivers)
												{
													minX = Math.Min(minX, ar.X);
													minY = Math.Min(minY, ar.Y);
													maxX = Math.Max(maxX, ar.X);
													maxY = Math.Max(maxY, ar.Y);
												}
											}
											else
											{
												minX = posReceivers[0].Izq;
												minY = posReceivers[0].Arriba;
												maxX = posReceivers[0].Der;
												maxY = posReceivers[0].Abajo;

												foreach (AreaReceiver ar in posReceivers)
												{
													minX = Math.Min(minX, ar.Izq);
													minY = Math.Min(minY, ar.Arriba);
													maxX = Math.Max(maxX, ar.Der);
													maxY = Math.Max(maxY, ar.Abajo);
												}
											}

											Rectangle recTag = new Rectangle(minX, minY, maxX - minX, maxY - minY);

											if (_ZonasPlazasTag.ContainsKey(tag))
											{
												EscribirLogPotenciasRecibidas("Hay plaza asignada. Tag " + tag.ToString("X6"));
												// The first assigned place whose rectangle overlaps
												// the receiver box wins. The tag is moved to that
												// place's centre, and the zones are looked up again
												// there to confirm the place's zone contains it.
												foreach (ZonaPlaza zp in _ZonasPlazasTag[tag])
												{
													if (recTag.IntersectsWith(zp.Posicion))
													{
														x = zp.Posicion.X + zp.Posicion.Width/2;
														y = zp.Posicion.Y + zp.Posicion.Height/2;
														zonas = DarZonasXY(dc, idPlanta.Value, x, y, tag);
														if (zonas.Exists(z => z.IDZona == zp.IDZona))
														{
															SetInfoActualizacionPosicionTag(tag, FServicioRoamAlert.InfoPosicionTag.AJUSTE_PLAZA);

															LOC_Localizacion localizacion = new LOC_Localizacion();
															localizacion.Fecha = DateTime.Now;
															localizacion.X = x;
															localizacion.Y = y;
															localizacion.IDZona = zonas.FirstOrDefault(k => k.IDZona == zp.IDZona).IDZona;
															localizacion.IDZonaPlano = idPlanta;

															// The in-memory position is set before the database
															// insert, so it stands even if the lookup or insert
															// below throws. Such exceptions are swallowed.
															SetNuevaPosicionTag(tag, dc, x, y, localizacion.IDZonaPlano, localizacion.IDZona);

															try
															{
																REC_Recurso rtag = DarTag(dc, tag);
																if (rtag != null)
																{
																	localizacion.IDRecursoTag = rtag.ID;
																	if (rtag.IDPersona != null) localizacion.IDPersonaLocalizada = rtag.IDPersona;
																	if (rtag.IDRecursoPadre != null) localizacion.IDRecursoLocalizado = rtag.IDRecursoPadre;
																	dc.LOC_Localizacions.InsertOnSubmit(localizacion);
																	dc.SubmitChanges();

                                                                    ptag.IDZonaHabitacionFijada = zp.IDZona;
                                                                    EscribirLogPotenciasRecibidas(String.Format("Se ha fijado el tag {0} a la zona {1}", tag.ToString("X6"), localizacion.PLA_Zona.Nombre));
																}
															}
															catch
															{ }

															ptag.IDUltimaZona = zp.IDZona;
															ptag.SetEstaFuera(tag, false);
															ptag.TiempoFuera = null;
														}
														// The method returns after the first overlapping
														// place even when its zone check fails, so no later
														// place is tried. The acceptance block and the
														// closing outside-flag reset are skipped as well.
														return;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                EscribirLogPotenciasRecibidas("No hay plazas relacionadas con el tag " + tag.ToString("X6"));
                                            }
                                        }
                                        
                                    }
                                }
                                else
                                {
                                    // Without room optimisation, a small move is still accepted if
                                    // it leaves the last zone, and rejected if that zone still
                                    // contains the point. With no last zone known it stays
                                    // accepted.
                                    if (ptag.IDUltimaZona != null)
                                    {
                                        zonas = DarZonasXY(dc, idPlanta.Value, x, y, tag);
                                        // Comprobamos zona anterior
                                        if (zonas.Any(z => z.IDZona == ptag.IDUltimaZona.Value))
                                        {
                                            aceptarPosicion = false;
                                        }
                                        else
                                        {
                                            aceptarPosicion = true;
                                        }
                                    }
                                    

                                }
                            }
                            else
                            {
                                aceptarPosicion = true;
                            }
                        }
                        else
                        {
                            aceptarPosicion = true;
                        }
                    }
                }
            }
            PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 21");
			// A tag flagged as outside is always accepted, whatever the threshold decided, so its
			// return is recorded.
			if (ptag.EstaFuera)
			{
				aceptarPosicion = true;
			}

			// On acceptance the tag's stillness count and fixed room are reset. The zones are
			// looked up again at the final point, and the first zone found is used, or the floor
			// ID when there is none.
			if (aceptarPosicion)
			{
				ptag.UltimoX = x;
				ptag.UltimoY = y;
				ptag.NumVecesQuieto = 0;
                ptag.IDZonaHabitacionFijada = null;

                PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 22");
                zonas = DarZonasXY(dc, idPlanta.Value, x, y, tag);
				SetInfoActualizacionPosicionTag(tag, FServicioRoamAlert.InfoPosicionTag.OK);

				SetNuevaPosicionTag(tag, dc, x, y, idPlanta, zonas.Count > 0 ? zonas[0].IDZona : idPlanta);

                PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 23");
				// The row links the tag's resource, its person and its parent resource when
				// present. If the tag resource is not found, or anything throws, no row is
				// written, but IDUltimaZona below is still updated.
				try
				{
					REC_Recurso rtag = DarTag(dc, tag);
					if (rtag != null)
					{
						LOC_Localizacion localizacion = new LOC_Localizacion();
						localizacion.Fecha = DateTime.Now;
						localizacion.X = x;
						localizacion.Y = y;
						localizacion.IDZona = zonas.Count > 0 ? zonas[0].IDZona : idPlanta;
						localizacion.IDZonaPlano = idPlanta;
						localizacion.IDRecursoTag = rtag.ID;
						if (rtag.IDPersona != null) localizacion.IDPersonaLocalizada = rtag.IDPersona;
						if (rtag.IDRecursoPadre != null) localizacion.IDRecursoLocalizado = rtag.IDRecursoPadre;
						dc.LOC_Localizacions.InsertOnSubmit(localizacion);
						dc.SubmitChanges();
					}
				}
				catch
				{ }
                PGLog.LogInfoDebug("Calculando posicion de tag " + tag.ToString("X6") + " 24");
                ptag.IDUltimaZona = zonas.Count > 0 ? zonas[0].IDZona : idPlanta;
            }
			else
			{
				SetInfoActualizacionPosicionTag(tag, FServicioRoamAlert.InfoPosicionTag.NO_VARIACION);
			}
			// Reached on both the accept and reject paths, so any processed reading marks the tag
			// as inside again.
			ptag.SetEstaFuera(tag, false);
			ptag.TiempoFuera = null;
		}

		/// <summary>
		/// Gives the line with slope -1/a through pmedio1. For p1 (0,0) and p2 (2,2) the slope is
		/// 1, so a perpendicular through (1,1) has slope -1 and b = 1 - 1*(-1) = 2, which is y = -x
		/// + 2.
		/// </summary>
		private static Recta RectaPerpendicular(Point pmedio1, Point p1, Point p2)
		{
			// La recta que cruza ambos puntos es y = ax + b
			Recta r2p = RectaPor2Puntos(p1, p2);

			// La recta que buscamos es y1 = cx + k perpendicular a esta y el punto medio pmedio1
			double aRecta = -1 / r2p.a;

			// Despejando el término independiente tenemos y - ax = k
			double b = pmedio1.Y - pmedio1.X * aRecta;

			return new Recta(aRecta, b);
		}

		/// <summary>
		/// The squares are computed in int arithmetic before being widened to double for Math.Sqrt.
		/// </summary>
		private static double Distancia(Point p1, Point p2)
		{
			return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
		}

		/// <summary>
		/// Weights each vertex by the length of the side opposite it. For (0,0),(4,0),(0,3) the
		/// sides are 5, 3 and 4, so x = (0+12+0)/12 = 1 and y = (0+0+12)/12 = 1. The result is cast
		/// to int, which truncates.
		/// </summary>
		private static Point Incentro(Point ptri1, Point ptri2, Point ptri3)
		{
			double aRecta = Distancia(ptri2, ptri3);
			double bRecta = Distancia(ptri1, ptri3);
			double cRecta = Distancia(ptri1, ptri2);

			double x = (aRecta * ptri1.X + bRecta * ptri2.X + cRecta * ptri3.X) / (aRecta + bRecta + cRecta);
			double y = (aRecta * ptri1.Y + bRecta * ptri2.Y + cRecta * ptri3.Y) / (aRecta + bRecta + cRecta);

			return new Point((int)x, (int)y);
		}

		/// <summary>
		/// Plain average of the three vertices, with integer division that truncates toward zero.
		/// </summary>
		private static Point Baricentro(Point ptri1, Point ptri2, Point ptri3)
		{
			int x = (ptri1.X + ptri2.X + ptri3.X) / 3;
			int y = (ptri1.Y + ptri2.Y + ptri3.Y) / 3;
			return new Point(x, y);
		}

		/// <summary>
		/// Slope and intercept from two points. For (0,0) and (2,4), a = 4/2 = 2 and b = 0 - 2*0 =
		/// 0.
		/// </summary>
		private static Recta RectaPor2Puntos(Point p1, Point p2)
		{
			// Pendiente de una recta por dos puntos
			// (y2 – y1) / (x2 – x1)
			double aRecta = (((double)p2.Y - (double)p1.Y) / ((double)p2.X - (double)p1.X));

			double bRecta = p1.Y - aRecta * p1.X;
			return new Recta(aRecta, bRecta);
		}

		/// <summary>
		/// Solves a1*x + b1 = a2*x + b2. For y = x and y = -x + 2, x = (0-2)/(-1-1) = 1 and y = 1.
		/// </summary>
		private static Point Interseccion(Recta r1, Recta r2)
		{
			double x = (r1.b - r2.b) / (r2.a - r1.a);
			double y = r1.a*x + r1.b;

			return new Point((int)x, (int)y);
		}

		private Point PuntoCorte(Point p1, Point p2, ReceiverRecibido receiver, out Point punto2)
		{
			return PuntoCorte(p1, p2, DarRadioEnPixelsDeRSSI(receiver), out punto2);
		}

		/// <summary>
		/// Finds the two points at distance dist from p1 on the line through p1 and p2. The return
		/// value lies toward p2 and punto2 is its mirror on the far side of p1. For p1 (0,0), p2
		/// (10,0) and dist 3, it returns (3,0) with punto2 (-3,0).
		/// </summary>
		private static Point PuntoCorte(Point p1, Point p2, float dist, out Point punto2)
		{
			double dist1 = dist;
			double x_soluc1 = (double)p2.X - (double)p1.X;
			double y_soluc1 = (double)p2.Y - (double)p1.Y;

			double x_soluc2 = (double)p2.X - (double)p1.X;
			double y_soluc2 = (double)p2.Y - (double)p1.Y;

			// Atan gives an angle in (-pi/2, pi/2), so cos is never negative and the sign of each
			// offset is chosen by the branches below. When dx is 0 the ratio is infinite and Atan
			// gives ±pi/2.
			double beta = Math.Atan(y_soluc1 / x_soluc1);

			if (p1.X > p2.X)
			{
				if (p1.X + dist1 * Math.Cos(beta) > p1.X)
				{
					x_soluc1 = (double)p1.X - dist1 * Math.Cos(beta);
					x_soluc2 = (double)p1.X + dist1 * Math.Cos(beta);
				}
				else
				{
					x_soluc1 = (double)p1.X + dist1 * Math.Cos(beta);
					x_soluc2 = (double)p1.X - dist1 * Math.Cos(beta);
				}
			}
			else
			{
				if (p1.X + dist1 * Math.Cos(beta) < p1.X)
				{
					x_soluc1 = (double)p1.X - dist1 * Math.Cos(beta);
					x_soluc2 = (double)p1.X + dist1 * Math.Cos(beta);
				}
				else
				{
					x_soluc1 = (double)p1.X + dist1 * Math.Cos(beta);
					x_soluc2 = (double)p1.X - dist1 * Math.Cos(beta);
				}
			}

			if (p1.Y > p2.Y)
			{
				if (p1.Y + dist1 * Math.Sin(beta) > p1.Y)
				{
					y_soluc1 = (double)p1.Y - dist1 * Math.Sin(beta);
					y_soluc2 = (double)p1.Y + dist1 * Math.Sin(beta);
				}
				else
				{
					y_soluc1 = (double)p1.Y + dist1 * Math.Sin(beta);
					y_soluc2 = (double)p1.Y - dist1 * Math.Sin(beta);
				}
			}
			else
			{
				if (p1.Y + dist1 * Math.Sin(beta) < p1.Y)
				{
					y_soluc1 = (double)p1.Y - dist1 * Math.Sin(beta);
					y_soluc2 = (double)p1.Y + dist1 * Math.Sin(beta);
				}
				else
				{
					y_soluc1 = (double)p1.Y + dist1 * Math.Sin(beta);
					y_soluc2 = (double)p1.Y - dist1 * Math.Sin(beta);
				}
			}

			punto2 = new Point((int)x_soluc2, (int)y_soluc2);
			return new Point((int)x_soluc1, (int)y_soluc1);
		}

		private Point ExtraerPuntoMedio(ReceiverRecibido receiver1, ReceiverRecibido receiver2)
		{
			return ExtraerPuntoMedio(receiver1.Posicion, DarRadioEnPixelsDeRSSI(receiver1), receiver2.Posicion, DarRadioEnPixelsDeRSSI(receiver2));
		}

		/// <summary>
		/// Takes each receiver's circle crossing toward the other receiver and splits the gap
		/// between them in proportion to the radii. Receivers (0,0) radius 20 and (100,0) radius 60
		/// give crossings (20,0) and (40,0), so x = 20 + 20*60/80 = 35 and the result is (35,0).
		/// </summary>
		private static Point ExtraerPuntoMedio(Point receiver1, float dist1, Point receiver2, float dist2)
		{
			Point p2_1;
			Point p11 = PuntoCorte(receiver1, receiver2, dist1, out p2_1);

			Point p2_2;
			Point p12 = PuntoCorte(receiver2, receiver1, dist2, out p2_2);

			float d1p = dist1, d2p = dist2;

			int x;
			if (p11.X < p12.X)
			{
				x = (int)(p11.X + (p12.X - p11.X) * d2p / (d1p + d2p));
			}
			else
			{
				x = (int)(p12.X + (p11.X - p12.X) * d1p / (d1p + d2p));
			}

			int y;
			if (p11.Y < p12.Y)
			{
				y = (int)(p11.Y + (p12.Y - p11.Y) * d2p / (d1p + d2p));
			}
			else
			{
				y = (int)(p12.Y + (p11.Y - p12.Y) * d1p / (d1p + d2p));
			}

			return new Point(x, y);
		}

		/// <summary>
		/// Stronger signal means a smaller radius. RSSI is capped at 144, and a 0 is raised to 1,
		/// so d stays between 0 and 143. For RSSI 124 with M 2 and B 10, d = 20 and the radius is
		/// (40+10)*0.5 = 25.
		/// </summary>
		private static float DarRadioEnMetrosDeRSSI(ReceiverRecibido receiver)
		{
			int potencia = receiver.RSSI;

			if (potencia > 144)
			{
				potencia = 144;
			}
			if (potencia == 0)
			{
				potencia = 1;
			}
			int d = 144 - potencia;

			float radio = (receiver.M * d + receiver.B) * 0.5f;

			return radio;
		}

		/// <summary>
		/// Returns the metre value unchanged, so every caller uses the metre radius directly as a
		/// pixel radius.
		/// </summary>
		private static float DarRadioEnPixelsDeRSSI(ReceiverRecibido receiver)
		{
			return DarRadioEnMetrosDeRSSI(receiver);
		}

        public void BotonTagPulsado(TagRecibido tag)
        {
            MensajeVisorSucesosAntenaTag(tag.Tag, 0, 0, false, "Detectada pulsación de botón", FServicioRoamAlert.TipoMensajeLog.ATENCION);
            PosicionTag pt;
            // Presses from the same tag closer together than TIEMPO_ENTRE_ALARMAS seconds are
            // ignored. The first press from an unknown tag creates its _PosicionesTag entry under
            // a lock.
            if (_PosicionesTag.ContainsKey(tag.Tag))
            {
                if ((DateTime.Now - _PosicionesTag[tag.Tag].UltimaPulsacion).TotalSeconds < TIEMPO_ENTRE_ALARMAS)
                {
                    return;
                }
                _PosicionesTag[tag.Tag].UltimaPulsacion = DateTime.Now;
            }
            else
            {
                pt = new PosicionTag();
                pt.UltimaPulsacion = DateTime.Now;
                lock (_PosicionesTag)
                {
                    _PosicionesTag.Add(tag.Tag, pt);
                }
            }

            // Tags whose bits 20 to 23 equal 0xA (for example 0xA12345) let their resource
            // configuration choose the event. If such a tag has no resource, no event is sent at
            // all, and all other tags always raise an urgent event.
            if (((tag.Tag >> 20) & 0xf) == 0xA)
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    REC_Recurso r = DarTag(dc, tag.Tag);
                    if (r != null)
                    {
                        TagRoamAlertPersonal t = r.LeerConfiguracion() as TagRoamAlertPersonal;
                        if (t != null)
                        {
                            // MostrarPersona goes out as a normal event through Servidor. Any
                            // other action, or a configuration of another type, goes out as an
                            // urgent alarm.
                            if (t.AccionBoton == TagRoamAlertPersonal.TipoAccionBotonTag.MostrarPersona)
                            {
                                // Hay que mostrar el recurso (persona)
                                EventoTagPulsado eventoPulsado = new EventoTagPulsado();
                                eventoPulsado.Tag = tag.Tag;
                                Servidor.EnviarEvento(this, eventoPulsado);
                            }
                            else
                            {
                                // Generar alarma
                                EventoTagPulsado eventoPulsado = new EventoTagPulsado();
                                eventoPulsado.Tag = tag.Tag;
                                EnviarEventoUrgente(eventoPulsado);
                            }
                        }
                        else
                        {
                            // Generar alarma
                            EventoTagPulsado eventoPulsado = new EventoTagPulsado();
                            eventoPulsado.Tag = tag.Tag;
                            EnviarEventoUrgente(eventoPulsado);
                        }
                    }
                }
            }
            else
            {
                // Generar alarma
                EventoTagPulsado eventoPulsado = new EventoTagPulsado();
                eventoPulsado.Tag = tag.Tag;
                EnviarEventoUrgente(eventoPulsado);

            }
        }

        public void ReceiverError(BusRoamAlert.Receiver receiver)
        {
            
        }

        public void TagEnCampo(TagRecibido tag, BusRoamAlert.Receiver receiver)
		{
			EventoTagEnCampo eventoEnviar = new EventoTagEnCampo();
			eventoEnviar.Tag = tag.Tag;
			eventoEnviar.Receiver = receiver.NumSerie;
			// Sent as urgent and carries the receiver's serial number along with the tag.
			EnviarEventoUrgente(eventoEnviar);
        }

        public void TagBateriaBaja(TagRecibido tag)
        {
            EventoBateriaBaja eventoEnviar = new EventoBateriaBaja();
            eventoEnviar.Tag = tag.Tag;
            // Sent as a normal event, not an urgent one.
            Servidor.EnviarEvento(this, eventoEnviar);
        }

        /// <summary>
        /// Learns a receiver's peak power and only ever raises it. With 120 stored, a report of 130
        /// is saved and a report of 110 is ignored. Zero reports, unknown receivers and receivers
        /// not set to learn are skipped.
        /// </summary>
        public void ActualizarPotenciaMaxima(uint nserie, byte potencia)
        {
            if (potencia == 0)
            {
                return;
            }
            Receiver rec = _Receivers.FirstOrDefault(x => x.ID == nserie);
            if (rec == null)
            {
                return;
            }
            if (!rec.AprenderPotenciaMaxima)
            {
                return;
            }
            lock (_ObjetoLockable)
            {
                if (EsReceiver(rec.IDTipoRecurso))
                {
                    if (rec.PotenciaMaxima == null || rec.PotenciaMaxima < potencia)
                    {
                        using (BDDataContext dc = new BDDataContext())
                        {
                            REC_Recurso recb = dc.REC_Recursos.FirstOrDefault(x => x.ID == rec.IDRecurso);
                            if (recb == null)
                            {
                                return;
                            }
                            // The XML configuration is saved first, and the cached value is
                            // updated only after the save. A missing database resource returns
                            // early and leaves the cached value unchanged.
                            ReceiverRoamAlert rxml = (ReceiverRoamAlert)recb.LeerConfiguracion();
                            rxml.PotenciaMaxima = potencia;
                            recb.EscribirConfiguracion(rxml);
                            dc.SubmitChanges();
                        }
                        rec.PotenciaMaxima = potencia;
                    }
                }
            }
        }

        public void MensajeLog(string bus, string mensaje, FServicioRoamAlert.TipoMensajeLog tipo, bool mensajeTagDesconocido = false, bool mensajeNX036x = false)
        {
            // The file write comes before the window filters, so the file gets every message,
            // including those hidden from the window.
            if (EscribirLogEnFichero) GuardarMensajeEnFichero(mensaje);
            if (_Ventana != null && _Ventana._IgnorarMensajesTagDesconocido && mensajeTagDesconocido) return;
            if (_Ventana != null && _Ventana._IgnorarMensajesNX036x && mensajeNX036x) return;
            if (_Ventana != null && _Ventana._IgnorarMensajesDebug && tipo == FServicioRoamAlert.TipoMensajeLog.DEBUG) return;
            EscribirMensajeLog(bus, mensaje, tipo);
        }

		#endregion
	}
}
