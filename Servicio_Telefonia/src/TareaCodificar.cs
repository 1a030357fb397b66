/*
 * Carries one task record as plain settable properties, with no logic, default values or
 * validation of its own.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace Servicio_Telefonia
{
    public class TareaCodificar
    {
        public int Identificador { get; set; }
        public string Texto { get; set; }
        public int IdTerminal { get; set; }
        public DateTime FechaGeneracion { get; set; }
        public int IdTipo { get; set; }
        /// <summary>
        /// This list has no initializer, so it stays null until a caller assigns one.
        /// </summary>
        public List<int> Trabajadores { get; set; }
        public int IdCliente { get; set; }
        public int IdMotivo { get; set; }
        public string ConfiguracionMotivo { get; set; }
    }
}
