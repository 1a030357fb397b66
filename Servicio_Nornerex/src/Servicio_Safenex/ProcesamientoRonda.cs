/*
 * Turns the NFC marks stored under one round GUID into a saved round: a download record, a start
 * step, one step per tag or incident mark in date order, an end step, and a round record tied to
 * the best-scoring template. Marks with neither tag nor incident are the start/end marks, and
 * their earliest and latest dates bound the round. Each template's mark sequence is scored against
 * the sequence of tags read. When the round is stored, the GUID's marks are deleted; if an
 * exception escapes, they are kept and the error is logged.
 */
using BD;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_Safenex
{
    public static class ProcesamientoRonda
    {

        /// <summary>
        /// Must be set by the caller for LogIncoming to show anything.
        /// </summary>
        public static NotificadorInterfaz notif = null;

        /// <summary>
        /// Logs with an empty sender and "Servidor" as recipient.
        /// </summary>
        static void LogIncoming(string msg)
        {
            notif?.InsertarMensajeLog(msg, "", "Servidor");
        }

        /// <summary>
        /// Returns the person from the start/end marks, or null when there are none or when an
        /// exception is thrown before the start step is created.
        /// </summary>
        public static int? ProcesarRondaFinalizada(BDDataContext dc, string guid)
        {
            int? IDPersona = null;
            try
            {
                RON_Descarga nuevaDescarga = new RON_Descarga() { ID = 0, Fecha = DateTime.Now };
                // Preparamos la ronda
                dc.RON_Descargas.InsertOnSubmit(nuevaDescarga);
                try { dc.SubmitChanges(); } catch (Exception err) { }
                // Read after the submit so any value the database assigned on insert is picked up.
                int iDescarga = nuevaDescarga.ID;
                DateTime fechaInicio = DateTime.MinValue;
                DateTime fechaFin = DateTime.MinValue;
                int? idPersonaRonda = null;

                List<RON_DescargaNFC> marcasInicioFin = 
                    dc.RON_DescargaNFCs.Where(p => p.IdIncidencia == null && p.IdRecursoTag == null && p.GUID == guid).ToList();

                // With no start/end marks, both dates stay DateTime.MinValue and the person stays
                // null.
                if (marcasInicioFin.Count() > 0)
                {
                    fechaInicio = marcasInicioFin.OrderBy(p => p.Fecha).FirstOrDefault().Fecha;
                    fechaFin = marcasInicioFin.OrderByDescending(p => p.Fecha).FirstOrDefault().Fecha;
                    // The person comes from the first mark in list order, not the earliest by
                    // date.
                    idPersonaRonda = marcasInicioFin.FirstOrDefault().IDPersona;

                }



                // The start step has Orden 0 and Tipo 5 and is dated at the earliest start/end
                // mark.
                RON_Paso pasoRondaInicio = new RON_Paso() { ID = 0, IDDescarga = iDescarga, Fecha = fechaInicio, Tipo = 5, IDPersona = idPersonaRonda, RON_Descarga = nuevaDescarga, Orden = 0 };
                dc.RON_Pasos.InsertOnSubmit(pasoRondaInicio);

                IDPersona = pasoRondaInicio.IDPersona;

                try { dc.SubmitChanges(); } catch (Exception err) { }

                // Insertamos los pasos de la ronda 

                int numOrden = 1;
                // Marks with an incident or a tag, oldest first; each becomes one step, with Orden
                // counted from 1.
                List<RON_DescargaNFC> listaPasos =
                    dc.RON_DescargaNFCs.Where(p => p.GUID == guid && (p.IdIncidencia != null || p.IdRecursoTag != null)).OrderBy(x => x.Fecha).ToList();
                foreach (RON_DescargaNFC reg in listaPasos)
                {
                    string codigoRecurso = string.Empty;
                    if (reg.IdRecursoTag != null)
                    {
                        // An empty code is stored when the tag's resource has no code row.
                        codigoRecurso =
                         dc.VREC_CodigoRecursos.Where(x => x.IDRecurso == reg.IdRecursoTag).FirstOrDefault()?.Codigo ?? string.Empty;
                    }
                    // Tipo is 2 for a mark without an incident and 3 otherwise; an empty
                    // Observaciones is stored as null.
                    RON_Paso nuevoPaso = new RON_Paso()
                    {
                        ID = 0,
                        IDDescarga = iDescarga,
                        Fecha = reg.Fecha,
                        Tipo = ((reg.IdIncidencia == null) ? (byte)2 : (byte)3),

                        IDRecurso = reg.IdRecursoTag,
                        CodigoRFID = codigoRecurso,
                        IDIncidencia = reg.IdIncidencia,
                        Observaciones = (string.IsNullOrEmpty(reg.Observaciones)) ? null : reg.Observaciones,
                        IDPersona = reg.IDPersona,
                        RON_Descarga = nuevaDescarga,
                        Orden = numOrden
                    };

                    dc.RON_Pasos.InsertOnSubmit(nuevoPaso);
                    try
                    {
                        dc.SubmitChanges();
                        numOrden++;
                    }
                    catch (Exception err)
                    {
                        // Unlinking from the download and calling DeleteOnSubmit keeps the failed
                        // step out of later SubmitChanges calls, and because numOrden is not
                        // advanced, the next step reuses its Orden.
                        nuevoPaso.RON_Descarga = null;
                        dc.RON_Pasos.DeleteOnSubmit(nuevoPaso);
                    }
                }

                // Orden is one past the last saved step: with 3 steps saved, numOrden is 4.
                RON_Paso pasoRondaFin = new RON_Paso() { ID = 0, IDDescarga = iDescarga, Fecha = fechaFin, Tipo = 6, IDPersona = idPersonaRonda, RON_Descarga = nuevaDescarga, Orden = numOrden };
                dc.RON_Pasos.InsertOnSubmit(pasoRondaFin);
                try { dc.SubmitChanges(); } catch (Exception err) { }


                // Guardamos la ronda


                List<RON_Paso> pasosRonda = dc.RON_Pasos.Where(i => i.IDDescarga == iDescarga).ToList();

                // The Tipo 3 steps are counted as the round's incidents.
                int incidencias = pasosRonda.Where(i => i.Tipo == 3).Count();

                List<int> teorica = new List<int>();
                // Tipo 2 steps come from marks without an incident, which the filter above limits
                // to tagged marks, so IDRecurso has a value here.
                foreach (RON_Paso item in pasosRonda.Where(i => i.Tipo == 2)) // Lee
                    teorica.Add(item.IDRecurso.Value);

                // maxOrden is 0 when at most one tag was read, which makes PasoFinal use numOrden
                // instead of the step count.
                int maxOrden = (teorica.Count() > 0) ? teorica.Count() - 1 : 0;
                int maxPorcentaje = 0;
                RON_Plantilla mejorPlantilla = null;
                foreach (RON_Plantilla plantilla in dc.RON_Plantillas)
                {
                    int porcentaje = PorcentajeRonda(plantilla, teorica.ToArray());
                    // Only a strictly higher score replaces the current best, so ties keep the
                    // earlier template, and with every score at 0 no template is attached and
                    // Porcentaje stays unset.
                    if (porcentaje > maxPorcentaje)
                    {
                        maxPorcentaje = porcentaje;
                        mejorPlantilla = plantilla;
                    }
                }

                // Minutes is truncated: a round from 10:00:00 to 10:45:50 gives 45.
                RON_Ronda ronda = new RON_Ronda()
                {
                    ID = 0,
                    IDDescarga = iDescarga,
                    Manual = false,
                    PasoInicial = 0,
                    PasoFinal = (maxOrden == 0) ? numOrden : pasosRonda.Count - 1,
                    Minutos = (fechaInicio == DateTime.MinValue || fechaFin == DateTime.MinValue) ? (int?)null : (int)fechaFin.Subtract(fechaInicio).TotalMinutes,
                    Incidencias = incidencias
                };
                // Dates left at DateTime.MinValue are not assigned.
                if (fechaInicio != DateTime.MinValue)
                    ronda.FechaInicio = fechaInicio;
                if (fechaFin != DateTime.MinValue)
                    ronda.FechaFin = fechaFin;
                if (mejorPlantilla != null)
                {
                    ronda.Porcentaje = (byte)maxPorcentaje;
                    ronda.RON_Plantilla = mejorPlantilla;
                }
                ronda.RON_Descarga = nuevaDescarga;
                if (idPersonaRonda != null)
                {
                    ronda.PAC_Persona = dc.PAC_Personas.FirstOrDefault(x => x.ID == (int)idPersonaRonda);
                }

                dc.RON_Rondas.InsertOnSubmit(ronda);
                try { dc.SubmitChanges(); } catch (Exception err) { }

            }catch(Exception err)
            {
                // An early return leaves the GUID's marks in place.
                LogIncoming("Se ha producido un error procesando la ronda con GUID " + guid + ": " + err.Message);
                return IDPersona;

            }

            // eliminando backup

            List<RON_DescargaNFC> t = dc.RON_DescargaNFCs.Where(p => p.GUID == guid).ToList();
            // Each mark is deleted and submitted on its own, and a failing delete does not stop
            // the loop.
            foreach (var item in t)
            {
                dc.RON_DescargaNFCs.DeleteOnSubmit(item);
                try { dc.SubmitChanges(); } catch (Exception err) { }
            }


            LogIncoming("Fin de Ronda procesado");

            return IDPersona;
        }



        /// <summary>
        /// Scores the template's IDRecurso sequence as the original against the read sequence.
        /// </summary>
        static int PorcentajeRonda(RON_Plantilla teorica, int[] pasos)
        {
            return EditDistance(teorica.RON_MarcaPlantillas.Select(x => x.IDRecurso).ToArray(), pasos);
        }

        /// <summary>
        /// Edit distance with adjacent swaps, plus 1 for each template item missing from the read
        /// list, which is counted as a multiset, over max(m,n)+m. For template [1,2,3] and read
        /// [1,3,2]: distance 1 (the swap), no missing items, max 3+3=6, giving 1-1/6 and so 83. For
        /// template [1,2] and read [4]: distance 2, both items missing so dist is 4, max 4, giving
        /// 0.
        /// </summary>
        static int EditDistance<T>(T[] original, T[] modified) where T : struct
        {
            int m = original.Length;
            int n = modified.Length;
            int[,] matriz = new int[m + 1, n + 1];

            for (int i = 0; i <= m; i++)
                matriz[i, 0] = i;

            for (int j = 0; j <= n; j++)
                matriz[0, j] = j;

            for (int i = 1; i <= m; i++)
            {
                for (int j = 1; j <= n; j++)
                {
                    int inc = !modified[j - 1].Equals(original[i - 1]) ? 1 : 0;
                    int[] distancias = { matriz[i - 1, j] + 1, matriz[i, j - 1] + 1, matriz[i - 1, j - 1] + inc };
                    matriz[i, j] = distancias.Min();

                    // A transposition: the last two items appear swapped, and the cost is taken
                    // from two rows and columns back.
                    if (i > 1 && j > 1 && original[i - 1].Equals(modified[j - 2]) && original[i - 2].Equals(modified[j - 1]))
                        matriz[i, j] = Math.Min(matriz[i, j], matriz[i - 2, j - 2] + inc);
                }
            }

            float dist = matriz[m, n];
            int max = Math.Max(m, n);

            var editedModified = new List<T>(modified);
            // dist is never more than max(m,n)+m, so for non-empty input the result is between 0
            // and 100.
            max += m;
            foreach (var item in original)
            {
                if (!editedModified.Contains(item))
                    dist++;
                else
                    editedModified.Remove(item);
            }

            float perc = 1.0f - (dist / max);

            return (int)(100.0f * perc);
        }

        /// <summary>
        /// Uses the same start/end filter as ProcesarRondaFinalizada: marks with neither incident
        /// nor tag.
        /// </summary>
        public static List<RON_DescargaNFC> GetMarcasInicioFinRonda(BDDataContext dc, string guid)
        {
            return dc.RON_DescargaNFCs.Where(p => p.IdIncidencia == null && p.IdRecursoTag == null && p.GUID == guid).ToList();
        }


    }
}
