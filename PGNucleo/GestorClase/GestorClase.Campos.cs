namespace PGNucleo
{
    public partial class GestorClase
    {
        /// <summary>The field named nombre (null when none is).</summary>
        public Campo this[string nombre] => CampoNombre(nombre);

        public partial class Campo
        {
            /// <summary>The field's label: its Texto.</summary>
            public string Etiqueta
            {
                get { return Texto; }
                set { Texto = value; }
            }

            public string TextoAyuda { get; set; }
        }
    }
}
