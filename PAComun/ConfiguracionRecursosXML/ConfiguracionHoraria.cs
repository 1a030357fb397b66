using System;
using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>The centre's timetable (resource type -60): the summer and winter day hours, and which of them applies now.</summary>
    public partial class ConfiguracionHoraria : ConfiguracionRecursoXML
    {
        public TimeSpan InicioDiaVerano { get; set; } = new TimeSpan(8, 0, 0);
        public TimeSpan FinDiaVerano { get; set; } = new TimeSpan(22, 0, 0);
        public TimeSpan InicioDiaInvierno { get; set; } = new TimeSpan(8, 0, 0);
        public TimeSpan FinDiaInvierno { get; set; } = new TimeSpan(21, 0, 0);

        /// <summary>The hours in force now (set by ActualizarHorasEstacion).</summary>
        public TimeSpan InicioDia { get; set; }
        public TimeSpan FinDia { get; set; }

        /// <summary>Takes the summer hours while the local clock is on daylight saving time, the winter ones otherwise.</summary>
        public void ActualizarHorasEstacion()
        {
            bool verano = TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now);
            InicioDia = verano ? InicioDiaVerano : InicioDiaInvierno;
            FinDia = verano ? FinDiaVerano : FinDiaInvierno;
        }
    }
}
