/*
 * Checks that LINQ to SQL works through ConexionSqlServer on a database file made from a schema
 * script. CLI_Cliente and CLI_Pedido map two tables linked by IDCliente, and ResumenCliente
 * receives the result of a raw query. PruebaDataContext opens a ConexionSqlServer on the file and
 * the schema. Each test gets its own temporary folder, and the single test opens three contexts in
 * turn, so every step reads what the previous one committed.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using SqlServer;
using Xunit;

namespace PAServidor.Tests.SqlServer
{
    [Table(Name = "dbo.CLI_Cliente")]
    public class CLI_Cliente
    {
        private readonly EntitySet<CLI_Pedido> _Pedidos;
        /// <summary>
        /// The EntitySet callbacks set CLI_Cliente on any order added to or removed from the set.
        /// Orders added before the client is inserted therefore get the client's new ID as
        /// IDCliente on submit.
        /// </summary>
        public CLI_Cliente() { _Pedidos = new EntitySet<CLI_Pedido>(p => p.CLI_Cliente = this, p => p.CLI_Cliente = null); }

        /// <summary>
        /// Generated by the database on insert and read back into the object, which the test checks
        /// as ID &gt; 0.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY", AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }
        /// <summary>
        /// A null Nombre is refused both here and by the NOT NULL column; the failing submit in the
        /// test relies on this.
        /// </summary>
        [Column(DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
        public string Nombre { get; set; }
        [Column(DbType = "DateTime NOT NULL")]
        public DateTime FechaAlta { get; set; }
        [Column(DbType = "Bit NOT NULL")]
        public bool Activo { get; set; }
        [Column(DbType = "DateTime")]
        public DateTime? FechaBaja { get; set; }

        /// <summary>
        /// Orders are loaded by matching their IDCliente to this ID.
        /// </summary>
        [Association(Name = "CLI_Cliente_CLI_Pedido", Storage = "_Pedidos", ThisKey = "ID", OtherKey = "IDCliente")]
        public EntitySet<CLI_Pedido> CLI_Pedidos { get { return _Pedidos; } set { _Pedidos.Assign(value); } }
    }

    [Table(Name = "dbo.CLI_Pedido")]
    public class CLI_Pedido
    {
        /// <summary>
        /// Loaded through IDCliente the first time CLI_Cliente is read, as the test does from an
        /// order it queried.
        /// </summary>
        private EntityRef<CLI_Cliente> _Cliente;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "Int NOT NULL IDENTITY", AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }
        [Column(DbType = "Int NOT NULL")]
        public int IDCliente { get; set; }
        [Column(DbType = "Int")]
        public int? Cantidad { get; set; }

        [Association(Name = "CLI_Cliente_CLI_Pedido", Storage = "_Cliente", ThisKey = "IDCliente", OtherKey = "ID", IsForeignKey = true)]
        public CLI_Cliente CLI_Cliente { get { return _Cliente.Entity; } set { _Cliente.Entity = value; } }
    }

    /// <summary>
    /// Target of ExecuteQuery. Columns fill the properties with the same name, so the query aliases
    /// its count as Pedidos.
    /// </summary>
    public class ResumenCliente
    {
        public int ID { get; set; }
        public string Nombre { get; set; }
        public long Pedidos { get; set; }
    }

    public class PruebaDataContext : DataContext
    {
        /// <summary>
        /// Each context opens its own ConexionSqlServer on the file path and the schema path.
        /// </summary>
        public PruebaDataContext(string fichero, string esquema) : base(new ConexionSqlServer(fichero, esquema)) { }
        public Table<CLI_Cliente> CLI_Clientes { get { return GetTable<CLI_Cliente>(); } }
        public Table<CLI_Pedido> CLI_Pedidos { get { return GetTable<CLI_Pedido>(); } }
    }

    public class ConexionSqlServerTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance, since xUnit builds one instance per test; Dispose
        /// deletes the folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pas-sqlserver-" + Guid.NewGuid().ToString("N"));
        private readonly string _bd, _esquema;

        public ConexionSqlServerTests()
        {
            Directory.CreateDirectory(_dir);
            _bd = Path.Combine(_dir, "BD.sqlite");
            _esquema = Path.Combine(_dir, "BD.sql");
            // Only the schema is written here; BD.sqlite is left absent for the first context to
            // create.
            File.WriteAllText(_esquema,
                "CREATE TABLE CLI_Cliente (ID INTEGER PRIMARY KEY AUTOINCREMENT, Nombre NVARCHAR(50) NOT NULL, FechaAlta DATETIME NOT NULL, Activo BIT NOT NULL, FechaBaja DATETIME NULL);\n" +
                "CREATE TABLE CLI_Pedido (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDCliente INT NOT NULL REFERENCES CLI_Cliente(ID), Cantidad INT NULL);\n");
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        private PruebaDataContext Nuevo() { return new PruebaDataContext(_bd, _esquema); }

        // El T-SQL de LINQ to SQL (identidad, TOP, ROW_NUMBER, EXISTS, CONVERT, [dbo].) corre sobre un fichero creado del esquema
        [Fact]
        public void LinqToSqlSobreFicheroNuevo()
        {
            Assert.False(File.Exists(_bd));
            DateTime alta = new DateTime(2024, 3, 5, 10, 20, 30);
            using (var dc = Nuevo())
            {
                var ana = new CLI_Cliente { Nombre = "Ana", FechaAlta = alta, Activo = true };
                // These orders get no IDCliente yet; the EntitySet link fills it in when the
                // client is inserted.
                ana.CLI_Pedidos.Add(new CLI_Pedido { Cantidad = 3 });
                ana.CLI_Pedidos.Add(new CLI_Pedido { Cantidad = null });
                dc.CLI_Clientes.InsertOnSubmit(ana);
                dc.CLI_Clientes.InsertOnSubmit(new CLI_Cliente { Nombre = "Luis", FechaAlta = alta.AddDays(1), Activo = false, FechaBaja = alta.AddDays(2) });
                // A single submit inserts both clients and both orders.
                dc.SubmitChanges();
                Assert.True(ana.ID > 0);
                Assert.All(ana.CLI_Pedidos, p => Assert.Equal(ana.ID, p.IDCliente));
            }
            using (var dc = Nuevo())
            {
                // A fresh context, so everything below is read from the file rather than from
                // objects it already tracks.
                Assert.Equal(2, dc.CLI_Clientes.Count());
                Assert.True(dc.CLI_Clientes.Any(c => c.Activo && c.FechaBaja == null));
                Assert.False(dc.CLI_Clientes.Any(c => c.Nombre == "Pepe"));
                var ana = dc.CLI_Clientes.Single(c => c.Nombre == "Ana");
                Assert.Equal(alta, ana.FechaAlta);
                Assert.True(ana.Activo);
                Assert.Null(ana.FechaBaja);
                Assert.Equal(2, ana.CLI_Pedidos.Count);
                // Navigates from an order back to its client through the lazily loaded EntityRef.
                Assert.Equal("Ana", dc.CLI_Pedidos.First(p => p.Cantidad == 3).CLI_Cliente.Nombre);
                var luis = dc.CLI_Clientes.Where(c => c.FechaAlta > alta).First();
                Assert.Equal(alta.AddDays(2), luis.FechaBaja);
                Assert.False(luis.Activo);

                var cruce = (from p in dc.CLI_Pedidos
                             join c in dc.CLI_Clientes on p.IDCliente equals c.ID
                             orderby p.ID
                             select new { c.Nombre, p.Cantidad }).ToList();
                Assert.Equal(new int?[] { 3, null }, cruce.Select(x => x.Cantidad));
                // Skip(1).Take(1), ordered by ID, gives the second client inserted.
                Assert.Equal("Luis", dc.CLI_Clientes.OrderBy(c => c.ID).Skip(1).Take(1).Single().Nombre);
                Assert.Equal(new[] { "Ana" }, dc.CLI_Clientes.OrderBy(c => c.ID).Take(1).Select(c => c.Nombre).ToArray());
                // Contains over IDs converted to strings matches exactly one client.
                Assert.Equal(1, dc.CLI_Clientes.Count(c => new[] { ana.ID.ToString() }.Contains(c.ID.ToString())));

                ana.Nombre = "Ana María";
                // Deletes the order with a null Cantidad, leaving one order for the checks below.
                dc.CLI_Pedidos.DeleteOnSubmit(ana.CLI_Pedidos.First(p => p.Cantidad == null));
                dc.SubmitChanges();
            }
            using (var dc = Nuevo())
            {
                Assert.Equal("Ana María", dc.CLI_Clientes.Single(c => c.Activo).Nombre);
                Assert.Equal(1, dc.CLI_Pedidos.Count());
                // ExecuteCommand returns the number of rows changed: here the one remaining order.
                Assert.Equal(1, dc.ExecuteCommand("update CLI_Pedido set Cantidad = {0} where IDCliente = {1}", 7, dc.CLI_Clientes.Single(c => c.Activo).ID));
                // The LEFT JOIN counts the single remaining order for the client matched by the
                // LIKE pattern.
                var resumen = dc.ExecuteQuery<ResumenCliente>(
                    "select c.ID, c.Nombre, count(p.ID) as Pedidos from CLI_Cliente c left join CLI_Pedido p on p.IDCliente = c.ID where c.Nombre like {0} group by c.ID, c.Nombre", "Ana%").Single();
                Assert.Equal(1, resumen.Pedidos);
                Assert.Equal(7, dc.CLI_Pedidos.Single().Cantidad);

                // Una SubmitChanges que falla no deja nada de lo que llevaba
                dc.CLI_Clientes.InsertOnSubmit(new CLI_Cliente { Nombre = "Eva", FechaAlta = alta, Activo = true });
                // No Nombre and no Activo are set. This insert is the one meant to fail, and it
                // follows a valid insert in the same submit.
                dc.CLI_Clientes.InsertOnSubmit(new CLI_Cliente { Nombre = null, FechaAlta = alta });
                Assert.ThrowsAny<Exception>(() => dc.SubmitChanges());
            }
            // Still two clients, so the valid insert from the failed submit was not kept.
            using (var dc = Nuevo())
                Assert.Equal(2, dc.CLI_Clientes.Count());
        }
    }
}
