using System;
using System.Data;
using System.Data.SqlTypes;
using Servicio_Migracion;
using PAComun.Clases.ServicioMigracion;
using PGNucleo;
using Servicio_MigracionBRIDANIA.Properties;
using System.Data.SqlClient;
using System.Data.OleDb;
using PAComun.Clases;


namespace Servicio_MigracionBRIDANIA
{
    public class Servicio_MigracionBRIDANIA : Servicio_MigracionBase
    {
        // paso 1 definir el nombre del migrador
        public override string MIGRADOR { get { return "_BRIDANIA"; } }

        // paso 2 por defecto casteamos la clase de configuración a la propia, no debe alterarse, salvo casos muy especiales de algún proveedor
        private ConfiguracionServicioMigracionBRIDANIA MiConfiguracion { get => Configuracion as ConfiguracionServicioMigracionBRIDANIA; }
        protected override ConfiguracionServicioMigracionBase GetConfiguracion() => MiConfiguracion;



        // paso 3 definir el id de servicio que tendrá, debe ser un valor único de los servicios
        public override int IDServicio { get { return 38; } }

        // paso 4 definir un nombre descriptivo (recomiendo sea el propio del servicio)
        public override string Nombre { get { return global::Servicio_MigracionBRIDANIA.Properties.Resources.ServicioDeMigraciónBRIDANIA; } }

        // paso 5 definir una descripción
        public override string Descripcion { get { return this.Nombre; } }

        // paso 6 definir una imagen (en general usaremos la del nucleo)
        public override System.Drawing.Image Imagen { get { return PAComun.Properties.Resources.Servicio_Migracion; } }

        // paso 7 definir la clase característica de configuración que asociara
        protected override Type ClaseConfiguracion { get { return typeof(ConfiguracionServicioMigracionBRIDANIA); } }

