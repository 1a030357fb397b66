using System;
using System.Collections.Generic;
using System.Linq;
using BD;

namespace PAComun
{
    // PAComun.Buscadores is a class: part 049 calls its handlers as PAComun.Buscadores.X.
    public static partial class Buscadores
    {
    /// <summary>Presence searches: a worker's worked time over a day, month or year, from the punches in PREA_Fichajes
    /// (each enabled punch opens or closes a period, in date order).</summary>
    public static partial class BuscadoresPresencia
    {
        public enum TipoInforme { Acumulado, Mensual, Anual }

        /// <summary>One counter of a report; the worked time is the TIEMPO counter -100001, in minutes.</summary>
        public class Info_Contador
        {
            public enum TipoContador { TIEMPO, NUMERO }

            public int ID { get; set; }
            public TipoContador Tipo { get; set; }
            public double Valor { get; set; }
        }

        public class DatosPresencia
        {
            public int IDTrabajador { get; set; }
            public DateTime Desde { get; set; }
            public DateTime Hasta { get; set; }
            public List<Info_Contador> ListaTH { get; set; } = new List<Info_Contador>();
        }

        public static List<DatosPresencia> LeerPresencia(BDDataContext dc, object filtro, TipoInforme tipo, TRA_Trabajador trabajador, DateTime desde, DateTime hasta, bool incluirHoy)
        {
            var lista = new List<DatosPresencia>();
            if (trabajador == null) return lista;
            DateTime inicio = tipo == TipoInforme.Anual ? new DateTime(desde.Year, 1, 1) : tipo == TipoInforme.Mensual ? new DateTime(desde.Year, desde.Month, 1) : desde.Date;
            DateTime fin = incluirHoy ? hasta : hasta.Date;
            var fichajes = dc.PREA_Fichajes.Where(x => x.IDTrabajador == trabajador.IDPersona && x.Fecha >= inicio && x.Fecha <= fin && x.Deshabilitado != true)
                .OrderBy(x => x.Fecha).Select(x => x.Fecha).ToList();
            if (fichajes.Count == 0) return lista;
            double minutos = 0;
            for (int i = 0; i + 1 < fichajes.Count; i += 2)
                minutos += (fichajes[i + 1] - fichajes[i]).TotalMinutes;
            var datos = new DatosPresencia { IDTrabajador = trabajador.IDPersona, Desde = inicio, Hasta = fin };
            datos.ListaTH.Add(new Info_Contador { ID = -100001, Tipo = Info_Contador.TipoContador.TIEMPO, Valor = minutos });
            lista.Add(datos);
            return lista;
        }
    }
}
}
