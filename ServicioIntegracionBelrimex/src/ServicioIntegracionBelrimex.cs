/*
 * Plugs the integration into the host's PGServicio framework. It exposes the id, name,
 * description, image, window type and configuration type that the host reads. It receives no host
 * events: the event-class list is empty and OnProcesarEvento does nothing. OnIniciar builds a
 * Controlador, attaches the event viewer singleton to the service window, and reads the IP address
 * and UDP port from the configuration. If the configuration is null, it falls back to defaults and
 * writes errors to both the viewer and PGLog. It then starts the controller, and OnFinalizar stops
 * it and drops the reference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PGNucleo;
using PAComun;
using ServicioIntegracionBelrimex.VisorSucesosLib;

using ServicioIntegracionBelrimex.Nucleo;

namespace ServicioIntegracionBelrimex
{
    public class ServicioIntegracionBelrimex : PGServicio
    {
        #region Propiedades
        public override int IDServicio
        {
            // A fixed numeric id, distinct from the id 3 listed in ServiciosCompañerosDeLicencia.
            get { return 51; }
        }
        public override string Nombre
        {
            get { return "Servicio de integración con Belrimex"; }
        }
        public override string Descripcion
        {
            get { return "Permite gestionar alarmas generdas desde Belrimex "; }
        }
        public override Image Imagen
        {
            get { return PAComun.Properties.Resources.Servicio_IntegracionBelrimex; }
        }
        public override List<Type> ClasesEventoRecepcion
        {
            get
            {
                // A new empty list is returned on every read, so no event classes are subscribed.
                List<Type> r = new List<Type>();

                return r;
            }
        }
        public override bool RequiereLicencia
        {
            get { return false; }
        }
        protected override Type ClaseVentana
        {
            get { return typeof(FServicioIntegracionBelrimex); }
        }
        protected override Type ClaseConfiguracion
        {
            get { return typeof(ConfigServicioIntegracionBelrimex); }
        }
        public override List<int> ServiciosCompañerosDeLicencia
        {
            get => new List<int>() { 3 };
        }

        public ConfigServicioIntegracionBelrimex MiConfiguracion
        {
            // A null base configuration stays null after the cast, which OnIniciar checks; a
            // configuration of another type throws InvalidCastException.
            get { return (ConfigServicioIntegracionBelrimex)Configuracion; }
        }
        #endregion

        private Controlador _Controlador = null;

        protected override void OnIniciar()
        {
            _Controlador = new Nucleo.Controlador(Servidor, this);

            // Must be set before the SetError calls below, because VisorSucesos.Set drops messages
            // while no window is attached.
            VisorSucesos.Instancia.VentanaVisorSucesos = (FServicioIntegracionBelrimex)Ventana;

            string direccionIP = null;
            // These defaults are kept only when the configuration is null.
            int puertoUDP = 6345;
            if(MiConfiguracion != null)
            {
                direccionIP = MiConfiguracion.DireccionIP;
                puertoUDP = MiConfiguracion.PuertoUDP;
            }
            else
            {
                VisorSucesos.Instancia.SetError(3669251838u, "No se puede acceder a la configuración del servicio", DateTime.Now);
                VisorSucesos.Instancia.SetError(3669251838u, "Se recibira la informacion por cualquier interfaz de red de la máquina ", DateTime.Now);
                VisorSucesos.Instancia.SetError(3669251838u, "Se va a usar el puerto por defecto 6345", DateTime.Now);
                PGLog.LogError("No se puede acceder a la configuracion del servicio", new Exception(String.Format("La configuracion del servicio de BELRIMEX es null")));
                // si no se puede acceder a la configuración se recibira la informacion por cualquier interfaz de la máquina
            }
            // Runs in both branches, so the listener starts even without configuration.
            _Controlador.Start(direccionIP, puertoUDP);
        }
        protected override void OnProcesarEvento(PGEvento evento)
        {
        }
        protected override void OnFinalizar()
        {
            // Relies on OnIniciar having run, since _Controlador is only assigned there.
            _Controlador.Stop();
            _Controlador = null;
        }
    }
}
