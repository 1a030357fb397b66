/*
 * Cadence kinds of Galtevia treatments and tasks, from exact to yearly.
 */
namespace Servicio_MigracionGaltevia.Tools
{
    public enum TipoCadenciaGaltevia { Precisa, Diaria, Semanal, Mensual, Anual }
}
