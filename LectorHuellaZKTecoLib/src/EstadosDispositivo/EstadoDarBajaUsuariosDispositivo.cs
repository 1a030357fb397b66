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
        /// As in the add state, the index is reset here, so each entry starts a new pass from
        /// the first user.
        /// </summary>
        internal override void Activar()
        {
            indice = 0;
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
