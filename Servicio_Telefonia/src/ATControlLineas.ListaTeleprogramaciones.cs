/*
 * Keeps the list of pending remote-programming jobs per terminal, and every method that reads or
 * changes that list locks the list object itself. The DataFlash and device-firmware enqueue
 * methods first look for an equal job that is still pending. If none exists, they read the
 * terminal's resource configuration from the database, build a job, add it, announce the change
 * and persist the list with SerializarLista. Removal sends a server event that depends on the job
 * type, deletes any matching database row and drops the job from the list. The lookup methods hand
 * out pending jobs per terminal, keeping ordinary jobs apart from firmware, device-firmware,
 * DataFlash and overlay jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PGNucleo;
using VoIP;
using PAComun;
using PAComun.ServicioTelefonia;
using ConfiguracionRecursosXML = PAComun.ConfiguracionRecursosXML;

namespace Servicio_Telefonia
{
    // Clase de control de lìneas de telefonìa
    public partial class ATControlLineas
    {
        /// <summary>
        /// Returns true when a matching job is already pending or has just been queued. Returns
        /// false when the resource is missing or its configuration is not of the expected type, and
        /// in that case nothing is added.
        /// </summary>
        internal bool ActualizarDataFlash(int IDTerminal)
        {
            Teleprogramacion i;
            lock (_ListaTeleprogramaciones)
            {
                // Only jobs in the Pendiente state count as duplicates, so a DataFlash job can be
                // queued again while an earlier one for the same terminal is in Enviando.
                if ((i = _ListaTeleprogramaciones.FirstOrDefault(x => x.Tipo == Teleprogramacion.TipoProgramacion.DATAFLASH && x.IDTerminal == IDTerminal && x.Estado == EstadoTeleprogramacion.Pendiente)) !=
                    null)
                {
                    // Ya estaba programado hacerlo => Terminar
                    return true;
                }

                // The early returns inside this block dispose the context and release the lock
                // before anything is added to the list.
                using (BDDataContext db = new BDDataContext())
                {
                    Teleprogramacion t = new Teleprogramacion();

                    REC_Recurso r = db.REC_Recursos.FirstOrDefault(x => x.ID == IDTerminal);
                    if (r == null)
                    {
                        return false;
                    }

                    // Resources of type -44 are read as an NX0015 configuration and use its IP as
                    // the extension. Any other type must yield a Terminal configuration, whose
                    // phone number is used instead.
                    if (r.IDTipoRecurso == -44)
                    {
                        // NX0015
                        var n = r.LeerConfiguracion() as ConfiguracionRecursosXML.NX0015;
                        if (n == null)
                        {
                            return false;
                        }

                        t.ControlLineas = this;
                        t.IDTerminal = IDTerminal;
                        t.Estado = EstadoTeleprogramacion.Pendiente;
                        t.Extension = n.IP;
                        t.TipoTerminal = -44;
                        t.Tipo = Teleprogramacion.TipoProgramacion.DATAFLASH;
                        t.PosDF = 0;
                    }
                    else
                    {
                        var o = r.LeerConfiguracion() as ConfiguracionRecursosXML.Terminal;
                        if (o == null)
                        {
                            return false;
                        }

                        t.ControlLineas = this;
                        t.IDTerminal = IDTerminal;
                        t.Estado = EstadoTeleprogramacion.Pendiente;
                        t.Extension = o.Telefono;
                        t.TipoTerminal = (int)o.TipoTerminal;
                        t.Tipo = Teleprogramacion.TipoProgramacion.DATAFLASH;
                        t.PosDF = 0;
                    }
                    // Adding, notifying and serializing all happen inside the lock, so the
                    // persisted list never misses a job that has already been announced.
                    _ListaTeleprogramaciones.Add(t);
                    NotificarCambioEstadoTeleprog(t);
                }
                SerializarLista();
            }
            return true;
        }

        /// <summary>
        /// The duplicate check also compares tipoDispositivo, so one terminal can hold pending
        /// firmware jobs for several device types at once. It returns false under the same
        /// conditions as ActualizarDataFlash.
        /// </summary>
        internal bool ActualizarFirmwareDispositivo(int IDTerminal, int tipoDispositivo)
        {
            Teleprogramacion i;
            lock (_ListaTeleprogramaciones)
            {
                if ((i = _ListaTeleprogramaciones.FirstOrDefault(x =>
                        x.Tipo == Teleprogramacion.TipoProgramacion.FIRMWAREDISPOSITIVO && x.TipoDispositivo == tipoDispositivo && x.IDTerminal == IDTerminal && x.Estado ==
                        EstadoTeleprogramacion.Pendiente)) != null)
                {
                    // Ya estaba programado hacerlo => Terminar
                    return true;
                }

                using (BDDataContext db = new BDDataContext())
                {
                    Teleprogramacion t = new Teleprogramacion();

                    REC_Recurso r = db.REC_Recursos.FirstOrDefault(x => x.ID == IDTerminal);
                    if (r == null)
                    {
                        return false;
                    }

                    ConfiguracionRecursosXML.Terminal pl = r.LeerConfiguracion() as ConfiguracionRecursosXML.Terminal;
                    if (pl == null)
                    {
                        return false;
                    }

                    var lin = _Lineas.FirstOrDefault(x => x.ListaTiposConocidos != null && x.ListaTiposConocidos.Contains((int)pl.TipoTerminal));

                    t.ControlLineas = this;
                    t.IDTerminal = IDTerminal;
                    t.Estado = EstadoTeleprogramacion.Pendiente;
                    t.Extension = pl.Telefono;
                    t.TipoTerminal = (int)pl.TipoTerminal;
                    t.Tipo = Teleprogramacion.TipoProgramacion.FIRMWAREDISPOSITIVO;
                    t.TipoDispositivo = tipoDispositivo;
                    _ListaTeleprogramaciones.Add(t);
                    NotificarCambioEstadoTeleprog(t);
                }
                SerializarLista();
            }

            return true;
        }

        /// <summary>
        /// Finished and failed jobs are first copied into a separate list. EliminarTeleprogs
        /// removes items from _ListaTeleprogramaciones, and removing them while this foreach walks
        /// the same list would throw InvalidOperationException.
        /// </summary>
        internal void LimpiarTeleprogTerminadas()
        {
            lock (_ListaTeleprogramaciones)
            {
                List<Teleprogramacion> l = new List<Teleprogramacion>();
                foreach (Teleprogramacion i in _ListaTeleprogramaciones)
                {
                    if (i.Estado == EstadoTeleprogramacion.Terminada ||
                        i.Estado == EstadoTeleprogramacion.Error)
                    {
                        l.Add(i);
                    }
                }
                // C# locks are reentrant for the same thread, so calling EliminarTeleprogs while
                // this method already holds the lock does not block.
                EliminarTeleprogs(l);
            }
        }

        internal void EliminarTeleprog(int idTerminal, int teleprog)
        {
        }

        /// <summary>
        /// Each job type gets its own deletion event. A type that matches none of the four
        /// branches, such as OVERLAY, sends no event but is still removed. The list is serialized
        /// only once, after the whole batch.
        /// </summary>
        internal void EliminarTeleprogs(List<Teleprogramacion> listaEliminar)
        {
            lock (_ListaTeleprogramaciones)
            {
                foreach (Teleprogramacion i in listaEliminar)
                {
                    if (i.Tipo == Teleprogramacion.TipoProgramacion.TELEPROGRAMAR)
                    {
                        RespuestaEliminarTeleprogramacion e = new RespuestaEliminarTeleprogramacion();
                        e.IDTerminal = i.IDTerminal;
                        e.IDParametro = i.Parametro;
                        _Servicio.Servidor.EnviarEvento(_Servicio, e);
                    }
                    else if (i.Tipo == Teleprogramacion.TipoProgramacion.FIRMWARE)
                    {
                        RespuestaEliminarActualizacionFirmware e = new RespuestaEliminarActualizacionFirmware();
                        e.IDTerminal = i.IDTerminal;
                        _Servicio.Servidor.EnviarEvento(_Servicio, e);
                    }
                    else if (i.Tipo == Teleprogramacion.TipoProgramacion.DATAFLASH)
                    {
                        RespuestaEliminarActualizacionDataFlash e = new RespuestaEliminarActualizacionDataFlash();
                        e.IDTerminal = i.IDTerminal;
                        _Servicio.Servidor.EnviarEvento(_Servicio, e);
                    }
                    else if (i.Tipo == Teleprogramacion.TipoProgramacion.FIRMWAREDISPOSITIVO)
                    {
                        RespuestaEliminarActualizacionFirmwarePeriferico e = new RespuestaEliminarActualizacionFirmwarePeriferico();
                        e.IDTipoPeriferico = i.TipoDispositivo;
                        e.IDTerminal = i.IDTerminal;
                        _Servicio.Servidor.EnviarEvento(_Servicio, e);
                    }
                    // A null IDTeleprogBD means no database row is linked to the job, so only the
                    // in-memory entry is removed.
                    if (i.IDTeleprogBD != null)
                    {
                        try
                        {
                            using (BDDataContext db = new BDDataContext())
                            {
                                var p = db.SAT_ProgramacionPendientes.FirstOrDefault(x => x.IDTeleprogramacion == i.IDTeleprogBD);
                                if (p != null)
                                {
                                    db.SAT_ProgramacionPendientes.DeleteOnSubmit(p);
                                    db.SubmitChanges();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            PGLog.LogError("Error eliminando teleprogramación", ex);
                        }
                    }
                    // List.Remove returns false and changes nothing when the job is no longer in
                    // the list.
                    _ListaTeleprogramaciones.Remove(i);
                }
                SerializarLista();
            }
        }

        /// <summary>
        /// Returns the first pending ordinary job, meaning one that is not firmware, device
        /// firmware, DataFlash or overlay, and returns null when there is none. The chosen job
        /// moves to Enviando, so the next call returns a different job. For example, with two
        /// pending jobs A and B for one terminal, the first call gets A and the second call gets B.
        /// </summary>
        internal Teleprogramacion SiguienteTeleprogramacion(int IDTerminal)
        {
            lock (_ListaTeleprogramaciones)
            {
                Teleprogramacion t = _ListaTeleprogramaciones.FirstOrDefault(x => x.IDTerminal == IDTerminal && x.Estado == EstadoTeleprogramacion.Pendiente && x.Tipo != Teleprogramacion.TipoProgramacion.FIRMWARE && x.Tipo != Teleprogramacion.TipoProgramacion.FIRMWAREDISPOSITIVO && x.Tipo != Teleprogramacion.TipoProgramacion.DATAFLASH && x.Tipo != Teleprogramacion.TipoProgramacion.OVERLAY);
                if (t != null)
                {
                    t.FechaUltimoIntento = DateTime.Now;
                    t.Estado = EstadoTeleprogramacion.Enviando;
                    // nIntentos counts how many times the job has been handed out.
                    // FechaUltimoIntento records when that last happened, in local time.
                    t.nIntentos++;
                }
                // The list is serialized even when no job was found, so this runs on every call.
                SerializarLista();
                return t;
            }
        }

        internal List<Teleprogramacion> DarListaTeleprogsPendientes(int IDTerminal)
        {
            lock (_ListaTeleprogramaciones)
            {
                // Uses the same filter as SiguienteTeleprogramacion but changes no state. ToList
                // gives the caller a separate list to iterate outside the lock, though its
                // elements are still the shared job objects.
                return _ListaTeleprogramaciones.Where(x => x.IDTerminal == IDTerminal && x.Estado == EstadoTeleprogramacion.Pendiente && (x.Tipo != Teleprogramacion.TipoProgramacion.FIRMWARE && x.Tipo != Teleprogramacion.TipoProgramacion.FIRMWAREDISPOSITIVO && x.Tipo != Teleprogramacion.TipoProgramacion.DATAFLASH && x.Tipo != Teleprogramacion.TipoProgramacion.OVERLAY)).ToList();
            }
        }

        internal Teleprogramacion DarTeleprogFWPendiente(int IDTerminal)
        {
            lock (_ListaTeleprogramaciones)
            {
                // Only looks up the pending FIRMWARE job, without marking it as being sent as
                // SiguienteTeleprogramacion does.
                return _ListaTeleprogramaciones.FirstOrDefault(x => x.IDTerminal == IDTerminal && x.Estado == EstadoTeleprogramacion.Pendiente && x.Tipo == Teleprogramacion.TipoProgramacion.FIRMWARE);
            }
        }

        internal Teleprogramacion DarTeleprogOVLPendiente(int IDTerminal)
        {
            // This lookup takes the same lock that the other accessors of
            // _ListaTeleprogramaciones use.
            lock (_ListaTeleprogramaciones)
            {
                return _ListaTeleprogramaciones.FirstOrDefault(x => x.IDTerminal == IDTerminal && x.Estado == EstadoTeleprogramacion.Pendiente && x.Tipo == Teleprogramacion.TipoProgramacion.OVERLAY);
            }
        }

        /// <summary>
        /// Both the time window and the line limit must pass. For example, with MaxLineasTeleprog
        /// at 2 and two lines that are out of SIP_REPOSO and have Teleprogramando set, the count is
        /// 2, which is at least 2, so the method returns false.
        /// </summary>
        internal bool SePuedeActualizarFW()
        {
            // Comp. franja horaria
            if (!EstaEnRangoHoras(DateTime.Now, Servicio.MiConfiguracion.HorasActualizarFW))
            {
                return false;
            }

            // Nº máximo de líneas en programación
            if (_Lineas.Count(x => x.Estado != LineaVoIP.EstadoLinea.SIP_REPOSO && x.Teleprogramando) >= Servicio.MiConfiguracion.MaxLineasTeleprog)
            {
                return false;
            }

            return true;
        }
    }
}
