/*
 * Runs the TCP event server that clients connect to and bridges it with the core. Starting it
 * wires the server's handlers and opens the core's configured port with retries; only then does
 * the connection-probe timer start. Incoming events are stamped with the sender's address and
 * handed to the core. Database connection requests are the exception and are answered straight
 * back. Outgoing events go through EnviarEventoACliente, and a lost connection removes the client
 * from the register.
 */
using PGNucleo;
using System;
using System.Threading;


namespace Servicio_ControlClientes
{
  partial  class Servicio_ControlClientes
    {
        private void IniciarServidorEventosTCP()
        {
            // The first call builds the server, subscribes the handlers and creates the probe
            // timer. A later call stops the running server and reuses them, so no handler is
            // subscribed twice.
            if (_ServidorEventosTCP == null)
            {
                _ServidorEventosTCP = new PGServidorEventosTCP();

                _ServidorEventosTCP.EventoRecibido += _ServidorEventosTCP_EventoRecibido;
                _ServidorEventosTCP.EventoEnviadoFallido += _ServidorEventosTCP_EventoEnviadoFallido;
                _ServidorEventosTCP.EventoRecibidoFallido += _ServidorEventosTCP_EventoRecibidoFallido;
                _ServidorEventosTCP.ConexionProbada += _ServidorEventosTCP_ConexionProbada;

                _GestorEventosTCP = _ServidorEventosTCP.GestorEventosTCP;
                _GestorEventosTCP.ConexionProbada += _GestorEventosTCP_ConexionProbada;
                _Timer_PruebaConexionClientes = new System.Timers.Timer(_Tiempo_Timer_PruebaConexionClientes) { AutoReset = false };
                _Timer_PruebaConexionClientes.Elapsed += _Timer_PruebaConexionClientes_Elapsed;

            }
            else
            {
                _ServidorEventosTCP.FinalizarServidor();
            }

            //se ponen varios intentos de escuhar en el puerto por si el proceso anterior no ha liberado todavía el puerto
            Exception ex = null;
            int intentosFallidos = 0;
            // Makes up to 20 attempts 500 ms apart, about 10 seconds in all. A success breaks out
            // with ex cleared, and only the last failure is rethrown.
            for (int j = 0; j < 20; j++)
            {
                ex = null;
                try
                {
                    _ServidorEventosTCP.IniciarServidor(Servidor.ConfiguracionNucleo.DireccionServidor.Puerto);
                }
                catch (Exception e)
                {
                    intentosFallidos++;
                    ex = e;
                    Thread.Sleep(500);
                    continue;
                }
                break;
            }
            if (ex != null)
                throw ex;
            // Reached only once the server is listening, so probes never run without it.
            _Timer_PruebaConexionClientes.Start();
        }

        /// <summary>
        /// Only a lost connection matters here; a success changes nothing, unlike the gestor's
        /// handler, which records the time.
        /// </summary>
        void _ServidorEventosTCP_ConexionProbada(PGDireccionTCP direccion, bool conectado)
        {
            if (!conectado)
            {
                if (!_Clientes.ContainsKey(direccion))
                    return;

                //Se ha perdido la conexión, se elimina el cliente
                _Clientes.Remove(direccion);
                Ventana.ActualizarControles(this);
            }
        }
        

        void _ServidorEventosTCP_EventoRecibidoFallido(PGDireccionTCP direccion, Exception ex)
        {
            PGLog.LogError("_ServidorEventosTCP_EventoRecibidoFallido de " + direccion.ToString(), ex);
        }

        void _ServidorEventosTCP_EventoEnviadoFallido(PGDireccionTCP direccion, PGEvento evento, Exception ex)
        {
            PGLog.LogError("_ServidorEventosTCP_EventoEnviadoFallido de " + direccion.ToString()+". Evento="+evento.NombreEvento, ex);
        }

        void _ServidorEventosTCP_EventoRecibido(PGServidorEventosTCP servidor, PGDireccionTCP direccion, PGEvento evento)
        {
            // Stamping Origen with the real address makes replies and register lookups use the
            // connection the event arrived on.
            if (evento is Eventos.PGEventoIP)
            {
                (evento as Eventos.PGEventoIP).Origen = direccion;
            }

            if(evento is Eventos.PGEvento_SolicitarConexionBD)
            {
                var peticion = evento as Eventos.PGEvento_SolicitarConexionBD;
                Eventos.PGEvento_InformarConexionBD respuesta = new Eventos.PGEvento_InformarConexionBD();

                PGLog.LogInfo("Se ha recibido la petición de conexión de BD de la IP :" + peticion.Origen.IP + " y puerto " + peticion.Origen.Puerto + ".");
                // The answer carries the connection string from the BD settings and goes only to
                // the requesting address.
                respuesta.CadenaConexion = BD.Properties.Settings.Default.ConexionBD;

                _ServidorEventosTCP.EnviarEnvento(peticion.Origen, respuesta);                
            }
            else
            {
                // Every other event enters the core's event flow with this service as its sender.
                Servidor.EnviarEvento(this, evento);
            }

        }

        private void FinalizarServidorEventosTCP()
        {
            _ServidorEventosTCP.FinalizarServidor();
        }

        private void EnviarEventoACliente(Cliente cliente, PGEvento evento)
        {
            _ServidorEventosTCP.EnviarEnvento(cliente.Direccion,evento);
        }
    }
}
