/*
 * Message types for bed terminal exchanges, each a subclass of the abstract MensajeTerminalMEDIP,
 * which supplies the bed ID and a timestamp read from the clock each time the property is read.
 * Message classes hold only flat properties, and list payloads use nested item classes such as
 * MotivoAlarma, Alarma, Tarea and Paciente. Terminal and EstadoTerminal do not derive from the
 * base, so they appear only as items inside other messages. Status and ownership values travel as
 * plain integers, with enums and constant classes naming the accepted numbers.
 */
using System;

namespace Servicio_IntegracionDravavio.Mensajes
{
    /// <summary>
    /// Abstract, so only the concrete message classes below can be created and sent.
    /// </summary>
    public abstract class MensajeTerminalMEDIP : PGNucleo.PGObjetoSerializableXML
    {
        public string IDCama { get; set; }

        /// <summary>
        /// The getter formats local time at the moment of reading, to the second and without a time
        /// zone, so 9:05:03 in the morning ends in "T09:05:03". The empty setter makes the property
        /// read/write, which XmlSerializer needs in order to write it. Any incoming value is
        /// discarded, and reading it later gives the current time.
        /// </summary>
        public string TimeStamp { get { return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"); } set { } }
    }

    public class ErrorMensaje : MensajeTerminalMEDIP
    {
        public int Error { get; set; }
    }

    public class Ping : MensajeTerminalMEDIP { }

    public class SolicitudDireccionIP : MensajeTerminalMEDIP { }

    public class RespuestaSolicitudDireccionIP : MensajeTerminalMEDIP
    {
        public string DireccionIP { get; set; }
    }

    public class InicioSesionPersonal : MensajeTerminalMEDIP
    {
        public string CodigoTarjeta { get; set; }
    }

    public class RespuestaInicioSesionPersonal : MensajeTerminalMEDIP
    {
        public int Resultado { get; set; }
    }

    public class FinSesionPersonal : MensajeTerminalMEDIP
    {
        public string CodigoTarjeta { get; set; }
    }

    public class RespuestaFinSesionPersonal : MensajeTerminalMEDIP
    {
        public int Resultado { get; set; }
    }

    public class GenerarAlarma : MensajeTerminalMEDIP { }

    public class NuevaAlarmaOK : MensajeTerminalMEDIP
    {
        public int IDAlarma { get; set; }
    }

    public class AlarmaAceptada : MensajeTerminalMEDIP
    {
        public int IDAlarma { get; set; }
    }

    public class LeerMotivosAlarma : MensajeTerminalMEDIP { }

    public class ListaMotivosAlarma : MensajeTerminalMEDIP
    {
        public class MotivoAlarma
        {
            public int ID { get; set; }
            private string _IDPadre;
            /// <summary>
            /// Returns the literal text "NULL" when no parent is set, whether it is null or empty.
            /// Setting "" and reading it back gives "NULL", while a received "NULL" is stored
            /// unchanged.
            /// </summary>
            public string IDPadre { get { if (!string.IsNullOrEmpty(_IDPadre)) { return _IDPadre; } else { return "NULL"; } } set { _IDPadre = value; } }
            public string Codigo { get; set; }
            public string Texto { get; set; }
        }

        /// <summary>
        /// No initializer, so the list stays null until a caller assigns one.
        /// </summary>
        public System.Collections.Generic.List<MotivoAlarma> MotivosAlarma { get; set; }
    }

    public class FinalizarAlarma : MensajeTerminalMEDIP
    {
        public int IDAlarma { get; set; }

        public string IDPaciente { get; set; }

        public int IDMotivo { get; set; }

        public string Observaciones { get; set; }
    }

    public class AlarmaFinalizada : MensajeTerminalMEDIP
    {
        public int IDAlarma { get; set; }
    }

    public class FinalizarTarea : MensajeTerminalMEDIP
    {
        public int IDTarea { get; set; }
    }

    public class TareaFinalizada : MensajeTerminalMEDIP
    {
        public int IDTarea { get; set; }
    }

    public class InicioConversacion : MensajeTerminalMEDIP
    {
        public int IDAlarma { get; set; }
    }

    public class FinConversacion : MensajeTerminalMEDIP
    {
        public int IDAlarma { get; set; }
    }

    public class DesviarConversacion : MensajeTerminalMEDIP
    {
        public int IDAlarma { get; set; }
    }

    public class NuevaAlarmaHabitacion : MensajeTerminalMEDIP
    {
        public int IDAlarma { get; set; }

        /// <summary>
        /// A DateTime here, whereas the alarm list items below carry their dates as preformatted
        /// strings.
        /// </summary>
        public DateTime Fecha { get; set; }

        public string Texto { get; set; }

        public string Zona { get; set; }

        public string IDPaciente { get; set; }

        public string Dispositivo { get; set; }
    }

    public class ConsultarAlarmas : MensajeTerminalMEDIP
    {
        /// <summary>
        /// Numbering starts at 1, so an Estado left at its default 0 matches no member.
        /// </summary>
        public enum TipoEstadoAlarma
        {
            Pendientes = 1,
            Finalizadas = 2,
            Todas = 3
        }

        public enum TipoPropiedad
        {
            Paciente = 1,
            Enfermero = 2,
            Todas = 3
        }

        /// <summary>The wire numbers of Estado and Propiedad under the names the service reads them by.</summary>
        public static class TEstado { public const int Pendiente = (int)TipoEstadoAlarma.Pendientes, Finalizado = (int)TipoEstadoAlarma.Finalizadas; }

        /// <summary>
        /// The constant names differ from the enum names: PacientesAsignados is 1 (Paciente),
        /// PorTrabajador is 2 (Enfermero) and PorTerminal is 3, which the enum calls Todas.
        /// </summary>
        public static class TPropiedad { public const int PacientesAsignados = (int)TipoPropiedad.Paciente, PorTrabajador = (int)TipoPropiedad.Enfermero, PorTerminal = (int)TipoPropiedad.Todas; }

        public int Total { get; set; }

        /// <summary>
        /// Declared as int rather than TipoEstadoAlarma, so any number can be sent. Only 1 to 3
        /// have names, and TEstado names just 1 and 2.
        /// </summary>
        public int Estado { get; set; }

        /// <summary>
        /// Plain int taking the TipoPropiedad numbers, named through TPropiedad.
        /// </summary>
        public int Propiedad { get; set; }
    }

    public class ListaAlarmas : MensajeTerminalMEDIP
    {
        public class Alarma
        {
            public int IDAlarma { get; set; }

            public int Estado { get; set; }

            /// <summary>
            /// A string, so its format is whatever the sender writes.
            /// </summary>
            public string FechaDisparo { get; set; }

            public string FechaFinalizacion { get; set; }

            public string Texto { get; set; }

            public string Zona { get; set; }

            public string IDPaciente { get; set; }

            public string Dispositivo { get; set; }

            public string Motivo { get; set; }

            public string Informacion { get; set; }
        }

        public System.Collections.Generic.List<Alarma> Alarmas { get; set; }
    }

    public class ConsultarTareas : MensajeTerminalMEDIP
    {
        /// <summary>
        /// Same numbering as the alarm enums, 1 to 3, with 0 unnamed.
        /// </summary>
        public enum TipoEstadoTarea
        {
            Pendientes = 1,
            Finalizadas = 2,
            Todas = 3
        }

        public enum TipoPropiedad
        {
            Paciente = 1,
            Enfermero = 2,
            Todas = 3
        }

        /// <summary>The wire numbers of Estado and Propiedad under the names the service reads them by.</summary>
        public static class TEstado { public const int Pendiente = (int)TipoEstadoTarea.Pendientes, Finalizado = (int)TipoEstadoTarea.Finalizadas; }

        /// <summary>
        /// Same mapping as in ConsultarAlarmas: PorTerminal equals 3, the enum's Todas.
        /// </summary>
        public static class TPropiedad { public const int PacientesAsignados = (int)TipoPropiedad.Paciente, PorTrabajador = (int)TipoPropiedad.Enfermero, PorTerminal = (int)TipoPropiedad.Todas; }

        public int Total { get; set; }

        public int Estado { get; set; }

        public int Propiedad { get; set; }
    }

    public class ListaTareas : MensajeTerminalMEDIP
    {
        public class Tarea
        {
            public int IDTarea { get; set; }

            public int Estado { get; set; }

            public string FechaDisparo { get; set; }

            public string FechaFinalizacion { get; set; }

            public string Texto { get; set; }

            public string Zona { get; set; }

            public string IDPaciente { get; set; }

            public string Motivo { get; set; }
        }

        public System.Collections.Generic.List<Tarea> Tareas { get; set; }
    }

    /// <summary>
    /// A list item rather than a message, so it carries no TimeStamp of its own.
    /// </summary>
    public class Terminal
    {
        public string IDCama { get; set; }
    }

    public class EstadoTerminal
    {
        public string IDCama { get; set; }

        public int Estado { get; set; }
    }

    public class ConsultaEstadoTerminales : MensajeTerminalMEDIP
    {
        /// <summary>
        /// XmlElement makes each list entry a repeated Terminal element directly under the message,
        /// with no wrapping list element.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Terminal")]
        public System.Collections.Generic.List<Terminal> Terminal { get; set; }
    }

    public class RespuestaEstadoTerminales : MensajeTerminalMEDIP
    {
        /// <summary>
        /// Items are EstadoTerminal, but they keep the element name Terminal, so the query and the
        /// reply use the same tag.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Terminal")]
        public System.Collections.Generic.List<EstadoTerminal> Terminal { get; set; }
    }

    public class ConsultarEstadoTerminal : MensajeTerminalMEDIP { }

    public class RespuestaEstadoTerminal : MensajeTerminalMEDIP
    {
        public int Estado { get; set; }
    }

    public class PeticionSesionPersonal : MensajeTerminalMEDIP
    {
        public string CodigoTarjeta { get; set; }
    }

    public class RespuestaSesionPersonal : MensajeTerminalMEDIP
    {
        public string CodigoTarjeta { get; set; }
        public int Error { get; set; }
        public int Tipo { get; set; }
        public string Nombre { get; set; }
        public string Usuario { get; set; }
    }

    public class NotificarPresenciaPersonal : MensajeTerminalMEDIP
    {
        public int Estado { get; set; }
        public string Nombre { get; set; }
        public int IDPersonal { get; set; }
    }

    public class LeerPacientes : MensajeTerminalMEDIP { }

    public class ListaPacientes : MensajeTerminalMEDIP
    {
        public class Paciente
        {
            public int ID { get; set; }
            public string Nombre { get; set; }
        }

        /// <summary>
        /// Null until assigned, like the other list payloads.
        /// </summary>
        public System.Collections.Generic.List<Paciente> Pacientes { get; set; }
    }
}
