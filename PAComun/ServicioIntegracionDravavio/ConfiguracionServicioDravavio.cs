using System;
using PGNucleo;

namespace PAComun.ServicioIntegracionDravavio
{
    /// <summary>Settings of the Dravavio integration (service 16) that the telephony service reads: the address of its SIP gateway.</summary>
    [Serializable]
    public partial class ConfiguracionServicioDravavio : PGConfiguracion
    {
        public string IPSIPDravavio { get; set; }
    }
}
