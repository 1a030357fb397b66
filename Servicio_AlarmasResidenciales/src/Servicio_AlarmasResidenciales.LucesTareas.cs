/*
 * Turns off the task light on room terminals once it is no longer needed. ComprobarLucesTareas
 * drops avisos that no longer match a pending task, and asks the server to switch off the light
 * when a room's list empties or its light has been on over 30 minutes. Rooms left with no avisos
 * are then removed from _HabitacionesTareas.
 */
using PGNucleo;
using BD;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Net.Mail;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using System.Net.Sockets;
using PAComun.ServicioTelefonia;
using PAComun;
using System.Security.Principal;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
    #region LucesTareas
        private void ComprobarLucesTareas()
        {
            // Recojo los avisos que haya que quitar
            foreach (HabitacionConTareas ht in _HabitacionesTareas)
            {
                // Removals are gathered first because removing from ht.AvisosTareas while
                // enumerating it would throw.
                List<Int32> AvisosQuitar = new List<Int32>();
                foreach (Int32 a in ht.AvisosTareas)
                {
                    // An aviso is kept only while some pending task has the same IDAviso.
                    if (!_TareasPendientes.Exists(x => x.Aviso.IDAviso.Value == a))
                    {
                        AvisosQuitar.Add(a);
                    }
                }

                foreach (Int32 a in AvisosQuitar)
                {
                    ht.AvisosTareas.Remove(a);
                    // The off notification is sent only on the removal that empties the list, so a
                    // room that was already empty gets none here.
                    if (ht.AvisosTareas.Count == 0)
                    {
                        PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal na = new PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal();
                        na.Accion = PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.ApagarTareaLuz;
                        na.IDTerminal = ht.IDRecursoTerminal;

                        this.EnviarEventoAServidor(this, na);
                    }
                }
            }

            // Miro si hay en los que ha pasado MAS de media hora desde que se les puso la luz
            foreach (HabitacionConTareas ht in _HabitacionesTareas)
            {
                // Strictly over 30 minutes, so activation 31 minutes ago turns the light off even
                // if tasks remain.
                if ((DateTime.Now - ht.FechaActivacion).TotalMinutes > 30)
                {
                    // Clearing makes the final RemoveAll drop this room.
                    ht.AvisosTareas.Clear();
                    PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal na = new PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal();
                    na.Accion = PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.ApagarTareaLuz;
                    na.IDTerminal = ht.IDRecursoTerminal;

                    this.EnviarEventoAServidor(this, na);
                }
            }

            // Elimino los que no tienen tareas
            _HabitacionesTareas.RemoveAll(x => x.AvisosTareas.Count == 0);
        }
    #endregion
    }
}
