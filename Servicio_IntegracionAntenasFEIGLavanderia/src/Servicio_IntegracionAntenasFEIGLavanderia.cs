/*
 * Runs a laundry UHF service that caches the FEIG concentrator and antenna resources from the
 * database, starts a reader per concentrator with this object as its notification listener, and
 * turns tag reads into filtered detections. A read flows from OnNewNotification through
 * ProcesarBufferTags, which copies the reader's table, and PrepararTagsAProcesar, which maps each
 * tag to antenna, zone and state and drops repeats, then to the window and a background database
 * thread. Two one-shot timers, re-armed by their handlers, reload the cache and clear the repeat
 * dictionary, while resource-modified events patch the cache between reloads. OnIniciar creates
 * the timers and loads the cache that readers are looked up in.
 */
using BD;
using Eventos;
using FEDM.Core;
using PAComun;
using PAComun.Clases;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioIntegracionAntenasFEIG;
using PAComun.ServicioIntegracionAntenasFEIGLavanderia;
using PGNucleo;
using Servicio_IntegracionAntenasFEIGLavanderia;
using Servicio_IntegracionAntenasFEIGLavanderia.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using static Servicio_IntegracionAntenasFEIGLavanderia.Models.RecursoHardware;
using Timer = System.Timers.Timer;

namespace Servicio_IntegracionAntenasFEIGLavanderia
{
    /// <summary>
    /// Acts both as the platform service, reacting to timer and resource events, and as the
    /// listener that concentrator readers call back with tag, diagnostic and input notifications,
    /// which arrive on threads other than the window's.
    /// </summary>
    public class Servicio_IntegracionAntenasFEIGLavanderia : PGServicio, INotificationListener
    {
        /// <summary>
        /// Set once in OnIniciar from the platform's window; while it is null, Log and every UI
        /// helper do nothing.
        /// </summary>
        private FServicio_IntegracionAntenasFEIG _Ventana;
        /// <summary>
        /// Passed to every reader start and used as the length of the array that receives a
        /// reader's table, so a table with more rows than this would not fit.
        /// </summary>
        private const int BufferSize = 2048;
        /// <summary>
        /// Passed unchanged to each reader start.
        /// </summary>
        internal bool Ack = false;
        /// <summary>
        /// In-memory cache of concentrators (type -86) and antennas (type -87).
        /// It is never changed in place: CargarRecursosHardware and the resource events build a new
        /// list and swap it in, under _BloqueoRecursos, so a notification or the window can go
        /// through the list it read while another thread changes the cache.
        /// </summary>
        internal List<RecursoHardware> ListaRecursosHardware = new List<RecursoHardware>();
        /// <summary>
        /// Guards the swaps of ListaRecursosHardware, so that two writers never build a new list
        /// from the same old one and lose an update.
        /// </summary>
        private readonly object _BloqueoRecursos = new object();

        /// <summary>
        /// One-shot timer that reloads the resource cache from the database; its handler re-arms it
        /// after each reload.
        /// </summary>
        private System.Timers.Timer TimerUpdateBD;
        /// <summary>
        /// One-shot timer that empties UltimaDeteccionNotificadaTag, which bounds how long a tag
        /// stays blocked from repeat notification.
        /// </summary>
        private System.Timers.Timer TimerCleanUltimaDeteccion;

        public Servicio_IntegracionAntenasFEIGLavanderia() { }

        public override int IDServicio => 53;

        public override string Nombre => Properties.Resources.Servicio_IntegracionAntenasFEIGLavanderia_NombreServicio;

        public override string Descripcion => Properties.Resources.Servicio_IntegracionAntenasFEIGLavanderia_DescripcionServicio;

        public override System.Drawing.Image Imagen => PAComun.Properties.Resources.Servicio_AntenasUHF;

        /// <summary>
        /// Only these two event types are delivered to OnProcesarEvento.
        /// </summary>
        public override List<Type> ClasesEventoRecepcion => new List<Type>
        {
            typeof(PGEvento_Timer1m),
            typeof(PAEvento_RecursoModificado),
        };

        public override bool RequiereLicencia => true;

        protected override Type ClaseVentana => typeof(FServicio_IntegracionAntenasFEIG);

        protected override Type ClaseConfiguracion => typeof(ConfiguracionServicioIntegracionAntenasFEIGLavanderia);

        public ConfiguracionServicioIntegracionAntenasFEIGLavanderia MiConfiguracion => Configuracion as ConfiguracionServicioIntegracionAntenasFEIGLavanderia;

        public bool EnableKeepalive { get; set; }
        public int KeepAlive_Frecuencia { get; set; }
        public int KeepAlive_Reintentos { get; set; }
        public int KeepAlive_TiempoEntreReintentos { get; set; }
        public string IPNotificacion { get; set; }
        public bool HabilitaLogs { get; set; }

        /// <summary>
        /// Builds a new list on each read, filtered to concentrators whose service is LavanderiaUHF
        /// and ordered by IDRecurso; the cast assumes every type -86 entry carries a concentrator
        /// configuration.
        /// </summary>
        internal List<RecursoHardware> ListaRecursosHardware_Concentradores
        {
            get { return ListaRecursosHardware.Where(r => r.IDTipoRecurso == -86 && ((Concentrador_ID_ISC_LRU1002_EU)r.ConfigRecurso).Servicio == Concentrador_ID_ISC_LRU1002_EU.ServicioConcentrador.LavanderiaUHF).OrderBy(x => x.IDRecurso).ToList(); }
        }

