/*
 * Keeps the list of connected touch-screen terminals in step with the database and turns bus
 * events into replies to them. OnProcesarEvento handles the timers, answers terminals that are
 * waiting for a firing to finish, and resends the self-coding list to terminals whose zones hold a
 * new pending action. ActualizarTablasBD reloads the screen rows, adds one NX0419 per new row,
 * drops objects whose row is gone, and then refreshes the window.
 */
using BD;
using PAComun;
using PAComun.Clases.Areas.Servicios;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.SistemaAvisos;
using PGNucleo;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;

namespace Servicio_PantallaTactil
{
    /// <summary>The half of the service that reads its terminals from the database and handles the bus events.</summary>
    public partial class Servicio_PantallaTactil
    {
        /// <summary>
        /// The pre-increment means the first one-second call receives 1. The minute call receives
        /// the current count without advancing it.
        /// </summary>
        private ulong _Tics;

        /// <summary>Timers; a finished firing answers the terminal that asked for its end; a new pending action sends the
        /// activities to self-code to the terminals of its zone.</summary>
        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is Eventos.PGEvento_Timer1m)
                OnTimer1Minuto(_Tics);
            else if (evento is Eventos.PGEvento_Timer1s)
                OnTimer1Segundo(++_Tics);
            else if (evento is SAEvento_DisparoAvisoFinalizado fin)
            {
                foreach (var t in TerminalesConectados)
                {
                    if (t.IDAlarmaEnEsperaDeFinalizacion == fin.IDDisparoAviso)
                    {
                        // The waiting ID is cleared before replying, so a repeated finished event
                        // for the same firing matches nothing and sends nothing more.
                        t.IDAlarmaEnEsperaDeFinalizacion = null;
                        t.EnviarMensaje(new RespuestaFinalizarAlarma { IDAlarma = fin.IDDisparoAviso, Resultado = (int)RespuestaFinalizarAlarma.ValorResultado.OK });
                        // After the OK reply the coded alarm is read again by ID and sent. A null
                        // result sends only the reply.
                        var alarma = BuscarAlarmaCodificadaPorID(fin.IDDisparoAviso);
                        if (alarma != null)
                            t.EnviarMensaje(alarma);
                    }
                    if (t.IDTareaEnEsperaDeFinalizacion == fin.IDDisparoAviso)
                    {
                        t.IDTareaEnEsperaDeFinalizacion = null;
                        t.EnviarMensaje(new RespuestaFinalizarTarea { IDTarea = fin.IDDisparoAviso, Resultado = (int)RespuestaFinalizarTarea.VlorResultado.OK });
                        var tarea = BuscarTareaCodificadaPorID(fin.IDDisparoAviso);
                        if (tarea != null)
                            t.EnviarMensaje(tarea);
                    }
                }
            }
            else if (evento is SAEvento_NuevaAccionPendiente pendiente && pendiente.Aviso?.IDZona != null)
            {
                // A terminal matches when the action's zone is its room or one of the room's child
                // zones.
                foreach (var t in TerminalesConectados.Where(x => x.ListaZonasHija.Contains(pendiente.Aviso.IDZona.Value)))
                    EnviarListaActividadesAutocodificar(t);
            }
        }

        /// <summary>Reads the touch screens (REC_Recursos of type PantallaTactil_NX0419, NSerie = the bed's ID that the
        /// gateway names, under the room terminal whose IP they show) and keeps one NX0419 for each.</summary>
        private void ActualizarTablasBD()
        {
            using (BDDataContext bd = new BDDataContext())
            {
                DataLoadOptions opts = new DataLoadOptions();
                opts.LoadWith<REC_Recurso>(r => r.PLA_Zona);
                bd.LoadOptions = opts;
                var bdTerminales = bd.REC_Recursos.Where(r => r.IDTipoRecurso == (int)SIdentificadoresRecursos.PantallaTactil_NX0419).ToList();
                // The query runs first, so the lock covers only the swap of _BDTerminales and the
                // changes to the connected list.
                lock (this)
                {
                    _BDTerminales = bdTerminales;
                    // Objects already in the list are kept together with their waiting IDs. Only
                    // rows that have no object get a new NX0419.
                    foreach (var r in _BDTerminales.Where(TerminalNoConectado))
                    {
                        int idHabitacion = ZonaHabitacionDeZonaTerminal(r.PLA_Zona);
                        var padre = bd.REC_Recursos.FirstOrDefault(p => p.ID == r.IDRecursoPadre);
                        // ListaZonasHija holds the room's child zones plus the room itself.
                        // IPTerminalAsociado stays null unless the parent's configuration is a
                        // Terminal.
                        _TerminalesConectados.Add(new NX0419
                        {
                            ID = r.ID,
                            IDCama = r.NSerie,
                            Recurso = r.Nombre,
                            Zona = r.PLA_Zona?.Nombre,
                            IDZonaHabitacion = idHabitacion,
                            ListaZonasHija = bd.PLA_LeerZonasHijas(idHabitacion).Select(z => z.IDZona.Value).ToList().Append(idHabitacion).ToList(),
                            IDRecursoTerminalPadre = r.IDRecursoPadre,
                            IPTerminalAsociado = (padre.LeerConfiguracion() as Terminal)?.IP,
                            ServidorEnvio = this
                        });
                    }
                    // Objects whose ID is missing from the reloaded rows are removed.
                    _TerminalesConectados.RemoveAll(t => !_BDTerminales.Exists(r => r.ID == t.ID));
                }
            }
            Ventana.ActualizarControles(this);
        }
    }
}
