/*
 * Lets code running off the window's thread update FServicioIntegracionMovil. Each call is wrapped
 * in Control.Invoke, which runs it on the thread that owns the window and waits for it to finish.
 * Construction resets the window at once, so the grid is filled from the database before any other
 * notification arrives. Every other method passes its arguments unchanged to the window method of
 * the same name.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using BD;
using PAComun;
using PAComun.SistemaAvisos;
using PAComun.ConfiguracionRecursosXML;
using PGNucleo;

namespace Servicio_IntegracionMovil
{
    public class NotificadorInterfaz
    {
        /// <summary>
        /// Window that receives every call; it is set once, in the constructor.
        /// </summary>
        private FServicioIntegracionMovil _Ventana;

        public NotificadorInterfaz(FServicioIntegracionMovil ventana)
        {
            _Ventana = ventana;
            // Invoke needs the window's handle to exist, so the window must be created before this
            // object is.
            _Ventana.Invoke(
                new Action(
                    delegate
                    {
                        _Ventana.Reset();
                    }));
        }

        public void SetEvento(string texto)
        {
            // When no window is set, the call is dropped without any error.
            if (_Ventana != null)
            {
                // Invoke blocks the caller until the row is added, so events sent from several
                // threads are logged one at a time on the window's thread.
                _Ventana.Invoke(
                    new Action(
                        delegate
                        {
                            _Ventana.SetEvento(texto);
                        }));
            }
        }

        
        public void InsertarDispositivo(int ID)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(
                    new Action(
                        delegate
                        {
                            _Ventana.InsertarDispositivo(ID);
                        }));
            }
        }
        public void ActualizarEstadoDispositivo(int IDRecurso, string IDDispositivo, string token)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(
                    new Action(
                        delegate
                        {
                            _Ventana.ActualizarEstadoDispositivo(IDRecurso, IDDispositivo, token);
                        }));
            }
        }
        public void ActualizarLoginDipositivo(int IDRecurso, string login)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(
                   new Action(
                       delegate
                       {
                           _Ventana.ActualizarLoginDipositivo(IDRecurso, login);
                       }));
            }
        }
        public void EliminarDispositivo(int ID)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(
                    new Action(
                        delegate
                        {
                            _Ventana.EliminarDispositivo(ID);
                        }));
            }
        }
    }
}
