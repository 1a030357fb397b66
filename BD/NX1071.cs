/*
 * Adds two one-to-many associations: a firing's pending actions, joined on IDDisparoAviso, and the
 * reason types that use an image, joined on IDImagen. Reason types also gain two nullable image
 * columns.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    // Part 034 (NX1071 consoles): the pending actions of a firing; the reasons' images and their NX0389 icon codes.
    public partial class SBA_DisparoAviso
    {
        /// <summary>
        /// Built in the initialiser, so the set is never null; Assign in the setter replaces its
        /// contents.
        /// </summary>
        private EntitySet<SBA_AccionPendiente> _SBA_AccionPendientes = new EntitySet<SBA_AccionPendiente>();

        [Association(Storage = "_SBA_AccionPendientes", ThisKey = "ID", OtherKey = "IDDisparoAviso")]
        public EntitySet<SBA_AccionPendiente> SBA_AccionPendientes
        {
            get { return _SBA_AccionPendientes; }
            set { _SBA_AccionPendientes.Assign(value); }
        }
    }

    public partial class SBA_TipoMotivoAccion
    {
        [Column] public int? IDImagen { get; set; }
        /// <summary>
        /// Nothing here ties CodigoImagen to IDImagen: either can be set without the other.
        /// </summary>
        [Column] public int? CodigoImagen { get; set; }
    }

    public partial class PAC_Imagen
    {
        private EntitySet<SBA_TipoMotivoAccion> _SBA_TipoMotivoAccions = new EntitySet<SBA_TipoMotivoAccion>();

        [Association(Storage = "_SBA_TipoMotivoAccions", ThisKey = "ID", OtherKey = "IDImagen")]
        public EntitySet<SBA_TipoMotivoAccion> SBA_TipoMotivoAccions
        {
            get { return _SBA_TipoMotivoAccions; }
            set { _SBA_TipoMotivoAccions.Assign(value); }
        }
    }
}
