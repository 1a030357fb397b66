namespace Servicio_IntegracionAntenasFEIGLavanderia.Properties
{
    /// <summary>The service reads its texts as Properties.Resources; they stand in the designer class Resources.</summary>
    internal class Resources : global::Servicio_IntegracionAntenasFEIGLavanderia.Resources
    {
    }
}
