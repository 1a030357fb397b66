using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Xml.Linq;

namespace BD
{
    // What the newer migrations (Servicio_Migracion.Migrador) write beside the columns others map.

    public partial class PLA_Zona
    {
        [Column] public string Descripcion { get; set; }

        /// <summary>Gives the zone a place of its name (saved with the zone).</summary>
        public void CrearPlaza()
        {
            PLA_Plaza = new PLA_Plaza { Nombre = Nombre };
        }
    }

    public partial class PAC_Persona
    {
        [Column] public int? IDTipoDocumento { get; set; }

        [Column] public Binary Foto { get; set; }

        private EntitySet<CLI_Cliente_Contacto> _CLI_Cliente_Contactos = new EntitySet<CLI_Cliente_Contacto>();

        /// <summary>The links that make this person a contact of clients.</summary>
        [Association(Storage = "_CLI_Cliente_Contactos", ThisKey = "ID", OtherKey = "IDPersona")]
        public EntitySet<CLI_Cliente_Contacto> CLI_Cliente_Contactos
        {
            get { return _CLI_Cliente_Contactos; }
            set { _CLI_Cliente_Contactos.Assign(value); }
        }

        /// <summary>The person as a contact of a client, if it is one.</summary>
        public CLI_Cliente_Contacto CLI_Contacto => CLI_Cliente_Contactos.FirstOrDefault();

        /// <summary>A document as kept: upper case, without blanks, dots or dashes.</summary>
        public static string NormalizarDocumento(string documento)
        {
            return documento == null ? null : new string(documento.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
        }

        /// <summary>Deletes the person with its worker, client, places and contact rows (saved by the caller).</summary>
        public void EliminarDeBD(BDDataContext dc)
        {
            dc.PLA_AsignacionPlazas.DeleteAllOnSubmit(dc.PLA_AsignacionPlazas.Where(a => a.IDCliente == ID));
            dc.CLI_Cliente_Contactos.DeleteAllOnSubmit(dc.CLI_Cliente_Contactos.Where(c => c.IDCliente == ID || c.IDPersona == ID));
            dc.CLI_Clientes.DeleteAllOnSubmit(dc.CLI_Clientes.Where(c => c.IDPersona == ID));
            dc.TRA_Trabajadors.DeleteAllOnSubmit(dc.TRA_Trabajadors.Where(t => t.IDPersona == ID));
            dc.PAC_Personas.DeleteOnSubmit(this);
        }
    }

    public partial class PLA_AsignacionPlaza
    {
        [Column] public string Observaciones { get; set; }
        [Column] public bool Lunes { get; set; }
        [Column] public bool Martes { get; set; }
        [Column] public bool Miercoles { get; set; }
        [Column] public bool Jueves { get; set; }
        [Column] public bool Viernes { get; set; }
        [Column] public bool Sabado { get; set; }
        [Column] public bool Domingo { get; set; }
    }

    public partial class CLI_Cliente_Contacto
    {
        public void EliminarDeBD(BDDataContext dc)
        {
            dc.CLI_Cliente_Contactos.DeleteOnSubmit(this);
            dc.SubmitChanges();
        }
    }

    public partial class SBA_Aviso
    {
        /// <summary>The notice's data: DatosXml.</summary>
        public XElement Datos
        {
            get { return DatosXml; }
            set { DatosXml = value; }
        }
    }

    /// <summary>A kind of identity document.</summary>
    [Table(Name = "dbo.PAC_TipoDocumentos")]
    public partial class PAC_TipoDocumento
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column] public string Texto { get; set; }

        [Column] public bool Modificable { get; set; }

        [Column] public bool Eliminable { get; set; }
    }

    /// <summary>Kinds of parameter of a reason of action (SBA_TipoMotivoAccionParam.IDTipoParametro).</summary>
    public static class SBA_TipoMotivoAccionTipoParam
    {
        public enum EnumTipoSistema
        {
            _ValorLista = -1,
            _Numerico = -2,
            _Texto = -3,
            _Seleccion = -4
        }
    }

    public partial class BDDataContext
    {
        public Table<PAC_TipoDocumento> PAC_TipoDocumentos => GetTable<PAC_TipoDocumento>();

        /// <summary>Time the staff spent in the room during the firing (its presences), as hh:mm:ss.</summary>
        public string SBA_TiempoDePersonalEnHabitacion(int idDisparoAviso)
        {
            DateTime ahora = DateTime.Now;
            double segundos = (from a in SBA_Presencia_Atencions
                               join p in SBA_Presencias on a.IDPresencia equals p.ID
                               where a.IDDisparo == idDisparoAviso
                               select new { p.FechaInicio, Fin = p.FechaFin ?? p.FechaActualizacion }).ToList()
                              .Sum(p => ((p.Fin ?? ahora) - p.FechaInicio).TotalSeconds);
            return TimeSpan.FromSeconds(Math.Round(segundos)).ToString(@"hh\:mm\:ss");
        }
    }

    public partial class SBA_TipoMotivoAccion
    {
        [Column] public string Descripcion { get; set; }

        [Column] public bool? RealizarEnHabitacion { get; set; }
    }
}
