using System.Threading.Tasks;

namespace SyteRen
{
    /// <summary>
    /// Interface compartido para objetos que son postables
    /// </summary>
    public interface IPosteable
    {
        /// <summary>
        /// Envía un objeto en formato JSON
        /// </summary>
        /// <typeparam name="I">Tipo de objeto que se enviará</typeparam>
        /// <typeparam name="O">Tipo de la respuesta</typeparam>
        /// <param name="resource">Dirección donde se enviará la información</param>
        /// <param name="data">Objeto cuya información se enviará</param>
        /// <returns>Respuesta tipada</returns>
        Task<O> PostAsync<I,O>(string resource, I data);
    }
}
