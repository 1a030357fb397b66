/*
 * Plain state record for one nurse console. It holds the console's resource id, its address, and
 * the worker logged in on it, which ListaConsolas sets to 0 on logout. It also holds flags for the
 * connection, for first contact, and for whether the current sweep has visited it.
 */
namespace Servicio_IntegracionConsola
{
    public class ConsolaEnfermera
    {
        #region Atributos
        int _IdRecurso;
        string _DireccionIP;
        int _IdTrabajador;
        bool _Procesado;    //... Si ha sido procesada en el bucle. Para comprobar que entradas sobran.
        bool _Conectado;

        public bool _PrimeraComunicacion;
        #endregion

        #region Propiedades
        public int IdRecurso { get { return _IdRecurso; } set { _IdRecurso = value; } }
        public string DireccionIP { get { return _DireccionIP; } set { _DireccionIP = value; } }
        public int IdTrabajador { get { return _IdTrabajador; } set { _IdTrabajador = value; } }
        public bool Procesado { get { return _Procesado; } set { _Procesado = value; } }
        public bool Conectado { get { return _Conectado; } set { _Conectado = value; } }
        public bool PrimeraComunicacion { get { return _PrimeraComunicacion; } set { _PrimeraComunicacion = value; } }
        #endregion

        #region Constructor
        public ConsolaEnfermera()
        {

        }
        #endregion
    }
}
