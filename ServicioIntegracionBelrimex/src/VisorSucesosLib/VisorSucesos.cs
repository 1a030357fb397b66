/*
 * Routes typed log messages from anywhere in the service to the grid in
 * FServicioIntegracionBelrimex through one shared lazy instance. The four public setters each fix
 * a TipoMensaje and call Set. Set marshals the call onto the window's UI thread and discards it
 * while VentanaVisorSucesos is null.
 */
using System;
using System.Windows.Forms;

namespace ServicioIntegracionBelrimex.VisorSucesosLib
{
    public class VisorSucesos
    {
        // Implementacion del Singleton
        private static VisorSucesos _Instancia = null;
        private VisorSucesos() { }

        public static VisorSucesos Instancia
        {
            get
            {
                // The instance is created on first access and reused afterwards.
                if (_Instancia == null) _Instancia = new VisorSucesos();
                return _Instancia;
            }
        }
        /// <summary>
        /// Assigned by the service's OnIniciar; until then every message is dropped.
        /// </summary>
        public FServicioIntegracionBelrimex VentanaVisorSucesos;

        public enum TipoMensaje
        {
            Informacion,
            Atencion,
            Error,
            /// <summary>
            /// No case in SetMensaje handles Debug, so it gets the default row colors.
            /// </summary>
            Debug
        }
        private void Set(UInt32 idEntradaVisorSucesos, TipoMensaje tipo, string texto, DateTime fecha)
        {
            if (VentanaVisorSucesos != null)
            {
                // Invoke blocks the caller until SetMensaje has finished on the thread that owns
                // the grid, which is why background threads can log safely.
                VentanaVisorSucesos.Invoke((Action)(() =>
                {
                    VentanaVisorSucesos.SetMensaje(idEntradaVisorSucesos, tipo, texto, fecha);
                }));
            }
        }

        public void SetInformacion(UInt32 idEntradaVisorSucesos, string texto, DateTime fecha)
        {
            Set(idEntradaVisorSucesos, TipoMensaje.Informacion, texto, fecha);
        }
        public void SetAtencion(UInt32 idEntradaVisorSucesos, string texto, DateTime fecha)
        {
            Set(idEntradaVisorSucesos, TipoMensaje.Atencion, texto, fecha);
        }
        public void SetError(UInt32 idEntradaVisorSucesos, string texto, DateTime fecha)
        {
            Set(idEntradaVisorSucesos, TipoMensaje.Error, texto, fecha);
        }
        public void SetDebug(UInt32 idEntradaVisorSucesos, string texto, DateTime fecha)
        {
            Set(idEntradaVisorSucesos, TipoMensaje.Debug, texto, fecha);
        }
    }
}
