namespace PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad
{
    public partial class SACodificacion
    {
        /// <summary>The resource (console, terminal) where the coding was made.</summary>
        public int? IDRecursoRealizador { get; set; }

        /// <summary>The observations given with the coding.</summary>
        public void SetNotasDeVozYObservaciones(string notas)
        {
            Texto = notas;
        }
    }
}
