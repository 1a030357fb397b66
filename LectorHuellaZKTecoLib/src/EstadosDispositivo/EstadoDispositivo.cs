/*
 * Abstract base for the device states. Each state is bound to one device and implements entry,
 * tick and exit hooks, and shared helpers report entry and exit by the state's short type name.
 */
namespace LectorHuellaZKTecoLib.EstadosDispositivo
{
    public abstract class EstadoDispositivo
    {
        internal ZKDispositivo _Dispositivo;

        internal abstract void Activar();

        internal abstract void OnMetodoPeriodico();

        internal abstract void Desactivar();

        internal EstadoDispositivo(ZKDispositivo dispositivo)
        {
            _Dispositivo = dispositivo;
        }

        internal string GetNombre()
        {
            string ssalida = ToString();
            // The default ToString gives the full type name, so keeping the text after the last
            // dot turns "X.EstadoReposo" into "EstadoReposo". With no dot, -1 + 1 keeps the whole
            // string.
            return ssalida.Substring(ssalida.LastIndexOf(".") + 1);
        }

        internal void InformarActivacion()
        {
            _Dispositivo.MostrarInterfaz("Se activa " + GetNombre());
            _Dispositivo.MostrarEstado();
        }

        internal void InformarDesactivacion()
        {
            _Dispositivo.MostrarInterfaz("Se desactiva " + GetNombre());
        }

    }

    
}
