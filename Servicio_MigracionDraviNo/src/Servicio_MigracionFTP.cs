/*
 * Migrates operator, card and access-profile data taken from text files on an FTP server into the
 * local database, and uploads a company list back to that server. The nested configuration class
 * chooses the newest file whose name starts with "acceso" and ends with "txt", and lists the
 * migrated fields with a length for each. Timer and launch events start RealizarMigracionFtp.
 * Cleanup renames the matching files to .old and writes empresas.txt built from CTT_Empresas.
 * ProcesaDatos passes the rows of the first dataset table through the user, card and access steps,
 * using the row accessors defined here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using BD;
using PAComun.Clases.ServicioMigracion;
using PGNucleo;
using static PGNucleo.GestorClase;
using Servicio_Migracion;
using Servicio_MigracionDraviNo.Properties;
using System.Net.FtpClient;

namespace Servicio_MigracionDraviNo
{
    public class Servicio_MigracionFTP : Servicio_MigracionBase
    {
        #region overrides

        public override string MIGRADOR { get => "_AS4"; }

        public  class ConfiguracionServicioMigracionAS400 : ConfiguracionServicioMigracionBase
        {
            #region overrides

            public override string[][] tablas => new string[][]{ };

            /// <summary>
            /// Returns the name of the first entry after ListaFtp's descending sort, which is the
            /// matching file with the greatest name. For example, given acceso_01.txt and
            /// acceso_02.txt it returns acceso_02.txt. Null means no file matched.
            /// </summary>
            public override string NombreArchivoFTP(FtpListItem[] lista)
            {
                var archivosAcceso = ListaFtp(lista);
                if (archivosAcceso.Length == 0) return null;
                else return archivosAcceso[0].Name;
            }

            public FtpListItem[] ListaFtp(FtpListItem[] lista)
            {
                // Matching is case-insensitive through ToLower. The suffix check is "txt" without
                // a dot, so a name such as accesotxt also matches. The descending order by name
                // puts the greatest name first, which NombreArchivoFTP depends on.
                return (from x in lista where x.Name.ToLower().StartsWith("acceso") && x.Name.ToLower().EndsWith("txt") orderby x.Name descending select x).ToArray() ;
            }

            /// <summary>
            /// Lista de campos que se migran
            /// </summary>
            public override KeyValuePair<string, int>[] CamposFtp => new KeyValuePair<string, int>[]
            {
                new KeyValuePair<string, int>("RFID", 10),
                new KeyValuePair<string, int>("numOper", 5),
                new KeyValuePair<string, int>("nombreOper", 40),
                new KeyValuePair<string, int>("nombrePerfil", 35),
                new KeyValuePair<string, int>("numPerfil", 3)
            };
            #endregion

            #region Servidor FTP
            [Category("4Seccion_BaseDatos")]
            [Obligatorio(true)]
            public virtual string ServidorFTP { get; set; }
            [Category("4Seccion_BaseDatos")]
            [Obligatorio(true)]
            public virtual string UsuarioFTP { get; set; }
            /// <summary>
            /// Unlike ServidorFTP and UsuarioFTP, the password carries no Obligatorio attribute.
            /// </summary>
            [Category("4Seccion_BaseDatos")]
            public virtual string PasswordFTP { get; set; }
            #endregion
        }

        /// <summary>
        /// The as cast yields null when Configuracion holds an object of another type.
        /// </summary>
        private ConfiguracionServicioMigracionAS400 MiConfiguracion => Configuracion as ConfiguracionServicioMigracionAS400;

        protected override ConfiguracionServicioMigracionBase GetConfiguracion()
        {
            return MiConfiguracion;
        }

        public override int IDServicio => 36;

        public override string Nombre => Resources.ServicioDeMigraciónDeAS400;

        public override string Descripcion => Resources.ServicioDeMigraciónDeAS400;

        public override Image Imagen => PAComun.Properties.Resources.Servicio_Migracion;

        protected override Type ClaseConfiguracion => typeof(ConfiguracionServicioMigracionAS400);

        #region LoopEventos

        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is Eventos.PGEvento_Timer10s)
            {
                // The due time is checked on every 10-second timer event, so a due migration
                // starts within about ten seconds of _FechaSiguienteMigracion.
                if (DateTime.Now > _FechaSiguienteMigracion)
                    RealizarMigracionFtp("AS400");
            }
            else if (evento is Eventos.PGEvento_LanzarMigracion)
            {
                // A manual launch is acted on only when no migration is running and the event
                // names this service's ID, 36.
                if (!EstaEjecutandoMigracion && IDServicio == ((Eventos.PGEvento_LanzarMigracion)evento).IDServicioMigracion)
                {
                    RealizarMigracionFtp("AS400");
                }
            }
        }
        #endregion LoopEventos

        protected override void Cleanup()
        {
            try
            {
                this.ConectaFtp();
                // Lists the server directory and keeps only the entries that ListaFtp accepts.
                var lista = MiConfiguracion.ListaFtp(this.ftpClient.GetListing());

                foreach (var item in lista)
                {
                    if (item.Name.ToLower().EndsWith(".txt") && item.Name.ToLower().StartsWith("acceso"))
                    {
                        // Drops the last four characters and appends .old, so acceso_02.txt
                        // becomes acceso_02.old. The renamed file no longer matches ListaFtp and
                        // is not picked up again.
                        string nuevoNombreArchivo = item.Name.Substring(0,item.Name.Length - 4) + ".old";
                        this.ftpClient.Rename(item.Name, nuevoNombreArchivo);
                    }
                    else if(item.Name.ToLower() == "empresas.txt")
                    {
                        this.ftpClient.DeleteFile(item.Name); // Borramos el fichero de empresas anterior
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure while renaming is only logged, and the company upload below still
                // runs.
                Migrador_EventoLog("Error renombrando archivos FTP");
                Migrador_EventoLog(ex.Message);
            }

            try
            {
                SubeListaEmpresas(ftpClient);
            }
            catch (Exception ex)
            {
                Migrador_EventoLog("Error creando lista de empresas");
                Migrador_EventoLog(ex.Message);
            }
            finally
            {
                // The client is disposed whether or not the upload succeeded.
                this.ftpClient.Dispose();
            }
        }

        /// <summary>
        /// Encodes the company text as UTF-8 and copies it to empresas.txt through the stream from
        /// OpenWrite, in chunks of up to 8192 bytes. The using blocks close the remote stream and
        /// the memory stream when the copy ends.
        /// </summary>
        private void SubeListaEmpresas(FtpClient ftpClient)
        {
            string lista = CreaListaEmpresas();
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(lista)))
            {
                using (Stream stream = ftpClient.OpenWrite("empresas.txt"))
                {
                    const int bufferSize = 8192;
                    int bytesRead;
                    byte[] buffer = new byte[bufferSize];
                    while ((bytesRead = ms.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }

        private string CreaListaEmpresas()
        {
            // Builds one line per company: ID, "; ", name, "; ", each company type followed by "|
            // ", then "; ", the worker's full name and "\n". For example, company 7 named Norte
            // with types A and B and no worker gives "7; Norte; A| B| ; \n".
            string sep = "| ";
            string sepCampos = "; ";
            using (var dbQualeto = new BDDataContext())
            {
                var lista = dbQualeto.CTT_Empresas;
                var stringBuilder = new StringBuilder();
                foreach (var emp in lista)
                {
                    //Campos: ID; Nombre
                    stringBuilder.Append(emp.ID).Append(sepCampos).Append(emp.Nombre).Append(sepCampos);

                    // Campos: Tipos de empresa;
                    foreach (CTT_Empresa_Tipo tipo in emp.CTT_Empresa_Tipos)
                    {
                        stringBuilder.Append(tipo.CTT_TipoEmpresa.Nombre).Append(sep);
                    }
                    // Campos: Trabajador
                    string resTrabajador = emp.TRA_Trabajador != null ? emp.TRA_Trabajador.NombreCompleto : "";
                    stringBuilder.Append(sepCampos).Append(resTrabajador).Append("\n");
                }
                return stringBuilder.ToString();
            }
        }

        protected override void ProcesaDatos()
        {
            // Me la salto bastante porque no comprueba nada salvo ver si hay datos del FTP

            var tabla = this.migrador.dataset.Tables[0];

            // Only the first table of the dataset is read. With no rows, the notice is logged and
            // nothing is migrated.
            if (tabla.Rows.Count == 0)
            {
                Migrador_EventoLog(Resources.AVISONoHayDatosNuevosAMigrar);
                return;
            }

            string fuenteDatos = "FTP";

            // Users are processed before cards and access assignments. DatosTarjeta looks the user
            // up by origin ID and rejects the card when that user is missing, so this order
            // matters.
            ProcesaUsuarios(fuenteDatos, GetID, DatosUsuario, GetNombre);
            ProcesaTarjetas(fuenteDatos, GetRFID, DatosTarjeta, GetRFID);
            AsociaAccesosATrabajadores(fuenteDatos, GetIDPerfilAcceso, GetID, GetNombre, null, null, false);

            ProcesaUsuarios(fuenteDatos, GetID, DatosUsuario, GetNombre);
            ProcesaTarjetas(fuenteDatos, GetRFID, DatosTarjeta, GetRFID);
            AsociaAccesosATrabajadores(fuenteDatos, GetIDPerfilAcceso, GetID, GetNombre, null, null, false);
        }

        private string GetID(DataRow row)
        {
            return row.Field<string>("numOper");
        }
        private string GetIDPerfilAcceso(DataRow row)
        {
            return row.Field<string>("numPerfil");
        }
        private string GetRFID(DataRow row)
        {
            // Upper-cases the tag, trims it and left-pads it with zeros to ten characters, so "
            // ab12 " becomes "000000AB12". Values longer than ten characters are kept whole. A
            // null RFID field throws here.
            return row.Field<string>("RFID").ToUpper().Trim().PadLeft(10, '0');
        }
        private string GetNombre(DataRow row)
        {
            return row.Field<string>("nombreOper");
        }
        private string GetNombrePerfil(DataRow row)
        {
            return row.Field<string>("nombrePerfil");
        }

        private DateTime? GetFecha(DataRow row)
        {
            return null; // No hay
        }

        private bool DatosUsuario(DataRow row, bool crea)
        {
            // The operator number is passed as both the first and the third argument, and the
            // operator name as the second.
            return DatosUsuario(GetID(row), GetNombre(row), GetID(row), crea);
        }

        private bool DatosAcceso(DataRow row, bool crea)
        {
            return DatosAcceso(GetIDPerfilAcceso(row), GetNombrePerfil(row), crea);
        }

        /// <summary>
        /// Maps the row's operator number to the local user ID through MUsuario. When no ID is
        /// found, the card is logged and skipped by returning false. Otherwise the normalized tag
        /// and the user ID go to DatosRecurso with the RecursoQualeto system type.
        /// </summary>
        private bool DatosTarjeta(DataRow row, bool crea)
        {

            var IDObj = GetID(row);
            dbg("# idObj " + IDObj);
            var id = MigradorBase.BuscarIDQualetoDesdeIDOrigen(IDObj, MUsuario);

            dbg("#id "+ id);
            string tag = GetRFID(row);
            if (!id.HasValue)
            {
                Migrador_EventoLog("** Atención: El usuario de la tarjeta " + tag + " no existe en la base de datos **");
                return false;
            }
            dbg("#tag " + tag);
            REC_TipoRecurso.EnumTipoSistema tSistema = REC_TipoRecurso.EnumTipoSistema.RecursoQualeto;
            dbg("# DatosRecurso " + tSistema + " " + id + " " + tag + " " + crea);
            return DatosRecurso(tSistema, (int)id, tag, crea);
        }
        #endregion overrides
    }
}
