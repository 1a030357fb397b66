/*
 * In-memory cache of agenda entries filled from IAgendaPersistence, with each access done under a
 * lock on the list. RefreshAll reads from storage before taking the lock, then replaces the list
 * with a copy of the result. GetAll hands out a new list, while Get returns the cached entry
 * object itself.
 */
using Servicio_IntegracionNX1071.AgendaTelefonica.Dominio;
using Servicio_IntegracionNX1071.AgendaTelefonica.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.AgendaTelefonica.Infraestructura
{
    public class AgendaRepository : IAgendaRepository
    {
        private IAgendaPersistence _RepoPersistence;
        private ILoggerEventos _LogEventos;

        private List<TelefonoAgenda> _Repositorio = new List<TelefonoAgenda>();

        public AgendaRepository(IAgendaPersistence repoPersistence, ILoggerEventos logEventos)
        {
            this._RepoPersistence = repoPersistence;
            this._LogEventos = logEventos;
        }

        public TelefonoAgenda Get(string telefono)
        {
            lock (_Repositorio)
            {
                // Matching is an exact string compare and the first match wins when a number
                // repeats; an empty cache or no match throws ExceptionTelefonoNotFound instead of
                // returning null.
                var res = _Repositorio.FirstOrDefault(x => x.Telefono == telefono);
                if (res == null)
                    throw new ExceptionTelefonoNotFound(telefono);
                return res;
            }
        }

        public List<TelefonoAgenda> GetAll()
        {
            lock (_Repositorio)
            {
                return _Repositorio.ToList();
            }
        }

        public UseCaseResult RefreshAll()
        {
            // If storage throws here, the exception propagates and the previous list stays in
            // place; otherwise the result is always REFRESH_ALL_OK.
            var nuevaAgenda = _RepoPersistence.GetAll();
            lock (_Repositorio)
            {
                _Repositorio = nuevaAgenda.ToList();
            }
            return new UseCaseResult((int)Aplicacion.Enum.UseCaseAgendaResult.REFRESH_ALL_OK);
        }
    }
}
