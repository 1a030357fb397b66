/*
 * Keeps an in-memory cache of active coding reasons loaded through IMotivosPersistence. Get and
 * GetAll only read the cache and never query persistence, so the cache stays empty until
 * RefreshAll or Refresh fills it. Every access to _ListaMotivos holds a lock on that list, and
 * persistence is queried before the lock is taken.
 */
using System.Collections.Generic;
using System.Linq;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using Servicio_IntegracionNX1071.MotivosCodificacion.Dominio;
using Servicio_IntegracionNX1071.MotivosCodificacion.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;

namespace Servicio_IntegracionNX1071.MotivosCodificacion.Infraestructura
{
    public class MotivosRepository : IMotivosRepository
    {
        /// <summary>
        /// This list is also the lock object, so the reference must never be replaced; refreshes
        /// change its contents in place.
        /// </summary>
        private List<MotivoCodificacion> _ListaMotivos = new List<MotivoCodificacion>();
        private IMotivosPersistence _RepoPersistence;
        private ILoggerEventos _LogEventos;
        public MotivosRepository(IMotivosPersistence repoPersistence, ILoggerEventos logEventos)
        {
            _RepoPersistence = repoPersistence;
            _LogEventos = logEventos;
        }
        public MotivoCodificacion Get(int idMotivo)
        {
            MotivoCodificacion m = null;
            lock (_ListaMotivos)
            {
                // Only the search runs under the lock; the not-found exception is thrown after the
                // lock is released.
                m = _ListaMotivos.FirstOrDefault(x => x.ID == idMotivo);
            }
            if (m == null)
                throw new ExceptionMotivoNotFound(idMotivo);
            return m;
        }

        public List<MotivoCodificacion> GetAll()
        {
            lock (_ListaMotivos)
            {
                
                // A copy is returned so callers can enumerate it while refreshes change the cache.
                return _ListaMotivos.ToList();  
            }            
        }

        public UseCaseResult Refresh(int idMotivo)
        {
            UseCaseResult res = new UseCaseResult();
            try
            {
                // Querying persistence before the lock lets readers keep seeing the old entry
                // during the database read.
                var nuevoMotivo = _RepoPersistence.Get(idMotivo);
                lock (_ListaMotivos)
                {
                    // The old entry is removed before the new one is added, so a single Refresh
                    // never leaves two entries for the same ID.
                    var motivoCache = _ListaMotivos.FirstOrDefault(x => x.ID == idMotivo);
                    if (motivoCache != null)
                        _ListaMotivos.Remove(motivoCache);
                    if (nuevoMotivo != null)
                        _ListaMotivos.Add(nuevoMotivo);
                }
                res.SetResult(UseCaseResult.ResultadoUsoCasos.OK);
                
            }
            catch (System.Exception)
            {
                // Any failure, including a not-found or inactive reason from persistence, arrives
                // here before the lock is taken, so the cache is left as it was.
                res.SetResult(UseCaseResult.ResultadoUsoCasos.EXCEPCION);                
            }
            return res;
        }

        public UseCaseResult RefreshAll()
        {
            var listaLeida = _RepoPersistence.GetAll();
            lock (_ListaMotivos)
            {
                // The whole list is replaced in place; an exception from GetAll propagates
                // and keeps the old cache.
                var nuevaLista = listaLeida.ToList();
                _ListaMotivos.Clear();
                _ListaMotivos.AddRange(nuevaLista);
            }
            var res = new UseCaseResult();
            res.SetResult(UseCaseResult.ResultadoUsoCasos.OK);
            return res;
        }
    }
}
