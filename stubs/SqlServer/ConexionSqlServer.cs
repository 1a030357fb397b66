// Stand-in for Microsoft SQL Server (System.Data.SqlClient), which can't run here.
// A DbConnection that LINQ to SQL (System.Data.Linq.DataContext) takes in place of a SqlConnection:
// it hands the T-SQL that LINQ to SQL writes to SQLite (Mono.Data.Sqlite over libsqlite3), rewriting
// only what SQLite lacks, and creates the database file from a schema file when the file is missing.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// Conexión a la base de datos del producto: un fichero SQLite que recibe el T-SQL de LINQ to SQL.
    /// </summary>
    public class ConexionSqlServer : DbConnection
    {
        private readonly string _ficheroBD;
        private readonly string _ficheroEsquema;
        private readonly SqliteConnection _conexion;

        /// <summary>
        /// Abre (al llamar a Open) el fichero <paramref name="ficheroBD"/>; si no existe lo crea con el esquema
        /// de <paramref name="ficheroEsquema"/> (SQL que SQLite acepta, sentencias separadas por ';').
        /// </summary>
        public ConexionSqlServer(string ficheroBD, string ficheroEsquema)
        {
            _ficheroBD = ficheroBD;
            _ficheroEsquema = ficheroEsquema;
            // BinaryGUID=False: a Guid is kept as its text, as it reads back from a TEXT column (SBA_Avisos.UUIDInterno)
            _conexion = new SqliteConnection("Data Source=" + ficheroBD + ";Version=3;Default Timeout=30;BinaryGUID=False");
        }

        internal SqliteConnection ConexionSqlite { get { return _conexion; } }

        // SQLite runs a second command while a reader is open on the same connection, as SQL Server with MARS does;
        // LINQ to SQL then reads lazily loaded rows without buffering the open reader.
        public override string ConnectionString
        {
            get { return _conexion.ConnectionString + ";MultipleActiveResultSets=True"; }
            set { }
        }

        public override string Database { get { return Path.GetFileNameWithoutExtension(_ficheroBD); } }
        public override string DataSource { get { return _ficheroBD; } }
        // LINQ to SQL elige su dialecto por la versión: 10.x es SQL Server 2008 (Skip con ROW_NUMBER)
        public override string ServerVersion { get { return "10.00.1600"; } }
        public override ConnectionState State { get { return _conexion.State; } }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        private static readonly object _bloqueoCreacion = new object();

        public override void Open()
        {
            if (_conexion.State == ConnectionState.Open) return;
            lock (_bloqueoCreacion)
            {
                bool nueva = !File.Exists(_ficheroBD);
                _conexion.Open();
                if (!nueva) return;
                try
                {
                    using (SqliteTransaction tr = _conexion.BeginTransaction())
                    using (SqliteCommand cmd = _conexion.CreateCommand())
                    {
                        cmd.Transaction = tr;
                        cmd.CommandText = File.ReadAllText(_ficheroEsquema);
                        cmd.ExecuteNonQuery();
                        tr.Commit();
                    }
                }
                catch
                {
                    _conexion.Close();
                    File.Delete(_ficheroBD);
                    throw;
                }
            }
        }

        public override void Close() { _conexion.Close(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new TransaccionSqlServer(this, _conexion.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand() { return new ComandoSqlServer(this); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _conexion.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Pasa a SQL de SQLite lo que LINQ to SQL escribe en T-SQL y SQLite no entiende.
        /// </summary>
        public static string TraducirSql(string sql)
        {
            // [dbo].[Tabla]: SQLite no tiene esquemas
            sql = Regex.Replace(sql, @"\[dbo\]\.", "", RegexOptions.IgnoreCase);
            // BACKUP DATABASE [bd] TO DISK = @p: una copia del fichero en @p
            sql = Regex.Replace(sql, @"^\s*BACKUP\s+DATABASE\s+\S+\s+TO\s+DISK\s*=\s*(@\w+)", "VACUUM INTO $1", RegexOptions.IgnoreCase);
            // FROM [Funcion](a, b): una función de tabla es la vista Funcion con sus argumentos en las columnas Parametro1, Parametro2...
            sql = Regex.Replace(sql, @"\b(FROM|JOIN|APPLY)(\s+)\[(\w+)\]\(([^()]*)\)", m => m.Groups[1].Value + m.Groups[2].Value + "(SELECT * FROM " + m.Groups[3].Value + " WHERE 1"
                + string.Concat(m.Groups[4].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select((a, i) => " AND Parametro" + (i + 1) + " IS " + a.Trim())) + ")", RegexOptions.IgnoreCase);
            // SET IDENTITY_INSERT t ON|OFF: SQLite ya acepta un ID dado; INSERT t (...) sin INTO; OBJECT_ID(N't'): la tabla o vista t
            sql = Regex.Replace(sql, @"\bSET\s+IDENTITY_INSERT\s+\S+\s+(ON|OFF)\s*;?", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bINSERT\s+(?!INTO\b)(?=\w+\s*\()", "INSERT INTO ", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bOBJECT_ID\(\s*N?'([^']*)'\s*\)", "(SELECT name FROM sqlite_master WHERE name = '$1' COLLATE NOCASE)", RegexOptions.IgnoreCase);
            // la identidad recién insertada
            sql = Regex.Replace(sql, @"SCOPE_IDENTITY\(\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
            // varias sentencias separadas por una línea en blanco, sin ';'
            sql = Regex.Replace(sql, @"(?<=[^;\s])(\s*\n[ \t]*\r?\n)(?=\s*(SELECT|INSERT|UPDATE|DELETE)\b)", ";$1", RegexOptions.IgnoreCase);
            // CONVERT(Tipo, expr) → CAST(expr AS Tipo); las fechas se guardan como texto 'yyyy-MM-dd HH:mm:ss.FFFFFFF'
            for (int c = sql.LastIndexOf("CONVERT(", StringComparison.OrdinalIgnoreCase); c >= 0;
                 c = c == 0 ? -1 : sql.LastIndexOf("CONVERT(", c - 1, StringComparison.OrdinalIgnoreCase))
            {
                int ini = c + "CONVERT(".Length;
                int fin = FinSentencia(sql, ini);
                int coma = ini;
                for (int nivel = 0; coma < fin && (sql[coma] != ',' || nivel > 0); coma++)
                    nivel += sql[coma] == '(' ? 1 : sql[coma] == ')' ? -1 : 0;
                if (coma >= fin) continue;
                string tipo = Regex.Replace(sql.Substring(ini, coma - ini).Trim(), @"\(\s*MAX\s*\)", "", RegexOptions.IgnoreCase); // NVarChar(MAX): NVarChar
                string expr = sql.Substring(coma + 1, fin - coma - 1);
                // CONVERT(VarChar(n), fecha, 8|108): the time hh:mm:ss; another style keeps the value as kept
                Match estilo = Regex.Match(expr, @",\s*(\d+)\s*$");
                if (estilo.Success)
                    expr = (estilo.Groups[1].Value == "8" || estilo.Groups[1].Value == "108" ? "time(" : "(") + expr.Substring(0, estilo.Index) + ")";
                // (N)(Var)Char(n): the text cut to n characters
                Match largo = Regex.Match(tipo, @"^N?(Var)?Char\s*\(\s*(\d+)\s*\)$", RegexOptions.IgnoreCase);
                string cambio = largo.Success ? "substr(CAST(" + expr + " AS TEXT), 1, " + largo.Groups[2].Value + ")"
                    : tipo.Equals("Date", StringComparison.OrdinalIgnoreCase) ? "datetime(date(" + expr + "))"
                    : tipo.IndexOf("Date", StringComparison.OrdinalIgnoreCase) >= 0 || tipo.IndexOf("Time", StringComparison.OrdinalIgnoreCase) >= 0
                    ? "(" + expr + ")" : "CAST(" + expr + " AS " + tipo + ")";
                sql = sql.Substring(0, c) + cambio + sql.Substring(fin + 1);
            }
            // ISNULL(a, b): IFNULL
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            // SELECT TOP (n) ...: LIMIT n al final de esa SELECT (la última primero, por las anidadas)
            MatchCollection tops = Regex.Matches(sql, @"\bTOP\s*\(\s*(\d+|@\w+)\s*\)", RegexOptions.IgnoreCase);
            for (int t = tops.Count - 1; t >= 0; t--)
            {
                Match top = tops[t];
                int fin = FinSentencia(sql, top.Index + top.Length);
                while (fin > 0 && char.IsWhiteSpace(sql[fin - 1])) fin--;
                sql = sql.Substring(0, fin) + " LIMIT " + top.Groups[1].Value + sql.Substring(fin);
                sql = sql.Remove(top.Index, top.Length);
            }
            return sql;
        }

        // Posición donde acaba la SELECT que sigue en 'desde': su ')' de cierre, un ';' o el final
        private static int FinSentencia(string sql, int desde)
        {
            int nivel = 0;
            for (int i = desde; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') { i = sql.IndexOf('\'', i + 1); if (i < 0) return sql.Length; }
                else if (c == '(') nivel++;
                else if (c == ')') { if (nivel == 0) return i; nivel--; }
                else if (c == ';' && nivel == 0) return i;
            }
            return sql.Length;
        }
    }

    /// <summary>Transacción de <see cref="ConexionSqlServer"/>.</summary>
    public class TransaccionSqlServer : DbTransaction
    {
        private readonly ConexionSqlServer _conexion;
        internal readonly SqliteTransaction Transaccion;

        internal TransaccionSqlServer(ConexionSqlServer conexion, SqliteTransaction transaccion)
        {
            _conexion = conexion;
            Transaccion = transaccion;
        }

        protected override DbConnection DbConnection { get { return _conexion; } }
        public override IsolationLevel IsolationLevel { get { return Transaccion.IsolationLevel; } }
        public override void Commit() { Transaccion.Commit(); }
        public override void Rollback() { Transaccion.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Transaccion.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>Orden de <see cref="ConexionSqlServer"/>: traduce el texto al ejecutarlo.</summary>
    public class ComandoSqlServer : DbCommand
    {
        private ConexionSqlServer _conexion;
        private TransaccionSqlServer _transaccion;
        private readonly SqliteCommand _comando = new SqliteCommand();

        internal ComandoSqlServer(ConexionSqlServer conexion) { _conexion = conexion; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return _comando.CommandTimeout; } set { _comando.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _comando.CommandType; } set { _comando.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return _comando.UpdatedRowSource; } set { _comando.UpdatedRowSource = value; } }

        protected override DbConnection DbConnection
        {
            get { return _conexion; }
            set { _conexion = (ConexionSqlServer)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _comando.Parameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return _transaccion; }
            set { _transaccion = (TransaccionSqlServer)value; }
        }

        public override void Cancel() { _comando.Cancel(); }
        protected override DbParameter CreateDbParameter() { return _comando.CreateParameter(); }
        public override void Prepare() { }

        private SqliteCommand Preparar()
        {
            _comando.Connection = _conexion.ConexionSqlite;
            _comando.Transaction = _transaccion == null ? null : _transaccion.Transaccion;
            _comando.CommandText = ConexionSqlServer.TraducirSql(CommandText);
            return _comando;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return new LectorSqlServer(Preparar().ExecuteReader(behavior)); }
        public override int ExecuteNonQuery() { return Preparar().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Preparar().ExecuteScalar(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _comando.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Lector de <see cref="ComandoSqlServer"/>. SQLite mantiene bloqueada la base mientras una sentencia tiene filas por leer,
    /// y una escritura de otra conexión, de este hilo o de otro, no podría confirmar hasta que se lean ("database is locked");
    /// SQL Server suelta cada fila leída. Por eso el lector lee todas las filas de su resultado al abrirse y las da desde memoria.
    /// </summary>
    public class LectorSqlServer : DbDataReader
    {
        private readonly SqliteDataReader _lector;
        private System.Collections.Generic.Queue<object[]> _resto;
        private bool _conFilas;
        private object[] _fila;
        // Column types as on the first row: SQLite gives an expression's type by the value it is on
        private Type[] _tipos;

        internal LectorSqlServer(SqliteDataReader lector)
        {
            _lector = lector;
            Vaciar();
        }

        private void Vaciar()
        {
            _fila = null;
            _tipos = null;
            _resto = new System.Collections.Generic.Queue<object[]>();
            while (_lector.Read())
            {
                if (_tipos == null) _tipos = Enumerable.Range(0, _lector.FieldCount).Select(_lector.GetFieldType).ToArray();
                _resto.Enqueue(Leer());
            }
            _conFilas = _resto.Count > 0;
        }

        private object[] Leer()
        {
            object[] v = new object[_lector.FieldCount];
            for (int i = 0; i < v.Length; i++)
            {
                // a REAL column reads back as float: its value kept whole as double
                try { v[i] = _lector.GetValue(i); if (v[i] is float) v[i] = _lector.GetDouble(i); }
                catch (Exception e) { v[i] = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e); }
            }
            return v;
        }

        private object Valor(int i)
        {
            object v = _fila[i];
            (v as System.Runtime.ExceptionServices.ExceptionDispatchInfo)?.Throw();
            return v;
        }

        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
        public override bool Read()
        {
            _fila = _resto.Count > 0 ? _resto.Dequeue() : null;
            return _fila != null;
        }
        public override bool NextResult() { if (!_lector.NextResult()) return false; Vaciar(); return true; }
        public override int FieldCount { get { return _lector.FieldCount; } }
        public override bool HasRows { get { return _conFilas; } }
        public override bool IsClosed { get { return _lector.IsClosed; } }
        public override int RecordsAffected { get { return _lector.RecordsAffected; } }
        public override int Depth { get { return _lector.Depth; } }
        public override object this[int i] { get { return GetValue(i); } }
        public override object this[string nombre] { get { return GetValue(GetOrdinal(nombre)); } }
        public override string GetName(int i) { return _lector.GetName(i); }
        public override int GetOrdinal(string nombre) { return _lector.GetOrdinal(nombre); }
        public override string GetDataTypeName(int i) { return _lector.GetDataTypeName(i); }
        public override Type GetFieldType(int i) { return _tipos != null ? _tipos[i] : _lector.GetFieldType(i); }
        public override DataTable GetSchemaTable()
        {
            DataTable esquema = _lector.GetSchemaTable();
            if (_tipos == null) return esquema;
            DataColumn tipo = esquema.Columns[SchemaTableColumn.DataType];
            tipo.ReadOnly = false;
            foreach (DataRow f in esquema.Rows)
                f[tipo] = _tipos[Convert.ToInt32(f[SchemaTableColumn.ColumnOrdinal])];
            return esquema;
        }
        public override void Close() { _lector.Close(); }
        protected override void Dispose(bool disposing) { if (disposing) _lector.Dispose(); base.Dispose(disposing); }
        public override System.Collections.IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override object GetValue(int i) { return Valor(i); }
        public override int GetValues(object[] valores)
        {
            int n = Math.Min(valores.Length, _fila.Length);
            for (int i = 0; i < n; i++) valores[i] = Valor(i);
            return n;
        }
        public override bool IsDBNull(int i) { return Valor(i) is DBNull; }
        public override bool GetBoolean(int i) { return Convert.ToBoolean(Valor(i), Inv); }
        public override byte GetByte(int i) { return Convert.ToByte(Valor(i), Inv); }
        public override char GetChar(int i) { return Valor(i) is string s ? s[0] : Convert.ToChar(Valor(i), Inv); }
        public override short GetInt16(int i) { return Convert.ToInt16(Valor(i), Inv); }
        public override int GetInt32(int i) { return Convert.ToInt32(Valor(i), Inv); }
        public override long GetInt64(int i) { return Convert.ToInt64(Valor(i), Inv); }
        public override float GetFloat(int i) { return Convert.ToSingle(Valor(i), Inv); }
        public override double GetDouble(int i) { return Convert.ToDouble(Valor(i), Inv); }
        public override decimal GetDecimal(int i) { return Convert.ToDecimal(Valor(i), Inv); }
        public override string GetString(int i) { return Convert.ToString(Valor(i), Inv); }
        public override DateTime GetDateTime(int i)
        {
            return Valor(i) is string s ? DateTime.Parse(s, Inv) : Convert.ToDateTime(Valor(i), Inv);
        }
        public override Guid GetGuid(int i)
        {
            object v = Valor(i);
            return v is Guid g ? g : v is byte[] b ? new Guid(b) : new Guid(Convert.ToString(v, Inv));
        }
        public override long GetBytes(int i, long desde, byte[] destino, int inicio, int largo)
        {
            byte[] b = (byte[])Valor(i);
            if (destino == null) return b.Length;
            int n = (int)Math.Max(0, Math.Min(largo, b.Length - desde));
            Array.Copy(b, desde, destino, inicio, n);
            return n;
        }
        public override long GetChars(int i, long desde, char[] destino, int inicio, int largo)
        {
            string s = GetString(i);
            if (destino == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(largo, s.Length - desde));
            s.CopyTo((int)desde, destino, inicio, n);
            return n;
        }
    }
}
