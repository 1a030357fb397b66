using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BD;
using PGNucleo;

namespace PAComun.ServicioMantenimientoBD
{
    /// <summary>
    /// Configuration of the database maintenance service (part 040): the daily hour and its steps. The configuration
    /// form takes the labels of each category ("Categoria_" + name) and field (name, name + "_D") from the service's
    /// RecursosGestorClase.
    /// </summary>
    public class Configuracion_Servicio_MantenimientoBD : PGConfiguracion
    {
        /// <summary>Hour and minute of the daily run (the date is not used).</summary>
        [Category("1HoraEjecucionDiaria")]
        public DateTime HoraEjecucion { get; set; } = new DateTime(2000, 1, 1, 3, 0, 0);

        [Category("2EliminacionDatosAvisos")]
        public EliminacionDatosAvisos EliminacionDatosAvisos { get; set; } = new EliminacionDatosAvisos();

        [Category("3EliminacionDatosAccesos")]
        public EliminacionDatosAccesos EliminacionDatosAccesos { get; set; } = new EliminacionDatosAccesos();

        public EliminacionDatosVisitas EliminacionDatosVisitas { get; set; } = new EliminacionDatosVisitas();

        public CopiasSeguridadBD CopiasSeguridadBD { get; set; } = new CopiasSeguridadBD();
    }

    public enum TipoUnidad
    {
        Dias,
        Semanas,
        Meses
    }

    /// <summary>
    /// A purge: when Activo, deletes the records older than MaxTiempo units of TipoUnidad, NRegistrosEliminados at
    /// a time, until none is left.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract class EliminacionDatos
    {
        public bool Activo { get; set; }

        public int MaxTiempo { get; set; } = 12;

        public TipoUnidad TipoUnidad { get; set; } = TipoUnidad.Meses;

        public int NRegistrosEliminados { get; set; } = 1000;

        public DateTime? UltimaEjecucion { get; set; }

        public void Ejecutar(BDDataContext bd)
        {
            if (!Activo)
                return;
            DateTime ahora = DateTime.Now;
            DateTime limite = TipoUnidad == TipoUnidad.Dias ? ahora.AddDays(-MaxTiempo)
                : TipoUnidad == TipoUnidad.Semanas ? ahora.AddDays(-7 * MaxTiempo) : ahora.AddMonths(-MaxTiempo);
            while (Eliminar(bd, limite, Math.Max(1, NRegistrosEliminados)) > 0)
            {
            }
            UltimaEjecucion = ahora;
        }

        /// <summary>Deletes up to n records older than limite; returns how many.</summary>
        protected abstract int Eliminar(BDDataContext bd, DateTime limite, int n);
    }

    /// <summary>Purge of the finished notices (the history; live notices stay).</summary>
    public class EliminacionDatosAvisos : EliminacionDatos
    {
        protected override int Eliminar(BDDataContext bd, DateTime limite, int n)
        {
            List<SBA_Aviso> avisos = bd.SBA_Avisos.Where(x => !x.Vivo && x.FechaCreacion < limite).Take(n).ToList();
            bd.SBA_Avisos.DeleteAllOnSubmit(avisos);
            bd.SubmitChanges();
            return avisos.Count;
        }
    }

    /// <summary>Purge of the recorded accesses.</summary>
    public class EliminacionDatosAccesos : EliminacionDatos
    {
        protected override int Eliminar(BDDataContext bd, DateTime limite, int n)
        {
            List<ACC_Acceso> accesos = bd.ACC_Accesos.Where(x => x.Fecha < limite).Take(n).ToList();
            bd.ACC_Accesos.DeleteAllOnSubmit(accesos);
            bd.SubmitChanges();
            return accesos.Count;
        }
    }

    /// <summary>Purge of the finished visits and their people.</summary>
    public class EliminacionDatosVisitas : EliminacionDatos
    {
        protected override int Eliminar(BDDataContext bd, DateTime limite, int n)
        {
            List<VIS_Visita> visitas = bd.VIS_Visitas.Where(x => x.FechaFin < limite).Take(n).ToList();
            List<int> ids = visitas.Select(x => x.ID).ToList();
            bd.VIS_VisitaPersonas.DeleteAllOnSubmit(bd.VIS_VisitaPersonas.Where(x => ids.Contains(x.IDVisita)));
            bd.VIS_Visitas.DeleteAllOnSubmit(visitas);
            bd.SubmitChanges();
            return visitas.Count;
        }
    }

    /// <summary>Backup of the database into Carpeta (relative to the program's folder), one file per run.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CopiasSeguridadBD
    {
        public bool Activo { get; set; }

        public string Carpeta { get; set; } = "CopiasSeguridad";

        public DateTime? UltimaEjecucion { get; set; }

        public void Ejecutar(BDDataContext bd)
        {
            if (!Activo)
                return;
            DateTime ahora = DateTime.Now;
            string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Carpeta);
            Directory.CreateDirectory(carpeta);
            string fichero = Path.Combine(carpeta, bd.Connection.Database + "_" + ahora.ToString("yyyyMMdd_HHmmss") + ".bak");
            bd.ExecuteCommand("BACKUP DATABASE [" + bd.Connection.Database + "] TO DISK = {0}", fichero);
            UltimaEjecucion = ahora;
        }
    }
}
