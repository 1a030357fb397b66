using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an Android device of the alarm app (−68): the code it registers with, its Android ID and GCM token.</summary>
    public partial class DispositivoAndroid : ConfiguracionRecursoXML
    {
        public string Identificador { get; set; }

        public string Android_ID { get; set; }

        public string Android_Token { get; set; }
    }
}
