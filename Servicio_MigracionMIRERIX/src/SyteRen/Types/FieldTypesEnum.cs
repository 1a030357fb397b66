namespace SyteRen.Types
{
    /// <summary>
    /// Enumeración de los diferentes tipos existentes en los documentos dinámicos de la API de Mirerix.
    /// </summary>
    public enum FieldTypesEnum
    {
        /// <summary>
        /// Tipo de dato desconocido.
        /// </summary>
        DESCONOCIDO = 0,
        /// <summary>
        /// Campo de texto libre.
        /// </summary>
        TEXT = 1,
        /// <summary>
        /// Campo numérico.
        /// </summary>
        NUMERIC = 2,
        /// <summary>
        /// Aparece un desplegable con una lista.
        /// </summary>
        LIST = 3,
        /// <summary>
        /// Campo de selección de múltiples respuestas.
        /// </summary>
        CHECK = 4,
        /// <summary>
        /// Campo de selección de sí o no.
        /// </summary>
        YESNO = 5,
        /// <summary>
        /// Campo para seleccionar una fecha.
        /// </summary>
        DATE = 6,
        /// <summary>
        /// Campo para seleccionar una fecha y hora.
        /// </summary>
        DATETIME = 7
    }
}
