using System.Collections.Generic;
using BD;
using PAComun.SistemaAvisos;
using PGNucleo;

namespace PAComun
{
    public static partial class ExtensionBD
    {
        /// <summary>The actors that a pending action waits for (its Destinos, kept as XML).</summary>
        public static List<SAActorAviso> LeerDestinos(this SBA_AccionPendiente accion)
        {
            return accion?.Destinos == null ? new List<SAActorAviso>() : (List<SAActorAviso>)PGObjetoSerializableXML.Deserializar(typeof(List<SAActorAviso>), accion.Destinos.ToString());
        }
    }
}
