/*
 * Declares operations on a Concentrador: two resets, configuring a COM setting and checking its IP
 * (both report success as a Boolean), and setting the time.
 */
using System;

namespace Servicio_IntegracionMatrix
{
	public interface ComunicacionUDP
	{
		void ResetearNX0410(Concentrador matrix);
		void ResetearAplicacion(Concentrador matrix);

		Boolean ConfigurarCOM(Concentrador matrix);
		Boolean VerificarIP(Concentrador matrix);

		void PonerHora(Concentrador matrix);

	}
}
