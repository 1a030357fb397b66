using System.Collections.Generic;
using System.Threading.Tasks;

namespace SyteRen
{
    /// <summary>
    /// Interface compartido para objetos que son geteables
    /// </summary>
    public interface IGeteable
    {
        /// <summary>
        /// Conecta al servidor en busca de los datos JSON deseados
        /// </summary>
        /// <param name="resource">Dirección donde encontrar la información</param>
        /// <returns></returns>
        Task<IEnumerable<T>> GetAsync<T>(string resource);
    }
}
