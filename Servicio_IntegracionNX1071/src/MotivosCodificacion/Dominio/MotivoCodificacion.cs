/*
 * Wraps an SAMotivoCodificacion and exposes its ID, optional image ID and name by reading through
 * to it.
 */
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;

namespace Servicio_IntegracionNX1071.MotivosCodificacion.Dominio
{
    public class MotivoCodificacion
    {
        public int ID { get { return _Motivo.ID; } }
        public int? IDImagen { get { return _Motivo.IDImagen; } }

        public string Nombre { get { return _Motivo.Nombre; } }
        public SAMotivoCodificacion _Motivo { get; }
        /// <summary>
        /// The motivo is stored as given, so the properties need it to be non-null.
        /// </summary>
        public MotivoCodificacion(SAMotivoCodificacion motivo)
        {
            _Motivo = motivo;
        }
    }
}
