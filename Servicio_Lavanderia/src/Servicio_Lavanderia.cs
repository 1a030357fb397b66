/*
 * Runs the laundry service on top of the websocket service base. On start it checks the licensed
 * company count, converts a stored websockets configuration into a laundry one and registers the
 * Lavanderias behaviour. After that, timer events drive the work. The one-minute timer reconnects
 * a dead socket and, once per calendar day, copies client zone assignments onto garments. The
 * ten-second timer waits until _FechaSiguienteMigracion has passed, then purges old error-flagged
 * garments, sends a migration stamp if the socket is alive and schedules the next run.
 */
using Servicio_Websockets;
using BD;
using PAComun;
using PAComun.Clases;
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using PAComun.Clases.ServicioMigracion;
using System.Data.Linq;

namespace Servicio_Lavanderia
{
    public class Servicio_Lavanderia : Servicio_Websockets.Servicio_Websockets
    {
        protected override Servicio_Websockets.TipoServicio tipoServicio => new Servicio_Websockets.TipoServicioLavanderias();

        /// <summary>
        /// Read once when the service is built. NumEmpresasLicencia and NumTouchNex turn a failing
        /// read into 0.
        /// </summary>
        readonly PGLicencia licencia = PGFContenedorServidor.IContenedorServidor.Licencia;

        /// <summary>
        /// A past date, so the first one-minute tick after start always sees a different day and
        /// refreshes plazas.
        /// </summary>
        private DateTime _UltimaActualizacionPlazas = new DateTime(2001, 1, 1);

        public Servicio_Lavanderia()
        {
            WSBehaviour.notif = _Notificador;
        }

        public override int IDServicio => 27;

        public override string Nombre => Properties.Resources.ServicioDeLavandería;

        public override string Descripcion => Properties.Resources.ServicioParaLaGestiónDeLaRopaDeLaLavandería;

        public override Image Imagen { get => PAComun.Properties.Resources.Servicio_Lavanderias; }

        public override List<Type> ClasesEventoRecepcion
        {
            get
            {
                return new List<Type>()
                {
                    typeof(Eventos.PGEvento_Timer10s),
                    typeof(Eventos.PGEvento_Timer1m)
                };
            }
        }

        protected override void OnIniciar()
        {
            // Startup stops here, before base.OnIniciar, when more companies with a user exist
            // than the license allows. A failed license read counts as 0, so any such company
            // blocks start.
            if (!CheckEmpresas())
            {
                LogSrv(string.Format(Properties.Resources.LaLicenciaSoloPermiteGestionar0Empresas, NumEmpresasLicencia()));
                return;
            }

            tieneLicencia = !licencia.ModoDesarrollo;

            if (!tieneLicencia)
            {
                LogSrv("Modo demo: se gestionarán 10 registros como máximo");
            }

            base.OnIniciar();

            // Cambia el tipo de configuración a Lavanderias
            if (Configuracion is ConfiguracionWebsockets && !(Configuracion is ConfiguracionLavanderias))
            {
                // Converts by replacing every "Websockets" in the serialized XML with
                // "Lavanderias", deserializing, casting and saving the result as this service's
                // private configuration.
                ConfiguracionLavanderias conf = (ConfiguracionLavanderias)PGObjetoSerializableXML.Deserializar(MiConfiguracion.Serializar().Replace("Websockets", "Lavanderias"));
                conf.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Privada, IDServicio);
            }

            // With no websocket server from the base start, neither the behaviour nor the client
            // is set up.
            if (wssv == null) return;

            // Keeps a restart from registering the same path twice.
            if (!ExisteServicio(tipoServicio.servicio))
            {
                wssv.AddWebSocketService<Lavanderias>(tipoServicio.servicio);
            }

