using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.ServicioTelefonia;

namespace Servicio_Telefonia.IP
{
    /// <summary>The NX0015 board's answers to LineaFenbeniaIP's queries and its IProgramacion reads and writes.</summary>
    internal partial class LineaFenbeniaIP_NX0015
    {
        /// <summary>The board's XML protocol has no "follow me" message: nothing is sent.</summary>
        public override void NotificarSigueme(string textollamada)
        {
        }

        /// <summary>Only ALIVE can be answered (from the link state); other queries are answered NotAcked.</summary>
        public override void ConsultarDatoTerminal(string p, PAComun.ServicioTelefonia.ConsultarDatoTerminal consulta)
        {
            var respuesta = new RespuestaDatoTerminal
            {
                Referencia = consulta.GUID,
                Respuesta = consulta.Consulta == PAComun.ServicioTelefonia.ConsultarDatoTerminal.TipoConsulta.ALIVE && Conectada
                    ? RespuestaDatoTerminal.TipoRespuesta.Acked : RespuestaDatoTerminal.TipoRespuesta.NotAcked
            };
            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, respuesta);
        }

        /// <summary>Reads the board's parameter structure and values from its MySQL database.</summary>
        public void LeerTodosLosParametros(int idTerminal)
        {
            ConfiguracionDeMySql(new List<PAComun.ParamEnum>(), false);
        }

        /// <summary>Programs every resource of the terminal again (actions and UCRs).</summary>
        public void ProgramarTodosLosParametros(int idTerminal)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso terminal = dc.REC_Recursos.FirstOrDefault(x => x.ID == idTerminal);
                if (terminal == null) return;
                ReprogramarAcciones(terminal);
                ReprogramarTodasUCRs(terminal);
            }
        }

        /// <summary>Reads structure and values (the short form).</summary>
        protected string ConfiguracionDeMySql(List<PAComun.ParamEnum> enums) => ConfiguracionDeMySql(enums, false);

        /// <summary>The zone an Ackermann (Mitebex) board names, as GetZonaMitebex finds it.</summary>
        protected PLA_Zona GetZonaAckermann(string zonaAckermann) => GetZonaMitebex(zonaAckermann);
    }
}
