namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// Instancia del parámetro de configuración de parámetros HW en software
    /// </summary>
    internal class ParametroConfiguracionHW
    {
        public Protocolo.Configuracion.ParConfig Contenido; //Parámetro HW solicitado

        /// <summary>
        /// False by default, which means the parameter is only being read, not requested.
        /// </summary>
        public bool DesdeSoftware;//Indica si el parámetro se está pidiendo desde software o solo leyendo
    }
}
