using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.FtpClient;
using System.Text;
using BD;
using PAComun.Clases.ServicioMigracion;

namespace Servicio_Migracion
{
    /// <summary>
    /// The data of one run of a migration service on Servicio_MigracionBase: dataset holds one table per source table
    /// read (named as it), and MIG_Migracion tells which object here each source object became.
    /// </summary>
    public class MigradorBase
    {
        public DataSet dataset = new DataSet();

        /// <summary>ID here of the object idOrigen of the source table tabla, as MIG_Migracion holds it; null when not migrated.</summary>
        public static int? BuscarIDQualetoDesdeIDOrigen(string idOrigen, string tabla)
        {
            using (BDDataContext dc = new BDDataContext())
                return BuscarIDQualetoDesdeIDOrigen(dc, idOrigen, tabla);
        }

        public static int? BuscarIDQualetoDesdeIDOrigen(BDDataContext dc, string idOrigen, string tabla)
        {
            return dc.MIG_Migracions.Where(m => m.Tabla == tabla && m.Objeto == idOrigen).Select(m => (int?)m.IDQualeto).FirstOrDefault();
        }

        /// <summary>Reads every table that the configuration names from its source database into dataset.</summary>
        public void LeeTablasSql(ConfiguracionServicioMigracionBase configuracion)
        {
            using (DbConnection conexion = ConexionOrigen(configuracion))
            {
                conexion.Open();
                foreach (string tabla in (configuracion.tablas ?? new string[0][]).SelectMany(t => t).Distinct())
                {
                    using (DbCommand comando = conexion.CreateCommand())
                    {
                        comando.CommandText = conexion is MySql.Data.MySqlClient.MySqlConnection ? "SELECT * FROM `" + tabla + "`" : "SELECT * FROM [" + tabla + "]";
                        DataTable datos = new DataTable(tabla);
                        using (DbDataReader lector = comando.ExecuteReader())
                            datos.Load(lector);
                        dataset.Tables.Add(datos);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the FTP file nombre (none when null) into the table "FTP": one row per line, cut into the fields campos
        /// by their widths, each trimmed.
        /// </summary>
        public void LeeArchivoFtp(FtpClient ftp, string nombre, KeyValuePair<string, int>[] campos)
        {
            DataTable datos = new DataTable("FTP");
            foreach (KeyValuePair<string, int> campo in campos)
                datos.Columns.Add(campo.Key, typeof(string));
            if (nombre != null)
            {
                using (StreamReader lector = new StreamReader(ftp.OpenRead(nombre), Encoding.UTF8))
                {
                    for (string linea = lector.ReadLine(); linea != null; linea = lector.ReadLine())
                    {
                        if (linea.Trim().Length == 0)
                            continue;
                        DataRow fila = datos.NewRow();
                        int inicio = 0;
                        foreach (KeyValuePair<string, int> campo in campos)
                        {
                            fila[campo.Key] = inicio < linea.Length ? linea.Substring(inicio, Math.Min(campo.Value, linea.Length - inicio)).Trim() : "";
                            inicio += campo.Value;
                        }
                        datos.Rows.Add(fila);
                    }
                }
            }
            dataset.Tables.Add(datos);
        }

        /// <summary>
        /// The source database: with Servidor ("host[:port]") a MySQL server's database BaseDatos, as Usuario/Password
        /// (RH Pro). Else SQL Server, which can't run here: its stand-in (stubs/SqlServer) opens the database file that
        /// BaseDatos names (beside the program when relative); a missing file is an error.
        /// </summary>
        private static DbConnection ConexionOrigen(ConfiguracionServicioMigracionBase configuracion)
        {
            if (!string.IsNullOrEmpty(configuracion.Servidor))
            {
                string[] servidor = configuracion.Servidor.Split(':');
                return new MySql.Data.MySqlClient.MySqlConnection(new MySql.Data.MySqlClient.MySqlConnectionStringBuilder
                {
                    Server = servidor[0], Port = servidor.Length > 1 ? uint.Parse(servidor[1]) : 3306, Database = configuracion.BaseDatos,
                    UserID = configuracion.Usuario, Password = configuracion.Password
                }.ConnectionString);
            }
            string fichero = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configuracion.BaseDatos ?? "");
            if (!File.Exists(fichero))
                throw new FileNotFoundException("No existe la base de datos de origen", fichero);
            return new SqlServer.ConexionSqlServer(fichero, null);
        }
    }
}
