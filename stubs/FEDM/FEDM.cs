// Stand-in for the FEIG FEDM reader SDK (FEDM.Core): only the members that parts 024 and 025 call.
// ReaderModule.IAsync.StartNotificationTask listens on TCP (all addresses) for a reader that pushes
// its notifications; a test or a try plays the reader on 127.0.0.1. Each notification is a block of
// text lines ended by an empty line:
//   BRM                   then one line per tag read: "<antenna mask>;<IDD>[;<date>;<time>]"
//   DIAG                  then the lines of the reader's diagnostic report
//   ERROR <code>          a notification that carries an error code
// A BRM block fills the reader's BRM table and calls OnNewNotification, a DIAG block calls
// OnNewReaderDiagnostic; with ack the listener answers "ACK" after each block.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FEDM.Core
{
    /// <summary>Error raised by the SDK.</summary>
    public class FeException : Exception
    {
        public int ErrorCode { get; }

        public FeException(int errorCode, string message, Exception inner = null) : base(message, inner)
        {
            ErrorCode = errorCode;
        }
    }

    /// <summary>What a notification task calls back.</summary>
    public interface INotificationListener
    {
        void OnNewNotification(int error, string remoteIP, uint portNr);

        void OnNewReaderDiagnostic(int error, IInfoGroup.ReaderDiagnostic diagnosticData, string remoteIP, uint portNr);

        void OnNewInput(int error, byte input, string remoteIP, uint portNr);

        void OnNewPeopleCounterEvent(int error, uint counter1, uint counter2, uint counter3, uint counter4, string remoteIP, uint portNr, uint busAddress);
    }

    public class IInfoGroup
    {
        /// <summary>The reader's diagnostic report, as text.</summary>
        public class ReaderDiagnostic
        {
            private readonly string _Report;

            public ReaderDiagnostic(string report)
            {
                _Report = report;
            }

            public string GetReport() => _Report;
        }
    }

    /// <summary>The buffered-read-mode table: the tags of the last notification.</summary>
    public class IBrmTableGroup
    {
        private readonly List<BrmTableItem> _Items = new List<BrmTableItem>();
        private uint _Size = 256;

        public class SectorAnt
        {
            /// <summary>Antenna that read the tag, one bit per connector (bit 0 = connector 1).</summary>
            public byte antNo;
        }

        public class SectorIDD
        {
            internal string Idd;

            public string GetIDD() => Idd;
        }

        public class SectorTime
        {
            internal string Date, Time;

            public string GetDate() => Date;

            public string GetTime() => Time;
        }

        public class BrmTableItem
        {
            public SectorAnt sectorAnt = new SectorAnt();
            public SectorIDD sectorIDD = new SectorIDD();
            public SectorTime sectorTime = new SectorTime();
        }

        public void SetSize(uint size)
        {
            lock (_Items)
                _Size = size;
        }

        public uint GetLength()
        {
            lock (_Items)
                return (uint)_Items.Count;
        }

        public BrmTableItem GetItemByIndex(uint index)
        {
            lock (_Items)
            {
                if (index >= _Items.Count)
                    throw new FeException(-1, "Índice fuera de la tabla BRM: " + index);
                return _Items[(int)index];
            }
        }

        /// <summary>Replaces the table with the lines of a BRM notification (up to its size).</summary>
        internal void Cargar(IEnumerable<string> lineas)
        {
            lock (_Items)
            {
                _Items.Clear();
                foreach (string linea in lineas)
                {
                    string[] c = linea.Split(';');
                    if (_Items.Count >= _Size)
                        break;
                    BrmTableItem item = new BrmTableItem();
                    item.sectorAnt.antNo = byte.Parse(c[0].Trim());
                    item.sectorIDD.Idd = c[1].Trim();
                    DateTime ahora = DateTime.Now;
                    item.sectorTime.Date = c.Length > 2 ? c[2].Trim() : ahora.ToString("yyyy-MM-dd");
                    item.sectorTime.Time = c.Length > 3 ? c[3].Trim() : ahora.ToString("HH:mm:ss");
                    _Items.Add(item);
                }
            }
        }
    }

    /// <summary>The notification task of a reader module.</summary>
    public class IAsyncGroup
    {
        private readonly ReaderModule _Reader;
        private TcpListener _Escucha;
        private readonly List<TcpClient> _Clientes = new List<TcpClient>();

        internal IAsyncGroup(ReaderModule reader)
        {
            _Reader = reader;
        }

        /// <summary>Listens on that port for the reader's notifications and hands them to the listener.</summary>
        public void StartNotificationTask(int port, INotificationListener listener, bool ack)
        {
            if (_Escucha != null)
                throw new FeException(-4000, "La tarea de notificación ya está iniciada");
            TcpListener escucha = new TcpListener(IPAddress.Any, port);
            try
            {
                escucha.Start();
            }
            catch (SocketException e)
            {
                throw new FeException(-4001, "No se puede escuchar en el puerto " + port, e);
            }
            _Escucha = escucha;
            new Thread(() => Aceptar(escucha, (uint)port, listener, ack)) { IsBackground = true, Name = "FEDM notificaciones " + port }.Start();
        }

        public void Stop()
        {
            TcpListener escucha = _Escucha;
            _Escucha = null;
            escucha?.Stop();
            lock (_Clientes)
            {
                foreach (TcpClient c in _Clientes)
                    c.Close();
                _Clientes.Clear();
            }
        }

        private void Aceptar(TcpListener escucha, uint puerto, INotificationListener listener, bool ack)
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = escucha.AcceptTcpClient();
                    lock (_Clientes)
                        _Clientes.Add(cliente);
                    new Thread(() => Atender(cliente, puerto, listener, ack)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void Atender(TcpClient cliente, uint puerto, INotificationListener listener, bool ack)
        {
            try
            {
                string ip = ((IPEndPoint)cliente.Client.RemoteEndPoint).Address.ToString();
                using (NetworkStream s = cliente.GetStream())
                using (StreamReader lector = new StreamReader(s, Encoding.UTF8))
                using (StreamWriter escritor = new StreamWriter(s, Encoding.ASCII) { AutoFlush = true, NewLine = "\n" })
                {
                    string cabecera;
                    while ((cabecera = lector.ReadLine()) != null)
                    {
                        if (cabecera.Length == 0)
                            continue;
                        List<string> lineas = new List<string>();
                        string linea;
                        while (!string.IsNullOrEmpty(linea = lector.ReadLine()))
                            lineas.Add(linea);
                        if (cabecera == "BRM")
                        {
                            _Reader.IBrmTable.Cargar(lineas);
                            listener.OnNewNotification(0, ip, puerto);
                        }
                        else if (cabecera == "DIAG")
                            listener.OnNewReaderDiagnostic(0, new IInfoGroup.ReaderDiagnostic(string.Join("\n", lineas)), ip, puerto);
                        else if (cabecera.StartsWith("ERROR "))
                            listener.OnNewNotification(int.Parse(cabecera.Substring(6)), ip, puerto);
                        if (ack)
                            escritor.WriteLine("ACK");
                    }
                }
            }
            catch (Exception)
            {
                // connection closed
            }
            finally
            {
                lock (_Clientes)
                    _Clientes.Remove(cliente);
                cliente.Close();
            }
        }
    }

    /// <summary>One FEIG reader.</summary>
    public class ReaderModule
    {
        public enum RDR_TYPE
        {
            LRU1002 = 91
        }

        public uint ReaderType { get; private set; }

        public IBrmTableGroup IBrmTable { get; } = new IBrmTableGroup();

        public IAsyncGroup IAsync { get; }

        public ReaderModule()
        {
            IAsync = new IAsyncGroup(this);
        }

        public void SetReaderType(uint readerType)
        {
            ReaderType = readerType;
        }
    }
}
