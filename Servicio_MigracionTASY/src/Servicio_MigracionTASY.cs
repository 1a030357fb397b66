/*
 * Migrates patients, staff, tags, staff groups, admissions and bed places from two TASY source
 * tables through the base migration framework. OnProcesarEvento starts
 * RealizarMigracionSql("TASY") on the 10-second timer once the scheduled time has passed, or on a
 * launch event carrying this service's ID. ProcesaDatos then hands each generic step a configured
 * table name and accessor methods that read one DataRow's columns. Order matters: tags look up the
 * patient ID made by the client step, and groups are created before AsociaGruposATrabajadores
 * links them.
 */
using BD;
using Eventos;
using PAComun.Clases;
using PAComun.Clases.ServicioMigracion;
using PGNucleo;
using Servicio_Migracion;
using System;
using System.Data;
using System.Drawing;
using System.Globalization;

namespace Servicio_MigracionTASY
{
    /// <summary>
    /// Servicio de migración de datos de TASY
    /// </summary>
    public class Servicio_MigracionTASY : Servicio_MigracionBase
    {
        /// <summary>
		/// Extensión de las tablas sql con los datos del migrador.
		/// </summary>
		public override string MIGRADOR { get { return "_HM"; } }

        /// <summary>
        /// Datos guardados en el XML de configuración.
        /// </summary>
        private ConfiguracionServicioMigracionTASY MiConfiguracion
        {
            get
            {
                // The cast uses as, so a configuration of any other type yields null, and each
                // table-name property below then throws a NullReferenceException.
                return Configuracion as ConfiguracionServicioMigracionTASY;
            }
        }

        #region Migrador

        /// <summary>
        /// Servicio de migración TASY
        /// </summary>
        public Servicio_MigracionTASY()
        {
            _Notificador = new NotificadorInterfaz();
            // The window is cast with as to FServicioMigracion, so the notifier receives null when
            // the base window is of a different type.
            _Notificador.Ventana = Ventana as FServicioMigracion;
        }

        /// <summary>
        /// Identificador del servicio
        /// </summary>
        public override int IDServicio
        {
            get { return 29; }
        }

        /// <summary>
        /// Nombre del servicio
        /// </summary>
        public override string Nombre
        {
            get
            {
                return Properties.Resources.ServicioDeMigracionTASY;
            }
        }

        /// <summary>
        /// Descripción del servicio
        /// </summary>
        public override string Descripcion
        {
            get
            {
                return Properties.Resources.MigraDatosDeTASYAQualeto;
            }
        }

        /// <summary>
        ///  Imagen del servicio
        /// </summary>
        public override Image Imagen
        {
            get
            {
                return PAComun.Properties.Resources.Servicio_Migracion;
            }
        }

        /// <summary>
        /// Función para tratar un evento
        /// </summary>
        /// <param name="evento">Evento</param>
        protected override void OnProcesarEvento(PGEvento evento)
        {
            // Checked every 10 seconds; a migration starts only once the current time is past
            // _FechaSiguienteMigracion.
            if (evento is PGEvento_Timer10s)
            {
                if (DateTime.Now > _FechaSiguienteMigracion )
                {
                    RealizarMigracionSql("TASY");
                }
            }
            else if ( evento is LanzarMigracionEventArgs)
            {
                // Unlike the PGEvento_LanzarMigracion branch, this one does not test
                // EstaEjecutandoMigracion before starting.
                if (IDServicio == ((LanzarMigracionEventArgs)evento).IDServicioMigracion)
                {
                    RealizarMigracionSql("TASY");
                }
            }
            else if (evento is PGEvento_LanzarMigracion)
            {
                if (IDServicio == ((PGEvento_LanzarMigracion)evento).IDServicioMigracion && !EstaEjecutandoMigracion)
                {
                    RealizarMigracionSql("TASY");
                }
            }
        }
        #endregion
        #region Configuración
        protected override Type ClaseConfiguracion
        {
            get { return typeof(ConfiguracionServicioMigracionTASY); }
        }
        protected override ConfiguracionServicioMigracionBase GetConfiguracion()
        {
            return MiConfiguracion;
        }

        private string TPaciente
        {
            // Row 0 of the configured table list holds the patient table name at index 0 and the
            // user table name at index 1.
            get { return MiConfiguracion.tablas[0][0]; }
        }

        private string TUsuario
        {
            get { return MiConfiguracion.tablas[0][1]; }
        }

        #endregion
        protected override void ProcesaDatos()
        {
            ProcesaClientes(TPaciente, GetID, DatosCliente, NombreCliente);
            ProcesaUsuarios(TUsuario, GetID, DatosUsuario, NombreUsuario);
            // GetTagID is passed both as the key and as the name, so a tag is identified and
            // labelled by the same number.
            ProcesaTags(TPaciente, GetTagID, DatosTag, GetTagID);
            ProcesaGruposTrabajadores(TUsuario, GetIDGrupo, DatosGrupo, NombreGrupo);
            AsociaGruposATrabajadores(TUsuario, GetIDGrupo, GetID, NombreUsuario);
            ProcesaAltasYBajasClientes(TPaciente, GetID, FechaAltaCliente, FechaBajaCliente, NombreCliente);
            // Each row's plant, room and bed come from the three GetZona accessors below, passed
            // with its admission and discharge dates and its patient ID.
            AsignaPlazas(TPaciente, null, GetPlanta, GetHabitacion, GetCama, FechaAltaCliente, FechaBajaCliente, GetID);
        }