        // paso 8 responder a los comandos que el proveedor disponibilice en este caso BRIDANIA sólo responde a un timer pero podria hacerse a comandos más complejos de inicio
        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is Eventos.PGEvento_Timer10s)
            {
                // The 10-second timer fires often, but a run starts only once the scheduled
                // next-migration time has passed.
                if (DateTime.Now > _FechaSiguienteMigracion)
                    RealizarMigracionSql(MIGRADOR.Substring(1));
            }
            else if (evento is Eventos.PGEvento_LanzarMigracion && IDServicio == (evento as Eventos.PGEvento_LanzarMigracion).IDServicioMigracion && !EstaEjecutandoMigracion)
                RealizarMigracionSql(MIGRADOR.Substring(1));
        }

        protected override void Cleanup()
        {
            // por defecto vacio
        }

        ////
        // paso 10 Definición de la migración ////

        protected override void ProcesaDatos()
        {
            // An empty result set exits before any processing, so an empty read never touches data
            // that was migrated earlier.
            if (migrador.dataset.Tables[0].Rows.Count == 0)
                // por defecto no se creará ningún dato, así evitamos eliminar datos migrados por accidente
                Migrador_EventoLog("AVISO: No hay datos nuevos que migrar");
            else
            {
                string nom_tabla = MiConfiguracion.Tabla;
                // serive para realizar la migración con diferentes datos de tablas
                // ProcesaUsuarios y ProcesaTarjetas son generales y podría utilizarse con cualquier migrador, si bien las funciones que llaman están declaradas en BRIDANIA por si la migración requiere algún dato característico de base de datos
                ProcesaUsuarios(nom_tabla, GetID, DatosUsuario, GetNombre);
                // The RFID is used both as the source id and as the value matched afterwards, so
                // two rows with the same card collapse into one record.
                ProcesaTarjetas(nom_tabla, GetRFID, DatosTarjeta, GetRFID);
                // Profiles are linked only after users exist, since each row is matched to its
                // worker by IdUsuario and name.
                AsociaAccesosATrabajadores(nom_tabla, GetIDPerfilAcceso, GetID, GetNombre, null, null, false);

                //Associem permisos de TargetesFisiques a Lectors VIRDI
                AsociarPermisosTarjetaLectoresVirdiBravero();
            }
        }

        // devuelve el id de confirmación de que se ha importado (o actualizado) un registro
        string GetID(DataRow row) { int x = row.Field<int>("IdUsuario"); return x.ToString(); }
        string GetIDPerfilAcceso(DataRow row) { int x = row.Field<int>("CodPerfil"); return x.ToString(); }
        /// <summary>
        /// Normalises the tag so the same card always yields one key: upper case, trimmed, then
        /// left-padded with '0' to at least 10 characters, e.g. " ab12 " becomes "000000AB12".
        /// Longer values are kept whole, and a null RFID field throws here.
        /// </summary>
        string GetRFID(DataRow row) { return row.Field<string>("RFID").ToUpper().Trim().PadLeft(10, '0'); }
        string GetDocumento(DataRow row) { return row.Field<string>("DNI"); }
        string GetNombre(DataRow row)
        {
            string apellido2 = "";
            // Nombre and Apellido1 are trimmed with no null check, so a DBNull value in either
            // field throws.
            string nombre = row.Field<string>("Nombre").Trim();
            string apellido1 = row.Field<string>("Apellido1").Trim();
            try
            {
                // Apellido2 is read inside a try so a failing read, such as a missing column,
                // leaves the second surname empty instead of aborting the name.
                apellido2 = row.Field<string>("Apellido2").Trim();
            }
            catch
            {

            }
            // Each surname is appended with a single space only when it is non-empty, so "Ana",
            // "", "Ruiz" gives "Ana Ruiz" with no double spaces.
            if (!String.IsNullOrEmpty(apellido1))
                nombre += " " + apellido1;
            if (!String.IsNullOrEmpty(apellido2))
                nombre += " " + apellido2;
            return nombre;
        }
        bool DatosUsuario(DataRow row, bool crea) { return base.DatosUsuario(GetID(row), GetNombre(row), GetDocumento(row), crea); }
        /// <summary>
        /// A profile with no name of its own is labelled "Perfil " plus its code, e.g. code 7
        /// becomes "Perfil 7".
        /// </summary>
        bool DatosAcceso(DataRow row, bool crea) { string id = GetIDPerfilAcceso(row); return base.DatosAcceso(id, "Perfil " + id, crea); }


        /// <summary>
        /// Función que tiene que extraer los id de usuario, la tarjeta y el datoRecurso generado <paramref name="crea"> se utiliza para validar si queremos crear el recurso si no existe en la tabla</paramref>
        /// </summary>
        /// <param name="row">esta forma de trabajar faclita mucho la búsqueda de parámetros en la consulta de datos</param>
        /// <param name="crea">indica si la función tiene que crear el recurso en la base de datos o bien si es simplemente una actualización</param>
        /// <returns></returns>
        bool DatosTarjeta(DataRow row, bool crea)
        {
            // The card row is tied to its owner through IdUsuario, so ProcesaUsuarios has to run
            // before this for the lookup below to find the user.
            string id = GetID(row);
            dbg("# idObj " + id);
            int? idUsuario = Servicio_Migracion.MigradorBase.BuscarIDQualetoDesdeIDOrigen(id, this.MUsuario);
            dbg("#id " + idUsuario);
            string tag = GetRFID(row);
            // A card whose user was not migrated is logged and skipped by returning false, and no
            // resource is created for it.
            if (!idUsuario.HasValue) { Migrador_EventoLog("** Atención: El usuario de la tarjeta " + tag + " no existe en la base de datos **"); return false; }
            dbg("#tag " + tag);
            var tipo = BD.REC_TipoRecurso.EnumTipoSistema.SistemaDeControl_DoorEnvironment_MifareDESFire_ASIC_UHF_GEN_Based; dbg("# DatosRecurso " + tipo + " " + idUsuario + " " + tag + " " + crea);
            return DatosRecurso(
                tipo,
                idUsuario.Value, tag,
                crea);
        }
    }
}
