/*
 * Loads live avisos from the database into two in-memory lists, alarms and tasks, which the
 * getters return as copies. RefreshAll empties both lists and then rebuilds them, so they hold
 * only the latest load. Search-type avisos become alarms and staff-task avisos become tasks, only
 * when their terminal is in the requested list, and each live trigger of such an aviso yields one
 * item.
 */
using BD;
using PAComun.SistemaAvisos;
using Servicio_IntegracionNX1071.Avisos.Dominio;
using Servicio_IntegracionNX1071.Avisos.Dominio.Enum;
using Servicio_IntegracionNX1071.Shared.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_IntegracionNX1071.Avisos.Infraestructura
{
    internal class AvisosRepositoryPersistenceSQL : IAvisosRepositoryPersistence
    {
        private ILoggerEventos _LogEventos;
        private List<Alarm> _RepoAlarmas = new List<Alarm>();
        private List<Task> _RepoTareas = new List<Task>();

        public AvisosRepositoryPersistenceSQL(ILoggerEventos logEventos)
        {
            _LogEventos = logEventos;
        }

        public List<Alarm> GetAlarmas()
        {
            return _RepoAlarmas.ToList();
        }

        public List<Task> GetAllTasks()
        {
            return _RepoTareas.ToList();
        }

        public void RefreshAll(List<int> idTerminales)
        {
            //Refrescar datos
            _RepoTareas.Clear();
            // Clearing happens before the database is opened, so if the read fails the lists end
            // up empty or partly filled.
            _RepoAlarmas.Clear();
            using (var ctx = new BDDataContext())
            {
                // Only avisos flagged Vivo are read, all loaded into memory before the loop.
                var avisosIds = ctx.SBA_Avisos.Where(x => x.Vivo).ToList();
                foreach (var avisoBD in avisosIds)
                {
                    var sa = SAAviso.DeBD(avisoBD, null);
                    int? idTerminal = null;
                    // The terminal comes from a different field per aviso type: IDTerminal for
                    // search avisos and IDTerminalDestinoTareas for staff tasks; any other type is
                    // skipped.
                    if (sa.IDTipoAviso == (int)SAEnumTipoAviso.SAABuscar)
                        idTerminal = sa.IDTerminal;
                    else if (sa.IDTipoAviso == (int)SAEnumTipoAviso.SAATareasPersonal)
                        idTerminal = sa.IDTerminalDestinoTareas;
                    else
                        continue;

                    if (idTerminal == null)
                        continue;

                    //Se ignoran los que estén en terminales que no controlemos
                    if (!idTerminales.Contains(idTerminal.Value))
                        continue;

                    // Only live triggers count; an aviso with none adds nothing.
                    var disparos = avisoBD.SBA_DisparoAvisos.Where(x => x.Vivo).ToList();

                    if (disparos.Count == 0)
                        continue;

                    foreach (var disparoBD in disparos)
                    {
                        if (sa.IDTipoAviso == (int)SAEnumTipoAviso.SAABuscar)
                        {
                            // Only the first pending action of a trigger is checked; the trigger
                            // is skipped if that action is missing or of another type.
                            var accion = disparoBD.SBA_AccionPendientes.FirstOrDefault();
                            if (accion == null)
                                continue;

                            if (accion.IDTipoAccion != (int)SAEnumTipoAccionAviso.SAADestinoPaciente) //El destino de la accion es el terminal de un cliente
                                continue;

                            var alarma = new Dominio.Alarm(disparoBD.ID, disparoBD.Fecha, sa, accion.ID);
                            _RepoAlarmas.Add(alarma);
                        }
                        else if (sa.IDTipoAviso == (int)SAEnumTipoAviso.SAATareasPersonal)
                        {
                            // Tasks take the aviso creation date, while alarms above take the
                            // trigger date.
                            var tarea = new Dominio.Task(disparoBD.ID, sa.FechaCreacion, sa);
                            _RepoTareas.Add(tarea);
                        }
                    }
                }
            }
        }
    }
}