        /// <summary>
        /// Prefers the NR_IDENTIDADE document and falls back to CD_PESSOA_FISICA only when the
        /// document is null or empty; for example, an empty document with code 123 gives 123.
        /// Clients, users and tags all key on this value.
        /// </summary>
        private string GetID(DataRow row)
        {
            string document = GetDocumento(row);
            string cd_pessoa_fisica = row.Field<string>("CD_PESSOA_FISICA");
            if (!string.IsNullOrEmpty(document))
            {
                return document;
            }
            else 
            {
                return cd_pessoa_fisica;
            }
        }
        private string NombreCliente(DataRow row)
        {
            return row.Field<string>("NM_PACIENTE");
        }
        private DateTime FechaNacimiento(DataRow row)
        {
            try
            {
                return row.Field<DateTime>("DT_NASCIMENTO");
            }
            catch
            {
                // Field<DateTime> throws when the column is DBNull, and the bare catch turns that
                // or any other failure into 1 January 1900.
                return DateTime.ParseExact(( "1900-01-01 00:00:00"),"yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }
        private bool DatosCliente(DataRow row , bool crea )
        {
            return DatosCliente(
                NombreCliente(row),
                GetDocumento(row),
                FechaNacimiento( row ),
                crea);
        }
        private string NombreUsuario(DataRow row)
        {
            return row.Field<string>("NM_PESSOA_FISICA");
        }
        private string GetDocumento(DataRow row)
        {
            return row.Field<string>("NR_IDENTIDADE");
        }
        private bool DatosUsuario(DataRow row, bool crea)
        {
            return DatosUsuario(
                GetID(row),
                NombreUsuario(row),
                GetDocumento(row),
                crea);
        }

        private DateTime? FechaAltaCliente(DataRow row)
        {
            // Read as a nullable type, so a DBNull admission date comes back as null instead of
            // throwing.
            return row.Field<DateTime?>("DT_ENTRADA");
        }

        private DateTime? FechaBajaCliente(DataRow row)
        {
            return row.Field<DateTime?>("DT_ALTA");
        }

        private string GetTagID(DataRow row)
        {
            // Read as object so a DBNull tag yields null; a present value must be a decimal, such
            // as 42 giving "42", or the cast throws. A missing tag gives an empty string.
            object TAG_BIOCAM = row.Field<object>("TAG_BIOCAM");
            if (TAG_BIOCAM != null)
            {
                return ((Decimal)TAG_BIOCAM).ToString();
            }
            else
            {
                return "";
            }
            
        }
        private bool DatosTag(DataRow row, bool crea)
        {
            // Finds the patient's migrated ID from the same key GetID gave ProcesaClientes; the
            // result is nullable and may be null when no match exists.
            int? idPaciente = MigradorBase.BuscarIDQualetoDesdeIDOrigen(GetID(row), TPaciente);
            string tagId = GetTagID(row);
            return DatosRecurso(
                 (REC_TipoRecurso.EnumTipoSistema)Servicio_MigracionBase.TipoRecurso.TAG_Medico,
                 idPaciente,
                 tagId,
                 crea);

        }
        private string NombreGrupo(DataRow row)
        {
            return row.Field<string>("DS_CARGO");
        }
        private string GetIDGrupo(DataRow row)
        {
            object CD_CARGO = row.Field<object>("CD_CARGO");
            if (CD_CARGO != null)
            {
                // CD_CARGO 12 gives "12"; rows without a cargo all map to the literal "NULL" group
                // ID, so they share one group key.
                return ((Decimal)CD_CARGO).ToString();
            }
            else
            {
                return "NULL";
            }
        }
        private bool DatosGrupo(DataRow row, bool crea)
        {
            return DatosGrupo(
                GetIDGrupo(row),//Grupo
                NombreGrupo(row),//Nombre grupo
                crea);
        }

        private PLA_Zona GetPlanta(DataRow row)
        {
            string cp_planta = row.Field<string>("DS_SETOR_ATENDIMENTO");
            return GetZona(row, cp_planta, Zona.Planta);
        }
        private PLA_Zona GetHabitacion(DataRow row)
        {
            string cp_habitacion = row.Field<string>("NM_UNIDADE_BASICA");
            return GetZona(row, cp_habitacion, Zona.Habitacion);
        }
        private PLA_Zona GetCama(DataRow row)
        {
            // The bed key joins room and complement with a space: room 101 and complement B give
            // "101 B", while an empty room gives just the complement.
            string cp_habitacion = row.Field<string>("NM_UNIDADE_BASICA");
            if (!string.IsNullOrEmpty(cp_habitacion))
            {
                cp_habitacion += " ";
            }
            cp_habitacion += row.Field<string>("NM_UNIDADE_COMPL");
            return GetZona(row, cp_habitacion, Zona.Cama);
        }
    }
}
