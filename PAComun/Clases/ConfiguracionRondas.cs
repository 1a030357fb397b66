namespace PAComun.Clases
{
    /// <summary>Configuration of the rounds service (part 052): the websocket settings that the rounds app connects to.</summary>
    public class ConfiguracionRondas : ConfiguracionWebsockets
    {
    }
}
