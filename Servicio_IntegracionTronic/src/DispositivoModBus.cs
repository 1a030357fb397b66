/*
 * Polls one PLC over Modbus TCP from a dedicated background thread and reports the input numbers
 * it reads to a notification interface. Iniciar stores the address and starts Actualizar, a state
 * machine that connects, sends a read of five holding registers and waits for the reply. A nonzero
 * value in registers 2-3 is parsed, reported through NotificarEntrada and then cleared by writing
 * zeros back. When those registers read zero, one write queued by EscribirRegistro from another
 * thread is sent instead. Any socket or parse error closes the connection and returns to
 * connecting, and Finalizar stops the loop and waits for the thread.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using PGNucleo;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Servicio_IntegracionTronic
{
    class DispositivoModBus
    {
        // Atributos privados
        private bool _Salir;
        private Thread _Thread;
        private String _IP;
        private int _ID;
        private int _Puerto;
        /// <summary>
        /// Current step of the worker loop; Iniciar sets it to DESCONECTADO, and after that only
        /// Actualizar changes it.
        /// </summary>
        private _EstadoModBus _Estado;
        private InterfaceNotificacionModBus _Interface;
        /// <summary>
        /// Time the last request was sent; the receive states compare it with DateTime.Now to give
        /// up after one second.
        /// </summary>
        private DateTime _Timeout;
        public int ID { get { return _ID; } }
        public String IP { get { return _IP; } }
        public int Puerto { get { return _Puerto; } }
        /// <summary>
        /// Every state other than DESCONECTADO is reported as CONECTADO, including the states that
        /// wait for a reply.
        /// </summary>
        public String Estado { get { return _Estado != _EstadoModBus.DESCONECTADO ? "CONECTADO" : "DESCONECTADO"; } }

        //==================================
        // TABLA 1: ESTADOS DE ENTRADA (lectura)
        //==================================
        // 0 : PLC ON        ----> fijo 1
        // 1 : RESET         ----> pulso 1 segundo
        // 2 : REMOTE        ----> pulso 1 segundo
        // 3 : LOCAL         ----> pulso 1 segundo
        // 4 : ERROR         ----> pulso 1 segundo
        // 5 : CALLMASTER    ----> pulso 1 segundo
        // 6 : CALLLOCAL     ----> pulso 1 segundo
        // 7 : CALLVIDEO     ----> pulso 1 segundo
        //==================================
        // TABLA 1: ESTADOS DE ENTRADA (escritura)
        //==================================
        // 0 : TIMBRE        ----> pulso 2 segundos
        // 1 : SIRENA        ----> pulso 2 segundos
        //==================================
        // TABLA 3: ESTADOS DE ENTRADA/SALIDA (lectura)
        //==================================
        // 0 : NºENTRADA     ----> digito centenas
        // 1 : NºENTRADA     ----> digito decenas
        // 2 : NºENTRADA     ----> digito unidades
        //==================================
        // TABLA 3: ESTADOS DE ENTRADA/SALIDA (escritura)
        //==================================
        // 0 : NºENTRADA     ----> digito centenas
        // 1 : NºENTRADA     ----> digito decenas
        // 2 : NºENTRADA     ----> digito unidades
        //==================================

        private byte[] ConstruirMensajeModBus(int transID,byte[] msg)
        {
            // Prefixes the Modbus TCP header, which holds a two-byte transaction ID, a zero
            // protocol ID and a two-byte length, all big-endian, so the result is six bytes longer
            // than msg.
            byte[] datoSalida = new byte[msg.Length+6];
            // transactionID
            datoSalida[0] = (byte)((transID >> 8) & 0xff);
            datoSalida[1] = (byte)(transID & 0xff);
            // ProtocolID
            datoSalida[2] = 0x00;
            datoSalida[3] = 0x00;
            // message length
            datoSalida[4] = (byte)((msg.Length >> 8) & 0xff);
            datoSalida[5] = (byte)(msg.Length & 0xff);
            // Message
            System.Array.Copy(msg, 0, datoSalida, 6, msg.Length);
            return datoSalida;
        }

        /// <summary>
        /// Builds a read holding registers request; for transID 1, reginicio 0 and numregs 5 the
        /// frame is 00 01 00 00 00 06 01 03 00 00 00 05.
        /// </summary>
        private byte[] LeerRegistrosModBus(int transID,int reginicio, int numregs)
        {
            byte[] msg = new byte[6];
            // Funcion
            msg[0] = 0x01;
            msg[1] = 0x03;
            // Dir.Inicio
            msg[2] = (byte)((reginicio >> 8) & 0xff);
            msg[3] = (byte)(reginicio & 0xff);
            // Num.Registros
            msg[4] = (byte)((numregs >> 8) & 0xff);
            msg[5] = (byte)(numregs & 0xff);
            return ConstruirMensajeModBus(transID, msg);
        }

        /// <summary>
        /// Builds a write multiple registers request; for transID 3, reginicio 2 and values {0,0}
        /// the body is 01 10 00 02 00 02 04 00 00 00 00, which is eleven bytes, so the header
        /// length is 11.
        /// </summary>
        private byte[] EscribirRegistrosModBus(int transID, int reginicio, short[] valores)
        {
            byte[] msg = new byte[7 + valores.Length * 2];
            // Funcion
            msg[0] = 0x01;
            msg[1] = 0x10;
            // Dir.Inicio
            msg[2] = (byte)((reginicio >> 8) & 0xff);
            msg[3] = (byte)(reginicio & 0xff);
            // Num.Registros
            msg[4] = (byte)((valores.Length >> 8) & 0xff);
            msg[5] = (byte)(valores.Length & 0xff);
            // The byte count is a single byte, so it stays correct up to 127 registers before the
            // cast wraps.
            msg[6] = (byte)(valores.Length*2);
            int i = 7;
            foreach (short v in valores)
            {
                msg[i] = (byte)((v >> 8) & 0xff);
                msg[i+1] = (byte)((v >> 0) & 0xff);
                i += 2;
            }
            return ConstruirMensajeModBus(transID, msg);
        }

        /// <summary>
        /// One queued write, holding its starting register and its values, which the worker thread
        /// sends later.
        /// </summary>
        public class _MensajeModBus
        {
            public int registro;
            public short[] mensaje;
        }
        /// <summary>
        /// Shared between callers of EscribirRegistro and the worker thread; adding and removing
        /// both lock the list itself, and items are sent oldest first.
        /// </summary>
        private List<_MensajeModBus> _MensajesPendientes;
       
        private void Actualizar()
        {
            // Incremented once per reply received; only its low 16 bits reach the header.
            int transID = 0;
            byte[] msg;
            TcpClient client = null;
            while (!_Salir)
            {
                switch (_Estado)
                {
                    case _EstadoModBus.DESCONECTADO:
                        try
                        {
                            client = new TcpClient();
                            // A malformed address or a refused connection throws; the catch closes
                            // the client and waits one second before the next pass retries.
                            client.Connect(new IPEndPoint(IPAddress.Parse(_IP), _Puerto));
                            _Estado = _EstadoModBus.TXLECTURA;
                        }
                        catch
                        {
                            client.Close();
                            Thread.Sleep(1000);
                        }
                        break;
                    case _EstadoModBus.TXLECTURA:
                        msg = LeerRegistrosModBus(transID, 0, 5);
                        try
                        {
                            client.GetStream().Write(msg, 0, msg.Length);
                            _Estado = _EstadoModBus.RXLECTURA;
                            _Timeout = DateTime.Now;
                        }
                        catch
                        {
                            if (client.Connected) client.GetStream().Close();
                            client.Close();
                            _Estado = _EstadoModBus.DESCONECTADO;
                        }
                        break;
                    case _EstadoModBus.RXLECTURA:
                        try
                        {
                            // Checking DataAvailable keeps the loop from blocking, so the timeout
                            // below and _Salir are checked every 10 ms while waiting.
                            if (client.GetStream().DataAvailable)
                            {
                                byte[] data = new byte[1024];
                                // The whole reply is taken from a single Read of up to 1024 bytes.
                                client.GetStream().Read(data, 0, 1024);

                                _Estado = _EstadoModBus.TXLECTURA;                                
                                transID++;

                                // In the read reply the seven-byte header, the function code and
                                // the byte count take offsets 0-8, so register 0 starts at offset
                                // 9 and bytes 13-16 are registers 2 and 3.
                                if ((data[13] != 0) || (data[14] != 0))
                                {
                                    String Entradas = Encoding.ASCII.GetString(data, 13, 4);
                                    PGLog.LogInfo(Entradas);
                                    // The four bytes are read as text and the first character is
                                    // dropped, so bytes '0','0','4','2' give "0042", then "042",
                                    // then entry 42. Text that is not digits makes int.Parse
                                    // throw, and the catch below then drops the connection.
                                    int Entrada = int.Parse(Entradas.Substring(1));
                                    _Interface.NotificarEntrada(_ID, Entrada);

                                    // reseteamos la entrada
                                    msg = EscribirRegistrosModBus(transID, 2, new short[2] { 0,0 });
                                    // Writing zeros to registers 2 and 3 keeps the same entry from
                                    // being reported again on the next read; the worker then waits
                                    // in RXCLEAR for the acknowledgement.
                                    client.GetStream().Write(msg, 0, msg.Length);
                                    _Estado = _EstadoModBus.RXCLEAR;
                                    _Timeout = DateTime.Now;
                                }
                                else
                                {
                                    // Si hay mensajes pendientes, lo mandamos
                                    if (_MensajesPendientes.Count > 0)
                                    {
                                        // Only one queued write is sent per read cycle, and only
                                        // when registers 2-3 read zero, so a pending entry holds
                                        // back queued writes.
                                        lock (_MensajesPendientes)
                                        {
                                            _MensajeModBus mensaje = _MensajesPendientes.First();
                                            _MensajesPendientes.RemoveAt(0);
                                            msg = EscribirRegistrosModBus(transID, mensaje.registro, mensaje.mensaje);
                                            client.GetStream().Write(msg, 0, msg.Length);
                                            _Estado = _EstadoModBus.RXESCRIBIR;
                                            _Timeout = DateTime.Now;
                                        }
                                    }
                                    Thread.Sleep(10);
                                }
                            }
                            else
                            {
                                Thread.Sleep(10);
                                // If no reply comes within one second, a new read is sent; transID
                                // is not incremented in that case.
                                if ((DateTime.Now - _Timeout).TotalSeconds >= 1)
                                {
                                    _Estado = _EstadoModBus.TXLECTURA;
                                }
                            }
                        }
                        catch
                        {
                            // Any failure closes the stream and the client, so the next pass
                            // reconnects from scratch.
                            if (client.Connected) client.GetStream().Close();
                            client.Close();
                            _Estado = _EstadoModBus.DESCONECTADO;
                        }
                        break;
                    case _EstadoModBus.RXCLEAR:
                    // Both acknowledgements are handled alike: the reply bytes are not inspected,
                    // and the wait ends only when a reply arrives or one second passes.
                    case _EstadoModBus.RXESCRIBIR:
                        try
                        {
                            if (client.GetStream().DataAvailable)
                            {
                                byte[] data = new byte[1024];
                                client.GetStream().Read(data, 0, 1024);
                                transID++;
                                _Estado = _EstadoModBus.TXLECTURA;
                                Thread.Sleep(10);
                            }
                            else
                            {
                                Thread.Sleep(10);
                                if ((DateTime.Now - _Timeout).TotalSeconds >= 1)
                                {
                                    _Estado = _EstadoModBus.TXLECTURA;
                                }
                            }
                        }
                        catch
                        {
                            if (client.Connected) client.GetStream().Close();
                            client.Close();
                            _Estado = _EstadoModBus.DESCONECTADO;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Creates the write queue here, so EscribirRegistro can be called before Iniciar.
        /// </summary>
        public DispositivoModBus(InterfaceNotificacionModBus iface)
        {
            _Interface = iface;
            _MensajesPendientes = new List<_MensajeModBus>();
        }

        public void Iniciar(int id, String ip, int puerto)
        {
            _ID = id;
            _IP = ip;
            _Puerto = puerto;
            _Salir = false;
            _Estado = _EstadoModBus.DESCONECTADO;
            _Thread = new Thread(Actualizar);
            _Thread.Start();
        }

        /// <summary>
        /// Blocks the caller until the worker finishes its current pass and sees _Salir.
        /// </summary>
        public void Finalizar()
        {
            _Salir = true;
            _Thread.Join();
        }

        private enum _EstadoModBus {DESCONECTADO,TXLECTURA,RXLECTURA,TXCLEAR,RXCLEAR,TXESCRIBIR,RXESCRIBIR};
        public interface InterfaceNotificacionModBus
        {
            /// <summary>
            /// Called on the worker thread with the device ID and the parsed entry number.
            /// </summary>
            void NotificarEntrada(int id, int nEntrada);
        }

        // Escribir en un registro del PLC
        public void EscribirRegistro(int registro, short[] datos)
        {
            // Only queues the write, which reaches the PLC on a later read cycle in which
            // registers 2-3 read zero; datos is stored by reference, not copied.
            lock(_MensajesPendientes)
            {
                _MensajeModBus m = new _MensajeModBus();
                m.registro = registro;
                m.mensaje = datos;
                _MensajesPendientes.Add(m);
            }
        }
    }
}
