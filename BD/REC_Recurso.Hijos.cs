using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    public partial class REC_Recurso
    {
        private EntitySet<REC_Recurso> _REC_Recurso_REC_Recursos = new EntitySet<REC_Recurso>();

        /// <summary>The resources that hang from this one (IDRecursoPadre): a terminal's readers, buttons, lights…</summary>
        [Association(Storage = "_REC_Recurso_REC_Recursos", ThisKey = "ID", OtherKey = "IDRecursoPadre")]
        public EntitySet<REC_Recurso> REC_Recurso_REC_Recursos
        {
            get { return _REC_Recurso_REC_Recursos; }
            set { _REC_Recurso_REC_Recursos.Assign(value); }
        }
    }
}
