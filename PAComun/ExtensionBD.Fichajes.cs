/*
 * Builds the engine's input lists for one worker from the BD tables: real punches, scheduled
 * punches grouped by schedule, manual assignments between the two, and special days. All four
 * readers use the same half-open window of whole days. Incidence and hour types are rebuilt for
 * every row by CrearTipoIncidencia and CrearTipoHora, so two punches of the same type get separate
 * objects. It also reads a PREA notification rule's XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAComun.Clases;
using BD;
using PGNucleo;
using ProcesadorFichajesLib;

namespace PAComun
{
    /// <summary>
    /// The lists that the punch engine (ProcesadorFichajesLib) works on, read for one worker over whole days from
    /// desde to hasta; each item keeps its row in Parametro.
    /// </summary>
    public static partial class ExtensionBD
    {
        /// <summary>
        /// A rule with no XML gives an empty ConfiguracionAccionesNotificacion rather than null, so
        /// callers can read its actions without a null check. The REC_ReglaNotificacion overload
        /// returns null in that case.
        /// </summary>
        public static ConfiguracionAccionesNotificacion LeerConfiguracion(this PREA_ReglaNotificacion regla)
        {
            if (string.IsNullOrEmpty(regla.Configuracion))
                return new ConfiguracionAccionesNotificacion();
            return (ConfiguracionAccionesNotificacion)PGObjetoSerializableXML.Deserializar(typeof(ConfiguracionAccionesNotificacion), regla.Configuracion);
        }

        public static List<FichajeReal> GetListaFichajesReales(this BDDataContext dc, TRA_Trabajador trabajador, DateTime desde, DateTime hasta)
        {
            // Example: desde at 14:00 of day D and hasta at 09:00 of day D+2 read every row from
            // 00:00 of D up to just before 00:00 of D+3. A row stamped exactly at 00:00 of D+3 is
            // left out.
            DateTime inicio = desde.Date, fin = hasta.Date.AddDays(1);
            List<FichajeReal> lista = new List<FichajeReal>();
            // The query sorts by Fecha, so the list reaches the engine in time order.
            foreach (PREA_Fichaje fichajeBD in dc.PREA_Fichajes.Where(x => x.IDTrabajador == trabajador.IDPersona && x.Fecha >= inicio && x.Fecha < fin).OrderBy(x => x.Fecha).ToList())
            {
                FichajeReal fichaje = new FichajeReal();
                fichaje.Identificador = fichajeBD.ID;
                fichaje.Fecha = fichajeBD.Fecha;
                fichaje.TipoIncidencia = CrearTipoIncidencia(fichajeBD.PREA_TipoIncidencia);
                fichaje.EsManual = fichajeBD.EsFichajeManual;
                // Deshabilitado is compared with true, so a null in the row counts as enabled.
                fichaje.Deshabilitado = fichajeBD.Deshabilitado == true;
                fichaje.Parametro = fichajeBD;
                lista.Add(fichaje);
            }
            return lista;
        }

        /// <summary>The worker's scheduled punches, one list per schedule (IDFichajesTeoricos).</summary>
        public static List<FichajesTeoricos> GetListaFichajesTeoricos(this BDDataContext dc, TRA_Trabajador trabajador, DateTime desde, DateTime hasta)
        {
            DateTime inicio = desde.Date, fin = hasta.Date.AddDays(1);
            List<FichajesTeoricos> conjunto = new List<FichajesTeoricos>();
            // Rows are filtered on their stored Fecha but sorted in memory, after ToList, by Fecha
            // plus Minutos. A row of day D with Minutos 1500 is kept, and it is sorted and stamped
            // at 01:00 of D+1.
            foreach (PREA_FichajeTeorico fichajeBD in dc.PREA_FichajeTeoricos.Where(x => x.IDTrabajador == trabajador.IDPersona && x.Fecha >= inicio && x.Fecha < fin).ToList().OrderBy(x => x.Fecha.AddMinutes(x.Minutos)))
            {
                FichajeTeorico fichaje = new FichajeTeorico();
                fichaje.Identificador = fichajeBD.ID;
                fichaje.Fecha = fichajeBD.Fecha.AddMinutes(fichajeBD.Minutos);
                // FechaReferencia keeps the stored day even when Minutos moves Fecha into a later
                // day, as in the 1500-minute example.
                fichaje.FechaReferencia = fichajeBD.Fecha.Date;
                fichaje.TipoIncidencia = CrearTipoIncidencia(fichajeBD.PREA_TipoIncidencia);
                // The engine reads a period's hour type from its scheduled start (else from its incidence type).
                fichaje.TipoHora = fichajeBD.PREA_TipoHora?.CrearTipoHora();
                fichaje.IdFichajesTeoricos = fichajeBD.IDFichajesTeoricos;
                fichaje.Parametro = fichajeBD;
                // Groups are found by a linear search and created in the order their first punch
                // appears. Because rows arrive sorted, both the groups and each group's Lista come
                // out in time order.
                FichajesTeoricos lista = conjunto.FirstOrDefault(x => x.Identificador == fichajeBD.IDFichajesTeoricos);
                if (lista == null)
                {
                    lista = new FichajesTeoricos();
                    lista.Identificador = fichajeBD.IDFichajesTeoricos;
                    conjunto.Add(lista);
                }
                lista.Lista.Add(fichaje);
            }
            return conjunto;
        }

        /// <summary>The hand-made assignments of the worker's real punches in those days.</summary>
        public static List<RelacionFichajes> GetListaRelacionesFichajes(this BDDataContext dc, TRA_Trabajador trabajador, DateTime desde, DateTime hasta)
        {
            DateTime inicio = desde.Date, fin = hasta.Date.AddDays(1);
            // The join keeps only relations whose real punch belongs to this worker and falls in
            // the window. The scheduled side is not checked, and the result has no set order.
            var relaciones = from r in dc.PREA_RelacionFichajes
                             join f in dc.PREA_Fichajes on r.IDFichajeReal equals f.ID
                             where f.IDTrabajador == trabajador.IDPersona && f.Fecha >= inicio && f.Fecha < fin
                             select r;
            List<RelacionFichajes> lista = new List<RelacionFichajes>();
            foreach (PREA_RelacionFichajes relacionBD in relaciones.ToList())
            {
                RelacionFichajes relacion = new RelacionFichajes();
                relacion.Identificador = relacionBD.ID;
                relacion.IdFichajeReal = relacionBD.IDFichajeReal;
                relacion.IdFichajeTeorico = relacionBD.IDFichajeTeorico;
                relacion.Parametro = relacionBD;
                lista.Add(relacion);
            }
            return lista;
        }

        public static List<DiaEspecial> GetListaDiasEspeciales(this BDDataContext dc, TRA_Trabajador trabajador, DateTime desde, DateTime hasta)
        {
            DateTime inicio = desde.Date, fin = hasta.Date.AddDays(1);
            List<DiaEspecial> lista = new List<DiaEspecial>();
            foreach (PREA_DiaEspecial diaBD in dc.PREA_DiaEspecials.Where(x => x.IDTrabajador == trabajador.IDPersona && x.Fecha >= inicio && x.Fecha < fin).ToList())
            {
                DiaEspecial dia = new DiaEspecial();
                // The date is truncated to the day, so any time stored on the row is dropped.
                dia.Fecha = diaBD.Fecha.Date;
                dia.Flexible = diaBD.Flexible;
                // Each special day runs its own lookup of the hour type. An IDTipoHora with no
                // matching row leaves TipoHora null.
                dia.TipoHora = dc.PREA_TipoHoras.FirstOrDefault(x => x.ID == diaBD.IDTipoHora)?.CrearTipoHora();
                lista.Add(dia);
            }
            return lista;
        }

        /// <summary>The engine's incidence type for the row (null for none): its action and its hour type.</summary>
        private static TipoIncidencia CrearTipoIncidencia(PREA_TipoIncidencia tipoBD)
        {
            if (tipoBD == null)
                return null;
            TipoIncidencia tipo = new TipoIncidencia();
            tipo.Identificador = tipoBD.ID;
            tipo.Nombre = tipoBD.Descripcion;
            // IDTipoAccion is cast straight to the enum, so a number with no named member passes
            // through unchanged.
            tipo.Accion = (TipoIncidencia.TipoAccion)tipoBD.IDTipoAccion;
            tipo.TipoHora = tipoBD.PREA_TipoHora?.CrearTipoHora();
            tipo.Parametro = tipoBD;
            return tipo;
        }
    }
}
