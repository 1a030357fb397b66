/*
 * Base of every device state: each one holds its kDispositivo and stores its UTC creation time in
 * Fecha. Subclasses put setup in Activar, per-tick protocol steps in OnMetodoPeriodico and closing
 * logs in Desactivar.
 */
using System;

namespace Servicio_IntegracionBravero
{
	internal abstract class EstadoDispositivo
	{
		private DateTime _Fecha;
		public DateTime Fecha
		{
			get{return _Fecha ; }
			set {_Fecha=value;}
		}
		private kDispositivo _Dispositivo;
		public kDispositivo Dispositivo
		{
			get{return _Dispositivo;}
			set {_Dispositivo=value;}
		}
		private static ConstructorMensajes _ConstructorMensajes;
		public static ConstructorMensajes ConstructorMensajes
		{
			get {return _ConstructorMensajes;}
			set {_ConstructorMensajes=value;}
		}
		public EstadoDispositivo()
		{
			_Fecha=DateTime.Now.ToUniversalTime();
		}
		public abstract void Activar();
		public abstract void OnMetodoPeriodico();
		public abstract void Desactivar();
	}
}
