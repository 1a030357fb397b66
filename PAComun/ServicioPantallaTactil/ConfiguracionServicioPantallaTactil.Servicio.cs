namespace PAComun.ServicioPantallaTactil
{
    public partial class ConfiguracionServicioPantallaTactil
    {
        /// <summary>TCP port on which part 050 waits for the touch screens' gateway (this build's default).</summary>
        public int Puerto { get; set; } = 10031;
    }
}
