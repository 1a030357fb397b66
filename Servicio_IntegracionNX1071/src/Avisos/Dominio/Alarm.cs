/*
 * Wraps an SAAviso with the firing time, alarm id and pending-action id given at construction.
 * IDTerminal and UUID are not stored; they are read from the wrapped Aviso on each access, so they
 * follow any change to it.
 */
using PAComun.SistemaAvisos;
using System;

namespace Servicio_IntegracionNX1071.Avisos.Dominio
{
    public class Alarm
    {
        #region Atributos
        public SAAviso Aviso { get; }
        public DateTime FechaDisparo { get; }
        public int IDAlarma { get; }
        public int? IDTerminal => Aviso.IDTerminal;
        #endregion

        #region Getters y Setters
        public string UUID => Aviso.GuidAviso;
        public int IDAccionPendiente { get; }
        #endregion

        #region Constructors
        public Alarm(int idAlarma, DateTime fecha, SAAviso aviso, int idAccionPendiente)
        {
            this.IDAlarma = idAlarma;
            this.FechaDisparo = fecha;
            this.Aviso = aviso;
            this.IDAccionPendiente = idAccionPendiente;
        }
        #endregion
    }
}
