/*
 * Wraps one TCP client together with the thread serving it and the device data learned over that
 * link, and keeps an inactivity deadline that UpdateTimeout moves forward. The remote IP and port
 * are read live from the socket on every access. When the socket can't supply them, for example
 * once it is closed, they fall back to an empty string and zero. Equality and hashing use only the
 * remote IP, so two connections from the same host compare equal whatever their ports.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Servicio_ComunicacionMovil
{
    public class Conexion
    {
        public TcpClient ClienteTCP { get; set; }

        public string IP
        {
            get
            {
                try
                {
                    return ((System.Net.IPEndPoint)ClienteTCP.Client.RemoteEndPoint).Address.ToString();
                }
                catch
                {
                    return "";
                }
            }
        }

        public int Puerto
        {
            get
            {
                try
                {
                    return ((System.Net.IPEndPoint)ClienteTCP.Client.RemoteEndPoint).Port;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public int SipPort { get; set; }
        

        public System.Threading.Thread Thread { get; set; }

        public string DispositivoID { get; set; }
        public int RoomID { get; set; }
        public int DispositivoIDRecurso { get; set; }
        
        public DateTime Timeout { get; private set; }
        
        public bool Desconectar { get; set; }

        /// <summary>
        /// Each call replaces the previous deadline with local time plus timeoutTime seconds and
        /// logs it. For example, 30 sets Timeout thirty seconds from now.
        /// </summary>
        public void UpdateTimeout(int timeoutTime)
        {
            Timeout = DateTime.Now.AddSeconds(timeoutTime);
            Servicio_ComunicacionMovil.EscribirLog("UpdateTimeout: " + Timeout.ToString("yyyy.MM.dd HH:mm:ss"));
        }

        public bool IsAuthenticated
        {
            get
            {
                return DispositivoIDRecurso == 0;
            }
        }

        public Conexion()
        {
        }

        public Conexion(
            TcpClient clienteTCP,
            System.Threading.Thread thread
        )
        {
            ClienteTCP = clienteTCP;
            Thread = thread;
        }

        public override string ToString()
        {
            // Yields "ip:port", or ":0" once the socket can no longer report its endpoint.
            return IP + ":" + Puerto;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            Conexion c = (Conexion)obj;
            return IP == c.IP;
        }

        public override int GetHashCode()
        {
            // Depends only on IP, matching Equals, so equal connections land in the same hash
            // bucket.
            return unchecked(-798919740 * -1521134295 + EqualityComparer<string>.Default.GetHashCode(IP));
        }
    }
}
