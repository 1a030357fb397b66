/*
 * Defines the messages exchanged with touch-screen terminals as property bags derived from
 * PGObjetoSerializableXML. Each message carries the IDTerminal it concerns. The only logic is in
 * the IDPadre getters of the two motive classes, which turn a null or empty value into the text
 * NULL. Codes travel as plain ints, and nested enums name some of their values. Those enums do not
 * share one convention for success, so each code has to be read with the enum of its own message.
 * Lists are never created by the constructors and stay null until assigned.
 */
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Servicio_PantallaTactil
{    
    /// <summary>
    /// The protected constructor means only the concrete messages below can be created. IDTerminal
    /// is the one field that every message inherits.
    /// </summary>
    public abstract class MensajesPantallaTactil : PGObjetoSerializableXML
    {
        public string IDTerminal { get; set; }
        protected MensajesPantallaTactil() { }
    }

    public class ErrorPTactil : MensajesPantallaTactil
    {
        /// <summary>
        /// Plain int code; no enum in this file names its values.
        /// </summary>
        public int Error { get; set; }
        public ErrorPTactil() { }
    }
    public class PingPTactil : MensajesPantallaTactil
    {
        public PingPTactil() { }
    }
    public class TarjetaLeida : MensajesPantallaTactil
    {
        public string CodigoTarjeta { get; set; }
        /// <summary>
        /// GenerarActividad is an int, not a bool, and nothing in this file gives meaning to its
        /// values.
        /// </summary>
        public int GenerarActividad { get; set; }
        public TarjetaLeida() { }
    }
    public class PINLeido : MensajesPantallaTactil
    {
        public string PIN { get; set; }
        public int GenerarActividad { get; set; }
        public PINLeido() { }
    }
    public class ConfiguracionPTactil : MensajesPantallaTactil
    {
        #region Serializables

        public string IPTerminal { get; set; }
        public string Zona { get; set; }
        #endregion
        public ConfiguracionPTactil() { }
    }
    public class PersonalIdentificado : MensajesPantallaTactil
    {
        #region Serializables
        public string CodigoTarjeta { get; set; }
        public string PIN { get; set; }
        public int IDTrabajador { get; set; }
        public string Trabajador { get; set; }
        /// <summary>
        /// The role flags are ints rather than bools, so any value is carried as it is, not only 0
        /// or 1.
        /// </summary>
        public int EsEnfermera { get; set; }
        public int EsMedico { get; set; }
        public int EsMantenimiento { get; set; }
        public int Error { get; set; }
        #endregion
        /// <summary>
        /// Here OK is 0 and ERROR is 1, the reverse of ValorResultado and VlorResultado in the
        /// finalize replies. Check which enum a code belongs to before casting it.
        /// </summary>
        public enum Resultado
        {
            OK = 0,
            ERROR = 1
        }
        public PersonalIdentificado() { }        
    }
    public class RespuestaMotivosAlarma : MensajesPantallaTactil
    {
        #region Serializables
        /// <summary>
        /// The constructor does not create this list, so it is null until assigned.
        /// </summary>
        public List<MotivoAlarma> MotivosAlarma { get; set; }
        #endregion
        public RespuestaMotivosAlarma() { }

        public class MotivoAlarma
        {
            #region Serializables        
            public int ID { get; set; }
            string _IDPadre;
            /// <summary>
            /// A read never returns null or empty: a stored null or "" reads back as the text NULL,
            /// while a stored "7" reads back as "7". After a round trip, a literal "NULL" cannot be
            /// told apart from an empty parent.
            /// </summary>
            public string IDPadre { get { return !String.IsNullOrEmpty(this._IDPadre) ? this._IDPadre : "NULL"; } set { this._IDPadre = value; } }
            public string Codigo { get; set; }
            public string Texto { get; set; }
            #endregion
            public MotivoAlarma() { }
        }
    }
    public class PeticionFinalizarAlarma : MensajesPantallaTactil
    {
        #region Serializables
        public int IDAlarma { get; set; }
        public int IDAvisoBD { get; set; }
        /// <summary>
        /// IDPaciente is text here, while AlarmaAtendida carries it as an int, so moving it between
        /// the two needs a conversion.
        /// </summary>
        public string IDPaciente { get; set; }
        public int IDMotivo { get; set; }
        public int IDTrabajador { get; set; }
        public string Observaciones { get; set; }
        #endregion

        public PeticionFinalizarAlarma() { }
    }
    public class RespuestaFinalizarAlarma : MensajesPantallaTactil
    {
        #region Serializables
        public int IDAlarma { get; set; }
        /// <summary>
        /// With ValorResultado, 1 means OK and 0 means ERROR. A reply whose Resultado was never set
        /// keeps the int default of 0 and so reads as ERROR.
        /// </summary>
        public int Resultado { get; set; }
        #endregion
        public enum ValorResultado
        {
            OK = 1,
            ERROR = 0
        }
        public RespuestaFinalizarAlarma() { }
    }
    public class RespuestaMotivosTarea : MensajesPantallaTactil
    {
        #region Serializables
        public List<MotivoTarea> MotivosTarea { get; set; }
        #endregion
        public RespuestaMotivosTarea() { }

        public class MotivoTarea
        {
            #region Serializables        
            public int ID { get; set; }
            string _IDPadre;
            /// <summary>
            /// Same NULL substitution as MotivoAlarma.IDPadre: a null or empty value reads back as
            /// the text NULL.
            /// </summary>
            public string IDPadre { get { return !String.IsNullOrEmpty(this._IDPadre) ? this._IDPadre : "NULL"; } set { this._IDPadre = value; } }
            public string Codigo { get; set; }
            public string Texto { get; set; }
            #endregion
            public MotivoTarea() { }
        }
    }
    public class PeticionFinalizarTarea : MensajesPantallaTactil
    {
        #region Serializables
        public int IDTarea { get; set; }
        public int IDAvisoBD { get; set; }
        public int IDMotivo { get; set; }
        public int IDTrabajador { get; set; }
        public string Observaciones { get; set; }
        #endregion

        public PeticionFinalizarTarea() { }
    }
    public class RespuestaFinalizarTarea : MensajesPantallaTactil
    {
        #region Serializables
        public int IDTarea { get; set; }
        /// <summary>
        /// Under VlorResultado, an unset Resultado keeps its default of 0 and reads as ERROR.
        /// </summary>
        public int Resultado { get; set; }
        #endregion
        public enum VlorResultado
        {
            OK = 1,
            ERROR = 0
        }

        public RespuestaFinalizarTarea() { }
    }    

    public class PeticionConsultarAlarmas : MensajesPantallaTactil
    {
        #region Serializables
        public int Total { get; set; }
        public int Estado { get; set; }
        public int Propiedad { get; set; }
        public int UltimoID { get; set; }
        #endregion
        public PeticionConsultarAlarmas() { }
        /// <summary>
        /// The members start at 1, so an Estado or Propiedad left at its default of 0 matches none
        /// of them.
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
    }
    public class AlarmaAtendida : MensajesPantallaTactil
    {
        #region Serializables
        public int IDAlarma { get; set; }
        public int IDAvisoBD { get; set; }
        /// <summary>
        /// Dates travel as strings in whatever format the sender writes; nothing here parses or
        /// checks them.
        /// </summary>
        public string FechaDisparo { get; set; }
        public string Texto { get; set; }
        public string Zona { get; set; }
        public int IDPaciente { get; set; }
        public string Dispositivo { get; set; }
        #endregion
        public AlarmaAtendida() { }
    }
    public class AlarmaCodificada : MensajesPantallaTactil
    {
        #region Serializables
        public int IDAlarma { get; set; }
        public int IDAvisoBD { get; set; }
        public string FechaDisparo { get; set; }
        public string FechaFinalizacion { get; set; }
        public string Texto { get; set; }
        public string Zona { get; set; }
        public string Paciente { get; set; }
        public string Dispositivo { get; set; }
        public string Realizador { get; set; }
        public string Motivo { get; set; }
        public string Informacion { get; set; }
        #endregion
        public AlarmaCodificada() { }
    }



    public class PeticionConsultarTareas : MensajesPantallaTactil
    {
        #region Serializables
        public int Total { get; set; }
        public int Estado { get; set; }
        public int Propiedad { get; set; }
        public int UltimoID { get; set; }
        /// <summary>
        /// Only the task query carries IDPersonal; the alarm query has no matching field.
        /// </summary>
        public int IDPersonal { get; set; }
        #endregion
        public PeticionConsultarTareas() { }
        /// <summary>
        /// As in the alarm query, the members start at 1, so an unset field of 0 matches no member.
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
    }
    public class TareaPendiente : MensajesPantallaTactil
    {
        #region Serializables
        public int IDTarea { get; set; }
        public int IDAvisoBD { get; set; }
        public string FechaDisparo { get; set; }
        public string Texto { get; set; }
        #endregion
        public TareaPendiente() { }
    }
    public class TareaCodificada : MensajesPantallaTactil
    {
        #region Serializables
        public int IDTarea { get; set; }
        public int IDAvisoBD { get; set; }
        public string FechaDisparo { get; set; }
        public string FechaFinalizacion { get; set; }
        public string Texto { get; set; }
        public string Zona { get; set; }
        public string Paciente { get; set; }
        public string Realizador { get; set; }
        public string Motivo { get; set; }
        public string Informacion { get; set; }
        #endregion
        public TareaCodificada() { }
    }

    public class ConsultaEstadoPTactiles : MensajesPantallaTactil
    {
        public ConsultaEstadoPTactiles() { }
    }
    public class RespuestaEstadoPTactiles : MensajesPantallaTactil
    {
        /// <summary>
        /// Plain int with no enum naming its values.
        /// </summary>
        public int Estado { get; set; }
        public RespuestaEstadoPTactiles() { }
    }

    public class RespuestaLeerPacientes : MensajesPantallaTactil
    {
        /// <summary>
        /// Null until assigned. FechaAlta is a string, so a missing date is only empty text.
        /// </summary>
        public List<Paciente> Pacientes { get; set; }
        public RespuestaLeerPacientes() { }

        public class Paciente
        {
            public int ID { get; set; }
            public string Nombre { get; set; }
            public string Cama { get; set; }
            public string FechaAlta { get; set; }
            public Paciente() { }
        }
    }

    public class ActividadAutocodificar : MensajesPantallaTactil
    {
        #region Serializables
        public int IDTarea { get; set; }
        public int IDAvisoBD { get; set; }
        public string FechaCreacion { get; set; }
        #endregion
        public ActividadAutocodificar() { }
    }
    public class ImagenPersona : MensajesPantallaTactil
    {
        #region Serializables
        public bool EsTrabajador { get; set; }
        public int IdPersona { get; set; }
        /// <summary>
        /// The image arrives as a plain string; this type does not say how the image data is
        /// encoded in it.
        /// </summary>
        public string Imagen { get; set; }
        #endregion
        public ImagenPersona() { }
    }
}
