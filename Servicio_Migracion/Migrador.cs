namespace Servicio_Migracion
{
    /// <summary>
    /// Base of the migrators: connects to the source of a migration, migrates it and disconnects; what it has to say
    /// goes out through EventoLog, which the service shows in its window.
    /// </summary>
    public abstract partial class Migrador
    {
        public delegate void Delegate_EventoLog(string mensaje);

        public event Delegate_EventoLog EventoLog;

        /// <summary>Hands the message to whoever listens to EventoLog.</summary>
        protected void EnviarEventoLog(string mensaje)
        {
            EventoLog?.Invoke(mensaje);
        }

        public abstract void Conectar();

        public abstract void Migrar();

        public abstract void Desconectar();
    }
}
