/*
 * Turns a migrated plan into a manual notice. NuevoObjetoEnDestino builds a notice-creation event
 * from the SBA_Aviso destination object, resolving its origin worker and referenced client through
 * the migration table, registers the notice GUID in the shared migrated-care-task list and then
 * sends the event. ExisteEnDestino looks for an already migrated plan first by idPlanOriginal and
 * then by IDObjetoAMigrar, re-keying the migration record from the first to the second when the
 * first matches.
 */
using BD;
using PAComun.SistemaAvisos;
using Servicio_Migracion;
using Servicio_Migracion.Clases.ServicioMigracion;
using static Servicio_Migracion.Migrador;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable
{
    public class ObjetoMigrablePlanMirerix : ObjetoMigrablePlan
    {
        /// <summary>
        /// Source id under which the plan is first looked up in the migration table; it stays 0
        /// unless the caller sets it.
        /// </summary>
        public int idPlanOriginal = 0;

        public override int NuevoObjetoEnDestino()
        {
            if (ObjetoDestino == null)
                GuardarComoObjetoDestino();
            SBA_Aviso mirerix_planOrigen = (SBA_Aviso)ObjetoDestino;
            ObjetoMigrableTrabajador trabajador_temporal = new ObjetoMigrableTrabajador();

            ObjetoMigrableCliente cliente_temporal = new ObjetoMigrableCliente();
            ObjetoMigrableTipoMotivosAccion motivoAccionHN_temporal = new ObjetoMigrableTipoMotivosAccion();

            #region PAComun.SistemaAvisos.SAEvento_CrearNuevoAviso

            PAComun.SistemaAvisos.SAEvento_CrearNuevoAviso evt = new PAComun.SistemaAvisos.SAEvento_CrearNuevoAviso();

            #region PAComun.SistemaAvisos.SAAviso

            // The notice GUID is taken from the event, which ties the entry later added to
            // TareasCuidadosMigradas to this event.
            PAComun.SistemaAvisos.SAAviso aviso = new PAComun.SistemaAvisos.SAAviso() { GuidAviso = evt.GUID.ToString() };

            #region PAComun.SistemaAvisos.SAActorAviso

            #region PAComun.SistemaAvisos.SAActorAviso origen

            PAComun.SistemaAvisos.SAActorAviso origen;
            // With no user, or a user absent from the workers' user migration table, the origin is
            // the fixed worker group -5.
            if (IDUsuario != null)
            {
                if (_DC.MIG_Migracions.FirstOrDefault(m => m.Tabla == trabajador_temporal.TablaMigracionUsuario && m.Objeto == IDUsuario.Value.ToString()) != null)
                {
                    int? IDUsuarioQualeto = _DC.MIG_Migracions.FirstOrDefault(m => m.Tabla == trabajador_temporal.TablaMigracionUsuario && m.Objeto == IDUsuario.Value.ToString()).IDQualeto as int?;
                    // A migration row with a null IDQualeto yields a worker actor that keeps its
                    // default ID.
                    if (IDUsuarioQualeto != null)
                        origen = new PAComun.SistemaAvisos.SAActorAviso_Trabajador()
                        {
                            ID = _DC.TRA_Trabajadors.First(t => t.IDUsuario == (int)IDUsuarioQualeto).IDPersona
                        };
                    else
                        origen = new PAComun.SistemaAvisos.SAActorAviso_Trabajador();
                }
                else
                    origen = new PAComun.SistemaAvisos.SAActorAviso_GrupoTrabajador() { ID = -5 };
            }
            else
                origen = new PAComun.SistemaAvisos.SAActorAviso_GrupoTrabajador() { ID = -5 };

            #endregion

            #region PAComun.SistemaAvisos.SAActorAviso cliente

            PAComun.SistemaAvisos.SAActorAviso cliente = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
            // The client actor is kept only when IDReferencia is found in the clients' migration
            // table; otherwise the notice has no reference and no zone.
            if (mirerix_planOrigen.IDReferencia != null)
            {
                if (_DC.MIG_Migracions.FirstOrDefault(m => m.Tabla == cliente_temporal.TablaMigracion && m.Objeto == mirerix_planOrigen.IDReferencia.Value.ToString()) != null)
                    cliente.ID = _DC.MIG_Migracions.First(m => m.Tabla == cliente_temporal.TablaMigracion && m.Objeto == mirerix_planOrigen.IDReferencia.Value.ToString()).IDQualeto;
                else
                    cliente = null;
            }
            else
                cliente = null;
            if (cliente != null)
            {
                // The notice zone is the client's zone from VPLA_ClienteZonas; a client with no
                // row leaves IDZona unset.
                VPLA_ClienteZona zona = _DC.VPLA_ClienteZonas.FirstOrDefault(v => v.IDCliente == cliente.ID);
                if (zona != null)
                    aviso.IDZona = zona.IDZona;
            }

            #endregion

            aviso.TipoAsignacion = SATipoAsignacionAviso.Zona;

            #endregion

            aviso.IDTipoAviso = (int)SATiposDeAviso.Manual;
            aviso.Origen = origen;
            aviso.Referencia = cliente;

            aviso.FechaCreacion = mirerix_planOrigen.FechaCreacion;
            aviso.Texto = mirerix_planOrigen.Texto;
            aviso.TextoExtra = mirerix_planOrigen.TextoExtra;
            // The only destination is the origin actor itself.
            aviso.Destinos = new List<SAActorAviso>() { origen };
            aviso.Programacion = ProgramacionPeriodica;
            // A null priority becomes -1.
            aviso.Prioridad = (int?)mirerix_planOrigen.Prioridad ?? -1;
            aviso.Motivo = Motivo;
            evt.Aviso = aviso;

            #endregion
            // The static TareasCuidadosMigradas is locked for the add, and the entry keyed by the
            // notice GUID is in place before EnviarEvento sends the event.
            lock (Migrador.TareasCuidadosMigradas)
            {
                Migrador.TareasCuidadosMigradas.Add(
                    evt.Aviso.GuidAviso,
                    new TareaCuidadoMigrada((object)IDObjetoAMigrar, true));
            }
            
            EnviarEvento(evt);
            #endregion

            // The value returned is the placeholder IDQualetoTemporal, not an id produced by the
            // event.
            return ObjetoMigrablePlan.IDQualetoTemporal;
        }
        public override int? ExisteEnDestino
        {
            get
            {

                int? result = BuscarIDQualetoDesdeIDOrigen(idPlanOriginal.ToString(), TablaMigracion);
                
                if (result != null)
                { 
                    MarcarComoMigrado((int)result, TablaMigracion);
                    // si se encontró el registro por el id Origen(calendar)
                    // se aprovecha  PARA  ACTUALIZAR el idObjeto (ID de calendar), (porque al marcarse inicialmente solo guarda mirerix)
                    using (BDDataContext _DC = new BDDataContext())
                    {
                        // A separate data context is opened here, and the record matched by
                        // idPlanOriginal gets its Objeto rewritten to IDObjetoAMigrar. Example:
                        // with idPlanOriginal 15 and IDObjetoAMigrar 42, this run finds "15" and
                        // rewrites it to "42"; the next run misses "15" and finds "42" in the else
                        // branch.
                        MIG_Migracion migracion = _DC.MIG_Migracions.FirstOrDefault(x => x.Objeto == idPlanOriginal.ToString() && x.Tabla == TablaMigracion);
                        if (migracion!=null)
                        {
                            migracion.Objeto = IDObjetoAMigrar.ToString();
                            _DC.SubmitChanges();
                        }
                    }
                }
                else
                {
                    // si no se encontró el registro por el id Origen( id de calendar)
                    // hay que buscarlo por el calendar  id (porque en teoria si ya se completó la migracion del plan el objeto a migrar guardado es el cuidado Qualeto)
                    result = BuscarIDQualetoDesdeIDOrigen(IDObjetoAMigrar.ToString(), TablaMigracion);
                    if (result != null)
                        MarcarComoMigrado((int)result, TablaMigracion);
                }
                return result;
            }
        }
    }

}
