/*
 * Holds a device IP configuration that is passed to the SDK.
 */
namespace Servicio_IntegracionBravero.Dispositivos.XPass2.SDK
{
    public class NetworkParams
    {
        private bool _useDHCP;
        public bool DHCP
        {
            get { return _useDHCP; }
            set
            {
                _useDHCP = value;

                // Turning DHCP off blanks the address, mask and gateway, so DHCP must be set
                // before those fields or they are lost. Puerto is kept.
                if (_useDHCP == false)
                {
                    DireccionIP = string.Empty;
                    MascaraRed = string.Empty;
                    Gateway = string.Empty;
                }
            }
        }

        public string DireccionIP { get; set; }
        public string MascaraRed { get; set; }
        public string Gateway { get; set; }
        public int Puerto { get; set; }
    }
}
