/*
 * Migrates RH Pro data in two cases: on a timer event once the next scheduled time has passed, or
 * on a launch event carrying this service's ID. Either case runs RealizarMigracionSql, which leads
 * to ProcesaDatos. ProcesaDatos reads three table names from the configuration and gives the
 * inherited processing routines row-reader delegates defined here. These delegates pull users,
 * cards and clients out of DataRow columns and turn them into IDs, names, dates, tag codes and
 * zones. Workers are processed before their cards, groups and access profiles, and clients before
 * their places are assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PGNucleo;
using PAComun;
using System.Windows.Forms;
using Servicio_Migracion;
using System.Drawing;
using PAComun.Clases.ServicioMigracion;
using BD;
using System.Data;

namespace Servicio_MigracionRHPro
{
    public class Servicio_MigracionRHPro : Servicio_MigracionBase
    {
        #region FABRICANTE
        /// <summary>
        /// Two hex characters that GetTagID puts in front of a tag code when the padded code begins
        /// with four zeros.
        /// </summary>
        private const string FABRICANTE = "6F";
        #endregion

        public override string MIGRADOR { get { return "_RH"; } }

        /// <summary>
        /// Typed view of the inherited Configuracion. The as-cast yields null when the stored
        /// configuration is of another type, and ProcesaDatos then fails on its first table lookup.
        /// </summary>
        PAComun.Clases.ServicioMigracion.ConfiguracionServicioMigracionRHPro MiConfiguracion
        {
            get
            {
                return Configuracion as PAComun.Clases.ServicioMigracion.ConfiguracionServicioMigracionRHPro;
            }
        }

        public Servicio_MigracionRHPro()
        {
            _Notificador = new NotificadorInterfaz();
            _Notificador.Ventana = Ventana as FServicioMigracion;
        }

        #region Servicio
        /// <summary>
        /// Compared with IDServicioMigracion of a launch event in OnProcesarEvento, so only
        /// launches that carry 30 start this migrator.
        /// </summary>
        public override int IDServicio
        {
            get { return 30; }
        }

        public override string Nombre
        {
            get { return Servicio_MigracionRSPro.Properties.Resources.ServicioDeMigracionRHPro; }
        }

        public override string Descripcion
        {
            get { return Servicio_MigracionRSPro.Properties.Resources.MigraDatosDeRHProAQualeto; }
        }

        public override System.Drawing.Image Imagen
        {
            get { return PAComun.Properties.Resources.Servicio_Migracion; }
        }

        /// <summary>
        /// Timer events start a migration by time alone, once DateTime.Now is past
        /// _FechaSiguienteMigracion. A launch event is acted on only when no migration is running
        /// and its service ID equals IDServicio.
        /// </summary>
        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is Eventos.PGEvento_Timer10s)
            {
                if (DateTime.Now > _FechaSiguienteMigracion)
                {
                    RealizarMigracionSql("RH Pro");
                }
            }
            else if (evento is Eventos.PGEvento_LanzarMigracion && !EstaEjecutandoMigracion)
            {
                if (IDServicio == (evento as Eventos.PGEvento_LanzarMigracion).IDServicioMigracion)
                {
                    RealizarMigracionSql("RH Pro");
                }
            }
        }

        protected override Type ClaseConfiguracion
        {
            get { return typeof(PAComun.Clases.ServicioMigracion.ConfiguracionServicioMigracionRHPro); }
        }

        protected override PAComun.Clases.ServicioMigracion.ConfiguracionServicioMigracionBase GetConfiguracion()
        {
            return MiConfiguracion;
        }
        #endregion

        /// <summary>
        /// Each configured table entry is read at index [0]: tablas[0] names the users source,
        /// tablas[1] the clients source and tablas[2] the cards source. The order matters. Cards,
        /// groups, access profiles and discharges look up workers that ProcesaUsuariosSinBorrar has
        /// just created or updated. AsignaPlazasYaExistentes places clients that ProcesaClientes
        /// has loaded.
        /// </summary>
        protected override void ProcesaDatos()
        {
            string MUsuario = MiConfiguracion.tablas[0][0];
            string Mcliente = MiConfiguracion.tablas[1][0];
            string MTarjeta = MiConfiguracion.tablas[2][0];
            ProcesaUsuariosSinBorrar(MUsuario, GetID, DatosUsuario, NombreCompleto, FechaBaja);
            ProcesaTarjetas(MTarjeta, GetTagID, DatosTarjeta, GetTagID);
            AsociaGruposATrabajadoresDesdeTabla(MUsuario, GetIDGrupoUsuario, GetID, NombreCompleto, FechaBaja);
            AsociaAccesosATrabajadoresDesdeTabla(MUsuario, GetIDPerfilAcceso, GetID, NombreCompleto, FechaAlta,
                                              FechaBaja);
            ProcesaBajasUsuarios(MUsuario, GetID, FechaBaja, NombreCompleto);

            #region Clientes
            ProcesaClientes(Mcliente, GetIDCliente, DatosCliente, NombreCompletoCliente);
            AsignaPlazasYaExistentes(Mcliente, GetEdificio, GetPlanta, GetHabitacion, GetCama, null, null, GetDocumentoCliente);
            #endregion
        }
        /// <summary>
        /// Reads IDOrigen as a non-nullable Int32, so a row with a null IDOrigen throws here.
        /// </summary>
        private string GetID(DataRow row)
        {
            return row.Field<Int32>("IDOrigen").ToString();
        }

        private string GetDocumento(DataRow row)
        {
            return row.Field<string>("Pasaporte");
        }


        private string Nombre1(DataRow row)
        {
            return row.Field<string>("Nombre1");
        }

        private string Nombre2(DataRow row)
        {
            return row.Field<string>("Nombre2");
        }

        private string Apellido(DataRow row)
        {
            return row.Field<string>("Apellido1"); 
        } 
        private string Apellido2(DataRow row)
        {
            return row.Field<string>("Apellido2");
        }

        /// <summary>
        /// Joins Nombre1 and Nombre2 with a space, skipping Nombre2 when it is null or empty.
        /// </summary>
        private string NombrePila(DataRow row)
        {
            string nombrepila = Nombre1(row);
            string nombre2 = Nombre2(row);
            if (!string.IsNullOrEmpty(nombre2))
                nombrepila += " " + nombre2;
            return nombrepila;
        }
        /// <summary>
        /// Builds the given names, then Apellido1, then Apellido2 if present. For example, Nombre1
        /// "A", Nombre2 "B", Apellido1 "C" and an empty Apellido2 give "A B C". Apellido1 always
        /// gets a leading space, even when it is null.
        /// </summary>
        private string NombreCompleto(DataRow row)
        {
            string nombrecompleto = NombrePila(row) + " " + Apellido(row);
            string apellido2 = Apellido2(row);
            if (!String.IsNullOrEmpty(apellido2))
                nombrecompleto += " " + apellido2;
            return nombrecompleto;
        }

        private bool DatosUsuario(DataRow row, bool crea)
        {
            return DatosUsuario(
                GetID(row),
                NombrePila(row), Apellido(row), Apellido2(row), GetDocumento(row), crea);
        }
        /// <summary>
        /// Parses FechaInicio as day/month/four-digit year with the invariant culture. Null, empty
        /// and the exact text NULL give null. Trimming happens only after that check, so an
        /// all-blank value reaches ParseExact, fails, is logged and also gives null.
        /// </summary>
        private DateTime? FechaAlta(DataRow row)
        {
            string fecha = row.Field<string>("FechaInicio");
            if (string.IsNullOrEmpty(fecha) || fecha == "NULL")
                return null;
            try
            {
                fecha = fecha.Trim();
                return DateTime.ParseExact(fecha, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                PGNucleo.PGLog.LogInfo(string.Format("Error convirtiendo la cadena {0} en fecha de inicio", fecha));
                return null;
            }
        }

        /// <summary>
        /// Applies the same parsing rules as FechaAlta to FechaFin. A null result means no end date
        /// for the user, group, access and discharge steps that receive it.
        /// </summary>
        private DateTime? FechaBaja(DataRow row)
        {
            string fecha = row.Field<string>("FechaFin");
            if (string.IsNullOrEmpty(fecha)|| fecha == "NULL")
                return null;
            try
            {
                fecha = fecha.Trim();
                return DateTime.ParseExact(fecha, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                PGNucleo.PGLog.LogInfo(string.Format("Error convirtiendo la cadena {0} en fecha de baja", fecha));
                return null;
            }
        }

        /// <summary>
        /// Converts the decimal IDTag to uppercase hexadecimal and left-pads it to 10 characters.
        /// When the result starts with four zeros, its first two characters are replaced by
        /// FABRICANTE. Example: "4660" becomes "1234", then "0000001234", then "6F00001234". A
        /// value that does not parse as a long gives null.
        /// </summary>
        private string GetTagID(DataRow row)
        {
            string hextag = row.Field<string>("IDTag");
            if (hextag == null || String.IsNullOrEmpty(hextag))
                return null;
            try
            {
                hextag = long.Parse(hextag).ToString("X");
            }
            catch
            {
                return null;
            }

            hextag = hextag.PadLeft(10, '0');
            if (hextag.StartsWith("0000"))
            {
                hextag = FABRICANTE + hextag.Substring(2);
            }
            return hextag;
        }
        private string GetTagUsuario(DataRow row)
        {
            return row.Field<string>("IDOrigen");
        }

        /// <summary>
        /// Finds the card's owner from IDOrigen through BuscarIDQualetoDesdeIDOrigen. When no
        /// worker is found, it logs the tag and returns false without touching the resource.
        /// Otherwise it saves the GetTagID code as a Wiegand resource for that worker.
        /// </summary>
        private bool DatosTarjeta(DataRow row, bool crea)
        {
            string idobj = GetTagUsuario(row);
            dbg("# idObj " + idobj);
            int? id = MigradorBase.BuscarIDQualetoDesdeIDOrigen(idobj, MUsuario);
            dbg("#id " + id);
            if (id == null)
            {
                dbg("** Atención: El usuario de la tarjeta " + row.Field<string>("IDTag") + " no existe en la base de datos **");
                return false;
            }
            string NumTag = GetTagID(row);
            dbg("#tag " +NumTag);
            var tiposistema = BD.REC_TipoRecurso.EnumTipoSistema.Wiegand;
            dbg("# DatosRecurso " + tiposistema + " " + id + " " + NumTag + " " + crea);
            return DatosRecurso(tiposistema, id, NumTag, crea);          
        }
        /// <summary>
        /// Maps CodigoGrupo to IDPerfilUsuario through the first matching RHPRO_Relaciones row. An
        /// unknown code is logged and yields null.
        /// </summary>
        private string GetIDGrupoUsuario(DataRow row)
        {
            int? cgrupo = row.Field<int?>("CodigoGrupo");
            var rel = this._DC.RHPRO_Relaciones.FirstOrDefault(x => x.CodigoGrupo == cgrupo);
            if (rel == null)
            {
                Migrador_EventoLog("** Atención: El CodigoGrupo " + cgrupo + " no existe en la base de datos **");
                return null;
            }
            return rel.IDPerfilUsuario.ToString();
        }

        /// <summary>
        /// Uses the same relation lookup but returns IDPerfilAcceso. A null or zero profile counts
        /// as no access profile and returns null.
        /// </summary>
        private string GetIDPerfilAcceso(DataRow row)
        {
            int? cgrupo = row.Field<int?>("CodigoGrupo");
            var rel = this._DC.RHPRO_Relaciones.FirstOrDefault(x => x.CodigoGrupo == cgrupo);
            if (rel == null)
            {
                Migrador_EventoLog("** Atención: El CodigoGrupo " + cgrupo + " no existe en la base de datos **");
                return null;
            }
            int idper = rel.IDPerfilAcceso.GetValueOrDefault(0);
            if (idper == 0)
                return null;
            return idper.ToString();
        }

        /// <summary>
        /// Adapts a client row to the inherited DatosCliente overload, using numorden as the ID and
        /// numdoc as the document.
        /// </summary>
        private bool DatosCliente(DataRow row, bool crea)
        {
            dbg("# DatosCliente");
            return DatosCliente(GetIDCliente(row),
                                Nombre1Cliente(row), ApellidoCliente(row), Apellido2Cliente(row),
                                GetDocumentoCliente(row), FechaNacimiento(row), crea);
        }

        private string Nombre1Cliente(DataRow row)
        {
            return row.Field<string>("nombre1");
        }

        private string Nombre2Cliente(DataRow row)
        {
            return row.Field<string>("nombre2");
        }

        private string ApellidoCliente(DataRow row)
        {
            dbg("# apellido1");
            return row.Field<string>("apellido1");
        } 
        private string Apellido2Cliente(DataRow row)
        {
            dbg("# apellido2");
            return row.Field<string>("apellido2");
        }

        private string NombrePilaCliente(DataRow row)
        {
            dbg("# NombrePilaCliente");
            string nombrepila = Nombre1Cliente(row);
            string nombre2 = Nombre2Cliente(row);
            if (!string.IsNullOrEmpty(nombre2))
                nombrepila += " " + nombre2;
            return nombrepila;
        }
        /// <summary>
        /// Uses nombre1, apellido1 and, if present, apellido2. nombre2 is left out of this name.
        /// </summary>
        private string NombreCompletoCliente(DataRow row)
        {
            string nombrecompleto = Nombre1Cliente(row) + " " + ApellidoCliente(row);
            string apellido2 = Apellido2Cliente(row);
            if (!String.IsNullOrEmpty(apellido2))
                nombrecompleto += " " + apellido2;
            return nombrecompleto;
        }
        private string GetDocumentoCliente(DataRow row)
        {
            return row.Field<string>("numdoc");
        }

        /// <summary>
        /// Reads numorden as a nullable int, so a missing value gives null instead of throwing.
        /// </summary>
        private string GetIDCliente(DataRow row)
        {
            dbg("# numorden");
            int? numOrden= row.Field<int?>("numorden");
            if (numOrden != null)
                return numOrden.ToString();
            return null;
        }
        private DateTime? FechaNacimiento(DataRow row)
        {
            dbg("Fechanac");
            return row.Field<DateTime?>("fechanac");
        }

        /// <summary>
        /// GetEdificio, GetPlanta, GetHabitacion and GetCama each read one column and pass its
        /// text, with the matching Zona level, to the inherited GetZona.
        /// </summary>
        private BD.PLA_Zona GetEdificio(DataRow row)
        {
            string edificio = row.Field<string>("edificio");
            return GetZona(row, edificio, Zona.Edificio);
        }
        private BD.PLA_Zona GetPlanta(DataRow row)
        {
            string planta = row.Field<string>("planta");
            return GetZona(row, planta, Zona.Planta);
        }

        private BD.PLA_Zona GetHabitacion(DataRow row)
        {
            string sala = row.Field<string>("sala");
            return GetZona(row, sala, Zona.Habitacion);
        }

        /// <summary>
        /// A bed code that contains hyphens loses all of them and gets a "Cama " prefix, so "12-A"
        /// becomes "Cama 12A". Codes without a hyphen, and null, pass through unchanged.
        /// </summary>
        private BD.PLA_Zona GetCama(DataRow row)
        {
            string codigocama = row.Field<string>("codigocama");
            if (codigocama != null && codigocama.Contains('-'))
                codigocama = "Cama " + codigocama.Replace("-","");
            return GetZona(row, codigocama, Zona.Cama);
        }
    }

}
