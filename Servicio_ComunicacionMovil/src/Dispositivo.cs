/*
 * Models a mobile device served by the service: its resource data, the TCP connection it is
 * reached through, and the health worker logged in on it. Assigning DireccionTCP drives
 * EstadoConexion, and clearing it also logs the worker out. Both Login and Logout raise
 * TieneNotificacionesPendientes. PuedeRecibirAlarma and PuedeRecibirTarea decide, from the logged
 * worker, whether an alarm or task may be delivered to this device.
 */
using Servicio_ComunicacionMovil.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_ComunicacionMovil
{
    public class Dispositivo
    {
        public string Extension { get; set; }

        public int IDRecurso { get; set; }
        public string Identificador { get; set; }
        public string Nombre { get; set; }

        /// <summary>
        /// Personal de sistemas que está logado en dispositivo
        /// </summary>
        PersonalSanitario TrabajadorLogado { get; set; }
        public int? IDTrabajador
        {
            get
            {
                if(TrabajadorLogado != null)
                {
                    return TrabajadorLogado.ID;
                }
                return null;
            }
        }
        public string Trabajador
        {
            get
            {
                if (TrabajadorLogado != null)
                {
                    return TrabajadorLogado.Nombre;
                }
                return null;
            }
        }


        public enum TEstado
        {
            CONECTADO,
            DESCONECTADO
        }
        /// <summary>
        /// Besides the constructor, the DireccionTCP setter is what keeps this in step with the
        /// connection.
        /// </summary>
        public TEstado EstadoConexion { get; internal set; }
        
        public bool TieneNotificacionesPendientes { get; set; }

        public Conexion DireccionTCP {
            get
            {
                return _DireccionTCP;
            }
            set
            {
                _DireccionTCP = value;
                // A null connection means the device is gone, so the worker session is dropped
                // too. A device without a socket therefore never keeps a logged worker.
                if (_DireccionTCP == null)
                {
                    EstadoConexion = TEstado.DESCONECTADO;
                    Logout();
                }
                else
                {
                    EstadoConexion = TEstado.CONECTADO;
                }
            }
        }

        private Conexion _DireccionTCP;
        public int PuertoP2P { get; set; }

        public Dispositivo()
        {
            // Sets the state directly instead of through DireccionTCP, so construction does not
            // run Logout and leaves TieneNotificacionesPendientes false.
            EstadoConexion = TEstado.DESCONECTADO;
            PuertoP2P = 0;
        }

        /// <summary>
        /// Inicia sesión con un trabajador
        /// </summary>
        /// <param name="personal"></param>
        public void Login(PersonalSanitario personal)
        {
            TrabajadorLogado = personal;

            //Hay que actualizar las notificaciones, ya que los trabajadores que puden ver unas alarmas u otras han cambiado
            TieneNotificacionesPendientes = true;
        }

        /// <summary>
        /// Sale de la sesión actual
        /// </summary>
        public void Logout()
        {
            TrabajadorLogado = null;

            //Hay que actualizar las notificaciones, ya que los trabajadores que puden ver unas alarmas u otras han cambiado
            TieneNotificacionesPendientes = true;
        }

        public bool PuedeRecibirAlarma(int? idTrabajadorAlarma)
        {
            // An alarm with no assigned worker goes to every device, even one with nobody logged
            // in.
            if (idTrabajadorAlarma == null)
            {
                return true;
            }

            if (TrabajadorLogado == null)
            {
                return false;
            }

            // For example, an alarm for worker 5 reaches the device where worker 5 is logged in,
            // or one with an alarm supervisor. A device with non-supervisor worker 7 gets false.
            if (TrabajadorLogado.ID == idTrabajadorAlarma.Value)
            {
                return true;
            }

            if (TrabajadorLogado.EsSupervisorAlarmas)
            {
                return true;
            }

            return false;
        }

        public bool PuedeRecibirTarea(List<int> trabajadores)
        {
            // Tasks need a logged worker. Supervisors receive every task, and only other workers
            // are checked against the list.
            if(TrabajadorLogado == null) { return false; }

            if(TrabajadorLogado.EsSupervisorTareas) { return true; }

            if (trabajadores.Contains(TrabajadorLogado.ID)) { return true; }

            return false;
        }
    }
}
