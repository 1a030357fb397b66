using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using PGNucleo;
using PGNucleo.Clases;
using System.Data.Linq;
using System.Linq;
using Protocolo;

namespace Servicio_Telefonia.Drivers_Lineas
{
    partial class LineaFenbenia : LineaLogGenerico, IFSK, IProgramacion, IAccion, IAlarmaOnline
    {
        #region IAccion

        public void Resincronizar(REC_Recurso terminal)
        {
            // With automatic remote programming off, nothing is sent or saved.
            if (!_ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion)
                return;

            using (BDDataContext BD = new BDDataContext())
            {
                // The cast yields null for a non-terminal configuration, and the next line would
                // then fail on Telefono.
                PAComun.ConfiguracionRecursosXML.Terminal ConfigTerminal = terminal.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;

                _ControlLineas.Teleprogramar(terminal.ID, 1, ConfigTerminal.Telefono.ToString());

                ReprogramarTodasUCRs(terminal);
                ProgramarAccionesRecursos(terminal);

                if (ConfigTerminal.ConfiguracionTerminal is ConfiguracionTerminalFenbenia Config)
                    if (Config.ConfiguracionAccesos.AccesosAnterior != null || Config.ConfiguracionAccesos.AccesosAAplicar != null)
                    {
                        // Clearing both access lists and the pending flag before sending command
                        // 9003 leaves no access change queued once it is written back below.
                        Config.ConfiguracionAccesos.AccesosAAplicar = null;
                        Config.ConfiguracionAccesos.AccesosAnterior = null;
                        Config.ConfiguracionAccesos.ProgAccesosPendiente = false;

                        _ControlLineas.Teleprogramar(terminal.ID, ATControlLineas.PROG_ACCESOS_ARTEMIS, "");
                    }

                // Card permissions are sent only when service 5 exists and its residential alarm
                // configuration enables them.
                PGT_Servicio Servicio = BD.PGT_Servicios.FirstOrDefault(x => x.ID == 5);
                if (Servicio != null && ((ConfiguracionServicioAlarmasResidenciales)Servicio.LeerConfiguracion()).ProgramarPermisosTarjetas)
                    _ControlLineas.Teleprogramar(terminal.ID, 9006, "");

                foreach (var Periferico in BD.REC_Recursos.Where(x => x.IDRecursoPadre == terminal.ID))
                    ProgramarRecurso(Periferico, terminal);

                var EstadoTerminal = BD.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);

                // Writes back the configuration changed by the access-clearing step before the
                // same context submits it.
                terminal.EscribirConfiguracion(ConfigTerminal);

                BD.SubmitChanges();

				//Aca tenemos dos opciones, la primera realizar un submit y que la mayoría de cambios de la terminal se hacen por la  UVM lo cual puede 
                //generar que la terminal se teleprograme más adelante.
                
                //Opción dos realizamos un submit solo para los perifericos porque los chequeos anteriores  pueden cambiar la configuración de la terminal, para un tirador esto no genera 
                //ningún problema ya que en este caso siempre se está leyendo y le hacemos sólamente un submit a esta parte de código 
                using (BDDataContext BD2 = new BDDataContext())
                {
                    var Estado = BD2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                    // Only the change flag is copied, from the entity read before the terminal's
                    // configuration was saved, so later edits made through the other context don't
                    // overwrite it. Estado and EstadoTerminal are dereferenced without a check, so
                    // the terminal needs a state row.
                    Estado.CambioConfiguracion = EstadoTerminal.CambioConfiguracion;

                    BD2.SubmitChanges();

                    foreach (var Periferico in BD.REC_Recursos.Where(x => x.IDRecursoPadre == terminal.ID))
                    {
                        object Configuracion = Periferico.LeerConfiguracion();

                        if (Configuracion is Tirador_Inalambrico)
                        {
                            Tirador_Inalambrico Tirador = Configuracion as Tirador_Inalambrico;

                            // A pull cord with no RF code is read back from the terminal rather
                            // than programmed; the reply is tied to this peripheral's ID.
                            if (string.IsNullOrEmpty(Tirador.CodigoRF))
                            {
                                if (Tirador.Posicion != null)
                                    _ControlLineas.TeleLeer(terminal.ID, 1100 + (int)Tirador.Posicion, Periferico.ID);
                            }
                            else
                            {
                                if (Tirador.Posicion != null)
                                    _ControlLineas.Teleprogramar(terminal.ID, 1100 + (int)Tirador.Posicion, Tirador.CodigoRF);
                            }
                        }

                    }
                }
            }
        }

        #endregion IAccion


    }
}
