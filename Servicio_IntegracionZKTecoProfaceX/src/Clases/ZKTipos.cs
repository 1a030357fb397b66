/*
 * Models the records exchanged with the readers and builds the command lines that write, delete or
 * query them. Each record type can be built from a reader's line, parsed by ZKRegistro into a
 * field dictionary, or from a database row. The two forms can then be compared with UpdatePending,
 * and the database side pushed with UpdateMessage. ZKEvent parses real-time log lines, and
 * ZKConstants maps rtstate codes to text descriptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BD;
using PGNucleo.Clases.HttpServer;

namespace Servicio_IntegracionZKTecoProfaceX.Clases
{
    // The records that the readers and the server exchange: each is a line of "Key=Value" fields split by tabs; the
    // server's commands are "C:<id>:DATA <UPDATE|DELETE|QUERY> <table> <fields>" as ZKTimeZone.UpdateMessage writes them.

    /// <summary>A queued command for a reader; Sent once /iclock/getrequest has handed it out.</summary>
    public class ZKMessageToSend
    {
        public string Message { get; }
        /// <summary>
        /// Set by the caller when the command is handed out; nothing here resets it.
        /// </summary>
        public bool Sent { get; set; }

        public ZKMessageToSend(string message)
        {
            Message = message;
        }
    }

    /// <summary>Reading of the tab-separated fields.</summary>
    public abstract class ZKRegistro
    {
        /// <summary>
        /// A null line parses as empty, so every field lookup then returns null.
        /// </summary>
        protected static Dictionary<string, string> Campos(string data) => HttpProcessor.ParseStringToDictionary(data ?? "", "\t", "=");

        /// <summary>
        /// A missing key gives null, which lets callers chain ?? to try another spelling or fall
        /// back to a default.
        /// </summary>
        protected static string Campo(Dictionary<string, string> campos, string nombre) => campos.TryGetValue(nombre, out string v) ? v : null;

        /// <summary>
        /// For example, Consulta(5, "user") gives "C:5:DATA QUERY
        /// tablename=user,fielddesc=*,filter=*"; a filter such as "Type=9" narrows the reply.
        /// </summary>
        protected static string Consulta(int id, string tabla, string filtro = "*") => string.Format("C:{0}:DATA QUERY tablename={1},fielddesc=*,filter={2}", id, tabla, filtro);
    }

    /// <summary>A user's basic record on the reader (table user): PIN, name, password.</summary>
    public class ZKBasicInfo : ZKRegistro
    {
        public string Pin { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }

        public ZKBasicInfo() { }

        public ZKBasicInfo(string data)
        {
            var c = Campos(data);
            // Both PIN and Pin are tried. A missing name or password becomes empty so that
            // UpdatePending compares strings, but Pin stays null when neither key is present.
            Pin = Campo(c, "PIN") ?? Campo(c, "Pin");
            Name = Campo(c, "Name") ?? "";
            Password = Campo(c, "Passwd") ?? "";
        }

        /// <summary>
        /// The password is used only when UsaPassword is true; false or null sends an empty
        /// password.
        /// </summary>
        public ZKBasicInfo(VZK_ProfaceX_ACC_Persona info) : this(info.IDPersona, info.Nombre, info.UsaPassword == true ? info.Password : null) { }

        public ZKBasicInfo(VZK_ProfaceX_PREA_Persona info) : this(info.IDPersona, info.Nombre, info.UsaPassword == true ? info.Password : null) { }

        private ZKBasicInfo(int idPersona, string nombre, string password)
        {
            // The reader's PIN is the person's ID, which is how records from both sides are
            // paired.
            Pin = idPersona.ToString();
            Name = nombre ?? "";
            Password = password ?? "";
        }

        /// <summary>Whether the reader's record differs from this one.</summary>
        public bool UpdatePending(ZKBasicInfo enDispositivo) => Name != enDispositivo.Name || Password != enDispositivo.Password;

        /// <summary>
        /// For PIN 12, name Ana and no password, UpdateMessage(3) gives "C:3:DATA UPDATE user
        /// PIN=12\tName=Ana\tPasswd=\tPri=0".
        /// </summary>
        public string UpdateMessage(int id) => string.Format("C:{0}:DATA UPDATE user PIN={1}\tName={2}\tPasswd={3}\tPri=0", id, Pin, Name, Password);

        /// <summary>Lets the user in during the time zone that ZKTimeZone writes (2).</summary>
        public string AuthorizeTimeZoneMessage(int id) => string.Format("C:{0}:DATA UPDATE userauthorize Pin={1}\tAuthorizeTimezoneId=2\tAuthorizeDoorId=1", id, Pin);

        /// <summary>
        /// Uses the pin argument rather than this record's Pin, so a user known only from the
        /// reader can be deleted.
        /// </summary>
        public string DeleteMessage(int id, string pin) => string.Format("C:{0}:DATA DELETE user PIN={1}", id, pin);

        public string InfoMessage(int id) => Consulta(id, "user");
    }

    /// <summary>A user's extended record (table extuser): the names shown.</summary>
    public class ZKExtendedInfo : ZKRegistro
    {
        public string Pin { get; set; }
        public string FirstName { get; set; }

        public ZKExtendedInfo() { }

        public ZKExtendedInfo(string data)
        {
            var c = Campos(data);
            // extuser lines are written with Pin, so that spelling is tried first.
            Pin = Campo(c, "Pin") ?? Campo(c, "PIN");
            FirstName = Campo(c, "FirstName") ?? "";
        }

        public ZKExtendedInfo(VZK_ProfaceX_ACC_Persona info)
        {
            Pin = info.IDPersona.ToString();
            FirstName = info.Nombre ?? "";
        }

        public ZKExtendedInfo(VZK_ProfaceX_PREA_Persona info)
        {
            Pin = info.IDPersona.ToString();
            FirstName = info.Nombre ?? "";
        }

        public bool UpdatePending(ZKExtendedInfo enDispositivo) => FirstName != enDispositivo.FirstName;

        public string UpdateMessage(int id) => string.Format("C:{0}:DATA UPDATE extuser Pin={1}\tFirstName={2}", id, Pin, FirstName);

        public string DeleteMessage(int id, string pin) => string.Format("C:{0}:DATA DELETE extuser Pin={1}", id, pin);

        public string InfoMessage(int id) => Consulta(id, "extuser");
    }

    /// <summary>A biometric template (table biodata): Type 8 palm, 9 face; Index, the template (Tmp).</summary>
    public class ZKBioData : ZKRegistro
    {
        public string Pin { get; set; }
        public string Type { get; set; }
        public int Index { get; set; }
        public string Template { get; set; }

        public static ZKBioData CreateBioData(string data)
        {
            var c = Campos(data);
            // Nuevo picks the class from Type, so a reader line and a database row of the same
            // type produce the same class.
            ZKBioData r = Nuevo(Campo(c, "Type"));
            r.Pin = Campo(c, "Pin") ?? Campo(c, "PIN");
            // A missing Index means 0; a non-numeric one makes int.Parse throw.
            r.Index = int.Parse(Campo(c, "Index") ?? "0");
            r.Template = Campo(c, "Tmp") ?? "";
            return r;
        }

        public static ZKBioData CreateBioData(ZK_ProfaceX_Biometric bd)
        {
            ZKBioData r = Nuevo(bd.Tipo);
            r.Pin = bd.IDPersona.ToString();
            r.Index = bd.Indice;
            r.Template = bd.Contenido;
            return r;
        }

        private static ZKBioData Nuevo(string tipo) => tipo == "8" ? new ZKBioDataPalm() : tipo == "9" ? new ZKBioDataFace() : new ZKBioData { Type = tipo };

        /// <summary>
        /// Only the template is compared; Pin, Type and Index are not.
        /// </summary>
        public bool UpdatePending(ZKBioData otro) => Template != otro.Template;

        /// <summary>
        /// No=0, Valid=1 and Duress=0 are fixed. For Pin 12, Index 0 and a face template, the line
        /// reads "C:&lt;id&gt;:DATA UPDATE biodata
        /// Pin=12\tNo=0\tIndex=0\tValid=1\tDuress=0\tType=9\tTmp=&lt;template&gt;".
        /// </summary>
        public string UpdateMessage(int id) => string.Format("C:{0}:DATA UPDATE biodata Pin={1}\tNo=0\tIndex={2}\tValid=1\tDuress=0\tType={3}\tTmp={4}", id, Pin, Index, Type, Template);

        /// <summary>
        /// Deleting by Pin and Type removes only that user's templates of this record's type.
        /// </summary>
        public string DeleteMessage(int id, string pin) => string.Format("C:{0}:DATA DELETE biodata Pin={1}\tType={2}", id, pin, Type);

        /// <summary>
        /// Queries only the templates of this record's Type.
        /// </summary>
        public string InfoMessage(int id) => Consulta(id, "biodata", "Type=" + Type);

        public ZK_ProfaceX_Biometric GetInsertBDRegister(int idPersona) => new ZK_ProfaceX_Biometric { IDPersona = idPersona, Tipo = Type, Indice = Index, Contenido = Template };
    }

    public class ZKBioDataFace : ZKBioData
    {
        public ZKBioDataFace() { Type = "9"; }
    }

    public class ZKBioDataPalm : ZKBioData
    {
        public ZKBioDataPalm() { Type = "8"; }
    }

    /// <summary>A user's face photo (table biophoto), base64 JPEG in Content.</summary>
    public class ZKBioPhoto : ZKRegistro
    {
        public string Pin { get; set; }
        public string Content { get; set; }

        public ZKBioPhoto() { }

        public ZKBioPhoto(string data)
        {
            var c = Campos(data);
            Pin = Campo(c, "PIN") ?? Campo(c, "Pin");
            Content = Campo(c, "Content") ?? "";
        }

        public ZKBioPhoto(ZK_ProfaceX_Cara cara)
        {
            Pin = cara.IDPersona.ToString();
            Content = cara.Contenido;
        }

        public bool UpdatePending(ZKBioPhoto enDispositivo) => Content != enDispositivo.Content;

        /// <summary>
        /// Size is the length of the base64 text in characters; a null Content sends Size=0 and an
        /// empty Content.
        /// </summary>
        public string UpdateMessage(int id) => string.Format("C:{0}:DATA UPDATE biophoto PIN={1}\tType=9\tSize={2}\tContent={3}", id, Pin, Content?.Length ?? 0, Content);

        public string InfoMessage(int id) => Consulta(id, "biophoto");

        public ZK_ProfaceX_Cara GetInsertBDRegister(int idPersona) => new ZK_ProfaceX_Cara { IDPersona = idPersona, Contenido = Content };
    }

    /// <summary>A real-time event (table rtlog): time, pin, verify type, event (0 granted), in/out, mask, temperature.</summary>
    public class ZKEvent : ZKRegistro
    {
        public string Pin { get; set; }
        public int UserId { get; set; }
        public DateTime Time { get; set; }
        public byte IdentificationType { get; set; }
        public int AccessType { get; set; }
        public bool AccessGranted { get; set; }
        public bool? MaskFlag { get; set; }
        public string Temperature { get; set; }

        public ZKEvent(string data)
        {
            var c = Campos(data);
            Pin = Campo(c, "pin") ?? "";
            // The time field must be present in exactly this format; otherwise parsing throws and
            // no event is built.
            Time = DateTime.ParseExact(Campo(c, "time"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // verifytype must fit in a byte; a missing value means 0.
            IdentificationType = byte.Parse(Campo(c, "verifytype") ?? "0");
            AccessType = int.Parse(Campo(c, "inoutstatus") ?? "0");
            // Only event 0, or a missing event field, counts as granted.
            AccessGranted = (Campo(c, "event") ?? "0") == "0";
            // A missing maskflag gives null; "1" gives true and any other value gives false.
            MaskFlag = Campo(c, "maskflag") == null ? (bool?)null : Campo(c, "maskflag") == "1";
            Temperature = Campo(c, "temperature") ?? "";
        }
    }

    /// <summary>Descriptions of the door states of an rtstate line.</summary>
    public static class ZKConstants
    {
        /// <summary>
        /// Keys are the codes as text taken from the rtstate line; a code not listed has no entry.
        /// </summary>
        public static readonly Dictionary<string, string> sensorDesDictionary = new Dictionary<string, string>
        {
            { "0", "Sin sensor" }, { "1", "Cerrada" }, { "2", "Abierta" }, { "3", "Desconocido" }
        };

        public static readonly Dictionary<string, string> relayDesDictionary = new Dictionary<string, string>
        {
            { "0", "Cerrado" }, { "1", "Abierto" }
        };

        /// <summary>
        /// Looked up by the exact code text, so a value outside these five keys has no description.
        /// </summary>
        public static readonly Dictionary<string, string> alarmDesDictionary = new Dictionary<string, string>
        {
            { "0", "Sin alarma" }, { "1", "Alarma de forzado" }, { "2", "Alarma de coacción" }, { "4", "Puerta abierta demasiado tiempo" }, { "8", "Apertura forzada" }
        };
    }
}
