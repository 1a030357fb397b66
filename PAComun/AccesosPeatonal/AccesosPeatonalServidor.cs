namespace PAComun.AccesosPeatonal
{
    /// <summary>How a pedestrian access is recorded (the access rows' IDTipoEstado and IDTipoIdentificacion).</summary>
    public static class AccesosPeatonalServidor
    {
        public enum EstadoAcceso : byte
        {
            ACEPTADO = 1,
            ACEPTADO_USUARIOINEXISTENTE = 2,
            DENEGADO = 3,
            DENEGADO_USUARIO = 4,
            DENEGADO_FECHA = 5
        }

        public enum TipoIdentificacion : byte
        {
            PROXIMIDAD = 1,
            CODIGO = 2
        }
    }
}
