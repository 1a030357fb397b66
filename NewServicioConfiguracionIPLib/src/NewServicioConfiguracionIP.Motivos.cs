/*
 * Loads every active reason row once, then builds the tree in memory by matching each child's
 * IDPadre to a top-level row's ID. Each top-level row becomes a configured parent enabled for both
 * origins and all staff kinds, and its direct children become text-parameter reasons.
 */
using System.Collections.Generic;
using System.Linq;
using BD;
using NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.ConfiguracionMotivos;

namespace NewServicioConfiguracionIPLib
{
    public partial class NewServicioConfiguracionIP
    {
        /// <summary>
        /// The active coding reasons of SBA_TipoMotivoAccions: each top reason (no IDPadre) with its
        /// children, for alarms and tasks and every kind of staff, after the new-version mark.
        /// </summary>
        private List<MotivoPadreConfigurado> GetMotivosCodificacion()
        {
            // The new-version mark always comes first, ahead of every table row.
            List<MotivoPadreConfigurado> motivos = new List<MotivoPadreConfigurado> { GetMotivoCodificionMarcaNuevaVersión() };
            using (BDDataContext contexto = new BDDataContext())
            {
                // Activo != false also keeps rows whose Activo is null.
                List<SBA_TipoMotivoAccion> filas = contexto.SBA_TipoMotivoAccions.Where(x => x.Activo != false).ToList();
                foreach (SBA_TipoMotivoAccion fila in filas.Where(x => x.IDPadre == null))
                {
                    MotivoPadreConfigurado padre = new MotivoPadreConfigurado { Identificador = fila.ID, Texto = fila.Nombre };
                    padre.SetTipoOrigen(MotivoPadreConfigurado.TipoOrigen.alarma);
                    padre.SetTipoOrigen(MotivoPadreConfigurado.TipoOrigen.tarea);
                    // Every TipoPersonal value is enumerated, so a value added to the enum is
                    // included with no change here.
                    foreach (MotivoPadreConfigurado.TipoPersonal personal in typeof(MotivoPadreConfigurado.TipoPersonal).GetEnumValues())
                        padre.SetTipoPersonal(personal);
                    // Only direct children are added. Rows whose parent is inactive, or whose
                    // parent is itself a child, appear nowhere.
                    foreach (SBA_TipoMotivoAccion hijo in filas.Where(x => x.IDPadre == fila.ID))
                        padre.SetMotivo(new MotivoHijoConfigurado { Identificador = hijo.ID, Texto = hijo.Nombre, Tipo = MotivoHijoConfigurado.TipoParametro.Texto });
                    motivos.Add(padre);
                }
            }
            return motivos;
        }
    }
}
