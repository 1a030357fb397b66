/*
 * Licensed service driven by a 10-second timer that processes one worker per tick. A cursor on
 * IDPersona picks the next worker with teórico fichajes, and skips workers without a profile or
 * with a free schedule. For the chosen worker it loads two days of real and teórico fichajes,
 * relations and special days into the shared ProcesadorFichajes and runs it. Each processed
 * fichaje close enough to now, per NumMinutosNotificacion, is mapped by state to a notification
 * type. NotificadorIncidencias turns it into events that are sent through Servidor. OnIniciar must
 * run before the first event, because it creates the processor, the notifier and the data context.
 */
using BD;
using PAComun;
using PAComun.Clases;
using PGNucleo;
using ProcesadorFichajesLib;
using Servicio_ProcesamientoFichajes.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


namespace Servicio_ProcesamientoFichajes
{
    public class  Servicio_ProcesamientoFichajes : PGServicio
    {
        /// <summary>
        /// Days of history loaded per worker, counted back from the current time.
        /// </summary>
        private int _NumDiasCargarFichajes = 2;
        private ProcesadorFichajes _Procesador;
        private NotificadorIncidencias _Notificador;
        /// <summary>
        /// Cursor holding the IDPersona of the last worker taken. It is reset to 0 once no worker
        /// is left.
        /// </summary>
        private int _IdTrabajador;
        private BDDataContext _ConexionDatos;
        private int _NumMinutosProcesamiento;

        public ServicioProcesamientoFichajes_Configuracion MiConfiguracion
        {
            // Null if the loaded configuration is not a
            // ServicioProcesamientoFichajes_Configuracion.
            get { return base.Configuracion as ServicioProcesamientoFichajes_Configuracion; }
        }

        public override int IDServicio
        {
            get { return 17; }
        }
        public override string Nombre
        {
            get { return Resources.Servicio_ProcesamientoFichajes_ServicioDeProcesamientoDeFichajes; }
        }

        public override string Descripcion
        {
            get { return Resources.Servicio_ProcesamientoFichajes_ServicioQueSeEncargaDeProcessarLosFichajesReco_Etc; }
        }

        public override Image Imagen
        {
            get { return global::PAComun.Properties.Resources.Servicio_Bravero; }
        }

        public override List<Type> ClasesEventoRecepcion
        {
            // Only the 10-second timer is received, so at most one worker is handled per tick.
            get
            {
                return new List<Type>() {
                    typeof(Eventos.PGEvento_Timer10s)
                };
            }
        }

        public override bool RequiereLicencia
        {
            get { return true; }
        }

        protected override Type ClaseConfiguracion
        {
            get { return typeof(ServicioProcesamientoFichajes_Configuracion); }
        }

        protected override Type ClaseVentana
        {
            get { return typeof(FServicioProcesamientoFichajes); }
        }

        protected override void OnIniciar()
        {
            _Notificador = new NotificadorIncidencias();
            _Procesador = new ProcesadorFichajes();
            // Restarting the service begins the round again from the lowest IDPersona.
            _IdTrabajador = 0;
            _ConexionDatos = new BDDataContext();
        }

        protected override void OnFinalizar()
        {
        }

        /// <summary>
        /// Called for each received timer event; the event object itself is not read.
        /// </summary>
        protected override void OnProcesarEvento(PGEvento eventoPeriodico)
        {
            // An exception is logged, so a failing worker does not stop the timer. _IdTrabajador is
            // already past that worker, so the next tick goes on with the next one.
            try
            {
                ProcesarFichajes();
            }
            catch (Exception e) { PGLog.LogError(e); }
        }

        private DateTime GetFechaUltimaDescarga()
        {
            // Always 30 minutes before the current time; for example, a tick at 10:00 returns
            // 9:30. The value is passed to the processor's Run.
            return DateTime.Now.AddMinutes(-30);
        }

