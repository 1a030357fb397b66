/*
 * PGEvento subclass that only carries data: request and terminal ids, patient, reason, parameter
 * name and value lists, several dates, worker and a counter.
 */
using System.Collections.Generic;

using PGNucleo;

namespace Servicio_Telefonia.PeticionesHistorico.Eventos
{
    public class EventoInformacionAlarma : PGEvento
    {
        public int IdTerminal;
        public string IdPeticion;
        public string Paciente;
        public string Motivo;
        public int? IdImagenMotivo;
        public List<string> NombreParametros;
        public List<string> ValorParametros;
        public string Observaciones;
        /// <summary>
        /// Dates are plain strings, so no format is enforced here.
        /// </summary>
        public string FechaDisparo;
        public string FechaAceptacion;
        public string FechaAtencion;
        public string FechaCodificacion;
        public string Trabajador;
        public int Contador;
    }
}
