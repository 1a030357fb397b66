// Stand-in for the web service proxy (CAPService) of the Alcatel OXO's XML call accounting service (CAP): the PBX keeps
// its call tickets in a queue that a logged-in session reads one at a time (getTicket) and deletes by checksum. No PBX
// is rebuilt: a PBX registered here under its address (CentralitaCAP.Registrar, by a test) holds the account and the
// tickets that are given to it.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CAPService.AlcXMLCAPService;

namespace CAPService.AlcXMLCAPService
{
    public enum CAPStatus
    {
        ACC_OK,
        ACP_NOMORE_RECORDS,
        ACC_LOGIN_FAILED,
        ACC_NOT_CONNECTED,
        ACC_UNKNOWN_SESSION,
        ACC_UNKNOWN_TICKET
    }
}

namespace CAPService
{
    /// <summary>A PBX as the CAP service reaches it: its account and its queue of tickets (XML with a Checksum).</summary>
    public class CentralitaCAP
    {
        private static readonly ConcurrentDictionary<string, CentralitaCAP> _Centralitas = new ConcurrentDictionary<string, CentralitaCAP>();

        public string Usuario { get; }
        public string Password { get; }
        internal readonly List<string> Tickets = new List<string>();
        internal readonly HashSet<int> Sesiones = new HashSet<int>();

        private CentralitaCAP(string usuario, string password)
        {
            Usuario = usuario;
            Password = password;
        }

        public static CentralitaCAP Registrar(string direccion, string usuario, string password) => _Centralitas[direccion] = new CentralitaCAP(usuario, password);

        public static void Quitar(string direccion) => _Centralitas.TryRemove(direccion, out _);

        internal static CentralitaCAP En(string direccion) => direccion != null && _Centralitas.TryGetValue(direccion, out CentralitaCAP c) ? c : null;

        public void AgregarTicket(string xml)
        {
            lock (Tickets)
                Tickets.Add(xml);
        }

        /// <summary>The tickets not deleted yet.</summary>
        public List<string> Pendientes()
        {
            lock (Tickets)
                return Tickets.ToList();
        }
    }

    /// <summary>The proxy: the calls the driver makes, answered by the PBX registered at the address given.</summary>
    public class CAPService
    {
        private static int _UltimaSesion;
        private CentralitaCAP _Centralita;

        public CAPStatus SetConnectionParameters(string direccion, string usuario, string password, bool xml, string a, string b, string c, string d)
        {
            _Centralita = CentralitaCAP.En(direccion);
            return _Centralita == null ? CAPStatus.ACC_NOT_CONNECTED : CAPStatus.ACC_OK;
        }

        public CAPStatus login(string usuario, string password, int tiempo, ref int sesion)
        {
            if (_Centralita == null)
                return CAPStatus.ACC_NOT_CONNECTED;
            if (usuario != _Centralita.Usuario || password != _Centralita.Password)
                return CAPStatus.ACC_LOGIN_FAILED;
            lock (_Centralita.Tickets)
                _Centralita.Sesiones.Add(sesion = System.Threading.Interlocked.Increment(ref _UltimaSesion));
            return CAPStatus.ACC_OK;
        }

        /// <summary>The first ticket of the queue (it stays until deleted).</summary>
        public CAPStatus getTicket(int sesion, ref string ticket)
        {
            if (!Abierta(sesion))
                return CAPStatus.ACC_UNKNOWN_SESSION;
            lock (_Centralita.Tickets)
            {
                if (_Centralita.Tickets.Count == 0)
                    return CAPStatus.ACP_NOMORE_RECORDS;
                ticket = _Centralita.Tickets[0];
                return CAPStatus.ACC_OK;
            }
        }

        /// <summary>Deletes the ticket whose Checksum is checksum.</summary>
        public CAPStatus deleteCurrentTicket(int sesion, int checksum)
        {
            if (!Abierta(sesion))
                return CAPStatus.ACC_UNKNOWN_SESSION;
            lock (_Centralita.Tickets)
            {
                int i = _Centralita.Tickets.FindIndex(t => Regex.Match(t, "<Checksum>\\s*(-?\\d+)\\s*</Checksum>").Groups[1].Value == checksum.ToString());
                if (i < 0)
                    return CAPStatus.ACC_UNKNOWN_TICKET;
                _Centralita.Tickets.RemoveAt(i);
                return CAPStatus.ACC_OK;
            }
        }

        public CAPStatus logout(int sesion)
        {
            if (!Abierta(sesion))
                return CAPStatus.ACC_UNKNOWN_SESSION;
            lock (_Centralita.Tickets)
                _Centralita.Sesiones.Remove(sesion);
            return CAPStatus.ACC_OK;
        }

        private bool Abierta(int sesion)
        {
            if (_Centralita == null)
                return false;
            lock (_Centralita.Tickets)
                return _Centralita.Sesiones.Contains(sesion);
        }
    }
}
