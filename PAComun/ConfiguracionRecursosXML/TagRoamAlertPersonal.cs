namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>A personal RoamAlert tag (part 035): what its button does.</summary>
    public partial class TagRoamAlertPersonal : DispositivoRoamAlert
    {
        public enum TipoAccionBotonTag
        {
            Alarma,
            MostrarPersona
        }

        public TipoAccionBotonTag AccionBoton { get; set; }
    }
}
