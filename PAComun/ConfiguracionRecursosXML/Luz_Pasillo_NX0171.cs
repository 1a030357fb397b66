namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an NX0171 corridor light on a terminal's bus (module ModuloBus) and its light actions.</summary>
    public partial class Luz_Pasillo_NX0171 : ConfiguracionRecursoXML
    {
        public int ModuloBus { get; set; }

        public ConfiguracionAccionesLuz AccionesLuz { get; set; } = new ConfiguracionAccionesLuz();
    }
}
