/*
 * Defines the XML payloads exchanged with the consoles and the classes that build outgoing
 * messages from them. Each payload class derives from PGObjetoSerializableXML and is given a root
 * name through XmlRoot, and the list payloads carry a FinTransmision flag that starts at 1.
 * Classes derived from MensajeNX0418Enviar expose Mensaje, a list of serialized strings; the base
 * version returns this object serialized once. MensajeConfigParametros and MensajeListaConexiones
 * split their lists into chunks of 20 entries, with FinTransmision 0 on every chunk but the last,
 * which gets 1. MensajeListaPacientes reads patient data from the database each time Mensaje is
 * evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PGNucleo;
using static PGNucleo.GestorClase;
using BD;
using PAComun;
using ConfiguracionRecursosXML = PAComun.ConfiguracionRecursosXML;

namespace Servicio_IntegracionNX0418
{
    /// <summary>
    /// This is the abstract base of the outgoing message classes, and it adds nothing to
    /// PGObjetoSerializableXML beyond a protected constructor.
    /// </summary>
    public abstract class MensajesNX0418 : PGObjetoSerializableXML
    {
        protected MensajesNX0418()
            : base()
        {

        }
    }

    [XmlRootAttribute("CONFIG_CONSOLA")]
    public class Parametros : PGObjetoSerializableXML
    {
        public List<Parametro> ListaParametros { get; set; }
        /// <summary>
        /// FinTransmision stays at 1 unless MensajeConfigParametros marks a full, non-final chunk
        /// with 0.
        /// </summary>
        public int FinTransmision { get; set; }

        public Parametros()
            : base()
        {
            this.ListaParametros = new List<Parametro>();
            this.FinTransmision = 1;
        }

        /// <summary>
        /// One configuration entry: IDParametro is the Tag of a property's TagParametro attribute,
        /// and Valor is the property's value as text.
        /// </summary>
        public class Parametro
        {
            public int IDParametro { get; set; }
            public string Valor { get; set; }

            public Parametro()
            {

            }
        }
    }

    [XmlRootAttribute("CONFIG_CONEXIONES")]
    public class Conexiones : PGObjetoSerializableXML
    {
        public List<Conexion> ListaConexiones { get; set; }
        /// <summary>
        /// FinTransmision is set to 0 by MensajeListaConexiones on each full chunk that is followed
        /// by another.
        /// </summary>
        public int FinTransmision { get; set; }

        public Conexiones()
            : base()
        {
            this.ListaConexiones = new List<Conexion>();
            this.FinTransmision = 1;
        }

        public class Conexion
        {
            public string IP { get; set; }
            /// <summary>
            /// MensajeListaConexiones sets TipoConexion to 1 for entries from LPrincipales, 2 for
            /// LReservas and 3 for LConsolas.
            /// </summary>
            public int TipoConexion { get; set; }

            public Conexion()
            {
            }
        }
    }

    [XmlRootAttribute("PACIENTES_TERMINAL")]
    public class Pacientes : PGObjetoSerializableXML
    {
        /// <summary>
        /// This payload is sent in a single message with no FinTransmision, and IP carries the
        /// address passed to MensajeListaPacientes.
        /// </summary>
        public string IP { get; set; }
        public List<Paciente> ListaPacientes { get; set; }

        public Pacientes()
            : base()
        {
            this.ListaPacientes = new List<Paciente>();
        }

        public class Paciente
        {
            public int ID { get; set; }
            public string Nombre { get; set; }

            public Paciente()
            {
            }
        }


    }

    [XmlRootAttribute("CONFIG_PERSONAL")]
    public class Empleados : PGObjetoSerializableXML
    {
        public List<Empleado> ListaEmpleados { get; set; }
        public int FinTransmision { get; set; }

        public Empleados()
            : base()
        {
            this.ListaEmpleados = new List<Empleado>();
            this.FinTransmision = 1;
        }

        public class Empleado
        {
            public int ID { get; set; }
            public string Nombre { get; set; }
            public string Tag { get; set; }
            public string Pin { get; set; }
            public int Tipo { get; set; }

            public Empleado()
            {
            }
        }
    }

    [XmlRootAttribute("MOTIVOS_CODIFICACION")]
    public class MotivosAlarma : PGObjetoSerializableXML
    {
        public List<Motivo> ListaMotivos { get; set; }
        public int FinTransmision { get; set; }

        public MotivosAlarma()
            : base()
        {
            this.ListaMotivos = new List<Motivo>();
            this.FinTransmision = 1;
        }

        public class Motivo
        {
            public int ID { get; set; }
            public string Texto { get; set; }
            public int Tipo { get; set; }

            public Motivo()
            {

            }
        }
    }

    [XmlRootAttribute("LISTA_ALARMAS")]
    public class AlarmasPendientes : PGObjetoSerializableXML
    {
        public List<Alarma> Alarmas { get; set; }
        public int FinTransmision { get; set; }
        public string IP { get; set; }

        public AlarmasPendientes()
            : base()
        {
            this.Alarmas = new List<Alarma>();
            this.FinTransmision = 1;
            this.IP = "";
        }

        public class Alarma
        {
            /// <summary>
            /// The IDs are nullable, yet the constructor sets all four to 0, so a new Alarma
            /// carries 0 rather than null until they are assigned.
            /// </summary>
            public int? IDAlarma { get; set; }
            public int? IDAvisoBD { get; set; }
            public int? IDInterno { get; set; }
            public int? IDPaciente { get; set; }
            public string TextoAlarma { get; set; }
            public string Zona { get; set; }
            public string Dispositivo { get; set; }
            public string FechaAlarma { get; set; }

            public Alarma()
            {
                IDAlarma = IDAvisoBD = IDInterno = IDPaciente = 0;
            }
        }
    }

    [XmlRootAttribute("LISTA_TAREAS")]
    public class TareasPendientes : PGObjetoSerializableXML
    {
        public List<Tarea> Tareas { get; set; }
        public int FinTransmision { get; set; }
        public int IDEmpleado { get; set; }

        public TareasPendientes()
            : base()
        {
            this.Tareas = new List<Tarea>();
            this.FinTransmision = 1;
            // IDEmpleado starts at -1 until a caller assigns an employee.
            this.IDEmpleado = -1;
        }

        public class Tarea
        {
            public int? IDTarea { get; set; }
            public int? IDAvisoBD { get; set; }
            public string FechaTarea { get; set; }
            public string Texto { get; set; }

            public Tarea()
            {
                // As in Alarma, both nullable IDs start at 0, not null.
                IDAvisoBD = IDTarea = 0;
            }
        }
    }

    public abstract class MensajeNX0418Enviar : MensajesNX0418
    {
        /// <summary>
        /// XmlIgnore keeps this property out of the serialized XML, which would otherwise try to
        /// include the message's own output. MensajePingEnviar relies on this base version and
        /// yields one PING document.
        /// </summary>
        [XmlIgnore]
        public virtual List<string> Mensaje
        {
            get
            {
                return new List<string>() { Serializar() };
            }
        }

        public MensajeNX0418Enviar()
            : base()
        {

        }
    }

    /// <summary>
    /// Adds no members of its own, so its single message is the serialized PING root of the
    /// inherited content.
    /// </summary>
    [XmlRootAttribute("PING")]
    public class MensajePingEnviar : MensajeNX0418Enviar
    {
        public MensajePingEnviar()
            : base()
        {
        }
    }

    public class MensajeConfigParametros : MensajeNX0418Enviar
    {
        #region Properties
        /// <summary>
        /// The configuration object is kept by reference and read through reflection on each
        /// Mensaje access.
        /// </summary>
        private ConfiguracionRecursosXML.NX0418 _Configuracion;

        /// <summary>
        /// Each tagged instance property of the configuration becomes one Parametro, and the
        /// entries are grouped into Parametros chunks of MAX_NUM_PARAMS.
        /// </summary>
        public override List<string> Mensaje
        {
            get
            {
                List<Parametros> ListaMensajes = new List<Parametros>();

                // Obtenemos todas las propiedades de la configuracion
                var Propiedades = _Configuracion.GetType().GetProperties().Where(prop => !prop.GetGetMethod().IsStatic);

                Parametros ParametrosActual = new Parametros();
                foreach (System.Reflection.PropertyInfo Propiedad in Propiedades)
                {
                    // If reading a property throws, that property is dropped and the loop moves on
                    // to the next one.
                    try
                    {
                        // Obtenemos su atributo "Tag Parámetro"
                        TagParametroAttribute ValorTAG = DarAtributo(Propiedad, "TagParametro") as TagParametroAttribute;
                        if (ValorTAG != null)
                        {
                            // A new chunk starts only when the current one is full and another
                            // tagged property arrives. With 40 tagged properties this gives two
                            // chunks of 20 with FinTransmision 0 then 1. With 41 it gives three,
                            // and the last one holds a single entry.
                            if (ParametrosActual.ListaParametros.Count == MAX_NUM_PARAMS)
                            {
                                ParametrosActual.FinTransmision = 0;
                                ListaMensajes.Add(ParametrosActual);
                                ParametrosActual = new Parametros();
                            }

                            Parametros.Parametro Param = new Parametros.Parametro();
                            Param.IDParametro = ValorTAG.Tag;

                            // Obtenemos su valor
                            object Valor = Propiedad.GetValue(_Configuracion, null);
                            // An enum value is replaced by the Tag of the TagParametro attribute
                            // on the matching enum field. If that field has no such attribute, the
                            // value stays the enum and ends up as its name text.
                            if (Propiedad.PropertyType.IsEnum && Valor != null)
                            {
                                foreach (System.Reflection.FieldInfo Campo in Propiedad.PropertyType.GetFields(System.Reflection.BindingFlags.Public |
                                                                                    System.Reflection.BindingFlags.Static))
                                {
                                    if (Campo.Name == Valor.ToString())
                                    {
                                        TagParametroAttribute TagParametro = (TagParametroAttribute)DarAtributo(Campo, "TagParametro");
                                        if (TagParametro == null) break;
                                        Valor = TagParametro.Tag.ToString();
                                        break;
                                    }
                                }
                            }

                            // Booleans become "1" or "0", and other values use ToString. A null
                            // value leaves Param.Valor null, but the entry is still added.
                            if (Valor != null)
                            {
                                if (Valor is Boolean)
                                {
                                    Param.Valor = ((Boolean)Valor) ? "1" : "0";
                                }
                                else
                                {
                                    Param.Valor = Valor.ToString();
                                }
                            }

                            ParametrosActual.ListaParametros.Add(Param);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // The last chunk is always added with FinTransmision 1, so a configuration with no
                // tagged properties still yields one message with an empty list.
                ParametrosActual.FinTransmision = 1;
                ListaMensajes.Add(ParametrosActual);

                // Generar la lista de mensajes
                List<string> ListaMensajesXML = new List<string>();
                foreach (Parametros msj in ListaMensajes)
                {
                    ListaMensajesXML.Add(msj.Serializar());
                }

                return ListaMensajesXML;
            }
        }

        /// <summary>
        /// Maximum number of parameters per Parametros message.
        /// </summary>
        private int MAX_NUM_PARAMS = 20;
        #endregion Properties

        public MensajeConfigParametros(ConfiguracionRecursosXML.NX0418 config)
            : base()
        {
            _Configuracion = config;
        }

        /// <summary>
        /// Returns the first attribute whose type name equals atributo plus "Attribute", or null
        /// when the member is null or has no match. The overloads below do the same for fields and
        /// types.
        /// </summary>
        private object DarAtributo(System.Reflection.PropertyInfo propiedad, string atributo)
        {
            if (propiedad == null)
                return null;
            else
                return propiedad.GetCustomAttributes(false).FirstOrDefault(x => x.GetType().Name == atributo + "Attribute");
        }

        /// <summary>
        /// Used on enum fields to map an enum value to its parameter tag.
        /// </summary>
        private static object DarAtributo(System.Reflection.FieldInfo fieldInfo, string atributo)
        {
            if (fieldInfo == null)
                return null;
            else
                return fieldInfo.GetCustomAttributes(false).FirstOrDefault(x => x.GetType().Name == atributo + "Attribute");
        }

        private static object DarAtributo(Type tipo, string atributo)
        {
            if (tipo == null)
                return null;
            else
                return tipo.GetCustomAttributes(false).FirstOrDefault(x => x.GetType().Name == atributo + "Attribute");
        }
    }

    public class MensajeListaPacientes : MensajeNX0418Enviar
    {
        private PLA_Zona ZonaTerminal;
        private string IP;
       
        /// <summary>
        /// Builds one Pacientes message. For each patient ID from
        /// ZonaTerminal.ListaPacientesHabitacion, the name is read from PAC_Personas in the same
        /// data context. With no zone the list is empty, but IP is still set.
        /// </summary>
        public override List<string> Mensaje
        {
            get
            {
                Pacientes msj = new Pacientes();
                msj.IP = IP;

                if (ZonaTerminal != null)
                {                    
                    // The context is disposed after the loop, so the ID list and every name lookup
                    // are read while it is open.
                    using (BDDataContext db = new BDDataContext())
                    {
                        foreach (int IDPaciente in ZonaTerminal.ListaPacientesHabitacion(db))
                        {
                            Pacientes.Paciente P = new Pacientes.Paciente();
                            P.ID = IDPaciente;
                            P.Nombre = db.PAC_Personas.FirstOrDefault(x => x.ID == IDPaciente).NombreCompleto;

                            msj.ListaPacientes.Add(P);
                        }
                    }
                }

                return new List<string>() { msj.Serializar() };
            }
        }

        /// <summary>
        /// Nothing is read here; the database is queried each time Mensaje is evaluated.
        /// </summary>
        public MensajeListaPacientes(string ip, PLA_Zona zonaTerminal)
            : base()
        {
            ZonaTerminal = zonaTerminal;
            IP = ip;
        }
    }

    public class MensajeListaConexiones : MensajeNX0418Enviar
    {
        private Dictionary<int, string> LPrincipales;
        private Dictionary<int, string> LReservas;
        private Dictionary<int, string> LConsolas;
        private string IP;

        /// <summary>
        /// Entries are listed in a fixed order: principals, then reserves, then consoles. They are
        /// chunked by MAX_NUM_CONEXIONES in the same way as MensajeConfigParametros. For example,
        /// 15 principals, 3 reserves and 5 consoles including this one give 22 entries, sent as a
        /// chunk of 20 with FinTransmision 0 and a chunk of 2 with FinTransmision 1.
        /// </summary>
        public override List<string> Mensaje
        {
            get
            {
                List<Conexiones> ListaMensajes = new List<Conexiones>();

                Conexiones ConexionesActual = new Conexiones();

                // Only the dictionary values, the IP strings, are sent, and the int keys are not
                // used.
                foreach (KeyValuePair<int, string> Llamada in LPrincipales)
                {
                    if (ConexionesActual.ListaConexiones.Count == MAX_NUM_CONEXIONES)
                    {
                        ConexionesActual.FinTransmision = 0;
                        ListaMensajes.Add(ConexionesActual);
                        ConexionesActual = new Conexiones();
                    }
                    Conexiones.Conexion C = new Conexiones.Conexion();
                    C.IP = Llamada.Value;
                    C.TipoConexion = 1;
                    ConexionesActual.ListaConexiones.Add(C);
                }
                foreach (KeyValuePair<int, string> Llamada in LReservas)
                {
                    if (ConexionesActual.ListaConexiones.Count == MAX_NUM_CONEXIONES)
                    {
                        ConexionesActual.FinTransmision = 0;
                        ListaMensajes.Add(ConexionesActual);
                        ConexionesActual = new Conexiones();
                    }
                    Conexiones.Conexion C = new Conexiones.Conexion();
                    C.IP = Llamada.Value;
                    C.TipoConexion = 2;
                    ConexionesActual.ListaConexiones.Add(C);
                }
                foreach (KeyValuePair<int, string> Consola in LConsolas)
                {
                    // The receiving console's own IP is left out of its list of console
                    // connections.
                    if (Consola.Value != IP)
                    {
                        if (ConexionesActual.ListaConexiones.Count == MAX_NUM_CONEXIONES)
                        {
                            ConexionesActual.FinTransmision = 0;
                            ListaMensajes.Add(ConexionesActual);
                            ConexionesActual = new Conexiones();
                        }
                        Conexiones.Conexion C = new Conexiones.Conexion();
                        C.IP = Consola.Value;
                        C.TipoConexion = 3;
                        ConexionesActual.ListaConexiones.Add(C);
                    }
                }
                // The final chunk is always added with FinTransmision 1, even when all three
                // dictionaries give no entries.
                ConexionesActual.FinTransmision = 1;
                ListaMensajes.Add(ConexionesActual);

                // Generar la lista de mensajes
                List<string> ListaMensajesXML = new List<string>();
                foreach (Conexiones msj in ListaMensajes)
                {
                    ListaMensajesXML.Add(msj.Serializar());
                }

                return ListaMensajesXML;
            }
        }

        /// <summary>
        /// Maximum number of Conexion entries per Conexiones message.
        /// </summary>
        private int MAX_NUM_CONEXIONES = 20;

        /// <summary>
        /// The dictionaries are stored by reference and read only when Mensaje is evaluated, so
        /// changes made to them afterwards appear in the next evaluation.
        /// </summary>
        public MensajeListaConexiones(string IPConsola,
                                      Dictionary<int, string> lPrincipales,
                                      Dictionary<int, string> lReserva,
                                      Dictionary<int, string> lConsolas)
            : base()
        {
            LPrincipales = lPrincipales;
            LReservas = lReserva;
            LConsolas = lConsolas;
            IP = IPConsola;
        }
    }
}