        /// <summary>
        /// Same as the concentrator view, for antennas (type -87) whose configuration has the
        /// LavanderiaUHF service.
        /// </summary>
        internal List<RecursoHardware> ListaRecursosHardware_Antenas
        {
            get { return ListaRecursosHardware.Where(r => r.IDTipoRecurso == -87 && ((Antena_ABGSystems)r.ConfigRecurso).Servicio == Concentrador_ID_ISC_LRU1002_EU.ServicioConcentrador.LavanderiaUHF).OrderBy(x => x.IDRecurso).ToList(); }
        }

        /// <summary>
        /// Clears the repeat dictionary, replaces both timers, loads the cache, which also starts
        /// the concentrator readers, and only then starts the timers, so the first reload comes a
        /// full interval after the initial load.
        /// </summary>
        protected override void OnIniciar()
        {
            if (_Ventana == null) _Ventana = Ventana as FServicio_IntegracionAntenasFEIG;
            Log(TipoMensajeLog.INFO, Properties.Resources.Servicio_Iniciando);

            // Clears the repeat dictionary left from an earlier run, so tags read before a restart
            // can be notified again at once.
            lock (UltimaDeteccionNotificadaTag)
                UltimaDeteccionNotificadaTag.Clear();

            // On a restart the old timer is stopped before being replaced, so it does not fire
            // alongside the new one.
            if (TimerUpdateBD != null)
            {
                TimerUpdateBD.Stop();
            }

            // The setting is in minutes: 5 gives 5 * 60 * 1000 = 300000 ms; AutoReset off means it
            // fires once until its handler starts it again.
            TimerUpdateBD = new System.Timers.Timer()
            {
                Interval = MiConfiguracion.TiempoEntreActualizacionesCacheBD * 60 * 1000,
                AutoReset = false
            };

            TimerUpdateBD.Elapsed += OnTimerUpdateBD;

            if (TimerCleanUltimaDeteccion != null)
            {
                TimerCleanUltimaDeteccion.Stop();
            }

            // Uses the same minutes setting as the repeat window in PrepararTagsAProcesar, so the
            // dictionary is emptied on that same period.
            TimerCleanUltimaDeteccion = new System.Timers.Timer()
            {
                Interval = MiConfiguracion.TiempoEntreNotificaciones * 60 * 1000,
                AutoReset = false
            };

            TimerCleanUltimaDeteccion.Elapsed += OnTimerUltimasNotificaciones;

            Log(TipoMensajeLog.INFO, string.Format(Properties.Resources.TiempoEntreActualizacionesCacheBD_Establecido, MiConfiguracion.TiempoEntreActualizacionesCacheBD));
            Log(TipoMensajeLog.INFO, string.Format(Properties.Resources.TiempoNotificacionTag_Establecido, MiConfiguracion.TiempoEntreNotificaciones));

            // Loading before starting the timers means a reload cannot run against the cache until
            // the first load has finished.
            CargarRecursosBDEnCache();

            TimerUpdateBD.Start();
            TimerCleanUltimaDeteccion.Start();


            Log(TipoMensajeLog.INFO, Properties.Resources.Reader_Iniciado);
            Log(TipoMensajeLog.INFO, Properties.Resources.Servicio_IniciadoOk);
        }

        /// <summary>
        /// Returns true only when the new configuration sets the service to Desactivado and the
        /// resource is still in the cache; any other service value, or an unknown configuration
        /// type, keeps it.
        /// </summary>
        private bool SeDebeRemoverRecurso(object config, int idRecurso)
        {
            bool isUhf = false;
            if (config is Concentrador_ID_ISC_LRU1002_EU)
            {
                isUhf = (((Concentrador_ID_ISC_LRU1002_EU)config).Servicio != Concentrador_ID_ISC_LRU1002_EU.ServicioConcentrador.Desactivado);
            }
            else if (config is Antena_ABGSystems)
            {
                isUhf = (((Antena_ABGSystems)config).Servicio != Concentrador_ID_ISC_LRU1002_EU.ServicioConcentrador.Desactivado);
            }

            // An ID not in the cache has nothing to remove, so the caller goes on to the update
            // path instead.
            return !isUhf && ListaRecursosHardware.Any(r => r.IDRecurso == idRecurso);
        }

        /// <summary>
        /// Stops the reader before dropping the resource from the cache, then asks the window to
        /// reload both lists.
        /// </summary>
        private void RemoverRecursoConCambioDeServicio(int idRecurso)
        {
            lock (_BloqueoRecursos)
            {
                var recursoRemover = ListaRecursosHardware.Where(r => r.IDRecurso == idRecurso).FirstOrDefault();
                if (recursoRemover != null)
                {
                    recursoRemover.StopReader();
                    // Builds a new list instead of removing in place, so readers of the old list
                    // are not disturbed.
                    ListaRecursosHardware = ListaRecursosHardware.Where(r => r != recursoRemover).ToList();
                    UIConcentradoresCargarLista();
                    UIAntenasCargarLista();
                }
            }
        }

        /// <summary>
        /// Replaces the cached entry with the same IDRecurso by the given one, placing it at the
        /// end of the list; when no entry has that ID the cache is left as it was, so a
        /// modification never adds a resource.
        /// </summary>
        private void ActualizarRecursoEnMemoria(RecursoHardware recursoActualizado)
        {
            lock (_BloqueoRecursos)
            {
                if (ListaRecursosHardware.Any(x => x.IDRecurso == recursoActualizado.IDRecurso))
                {
                    RecursoHardware recursoRemover = ListaRecursosHardware.Where(x => x.IDRecurso == recursoActualizado.IDRecurso).First();
                    ListaRecursosHardware = ListaRecursosHardware.Where(x => x != recursoRemover).Concat(new[] { recursoActualizado }).ToList();
                }
            }
        }

