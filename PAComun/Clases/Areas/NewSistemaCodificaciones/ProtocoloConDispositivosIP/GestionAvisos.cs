using System;
using PAComun.SistemaAvisos;

namespace PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos
{
    /// <summary>An alarm as an IP device (console, terminal) receives it in its XML messages.</summary>
    public class AlarmaParaTerminal
    {
        public int IDAlarma { get; set; }
        public int? IDAvisoBD { get; set; }
        public string IDInterno { get; set; }
        public int IDTipoAviso { get; set; }
        public int Prioridad { get; set; }
        public string Texto { get; set; }
        public string TextoExtra { get; set; }
        public int? IDTerminal { get; set; }
        public int? IDZona { get; set; }
        public int? IDHabitacion { get; set; }
        /// <summary>Unix time of the trigger.</summary>
        public long Time { get; set; }

        public static AlarmaParaTerminal CrearAlarmaParaTerminal(SAAviso aviso, DateTime fechaDisparo, int id)
        {
            return Rellenar(new AlarmaParaTerminal(), aviso, fechaDisparo, id);
        }

        protected static T Rellenar<T>(T a, SAAviso aviso, DateTime fechaDisparo, int id) where T : AlarmaParaTerminal
        {
            a.IDAlarma = id;
            a.IDAvisoBD = aviso.IDAviso;
            a.IDInterno = aviso.GuidAviso;
            a.IDTipoAviso = aviso.IDTipoAviso;
            a.Prioridad = aviso.Prioridad;
            a.Texto = aviso.Texto;
            a.TextoExtra = aviso.TextoExtra;
            a.IDTerminal = aviso.IDTerminal;
            a.IDZona = aviso.IDZona;
            a.IDHabitacion = aviso.IDHabitacion;
            a.Time = new DateTimeOffset(fechaDisparo).ToUnixTimeSeconds();
            return a;
        }
    }

    /// <summary>A task as an IP device receives it: an alarm's fields plus the address of the terminal it is for.</summary>
    public class TareaParaTerminal : AlarmaParaTerminal
    {
        public string IP { get; set; }

        public static TareaParaTerminal CrearTareaParaTerminal(SAAviso aviso, DateTime fechaDisparo, int id)
        {
            return Rellenar(new TareaParaTerminal(), aviso, fechaDisparo, id);
        }
    }
}