        private bool TrabajadorConHorarioLibre(TRA_Trabajador trabajador)
        {
            // True when the worker has no presence profile or the profile is a free schedule.
            // ProcesarFichajes makes the same test inline.
            return trabajador.PerfilPresenciaAsociado == null || trabajador.PerfilPresenciaAsociado.EsHorarioLibre;
        }
        /// <summary>
        /// Reloaded from the database for every processed worker, building one TipoHora per
        /// PREA_TipoHora row.
        /// </summary>
        private List<TipoHora> CargarListaTiposHora()
        {
            List<TipoHora> listaTiposHoras = new List<TipoHora>();
            foreach (PREA_TipoHora tipoHoraBD in _ConexionDatos.PREA_TipoHoras.ToList())
            {
                TipoHora tipoHora = tipoHoraBD.CrearTipoHora();
                listaTiposHoras.Add(tipoHora);
            }
            return listaTiposHoras;
        }

        private TipoHora GetTipoHoraError(List<TipoHora> listaTiposHoras)
        {
            foreach (TipoHora tipoHora in listaTiposHoras)
                if (tipoHora.Parametro != null && ((PREA_TipoHora)tipoHora.Parametro).ID == -2)
                    return tipoHora;
            return null;
        }

        private void ProcesarFichajes()
        {
            // Takes the lowest IDPersona above the cursor among workers with at least one teórico
            // fichaje. For example, with cursor 12 and such workers 10, 15 and 20, it picks 15.
            TRA_Trabajador trabajador = _ConexionDatos.TRA_Trabajadors.Where(x => x.IDPersona > _IdTrabajador && x.PREA_FichajeTeoricos.Count() > 0).OrderBy(x => x.IDPersona).FirstOrDefault();
            if (trabajador == null)
            {
                // After the last worker, one tick finds nothing and only rewinds the cursor; the
                // next tick starts again at the lowest ID.
                _IdTrabajador = 0;
                return;
            }
            // Workers without a profile or with a free schedule are skipped, but the cursor still
            // moves past them.
            if (trabajador.PREA_Perfil_Trabajador == null)
            {
                _IdTrabajador = trabajador.IDPersona;
                return;
            }
            if (trabajador.PerfilPresenciaAsociado == null || trabajador.PerfilPresenciaAsociado.EsHorarioLibre)
            {
                _IdTrabajador = trabajador.IDPersona;
                return;
            }

            // The cursor advances before processing, so a worker whose processing throws does not
            // hold back the others.
            _IdTrabajador = trabajador.IDPersona;
            DateTime fechaActual = DateTime.Now;
            // With _NumDiasCargarFichajes at 2, a tick at 10:00 loads everything from 10:00 two
            // days earlier up to now.
            DateTime fechaAnterior = fechaActual.AddDays(-1 * _NumDiasCargarFichajes);
            List<TipoHora> listaTiposHoras = CargarListaTiposHora();

            List<FichajeReal> listaFichajesReales = _ConexionDatos.GetListaFichajesReales(trabajador, fechaAnterior, fechaActual);
            List<FichajesTeoricos> conjuntoFichajesTeoricos = _ConexionDatos.GetListaFichajesTeoricos(trabajador, fechaAnterior, fechaActual);
            List<RelacionFichajes> listaRelacionesFichajes = _ConexionDatos.GetListaRelacionesFichajes(trabajador, fechaAnterior, fechaActual);
            List<DiaEspecial> listaDiasEspeciales = _ConexionDatos.GetListaDiasEspeciales(trabajador, fechaAnterior, fechaActual);

            // The processor is shared across workers, so every input is replaced before each Run.
            _Procesador.ConjuntoFichajesTeoricos = conjuntoFichajesTeoricos;
            _Procesador.FichajesReales = listaFichajesReales;
            _Procesador.RelacionesFichajes = listaRelacionesFichajes;
            _Procesador.DiasEspeciales = listaDiasEspeciales;
            _Procesador.TipoHoraError = GetTipoHoraError(listaTiposHoras);
            _Procesador.IdListaTeoricaPrincipal = 1; //Para lo que es el servicio no es importante esta lista, ya que en el propio fichaje teórico hay una referencia a su correspondiente lista teórica
            DateTime fechaUltimaDescarga = GetFechaUltimaDescarga();
            _Procesador.Run(fechaUltimaDescarga);


            foreach (FichajeProcesado fichajeProcesado in _Procesador.FichajesProcesados)
            {
                // Truncated minutes between the fichaje and now; the value is negative for past
                // fichajes.
                var minutes = (int)(fichajeProcesado.Fecha - DateTime.Now).TotalMinutes; //Calculamos la diferencia de mintuos
              // Squaring both sides compares absolute values. With NumMinutosNotificacion 60, a
              // fichaje 45 minutes ago gives 2025 <= 3600 and is handled, while one 90 minutes
              // ahead gives 8100 and is skipped.
              if (minutes*minutes <= (MiConfiguracion.NumMinutosNotificacion*MiConfiguracion.NumMinutosNotificacion))
                {
                    // Stays null when the state or its data gives nothing to notify.
                    List<PGEvento> eventosNotificaciones = null;
                    switch (fichajeProcesado.Estado)
                    {
                        /**Hay que notificar cuando hay un trabajador que no esté fichando a tiempo**/
                        case FichajeProcesado.TipoEstado.Correcto:
                            // A correct match of real and teórico fichajes is notification type 1,
                            // and the text shows the teórico time plus its Minutos offset.
                            if (fichajeProcesado.Real != null && fichajeProcesado.Teorico != null)
                            {

                                PREA_FichajeTeorico fichajeTeorico = (PREA_FichajeTeorico)((FichajeReal)fichajeProcesado.Teorico).Parametro;
                                // Inside the switch, continue moves on to the next processed
                                // fichaje and skips the sending step.
                                if (fichajeTeorico == null)
                                    continue;
                                PREA_Fichaje fichajeReal = (PREA_Fichaje)fichajeProcesado.Real.Parametro;
                                if (fichajeReal == null) continue;

                                DateTime fechaFichaje = fichajeTeorico.Fecha;
                                DateTime fechaTeorica = fechaFichaje.AddMinutes(fichajeTeorico.Minutos);

                                string texto = string.Format(Resources.Servicio_ProcesamientoFichajes_FichaEl1EstabaConfiguradaSuNotificacion, trabajador.NombreCompleto, fechaTeorica.ToString("dd/MM/yyyy HH:mm"));


                                eventosNotificaciones = _Notificador.GetNotificaciones(1, fichajeTeorico, fichajeReal, texto);
                            }
                            /**Hay que notificar cuando un trabajador ha fichado de modo manual y se le ha forzado el fichaje extraordinario**/
                            else if (fichajeProcesado.Real != null && fichajeProcesado.Teorico == null)
                            {
                                PREA_Fichaje fichajeReal = (PREA_Fichaje)fichajeProcesado.Real.Parametro;
                                if (fichajeReal == null) continue;
                                PREA_TipoIncidencia tipoFicada = fichajeReal.PREA_TipoIncidencia;
                                if (tipoFicada == null)
                                    continue;
                                DateTime fechaFicada = fichajeReal.Fecha;

                                string texto = string.Format(Resources.Servicio_ProcesamientoFichajes_FichaEl1UnaIncidenciaDeTipo2, trabajador.NombreCompleto, fechaFicada.ToString("dd/MM/yyyy HH:mm"), tipoFicada.Descripcion);


                                // The teórico is passed as null, which is what the notifier's type
                                // 2 rule requires.
                                eventosNotificaciones = _Notificador.GetNotificaciones(2, null, fichajeReal, texto);
                            }
                            break;
                        /** Hay que notificar cuando un trabajador ha fichado y no se le ha reconocido su ficha **/
                        case FichajeProcesado.TipoEstado.Incoherente:
                            // An incoherent real fichaje is type 4. The teórico is optional, and
                            // the text shows the real fichaje's time.
                            if (fichajeProcesado.Real != null)
                            {
                                PREA_Fichaje fichajeReal = (PREA_Fichaje)fichajeProcesado.Real.Parametro;
                                if (fichajeReal == null) continue;
                                PREA_FichajeTeorico fichajeTeorico = null;
                                if (fichajeProcesado.Teorico != null)
                                    fichajeTeorico = (PREA_FichajeTeorico)((FichajeReal)fichajeProcesado.Teorico).Parametro;
                                DateTime fechaTeorica = fichajeReal.Fecha;

                                string texto = string.Format(Resources.Servicio_ProcesamientoFichajes_FichaEl1DeFormaIncoherente, trabajador.NombreCompleto, fechaTeorica.ToString("dd/MM/yyyy HH:mm"));
                                eventosNotificaciones = _Notificador.GetNotificaciones(4, fichajeTeorico, fichajeReal, texto);
                            }
                            break;
                        /**Hay que notificar cuando un trabajador no fichó cuando le tocaba reloj pendiente**/
                        case FichajeProcesado.TipoEstado.Pendiente:
                            // A pending teórico is only notified for an entry mark, and only after
                            // the worker's profile delay has passed since the teórico time.
                            if (fichajeProcesado.Teorico != null)
                            {
                                if (((FichajeReal)fichajeProcesado.Teorico).MarcaEntrada())
                                {
                                    PREA_FichajeTeorico fichajeTeorico = (PREA_FichajeTeorico)((FichajeReal)fichajeProcesado.Teorico).Parametro;
                                    // The delay is read from the worker's profile, which is not
                                    // null because workers without a profile were skipped earlier.
                                    int numMinutosReloj = trabajador.PREA_Perfil_Trabajador.PREA_Perfil.TiempoNotificacionFichajePendiente;

                                    DateTime fechaFichaje = fichajeTeorico.Fecha;
                                    DateTime fechaTeorica = fechaFichaje.AddMinutes(fichajeTeorico.Minutos);
                                    if (fechaTeorica < DateTime.Now)
                                    {
                                        TimeSpan difMinutos = DateTime.Now - fechaTeorica;
                                        // For example, a teórico at 8:00 with Minutos 0 and a
                                        // delay of 15 triggers type 5 at 8:15 or later, but not at
                                        // 8:10.
                                        if (difMinutos.TotalMinutes >= numMinutosReloj)
                                        {
                                            string texto = string.Format(Resources.Servicio_ProcesamientoFichajes_SeEsperabaSuEntradaALas1, trabajador.NombreCompleto, fechaTeorica.ToString("dd/MM/yyyy HH:mm"));
                                            eventosNotificaciones = _Notificador.GetNotificaciones(5, fichajeTeorico, null, texto);
                                        }

                                    }
                                }
                            }
                            break;
                        /**Enviar evento cuando haya una notificación para cuando falte un fichaje**/
                        case FichajeProcesado.TipoEstado.NoRealizado:
                            // A teórico with no real fichaje is type 3, and the text shows the
                            // teórico time plus its Minutos offset.
                            if (fichajeProcesado.Teorico != null)
                            {
                                PREA_FichajeTeorico fichajeTeorico = (PREA_FichajeTeorico)((FichajeReal)fichajeProcesado.Teorico).Parametro;
                                if (fichajeTeorico == null) continue;
                                DateTime fechaTeorica = fichajeTeorico.Fecha;
                                DateTime fechaFichaje = fechaTeorica.AddMinutes(fichajeTeorico.Minutos);

                                string texto = string.Format(Resources.Servicio_ProcesamientoFichajes_NoFichoEl1, trabajador.NombreCompleto, fechaFichaje.ToString("dd/MM/yyyy HH:mm"));
                                eventosNotificaciones = _Notificador.GetNotificaciones(3, fichajeTeorico, null, texto);
                            }
                            break;
                    }
                    // Repeat sends on later ticks are avoided because the notifier records each
                    // notification and returns an empty list the next time.
                    if (eventosNotificaciones != null)
                    {
                        foreach (PGEvento eventoNotificacion in eventosNotificaciones)
                        {
                            // Each event is sent through the server with this service as its
                            // source.
                            Servidor.EnviarEvento(this, eventoNotificacion);
                        }
                    }
                }
            }
        }
    }
}
