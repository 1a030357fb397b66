/*
 * Periodic checks and conversions for the residential alarm service. On the fast timer side, smart
 * terminals are checked for overdue downloads, and the RFID access-card table is rebuilt from the
 * database. Each card gets a profile and becomes a 6-byte entry. The entries are merged against
 * the previous table so unchanged cards keep their slots, and the result is stored in
 * _TarjetasAtencion, serialized and announced to the server only when something differs. The
 * one-minute timer fires due notices until none is due, expires timed-out pending actions, reports
 * overdue ones once and checks the lifetime of the rest, while static helpers turn database rows
 * into notice and action objects.
 */
#region Importaciones
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Timers;
using System.Data.Linq;
using PGNucleo;
using System.Windows.Forms;
using BD;
using System.Resources;
using System.Windows;
using System.Linq;
using PGNucleo.Clases;
using Servicio_AlarmasResidenciales.Properties;
using Servicio_AlarmasResidenciales.Clases;
using PAComun;
using PAComun.ServicioAlarmas;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using System.Security.Cryptography;
using PAComun.Clases.NewSistemaCodificaciones;
using PAComun.SistemaAvisos;
using System.Globalization;
using System.Xml.Serialization;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using System.Net.Http;
using PAComun.ConfiguracionRecursosXML;
using static PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos;
using System.Net.NetworkInformation;
#endregion

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
        #region Estructura del servicio
        #region ServicioAlarmas_EjecutarTimer0_1s
        /// <summary>
        /// Maps an alarm type to the configuration flag that turns on "sigueme" for it. MEDICA,
        /// INFARTO and PGCAIDADUSUARIO share the medical flag, and any type not listed returns
        /// false.
        /// </summary>
        bool UsaSigueme(SBA_TipoAlarma.EnumTipoSistema tAlarma)
        {
            switch (tAlarma)
            {
                case SBA_TipoAlarma.EnumTipoSistema.ALARMA: return MiConfiguracion.ActivarSiguemeNormal;
                case SBA_TipoAlarma.EnumTipoSistema.MEDICA:
                case SBA_TipoAlarma.EnumTipoSistema.INFARTO:
                case SBA_TipoAlarma.EnumTipoSistema.PGCAIDADUSUARIO: return MiConfiguracion.ActivarSiguemeMedico;
                case SBA_TipoAlarma.EnumTipoSistema.BANIO: return MiConfiguracion.ActivarSiguemeBanyo;
                case SBA_TipoAlarma.EnumTipoSistema.MONITOR: return MiConfiguracion.ActivarSiguemeMonitor;
                case SBA_TipoAlarma.EnumTipoSistema.AYUDA: return MiConfiguracion.ActivarSiguemeAyuda;
                default: return false;
            }
        }

        /// <summary>
        /// Raises a pending-state incidence for each smart physical terminal whose last recorded
        /// download is older than MaximoHorasSinDescarga hours. Terminals with no download row are
        /// skipped, so one that has never downloaded raises nothing. An overdue terminal gets
        /// REC_CrearNuevaIncidencia called again on every pass until its download date moves.
        /// </summary>
        void ComprobacionDescargas()
        {
            try
            {
                using (var dc = new BDDataContext())
                {
                    foreach (var terminal in (from x in dc.REC_Recursos
                                             where x.IDTipoRecurso == (int)REC_TipoRecurso.EnumTipoSistema.TERMINALFISICO_INTELIGENTE
                                             select x).ToList())
                    {
                        DateTime? ultimaDescarga = null;
                        var ultimasDescargas = from x in dc.SAT_TerminalUltimaDescargas where x.IDRecurso == terminal.ID select x;
                        // Only the first matching download row is read, and no ordering is applied
                        // to choose it.
                        var ultima = ultimasDescargas.FirstOrDefault();
                        if (ultima != null)
                        {
                            ultimaDescarga = ultima.FechaUltimaDescarga;
                        }
                        if (ultimaDescarga != null)
                        {
                            // Example: with MaximoHorasSinDescarga = 24 and a last download 30
                            // hours ago, 30 > 24 and an incidence is created. At exactly 24 hours
                            // nothing happens.
                            if ((DateTime.Now - ultimaDescarga.Value).TotalHours > MiConfiguracion.MaximoHorasSinDescarga)
                            {
                                //Si no se ha descargado en el tiempo máximo configurado se genera la incidencia.
                                ExtensionBD.LeerConfiguracion(terminal);
                                // The incidence is written through its own context and submitted
                                // at once, so each terminal's incidence is saved separately from
                                // the others.
                                using (var dc2 = new BDDataContext())
                                {
                                    dc2.REC_CrearNuevaIncidencia(DateTime.Now, terminal.ID, unchecked((int)REC_TipoIncidencia.EnumTipoSistema.TOMAESTADOPENDIENTE),
                                    Resources.Servicio_AlarmasResidenciales_Terminal + " " + terminal.Descripcion + ". " + Resources.Servicio_AlarmasResidenciales_NSerie + " " + terminal.NSerie);
                                    dc2.SubmitChanges();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the scan of the remaining terminals until the next call; it
                // is only logged.
                PGLog.LogError("Error en servicio " + "[" + Nombre + "]" + ": " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Encodes each tag/profile pair as a 6-byte entry: the low 40 bits of the tag in
        /// big-endian order, then the profile byte. Example: tag 0x0102030405 with profile 3 gives
        /// {01,02,03,04,05,03}, and bits above the 40th are dropped. An empty list yields an empty
        /// table, never null, and no end marker is added here.
        /// </summary>
        static TablaAcceso ConstruirTablaTags(List<ParTag> tags)
        {
            TablaAcceso packet = new TablaAcceso(new List<byte[]>());
            foreach (var item in tags)
            {
                byte[] elem = new byte[6];//Tag (5 bytes) + perfil (1 byte)
                ulong Tag = item.Tag;
                elem[0] = (byte)((Tag >> 32) & 0xff);
                elem[1] = (byte)((Tag >> 24) & 0xff);
                elem[2] = (byte)((Tag >> 16) & 0xff);
                elem[3] = (byte)((Tag >> 8) & 0xff);
                elem[4] = (byte)((Tag >> 0) & 0xff);
                elem[5] = item.Perfil;
                packet.Elementos.Add(elem);
            }
            return packet;
        }
        /// <summary>
        /// Reverses the 5-byte layout by reading the first five bytes big-endian, so
        /// {01,02,03,04,05,…} gives 0x0102030405. Arrays shorter than 5 bytes return 0, which the
        /// merge treats as an empty slot.
        /// </summary>
        static ulong ConvierteATag(byte[] valor)
        {
            if (valor.Length < 5) return 0;
            return (((ulong)valor[0]) << 32) + (((ulong)valor[1]) << 24) + (((ulong)valor[2]) << 16) + (((ulong)valor[3]) << 8) + (valor[4]);
        }
        /// <summary>
        /// Deep copy, so zeroing slots or changing profiles in the merged table never alters the
        /// byte arrays of the previous table it is compared against.
        /// </summary>
        static List<byte[]> Clonar(List<byte[]> original)
        {
            List<byte[]> copia = new List<byte[]>();
            foreach(var elemento in original)
            {
                var copiaElemento = new byte[elemento.Length];
                Array.Copy(elemento, copiaElemento, elemento.Length);
                copia.Add(copiaElemento);
            }
            return copia;
        }
        /// <summary>
        /// Merges the new card list into the previous table so existing cards keep their positions.
        /// Cards that were removed are zeroed in place, and new cards fill the lowest freed slot or
        /// are appended. Cards present in both tables only get their profile byte updated. The
        /// result always ends with one all-0xff entry as end marker, and stable positions mean an
        /// unchanged card set reproduces the previous table exactly.
        /// </summary>
        static TablaAcceso TablaTagsOptimizada(List<byte[]> tags, List<byte[]> tagsAnt)
        {
            List<byte[]> tablaElementos = Clonar(tagsAnt);
            List<int> nullIndices = new List<int>();

            //quitando indicador final si existe
            if (tablaElementos.Count > 0 && tablaElementos[tablaElementos.Count - 1][0] == 0xff &&
                tablaElementos[tablaElementos.Count - 1][1] == 0xff &&
                tablaElementos[tablaElementos.Count - 1][2] == 0xff &&
                tablaElementos[tablaElementos.Count - 1][3] == 0xff &&
                tablaElementos[tablaElementos.Count - 1][4] == 0xff &&
                tablaElementos[tablaElementos.Count - 1][5] == 0xff)
            {
                // The previous end marker is removed here and added again at the end, so it is
                // never taken for a card slot.
                tablaElementos.RemoveAt(tablaElementos.Count - 1);
            }

            //comprobar elementos eliminados
            for (int i = 0; i < tablaElementos.Count; i++)
            {
                var elemento = tablaElementos[i];
                var tagElemento = ConvierteATag(elemento);
                bool encontrado = false;
                // Slots that are already empty are only recorded as free, in ascending index
                // order, and are not matched against the new tags.
                if (tagElemento==0|| tagElemento== 0xfffffffff)
                {
                    nullIndices.Add(i);
                    continue;
                }
                for (int j = 0; j < tags.Count; j++)
                {
                    if (ConvierteATag(tags[j]) == tagElemento)
                    {
                        encontrado = true;
                        break;
                    }
                }
                if (!encontrado)
                {
                    // A card that is no longer present is replaced by a zero-filled array of the
                    // same length, which frees its position for a new card below.
                    tablaElementos[i] = new byte[tablaElementos[i].Length];//Poner a 0 para que se borre
                    nullIndices.Add(i);
                }
            }
            //comprobar elementos añadidos
            for (int i = 0; i < tags.Count; i++)
            {
                var elemento = tags[i];
                var tagElemento = ConvierteATag(elemento);
                // An end marker inside the new list is skipped rather than merged as a card.
                if (tagElemento == 0xffffffffff)//Es el indicador de final de lista
                {
                    continue;
                }
                bool encontrado = false;
                int posElem = 0;
                for (; posElem < tablaElementos.Count; posElem++)
                {
                    if (ConvierteATag(tablaElementos[posElem]) == tagElemento)
                    {
                        encontrado = true;
                        break;
                    }
                }
                if (!encontrado)
                {
                    // Free slots are used in the order they were found. Example: previous slots
                    // A,B,C with B gone and D new give A,D,C followed by the end marker.
                    if (nullIndices.Count != 0)//Se reutiliza una posición libre si hay. Si no, se alarga la lista
                    {
                        var indiceLibre = nullIndices[0];
                        nullIndices.RemoveAt(0);
                        // The new entry's array is stored as it is, without copying.
                        tablaElementos[indiceLibre] = tags[i];
                    }
                    else
                    {
                        tablaElementos.Add(tags[i]);
                    }
                }
                else//comprobar si ha cambiado de perfil
                {
                    // Only the profile byte is overwritten. Because the table was cloned, the
                    // previous table still holds the old profile for the comparison in
                    // AlgunCambio.
                    tablaElementos[posElem][5] = tags[i][5];
                }
            }
            tablaElementos.Add(new byte[6].Select(Byte => (byte)0xff).ToArray());//Indicador final: 0xffffffffffff
            return new TablaAcceso(tablaElementos);
        }
        /// <summary>
        /// Byte-by-byte equality; arrays of different lengths are never equal.
        /// </summary>
        static bool CompararElemento(byte[] e1, byte[] e2)
        {
            if (e1.Length != e2.Length) return false;
            for (int i = 0; i < e1.Length; i++)
            {
                if (e1[i] != e2[i]) return false;
            }
            return true;
        }
        /// <summary>
        /// A null previous table with a non-null new one counts as a change, while a null new table
        /// never does. Otherwise any difference in entry count, or in any byte of any entry at the
        /// same index, is a change.
        /// </summary>
        static bool AlgunCambio(TablaAcceso anterior, TablaAcceso nueva)
        {
            if (anterior == null && nueva != null) return true;
            if (nueva == null) return false;
            if (anterior.Elementos.Count != nueva.Elementos.Count) return true;
            for (int i = 0; i < anterior.Elementos.Count; i++)
            {
                if (!CompararElemento(anterior.Elementos[i], nueva.Elementos[i]))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Collects every temporary RFID device assigned to a person, gives each one the profile of
        /// its person's strongest permission, builds the access table and merges it with the
        /// previous one. Only on a difference is the table replaced, persisted and announced.
        /// </summary>
        void ComprobacionTarjetasAtender()
        {
            try
            {
                //Localizar tarjetas activas
                List<ParTag> parTags = new List<ParTag>();

                //Determinar permisos de cada una

                using (BDDataContext dc = new BDDataContext())
                {
                    foreach (var terminal in from x in dc.REC_Recursos
                                             where x.IDTipoRecurso == unchecked((int)REC_TipoRecurso.EnumTipoSistema.DISPOSITIVOTEMPORAL_RFID) &&
                                             x.PAC_Persona != null
                                             select x)
                    {
                        if (ExtensionBD.LeerConfiguracion(terminal) is Dispositivo_RFID configuracion)
                        {
                            // Permissions are checked in priority order: medical alarms (3) beats
                            // alarms (1), which beats creating tasks (2). A person with none of
                            // these is left out of the table.
                            byte perfil = 0;//Atender alarmas: 1   Crear tareas: 2   Atender alarmas médicas: 3
                            if (PuedeAtenderAlarmasMedico(dc, terminal.PAC_Persona.ID))
                            {
                                perfil = 3;
                            }
                            else if (PuedeAtenderAlarmas(dc, terminal.PAC_Persona.ID))
                            {
                                perfil = 1;
                            }
                            else if (PuedeCrearTarea(dc, terminal.PAC_Persona.ID))
                            {
                                perfil = 2;
                            }
                            else
                            {
                                continue;
                            }
                            ParTag test = new ParTag();


                            try
                            {
                                // CodigoRFID is parsed as hexadecimal, so "0102030405" gives
                                // 0x0102030405. A code that fails to parse is silently skipped,
                                // and that card simply does not appear.
                                test.Tag = ulong.Parse(configuracion.CodigoRFID, NumberStyles.HexNumber);
                                test.Perfil = perfil;
                                parTags.Add(test); 
                            }
                            catch
                            { }
                        }
                    }
                }

                // ConstruirTablaTags never returns null, so only _TarjetasAtencion decides the
                // merge. On the first run there is no previous table, and the raw table without
                // end marker is used.
                TablaAcceso tablaAcceso = ConstruirTablaTags(parTags);
                if (tablaAcceso != null && _TarjetasAtencion != null)
                {
                    tablaAcceso = TablaTagsOptimizada(tablaAcceso.Elementos, _TarjetasAtencion.Elementos);
                }

                //Actualizar tarjetas de atencion alarmas
                if (AlgunCambio(_TarjetasAtencion, tablaAcceso))
                {
                    // The table is replaced first, then persisted by SerializarTarjetas and
                    // announced to the server. With no change, nothing is stored or sent.
                    _TarjetasAtencion = tablaAcceso;
                    SerializarTarjetas();
                   
                    EnviarEventoAServidor(this, new NotificarCambioTarjetasAtencion());
                }
            }
            catch (Exception ex)
            {
                PGLog.LogError("Error en servicio " + "[" + Nombre + "]" + ": " + ex.Message, ex);
            }
        }
        /// <summary>
        /// Finds the presence record to link to an attention, trying one of three sources in this
        /// order. First comes an explicit presence GUID, then the worker's presence in that room at
        /// the attention date. Last is an open anonymous presence in the room, using worker type
        /// medical help for blue-button presses and floor staff otherwise. Returns null when the
        /// chosen lookup finds nothing, and the remaining sources are not tried. A malformed
        /// IdPresenciaFin makes Guid.Parse throw.
        /// </summary>
        int? AsociarPresenciaAAtencion(BDDataContext dc, Atencion atencion)
        {
            if (!string.IsNullOrEmpty(atencion.IdPresenciaFin))
            {
                Guid gPres = Guid.Parse(atencion.IdPresenciaFin);
                return _GestorPresencias.GetIDPresenciaPorGuid(dc, gPres);
            }
            else if (atencion.IDPersona != null)
            {
                var pres = _GestorPresencias.GetPresenciaDeTrabajadorEnFecha(dc, atencion.IDPersona.Value,
                    atencion.IDHabitacion, atencion.FechaAtencion);
                if (pres == null) return null;
                return pres.ID;
            }
            else
            {
                var pres = _GestorPresencias.GetPresenciaAbiertaAnonimaPorIdZona(dc, atencion.IDHabitacion,
                    atencion.EsPulsacionBotonAzul
                    ? unchecked(SBA_TipoTrabajador.EnumTipoSistema.AUXILIO_MEDICO)
                    : unchecked(SBA_TipoTrabajador.EnumTipoSistema.PERSONAPLANTA), atencion.FechaAtencion);
                if (pres == null) return null;
                return pres.ID;
            }
        }
        #endregion

        #region ServicioAlarmas_EjecutarTimer1m
        private void CrearSalidaTiempoHabitacion(int idTerminal, DateTime fechaSalida)
        {
        }
        #endregion

        #region Configuracion
        internal bool AtencionCierraPresenciaAlarmaEnHabitacion(Atencion atencion)
        {
            return atencion.AccionActividad == TipoAccionActividad.CANCELAR_PRESENCIA_ALARMA_HAB;
        }
        #endregion

        #region Configuración:

        void ServicioAlarmas_EjecutarTimer1m()
        {
            // Master tables are refreshed through the shared _DC context before any notice is
            // processed.
            ActualizarTablasMaestrasDeBD(_DC);

            //Disparar los avisos programados mientras quede alguno pendiente de disparo
            using (var dc = new BDDataContext())
            {
                List<SAAviso> avisosADisparar;
                // The query runs again after each pass, so the loop ends only when
                // GestionarDisparoAviso leaves every fired notice no longer due.
                while ((avisosADisparar = (from av in _AvisosVivos
                                           where av.Aviso.Programacion.DebeDispararse()
                                           select av.Aviso).ToList()).Count != 0)
                {
                    foreach (var aviso in avisosADisparar)
                    {
                        GestionarDisparoAviso(aviso, dc, true);
                    }
                }
            }

            //Acciones pendientes caducadas
            var accionesConCaducidad = AccionesPendientes.Where(a => ConfiguracionTipoAccionDeIDTipoAccion(a.IDTipoAccion).TCaducidadMinutos > 0);
            // Expiry is measured from the firing time when there is no expected end date, and from
            // that end date otherwise. Example: with 30 minutes, an action fired at 10:00 with no
            // end date expires after 10:30; one with an end date of 11:00 expires after 11:30.
            // Distinct keeps an action from appearing twice.
            var accionesCaducadas = accionesConCaducidad
                .Where(a => a.FechaFinEsperada == null &&
                    DateTime.Now > a.DisparoAviso.Fecha.AddMinutes(ConfiguracionTipoAccionDeIDTipoAccion(a.IDTipoAccion).TCaducidadMinutos.Value))
                .Union(accionesConCaducidad
                .Where(a => a.FechaFinEsperada != null &&
                    DateTime.Now > a.FechaFinEsperada.Value.AddMinutes(ConfiguracionTipoAccionDeIDTipoAccion(a.IDTipoAccion).TCaducidadMinutos.Value)))
                .Distinct()
                .ToList();
            // Each expired action is closed as performed by the system, with a wait-time-exceeded
            // note. It is executed locally first and then broadcast as the same event.
            foreach (var accionCaducada in accionesCaducadas)
            {
                SAEvento_RealizarAccion eventoRealizar = new SAEvento_RealizarAccion();
                eventoRealizar.AccionRealizada = new SAAccion_Realizada();
                eventoRealizar.AccionRealizada.DisparoAviso = accionCaducada.DisparoAviso;
                eventoRealizar.AccionRealizada.IDAccionPendiente = accionCaducada.IDAccionPendiente;
                eventoRealizar.AccionRealizada.IDTipoAccion = accionCaducada.IDTipoAccion;
                eventoRealizar.AccionRealizada.FechaFinEsperada = accionCaducada.FechaFinEsperada;
                eventoRealizar.AccionRealizada.Realizador = new SAActorAviso_Sistema();
                eventoRealizar.AccionRealizada.Observaciones = Resources.GeneradorAvisos_TiempoDeEsperaSuperado;
                EjecutarEvento_RealizarAccion(eventoRealizar, true);
                EnviarEvento(eventoRealizar, null);
            }

            //Acciones pendientes con fecha fin esperada superada y aún no notificadas
            foreach (var accionSuperada in AccionesPendientes.Where(a => a.FechaFinEsperadaSuperada && !a.NotificadoFechaFinEsperadaSuperada))
            {
                string mensaje = string.Format("Realizando acción con Fech.Fin.Esp supeada: : IDAviso={0}. IDDisparo={1}. Disparo={2}. Accion={3}. FFE={4}",
                    accionSuperada.DisparoAviso.IDAviso, accionSuperada.DisparoAviso.IDDisparoAviso, accionSuperada.DisparoAviso.Fecha.ToString(),
                    accionSuperada.IDTipoAccion, accionSuperada.FechaFinEsperada.ToString());
                PGLog.LogInfo(mensaje);
                SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, mensaje);
                // The flag is set before the event goes out, so each overdue action is reported
                // only once across ticks.
                accionSuperada.NotificadoFechaFinEsperadaSuperada = true;
                SAEvento_FechaFinEsperadaSuperada eventoSuperada = new SAEvento_FechaFinEsperadaSuperada();
                eventoSuperada.AccionPendiente = accionSuperada;
                eventoSuperada.Destinos = ObtenerPGDestinos(accionSuperada.Destinos);
                eventoSuperada.Mantener = false;
                EnviarEvento(eventoSuperada, null);
                EjecutarEvento_FechaFinEsperaSuperada(eventoSuperada);
            }

            //Comprobar la vida de los avisos que no deben dispararse
            foreach (var aviso in (from av in _AvisosVivos
                                   where !av.Aviso.Programacion.DebeDispararse()
                                   select av.Aviso).ToList())
            {
                ComprobarVidaAviso(aviso);
            }
        }
        private Clases.AvisoVivo AvisoVivoDeIDAviso(int idAviso)
        {
            // Returns null when no live notice has that ID.
            return this._AvisosVivos.FirstOrDefault(av => av.Aviso.IDAviso == idAviso);
        }
        private Clases.AvisoVivo AvisoVivoDeIDDisparoAviso(int idDisparoAviso)
        {
            // Matches the notice whose list of firings contains the given firing ID, or returns
            // null.
            return this._AvisosVivos.FirstOrDefault(a => (from dp in a.Disparos select dp.Disparo.IDDisparoAviso).Contains(idDisparoAviso));
        }

        static Clases.AvisoVivo AvisoVivoDeBD(SBA_Aviso bdAviso)
        {
            return new Clases.AvisoVivo { Aviso = AvisoDeBD(bdAviso) };
        }
        static PAComun.SistemaAvisos.SAAviso AvisoDeBD(SBA_Aviso bdAviso)
        {
            return PAComun.SistemaAvisos.SAAviso.DeBD(bdAviso, null);
        }
        /// <summary>
        /// Builds the in-memory pending action from its row. NotificarDisparo is true while the
        /// firing is at most MAX_TIEMPO_NOTIFICACION_AVISOS hours old. Example: with a 2-hour
        /// limit, a firing 3 hours old gives false.
        /// </summary>
        public static SAAccion_Pendiente AccionPendienteDeBD(SBA_AccionPendiente bdAccionPendiente)
        {
            SAAccion_Pendiente accionPendiente = new SAAccion_Pendiente();
            // Destinations are stored as XML and deserialized only when the column has a value;
            // otherwise they stay unset.
            if (bdAccionPendiente.Destinos != null) accionPendiente.Destinos = (List<SAActorAviso>)PGObjetoSerializableXML.Deserializar(typeof(List<SAActorAviso>), bdAccionPendiente.Destinos.ToString());
            accionPendiente.IDAccionPendiente = bdAccionPendiente.ID;
            accionPendiente.DisparoAviso = new SADisparoAviso
            {
                IDAviso = bdAccionPendiente.SBA_DisparoAviso.IDAviso,
                Fecha = bdAccionPendiente.SBA_DisparoAviso.Fecha,
                IDDisparoAviso = bdAccionPendiente.SBA_DisparoAviso.ID,
                NotificarDisparo = bdAccionPendiente.SBA_DisparoAviso.Fecha.AddHours(MAX_TIEMPO_NOTIFICACION_AVISOS) >= DateTime.Now
            };
            accionPendiente.IDTipoAccion = bdAccionPendiente.IDTipoAccion;
            accionPendiente.Fecha = bdAccionPendiente.Fecha;
            accionPendiente.FechaFinEsperada = bdAccionPendiente.FechaFinEsperada;
            return accionPendiente;
        }
        public static SAAccion_Realizada AccionRealizadaDeBD(SBA_AccionRealizada bdAccionRealizada)
        {
            SAAccion_Realizada accionRealizada = new SAAccion_Realizada();
            accionRealizada.Fecha = bdAccionRealizada.Fecha;
            accionRealizada.Realizador = SAActorAviso.De(
                (SATipoActor)bdAccionRealizada.IDTipoRealizador, bdAccionRealizada.IDRealizador);
            // The motive ID and the decoded motive are only filled when the row has one.
            if (bdAccionRealizada.IDMotivoAccion != null)
            {
                accionRealizada.IDMotivoAccion = bdAccionRealizada.IDMotivoAccion;
                accionRealizada.Motivo = SAMotivoCodificacion.DeBD(bdAccionRealizada.SBA_TipoMotivoAccion,
                new UsoDelTipoMotivoAccion(bdAccionRealizada.SBA_DisparoAviso), true);
            }

            // A performed action read from the database is never linked back to a pending action.
            accionRealizada.IDAccionPendiente = null;
            accionRealizada.IDRecursoMedio = bdAccionRealizada.IDRecursoMedio;
            accionRealizada.IDTipoAccion = bdAccionRealizada.IDTipoAccion;
            accionRealizada.Observaciones = bdAccionRealizada.Observaciones;
            // Referencia is filled only when IDReferencia is present, and IDTipoReferencia is then
            // read with .Value.
            if (bdAccionRealizada.IDReferencia != null)
                accionRealizada.Referencia = SAActorAviso.De(
                (SATipoActor)bdAccionRealizada.IDTipoReferencia.Value, bdAccionRealizada.IDReferencia.Value);
            accionRealizada.DisparoAviso = new SADisparoAviso
            {
                IDAviso = bdAccionRealizada.SBA_DisparoAviso.IDAviso,
                Fecha = bdAccionRealizada.SBA_DisparoAviso.Fecha,
                IDDisparoAviso = bdAccionRealizada.SBA_DisparoAviso.ID,
                NotificarDisparo = bdAccionRealizada.SBA_DisparoAviso.Fecha.AddHours(MAX_TIEMPO_NOTIFICACION_AVISOS) >= DateTime.Now
            };
            return accionRealizada;
        }


        #endregion

        #endregion
    }
}
