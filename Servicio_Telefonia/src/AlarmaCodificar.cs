/*
 * Holds one alarm's data as plain settable properties, with no logic or checks of its own.
 */
using System;
using System.Collections.Generic;

namespace Servicio_Telefonia
{
    public class AlarmaCodificar
    {
        public int Identificador { get; set; }
        public string GuidAlarma { get; set; }
        public string Texto { get; set; }
        public int IdTerminal { get; set; }
        public DateTime FechaGeneracion { get; set; }
        /// <summary>
        /// Starts as null, so a caller must assign a list before adding items.
        /// </summary>
        public List<int> Trabajadores { get; set; }
        public int IdCliente { get; set; }
    }
}
