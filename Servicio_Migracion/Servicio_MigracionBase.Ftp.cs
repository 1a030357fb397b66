using System.Net;
using System.Net.FtpClient;

namespace Servicio_Migracion
{
    /// <summary>Migrations from a fixed-width text file on an FTP server.</summary>
    public abstract partial class Servicio_MigracionBase
    {
        protected FtpClient ftpClient;

        /// <summary>
        /// Connects ftpClient to the FTP server of the configuration: ServidorFTP, UsuarioFTP and PasswordFTP, which
        /// each FTP migration's configuration declares.
        /// </summary>
        protected void ConectaFtp()
        {
            dynamic configuracion = GetConfiguracion();
            ftpClient = new FtpClient { Host = configuracion.ServidorFTP, Credentials = new NetworkCredential((string)configuracion.UsuarioFTP, (string)configuracion.PasswordFTP) };
            ftpClient.Connect();
        }

        /// <summary>Migrates the file that the configuration picks from the FTP server's listing (table "FTP").</summary>
        protected void RealizarMigracionFtp(string origen)
        {
            RealizarMigracion(origen, () =>
            {
                ConectaFtp();
                using (ftpClient)
                    migrador.LeeArchivoFtp(ftpClient, GetConfiguracion().NombreArchivoFTP(ftpClient.GetListing()), GetConfiguracion().CamposFtp);
            });
        }
    }
}