            if (HayCliente())
            {
                InitCliente();
            }
        }

        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is Eventos.PGEvento_Timer1m)
            {
                // Comprobar websocket
                if (ws != null && !ws.IsAlive)
                {
                    ws.ConnectAsync();
                }
                
                DateTime hoy = DateTime.Now;

                // Only the date part is compared, so the refresh runs at most once a day, on the
                // first minute tick of a new day.
                if (_UltimaActualizacionPlazas.Date != hoy.Date)
                {
                    ActualizarPlazasEnPrendas();
                    _UltimaActualizacionPlazas = hoy.Date;
                }

            }
            else if (evento is Eventos.PGEvento_Timer10s)
            {
                // Ten-second ticks do nothing until the scheduled time is reached.
                if (_FechaSiguienteMigracion > DateTime.Now)
                {
                    return;
                }

                // Purging runs even when the socket is down. The next time is still scheduled
                // below, so a dead socket skips that migration slot.
                BorraPrendasViejas();

                if (ws != null && ws.IsAlive)
                {
                    MigraPrendas();
                }

                SetFechaNuevaMigracion();
            }
        }

        private void ActualizarPlazasEnPrendas()
        {
            // actualizar plazas en prendas
            using (BDDataContext db = new BDDataContext())
            {
                // The assignments are materialized first so the lookups below can query the same
                // context inside the loop. If a client has several assignments, the last one
                // processed decides the garments' plaza. All changes are saved together at the
                // end.
                foreach (VPLA_ClienteZona asignacion in db.VPLA_ClienteZonas.ToList())
                {
                    PAC_Persona cliente = db.PAC_Personas.FirstOrDefault(x => x.ID == asignacion.IDCliente);
                    if(cliente != null)
                    {
                        PLA_Plaza plaza = db.PLA_Plazas.FirstOrDefault(x => x.ID == asignacion.IDPlaza);

                        cliente.LAV_Prendas.ToList().ForEach(x =>
                        {
                            x.IDPlaza = asignacion.IDPlaza;
                            x.Situacion = plaza.Nombre;
                        });
                    }
                }

                db.SubmitChanges();
            }
        }

        private void BorraPrendasViejas()
        {
            ConfiguracionLavanderias conf = Configuracion as ConfiguracionLavanderias;

            int diasBorrar;

            // A configuration that is not ConfiguracionLavanderias leaves conf null. The resulting
            // exception is caught and nothing is deleted. A value of 0 also disables purging.
            try
            {
                diasBorrar = conf.DiasBorrarHistorial;

                if (diasBorrar == 0) return;
            }
            catch
            {
                return;
            }

            using (BDDataContext db = new BDDataContext())
            {
                // With DiasBorrarHistorial 30, garments last detected more than 30 days before now
                // qualify.
                DateTime fecha = DateTime.Now.AddDays(-diasBorrar);

                // A null Error counts as no error, so only garments whose antenna log is flagged
                // as an error are removed.
                IQueryable<LAV_Prenda> qryEliminar = db.LAV_Prendas.Where(x => (x.LAV_TipoAntenaLog.Error ?? false) && x.FechaUltimaDeteccion < fecha);
                int cont = qryEliminar.Count();

                if (cont > 0)
                {
                    db.LAV_Prendas.DeleteAllOnSubmit(qryEliminar);
                    db.SubmitChanges();
                    LogSrv(String.Format(Properties.Resources.SeHanBorrado0RegistrosDePrendasViejas, cont));
                }
            }
        }

        protected override Type ClaseConfiguracion => typeof(ConfiguracionLavanderias);

        private void MigraPrendas()
        {
            // The stamp is built from the configured rowcolumn and sent to the client along with a
            // log message.
            byte[] send = UtilsDB.SendStamp(MiConfiguracion.rowcolumn);
            SendClient(send, "Iniciando migración de datos");
        }

        private void SetFechaNuevaMigracion()
        {
            int segundosPorUnidad = 1;

            switch (MiConfiguracion.UnidadesMigracion)
            {
                case TipoUnidadTiempoMigracion.segundos: segundosPorUnidad = 1; break;
                case TipoUnidadTiempoMigracion.minutos: segundosPorUnidad = 60; break;
                default: segundosPorUnidad = 60 * 60; break;
            }

            // The result is in seconds: segundos gives 1, minutos 60, anything else 3600. For
            // example, minutos with TiempoMigracion 2 schedules the next run 120 seconds ahead.
            _FechaSiguienteMigracion = DateTime.Now.AddSeconds(segundosPorUnidad * MiConfiguracion.TiempoMigracion);
        }

        private bool CheckEmpresas()
        {
            int maxEmp = NumEmpresasLicencia();

            int cont = NumEmpresasBD();

            // With a license for 5, 5 companies pass and 6 fail.
            return maxEmp >= cont;
        }

        private int NumEmpresasLicencia()
        {
            try
            {
                return licencia.NumeroEmpresasClientesLavanderia;
            }
            catch { return 0; }
        }

        private int NumTouchNex()
        {
            try
            {
                return licencia.NumeroPantallasTactiles;
            }
            catch { return 0; }
        }

        private bool ModoDemo()
        {
            return licencia.ModoDesarrollo;
        }

        private static int NumEmpresasBD()
        {
            using (BDDataContext db = new BDDataContext())
            {
                // Only companies whose Usuario is not the empty string are counted against the
                // license.
                return db.LAV_Empresas.Count(x => x.Usuario != "");
            }
        }
    }

    /// <summary>
    /// The behaviour registered at the laundry service path in OnIniciar. It reports the laundry
    /// service type to the base behaviour.
    /// </summary>
    public class Lavanderias : Servicio_Websockets.WSBehaviour
    {
        protected override Servicio_Websockets.TipoServicio MiTipoServicio => new Servicio_Websockets.TipoServicioLavanderias();
    }
}
