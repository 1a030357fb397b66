using System;
using System.Collections.Generic;
using System.Configuration;
using BD;
using MySql.Data.MySqlClient;

namespace PAComun.TarificacionTelefonica
{
    /// <summary>
    /// The remote tariff server (MySQL): its operators (Operadores), the versions of their tariffs by country
    /// (Versiones, with the international prefix) and the accounts that may download them (Usuarios).
    /// </summary>
    public class ConexionMySql
    {
        /// <summary>One operator's new tariff version.</summary>
        public class OperadorTarifa
        {
            public class VersionTarifa
            {
                public DateTime FechaAplicación { get; set; }
                public float PrecioEstablecimiento { get; set; }
                public float PrecioMinuto { get; set; }
            }

            public int IDRemoto { get; set; }
            public string Nombre { get; set; }
            public VersionTarifa Version { get; set; } = new VersionTarifa();

            /// <summary>The version as rows of this database, with a new operator (replaced by the stored one if any).</summary>
            public TAR_VersionTarifa CrearVersionTarifa(int idVersionRemota)
            {
                return new TAR_VersionTarifa
                {
                    FechaAplicacion = Version.FechaAplicación,
                    TAR_VersionTarifaTiempo = new TAR_VersionTarifaTiempo
                    {
                        IDVersionRemota = idVersionRemota,
                        PrecioEstablecimiento = Version.PrecioEstablecimiento,
                        PrecioMinuto = Version.PrecioMinuto,
                        TAR_Operador = new TAR_Operador { IDOperadorRemoto = IDRemoto, Nombre = Nombre }
                    }
                };
            }
        }

        /// <summary>
        /// The host the server is reached at, whatever host the caller names (its name is a placeholder):
        /// the setting ServidorTarifas ("host" or "host:port"), this machine by default.
        /// </summary>
        public static string Servidor { get; set; } = ConfigurationManager.AppSettings["ServidorTarifas"] ?? "127.0.0.1";

        private MySqlConnection _Conexion;

        public bool Conectar(string servidor, string baseDatos, string usuario, string password)
        {
            try
            {
                string[] direccion = Servidor.Split(':');
                MySqlConnectionStringBuilder cadena = new MySqlConnectionStringBuilder
                {
                    Server = direccion[0], Database = baseDatos, UserID = usuario, Password = password, SslMode = MySqlSslMode.None
                };
                if (direccion.Length > 1)
                    cadena.Port = uint.Parse(direccion[1]);
                _Conexion = new MySqlConnection(cadena.ConnectionString);
                _Conexion.Open();
                return true;
            }
            catch (Exception e)
            {
                PGNucleo.PGLog.LogError("Error conectando al servidor de tarifas", e);
                return false;
            }
        }

        /// <summary>
        /// The versions newer than maxVersion (all when null) of the country of prefijoInternacional, by remote version;
        /// null, with the reason in mensajeError, when the account is refused or the query fails.
        /// </summary>
        public Dictionary<int, OperadorTarifa> DescargarTarifas(int? maxVersion, string prefijoInternacional, string usuario, string password, out string mensajeError)
        {
            mensajeError = null;
            try
            {
                using (MySqlCommand cuenta = new MySqlCommand("SELECT COUNT(*) FROM Usuarios WHERE Usuario = @u AND Password = @p", _Conexion))
                {
                    cuenta.Parameters.AddWithValue("@u", usuario);
                    cuenta.Parameters.AddWithValue("@p", password);
                    if (Convert.ToInt32(cuenta.ExecuteScalar()) == 0)
                    {
                        mensajeError = "El servidor de tarifas no acepta el usuario " + usuario;
                        return null;
                    }
                }
                Dictionary<int, OperadorTarifa> r = new Dictionary<int, OperadorTarifa>();
                using (MySqlCommand versiones = new MySqlCommand("SELECT v.ID, v.FechaAplicacion, v.PrecioEstablecimiento, v.PrecioMinuto, o.ID, o.Nombre " +
                    "FROM Versiones v JOIN Operadores o ON o.ID = v.IDOperador WHERE v.PrefijoInternacional = @prefijo AND v.ID > @max ORDER BY v.ID", _Conexion))
                {
                    versiones.Parameters.AddWithValue("@prefijo", prefijoInternacional);
                    versiones.Parameters.AddWithValue("@max", maxVersion ?? 0);
                    using (MySqlDataReader lector = versiones.ExecuteReader())
                        while (lector.Read())
                            r[lector.GetInt32(0)] = new OperadorTarifa
                            {
                                IDRemoto = lector.GetInt32(4),
                                Nombre = lector.GetString(5),
                                Version = { FechaAplicación = lector.GetDateTime(1), PrecioEstablecimiento = lector.GetFloat(2), PrecioMinuto = lector.GetFloat(3) }
                            };
                }
                return r;
            }
            catch (Exception e)
            {
                mensajeError = e.Message;
                return null;
            }
            finally
            {
                _Conexion.Close();
            }
        }
    }
}
