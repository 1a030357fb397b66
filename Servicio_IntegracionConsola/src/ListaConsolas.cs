/*
 * Keeps the known nurse consoles and looks them up by resource id, by IP, or by a list of ids. The
 * Procesado flags support a sweep: MarcarConsolasComoNoProcesadas clears them all, the caller sets
 * them as it handles each console, and ConsolasNoProcesadas then lists those left over.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_IntegracionConsola
{
    public class ListaConsolas : List<ConsolaEnfermera>
    {
        #region Properties
        /// <summary>
        /// Both properties return new lists, so the caller can add to or remove from this
        /// collection while looping over the result.
        /// </summary>
        public List<ConsolaEnfermera> ConsolasConectadas { get { return this.Where(x => x.Conectado).ToList(); } }
        public List<ConsolaEnfermera> ConsolasNoProcesadas { get { return this.Where(x => x.Procesado == false).ToList(); } }
        #endregion

        #region Métodos Públicos
        public ConsolaEnfermera BuscaConsolaPorID(int idRecurso)
        {
            return this.FirstOrDefault(x => x.IdRecurso == idRecurso);
        }

        public ConsolaEnfermera BuscaConsolaPorIP(string ip)
        {
            return this.FirstOrDefault(x => x.DireccionIP == ip);
        }

        /// <summary>
        /// Duplicates are checked by IdRecurso only. Two consoles with the same IP can both be
        /// added, and the IP lookups then find only the first.
        /// </summary>
        public bool NuevaConsola(ConsolaEnfermera consola, out string error)
        {
            error = "";

            if (this.FirstOrDefault(x => x.IdRecurso == consola.IdRecurso) != null)
            {
                error = "Esa consola ya está registrada";
                return false;
            }

            this.Add(consola);

            return true;
        }

        public void MarcarConsolasComoNoProcesadas()
        {
            foreach (ConsolaEnfermera consola in this)
            {
                consola.Procesado = false;
            }
        }

        public void SesionAbiertaEnConsola(string ip, int idTrabajador)
        {
            ConsolaEnfermera consola = BuscaConsolaPorIP(ip);

            if (consola != null)
            {
                consola.IdTrabajador = idTrabajador;
            }
        }

        public void SesionCerradaEnConsola(string ip)
        {
            ConsolaEnfermera consola = this.BuscaConsolaPorIP(ip);

            if (consola != null)
            {
                consola.IdTrabajador = 0;
            }
        }

        public List<ConsolaEnfermera> BuscarConsolasPorListaID(List<int> lista)
        {
            // A null or empty id list gives an empty result, not every console.
            if (lista == null || lista.Count == 0)
                return new List<ConsolaEnfermera>();

            return this.Where(x => lista.Contains(x.IdRecurso)).ToList();
        }
        #endregion
    }
}
