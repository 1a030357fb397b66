using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia;
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Tareas;

namespace Servicio_MigracionGaltevia.Tools
{
    /// <summary>
    /// The passport document type, and the schedules of treatments and tasks from Galtevia's cadence (cad_tipo every
    /// cad_num days, weeks, months or years; weekly ones on the days of cad_dias, Monday first). The platform's
    /// periodic schedule repeats at a fixed interval: a month counts 30 days, a year 365.
    /// </summary>
    public static class GalteviaTools
    {
        /// <summary>ID of the document type "Pasaporte", created when missing.</summary>
        public static int? BuscarTipoDocumentoPasaporte(BDDataContext dc)
        {
            const string pasaporte = "Pasaporte";
            PAC_TipoDocumento tipo = dc.PAC_TipoDocumentos.FirstOrDefault(td => td.Texto.ToLower() == pasaporte.ToLower());
            if (tipo == null)
            {
                tipo = new PAC_TipoDocumento { Texto = pasaporte, Modificable = true, Eliminable = true };
                dc.PAC_TipoDocumentos.InsertOnSubmit(tipo);
                dc.SubmitChanges();
            }
            return tipo.ID;
        }

        /// <summary>One schedule per dose slot (pos4 … pos24, at that hour) with a dose, and per weekday of weekly ones.</summary>
        public static List<(int posid, string info, SAProgramacionAviso_Periodico programacionPeriodica)> ProcessPeriodicityTreatments(TratamientoGaltevia tratamiento)
        {
            var lista = new List<(int, string, SAProgramacionAviso_Periodico)>();
            int[] dosis = { tratamiento.Pos4, tratamiento.Pos8, tratamiento.Pos12, tratamiento.Pos16, tratamiento.Pos20, tratamiento.Pos24 };
            for (int i = 0; i < dosis.Length; i++)
            {
                if (dosis[i] <= 0)
                    continue;
                int posid = 4 * (i + 1);
                DateTime inicio = (tratamiento.FechaInicio ?? DateTime.Today).Date.AddHours(posid % 24);
                foreach (SAProgramacionAviso_Periodico p in Programaciones(tratamiento.CadTipo, tratamiento.CadNum, tratamiento.CadDias, inicio, tratamiento.FechaFin))
                    lista.Add((posid, $"{dosis[i]} a las {posid % 24:00}:00", p));
            }
            return lista;
        }

        /// <summary>The schedules of a user's task in a slot starting at inicio's time of day.</summary>
        public static List<SAProgramacionAviso_Periodico> ProcessPeriodicityTasks(TareaAsignadaGaltevia tarea, DateTime? inicio)
        {
            DateTime primera = (tarea.FechaInicio ?? DateTime.Today).Date + (inicio?.TimeOfDay ?? TimeSpan.Zero);
            return Programaciones(tarea.CadTipo, tarea.CadNum, tarea.CadDias, primera, tarea.FechaFin);
        }

        private static List<SAProgramacionAviso_Periodico> Programaciones(TipoCadenciaGaltevia tipo, int cada, BitArray dias, DateTime inicio, DateTime? fin)
        {
            int n = Math.Max(1, cada);
            int diasIntervalo = tipo == TipoCadenciaGaltevia.Semanal ? 7 * n : tipo == TipoCadenciaGaltevia.Mensual ? 30 * n : tipo == TipoCadenciaGaltevia.Anual ? 365 * n : n;
            List<DateTime> primeras = new List<DateTime>();
            if (tipo == TipoCadenciaGaltevia.Semanal && dias != null)
            {
                for (int d = 0; d < Math.Min(7, dias.Length); d++)
                {
                    if (!dias[d])
                        continue;
                    DateTime f = inicio;
                    while ((int)f.DayOfWeek != (d + 1) % 7)
                        f = f.AddDays(1);
                    primeras.Add(f);
                }
            }
            else
                primeras.Add(inicio);
            return primeras.Select(f => new SAProgramacionAviso_Periodico { FechaInicio = f, FechaFin = fin, IntervaloMinutos = diasIntervalo * 1440 }).ToList();
        }
    }
}
