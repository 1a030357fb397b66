using BD;
using Servicio_Migracion;
using System;
using System.Linq;
using static Servicio_Migracion.Migrador;

namespace Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable
{
    /// <summary>
    /// Representan un registro en las tablas de zona en la base de datos de Mirerix, que son las plazas, camas y habitaciones.
    /// </summary>
    public abstract class ObjetoMigrableZonaMirerix : ObjetoMigrableZona
    {
        /// <summary>
        /// El ID del objeto a migrar lo definimos por el nombre.
        /// </summary>
        public override object IDObjetoAMigrar
        {
            get
            {
                // The zone name doubles as the source identifier, so two zones with the same name
                // share one ID.
                return ((PLA_Zona)ObjetoAMigrar).Nombre;
            }
        }


        /// <summary>
        /// Utilizamos las propiedades de este objeto para asignar los campos que queramos al objeto destino.
        /// </summary>
        protected override void GuardarComoObjetoDestino()
        {
            ObjetoDestino = new PLA_Zona();
            ((PLA_Zona)ObjetoDestino).Nombre = ((PLA_Zona)ObjetoAMigrar).Nombre;
            ((PLA_Zona)ObjetoDestino).IDTipoZona = IDTipoZona;

            // An empty source description leaves the destination description null rather than
            // empty.
            if (string.IsNullOrEmpty(((PLA_Zona)ObjetoAMigrar).Descripcion) == false)
            {
                ((PLA_Zona)ObjetoDestino).Descripcion = ((PLA_Zona)ObjetoAMigrar).Descripcion;
            }

            // A parent ID of zero counts as absent, so the link falls back to the parent entity
            // reference in IDPadrePLA_Zona.
            if (((PLA_Zona)ObjetoAMigrar).IDPadre.HasValue == true && ((PLA_Zona)ObjetoAMigrar).IDPadre != 0)
            {
                ((PLA_Zona)ObjetoDestino).IDPadre = ((PLA_Zona)ObjetoAMigrar).IDPadre;
            }
            else
            {
                ((PLA_Zona)ObjetoDestino).IDPadrePLA_Zona = ((PLA_Zona)ObjetoAMigrar).IDPadrePLA_Zona;
            }

        }

        /// <summary>
        /// Creamos un nuevo objeto en el destino.
        /// </summary>
        /// <returns>El identificador del objeto añadido.</returns>
        public override int NuevoObjetoEnDestino()
        {
            // ObjetoDestino is read before the null check, so origen is reassigned once
            // GuardarComoObjetoDestino has built it.
            PLA_Zona origen = (PLA_Zona)ObjetoDestino;
            if (ObjetoDestino == null)
            {
                GuardarComoObjetoDestino();
                origen = (PLA_Zona)ObjetoDestino;
            }

            // A fresh zone is inserted rather than ObjetoDestino, so only name, description,
            // parent, position, type and place reach the database.
            PLA_Zona destino = new PLA_Zona()
            {
                Nombre = origen.Nombre,
                Descripcion = ((PLA_Zona)ObjetoDestino).Descripcion,
                IDPadre = origen.IDPadre
            };
            if (origen.IDPadrePLA_Zona != null)
            {
                destino.IDPadrePLA_Zona = origen.IDPadrePLA_Zona;
            }

            try
            {
                // Position is one past the highest among the parent's existing children, e.g.
                // children at 1, 2 and 5 give 6. A missing parent, no children or a null maximum
                // throws, and the catch then uses 1.
                destino.Posicion = (int)_DC.PLA_Zonas.Where(x => x.ID == origen.IDPadre).FirstOrDefault()
                           .PLA_Zona_PLA_Zonas.Max(x => x.Posicion) + 1; //El padre es la zona alta asi el posicionamiento se hace dentro de las habitaciones que contiene el padre.


            }
            catch (Exception)
            {
                destino.Posicion = 1;

            }
            destino.PLA_TipoZona = _DC.PLA_TipoZonas.FirstOrDefault(x => x.ID == ((PLA_Zona)ObjetoDestino).IDTipoZona);
            // A place is created only when the zone type names a place type; this throws if
            // IDTipoZona matches no PLA_TipoZona.
            if (destino.PLA_TipoZona.IDTipoPlaza.HasValue)
            {
                destino.CrearPlaza();
            }
            _DC.PLA_Zonas.InsertOnSubmit(destino);
            // Submitting here writes the row so that destino.ID holds the generated identifier on
            // return.
            _DC.SubmitChanges();
            return destino.ID;
        }
    }

    /// <summary>
    /// Representa un elemento de la tabla Cama en Mirerix.
    /// </summary>
    public class ObjetoMigrableCamaMirerix : ObjetoMigrableZonaMirerix
    {
        /// <summary>
        /// El nombre de la tabla asociada a cada uno de estos objetos migrables.
        /// </summary>
        public override string TablaMigracion
        {
            get
            {
                return ObjetoMigrableCamaMirerix.NombreTablaMigracion;
            }
        }

        /// <summary>
        /// El nombre de la tabla de migración para estos objetos.
        /// </summary>
        public new static string NombreTablaMigracion
        {
            get
            {
                return "Cama";
            }
        }

        /// <summary>
        /// El ID del registro padre de esta cama, que será una habitación, si es que el dato no está vacío.
        /// </summary>
        public string IdPadreMirerix { get; set; }

        public ObjetoMigrableCamaMirerix() : base() { }

        /// <summary>
        /// Validar el objeto o corregir valores antes de continuar con el proceso de convertirlo en objeto destino.
        /// </summary>
        protected override void Validar()
        {
            ObjetoMigrableHabitacionMirerix migrableHabitacion = new ObjetoMigrableHabitacionMirerix();
            // The bed's parent is looked up among migrated rooms, so rooms must be migrated before
            // beds.
            int? idQualetoCamaDesdeIDMirerixHabitacion = Migrador.BuscarIDQualetoDesdeIDOrigen(IdPadreMirerix, migrableHabitacion.TablaMigracion);
            if (idQualetoCamaDesdeIDMirerixHabitacion.HasValue == false)
            {
                // The message is formatted with IDPadre, which still holds its earlier value
                // because the lookup failed before it was assigned.
                throw new Exception(string.Format(Properties.Resources.Migrador_ErrorMigrandoUnaCamaLaHabitacionConIDGestarapi_Etc, IDPadre));
            }

            // The mapped parent is also written to the source zone so that
            // GuardarComoObjetoDestino copies it.
            IDPadre = idQualetoCamaDesdeIDMirerixHabitacion.Value;
            ((PLA_Zona)ObjetoAMigrar).IDPadre = IDPadre;
        }
    }

    /// <summary>
    /// Representa un elemento de la tabla Habitacion en Mirerix.
    /// </summary>
    public class ObjetoMigrableHabitacionMirerix : ObjetoMigrableZonaMirerix
    {
        /// <summary>
        /// El nombre de la tabla asociada a cada uno de estos objetos migrables.
        /// </summary>
        public override string TablaMigracion
        {
            get
            {
                return ObjetoMigrableHabitacionMirerix.NombreTablaMigracion;
            }
        }

        /// <summary>
        /// El nombre de la tabla de migración para estos objetos.
        /// </summary>
        public new static string NombreTablaMigracion
        {
            get
            {
                return "Habitacion";
            }
        }

        public ObjetoMigrableHabitacionMirerix() : base() { }

        /// <summary>
        /// Validar el objeto o corregir valores antes de continuar con el proceso de convertirlo en objeto destino.
        /// </summary>
        protected override void Validar()
        {
        }
    }
}
