namespace PAComun.Clases.Areas.SistemaAvisos.Eventos
{
    /// <summary>The notice and firing IDs: those given, else those of Aviso and DisparoAviso.</summary>
    public partial class SAEvento_DisparoAvisoFinalizado
    {
        private int? _IDAviso;
        private int? _IDDisparoAviso;

        public int IDAviso
        {
            get { return _IDAviso ?? Aviso?.IDAviso ?? 0; }
            set { _IDAviso = value; }
        }

        public int IDDisparoAviso
        {
            get { return _IDDisparoAviso ?? DisparoAviso?.IDDisparoAviso ?? 0; }
            set { _IDDisparoAviso = value; }
        }
    }
}
