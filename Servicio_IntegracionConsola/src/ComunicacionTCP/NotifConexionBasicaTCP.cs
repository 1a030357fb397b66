namespace Servicio_IntegracionConsola.ComunicacionTCP
{
    /// <summary>
    /// Interfaz para emitir eventos de conexiones TCP
    /// </summary>
    public interface NotifConexionBasicaTCP
    {
        /// <summary>
        /// Función llamada al reconocerse una conexión por parte de un cliente tCP.
        /// </summary>
        /// <param name="conexion">Conexión que se ha generado.</param>
        void Conexion(ConexionBasicaTCP conexion);          //!Interfaz. Generado en una conexión.
        /// <summary>
        /// Función que indica que se ha recibido un mensaje proveniente de la conexión de ip+puerto indicados.
        /// </summary>
        /// <param name="conexion">Dirección puede ser ruta o ip+puerto.</param>
        /// <param name="mensaje">Mensaje recibido.</param>
        void RecepcionMensaje(ConexionBasicaTCP conexion, string mensaje);//!Interfaz. Generado en una conexión.
        /// <summary>
        /// Función que indica que se ha emitido un mensaje por la conexión de ip+puerto indicados.
        /// </summary>
        /// <param name="conexion">Dirección puede ser ruta o ip+puerto.</param>
        /// <param name="mensaje">Mensaje emitido.</param>
        void EmisionMensaje(ConexionBasicaTCP conexion, string mensaje);    //!Interfaz. Generado en una conexión.
        /// <summary>
        /// Función que indica la desconexión de la conexión de ip+puerto indicados.
        /// </summary>
        /// <param name="conexion">Dirección puede ser ruta o ip+puerto.</param>
        void Desconexion(ConexionBasicaTCP conexion);       //!Interfaz. Generado en una conexión.
    }
}
