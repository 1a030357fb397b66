using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Xml.Serialization;
using BD;

namespace PGNucleo.Clases.Areas.PGBuscador
{
    /// <summary>A search of a view (PGT_Vistas.Configuracion): its result fields, and Buscar, which gives the rows.</summary>
    public abstract class PGConfigBuscador : PGObjetoSerializableXML
    {
        public List<PGCampoResultado> CamposResultado { get; set; } = new List<PGCampoResultado>();

        /// <summary>The search's parameters as the user reads them.</summary>
        public string DescripcionBusqueda { get; set; }

        /// <summary>The session the search runs for.</summary>
        [XmlIgnore]
        public PGSesion.PGSesion Sesion { get; set; }

        public abstract DataTable Buscar();
    }

    /// <summary>A result field: its column, its title and whether it is shown.</summary>
    public class PGCampoResultado
    {
        public string Campo { get; set; }

        public string Titulo { get; set; }

        public bool Visible { get; set; } = true;

        public PGCampoResultado()
        {
        }

        public PGCampoResultado(string campo, string titulo, bool visible)
        {
            Campo = campo;
            Titulo = titulo;
            Visible = visible;
        }
    }

    /// <summary>A search run as SQL on the database; ProcesarResultadosConsulta may filter its rows.</summary>
    public partial class PGConfigBuscadorSQL : PGConfigBuscador
    {
        public delegate DataTable ProcesarResultados(DataTable resultados, PGSesion.PGSesion sesion);

        public string SQL { get; set; }

        [XmlIgnore]
        public ProcesarResultados ProcesarResultadosConsulta { get; set; }

        public override DataTable Buscar()
        {
            DataTable tabla = new DataTable();
            using (BDDataContext dc = new BDDataContext())
            {
                if (dc.Connection.State != ConnectionState.Open)
                    dc.Connection.Open();
                using (DbCommand orden = dc.Connection.CreateCommand())
                {
                    orden.CommandText = SQL;
                    using (DbDataReader lector = orden.ExecuteReader())
                        tabla.Load(lector);
                }
            }
            return ProcesarResultadosConsulta == null ? tabla : ProcesarResultadosConsulta(tabla, Sesion);
        }
    }

    /// <summary>A search whose rows are filled by code: RellenarDataTable gets a table with the result fields as columns.</summary>
    public class PGConfigBuscadorDataTableDelegate : PGConfigBuscador
    {
        public delegate void RellenarDataTableHandler(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla);

        public event RellenarDataTableHandler RellenarDataTable;

        public override DataTable Buscar()
        {
            DataTable tabla = new DataTable();
            foreach (PGCampoResultado campo in CamposResultado.Where(c => !tabla.Columns.Contains(c.Campo)))
                tabla.Columns.Add(campo.Campo);
            RellenarDataTable?.Invoke(this, tabla);
            return tabla;
        }
    }
}
