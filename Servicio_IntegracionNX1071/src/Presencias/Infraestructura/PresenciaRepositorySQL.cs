/*
 * Reads a worker's presence rows from SBA_Presencias and maps each one to a Presencia carrying its
 * terminal's IP and the name of its starting zone. Both Get overloads go through Leer, which
 * applies the terminal filter only when an ID is given. All queries, including the per-row
 * terminal and zone lookups, run inside one BDDataContext before it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.NewSistemaCodificaciones.Presencia;
using Servicio_IntegracionNX1071.Presencias.Dominio;
using Servicio_IntegracionNX1071.Shared.Loggers;

namespace Servicio_IntegracionNX1071.Presencias.Infraestructura
{
    /// <summary>A worker's presences (SBA_Presencias) still open or ended in the last maxMinutes, newest first.</summary>
    public class PresenciaRepositorySQL : IPresenciaRepository
    {
        private ILoggerEventos _LogEventos;

        public PresenciaRepositorySQL(ILoggerEventos logEventos)
        {
            _LogEventos = logEventos;
        }

        public List<Presencia> Get(int idTrabajador, int maxMinutes) { return Leer(idTrabajador, null, maxMinutes); }

        public List<Presencia> Get(int idTrabajador, int idTerminal, int maxMinutes) { return Leer(idTrabajador, idTerminal, maxMinutes); }

        private List<Presencia> Leer(int idTrabajador, int? idTerminal, int maxMinutes)
        {
            // With maxMinutes 30 at 10:00 the cut-off is 09:30: a presence ended at 09:45 or still
            // open is kept, and one ended at 09:20 is not.
            DateTime desde = DateTime.Now.AddMinutes(-maxMinutes);
            using (BDDataContext dc = new BDDataContext())
            {
                // A null idTerminal disables the terminal condition, so the first overload covers
                // every terminal.
                var filas = dc.SBA_Presencias.Where(x => x.IDPersonal == idTrabajador && (idTerminal == null || x.IDTerminal == idTerminal)
                    && (x.FechaFin == null || x.FechaFin >= desde)).OrderByDescending(x => x.FechaInicio).ToList();
                // The final ToList forces these lookups to run while dc is still open; each row
                // issues its own terminal and zone queries.
                return filas.Select(x =>
                {
                    REC_Recurso terminal = dc.REC_Recursos.FirstOrDefault(r => r.ID == x.IDTerminal);
                    // An unparseable UUIDInterno becomes Guid.Empty and a null IDTipoTerminal
                    // becomes 0, so neither case fails the mapping.
                    return new Presencia
                    {
                        InfoPresencia = new SAPresencia
                        {
                            ID = x.ID, UUIDInternoPresencia = Guid.TryParse(x.UUIDInterno, out Guid g) ? g : Guid.Empty,
                            IdTrabajador = idTrabajador, IdTerminal = x.IDTerminal, IDTipoTerminal = x.IDTipoTerminal ?? 0,
                            FechaInicio = x.FechaInicio, FechaFin = x.FechaFin, IdZonaInicio = x.IDZona
                        },
                        IPTerminal = terminal == null ? null : Tools.ExtensionTools.LeerIPDeConfigString(terminal.Configuracion, true),
                        zonaPresencia = dc.PLA_Zonas.Where(z => z.ID == x.IDZona).Select(z => z.Nombre).FirstOrDefault()
                    };
                }).ToList();
            }
        }
    }
}
