/*
 * Reads coding reasons from the SBA_TipoMotivoAccions table and turns each active row into a
 * MotivoCodificacion. Each public call opens and disposes its own BDDataContext, and both public
 * calls share the private Get, which rejects inactive rows by throwing ExceptionMotivoInactive.
 * Get(int) passes that exception and the not-found exception on to its caller, while GetAll drops
 * inactive rows and logs any other failure.
 */
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using Servicio_IntegracionNX1071.MotivosCodificacion.Dominio;
using Servicio_IntegracionNX1071.MotivosCodificacion.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared.Loggers;

namespace Servicio_IntegracionNX1071.MotivosCodificacion.Infraestructura
{
    public class MotivosPersistenceSQL : IMotivosPersistence
    {
        private ILoggerEventos _LogEventos;
        public MotivosPersistenceSQL(ILoggerEventos logEventos)
        {
            _LogEventos = logEventos;
        }
        public MotivoCodificacion Get(int idMotivo)
        {
            using (BDDataContext dc = new BDDataContext())
            {                                
                var motivoPA = dc.SBA_TipoMotivoAccions.FirstOrDefault(x => x.ID == idMotivo);
                if (motivoPA == null)
                    throw new ExceptionMotivoNotFound(idMotivo);
                return Get(motivoPA,dc);
            }
        }

        public List<MotivoCodificacion> GetAll()
        {
            var res = new List<MotivoCodificacion>();
            using (BDDataContext dc = new BDDataContext())
            {
                // A failing row is skipped, so the returned list holds only the rows that
                // converted and may be empty.
                foreach (var motivoPA in dc.SBA_TipoMotivoAccions)
                {
                    try
                    {
                        var m = Get(motivoPA, dc);
                        res.Add(m);
                    }
                    catch (ExceptionMotivoInactive)
                    { }
                    catch (System.Exception ex)
                    {
                        // No console is involved here, so the IP and MAC fields of the log entry
                        // are left empty.
                        _LogEventos.MensajeExcepcion("", "", string.Format("Error leyendo de BD el motivo de codificación con ID {0}", motivoPA.ID), "0x0006B1",ex);
                    }
                }
                return res;
            }
        }

        private MotivoCodificacion Get(SBA_TipoMotivoAccion motivoBD, BDDataContext dc)
        {
            // Activo is nullable, and GetValueOrDefault turns null into false, so a row with no
            // value counts as inactive.
            if (!motivoBD.Activo.GetValueOrDefault())
                throw new ExceptionMotivoInactive(motivoBD.ID);
            var motivo = new MotivoCodificacion(SAMotivoCodificacion.DeBD(motivoBD, null,true));
            return motivo;
        }

    }
}
