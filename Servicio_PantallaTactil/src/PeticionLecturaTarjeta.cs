namespace Servicio_PantallaTactil
{
    /// <summary>A card or PIN read on a touch screen: GenerarActividad of TarjetaLeida/PINLeido says whether it books an activity.</summary>
    public class PeticionLecturaTarjeta : MensajesPantallaTactil
    {
        public enum TipoGenerarActividad
        {
            NoGenerarActividad = 0,
            GenerarActividad = 1
        }
    }
}
