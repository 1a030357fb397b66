using System.Windows.Forms;
using VoIP;
using BD;
using PGNucleo;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using Servicio_Telefonia.IP;
using System.Xml.Serialization;
using Servicio_Telefonia.PeticionesHistorico.Eventos;

namespace Servicio_Telefonia
{
    public partial class ATControlLineas
    {
    }
}
