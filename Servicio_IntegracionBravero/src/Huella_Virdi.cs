using System.Collections.Generic;
using PGNucleo;

namespace Modulo_ControlPresencia
{
    /// <summary>A Virdi fingerprint as VIR_Huellas.DatosHuella keeps it (XML): its samples and their size.</summary>
    public class Huella_Virdi : PGObjetoSerializableXML
    {
        public List<byte[]> ListaSamples { get; set; }
        public int TamañoSample { get; set; }
    }
}
