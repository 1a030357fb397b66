/*
 * Domain task holding an SAAviso, its firing time and task id; its terminal id is taken from the
 * aviso's task-destination terminal.
 */
using PAComun.SistemaAvisos;
using System;
using System.Threading.Tasks;

namespace Servicio_IntegracionNX1071.Avisos.Dominio
{
    public class Task
    {
        #region Atributos
        public SAAviso Aviso { get; }
        public DateTime FechaDisparo { get; }
        public int IDTarea { get; }
        private int? _IDTerminal;
        #endregion

        #region Getters y Setters
        public int? IDTerminal
        {
            get
            {
                return _IDTerminal;
            }
            set
            {
                _IDTerminal = value;
            }
        }
        #endregion

        #region Constructors
        public Task(int idTarea, DateTime fecha, SAAviso aviso)
        {
            this.IDTarea = idTarea;
            this.FechaDisparo = fecha;
            this.Aviso = aviso;

            // Copied once, so IDTerminal can later be set without touching the aviso, and later
            // changes to the aviso do not reach it.
            _IDTerminal = aviso.IDTerminalDestinoTareas;
        }
        #endregion
    }
}
