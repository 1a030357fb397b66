namespace PAComun.ConfiguracionRecursosXML
{
    // What an IP terminal's wireless devices show when they raise an alarm: their texts (long, medium, short), the
    // terminal zone they belong to and, where they have one, their own image.

    public partial class NewNX0320
    {
        public string TextoLargo { get; set; }
        public string TextoMedio { get; set; }
        public string TextoCorto { get; set; }
        public int Zona { get; set; }
        public int? Imagen { get; set; }
    }

    public partial class NX1301
    {
        public string TextoLargo { get; set; }
        public string TextoMedio { get; set; }
        public string TextoCorto { get; set; }
        public int Zona { get; set; }
        public int? Imagen { get; set; }
    }

    public partial class NewDispositivoInalambrico
    {
        public string TextoLargo { get; set; }
        public string TextoMedio { get; set; }
        public string TextoCorto { get; set; }
        public int Zona { get; set; }
        public int? Imagen { get; set; }
    }

    public partial class NewNX0130
    {
        public string TextoLargo { get; set; }
        public string TextoMedio { get; set; }
        public string TextoCorto { get; set; }
        public int Zona { get; set; }
    }

    /// <summary>NX0061 wireless device of an IP terminal (type Sys.NewTiposRecursos.NewNX0061).</summary>
    public partial class NewNX0061 : ConfiguracionRecursoXML
    {
        public uint Codigo { get; set; }
        public string TextoLargo { get; set; }
        public string TextoMedio { get; set; }
        public string TextoCorto { get; set; }
        public int Zona { get; set; }
    }

    /// <summary>NX0081 wireless device of an IP terminal (type Sys.NewTiposRecursos.NewNX0081).</summary>
    public partial class NewNX0081 : ConfiguracionRecursoXML
    {
        public uint Codigo { get; set; }
        public string TextoLargo { get; set; }
        public string TextoMedio { get; set; }
        public string TextoCorto { get; set; }
        public int Zona { get; set; }
    }
}
