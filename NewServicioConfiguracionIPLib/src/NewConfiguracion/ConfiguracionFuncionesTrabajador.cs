/*
 * Keeps in memory the configured worker functions, one list for the database and one for the
 * hardware. The database list is built from the worker/PIN view, ordered by ID, with one entry per
 * row holding the ID, full name and PIN, plus an empty card list and zero permissions.
 */
using System.Collections.Generic;
using System.Linq;
using NewServicioConfiguracionIPLib.ObjetosConfiguracion;
using BD;

namespace NewServicioConfiguracionIPLib.NewConfiguracion
{
    class ConfiguracionFuncionesTrabajador
    {
        List<FuncionTrabajadorConfigurada> _FuncionesTrabajadoresBD;
        List<FuncionTrabajadorConfigurada> _FuncionesTrabajadoresHW;

        private List<FuncionTrabajadorConfigurada> GetTrabajadoresConPINEnMemoria()
        {
            List<FuncionTrabajadorConfigurada> trabajadoresBD = new List<FuncionTrabajadorConfigurada>();
            // Each row is copied into a new object inside the using block, so the query is fully
            // read before the context is disposed.
            using (BDDataContext bd = new BDDataContext())
            {
                foreach (var item in bd.VTRA_Trabajador_PINs.OrderBy(x => x.ID))
                {
                    var trabajador = new FuncionTrabajadorConfigurada();
                    trabajadoresBD.Add(trabajador);
                    trabajador.IdTrabajador = item.ID;
                    trabajador.NombreCompleto = item.NombreCompleto;
                    trabajador.PIN = item.PIN;
                    trabajador.Tarjetas = new List<Tarjeta>();
                    trabajador.Permisos = 0;
                }
            }
            return trabajadoresBD;
        }

        public void CargarEnMemoriaFuncionesTrabajadoresBD()
        {
            // Replaces the whole list on each call; an empty view gives an empty list, while
            // before the first call the field is null.
            _FuncionesTrabajadoresBD = GetTrabajadoresConPINEnMemoria();
        }

        public void CargarEnMemoriaFuncionesTrabajadoresHW(string direccionIP)
        {
        }
    }
}
