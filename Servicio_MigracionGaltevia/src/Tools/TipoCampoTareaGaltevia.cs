/*
 * Field kinds of Galtevia tasks, with fixed numeric values 0 to 4.
 */
using BD;
using PGNucleo;

namespace Servicio_MigracionGaltevia.Tools
{
    public enum TipoCampoTareaGaltevia {
        Texto = 0,
        Lista = 1,
        Fecha = 2,
        Boton = 3,
        MultiBotonALista = 4,
    }
}
