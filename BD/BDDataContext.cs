using System;
using System.Configuration;
using System.Data.Linq;
using System.IO;
using SqlServer;

namespace BD
{
    /// <summary>
    /// The product's database. The file is the one that the program's setting "BaseDatos" names (PAServidor.db beside
    /// the program by default); it is made from BD.sql when it is missing.
    /// </summary>
    public partial class BDDataContext : DataContext
    {
        private readonly ConexionSqlServer _Conexion;

        public BDDataContext()
            : this(new ConexionSqlServer(FicheroBD(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BD.sql")))
        {
        }

        private BDDataContext(ConexionSqlServer conexion)
            : base(conexion)
        {
            _Conexion = conexion;
        }

        internal static string FicheroBD()
        {
            string fichero = ConfigurationManager.AppSettings["BaseDatos"];
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(fichero) ? "PAServidor.db" : fichero);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                _Conexion.Dispose();
        }
    }
}
