using PGNucleo;

namespace Eventos
{
    /// <summary>Asks the server to stop the service IDServicio.</summary>
    public class PGEvento_FinalizarServicio : PGEvento
    {
        public int IDServicio { get; set; }
    }

    /// <summary>Asks the server to restart (stop, then start) the service IDServicio.</summary>
    public class PGEvento_ReiniciarServicio : PGEvento
    {
        public int IDServicio { get; set; }
    }

    /// <summary>Raised by the server every second.</summary>
    public class PGEvento_Timer1s : PGEvento
    {
    }

    /// <summary>Raised by the server every ten seconds.</summary>
    public class PGEvento_Timer10s : PGEvento
    {
    }

    /// <summary>Raised by the server every minute.</summary>
    public class PGEvento_Timer1m : PGEvento
    {
    }
}
