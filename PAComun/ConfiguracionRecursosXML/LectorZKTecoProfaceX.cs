using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a ZKTeco ProfaceX face/palm reader (part 038): its serial number, what its events become
    /// (accesses, clock-ins or both), the incidence type of its clock-ins and the site whose workers it holds.</summary>
    public partial class LectorZKTecoProfaceX : ConfiguracionRecursoXML
    {
        public enum TipoLectorZKTeco
        {
            ACCESOS,
            PRESENCIA,
            ACCESOS_PRESENCIA
        }

        public string NumeroSerie { get; set; }

        public TipoLectorZKTeco TipoLector { get; set; }

        public int? IDTipoIncencia { get; set; }

        public int? Sede { get; set; }
    }
}
