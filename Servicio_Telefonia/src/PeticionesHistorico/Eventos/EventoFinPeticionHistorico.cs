/*
 * PGEvento subclass carrying a request id, terminal id and record count.
 */
using PGNucleo;

namespace Servicio_Telefonia.PeticionesHistorico.Eventos
{
    public class EventoFinPeticionHistorico : PGEvento
    {
        public string IdPeticion;
        public int IdTerminal;
        public int NumRegistrosPeticion;
    }
}
