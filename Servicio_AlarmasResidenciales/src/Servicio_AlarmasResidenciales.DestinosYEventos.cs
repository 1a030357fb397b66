/*
 * Maps alarm actors to event destinations, adds supervisor or all-workers destinations to outgoing
 * user events, and creates pending actions for alarm triggers. Actor lookups use the cached
 * _GruposTrabajador and _Trabajadores lists, and reload them from the database once when an ID is
 * not found. CrearAccionPendiente stores a row first so that its ID can key the event. It then
 * replaces the trigger's in-memory pending actions under a lock on _AvisosVivos, sends the event
 * if asked to, and runs it locally. The TipoAccion methods walk the active action types of an
 * alarm type in Orden order and skip those listed in the alarm's AccionesNoPermitidas.
 */
using BD;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System.Windows.Forms;
using System.Data.Linq.Mapping;
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Xml.Linq;
using PGNucleo;
using PAComun;
using PAComun.SistemaAvisos;
using Eventos;
using PGNucleo.Clases.Eventos.PGDestino;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
        /// <summary>
        /// A worker group maps to a profile destination through its IDPerfil, and a worker maps to
        /// a user destination through its IDUsuario. A resource's actor ID is passed straight
        /// through as the client PC. Returns null for any other actor type, or when the group or
        /// worker is still missing after the cache reload.
        /// </summary>
        PGDestino ObtenerPGDestino(SAActorAviso actorAviso)
        {
            if (actorAviso is SAActorAviso_GrupoTrabajador)
            {
                Clases.DestinoGrupoTrabajador grupoTrabajador = _GruposTrabajador.FirstOrDefault(t => t.IDGrupo == actorAviso.ID);

                if (grupoTrabajador == null)
                {
                    using (BDDataContext dc = new BDDataContext())
                    {
                        // Refreshes the cached groups and searches again, so a group added to the
                        // database after startup is still resolved. The context is disposed right
                        // after the second search.
                        ActualizarGruposTrabajadorDeBD(dc);

                        grupoTrabajador = _GruposTrabajador.FirstOrDefault(t => t.IDGrupo == actorAviso.ID);

                        if (grupoTrabajador == null)
                            return null;
                    }
                }

                return new PGDestino_Perfil(grupoTrabajador.IDPerfil);
            }
            else if (actorAviso is SAActorAviso_Trabajador)
            {
                Clases.DestinoTrabajador trabajador = _Trabajadores.FirstOrDefault(t => t.IDTrabajador == actorAviso.ID);

                if (trabajador == null)
                {
                    using (BDDataContext dc = new BDDataContext())
                    {
                        ActualizarTrabajadoresDeBD(dc);

                        trabajador = _Trabajadores.FirstOrDefault(t => t.IDTrabajador == actorAviso.ID);

                        if (trabajador == null)
                            return null;
                    }
                }

                return new PGDestino_Usuario(trabajador.IDUsuario);
            }
            else if (actorAviso is SAActorAviso_Recurso)
            {
                return new PGDestino_PCCliente(actorAviso.ID);
            }
            else if (actorAviso is SAActorAviso_TodosTrabajadores)
            {
                return new PGDestino_Todos();
            }
            else
                return null;
        }

        SAConfiguracionTipoAviso ConfiguracionTipoAvisoDeAviso(SAAviso aviso)
        {
            // Returns null when the alarm type is not in the cache. Otherwise it returns whatever
            // LeerConfiguracion yields for that type.
            var tipoAviso = _SBA_TipoAvisos.FirstOrDefault(t => t.ID == aviso.IDTipoAviso);
            if (tipoAviso == null)
                return null;

            return tipoAviso.LeerConfiguracion();
        }

        SAConfiguracionTipoAccion ConfiguracionTipoAccionDeIDTipoAccion(int idTipoAccion)
        {
            // First throws InvalidOperationException when no cached action type has this ID,
            // whereas the alarm-type lookup above returns null.
            var tipoAccion = _SBA_TipoAccions.First(t => t.ID == idTipoAccion);

            return tipoAccion.LeerConfiguracion();
        }

        void EnviarEvento(PGEvento evento, BDDataContext dc = null)
        {
            // Only user events get extra destinations before forwarding. Action events get
            // supervisors appended, while deleted, trigger-finished and overdue events get an
            // all-workers destination. Every other event is forwarded as it is.
            if (evento is PGEventoUsuario)
            {
                if (evento is SAEvento_AccionRealizada || evento is SAEvento_NuevaAccionPendiente)
                {
                    (evento as Eventos.PGEventoUsuario).Destinos.AddRange(AñadirDestinosSupervisores((evento as PGEventoUsuario).Destinos));
                }
                else if (evento is SAEvento_AvisoEliminado)
                {
                    AñadirDestinoTodosAEvento((PGEventoUsuario)evento);
                }
                else if (evento is SAEvento_DisparoAvisoFinalizado)
                {
                    AñadirDestinoTodosAEvento((PGEventoUsuario)evento);
                }
                else if (evento is SAEvento_FechaFinEsperadaSuperada)
                {
                    AñadirDestinoTodosAEvento((PGEventoUsuario)evento);
                }
            }

            EnviarEventoAServidor(this, evento);
        }

        void AñadirDestinoTodosAEvento(PGEventoUsuario evento)
        {
            evento.Destinos.Add(new PGDestino_Todos());
        }

        /// <summary>
        /// Builds a new list and leaves the input unchanged. For a user destination it finds the
        /// worker; for a profile destination it finds the first group with that profile. If that
        /// worker or group has a worker type, a profile destination is added for each group of the
        /// same type marked EsSupervisorLocal. Duplicates are not removed, so a supervisor group
        /// reached from two destinations appears twice.
        /// </summary>
        List<PGDestino> AñadirDestinosSupervisores(List<PGDestino> destinos)
        {
            var r = new List<PGDestino>();

            // These two entries with ID -1 are added on every call, even when the input list is
            // empty.
            r.Add(new PGDestino_Perfil(-1));
            r.Add(new PGDestino_Usuario(-1));

            foreach (var destino in destinos)
            {
                if (destino is PGDestino_Usuario)
                {
                    var trabajador = _Trabajadores.FirstOrDefault(x => x.IDUsuario == (destino as PGDestino_Usuario).IDUsuario);

                    if (trabajador != null)
                    {
                        if (trabajador.IDTipoTrabajador.HasValue)
                        r.AddRange(_GruposTrabajador.Where(x => x.IDTipoTrabajador == trabajador.IDTipoTrabajador.Value && x.EsSupervisorLocal).Select(x => new PGDestino_Perfil(x.IDPerfil)));
                    }
                }
                else if (destino is PGDestino_Perfil)
                {
                    var grupoTrabajador = _GruposTrabajador.FirstOrDefault(x => x.IDPerfil == (destino as PGDestino_Perfil).IDPerfil);

                    if (grupoTrabajador != null)
                    {
                        if (grupoTrabajador.IDTipoTrabajador.HasValue)
                            r.AddRange(_GruposTrabajador.Where(x => x.IDTipoTrabajador == grupoTrabajador.IDTipoTrabajador.Value && x.EsSupervisorLocal).Select(x => new PGDestino_Perfil(x.IDPerfil)));
                    }
                }
            }

            // Global supervisor groups are appended last, whatever the input holds.
            r.AddRange(AñadirSupervisoresGlobales());

            return r;
        }

        List<PGDestino_Perfil> AñadirSupervisoresGlobales()
        {
            return _GruposTrabajador.Where(x => x.EsSupervisorGlobal).Select(x => new PGDestino_Perfil(x.IDPerfil)).ToList();
        }

        SAEvento_NuevaAccionPendiente CrearEventoAccionPendiente(SAAccion_Pendiente accionPendiente)
        {
            // Expects the alarm to be live and the trigger to be among its Disparos. A missing
            // trigger leaves disparoAviso null, and reading AccionesRealizadas then throws.
            var avisoVivo = AvisoVivoDeIDAviso(accionPendiente.DisparoAviso.IDAviso);
            var disparoAviso = avisoVivo.Disparos.FirstOrDefault(d => d.Disparo.IDDisparoAviso == accionPendiente.DisparoAviso.IDDisparoAviso);

            SAEvento_NuevaAccionPendiente evento_nuevaAccionPendiente = new SAEvento_NuevaAccionPendiente();
            evento_nuevaAccionPendiente.Destinos = ObtenerPGDestinos(accionPendiente.Destinos);
            // IDAccionPendiente.Value below throws if the ID is null. CrearAccionPendiente sets it
            // from the stored row before calling this.
            evento_nuevaAccionPendiente.Mantener = true;
            evento_nuevaAccionPendiente.AccionPendiente = accionPendiente;
            evento_nuevaAccionPendiente.Aviso = avisoVivo.Aviso;
            evento_nuevaAccionPendiente.AccionesRealizadas = disparoAviso.AccionesRealizadas;
            evento_nuevaAccionPendiente.IDServicioOrigen = this.IDServicio;
            evento_nuevaAccionPendiente.ServicioOrigen = this.Nombre;
            evento_nuevaAccionPendiente.Aviso.GuidAviso = avisoVivo.Aviso.GuidAviso;
            evento_nuevaAccionPendiente.IDEventoUsuario = accionPendiente.IDAccionPendiente.Value;

            return evento_nuevaAccionPendiente;
        }

        /// <summary>
        /// Wraps a single actor in a list and calls the full overload with esSincroInicial set to
        /// false.
        /// </summary>
        void CrearAccionPendiente(SADisparoAviso disparoAviso, int tipoAccion, SAActorAviso actorDestino, BDDataContext dc)
        {
            List<SAActorAviso> actoresDestino = new List<SAActorAviso>();
            actoresDestino.Add(actorDestino);
            CrearAccionPendiente(disparoAviso, tipoAccion, actoresDestino, false, dc);
        }

        void CrearAccionPendiente(SADisparoAviso disparoAviso, int tipoAccion, List<SAActorAviso> actoresDestino, bool esSincroInicial, BDDataContext dc)
        {
            var avisoVivo = AvisoVivoDeIDAviso(disparoAviso.IDAviso);
            var aviso = avisoVivo.Aviso;

            SBA_AccionPendiente ap = new SBA_AccionPendiente();
            ap.IDDisparoAviso = disparoAviso.IDDisparoAviso;
            ap.IDTipoAccion = tipoAccion;
            ap.Fecha = DateTime.Now;
            ap.FechaFinEsperada = aviso.CalcularFechaFinEsperada();
            // The destination actors are kept in the row as XML produced by
            // PGObjetoSerializableXML.
            ap.Destinos = XElement.Parse(PGObjetoSerializableXML.Serializar(actoresDestino));

            dc.SBA_AccionPendientes.InsertOnSubmit(ap);
            // Changes are submitted before ap.ID is read, so the in-memory pending action and the
            // event carry the ID of the stored row.
            dc.SubmitChanges();

            PAComun.SistemaAvisos.SAAccion_Pendiente accionPendiente = new PAComun.SistemaAvisos.SAAccion_Pendiente();
            accionPendiente.Destinos = actoresDestino;
            accionPendiente.IDAccionPendiente = ap.ID;
            accionPendiente.DisparoAviso = disparoAviso;
            accionPendiente.IDTipoAccion = tipoAccion;
            accionPendiente.FechaFinEsperada = ap.FechaFinEsperada;

            var evento = CrearEventoAccionPendiente(accionPendiente);

            // All earlier pending actions of the trigger are removed under the lock, so this
            // method leaves exactly one: the new one. If the trigger is not among the live alarm's
            // Disparos, disparoAvisoVivo is null and this block throws.
            lock (_AvisosVivos)
            {
                var disparoAvisoVivo = avisoVivo.Disparos.FirstOrDefault(d => d.Disparo.IDDisparoAviso == disparoAviso.IDDisparoAviso);

                while (disparoAvisoVivo.AccionesPendientes.Count > 0)
                    disparoAvisoVivo.AccionesPendientes.RemoveAt(0);

                disparoAvisoVivo.AccionesPendientes.Add(evento.AccionPendiente);
            }

            // The event reaches the server only when NotificarDisparo is set, but it is always
            // executed locally afterwards.
            if (disparoAviso.NotificarDisparo)
                EnviarEvento(evento, null);

            EjecutarEvento_NuevaAccionPendiente(evento, esSincroInicial);
        }

        List<int> TiposAccionPorTipoAviso(int idTipoAviso)
        {
            // Each call reads the configuration of every cached action type again, and the
            // TipoAccion methods call this repeatedly.
            return _SBA_TipoAccions
                .Where(ta => ta.IDTipoAviso == idTipoAviso && ta.LeerConfiguracion().Activa)
                .OrderBy(ta => ta.Orden)
                .Select(ta => ta.ID)
                .ToList();
        }

        int? PrimeraAccionDeTipoAviso(SAAviso aviso, int idTipoAviso)
        {
            return TipoAccionSiguiente(aviso, idTipoAviso, null);
        }

        /// <summary>
        /// Example with active types [10, 20, 30] and AccionesNoPermitidas {20}. A null tipoAccion
        /// returns 10, but if 10 were forbidden it would return null instead of looking further.
        /// From 10, the next type 20 is forbidden, so tipoAccion becomes 20 and 30 is returned.
        /// From 30 the result is null. If tipoAccion is not in the list, IndexOf gives -1, so the
        /// search starts from the first type.
        /// </summary>
        int? TipoAccionSiguiente(SAAviso aviso, int idTipoAviso, int? tipoAccion)
        {
            if (TiposAccionPorTipoAviso(idTipoAviso).Count == 0)
                return null;

            int accionSiguiente = 0;
            if (!tipoAccion.HasValue)
            {
                accionSiguiente = TiposAccionPorTipoAviso(idTipoAviso).First();

                if (aviso.DatosXML.AccionesNoPermitidas.Contains(accionSiguiente))
                    return null;

                return accionSiguiente;
            }
            else
            {
                // The list is rebuilt on every loop test and index, so a configuration change
                // during the walk changes which types are seen.
                while (tipoAccion != TiposAccionPorTipoAviso(idTipoAviso).Last())
                {
                    accionSiguiente = TiposAccionPorTipoAviso(idTipoAviso)[TiposAccionPorTipoAviso(idTipoAviso).IndexOf(tipoAccion.Value) + 1];

                    if (aviso.DatosXML.AccionesNoPermitidas.Contains(accionSiguiente))
                    {
                        tipoAccion = accionSiguiente;
                        continue;
                    }

                    return accionSiguiente;
                }

                return null;
            }
        }

        /// <summary>
        /// Mirrors TipoAccionSiguiente but walks backwards. A null tipoAccion returns the last type
        /// without checking AccionesNoPermitidas. Example with [10, 20, 30] and {20} forbidden:
        /// from 30, 20 is skipped and 10 is returned. From 10 the result is null.
        /// </summary>
        int? TipoAccionAnterior(SAAviso aviso, int idTipoAviso, int? tipoAccion)
        {
            // Unlike TipoAccionSiguiente, the list is read once, so the walk uses a single
            // snapshot of the active types.
            var tipoAccionesTipoAviso = TiposAccionPorTipoAviso(idTipoAviso);

            if (tipoAccionesTipoAviso.Count == 0)
                return null;

            if (!tipoAccion.HasValue)
                return tipoAccionesTipoAviso.Last();

            int accionAnterior = 0;
            while (tipoAccion != tipoAccionesTipoAviso.First())
            {
                accionAnterior = tipoAccionesTipoAviso[tipoAccionesTipoAviso.IndexOf(tipoAccion.Value) - 1];

                if (aviso.DatosXML.AccionesNoPermitidas.Contains(accionAnterior))
                {
                    tipoAccion = accionAnterior;
                    continue;
                }

                return accionAnterior;
            }

            return null;
        }
    }
}
