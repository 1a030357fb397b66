/*
 * Provides the hub's own MySQL database for the Matrix tests. The base ServidorMariaDB receives
 * port 3306, the name pas031 and the schema script, and this class adds a connection string and
 * two query helpers. Sql opens a fresh connection per call and returns ExecuteScalar's first cell,
 * so tests can both seed rows and read single values. Contar builds a COUNT(*) query over a table
 * and a condition. A derived class can point the same helpers at another device's database by
 * passing its own script and connection string.
 */
using System;
using MySql.Data.MySqlClient;

namespace PAServidor.Tests.Part031
{
    /// <summary>
    /// The hubs' own MySQL database (NexControl), played by Debian's MariaDB started on 127.0.0.1:3306 in a fresh data folder.
    /// </summary>
    public class BaseDatosHub : ServidorMariaDB
    {
        /// <summary>
        /// Creates the database, the service's account and its grant, then the tables with only the
        /// columns the service touches, and one _Configuracion row for parameter 5000.
        /// _EstadoDispositivo and _Permiso have a single id column, so INSERT INTO _Permiso VALUES
        /// (1) fits them. The _PasoTarjeta and _HistoricoLocalizacion keys are AUTO_INCREMENT, so
        /// tests insert rows without giving an id.
        /// </summary>
        private const string Esquema = @"-- The hub's own database (NexControl) as the service reads and writes it; account 'usuario' takes either password.
CREATE DATABASE NexControl;
CREATE USER 'usuario'@'%' IDENTIFIED VIA mysql_native_password USING PASSWORD('<PASSWORD>') OR mysql_native_password USING PASSWORD('PASSWORD_PLACEHOLDER');
GRANT ALL ON NexControl.* TO 'usuario'@'%';
USE NexControl;
CREATE TABLE _Configuracion (idConfiguracion INT, idParametro INT, Valor VARCHAR(100), Descripcion VARCHAR(200));
CREATE TABLE _Elemento (idElemento INT PRIMARY KEY, idTipo INT);
CREATE TABLE _ParametroElemento (idParametro INT PRIMARY KEY, idElemento INT, Orden INT, Valor VARCHAR(100));
CREATE TABLE _ConexionElementos (idConexion INT PRIMARY KEY, idElementoOrigen INT, idElementoDestino INT, idPosicionOrigen INT, idPosicionDestino INT);
CREATE TABLE _EstadoDispositivo (id INT);
CREATE TABLE _Permiso (id INT);
CREATE TABLE _PasoTarjeta (idPasoTarjeta INT AUTO_INCREMENT PRIMARY KEY, CodigoTarjeta VARCHAR(20), IdTarjetero INT, Fecha DATETIME, Resultado INT);
CREATE TABLE _Incidencia (Tipo INT, Parametro1 VARCHAR(20), Fecha DATETIME);
CREATE TABLE _HistoricoLocalizacion (Identificador INT AUTO_INCREMENT PRIMARY KEY, Codigo VARCHAR(20), IdLector INT, Fecha DATETIME);
CREATE TABLE ACC_Perfil (ID INT PRIMARY KEY, IDCalendario INT);
CREATE TABLE ACC_Tarjeta (ID INT PRIMARY KEY, Codigo VARCHAR(20), IDPerfil INT);
CREATE TABLE ACC_Pin (ID INT PRIMARY KEY, Codigo VARCHAR(20), IdTarjeta INT, IdPerfil INT);
CREATE TABLE ACC_Tarjetero (ID INT PRIMARY KEY, NumeroSerie VARCHAR(20));
CREATE TABLE ACC_TarjeteroPerfil (IDTarjetero INT, IDPerfil INT, IdCalendario INT, AccesoSecundario INT);
CREATE TABLE ACT_Activo (Identificador INT PRIMARY KEY, Codigo VARCHAR(20), IdPerfil INT);
CREATE TABLE ACT_Lector (Identificador INT PRIMARY KEY, NumeroSerie VARCHAR(20));
CREATE TABLE ACT_Perfil (Identificador INT PRIMARY KEY, idCalendario INT, Minutos INT, AlarmaLectorNoPerfil INT, AlarmaFueraCalendario INT);
CREATE TABLE ACT_PerfilLector (Identificador INT PRIMARY KEY, idPerfil INT, IdLector INT, IdCalendario INT, Minutos INT, AlarmaFueraCalendario INT);
CREATE TABLE PRE_Tarjeta (Id INT PRIMARY KEY, Codigo VARCHAR(20));
CREATE TABLE PAC_Calendario (Id INT PRIMARY KEY);
CREATE TABLE PAC_Horario (Id INT PRIMARY KEY, idReglaCalendario INT, MinutoInicio INT, MinutoFin INT);
CREATE TABLE PAC_DiaEspecial (ID INT PRIMARY KEY, IDTipoDia INT, Incluir INT, Dia INT, Mes INT, Agno INT);
CREATE TABLE PAC_ReglaCalendario (ID INT PRIMARY KEY, IDCalendario INT, Orden INT, IdTipoDia INT);
CREATE TABLE PAC_TipoDia (ID INT PRIMARY KEY, FechaInicio DATETIME, FechaFin DATETIME, IncluirAgno INT, Lunes INT, Martes INT, Miercoles INT, Jueves INT, Viernes INT, Sabado INT, Domingo INT);
CREATE TABLE PAC_TipoDiaInclusion (ID INT PRIMARY KEY, IDTipoDia INT, IDTipoDiaInclusion INT, Incluir INT);
INSERT INTO _Configuracion (idConfiguracion, idParametro, Valor) VALUES (1, 5000, '500');
";

        /// <summary>
        /// Fixed at construction; every Sql call connects with it.
        /// </summary>
        private readonly string _Conexion;

        public BaseDatosHub() : this(Esquema, "Data Source=127.0.0.1;Initial Catalog=NexControl;User ID=usuario;Password=<PASSWORD>;")
        {
        }

        /// <summary>Another device's database: its schema script and the connection string of Sql.</summary>
        protected BaseDatosHub(string esquema, string conexion) : base(3306, "pas031", esquema) => _Conexion = conexion;

        /// <summary>Runs SQL on NexControl as the hub's account and returns the first column of the first row.</summary>
        public object Sql(string sql)
        {
            // A new connection per call, disposed before returning, so no connection or
            // transaction state is shared between calls or between test threads.
            using (MySqlConnection c = new MySqlConnection(_Conexion))
            {
                c.Open();
                using (MySqlCommand comando = new MySqlCommand(sql, c))
                    return comando.ExecuteScalar();
            }
        }

        /// <summary>
        /// The condition is pasted verbatim into the WHERE clause. For example, Contar("_Permiso")
        /// runs SELECT COUNT(*) FROM _Permiso WHERE 1=1 and counts every row. The scalar is
        /// converted to long, whatever numeric type the driver returns.
        /// </summary>
        public long Contar(string tabla, string condicion = "1=1") => Convert.ToInt64(Sql($"SELECT COUNT(*) FROM {tabla} WHERE {condicion}"));
    }
}
