using System.Collections.Generic;
using BD;

namespace Servicio_IntegracionNX0390
{
    /// <summary>
    /// An NX0390 "MA" console as the service builds it: its settings, zones, slave terminals and residents. Its device
    /// protocol is not known, so no connection is opened and nothing is sent.
    /// </summary>
    public class NX0390MA
    {
        /// <summary>Reasons of the codings (action type 5) and of the tasks (type 2), shared by every console.</summary>
        public static List<SBA_TipoMotivoAccion> avisos = new List<SBA_TipoMotivoAccion>();
        public static List<SBA_TipoMotivoAccion> tareas = new List<SBA_TipoMotivoAccion>();

        public readonly string ip;
        public readonly Servicio_IntegracionNX0390 servicio;
        public int idRecurso;
        public bool botonAlarma;
        public bool presenciaTarjeta;
        public bool presenciaVerde;
        public bool alarmaAudio;
        public string zona;
        public int IDZona;
        public List<int> listaZonas = new List<int>();
        public List<TerminalEsclavo> terminales = new List<TerminalEsclavo>();
        public List<Cliente> clientes = new List<Cliente>();

        public NX0390MA(string ip, Servicio_IntegracionNX0390 servicio)
        {
            this.ip = ip;
            this.servicio = servicio;
        }

        /// <summary>Closes the console's connection: none is open.</summary>
        public void CierraConexion()
        {
        }

        /// <summary>A resident of the console's zone, with the name of its place.</summary>
        public class Cliente
        {
            public PAC_Persona persona;
            public string NombrePlaza;
        }
    }

    /// <summary>An NX0015 terminal that answers to a console.</summary>
    public class TerminalEsclavo
    {
        public readonly string ip;
        public readonly NX0390MA consola;

        public TerminalEsclavo(string ip, NX0390MA consola)
        {
            this.ip = ip;
            this.consola = consola;
        }
    }
}
