using System;
using System.Collections.Generic;
using System.Linq;
using PAComun.ServicioAlarmas;
using PAComun.SistemaAvisos;
using BD;
using System.Data.Linq.SqlClient;

using PAComun.Clases.Areas.SistemaAvisos.Eventos;

namespace Servicio_IntegracionConsola
{
    class ListaAlarmas
    {
        List<Alarma> _Contenido;

        public NotificadorInterfaz Notificador { get; set; }

        internal List<Alarma> Contenido
        {
            get { return _Contenido; }
        }

        public ListaAlarmas()
        {
            this.Inicializar();
        }
        
        
        /// <summary>
        /// Inicializa la lista de alarmas.
        /// </summary>
        public void Inicializar()
        {
            _Contenido = new List<Alarma>();
        }





        /// <summary>
        /// Actualiza el estado de la alarma, creándola si no existe.
        /// </summary>
        /// <param name="notificarAlarma">Evento que contiene el nuevo estado de la alarma. </param>
        /// <returns></returns>
        public Alarma Set(NotificarAlarmaEnConsolaEnfermera notificarAlarma)
        {

            // Alarms are keyed by Identificador, and this overload never merges with one still
            // waiting for its Identificador.
            Alarma alarma = _Contenido.FirstOrDefault(x => x.Identificador == notificarAlarma.IDAviso);

            if (alarma != null)
            {

                
                alarma.Set(notificarAlarma);
                Notificador.SetEvento("Actualizada la información de la alarma " + alarma.Identificador + ": En estado " + alarma.IdEstado + "/" + alarma.TextoLargo);

                return alarma;
            }
            else
            {
                alarma = new Alarma(notificarAlarma);
                Notificador.SetEvento("Creada nueva alarma " + alarma.Identificador + ": En estado " + alarma.IdEstado + " /" + alarma.TextoLargo);
                _Contenido.Add(alarma);
                return alarma;
            }
        }

        /// <summary>
        /// Este método obtiene el estado de una alarma con el evento de la nueva plan de actuación asignado.
        /// </summary>
        /// <param name="nuevaAccionPendiente"></param>
        /// <returns></returns>
        public Alarma Set(PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente nuevaAccionPendiente)
        {
            // Primero se obtiene si ya disponemos de alarma o no.
            Alarma alarma = this._Contenido.FirstOrDefault(x => x.Identificador == nuevaAccionPendiente.Aviso.IDAviso.Value);

            // Obtenemos el estado a partir de la acción pendiente.
            int estado = 1;
            // Action type 4 maps to state 2 and type 5 maps to state 3. Type 3 and any other type
            // leave the default of 1.
            switch (nuevaAccionPendiente.AccionPendiente.IDTipoAccion)
            {
                case 4:
                    estado = 2;
                    break;
                case 5:
                    estado = 3;
                    break;
                case 3:
                default:
                    break;
            }

            // No existe una alarma igual en memoria.
            if (alarma == null)
            {
                // An alarm created before its identifier was known has Identificador 0, so it is
                // matched by its text. That way the same alarm is reused instead of being added
                // twice.
                alarma = this._Contenido.FirstOrDefault(x => x.Identificador == 0 && x.TextoLargo == nuevaAccionPendiente.Aviso.Texto);
                if (alarma == null)
                {
                    alarma = new Alarma();
                }
                alarma.Set(nuevaAccionPendiente, estado);
                Notificador.SetEvento("Se crea alarma " + alarma.Identificador + " en estado " + alarma.IdEstado + " /" + alarma.TextoLargo);

                // The Contains check is needed because the reused alarm from the text match is
                // already in the list.
                if (!_Contenido.Contains(alarma))
                    _Contenido.Add(alarma);
                return alarma;
            }

            // Existe una alarma igual en memoria, establecemos el estado.
            if (estado == 2 || estado == 3 )
                alarma.SetEstado(estado, nuevaAccionPendiente.UltimaAccionRealizada.Fecha);

            // When the new state is 1, the alarm keeps its previous state. The message is still
            // written even though nothing changed.
            Notificador.SetEvento("La alarma " + alarma.Identificador + ": pasa al estado " + alarma.IdEstado + " /" + alarma.TextoLargo);

            // Actualizamos la acción pendiente.
            alarma.AccionPendiente = nuevaAccionPendiente.AccionPendiente;
            return alarma;
        }



        /// <summary>
        /// Agrega una alarma asociada al evento de creación de un nuevo aviso.
        /// </summary>
        /// <param name="eventoNuevaAlarma">Evento recibido</param>
        /// <returns></returns>
        public Alarma Set(SAEvento_CrearNuevoAviso eventoNuevaAlarma)
        {
            // Si no han pasado la alarma, no podemos crearla.
            if (!eventoNuevaAlarma.Aviso.IDAviso.HasValue)
                return null;

            // When an alarm with this identifier is already tracked, it is returned as it is. The
            // creation event does not overwrite its state.
            Alarma alarma = this._Contenido.FirstOrDefault(x => x.Identificador == eventoNuevaAlarma.Aviso.IDAviso.Value);
            if (alarma != null)
            {
                this.Notificador.SetEvento("La alarma "+alarma.Identificador+" ya existe en el estado " + alarma.IdEstado );
                return alarma;
            }



            alarma = new Alarma(eventoNuevaAlarma);
            _Contenido.Add(alarma);
            
            this.Notificador.SetEvento("Nueva alarma " + alarma.Identificador + " en el estado " + alarma.IdEstado+"/"+alarma.TextoLargo);

            return alarma;
        }




        /// <summary>
        /// Este método termina con la alarma correspondiente y devuelve la lista de identificadores de consolas con las aplicaciones corriendo sobre las que eliminar las alarmas.
        /// </summary>
        /// <param name="eventoEliminado">Evento recibido</param>
        /// <param name="idAlarma">Variable que se actualizará con el identificador de la alarma eliminada</param>
        /// <returns></returns>
        public List<int> Set(SAEvento_DisparoAvisoFinalizado eventoEliminado, out int idAlarma)
        {             
            // The value -1 tells the caller that no alarm was removed, either because the event
            // had no identifier or because no alarm with it was tracked. In both cases the
            // returned list is empty.
            idAlarma = -1;
            if (!eventoEliminado.Aviso.IDAviso.HasValue)
                return new List<int>();

            Alarma alarma = this._Contenido.FirstOrDefault(x => x.Identificador == eventoEliminado.Aviso.IDAviso.Value);

            if (alarma == null) return new List<int>();


            idAlarma = alarma.Identificador;
            // The console list is read before the alarm is removed, so the caller can still clear
            // the alarm from the consoles that were showing it.
            List<int> lista = alarma.ListaConsolas;
            
            Notificador.SetEvento("Alarma " + idAlarma+" eliminada por haber sido codificada: "+alarma.TextoLargo);
            _Contenido.Remove(alarma);

            return lista;
        }


        #region Métodos específicos de la lista de objetos
        public string ToString(int idConsola)
        {
            return null;
        }
        #endregion
    }
}
