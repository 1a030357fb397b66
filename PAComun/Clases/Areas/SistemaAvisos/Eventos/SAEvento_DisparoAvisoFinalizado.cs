using PAComun.SistemaAvisos;
using PGNucleo;

namespace PAComun.Clases.Areas.SistemaAvisos.Eventos
{
    /// <summary>Tells that a notice's firing has ended (coded, cancelled...).</summary>
    public partial class SAEvento_DisparoAvisoFinalizado : global::Eventos.PGEventoUsuario
    {
        public SAAviso Aviso { get; set; }

        public SADisparoAviso DisparoAviso { get; set; }
    }
}
