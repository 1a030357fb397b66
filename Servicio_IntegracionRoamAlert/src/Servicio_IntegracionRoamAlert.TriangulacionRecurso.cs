/*
 * Assigns each configured zone a triangulation mode and turns antenna readings into a tag position
 * on a floor. AsignarModoTriangulacion rebuilds the three shared sets triangulacionExterior,
 * triangulacionInterior and triangulacionMasPotente. TriangularRecurso sorts a tag's readings by
 * distance and places the tag at the nearest antenna, between two antennas, or at a point derived
 * from the three nearest. It then stores the result in the shared _PosicionesTag dictionary under
 * a lock and passes it to ProcesarPosicionTag. EstimarPlantaPotencias and DarZonasXY are lookups:
 * the likeliest floor for a set of readings, and the zone under a point on a floor.
 */
using BD;
using static Servicio_IntegracionRoamAlert.BusRoamAlert;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert;
using PAComun.Zonas;
using PGNucleo;
using Servicio_IntegracionRoamAlert.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Servicio_IntegracionRoamAlert
{
    public partial class Servicio_IntegracionRoamAlert : PGServicio, INotificacion
    {
        /// <summary>
        /// Sorts each zone in ListaZonas into exactly one of the three mode sets, taking the mode
        /// from the zone or its nearest configured ancestor.
        /// </summary>
        public static void AsignarModoTriangulacion(BDDataContext dc, ConfiguracionServicioRoamAlert config)
        {
            // The sets are cleared first so that calling this again rebuilds them instead of
            // adding duplicate zone IDs.
            triangulacionExterior.Clear();
            triangulacionInterior.Clear();
            triangulacionMasPotente.Clear();

            // A newly built Zonas instance supplies ListaZonas, the zones that get classified.
            var datosZonas = new ConfiguracionServicioRoamAlert.Zonas();
            // Obtenemos la jerarquía de zonas (IDZona, IDPadre, TipoZona)
            var listaPadreZona = dc.PLA_Zonas
                .Where(i => i.IDTipoZona != 1 && i.IDTipoZona != 2 && i.IDTipoZona != 15 && i.IDTipoZona != 31 && i.IDTipoZona != 32 && i.IDTipoZona != 35)
                .Select(i => new { i.ID, i.IDPadre, i.IDTipoZona }).ToList();

            // idPadre keeps the last parent looked up. A null value means the climb has no parent
            // left to try.
            int? idPadre = 0;
            string modoTriangulacion = "";
            //Recorremos las zonas que tenemos seleccionadas
            foreach (var tribloque in datosZonas.ListaZonas)
            {
                // idZonaActual moves up the hierarchy while searching, but the set always receives
                // the original tribloque.Valor.
                int idZonaActual = (int)tribloque.Valor;
                //Buscamos si esta zona tiene configurado alguna triangulación en especifico
                modoTriangulacion = config.SeleccionZona.Where(i => i.IDZona == idZonaActual).Select(i => i.ModoTriangulacion.ToString()).FirstOrDefault();
                // The loop climbs the hierarchy until it finds a configured mode. For example, if
                // zone 12 has no entry, its parent 5 has none, and 5's parent 2 is set to
                // Interior, then zone 12 ends up in triangulacionInterior.
                while (modoTriangulacion == null) //Si no la tiene configurada, seguimos buscando en su padre
                {
                    // FirstOrDefault gives null both for a zone without a parent and for a zone
                    // missing from listaPadreZona, such as one of the excluded zone types. Both
                    // cases fall to the default mode.
                    idPadre = listaPadreZona.Where(i => i.ID == idZonaActual).Select(i => i.IDPadre).FirstOrDefault();
                    if (idPadre != null)
                    {
                        // If the parent has no entry either, modoTriangulacion stays null and the
                        // loop repeats from that parent.
                        modoTriangulacion = config.SeleccionZona.Where(i => i.IDZona == idPadre).Select(i => i.ModoTriangulacion.ToString()).FirstOrDefault();
                        idZonaActual = (int)idPadre;
                    }
                    //Si no existe el padre en la tabla, se le asignara lo que venga por defecto en la configuración
                    else
                    {
                        // The service-wide mode's string is never null, so this branch always ends
                        // the loop.
                        modoTriangulacion = config.ModoTriangulacion.ToString();
                    }
                }
                // Both the literal "TRIANGULACION_EXTERIOR" and the enum member name are accepted
                // as Exterior. The same applies to Interior below.
                if (modoTriangulacion == "TRIANGULACION_EXTERIOR" || modoTriangulacion == ConfiguracionServicioRoamAlert.TipoTriangulacion.Exterior.ToString())
                {
                    triangulacionExterior.Add((int)tribloque.Valor);
                }
                else if (modoTriangulacion == "TRIANGULACION_INTERIOR" || modoTriangulacion == ConfiguracionServicioRoamAlert.TipoTriangulacion.Interior.ToString())
                {
                    triangulacionInterior.Add((int)tribloque.Valor);
                }
                else
                {
                    // Any other value, including Mas_Potente or an unrecognised string, puts the
                    // zone in the most-powerful set.
                    triangulacionMasPotente.Add((int)tribloque.Valor);
                }
            }
            // Logs the size of each set after the rebuild.
            PGLog.LogInfo("Numero de zonas con triangulacion Exterior: " + triangulacionExterior.Count());
            PGLog.LogInfo("Numero de zonas triangulacion Interior: " + triangulacionInterior.Count());
            PGLog.LogInfo("Numero de zonas triangulacion Mas Potente: " + triangulacionMasPotente.Count());
        }

        /// <summary>
        /// Tomas los tag leídos y trata de posicionarlos.
        /// </summary>
        /// <param name="tag"></param>
        private void TriangularRecurso(NotificarPosicionRecurso tag)
        {
            // When antenna positions are to be ignored, no position is computed or stored.
            if (Configuracion is ConfiguracionServicioRoamAlert config && config.IgnorarPosicionDeAntenas)
            {
                return;
            }

            // The floor comes from the first reading, so Potencias must hold at least one entry.
            // Otherwise indexing throws.
            int newIDPlanta = tag.Potencias[0].IDPlanta;

            // This UltimoPiso update happens only for tags already known, and it runs before the
            // lock is taken.
            if (_PosicionesTag.ContainsKey(tag.IDRecurso))
                _PosicionesTag[tag.IDRecurso].UltimoPiso = newIDPlanta;

            // The lock makes the read-modify-write of a tag's entry atomic against other callers
            // that lock _PosicionesTag. The data context lives only for this call.
            lock (_PosicionesTag)
            {
                using (BDDataContext dc = new BDDataContext())
                {


                    //Verificamos si se usa la triangulación Mas Potente
                    if (((ConfiguracionServicioRoamAlert)Configuracion).ModoTriangulacion == ConfiguracionServicioRoamAlert.TipoTriangulacion.Mas_Potente)
                    {

                        // The branch is chosen by the service-wide ModoTriangulacion, not by the
                        // per-zone sets filled in AsignarModoTriangulacion.
                        Debug.WriteLine("Cantidad de receptores después de normalizar = " + tag.Potencias.Count);

                        //Obtenemos la potencía de mayor intensidad, la antena más cercana.
                        var antenaMejor = tag.Potencias.OrderBy(x => x.DistanciaEnMetros).FirstOrDefault();
                        // The reading with the smallest DistanciaEnMetros is taken as the nearest
                        // antenna, and the tag is snapped to that antenna's position.
                        if (antenaMejor != null)
                        {

                            //Colocamos el tag en el centro de la antena
                            var antena_x = antenaMejor.PosicionAntena.X;
                            var antena_y = antenaMejor.PosicionAntena.Y;



                            // planta_cambio is true for a tag seen for the first time, or when its
                            // stored floor differs from the new one.
                            bool planta_cambio;
                            if (!_PosicionesTag.ContainsKey(tag.IDRecurso))
                            {
                                _PosicionesTag.Add(tag.IDRecurso, new PosicionTag());
                                planta_cambio = true;
                            }
                            else
                            {
                                planta_cambio = _PosicionesTag[tag.IDRecurso].IDPlanta != newIDPlanta;

                            }
                            _PosicionesTag[tag.IDRecurso].X = antena_x;
                            _PosicionesTag[tag.IDRecurso].Y = antena_y;
                            // Both timestamps are set to the same moment on every accepted
                            // reading.
                            _PosicionesTag[tag.IDRecurso].UltimaVezVisto = DateTime.Now;
                            _PosicionesTag[tag.IDRecurso].UltimaDeteccion = DateTime.Now;
                            _PosicionesTag[tag.IDRecurso].IDPlanta = newIDPlanta;
                            // The stored entry is updated before ProcesarPosicionTag is called
                            // with the same coordinates and floor.
                            ProcesarPosicionTag(dc, tag.IDRecurso, (int)antena_x, (int)antena_y, planta_cambio, newIDPlanta, null);
                        }


                    }
                    else
                    {

                        // Ordenamos las potencias para comprobar cuantas antenas localizan la etiqueta
                        var newPotenciasOdenadas = tag.Potencias.OrderBy(x => x.DistanciaEnMetros).ToList();
                        Debug.WriteLine("Fabricante: " + tag.Mac.Fabricante + ". MAC de etiqueta " + tag.Mac.MacSinEspacios + ". Cantidad de receptores después de normalizar = " + tag.Potencias.Count);

                        // Si ha encontrado una sola antena que detecta la etiqueta
                        if (newPotenciasOdenadas.Count() == 1 && ((ConfiguracionServicioRoamAlert)Configuracion).PosicionarMenos3)
                        {
                            // Colocamos la etiqueta en el centro de la antena
                            var antena_x = newPotenciasOdenadas[0].PosicionAntena.X;
                            // With exactly one reading and PosicionarMenos3 set, the tag takes the
                            // antenna's position.
                            var antena_y = newPotenciasOdenadas[0].PosicionAntena.Y;

                            bool planta_cambio;
                            if (!_PosicionesTag.ContainsKey(tag.IDRecurso))
                            {
                                _PosicionesTag.Add(tag.IDRecurso, new PosicionTag());
                                planta_cambio = true;
                            }
                            else
                            {
                                planta_cambio = _PosicionesTag[tag.IDRecurso].IDPlanta != newIDPlanta;

                            }
                            _PosicionesTag[tag.IDRecurso].X = antena_x;
                            _PosicionesTag[tag.IDRecurso].Y = antena_y;
                            _PosicionesTag[tag.IDRecurso].UltimaVezVisto = DateTime.Now;
                            _PosicionesTag[tag.IDRecurso].UltimaDeteccion = DateTime.Now;
                            _PosicionesTag[tag.IDRecurso].IDPlanta = newIDPlanta;
                            ProcesarPosicionTag(dc, tag.IDRecurso, (int)antena_x, (int)antena_y, planta_cambio, newIDPlanta, null);
                        }
                        // Si hay encontrado solo dos antenas
                        else if (newPotenciasOdenadas.Count() == 2 && ((ConfiguracionServicioRoamAlert)Configuracion).PosicionarMenos3)
                        {
                            // Colocamos la etiqueta entre las dos antenas
                            Point antenna_middle_point = ExtraerPuntoMedio(newPotenciasOdenadas[0].PosicionAntena, newPotenciasOdenadas[0].DistanciaEnMetros, newPotenciasOdenadas[1].PosicionAntena, newPotenciasOdenadas[1].DistanciaEnMetros);

                            // With exactly two readings and PosicionarMenos3 set, the position is
                            // whatever ExtraerPuntoMedio returns for the two antennas and their
                            // distances. With one or two readings and PosicionarMenos3 unset, no
                            // branch matches, and the stored position and timestamps stay
                            // unchanged.
                            bool planta_cambio;
                            if (!_PosicionesTag.ContainsKey(tag.IDRecurso))
                            {
                                _PosicionesTag.Add(tag.IDRecurso, new PosicionTag());
                                planta_cambio = true;
                            }
                            else
                            {
                                planta_cambio = _PosicionesTag[tag.IDRecurso].IDPlanta != newIDPlanta;

                            }
                            _PosicionesTag[tag.IDRecurso].X = antenna_middle_point.X;
                            _PosicionesTag[tag.IDRecurso].Y = antenna_middle_point.Y;
                            _PosicionesTag[tag.IDRecurso].UltimaVezVisto = DateTime.Now;
                            _PosicionesTag[tag.IDRecurso].UltimaDeteccion = DateTime.Now;
                            _PosicionesTag[tag.IDRecurso].IDPlanta = newIDPlanta;
                            ProcesarPosicionTag(dc, tag.IDRecurso, (int)antenna_middle_point.X, (int)antenna_middle_point.Y, planta_cambio, newIDPlanta, null);
                        }
                        // Si hay encontrado al menos tres antenas
                        else if (newPotenciasOdenadas.Count() >= 3)
                        {
                            // Obtenemos el punto medio entre la recta (A, B)
                            Point P = ExtraerPuntoMedio(newPotenciasOdenadas[0].PosicionAntena, newPotenciasOdenadas[0].DistanciaEnMetros, newPotenciasOdenadas[1].PosicionAntena, newPotenciasOdenadas[1].DistanciaEnMetros);
                            // Obtenemos el punto medio entre la recta (B, C)
                            Point Q = ExtraerPuntoMedio(newPotenciasOdenadas[1].PosicionAntena, newPotenciasOdenadas[1].DistanciaEnMetros, newPotenciasOdenadas[2].PosicionAntena, newPotenciasOdenadas[2].DistanciaEnMetros);
                            // Obtenemos el punto medio entre la recta (C, A)
                            Point R = ExtraerPuntoMedio(newPotenciasOdenadas[2].PosicionAntena, newPotenciasOdenadas[2].DistanciaEnMetros, newPotenciasOdenadas[0].PosicionAntena, newPotenciasOdenadas[0].DistanciaEnMetros);

                            // Hallamos el Incentro de los puntos P, Q y R
                            Point antenna_middle_point = Incentro(P, Q, R);

                            // Only the three nearest antennas (indices 0, 1 and 2 after sorting)
                            // are used, and any further readings are ignored. Two candidates are
                            // built: the Incentro of P, Q and R, and the Baricentro of the
                            // pairwise intersections of the three perpendicular lines.
                            Point antenna_point;

                            // Hallamos la recta perpendicular al segmento (A, B) y pasa por P, hallamos baricentro
                            Recta l1 = RectaPerpendicular(P, newPotenciasOdenadas[0].PosicionAntena, newPotenciasOdenadas[1].PosicionAntena);
                            // Hallamos la recta perpendicular al segmento (B, C) y pasa por Q, hallamos baricentro
                            Recta l2 = RectaPerpendicular(Q, newPotenciasOdenadas[1].PosicionAntena, newPotenciasOdenadas[2].PosicionAntena);
                            // Hallamos la recta perpendicular al segmento (C, A) y pasa por R, hallamos baricentro
                            Recta l3 = RectaPerpendicular(R, newPotenciasOdenadas[2].PosicionAntena, newPotenciasOdenadas[0].PosicionAntena);
                            // Each pair of the perpendicular lines l1, l2 and l3 is intersected,
                            // giving the three corner points passed to Baricentro.
                            Point P_interseccion_l1_l2 = Interseccion(l1, l2);
                            Point P_interseccion_l2_l3 = Interseccion(l2, l3);
                            Point P_interseccion_l3_l1 = Interseccion(l3, l1);

                            // The Baricentro is the default choice, and the mode check below may
                            // replace it with the Incentro.
                            antenna_point = Baricentro(P_interseccion_l1_l2, P_interseccion_l2_l3, P_interseccion_l3_l1);

                            // Si tenemos de opción entre el Baricentro o Incentro
                            if (((ConfiguracionServicioRoamAlert)Configuracion).ModoTriangulacion == ConfiguracionServicioRoamAlert.TipoTriangulacion.Exterior)
                            {
                                // Calculamos la longitude de los lados del triangulo
                                var distAntenaAB = Distancia(newPotenciasOdenadas[0].PosicionAntena, newPotenciasOdenadas[1].PosicionAntena);
                                // The side lengths are measured between the antenna positions
                                // themselves, not between P, Q and R.
                                var distAntenaBC = Distancia(newPotenciasOdenadas[1].PosicionAntena, newPotenciasOdenadas[2].PosicionAntena);
                                var distAntenaCA = Distancia(newPotenciasOdenadas[2].PosicionAntena, newPotenciasOdenadas[0].PosicionAntena);

                                // Calculamos el lado más grande del triangulo
                                double lado_mas_grande = Math.Max(distAntenaAB, distAntenaBC);
                                // lado_mas_grande ends as the largest of the three sides.
                                lado_mas_grande = Math.Max(lado_mas_grande, distAntenaCA);

                                // Calculamos el lado más pequeño
                                double lado_mas_pequeno = Math.Min(distAntenaAB, distAntenaBC);
                                // If the shortest side is under the longest divided by 1.7, the
                                // Incentro is used. Sides 10, 8, 5: 10/1.7 ≈ 5.88 and 5 < 5.88, so
                                // the Incentro is used. Sides 10, 8, 7: 7 ≥ 5.88, so the
                                // Baricentro is kept.
                                lado_mas_pequeno = Math.Min(lado_mas_pequeno, distAntenaCA);

                                // Si un lado del triángulo es superior a elfactor D se usa Incentro
                                if (lado_mas_pequeno < (lado_mas_grande / 1.7))
                                    antenna_point = antenna_middle_point;

                            }
                            else // En cualquier otro caso se usa el Incentro como punto triangulado
                            {
                                // Any other mode reaching this point, which in practice is
                                // Interior, always uses the Incentro.
                                antenna_point = antenna_middle_point;
                            }


                            // A tag seen for the first time gets a fully filled entry before it is
                            // added to the dictionary, and it is reported with a floor change of
                            // true.
                            if (!_PosicionesTag.ContainsKey(tag.IDRecurso))
                            {
                                var newPosicionTag = new PosicionTag();
                                newPosicionTag.X = antenna_point.X;
                                newPosicionTag.Y = antenna_point.Y;
                                newPosicionTag.UltimaVezVisto = DateTime.Now;
                                newPosicionTag.UltimaDeteccion = DateTime.Now;
                                newPosicionTag.IDPlanta = newIDPlanta;
                                _PosicionesTag.Add(tag.IDRecurso, newPosicionTag);
                                ProcesarPosicionTag(dc, tag.IDRecurso, antenna_point.X, antenna_point.Y, true, newIDPlanta, null);
                                // Returning here leaves the using and lock blocks, so the data
                                // context is disposed and the lock is released.
                                return;
                            }

                            // planta_cambio must be read before IDPlanta is overwritten on the
                            // next lines.
                            bool planta_cambio = _PosicionesTag[tag.IDRecurso].IDPlanta != newIDPlanta;
                            _PosicionesTag[tag.IDRecurso].X = antenna_point.X;
                            _PosicionesTag[tag.IDRecurso].Y = antenna_point.Y;
                            _PosicionesTag[tag.IDRecurso].UltimaVezVisto = DateTime.Now;
                            _PosicionesTag[tag.IDRecurso].UltimaDeteccion = DateTime.Now;
                            _PosicionesTag[tag.IDRecurso].IDPlanta = newIDPlanta;

                            // Here the coordinates are passed without casts, unlike in the
                            // one-antenna and two-antenna branches.
                            ProcesarPosicionTag(dc, tag.IDRecurso, antenna_point.X, antenna_point.Y, planta_cambio, newIDPlanta, null);
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Maps each reading to its receiver in _Receivers by ID and drops readings from unknown
        /// receivers. It then groups the readings by the receiver's IDZonaPlanta and sums RSSI per
        /// floor.
        /// </summary>
        private int EstimarPlantaPotencias(List<PotenciaRecibida> listaPotencias)
        {
            // The query is deferred, so Count() and First() each enumerate it. Example: floor 3
            // with readings 40 and 35 sums to 75, and floor 4 with a single reading of 60 sums to
            // 60, so floor 3 is returned.
            var potenciaxplanta = listaPotencias.Select(x => new { Potencia = x.RSSI, PosicionRecv = _Receivers.FirstOrDefault(w => w.ID == x.Receiver) })
                .Where(k => k.PosicionRecv != null)
                .GroupBy(x => x.PosicionRecv.IDZonaPlanta)
                .Select(w => new { Planta = w.Key, Potencia = w.Sum(k => k.Potencia) }).OrderByDescending(j => j.Potencia);

            // Returns the floor with the highest summed RSSI, or 0 when no reading matched a known
            // receiver. RSSI is a byte (higher is nearer), so a floor heard by more receivers
            // sums higher.
            if (potenciaxplanta.Count() >= 1)
                return potenciaxplanta.First().Planta;

            return 0;
        }

        /// <summary>
        /// Returns the zone containing point (x, y) on floor idPlanta, with EsPermitida taken from
        /// the tag's zone profile when one exists.
        /// </summary>
        private List<Zona> DarZonasXY(BDDataContext dc, int idPlanta, int x, int y, uint tag)
        {
            var zonas = new List<Zona>();

            int? zona = null;
            // The zone scene is read under its own lock, separate from the _PosicionesTag lock.
            lock (_EscenaZonas)
            {
                zona = _EscenaZonas.IDZonaDePosicion(idPlanta, x, y);
            }
            // A null result means the point lies in no known zone, and the list is returned empty.
            if (zona != null)
            {
                var zon = new Zona();
                zon.IDZona = zona.Value;
                // The zone's floor is looked up through DarZonaPlanta with the data context,
                // rather than taken from idPlanta.
                zon.IDPlanta = DarZonaPlanta(dc, zona.Value);
                // A zone is treated as not permitted unless the tag's profile lists it with
                // EsPermitida set.
                zon.EsPermitida = false;

                // _TagZonas is keyed by the tag number. A tag without a profile, or a zone missing
                // from its profile, keeps the false default.
                if (_TagZonas.ContainsKey(tag))
                {
                    var zonaPerfil = _TagZonas[tag].Zonas.FirstOrDefault(w => w.IDZona == zon.IDZona);
                    if (zonaPerfil != null)
                    {
                        zon.EsPermitida = zonaPerfil.EsPermitida;
                    }
                }
                zonas.Add(zon);
            }

            // The list holds either no zones or one zone.
            return zonas;
        }
    }
}
