using PGNucleo;

namespace PAComun.Clases
{
    /// <summary>
    /// Configuration of the websocket services (057 and its subclasses, 052): the port that the websocket server listens on;
    /// 0 means not configured. Partial: each service adds the members it reads in its own file.
    /// </summary>
    public partial class ConfiguracionWebsockets : PGConfiguracion
    {
        public int Puerto { get; set; }
    }
}
