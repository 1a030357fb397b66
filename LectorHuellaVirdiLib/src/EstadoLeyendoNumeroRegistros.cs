namespace LectorHuellaVirdiLib
{
    /// <summary>
    /// Asks the reader for its record count once, then waits for the reply message.
    /// </summary>
    class EstadoLeyendoNumeroRegistros:EstadoDispositivo
    {
        public EstadoLeyendoNumeroRegistros(VDispositivo dispositivo)
        {
            Dispositivo = dispositivo;
        }
        /// <summary>
        /// Comprueba si hay nuevos registros en el del dispositivo. Preguntará por el número de
        /// registros del dispositivo.
        /// </summary>
        public override void Activar()
        {
            Dispositivo.MostrarInterfaz("Se activa EstadoLeyendoNumeroRegistros");
            this.Dispositivo.MostrarEstado();
            // Stamped before the request is sent, so it records when the check began, even if no
            // reply comes.
            Dispositivo.FechaUltimaDescarga = System.DateTime.Now;
            Dispositivo.SolicitarNumeroRegistros();
        }

        public override void OnMetodoPeriodico()
        {
            //Do none but wait for incomming messages
        }

        public override void Desactivar()
        {
            Dispositivo.MostrarInterfaz("Se desactiva EstadoLeyendoNumeroRegistros");
        }
    }
}
