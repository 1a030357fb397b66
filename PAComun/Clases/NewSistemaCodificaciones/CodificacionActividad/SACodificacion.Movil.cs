using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;

namespace PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad
{
    /// <summary>The names part 017 gives the coding's data, and the patient the coded work was for.</summary>
    public partial class SACodificacion
    {
        public int? IDPaciente { get; set; }

        public System.DateTime FechaCodificacion { get => Fecha; set => Fecha = value; }

        public int IDPersonalCodificador { get => IDPersona ?? 0; set => IDPersona = value; }

        private SAMotivoCodificacion _MotivoCodificacion;

        public SAMotivoCodificacion MotivoCodificacion
        {
            get => IDMotivo.HasValue ? (_MotivoCodificacion?.ID == IDMotivo ? _MotivoCodificacion : new SAMotivoCodificacion { ID = IDMotivo.Value }) : null;
            set { _MotivoCodificacion = value; IDMotivo = value?.ID; }
        }

        /// <summary>The room's terminal: the medium of the coding.</summary>
        public int? IDTerminal { get => IDRecursoMedio; set => IDRecursoMedio = value; }

        public string Observaciones { get => Texto; set => Texto = value; }
    }
}
