/*
 * Plain data holder pairing a card's numeric id with its code.
 */
namespace NewServicioConfiguracionIPLib.ObjetosConfiguracion
{
    class Tarjeta
    {
        public Tarjeta()
        {

        }

        public int IdTarjeta { get; set; }
        public string Codigo { get; set; }
    }
}