        /// <summary>
        /// Handles only resource events for concentrators (-86) and antennas (-87). A configuration
        /// change rebuilds the cached entry, or removes it when its service became Desactivado;
        /// Alta adds a new entry and Baja stops and removes one. Both the configuration check and
        /// the action checks run on the same event.
        /// </summary>
        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is PAEvento_RecursoModificado)
            {
                PAEvento_RecursoModificado erm = (PAEvento_RecursoModificado)evento;

                if (erm.IDTipoRecurso != -86 && erm.IDTipoRecurso != -87) return;

                if (erm.ConfiguracionModificada)
                {
                    using (BDDataContext bd = new BDDataContext())
                    {
                        REC_Recurso recurso;
                        RecursoHardware rh;

                        // Reads the resource and its configuration again from the database, so the
                        // cache gets what was saved rather than the event's contents.
                        if (erm.IDTipoRecurso == -86)
                        {
                            rh = new RecursoHardware();
                            recurso = bd.REC_Recursos.FirstOrDefault(x => x.ID == erm.IDRecurso);
                            rh.Recurso = recurso;
                            rh.ConfigRecurso = (Concentrador_ID_ISC_LRU1002_EU)recurso?.LeerConfiguracion();
                            Log(TipoMensajeLog.ATENCION, Properties.Resources.RecursoModificado_Concentrador);
                            // If the concentrator was switched to Desactivado it is removed from
                            // the cache and the rest of the event is not handled.
                            if (SeDebeRemoverRecurso(rh.ConfigRecurso, erm.IDRecurso))
                            {
                                RemoverRecursoConCambioDeServicio(erm.IDRecurso);
                                return;
                            };
                        }
                        else if (erm.IDTipoRecurso == -87)
                        {
                            rh = new RecursoHardware();
                            recurso = bd.REC_Recursos.FirstOrDefault(x => x.ID == erm.IDRecurso);
                            rh.Recurso = recurso;
                            rh.ConfigRecurso = (Antena_ABGSystems)recurso?.LeerConfiguracion();
                            Log(TipoMensajeLog.INFO, Properties.Resources.RecursoModificado_Antena);
                            if (SeDebeRemoverRecurso(rh.ConfigRecurso, erm.IDRecurso))
                            {
                                RemoverRecursoConCambioDeServicio(erm.IDRecurso);
                                return;
                            };
                        }
                        else
                        {
                            return;
                        }

                        // These fields are read from the database row, so a modification event for
                        // an ID with no row fails here.
                        rh.IDRecurso = recurso.ID;
                        rh.IDTipoRecurso = recurso.IDTipoRecurso;
                        rh.IDRecursoPadre = recurso.IDRecursoPadre;
                        rh.IDZona = recurso.IDZona;

                        // The rebuilt entry keeps the reader of the entry it replaces, so a
                        // configuration change does not restart an open connection.
                        var anterior = ListaRecursosHardware.Where(x => x.IDRecurso == erm.IDRecurso).FirstOrDefault();
                        if (anterior != null)
                        {
                            rh.Reader = anterior.Reader;
                        }

                        ActualizarRecursoEnMemoria(rh);

                        Log(TipoMensajeLog.ATENCION, Properties.Resources.RecursoModificado_ModificacionesCargadasEnCache);
                        Log(TipoMensajeLog.ATENCION, Properties.Resources.RecursoModificado_ModificacionesAplicadas);
                    }
                }

                // A new resource is always appended, even if an entry with the same ID is already
                // cached.
                if (erm.AccionRealizada == PAEvento_RecursoModificado.TipoAccion.Alta)
                {
                    using (BDDataContext bd = new BDDataContext())
                    {
                        REC_Recurso recurso;
                        RecursoHardware rh;
                        if (erm.IDTipoRecurso == -86)
                        {
                            rh = new RecursoHardware();
                            recurso = bd.REC_Recursos.FirstOrDefault(x => x.ID == erm.IDRecurso);
                            rh.Recurso = recurso;
                            rh.ConfigRecurso = (Concentrador_ID_ISC_LRU1002_EU)recurso?.LeerConfiguracion();
                            Log(TipoMensajeLog.ATENCION, Properties.Resources.RecursoModificado_Concentrador);
                        }
                        else if (erm.IDTipoRecurso == -87)
                        {
                            rh = new RecursoHardware();
                            recurso = bd.REC_Recursos.FirstOrDefault(x => x.ID == erm.IDRecurso);
                            rh.Recurso = recurso;
                            rh.ConfigRecurso = (Antena_ABGSystems)recurso?.LeerConfiguracion();
                            Log(TipoMensajeLog.INFO, Properties.Resources.RecursoModificado_Antena);
                        }
                        else
                        {
                            return;
                        }

                        rh.IDRecurso = recurso.ID;
                        rh.IDTipoRecurso = recurso.IDTipoRecurso;
                        rh.IDRecursoPadre = recurso.IDRecursoPadre;
                        rh.IDZona = recurso.IDZona;

                        // New concentrators get a reader started before they are added.
                        lock (_BloqueoRecursos)
                        {
                            // Antennas have no reader of their own; their reads come through their
                            // parent concentrator's reader.
                            if (rh.IDTipoRecurso == -86)
                                rh.IniciarReader(BufferSize, this, Ack);
                            ListaRecursosHardware = new List<RecursoHardware>(ListaRecursosHardware) { rh };
                        }

                        Log(TipoMensajeLog.ATENCION, Properties.Resources.RecursoModificado_ModificacionesCargadasEnCache);
                        Log(TipoMensajeLog.ATENCION, Properties.Resources.RecursoModificado_ModificacionesAplicadas);
                    }
                }
                // An unknown ID is ignored; a cached one has its reader stopped before it leaves
                // the list.
                if (erm.AccionRealizada == PAEvento_RecursoModificado.TipoAccion.Baja)
                {
                    lock (_BloqueoRecursos)
                    {
                        var recursoBaja = ListaRecursosHardware.Where(r => r.IDRecurso == erm.IDRecurso).FirstOrDefault();
                        if (recursoBaja != null)
                        {
                            recursoBaja.StopReader();
                            ListaRecursosHardware = ListaRecursosHardware.Where(r => r != recursoBaja).ToList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the cache reload timer and every concentrator reader, then empties the cache so no
        /// notification can find a reader.
        /// </summary>
        protected override void OnFinalizar()
        {
            Log(TipoMensajeLog.INFO, Properties.Resources.Servicio_Finalizando);

            if (TimerUpdateBD != null) TimerUpdateBD.Stop();

            // Only LavanderiaUHF concentrators appear in this view, which matches what the cache
            // holds after a load.
            foreach (var concentrador in ListaRecursosHardware_Concentradores)
            {
                concentrador.StopReader();
            }

            ListaRecursosHardware = new List<RecursoHardware>();
            Log(TipoMensajeLog.ATENCION, Properties.Resources.Servicio_Finalizado);
        }

        /// <summary>
        /// Finds the reader by the port that raised the notification and copies its table rows into
        /// a BufferSize array; unused slots stay null and are skipped by PrepararTagsAProcesar.
        /// Returns null when no reader matches or the library throws, and the caller then stops.
        /// </summary>
        private IBrmTableGroup.BrmTableItem[] ProcesarBufferTags(string remoteIP, uint port)
        {
            IBrmTableGroup.BrmTableItem[] tagsLeidos = new IBrmTableGroup.BrmTableItem[BufferSize];
            try
            {
                // The match is made on the reader's port, as each concentrator's reader has its
                // own port.
                ReaderModule readerOrigen = BuscarReaderOrigen(remoteIP, port);
                if (readerOrigen == null)
                {
                    Log(TipoMensajeLog.ERROR, string.Format(Properties.Resources.OnNewNotification_ErrorAlRecuperarReaderAsociado, remoteIP, port));
                    PGLog.LogError(string.Format(Properties.Resources.OnNewNotification_ErrorAlRecuperarReaderAsociado, remoteIP, port));
                    return null;
                }

                for (uint i = 0; i < readerOrigen.IBrmTable.GetLength(); i++)
                {
                    tagsLeidos[i] = readerOrigen.IBrmTable.GetItemByIndex(i);
                }
            }
            catch (FeException ex)
            {
                Log(TipoMensajeLog.ERROR, string.Format(Properties.Resources.OnNewNotification_ExcepcionAlRecuperarTagsLeidos, remoteIP, ex.ToString()));
                PGLog.LogError(string.Format(Properties.Resources.OnNewNotification_ExcepcionAlRecuperarTagsLeidos, remoteIP, ex.ToString()), ex);
                return null;
            }
            return tagsLeidos;
        }

        /// <summary>
        /// Maps each read row to a TagCapturado: the concentrator is found by the sender's IP and
        /// the antenna by the concentrator as parent plus the antenna number from the row. All tags
        /// in the batch share one UTC timestamp taken here. Returns null when the IP matches no
        /// concentrator, and otherwise only the tags that pass the repeat filter.
        /// </summary>
        private IList<TagCapturado> PrepararTagsAProcesar(IBrmTableGroup.BrmTableItem[] tagsLeidos, string remoteIP)
        {
            var tagsAProcesar = new List<TagCapturado>();
            var idConcentrador = ListaRecursosHardware_Concentradores.Where(c => ((Concentrador_ID_ISC_LRU1002_EU)c.ConfigRecurso).IPConcentrador == remoteIP).FirstOrDefault()?.IDRecurso;
            var timestampUTC = DateTime.Now.ToUniversalTime();
            String idd = "";

            // An unknown concentrator IP records an incidence of type -5 and drops the whole
            // batch.
            if (!idConcentrador.HasValue)
            {
                Log(TipoMensajeLog.ERROR, string.Format(Properties.Resources.OnNewNotification_ErrorNoInstaladoRecursoConcentrador, remoteIP));
                using (var bd = new BDDataContext())
                {
                    bd.REC_CrearNuevaIncidencia(DateTime.Now, idConcentrador, -5, string.Format(Properties.Resources.OnNewNotification_IncidenciaNoInstaladoRecursoConcentrador, idConcentrador, GetNumAntena(tagsLeidos.First().sectorAnt.antNo)));
                    bd.SubmitChanges();
                    PGLog.LogError(string.Format(Properties.Resources.OnNewNotification_IncidenciaNoInstaladoRecursoConcentrador, idConcentrador, GetNumAntena(tagsLeidos.First().sectorAnt.antNo)));
                }
                return null;
            }

            // Null slots are the unused tail of the fixed-size array from ProcesarBufferTags.
            foreach (IBrmTableGroup.BrmTableItem tagLeido in tagsLeidos.Where(t => t != null))
            {
                if (HabilitaLogs)
                {
                    PGLog.LogInfoDebug("Tag leído: " +
                        tagLeido.sectorIDD.GetIDD().Substring(tagLeido.sectorIDD.GetIDD().Length - 8) + "TT - " +
                        $"{DateTime.Parse(tagLeido.sectorTime.GetDate() + " " + tagLeido.sectorTime.GetTime())}");
                }

                var tc = new TagCapturado();
                try
                {
                    // The antenna is the child of this concentrator whose ConexionConcentrador
                    // equals the number decoded from the row's antenna mask.
                    var recursoAntena = ListaRecursosHardware_Antenas.Where(a => a.IDRecursoPadre == idConcentrador)
                                                                    .Where(a => ((Antena_ABGSystems)a.ConfigRecurso).ConexionConcentrador == GetNumAntena(tagLeido.sectorAnt.antNo)).FirstOrDefault();
                    // The antenna's configured EstadoPrenda is the state later recorded for the
                    // garment.
                    if (recursoAntena != null)
                    {
                        tc.AntenaID = recursoAntena.IDRecurso;
                        tc.ZonaID = recursoAntena.IDZona;
                        tc.EstadoID = ((Antena_ABGSystems)recursoAntena.ConfigRecurso).EstadoPrenda;
                    }
                    else
                    {
                        // A read on an antenna with no cached resource records an incidence of
                        // type -5 and skips that tag only.
                        Log(TipoMensajeLog.ERROR, string.Format(Properties.Resources.OnNewNotification_ErrorNoInstaladoRecursoAntena, remoteIP, GetNumAntena(tagLeido.sectorAnt.antNo)));
                        using (var bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, idConcentrador, -5, string.Format(Properties.Resources.OnNewNotification_IncidenciaNoInstaladoRecursoAntena, GetNumAntena(tagLeido.sectorAnt.antNo), idConcentrador));
                            bd.SubmitChanges();
                            PGLog.LogError(string.Format(Properties.Resources.OnNewNotification_IncidenciaNoInstaladoRecursoAntena, GetNumAntena(tagLeido.sectorAnt.antNo), idConcentrador));
                        }
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    Log(TipoMensajeLog.ERROR, Properties.Resources.OnNewNotification_ErrorProcesandoNotificacion);
                    Log(TipoMensajeLog.ERROR, string.Format(Properties.Resources.Msj_ErrorExcepcion, ex.ToString()));
                }

                idd = tagLeido.sectorIDD.GetIDD();
                // The tag ID is the last 8 characters of the IDD with "TT" appended; an IDD
                // shorter than 8 characters would make Substring throw.
                tc.TagID = idd.Substring(idd.Length - 8) + "TT";
                tc.TimestampUTC = timestampUTC;
                lock (UltimaDeteccionNotificadaTag)
                {
                    // The first read of a tag since the dictionary was last cleared is always
                    // notified and stamps the current time.
                    if (!UltimaDeteccionNotificadaTag.ContainsKey(tc.TagID))
                    {
                        UltimaDeteccionNotificadaTag.Add(tc.TagID, DateTime.Now.ToUniversalTime());
                        tagsAProcesar.Add(tc);
                    }
                    else
                    {
                        // A repeat read is notified only once the window has passed since the last
                        // notification, and only if it is not already in this batch. The window is in
                        // minutes, as the timer that clears the dictionary takes the same setting.
                        if (tc.TimestampUTC > UltimaDeteccionNotificadaTag[tc.TagID].AddMinutes(MiConfiguracion.TiempoEntreNotificaciones) &&
                            !tagsAProcesar.Any(x => x.TagID == tc.TagID))
                        {
                            UltimaDeteccionNotificadaTag[tc.TagID] = DateTime.Now.ToUniversalTime();
                            tagsAProcesar.Add(tc);
                        }
                        else
                        {
                            if (HabilitaLogs)
                            {
                                String mensaje = string.Format(Properties.Resources.OnNewNotification_TagLeidoEnTiempoConfigurado, tc.TagID, tc.TimestampUTC);
                                Log(TipoMensajeLog.INFO, mensaje);
                                PGLog.LogInfo(DateTime.Now.ToString() + " - NOTIFICANDO: " +
                                     Environment.NewLine + mensaje);

                            }
                        }
                    }
                }
            }
            return tagsAProcesar;
        }

        #region ---------------------------- NOTIFICACIONES FEIG -----------------------------
        /// <summary>
        /// Called by a reader for each notification. A non-zero error is only logged. Otherwise the
        /// tags are read, filtered and mapped, the window gets the latest time per antenna, and the
        /// detected states are written to the database on another thread.
        /// </summary>
        public void OnNewNotification(int error, string remoteIP, uint portNr)
        {
            // This timestamp is not used further; the detection times come from
            // PrepararTagsAProcesar.
            DateTime timestampUTC = DateTime.Now.ToUniversalTime();

            Log(TipoMensajeLog.ATENCION,
            $"NOTIFICACIÓN RECIBIDA!");

            if (error != 0)
            {
                Log(TipoMensajeLog.ERROR, string.Format(Properties.Resources.OnNewNotification_NotificacionErrorConcentrador, remoteIP, error));
                return;
            }

            var tagsLeidos = ProcesarBufferTags(remoteIP, portNr);
            // A null from either step has already been logged, so the notification is dropped
            // here.
            if (tagsLeidos == null) return;

            var tagsAProcesar = PrepararTagsAProcesar(tagsLeidos, remoteIP);
            if (tagsAProcesar == null) return;
            // The event arguments are built here only for the debug logs.
            foreach (var tcsl in tagsAProcesar)
            {
                var arg = new TagUHFEnCampoEventArgs()
                {
                    Antena = tcsl.AntenaID,
                    Tag = tcsl.TagID,
                    Zona = tcsl.ZonaID,
                    Timestamp = tcsl.TimestampUTC
                };

                if (HabilitaLogs)
                {
                    Log(TipoMensajeLog.DEBUG, string.Format(Properties.Resources.Msj_Detectado, Environment.NewLine + arg.ToString()));
                    PGLog.LogInfo(DateTime.Now.ToString() + " - NOTIFICANDO: " +
                                 Environment.NewLine + arg.ToString());
                }
            }


            if (tagsAProcesar.Count > 0) Log(TipoMensajeLog.ATENCION, $"NOTIFICANDO {tagsAProcesar.Count} TAGS LEÍDOS");

            // Groups by antenna and takes the newest timestamp of each group; as all tags of a
            // batch share one timestamp, this is that batch time for every antenna that read.
            var mensajesPorAntenas = tagsAProcesar.GroupBy(x => x.AntenaID).Select(x => new { IdAnt = x.Key, timestamp = x.OrderByDescending(t => t.TimestampUTC).First().TimestampUTC });
            foreach (var ultimoMensaje in mensajesPorAntenas)
            {
                UIAntenasActualizarUltimoMensaje(ultimoMensaje.IdAnt, ultimoMensaje.timestamp);
            }

            // Done last, so the database work starts only after the window has been updated.
            ActualizarEstadoTags(tagsAProcesar);
        }

        /// <summary>
        /// Runs the database work on a new thread so the reader's callback returns without waiting
        /// for it. Each tag is looked up as a garment by IDTag; a tag with no garment records an
        /// incidence of type -5 against its antenna. All changes are submitted once at the end.
        /// </summary>
        private void ActualizarEstadoTags(IList<TagCapturado> tags)
        {
            List<TagCapturado> tagsToUseInThread = tags.ToList();

            Thread thread = new Thread(() =>
            {
                using (BDDataContext bd = new BDDataContext())
                {
                    foreach (var tag in tags)
                    {
                        var prenda = bd.LAV_Prendas.Where(x => x.IDTag == tag.TagID).FirstOrDefault();
                        if (prenda != null)
                        {
                            LAV_Log log = new LAV_Log
                            {
                                Fecha = tag.TimestampUTC,
                                IDEstado = tag.EstadoID,
                                LAV_Prenda = prenda,
                                IDAntena = tag.AntenaID,
                            };
                        }
                        else
                        {
                            Log(TipoMensajeLog.ERROR, string.Format(Properties.Resources.OnNewNotification_TagNoGuardado, tag.TagID));
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, tag.AntenaID, -5, string.Format(Properties.Resources.OnNewNotification_TagNoGuardado, tag.TagID));
                            PGLog.LogError(string.Format(Properties.Resources.OnNewNotification_TagNoGuardado, tag.TagID));
                        }
                    }

                    bd.SubmitChanges();
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Función que se dispara cada vez que el lector envía un diagnostico del dispositivo
        /// </summary>

        public void OnNewReaderDiagnostic(int error, FEDM.Core.IInfoGroup.ReaderDiagnostic diagnosticData, string remoteIP, uint portNr)
        {
            string linea;
            // Index i holds the status of the antenna on connection i + 1, as
            // ActualizarEstadoAntenas reads it.
            bool[] estadoAntenas = new bool[4];
            if (error != 0)
            {
                Log(TipoMensajeLog.ERROR, string.Format(Properties.Resources.OnNewNotification_NotificacionErrorConcentrador, remoteIP, error));
                return;
            }
            string xml = diagnosticData.GetReport();
            // The antenna lines begin at the first "\t0:" in the report; a report without them
            // changes no state.
            int inicioAntenas = xml.IndexOf("\t0:");
            if (inicioAntenas < 0)
                return;
            xml = xml.Substring(inicioAntenas);

            var sr = new System.IO.StringReader(xml);

            // Reads exactly four lines, one per antenna; a line ending in "No" counts as working
            // and any other ending as faulty.
            for (int i = 0; i < 4; i++)
            {
                linea = sr.ReadLine();
                if (linea.EndsWith("No"))
                {
                    estadoAntenas[i] = true;
                }
                else
                {
                    estadoAntenas[i] = false;
                }
            }

            // The concentrator's last-communication time is set from this report's arrival time.
            ActualizarEstadoConcentrador(remoteIP, estadoAntenas, DateTime.Now);
            ActualizarEstadoAntenas(remoteIP, estadoAntenas);
        }

        /// <summary>
        /// Inputs are only written to the debug log.
        /// </summary>
        public void OnNewInput(int error, byte input, string remoteIP, uint portNr)
        {
            PGLog.LogInfoDebug(string.Format("NEW INPUT: error {0} - input {1} - remoteip {2} - portnr {3}", error, input, remoteIP, portNr));
        }

        /// <summary>
        /// People counter events are ignored.
        /// </summary>
        public void OnNewPeopleCounterEvent(int error, uint counter1, uint counter2, uint counter3, uint counter4, string remoteIP, uint portNr, uint busAddress) { }
        #endregion

        #region ---------------------------- Timers -----------------------------
        /// <summary>
        /// Stops, reloads and restarts, so the next countdown begins only once the reload has
        /// finished, even if a load takes longer than the interval.
        /// </summary>
        private void OnTimerUpdateBD(object sender, ElapsedEventArgs e)
        {
            TimerUpdateBD.Stop();
            CargarRecursosBDEnCache();
            TimerUpdateBD.Start();
        }

        /// <summary>
        /// Clearing the dictionary lets every tag be notified on its next read, whatever its last
        /// notification time.
        /// </summary>
        private void OnTimerUltimasNotificaciones(object sender, ElapsedEventArgs e)
        {
            TimerCleanUltimaDeteccion.Stop();
            lock (UltimaDeteccionNotificadaTag)
                UltimaDeteccionNotificadaTag.Clear();
            if (HabilitaLogs)
            {
                Log(TipoMensajeLog.INFO, Properties.Resources.OnCleanLastNotifications);
            }
            TimerCleanUltimaDeteccion.Start();
        }
        #endregion

        #region ---------------------------- Carga de recursos -----------------------------
        /// <summary>
        /// Reloads the cache under the lock and then asks the window to reload both lists. An
        /// exception is logged as a load error, and the previous cache stays in place because the
        /// swap is the last step of the load.
        /// </summary>
        private void CargarRecursosBDEnCache()
        {
            Log(TipoMensajeLog.INFO, Properties.Resources.BDCache_Cargando);
            try
            {
                lock (_BloqueoRecursos)
                    CargarRecursosHardware();
                UIConcentradoresCargarLista();
                UIAntenasCargarLista();
            }
            catch (Exception ex)
            {
                Log(TipoMensajeLog.ERROR, Properties.Resources.BDCache_Carga_Error);
                Log(TipoMensajeLog.ERROR, ex.ToString());
            }

            Log(TipoMensajeLog.INFO, Properties.Resources.BDCache_Carga_Ok);
        }

        /// <summary>
        /// Builds a new list from all database resources of types -86 and -87 whose service is
        /// LavanderiaUHF. Concentrators already cached keep their reader, new ones get a reader
        /// started, and concentrators no longer loaded have their reader stopped. The list is
        /// swapped in last. The caller holds _BloqueoRecursos.
        /// </summary>
        private void CargarRecursosHardware()
        {
            var nuevaListaRecursosHardware = new List<RecursoHardware>();
            using (var bd = new BDDataContext())
            {
                RecursoHardware rh;
                List<REC_Recurso> recursos = bd.REC_Recursos.Where(r => r.IDTipoRecurso == -86 || r.IDTipoRecurso == -87).ToList();

                foreach (var recurso in recursos)
                {
                    rh = new RecursoHardware();

                    if (recurso.IDTipoRecurso == -86)
                    {
                        rh.ConfigRecurso = (Concentrador_ID_ISC_LRU1002_EU)recurso.LeerConfiguracion();
                        // Resources with another service are left out of the new list, so a
                        // concentrator switched away here also loses its reader below.
                        if (!(((Concentrador_ID_ISC_LRU1002_EU)rh.ConfigRecurso).Servicio == Concentrador_ID_ISC_LRU1002_EU.ServicioConcentrador.LavanderiaUHF))
                        {
                            continue;
                        }
                        // Reusing the reader keeps the connection open across reloads; starting it
                        // again would open a second reader for the same concentrator.
                        if (ListaRecursosHardware.Any(x => x.IDRecurso == recurso.ID))
                        {
                            rh.Reader = ListaRecursosHardware.Where(x => x.IDRecurso == recurso.ID).First().Reader;
                        }
                        else
                        {
                            Log(TipoMensajeLog.INFO, string.Format(Properties.Resources.Reader_Iniciando_InfoConcentrador, rh.PuertoReader, rh.IDRecurso));
                            rh.IniciarReader(BufferSize, this, Ack);
                        }
                    }
                    else
                    {
                        rh.ConfigRecurso = (Antena_ABGSystems)recurso.LeerConfiguracion();
                        if (!(((Antena_ABGSystems)rh.ConfigRecurso).Servicio == Concentrador_ID_ISC_LRU1002_EU.ServicioConcentrador.LavanderiaUHF))
                        {
                            continue;
                        }
                    }

                    rh.Recurso = recurso;
                    rh.IDRecurso = recurso.ID;
                    rh.IDTipoRecurso = recurso.IDTipoRecurso;
                    rh.IDRecursoPadre = recurso.IDRecursoPadre;
                    rh.IDZona = recurso.IDZona;
                    nuevaListaRecursosHardware.Add(rh);
                }
            }

            // Only concentrators have readers to stop; antennas that disappear are simply left
            // out.
            foreach (var recurso in ListaRecursosHardware)
            {
                if (!nuevaListaRecursosHardware.Any(x => x.IDRecurso == recurso.IDRecurso))
                {
                    if (recurso.IDTipoRecurso == -86)
                    {
                        recurso.StopReader();
                    }
                }
            }

            ListaRecursosHardware = nuevaListaRecursosHardware;
        }
        #endregion

        #region  ---------------------------- FUNCIONES READERS -----------------------------
        /// <summary>
        /// Returns the reader of the first LavanderiaUHF concentrator with that port, or null when
        /// none matches.
        /// </summary>
        private ReaderModule BuscarReaderOrigen(string remoteIP, uint portNr)
        {
            return ListaRecursosHardware_Concentradores.FirstOrDefault(rh => rh.PuertoReader == portNr)?.Reader;
        }

        /// <summary>
        /// Looks for the first port above the highest-ID concentrator's port that no concentrator
        /// uses, then starts a reader on the given resource.
        /// </summary>
        private void IniciarReaderNuevaInstalacion(RecursoHardware rh)
        {
            // Last throws when there are no concentrators in the cache.
            int puertoLibre = ListaRecursosHardware_Concentradores.Last().PuertoReader + 1;

            while (ListaRecursosHardware_Concentradores.Any(x => x.PuertoReader == puertoLibre))
            {
                puertoLibre++;
            }

            rh.IniciarReader(BufferSize, this, Ack);
        }

        private void SetConfiguracionAntenas(RecursoHardware rh)
        {
            return;
        }

        /// <summary>
        /// Converts a one-hot antenna mask to the 1-based antenna number: 1 gives 1, 2 gives 2, 4
        /// gives 3 and 8 gives 4. With several bits set the result comes from the highest one, for
        /// example 3 gives 2.
        /// </summary>
        private int GetNumAntena(byte maskedNum)
        {
            // Desenmascarar el número de antena.
            // Cada antena se mapea en un número de bit (del 0 al 3). Al bit sólo está activo los bits de las antenas que leen.
            return (int)Math.Log(maskedNum, 2) + 1;
        }
        #endregion

        #region ---------------------------- Eventos y Log -----------------------------

        public event EventHandler<TagUHFEnCampoEventArgs> TagsDetectados;

        /// <summary>
        /// Diccionario donde se guarda la última vez que se notificó un tag para evitar duplicidades de tags.
        /// Reader notifications and the clearing timer reach it on their own threads, under a lock on it.
        /// </summary>
        private Dictionary<String, DateTime> UltimaDeteccionNotificadaTag = new Dictionary<string, DateTime>();

        /// <summary>
        /// Método que escribe un registro de texto en el log en función de la gravedad del evento que se registra.
        /// </summary>
        /// <param name="tipo">Gravedad del message</param>
        /// <param name="mensaje">Mensaje a registrar.</param>
        internal void Log(TipoMensajeLog tipo, String mensaje)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.EscribirMensaje(tipo, mensaje);
                }));
            }
        }
        #endregion

        #region ---------------------------- Funciones UI -----------------------------

        /// <summary>
        /// Every UI helper below waits on Invoke for the window thread, so a caller holding a lock
        /// keeps it until the window has finished.
        /// </summary>
        private void UIConcentradoresCargarLista()
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.Concentradores_CargarLista();
                }));
            }
        }

        private void UIConcentradorActualizarInfoConfiguracion(RecursoHardware con)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.Concentrador_ActualizarInfoConfiguracion(con);
                }));
            }
        }

        private void UIConcentradorActualizarEstado(int idRecurso, bool[] estadoAntenas)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.Concentrador_SetEstado(idRecurso, estadoAntenas);
                }));
            }
        }

        private void UIConcentradorActualizarUltimaComunicacion(int idRecurso, DateTime timestamp)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.Concentrador_SetUltimaComunicacion(idRecurso, timestamp);
                }));
            }
        }

        private void UIConcentradorActualizarObservaciones(int idRecurso, String obs)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.Concentrador_SetObservaciones(idRecurso, obs);
                }));
            }
        }

        private void UIAntenasCargarLista()
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.Antenas_CargarLista();
                }));
            }
        }

        private void UIAntenasActualizarInfoConfiguracion(RecursoHardware ant)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.Antena_ActualizarInfoConfiguracion(ant);
                }));
            }
        }
        private void UIAntenasActualizarEstado(int idRecurso, EstadosDispositivo estado)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.Antena_SetEstado(idRecurso, estado);
                }));
            }
        }

        private void UIAntenasActualizarUltimoMensaje(int idRecurso, DateTime timestamp)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() =>
                {
                    _Ventana.Antena_SetUltimosMensajes(idRecurso, timestamp);
                }));
            }
        }
        #endregion

        /// <summary>
        /// Sets each antenna under the concentrator with this IP to working or error from the
        /// diagnostic flags, using its ConexionConcentrador minus one as the index; connection 2
        /// reads estadoAntenas[1].
        /// </summary>
        private void ActualizarEstadoAntenas(string remoteIP, bool[] estadoAntenas)
        {
            var idConcentrador = ListaRecursosHardware_Concentradores.Where(c => ((Concentrador_ID_ISC_LRU1002_EU)c.ConfigRecurso).IPConcentrador == remoteIP).FirstOrDefault()?.IDRecurso;
            if (idConcentrador.HasValue)
            {
                foreach (var recursoAntena in ListaRecursosHardware_Antenas.Where(a => a.IDRecursoPadre == idConcentrador))
                {
                    int numAntena = ((Antena_ABGSystems)recursoAntena.ConfigRecurso).ConexionConcentrador;
                    UIAntenasActualizarEstado(recursoAntena.IDRecurso, estadoAntenas[numAntena - 1] ? EstadosDispositivo.Funcionando : EstadosDispositivo.Error); ;
                }
            }
        }

        /// <summary>
        /// Sends the four antenna flags and the report time to the concentrator's row; an IP that
        /// matches no cached concentrator changes nothing.
        /// </summary>
        private void ActualizarEstadoConcentrador(string remoteIP, bool[] estadoAntenas, System.DateTime timestamp)
        {
            var idConcentrador = ListaRecursosHardware_Concentradores.Where(c => ((Concentrador_ID_ISC_LRU1002_EU)c.ConfigRecurso).IPConcentrador == remoteIP).FirstOrDefault()?.IDRecurso;
            if (idConcentrador.HasValue)
            {
                UIConcentradorActualizarEstado(idConcentrador.Value, estadoAntenas);
                UIConcentradorActualizarUltimaComunicacion(idConcentrador.Value, timestamp);
            }
        }
    }
}
