using PAComun;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_IntegracionMatrix
{
    /// <summary>
    /// Unordered list of sync items. Identifiers are not checked for duplicates when items are
    /// added.
    /// </summary>
    public class ListaObjetosHX
    {
        protected List<ObjetoHX> _Contenido;

        public ListaObjetosHX()
        {
            _Contenido = new List<ObjetoHX>();
        }

        // Para cada componente leido de SQL llamar a la funcion SET
        public void Set(ObjetoHX objeto)
        {
            _Contenido.Add(objeto);
        }

        public int GetNumElementos()
        {
            return _Contenido.Count();
        }

        public ObjetoHX GetByComponente(int indice)
        {
            // Only the upper bound is checked, so a negative index still throws.
            if (indice >= _Contenido.Count())
            {
                return null;
            }
     
            return _Contenido[indice];
        }

        /// <summary>
        /// Returns the first match when identifiers repeat, or null when none match.
        /// </summary>
        public ObjetoHX GetByIdentificador(int identificador)
        {
            foreach (ObjetoHX objeto in _Contenido)
            {
                if (objeto.Identificador == identificador)
                {
                    return objeto;
                }
            }

            return null;
        }

        // Marca todos los elementos como no tocados.
        // Para realizar un cambio de lista de objetos.
        public void MarcarNoProcesados()
        {
            foreach (ObjetoHX objeto in _Contenido)
            {
                objeto.Procesado = false;
            }
        }

        // Eliminamos todos los elementos no tocados
        // Despues de realizar el cambio de lista notificado.
        public void EliminarNoProcesados()
        {
            // Iterates over a copy, because removing from the list while enumerating it would
            // throw.
            foreach (ObjetoHX objeto in _Contenido.ToList())
            {
                if (!objeto.Procesado)
                {
                    _Contenido.Remove(objeto);
                }
            }

        }

        /// <summary>
        /// Removes every item with the same identifier, not only this instance.
        /// </summary>
        public void Eliminar(ObjetoHX objeto)
        {
            _Contenido.RemoveAll(x => x.Identificador == objeto.Identificador);
        }

        // Inicializamos la lista
        public void Inicializar()
        {
            _Contenido.Clear();
        }
    }


    public class ListaTarjeterosPerfilesHX : ListaObjetosHX
    {
        // Dado que la asociacion tarjetero/Perfil no tiene ID
        public ObjetoHX GetByIdentificador(int idTarjetero, int idPerfil)
        {
            foreach (ObjetoHX objeto in _Contenido)
            {
                // Any item of another type stops the search and returns null, even if a later item
                // would match.
                if (!(objeto is TarjeteroPerfilHX))
                {
                    return null;
                }

                TarjeteroPerfilHX rel = objeto as TarjeteroPerfilHX;

                if (rel._IdPerfil == idPerfil && rel._IdTarjetero == idTarjetero)
                {
                    return rel;
                }
            }

            return null;
        }

    }

}
