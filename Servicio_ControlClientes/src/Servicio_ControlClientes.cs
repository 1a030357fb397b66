/*
 * Keeps a register of connected TCP clients and routes the core's events to them. A client appears
 * when it reports an apartado active. It disappears when its last apartado closes or a connection
 * probe fails. Each entry records the client's address, user, profiles and IDRecurso, and the
 * event types its apartados asked for. User events go to the clients that their destinations and
 * exceptions resolve to. Those marked Mantener are stored and replayed when a client opens an
 * apartado. Other events go to every client with an apartado that listed their type, and the
 * window is refreshed after each change to the register.
 */
using Eventos;
using PAComun.SistemaAvisos;
using PGNucleo;
using PGNucleo.Clases.Eventos.PGDestino;
using System;
using System.Collections.Generic;

using System.Linq;

namespace Servicio_ControlClientes
{
  public partial  class Servicio_ControlClientes:PGServicio
    {
        public override int IDServicio { get { return 1; } }
        public override string Nombre
        {
            get { return Properties.Resources.Servicio_ControlClientes_ControlDeClientes; }
        }
        public override string Descripcion
        {
            get { return Properties.Resources.Servicio_ControlClientes_GestionaLaComunicacionEntreLosServiciosDelServ_Etc; }
        }

        public override System.Drawing.Image Imagen
        {
            get { return PAComun.Properties.Resources.Servicio_ControlClientes; }
        }
        /// <summary>
        /// Only PGEvento is listed, and OnProcesarEvento tells the concrete types apart itself.
        /// </summary>
        public override List<Type> ClasesEventoRecepcion
        {
            get { return new List<Type> { typeof(PGEvento)}; }
        }
        protected override Type ClaseVentana
        {
            get { return typeof(FServicio_ControlClientes); }
        }

        protected override void OnIniciar()
        {
            // The collections must exist before the window refresh below, because the window reads
            // _Clientes.
            _Clientes = new SortedList<PGDireccionTCP, Cliente>();
            _EventosVivos = new List<PGEventoUsuario>();

            Ventana.ActualizarControles(this);

            // The server must be listening before pending actions are requested, since the answer
            // is sent on to clients through _ServidorEventosTCP; this call throws if the port
            // cannot be opened.
            IniciarServidorEventosTCP();
            
            //Solicitar las acciones pendientes para enviarlas por TCP al usuario
            Servidor.EnviarEvento(this, new SAEvento_SolicitarAccionesPendientes());
        }

        protected override void OnFinalizar()
        {
            // The timer is stopped before the server so no new probe round starts against it; the
            // register is emptied but _EventosVivos is kept.
            _Timer_PruebaConexionClientes.Stop();
            _ServidorEventosTCP.FinalizarServidor();
            _Clientes.Clear();
        }

        PGGestorEventosTCP _GestorEventosTCP;
        /// <summary>
        /// Created in IniciarServidorEventosTCP with AutoReset off; the elapsed handler restarts
        /// it, so rounds are 10 seconds apart counted from the end of the previous round.
        /// </summary>
        System.Timers.Timer _Timer_PruebaConexionClientes = null;
        int _Tiempo_Timer_PruebaConexionClientes = 10 * 1000; //cada 10 segundos
        PGServidorEventosTCP _ServidorEventosTCP;
        

