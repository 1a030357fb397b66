/*
 * Loads consoles from REC_Recursos, keeping only resources whose type is a value of
 * TipoConsolasPermitidas, and turns each into a Consola with its NX1071 configuration. GetAll logs
 * and drops resources whose configuration can't be read. Get throws ExceptionConsolaNotFound for a
 * missing ID or a type outside the allowed set.
 */
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Consolas.Dominio.Enum;
using Servicio_IntegracionNX1071.Consolas.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared.Loggers;

namespace Servicio_IntegracionNX1071.Consolas.Infraestructura
{
    /// <summary>Reads the consoles (resources of the allowed types) with their configuration from BD.</summary>
    public class ConsolasPersistenceSQL : IConsolasPersistence
    {
        private ILoggerEventos _LogEventos;

        public ConsolasPersistenceSQL(ILoggerEventos logEventos)
        {
            _LogEventos = logEventos;
        }

        public List<Consola> GetAll()
        {
            // The enum's values become the allowed IDTipoRecurso list that the query filters with
            // Contains.
            var tipos = System.Enum.GetValues(typeof(TipoConsolasPermitidas)).Cast<int>().ToList();
            using (BDDataContext dc = new BDDataContext())
                return dc.REC_Recursos.Where(x => tipos.Contains(x.IDTipoRecurso)).ToList().Select(Convertir).Where(x => x != null).ToList();
        }

        public Consola Get(int idConsola)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso r = dc.REC_Recursos.FirstOrDefault(x => x.ID == idConsola);
                if (r == null || !System.Enum.IsDefined(typeof(TipoConsolasPermitidas), r.IDTipoRecurso))
                    throw new ExceptionConsolaNotFound(idConsola.ToString());
                // Can return null instead of throwing when the configuration fails to read,
                // because Convertir catches the error.
                return Convertir(r);
            }
        }

        private Consola Convertir(REC_Recurso r)
        {
            try
            {
                // A configuration of another type becomes null through as, which the Consola
                // constructor replaces with an empty NX1071. Only an exception while reading is
                // logged, and then the result is null.
                return new Consola(r.ID, r.IDTipoRecurso, r.Nombre, r.PLA_Zona?.Nombre, r.LeerConfiguracion() as NX1071);
            }
            catch (System.Exception ex)
            {
                _LogEventos.MensajeExcepcion("", "", "Error leyendo la configuración de la consola " + r.Nombre, "0x000901", ex);
                return null;
            }
        }
    }
}
