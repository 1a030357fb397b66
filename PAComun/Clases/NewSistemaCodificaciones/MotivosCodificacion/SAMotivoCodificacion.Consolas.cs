namespace PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion
{
    public partial class SAMotivoCodificacion
    {
        /// <summary>Image of the reason (PAC_Imagenes), its parent reason and its action type.</summary>
        public int? IDImagen { get; set; }

        public int? IDPadre { get; set; }

        public int IDTipoAccion { get; set; }

        /// <summary>Notes given with the coding.</summary>
        public string Observaciones { get; set; }
    }
}