        /// <summary>
        /// Asks for an asynchronous probe of every registered client, and each result arrives in
        /// _GestorEventosTCP_ConexionProbada. The finally block restarts the timer even when a
        /// round throws, so an error does not stop probing.
        /// </summary>
        void _Timer_PruebaConexionClientes_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                foreach (var cli in _Clientes)
                {
                    _GestorEventosTCP.ProbarConexion_Asincrono(cli.Value.Direccion);
                }
            }
            catch(Exception ex)
            {
                PGLog.LogError("Excepción en Servicio [" + Nombre + "] Timer Prueba Conexión Clientes", ex);
            }
            finally
            {
                _Timer_PruebaConexionClientes.Start();
            }
        }

        /// <summary>
        /// Returns null when no client is registered under the address.
        /// </summary>
        private Cliente ClientePorDireccion(PGDireccionTCP direccion)
        {
            Cliente cliente;
            if (_Clientes.TryGetValue(direccion, out cliente))
            {
                return cliente;
            }
            return null;
        }

        /// <summary>
        /// Resolves an event's targets in two passes: each destination adds the clients it matches,
        /// then each exception removes its matches. A client matched by several destinations is
        /// added more than once, so Distinct, which compares Cliente by reference, keeps one.
        /// Example: destinations user 5 and profile 2 both match client A, giving A twice; an IP
        /// exception with A's address then removes both copies. Destination types other than the
        /// ones tested add nothing.
        /// </summary>
        private List<Cliente> ClientesPorDestino(PGEventoUsuario eventoUsuario)
        {
            var destinos = eventoUsuario.Destinos;
            var excepciones = eventoUsuario.Excepciones;
            var clientes = new List<Cliente>();
            foreach (var destino in destinos)
            {
                if (destino is PGDestino_Usuario)
                {
                    clientes.AddRange(_Clientes.Values.Where(c => c.IDUsuario == (destino as PGDestino_Usuario).IDUsuario));
                }
                else if (destino is PGDestino_Perfil)
                {
                    clientes.AddRange(_Clientes.Values.Where(c => c.Perfiles.Contains((destino as PGDestino_Perfil).IDPerfil)));
                }
                else if (destino is PGDestino_IP)
                {
                    clientes.AddRange(_Clientes.Values.Where(c => c.Direccion == (destino as PGDestino_IP).Direccion));
                }
                else if (destino is PGDestino_Todos)
                {
                    clientes.AddRange(_Clientes.Values);
                }
                else if (destino is PGDestino_PCCliente)
                {
                    clientes.AddRange(_Clientes.Values.Where(c => c.IDRecurso == (destino as PGDestino_PCCliente).IDPCCliente));
                }
            }
            foreach (var excepcion in excepciones)
            {
                if (excepcion is PGDestino_Usuario)
                {
                    clientes.RemoveAll(c => c.IDUsuario == (excepcion as PGDestino_Usuario).IDUsuario);
                }
                if (excepcion is PGDestino_Perfil)
                {
                    clientes.RemoveAll(c => c.Perfiles.Contains((excepcion as PGDestino_Perfil).IDPerfil));
                }
                if (excepcion is PGDestino_IP)
                {
                    clientes.RemoveAll(c => c.Direccion == (excepcion as PGDestino_IP).Direccion);
                }
                if (excepcion is PGDestino_PCCliente)
                {
                    clientes.RemoveAll(c => c.IDRecurso == (excepcion as PGDestino_PCCliente).IDPCCliente);
                }
            }
            return clientes.Distinct().ToList();
        }


        /// <summary>
        /// Handles the result of a timer probe. A success updates UltimaComunicacion and a failure
        /// drops the client. An unknown address is ignored, since the server's own ConexionProbada
        /// handler may already have removed it.
        /// </summary>
        void _GestorEventosTCP_ConexionProbada(PGDireccionTCP direccion, bool conectado)
        {
            try
            {
                if (!_Clientes.ContainsKey(direccion))
                    return;
                var cliente = _Clientes[direccion];
                if (conectado)
                {
                    cliente.UltimaComunicacion = DateTime.Now;
                }
                else
                {
                    _Clientes.Remove(cliente.Direccion);
                }
                Ventana.ActualizarControles(this);
            }
            catch (Exception ex)
            {
                PGLog.LogError("Excepción en Servicio [" + Nombre + "] GestorEventosTCP_ConexionProbada", ex);
            }
        }

        /// <summary>
        /// Keyed by TCP address, so a client has one entry however many apartados it has open.
        /// </summary>
        internal SortedList<PGDireccionTCP, Cliente> _Clientes;

        /// <summary>
        /// Holds user events marked Mantener, at most one per IDEventoUsuario, which are replayed
        /// to clients that open an apartado.
        /// </summary>
        internal List<PGEventoUsuario> _EventosVivos;

        protected override void OnProcesarEvento(PGEvento evento)
        {
            // This check and the next one sit outside the if/else chain below, so these events
            // also pass through that chain.
            if (evento is PGEvento_EnviarEventoTCP)
            {
                var e = evento as PGEvento_EnviarEventoTCP;
                _ServidorEventosTCP.EnviarEnvento(e.DireccionTCP, e.Evento);
            }


            // Each pending action is treated like a freshly arrived user event, so it is sent and,
            // if marked Mantener, stored.
            if (evento is SAEvento_InformacionAccionesPendientes)
            {
                //Una lista de eventos que ya sucedieron y que hay que avisar de forma on pull al usuario
                foreach (SAEvento_NuevaAccionPendiente ev in (evento as SAEvento_InformacionAccionesPendientes).ListaEventosAccionPendientes)
                {
                    ProcesarEventoUsuario(ev);
                }
            }

            if (evento is PGEvento_InformarActivacionApartado)
            {
                var Ev = evento as PGEvento_InformarActivacionApartado;
                //Informar de si el apartado está o no activo
                Cliente cli = ClientePorDireccion(Ev.Origen);


                // An activation does one of three things: it registers a new address with this
                // apartado at one instance, adds the apartado to a known client, or counts one
                // more instance of an apartado already open. Each activation then resends every
                // live event addressed to the client.
                if (Ev.Activo)
                {
                    if (cli != null)
                    {
                        //si ya figuraba este apartado en la lista de apartados del cliente se cuenta una instancia más; después se pasan todos los eventos vivos
                        if (!cli.ApartadosActivos.ContainsKey(Ev.IDApartado))
                            cli.ApartadosActivos.Add(Ev.IDApartado, new InfoApartadoActivo(Ev.ListaRecepcionEventos.ListarTodasLasClasesConHijas()));
                        else
                            cli.ApartadosActivos[Ev.IDApartado].NuevaInstanciaApartado();
                    }
                    else
                    {
                        // A new client takes its user, profiles and IDRecurso from this first
                        // activation; later activations from the same address do not update them.
                        cli = new Cliente();
                        cli.IDUsuario = Ev.IDUsuario;
                        cli.Direccion = Ev.Origen;
                        cli.ApartadosActivos.Add(Ev.IDApartado, new InfoApartadoActivo(Ev.ListaRecepcionEventos.ListarTodasLasClasesConHijas()));
                        cli.Perfiles = Ev.Perfiles;
                        cli.IDRecurso = Ev.IDRecurso;
                        _Clientes.Add(cli.Direccion, cli);
                    }
                    ReenviarEventosVivosCliente(cli, Ev.IDApartado);
                }
                else if (cli != null)
                {
                    //Este apartado ya  no está activo en este cliente
                    if (cli.ApartadosActivos.ContainsKey(Ev.IDApartado))
                    {
                        //Eliminar el pertinente apartado de los activos del cliente
                        if (cli.ApartadosActivos[Ev.IDApartado].EliminarInstanciaApartado())
                            cli.ApartadosActivos.Remove(Ev.IDApartado);
                    }
                    // Apartado 7 opened twice needs two deactivations before its entry goes. Once
                    // no apartado is left the client is dropped, and its next activation registers
                    // it anew; deactivations from unknown addresses are ignored.
                    if (cli.ApartadosActivos.Count == 0)
                    {
                        //como no hay apartados activos elimino el cliente
                        _Clientes.Remove(cli.Direccion);

                    }
                }
                Ventana.ActualizarControles(this);
            }
            else if (evento is PGEventoUsuario)
            {
                ProcesarEventoUsuario(evento as PGEventoUsuario);
            }
            else if (evento is PGEvento_EliminarEventoUsuario)
            {
                // This only removes the stored copy so it is no longer replayed; clients that
                // already received it are not told here.
                var Ev = evento as PGEvento_EliminarEventoUsuario;
                _EventosVivos.RemoveAll(e => e.IDEventoUsuario == Ev.IDEventoUsuario);
            }
            else
            {
                // Any other event goes to each client at most once, even when several of its
                // apartados listed the type; the break stops at the first match. The check
                // compares the exact runtime type with each apartado's list.
                foreach (Cliente cli in _Clientes.Values)
                {
                    //no se ha enviado por ningún lado enviar el evento a quien solicitó recibirlo
                    foreach (InfoApartadoActivo inApartado in cli.ApartadosActivos.Values)
                    {
                        if (inApartado.ListaEventos.Contains(evento.GetType()))
                        {
                            EnviarEventoACliente(cli, evento);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends to the resolved clients, then for Mantener events replaces any stored event with
        /// the same IDEventoUsuario, so only the latest version is replayed.
        /// </summary>
        private void ProcesarEventoUsuario(PGEventoUsuario ev)
        {
            foreach (Cliente cli in ClientesPorDestino(ev))
                EnviarEventoACliente(cli, ev);

            if (ev.Mantener)
            {
                //si es un evento que debe mantenerse vivo en los clientes se mantiene
                if (_EventosVivos.Exists(e => e.IDEventoUsuario == ev.IDEventoUsuario))
                    _EventosVivos.RemoveAll(e => e.IDEventoUsuario == ev.IDEventoUsuario);
                _EventosVivos.Add(ev);
            }
        }

        public override bool RequiereLicencia
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Replays every live event whose resolved targets include this client, matched by
        /// reference; ToList fixes the set before sending.
        /// </summary>
        void ReenviarEventosVivosCliente(Cliente cliente, int idApartado)
        {
            foreach (var ev in _EventosVivos.Where(ev => ClientesPorDestino(ev).Contains(cliente)).ToList())
            {
                EnviarEventoACliente(cliente, ev);
            }
        }
    }
}
