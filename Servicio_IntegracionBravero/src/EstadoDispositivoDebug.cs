/*
 * Test state that, on every tick, reloads the database permissions and sends three fixed raw
 * frames whose replies are discarded. It then sends a fingerprint enrolment for the hardcoded
 * identifier, built from that permission's PIN and fingerprint data. Nothing here calls
 * CambiarEstado, so the sequence repeats each tick.
 */
namespace Servicio_IntegracionBravero
{
	class EstadoDispositivoDebug:EstadoDispositivo
	{
		public EstadoDispositivoDebug(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
			
		}
		public override void Activar()
		{
		}
		public override void OnMetodoPeriodico()
		{
			
			string identificador="000000004C";
			Dispositivo.LeerPermisosBD();
			byte[] buffer ={2,(byte)'5',(byte)'3',(byte)'7',(byte)'0',(byte)'0',(byte)'0',(byte)'1',3};
			byte[] reply=Dispositivo.EmitirPeticion(buffer);
			buffer =new byte[]{2,(byte)'5',(byte)'6',(byte)'6',3};
			reply=Dispositivo.EmitirPeticion(buffer);
			buffer =new byte[]{2,(byte)'3',(byte)'5',(byte)'2',(byte)'0',(byte)'E',3};
			reply=Dispositivo.EmitirPeticion(buffer);

			kPermisoBD permisoPrueba=Dispositivo.GetPermisoBD(identificador);

			
			//Testeamos la programación de un permiso con datos de huella
			buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.AltaConHuella(permisoPrueba.Identificador,permisoPrueba.Pin,permisoPrueba.DatosHuella);
			reply=Dispositivo.EmitirPeticion(buffer);
		}
		public override void Desactivar()
		{
		}
		
	}
}
