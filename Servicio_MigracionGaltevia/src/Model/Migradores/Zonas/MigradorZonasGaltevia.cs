/*
 * Builds the zone tree to migrate from Galtevia. Four sub-migrators fetch plants, sections, rooms
 * and beds, and GetObjetosMigrables nests them depth-first into PLA_Zona objects wrapped as
 * migrable objects. Children are matched to parents by raw Galtevia IDs, while stored IDs and
 * IDPadre carry the offset added in CrearZona. No IDs are reported for deletion and EliminarObjeto
 * does nothing.
 */
using BD;
using Servicio_Migracion.Clases.ObjetosMigrables;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionGaltevia.Model.Migradores.Zonas;
using Servicio_MigracionGaltevia.Model.Webservice;
using Servicio_MigracionGaltevia.Model.ObjetosMigrables.Zonas;
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Zonas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Servicio_MigracionGaltevia.Model.Migradores.Zonas
{
    public class MigradorZonasGaltevia : MigradorObjetosMigrables
    {
        /// <summary>
        /// All four sub-migrators share the same API manager and log callback and are read only in
        /// GetObjetosMigrables.
        /// </summary>
        private readonly MigradorCamasGaltevia migradorCamasGaltevia;
        private readonly MigradorHabitacionesGaltevia migradorHabitacionesGaltevia;
        private readonly MigradorSeccionesGaltevia migradorSeccionesGaltevia;
        private readonly MigradorPlantasGaltevia migradorPlantasGaltevia;
        private readonly Action<string> logMethod;

        public MigradorZonasGaltevia(GalteviaApiManager galteviaApiManager, Action<string> logMethod)
        {
            this.migradorCamasGaltevia = new MigradorCamasGaltevia(galteviaApiManager, logMethod);
            this.migradorHabitacionesGaltevia = new MigradorHabitacionesGaltevia(galteviaApiManager, logMethod);
            this.migradorSeccionesGaltevia = new MigradorSeccionesGaltevia(galteviaApiManager, logMethod);
            this.migradorPlantasGaltevia = new MigradorPlantasGaltevia(galteviaApiManager, logMethod);
            this.logMethod = logMethod;
        }

        public override List<ObjetoMigrable> ListaObjetosAMigrar
        {
            get
            {
                // Blocks on the async build, so each read of this property reruns all four fetches
                // and rebuilds the list; a null list logs 0.
                List<ObjetoMigrable> objetosAMigrar = GetObjetosMigrables().GetAwaiter().GetResult();
                this.logMethod?.Invoke($"Migrando {objetosAMigrar?.Count ?? 0} elementos estructurales");
                return objetosAMigrar;
            }
        }

        protected override bool EsMigradorTrabajadores => false;
        protected override bool EsMigradorClientes => false;
        protected override bool EsMigradorPlanes => false;
        protected override List<int> IDQualetoAEliminar
        {
            get
            {
                // A new empty list on every read, so this migrator marks no Qualeto IDs for
                // deletion.
                List<int> IDsAEliminar = new List<int>();
                return IDsAEliminar;
            }
        }
        protected override void EliminarObjeto(int id)
        {
        }

        private async Task<List<ObjetoMigrable>> GetObjetosMigrables()
        {
            // Parents are added before their children, so every IDPadre points to an earlier
            // entry, except plants, whose parent is the fixed value 1.
            List<ObjetoMigrable> listaOM = new List<ObjetoMigrable>();

            // Obtener datos
            List<PlantaGaltevia> plantas = await migradorPlantasGaltevia.ListaObjetosAMigrar().ConfigureAwait(false);
            // The fetches are awaited one after another, plants first, so a failure stops the
            // later ones.
            List<SeccionGaltevia> secciones = await migradorSeccionesGaltevia.ListaObjetosAMigrar().ConfigureAwait(false);
            List<HabitacionGaltevia> habitaciones = await migradorHabitacionesGaltevia.ListaObjetosAMigrar().ConfigureAwait(false);
            List<CamaGaltevia> camas = await migradorCamasGaltevia.ListaObjetosAMigrar().ConfigureAwait(false);

            // Crear estructura jerárquica
            foreach (var planta in plantas.OrderBy(x => x.Orden.HasValue).ThenBy(x => x.Orden))
            {
                // 1. Crear PLANTA
                PLA_Zona pla_zona_planta = CrearZona(planta.Id, "P-" + planta.Planta, string.Empty, 1, 12, "Planta");
                // A plant gets parent 1 and an empty description; Galtevia plant Id 5 becomes zone
                // ID 10005, which its sections then use as IDPadre.
                listaOM.Add(new ObjetoMigrablePlanta { IDTipoZona = pla_zona_planta.IDTipoZona, ObjetoAMigrar = pla_zona_planta });

                // 2. Crear SECCIONES de esta planta
                foreach (var seccion in secciones.Where(s => s.Planta == planta.Id).OrderBy(x => x.Orden.HasValue).ThenBy(x => x.Orden))
                {
                    // Plants and sections sort by Orden.HasValue, then Orden; false sorts before
                    // true, so items without Orden come first, e.g. Orden null, 3, 1 yields null,
                    // 1, 3. Sections match their plant by raw plant Id, not the offset zone ID.
                    PLA_Zona pla_zona_seccion = CrearZona(seccion.Id, $"{planta.Planta} - {seccion.Seccion}", $"Sección {seccion.Seccion} en Planta {planta.Planta}",
                        pla_zona_planta.ID, 14, "Sección", "Planta");
                    listaOM.Add(new ObjetoMigrableSeccionGaltevia { IDTipoZona = pla_zona_seccion.IDTipoZona, IDPadre = pla_zona_planta.ID, ObjetoAMigrar = pla_zona_seccion });

                    // 3. Crear HABITACIONES de esta sección
                    var habitacionesSeccion = habitaciones.Where(h => h.Planta == planta.Id && h.Seccion == seccion.Id);
                    // A room is kept only when both its plant and its section match, so a room
                    // whose section is missing or belongs to another plant is left out.
                    foreach (var habitacion in habitacionesSeccion)
                    {
                        // Descriptions nest: a room embeds its section's description and a bed
                        // embeds its room's, so each bed's text names its room, section and plant.
                        PLA_Zona pla_zona_habitacion = CrearZona(habitacion.Id, $"H-" + habitacion.Habitacion, $"Habitación {habitacion.Habitacion} en {pla_zona_seccion.Descripcion}",
                            pla_zona_seccion.ID, 1, "Habitación", "Sección");
                        listaOM.Add(new ObjetoMigrableHabitacionGaltevia { IDTipoZona = pla_zona_habitacion.IDTipoZona, IDPadre = pla_zona_seccion.ID, ObjetoAMigrar = pla_zona_habitacion });

                        // 4. Crear CAMAS de esta habitación
                        var camasHabitacion = camas.Where(c => c.Habitacion == habitacion.Id);
                        // Beds match only on room Id; rooms and beds are not sorted and keep their
                        // fetched order.
                        foreach (var cama in camasHabitacion)
                        {
                            PLA_Zona pla_zona_cama = CrearZona(cama.Id, cama.Cama, $"Cama {cama.Cama} de {pla_zona_habitacion.Descripcion}",
                                pla_zona_habitacion.ID, 2, "Cama", "Habitación");
                            listaOM.Add(new ObjetoMigrableCamaGaltevia { IDTipoZona = pla_zona_cama.IDTipoZona, IDPadre = pla_zona_habitacion.ID, ObjetoAMigrar = pla_zona_cama });
                        }
                    }
                }
            }


            return listaOM;
        }

        /// <summary>
        /// Every level uses the same +10000 offset, e.g. id 7 gives ID 10007; elemName and
        /// padreName only shape the error message.
        /// </summary>
        private PLA_Zona CrearZona(int id, string nombre, string desc, int? idpadre, int tipozona, string elemName, string padreName = null)
        {
            try
            {
                return new PLA_Zona()
                {
                    ID = id + 10000, // Add offset to prevent ID conflicts with Qualeto
                    Nombre = nombre,
                    Descripcion = desc,
                    IDPadre = idpadre,
                    IDTipoZona = tipozona
                };
            }
            catch (Exception ex)
            {
                // The message gives the element name and ID, and adds the parent name and idpadre
                // only when padreName is passed, which the plant call omits.
                throw new Exception($"Error obteniendo el identificador de {elemName} {id}" +
                    $"{(padreName != null ? $"o de {padreName} {idpadre}" : "")}", ex);
            }
        }
    }
}
