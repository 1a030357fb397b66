/*
 * Keeps the Galtevia API manager given at construction for sending data; EnviarTareaCyrero returns
 * false.
 */
using System.Threading.Tasks;
using BD;
using Servicio_Migracion;
using Servicio_MigracionGaltevia.Model.Webservice;

namespace Servicio_MigracionGaltevia.Model.Migradores.EnvioDeDatos
{
    public class SendManagerGaltevia 
    {
        private readonly GalteviaApiManager galteviaApiManager;

        public SendManagerGaltevia(GalteviaApiManager galteviaApiManager)
        {
            this.galteviaApiManager = galteviaApiManager;
        }

        public async Task<bool> EnviarTareaCyrero()
        {
            return false;
        }
    }
}
