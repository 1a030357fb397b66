using System;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an RF device that a terminal learns by its code (UCR remote, bed sensor, detector...).
    /// Devices sort by their RF slot, then by code.</summary>
    public partial class Dispositivo_RF : Tirador_Inalambrico, IComparable
    {
        public int CompareTo(object obj)
        {
            Dispositivo_RF otro = obj as Dispositivo_RF;
            if (otro == null)
                return 1;
            int r = Nullable.Compare(Posicion, otro.Posicion);
            return r != 0 ? r : CodigoRF_Int.CompareTo(otro.CodigoRF_Int);
        }
    }
}
