namespace Protocolo
{
    /// <summary>A request sent to (or received from) a terminal.</summary>
    public abstract class Peticion
    {
    }

    /// <summary>A terminal's reply to a request.</summary>
    public abstract class Respuesta
    {
    }
}
