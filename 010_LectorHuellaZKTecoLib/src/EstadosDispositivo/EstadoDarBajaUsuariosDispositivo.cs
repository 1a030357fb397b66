namespace LectorHuellaZKTecoLib.EstadosDispositivo
{

    /// <summary>
    /// Removes users from the terminal by index, advancing only when the step for that index
    /// reports success.
    /// </summary>
    internal sealed class EstadoDarBajaUsuariosDispositivo : EstadoDispositivo
    {
        int indice;

        internal EstadoDarBajaUsuariosDispositivo(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        /// <summary>
        /// Unlike the add state, the index is not reset here, so re-entering resumes where the
        /// previous pass stopped.
        /// </summary>
        internal override void Activar()
        {
            InformarActivacion();
        }

        internal override void OnMetodoPeriodico()
        {
            if (_Dispositivo.ComprobarBajaUsuarioDispositivo(indice)) {
                indice++;   
            }
        }

        internal override void Desactivar()
        {
            InformarDesactivacion();
        }
    }

}
