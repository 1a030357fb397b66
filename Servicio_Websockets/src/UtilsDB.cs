/*
 * Synchronises database tables through a plain-text line format. TextoTablas and TextoTabla write
 * each table as a name line, a row-count line and then one line per column value of each row.
 * LeeDatosIni reads the same format and inserts, updates or deletes local rows until they match.
 * LeeTabla builds the SELECT that both sides use from a Tabla description, and the private Crea*
 * helpers build the INSERT, UPDATE and DELETE text. The static _IdEmpresa is set when an ID block
 * is read and written back when an ID block is produced for tipo "GUN".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using BD;
using PGNucleo;
using static PGNucleo.PGFContenedorServidor;

namespace Servicio_Websockets
{
    public static class UtilsDB
	{
        /// <summary>
        /// Row cap applied by TextoTabla to VLAV_Prenda when demo is true; with 35 rows read, only
        /// 20 are written and the count line says 20.
        /// </summary>
        public static int DEMO_TAG_LIMIT = 20;
        /// <summary>
        /// Always ends lines with a bare '\n' whatever the platform, so the text splits the same
        /// way when StreamReader.ReadLine reads it back in LeeDatosIni.
        /// </summary>
        public static StringBuilder AppendUnixLine(this StringBuilder sb, string line) => sb.Append(line).Append('\n');
        
        /// <summary>
        /// Shared static state: LeeDatosIni overwrites it with the number found in an "ID" block,
        /// and TextoTabla reads it when writing an ID block for tipo "GUN", so the last import
        /// decides what is exported.
        /// </summary>
        public static int _IdEmpresa = 0;

        /// <summary>
        /// Counts of rows created, updated and deleted for one table or for a whole import.
        /// </summary>
        public struct CUD
        {
            public int create;
            public int update;
            public int delete;
            /// <summary>
            /// Carries the highest stamp value seen during an import; it is not a row count.
            /// </summary>
            public long rowcolumn;

            public CUD(int c, int u, int d)
            {
                this.create = c;
                this.update = u;
                this.delete = d;
                this.rowcolumn = 0;
            }

            /// <summary>
            /// Adds the three counters only; the constructor resets rowcolumn to 0, so LeeDatosIni
            /// must set the stamp on the total after all additions.
            /// </summary>
            public static CUD operator+(CUD c1, CUD c2)
            {
                return new CUD(c1.create + c2.create, c1.update + c2.update, c1.delete + c2.delete);
            }
        }

        /// <summary>
        /// Reads the licence limit for module 17000 and maps the unlimited tranche to int.MaxValue,
        /// so callers can compare counts against it without a special case.
        /// </summary>
        public static int LICENSE_TAG_LIMIT
        {
            get
            {
                int tagLimit = IContenedorServidor.Licencia.GetLimiteUsuariosModulo(17000);
                if (tagLimit == PGLicencia.TramoSinLimite)
                    return int.MaxValue;

                return tagLimit;
            }
        }

        /// <summary>
        /// Applies a serialized table dump to the local database. The text holds blocks of a name
        /// line and a count line; an "ID" block's count is the company id, and any other block is
        /// followed by count rows of one line per local column. Local rows are matched by
        /// first-column value, changed or missing rows are written, and unmatched local rows are
        /// deleted. It returns the summed counts with the highest stamp in rowcolumn, and throws
        /// InvalidDataException on an unknown table name.
        /// </summary>
        public static UtilsDB.CUD LeeDatosIni(Action<string> Log, byte[] bytes, TipoServicio tipoServicio, bool tieneLicencia)
        {
            UtilsDB.CUD total;
            total = new UtilsDB.CUD();
            BDDataContext bDD = new BDDataContext();
            using (StreamReader streamReader = new StreamReader(new MemoryStream(bytes)))
            {
                // Kept across all blocks so the result holds the maximum stamp of the whole
                // import, not just that of the last table.
                long stampMaximo = 0;
                while (!streamReader.EndOfStream)
                {
                    UtilsDB.CUD recuentoTabla;
                    recuentoTabla = new UtilsDB.CUD();
                    string str = streamReader.ReadLine();
                    string textoRegistros = streamReader.ReadLine();
                    // An empty or missing count line is read as zero; TextoTabla writes an empty
                    // line for an ID block whose company id is null.
                    if (string.IsNullOrEmpty(textoRegistros))
                    {
                        textoRegistros = "0";
                    }
                    int numRegistros = int.Parse(textoRegistros);
                    // The "ID" pseudo-table carries no rows; its count line is the company id,
                    // which must exist in the company table before data that refers to it is
                    // written.
                    if (str == "ID")
                    {
                        _IdEmpresa = numRegistros;
                        string consulta = string.Concat(new object[] { "select count(*) from ", tipoServicio._TablaEmpresa, " where id=", _IdEmpresa });
                        DataTable resultado = bDD.EjecutarConsultaSQL(consulta);
                        // Creation is needed when the count query gives no single row or gives a
                        // count of zero.
                        bool crearEmpresa = resultado.Rows.Count != 1;
                        if (!crearEmpresa && (int)resultado.Rows[0].ItemArray[0] == 0)
                        {
                            crearEmpresa = true;
                        }
                        if (crearEmpresa)
                        {
                            try
                            {
                                // IDENTITY_INSERT lets the row keep the received id instead of a
                                // generated one; a failure is only logged and the import carries
                                // on.
                                consulta = string.Concat(new object[] { "SET IDENTITY_INSERT ", tipoServicio._TablaEmpresa, " ON;insert into ", tipoServicio._TablaEmpresa, " (ID,Usuario,Nombre,Pass) values(", _IdEmpresa, ",'','',''); SET IDENTITY_INSERT ", tipoServicio._TablaEmpresa, " OFF;" });
                                bDD.EjecutarConsultaSQL(consulta);
                            }
                            catch
                            {
                                if (Log != null)
                                {
                                    Log("No se puede crear la empresa local");
                                }
                            }
                        }
                    }
                    else
                    {
                        if (Log != null)
                        {
                            Log(string.Concat(str.Substring(4), ", Registros: ", numRegistros));
                        }
                        // Checked before LeeTabla so that an unknown name stops the import with a
                        // clear exception instead of a failing SELECT.
                        if (!UtilsDB.ExisteTabla(bDD, str))
                        {
                            throw new InvalidDataException(string.Concat("Tabla desconocida: ", str));
                        }
                        // The local copy is used both for its column layout, which tells how many
                        // lines each incoming row has, and for the values it is compared against.
                        DataTable tablaLocal = UtilsDB.LeeTabla(UtilsDB.PreparaTabla(str, tipoServicio), bDD, null, false, false);
                        int count = tablaLocal.Columns.Count;
                        List<object> idsLocales = new List<object>();
                        object idBorrado = null;
                        List<string[]> filas = new List<string[]>();
                        // Every row is read ahead of the comparison because the main table needs
                        // all incoming ids first to query the matching local ids.
                        for (int i = 0; i < numRegistros; i++)
                        {
                            string[] fila = new string[count];
                            for (int j = 0; j < count; j++)
                            {
                                fila[j] = streamReader.ReadLine();
                            }
                            filas.Add(fila);
                        }
                        // For the main table only local ids that also occur in the incoming data
                        // are fetched, not every local row. Ids go into IN lists of at most 1000:
                        // with 2500 rows, k runs from 0 to 2 and the batches hold 1000, 1000 and
                        // 500 ids.
                        if (UtilsDB.IsMainTable(str, tipoServicio))
                        {
                            if (numRegistros > 0)
                            {
                                for (int k = 0; k <= (numRegistros - 1) / 1000; k++)
                                {
                                    string columnName = tablaLocal.Columns[0].ColumnName;
                                    string consultaIds = "SELECT " + columnName + " FROM " + str + " WHERE " + columnName + " IN (";
                                    for (int l = k * 1000; l < (k + 1) * 1000 && l < numRegistros; l++)
                                    {
                                        // Every id is quoted and escaped, so numeric and text keys
                                        // are queried the same way.
                                        consultaIds = consultaIds + "'" + UtilsDB.Escapa(filas.ElementAt<string[]>(l)[0]) + "',";
                                    }
                                    consultaIds = consultaIds.Substring(0, consultaIds.Length - 1) + ")";
                                    foreach (DataRow row in bDD.EjecutarConsultaSQL(consultaIds).Rows)
                                    {
                                        idsLocales.Add(row.ItemArray[0]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For other tables every local row is a candidate, so whatever is not
                            // matched below is left over for deletion.
                            foreach (DataRow dataRow in tablaLocal.Rows)
                            {
                                idsLocales.Add(dataRow.ItemArray[0]);
                            }
                        }
                        for (int m = 0; m < numRegistros; m++)
                        {
                            int idNumerico = 0;
                            int indiceLocal = 0;
                            string idTexto = "";
                            DataRow filaLocal = null;
                            bool sinCambios = true;
                            bool existe = false;
                            string[] datos = filas.ElementAt<string[]>(m);
                            for (int n = 0; n < count; n++)
                            {
                                // Declared outside the row loop, so the value of the delete-log id
                                // column from the latest row that has it stays in place for later
                                // rows.
                                if (tablaLocal.Columns[n].ColumnName.ToLower() == tipoServicio._IdLogBorrar.ToLower())
                                {
                                    idBorrado = datos[n].ToString();
                                }
                                if (n == 0)
                                {
                                    // The first column is the key. Numeric text is looked up as an
                                    // int and any other text as a string, because the local ids
                                    // are held as boxed database values and IndexOf uses their
                                    // Equals.
                                    if (!int.TryParse(datos[0], out idNumerico))
                                    {
                                        idTexto = datos[0];
                                        indiceLocal = idsLocales.IndexOf(idTexto);
                                    }
                                    else
                                    {
                                        indiceLocal = idsLocales.IndexOf(idNumerico);
                                    }
                                    // existe records whether the id is known locally; sinCambios
                                    // only stays true when tablaLocal also holds a row at that
                                    // index to compare with. For the main table idsLocales and
                                    // tablaLocal come from different queries, so an id can exist
                                    // without a comparable row, and that row is then updated.
                                    sinCambios = (existe = indiceLocal >= 0);
                                    sinCambios &= tablaLocal.Rows.Count > indiceLocal;
                                    filaLocal = (sinCambios ? tablaLocal.Rows[indiceLocal] : null);
                                }
                                // A missing local row compares as empty text, and a DBNull value
                                // also prints as empty, so an empty incoming line equals a local
                                // NULL.
                                object valorLocal = (filaLocal != null ? filaLocal.ItemArray[n] ?? "" : "");
                                // Stamp columns do not count as changes; they only raise the
                                // running maximum. For example, stamps 120 and 95 leave
                                // stampMaximo at 120.
                                if (tablaLocal.Columns[n].ColumnName == "stamp")
                                {
                                    long stampFila = long.Parse(datos[n]);
                                    if (stampFila > stampMaximo)
                                    {
                                        stampMaximo = stampFila;
                                    }
                                }
                                else if (sinCambios && valorLocal.ToString() != datos[n])
                                {
                                    sinCambios = false;
                                }
                            }
                            if (!sinCambios && str != tipoServicio._TablaLogBorrar)
                            {
                                // Without a licence, changes to the main table are skipped once it
                                // holds more than 9 rows; a failing count query lets the change
                                // through.
                                if (!tieneLicencia && str == tipoServicio._TablaDatosCliente)
                                {
                                    try
                                    {
                                        int? nullable = bDD.EjecutarConsultaSQL("select count(*) from " + str).Rows[0].ItemArray[0] as int?;
                                        if (nullable.HasValue && nullable.Value > 9)
                                        {
                                            // The skip also passes over the removal step below, so
                                            // the matched entry stays in idsLocales.
                                            continue;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                // Insert and update report failure by returning the SQL text,
                                // which is logged; only successful statements are counted.
                                if (!existe)
                                {
                                    string errorInsercion = UtilsDB.CreaDatosInsert(str, tablaLocal.Columns, datos, bDD, tipoServicio);
                                    if (!string.IsNullOrEmpty(errorInsercion))
                                    {
                                        if (Log != null)
                                        {
                                            Log(errorInsercion);
                                        }
                                    }
                                    else
                                    {
                                        recuentoTabla.create++;
                                    }
                                }
                                else
                                {
                                    string errorActualizacion = UtilsDB.CreaDatosUpdate(str, tablaLocal.Columns, datos, bDD, tipoServicio);
                                    if (!string.IsNullOrEmpty(errorActualizacion))
                                    {
                                        if (Log != null)
                                        {
                                            Log(errorActualizacion);
                                        }
                                    }
                                    else
                                    {
                                        recuentoTabla.update++;
                                    }
                                }
                            }
                            // Every row of the delete-log table deletes the main-table rows whose
                            // _IdLogBorrar column equals the captured id; errors are ignored and
                            // such a row is not counted.
                            if (str == tipoServicio._TablaLogBorrar && idBorrado != null)
                            {
                                try
                                {
                                    string consultaBorrado = UtilsDB.CreaDelete(tipoServicio._TablaDatosCliente, idBorrado, tipoServicio._IdLogBorrar);
                                    bDD.EjecutarConsultaSQL(consultaBorrado);
                                    recuentoTabla.delete++;
                                }
                                catch
                                {
                                }
                            }
                            // A matched row is removed from both lists at the same index, which
                            // keeps idsLocales and tablaLocal.Rows aligned for the next lookup and
                            // leaves only unmatched local rows behind.
                            if (indiceLocal > -1 && tablaLocal.Rows.Count > indiceLocal)
                            {
                                tablaLocal.Rows.RemoveAt(indiceLocal);
                                idsLocales.RemoveAt(indiceLocal);
                            }
                        }
                        // Local rows of ordinary tables that were not in the incoming data are
                        // deleted in one batch; the main table and the delete log are left alone,
                        // and the main table is deleted from only through log entries.
                        if (str != tipoServicio._TablaLogBorrar && str != tipoServicio._TablaDatosCliente)
                        {
                            recuentoTabla.delete = idsLocales.Count;
                            StringBuilder stringBuilder = new StringBuilder();
                            if (idsLocales.Count > 0)
                            {
                                foreach (object id in idsLocales)
                                {
                                    // The cast requires integer ids here, and the key column is
                                    // always named "ID" for this delete.
                                    stringBuilder.AppendLine(UtilsDB.CreaDelete(str, (int)id, "ID"));
                                }
                                bDD.EjecutarConsultaSQL(stringBuilder.ToString());
                            }
                        }
                        total += recuentoTabla;
                        if (Log != null)
                        {
                            Log(string.Format("Creados {0}, actualizados {1}, borrados {2}", recuentoTabla.create, recuentoTabla.update, recuentoTabla.delete));
                        }
                    }
                }
                // Set after all the additions, because operator+ would have reset it to zero.
                total.rowcolumn = stampMaximo;
                return total;
            }
        }

        /// <summary>
        /// Builds a 9-byte message whose first byte stays zero and whose bytes 1 to 8 hold the
        /// stamp in the machine's byte order.
        /// </summary>
        public static byte[] SendStamp(long stamp)
        {
            byte[] mensaje = new byte[9];
            BitConverter.GetBytes(stamp).CopyTo(mensaje, 1);
            return mensaje;
        }
        /// <summary>
        /// Runs a SELECT built from the Tabla description. Campos, when given, replaces the default
        /// column list; stamp adds a stamp condition; IDEmpresa above zero filters by company.
        /// soloCliente joins LAV_CambiosCliente and filters on EsBorrado. A new BDDataContext is
        /// created when dc is null.
        /// </summary>
        public static DataTable LeeTabla(UtilsDB.Tabla t, BDDataContext dc, string tipo, bool soloCliente = false, bool esBorrado = false)
        {
            string nombreTabla = string.Empty;
            nombreTabla = t.Nombre;
            string[] campos = t.Campos;
            long? stamp = t.stamp;
            int? idEmpresa = t.IDEmpresa;
            if (dc == null)
            {
                dc = new BDDataContext();
            }
            // tipo "GUN" reads only id and nombre; any other tipo reads every column unless Campos
            // is set.
            string columnas = ((tipo == "GUN" ? true : false) ? "id, nombre" : "*");
            if (campos != null)
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < campos.Length; i++)
                {
                    string campo = campos[i];
                    stringBuilder.Append(campo).Append(",");
                }
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
                columnas = stringBuilder.ToString();
            }
            // These tables always bring their extra columns along when an explicit list is used;
            // "*" already includes them.
            if (nombreTabla == "LAV_Color" && !columnas.Contains("Color") && !columnas.Contains("*"))
            {
                columnas = columnas + ",Color";
            }
            if (nombreTabla == "LAV_TipoAntenaLog" && !columnas.Contains("TablaAsociada") && !columnas.Contains("*"))
            {
                columnas = columnas + ",TablaAsociada,Error";
            }
            string consulta = string.Format("select {0} from {1}", columnas, nombreTabla);
            string condicion = "";
            if (stamp.HasValue)
            {
                string columnaStamp = " stamp";
                // A negative stamp selects older rows and any other value newer ones: stamp 100
                // gives " stamp>100", and -1 gives " stamp<-1".
                condicion = string.Concat(columnaStamp, (stamp.GetValueOrDefault() < 0 ? true : !stamp.HasValue) ? "<" : ">", stamp);
            }
            if (soloCliente)
            {
                // The alias t is added so the join condition can name the table's IDTag.
                consulta = consulta + " t JOIN LAV_CambiosCliente cc on cc.IDTag = t.IDTag";
                if (condicion.Length > 0)
                {
                    condicion = condicion + " and ";
                }
                condicion = condicion + "cc.EsBorrado = " + (esBorrado ? "1" : "0");
            }
            else if (nombreTabla == "LAV_Prenda")
            {
                if (condicion.Length > 0)
                {
                    condicion = condicion + " and ";
                }
                // Without the client-changes join, LAV_Prenda skips rows flagged AltaEnCliente,
                // giving for example "select * from LAV_Prenda where AltaEnCliente <> 1 and
                // IDEmpresa = 3".
                condicion = condicion + "AltaEnCliente <> 1";
            }
            if (idEmpresa.HasValue && idEmpresa.GetValueOrDefault() > 0)
            {
                if (condicion.Length > 0)
                {
                    condicion = condicion + " and ";
                }
                condicion = condicion + "IDEmpresa = " + idEmpresa;
            }
            if (!string.IsNullOrEmpty(condicion))
            {
                consulta = consulta + " where " + condicion;
            }
            return dc.EjecutarConsultaSQL(consulta);
        }

        /// <summary>
        /// Writes one table in the format LeeDatosIni reads: name line, row count line, then one
        /// line per value in column order. An "ID" entry writes only the company id as its count
        /// line. Text is joined with AppendUnixLine, so every line ends in '\n'.
        /// </summary>
        public static StringBuilder TextoTabla(UtilsDB.Tabla t, BDDataContext dc, string tipo, bool soloCliente = false, bool esBorrado = false, bool demo = false)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (t.Nombre == "ID")
            {
                // For "GUN" the id comes from the last import rather than from the entry itself.
                int? idEmpresa = tipo == "GUN" ? (int?)_IdEmpresa : t.IDEmpresa;
                UtilsDB.AppendUnixLine(UtilsDB.AppendUnixLine(stringBuilder, t.Nombre), idEmpresa.ToString());
                return stringBuilder;
            }
            DataTable dataTables = UtilsDB.LeeTabla(t, dc, tipo, soloCliente, esBorrado);
            int count = dataTables.Rows.Count;

            // The count line is capped as well, so the reader expects exactly the number of rows
            // that are written.
            if (count > DEMO_TAG_LIMIT && demo && t.Nombre == "VLAV_Prenda")
                count = DEMO_TAG_LIMIT;

            UtilsDB.AppendUnixLine(UtilsDB.AppendUnixLine(stringBuilder, t.Nombre), count.ToString());
            for (int i = 0; i < count; i++)
            {
                object[] itemArray = dataTables.Rows[i].ItemArray;
                for (int j = 0; j < itemArray.Length; j++)
                {
                    object valor = itemArray[j];
                    // DBNull values print as empty lines; binary values, the stamp columns, are
                    // written as numbers so the reader can parse them with long.Parse.
                    if (!(valor is byte[]))
                    {
                        UtilsDB.AppendUnixLine(stringBuilder, valor.ToString());
                    }
                    else
                    {
                        // Binary stamps are written as numbers rather than as raw bytes.
                        long valorStamp = UtilsDB.ReverseByteArray(valor);
                        UtilsDB.AppendUnixLine(stringBuilder, valorStamp.ToString());
                    }
                }
            }
            // The replacement works on the whole text, so both the name line and any value
            // containing VLAV_Persona come out as PAC_Persona.
            if (stringBuilder.ToString().Contains("VLAV_Persona"))
                return new StringBuilder(stringBuilder.ToString().Replace("VLAV_Persona", "PAC_Persona"));
            return stringBuilder;
        }

        /// <summary>
        /// Wraps plain table names into Tabla entries and gives an "ID" entry the company id idEmp;
        /// demo mode is always off on this path.
        /// </summary>
        public static StringBuilder TextoTablas(string[] tablas, int idEmp, string _tipo, bool soloCliente = false, bool esBorrado = false)
        {
            UtilsDB.Tabla[] tablaArray = new UtilsDB.Tabla[tablas.Length];
            for (int i = 0; i < tablas.Length; i++)
            {
                tablaArray[i] = new UtilsDB.Tabla(tablas[i]);
                if (tablaArray[i].Nombre == "ID")
                {
                    tablaArray[i].IDEmpresa = new int?(idEmp);
                }
            }
            return UtilsDB.TextoTablas(tablaArray, _tipo, soloCliente, esBorrado, false);
        }

        /// <summary>
        /// Concatenates the blocks of all tables in order over one BDDataContext, which is disposed
        /// once the text is built.
        /// </summary>
        public static StringBuilder TextoTablas(UtilsDB.Tabla[] tablas, string tipo, bool soloCliente = false, bool esBorrado = false, bool demo = false)
        {
            StringBuilder stringBuilder = new StringBuilder();
            using (BDDataContext bDD = new BDDataContext())
            {
                UtilsDB.Tabla[] tablaArray = tablas;
                for (int i = 0; i < tablaArray.Length; i++)
                {
                    UtilsDB.Tabla tabla = tablaArray[i];
                    stringBuilder.Append(UtilsDB.TextoTabla(tabla, bDD, tipo, soloCliente, esBorrado, demo));
                }
            }
            return stringBuilder;
        }


        /// <summary>
        /// Runs an INSERT for one incoming row and returns null on success or the SQL text on
        /// failure, so the caller can log it.
        /// </summary>
        private static string CreaDatosInsert(string tabla, DataColumnCollection cols, string[] datos, BDDataContext dc, TipoServicio ts)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Tables other than the main one keep the sender's ids, which needs IDENTITY_INSERT
            // around the statement; the main table leaves out its ID column and lets the database
            // assign it.
            bool conIdentidad = !UtilsDB.IsMainTable(tabla, ts);
            if (conIdentidad)
            {
                stringBuilder.Append("SET IDENTITY_INSERT ").Append(tabla).Append(" ON; ");
            }
            stringBuilder.Append(UtilsDB.CreaInsert(cols, datos, tabla, ts, !conIdentidad));
            if (conIdentidad)
            {
                stringBuilder.Append("SET IDENTITY_INSERT ").Append(tabla).Append(" OFF");
            }
            // Any exception counts as failure; the exception itself is dropped and only the
            // statement is returned.
            try
            {
                dc.EjecutarConsultaSQL(stringBuilder.ToString());
            }
            catch (Exception)
            {
                return stringBuilder.ToString();
            }
            return null;
        }

        /// <summary>
        /// Same contract as CreaDatosInsert: null on success, the statement text on failure.
        /// </summary>
        private static string CreaDatosUpdate(string tabla, DataColumnCollection cols, string[] datos, BDDataContext dc, TipoServicio ts)
        {
            string consulta = UtilsDB.CreaUpdate(tabla, cols, datos, ts).ToString();
            try
            {
                dc.EjecutarConsultaSQL(consulta);
            }
            catch (Exception)
            {
                return consulta;
            }
            return null;
        }

        /// <summary>
        /// Builds a single-row delete with the id quoted and escaped, such as "DELETE FROM T WHERE
        /// ID='5'", whether the id is numeric or text.
        /// </summary>
        private static string CreaDelete(string tabla, object valorid, string nombreid = "ID")
        {
            StringBuilder stringBuilder = new StringBuilder("DELETE FROM ");
            stringBuilder.Append(tabla).AppendFormat(" WHERE {0}='{1}'", nombreid, UtilsDB.Escapa(valorid));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal: a'b becomes a''b.
        /// Null stays null.
        /// </summary>
        private static string Escapa(object valor)
        {
            return valor == null ? null : valor.ToString().Replace("'", "''");
        }

        /// <summary>
        /// OBJECT_ID returns null for unknown names, so the query yields 1 only when the object
        /// exists; an empty name is rejected without a query.
        /// </summary>
        private static bool ExisteTabla(BDDataContext dc, string tabla)
        {
            if (string.IsNullOrEmpty(tabla))
            {
                return false;
            }
            // Any object with this name makes the result 1, not only a table.
            DataTable dt = dc.EjecutarConsultaSQL(string.Concat("select case when OBJECT_ID(N'", UtilsDB.Escapa(tabla), "') is null then 0 else 1 end"));
            return dt.Rows.Count == 1 && Convert.ToInt32(dt.Rows[0][0]) == 1;
        }

        /// <summary>
        /// Builds "INSERT T (cols) VALUES(...)" in column order, leaving out stamp columns and, for
        /// the main table, its ID column. datos must be index-aligned with cols. Empty values
        /// become NULL and all others are quoted strings.
        /// </summary>
        private static StringBuilder CreaInsert(DataColumnCollection cols, string[] datos, string tabla, TipoServicio ts, bool noId)
        {
            StringBuilder stringBuilder = new StringBuilder("INSERT ");
            stringBuilder.Append(tabla).Append(" (");
            int indiceId = -1;
            int numColumnas = 0;
            foreach (DataColumn col in cols)
            {
                if (UtilsDB.IsMainIdOrStamp(col, tabla, ts))
                {
                    continue;
                }
                // With noId set, an id column in any other letter case is also left out, and its
                // position is remembered in indiceId.
                if (!noId || col.ColumnName.ToUpper() != "ID")
                {
                    stringBuilder.Append(col.ColumnName).Append(",");
                    numColumnas++;
                }
                else
                {
                    indiceId = numColumnas;
                }
            }
            stringBuilder.Remove(stringBuilder.Length - 1, 1).Append(") VALUES(");
            // Values are emitted for each column not skipped by IsMainIdOrStamp and whose index
            // differs from indiceId.
            for (int i = 0; i < datos.Length; i++)
            {
                if (!UtilsDB.IsMainIdOrStamp(cols[i], tabla, ts) && i != indiceId)
                {
                    string valor = null;
                    // Columns whose names start with "fecha" are parsed with the current culture
                    // and rewritten as yyyy-MM-dd, so a parsed value loses its time of day; text
                    // that does not parse is inserted as it is.
                    if (!cols[i].ColumnName.ToLower().StartsWith("fecha"))
                    {
                        valor = (string.IsNullOrEmpty(datos[i]) ? "NULL" : string.Concat("'", UtilsDB.Escapa(datos[i]), "'"));
                    }
                    else
                    {
                        // datos is changed in place, so the caller's row array holds the
                        // reformatted value afterwards.
                        if (DateTime.TryParse(datos[i], out DateTime dateTime))
                        {
                            datos[i] = dateTime.ToString("yyyy-MM-dd");
                            valor = "'" + datos[i] + "'";
                        }
                        else
                        {
                            valor = (string.IsNullOrEmpty(datos[i]) ? "NULL" : string.Concat("'", UtilsDB.Escapa(datos[i]), "'"));
                        }
                    }
                    stringBuilder.Append(valor).Append(",");
                }
            }
            stringBuilder.Remove(stringBuilder.Length - 1, 1).Append(");");
            return stringBuilder;
        }
        /// <summary>
        /// Builds "UPDATE T SET col='v',... WHERE key='v'". The first column is never set, stamp
        /// columns are skipped, and the column named idtag in any case is the key. With columns ID,
        /// IDTag, Nombre this gives "UPDATE T SET Nombre='x' WHERE IDTag='7'".
        /// </summary>
        private static StringBuilder CreaUpdate(string tabla, DataColumnCollection cols, string[] datos, TipoServicio ts)
        {
            StringBuilder stringBuilder = new StringBuilder("UPDATE ");
            stringBuilder.Append(tabla).Append(" SET ");
            int indiceIdTag = 0;
            // Starts at 1 because column 0 is the row key used for matching in LeeDatosIni.
            for (int i = 1; i < cols.Count; i++)
            {
                if (!UtilsDB.IsMainIdOrStamp(cols[i], tabla, ts))
                {
                    string columnName = cols[i].ColumnName;
                    // The idtag column is not assigned, only used as the WHERE key.
                    if (columnName.ToLower() == "idtag")
                    {
                        indiceIdTag = i;
                    }
                    else
                    {
                        string valor = null;
                        if (!columnName.ToLower().StartsWith("fecha"))
                        {
                            valor = (string.IsNullOrEmpty(datos[i]) ? "NULL" : string.Concat("'", UtilsDB.Escapa(datos[i]), "'"));
                        }
                        else
                        {
                            if (DateTime.TryParse(datos[i], out DateTime dateTime))
                            {
                                datos[i] = dateTime.ToString("yyyy-MM-dd");
                                valor = "'" + datos[i] + "'";
                            }
                            else
                            {
                                valor = (string.IsNullOrEmpty(datos[i]) ? "NULL" : string.Concat("'", UtilsDB.Escapa(datos[i]), "'"));
                            }
                        }
                        stringBuilder.Append(columnName).Append("=").Append(valor).Append(",");
                    }
                }
            }
            // When no idtag column exists, indiceIdTag stays 0 and the first column becomes the
            // key.
            stringBuilder.Remove(stringBuilder.Length - 1, 1).Append(" WHERE ").Append(cols[indiceIdTag].ColumnName).Append("='").Append(UtilsDB.Escapa(datos[indiceIdTag])).Append("'");
            return stringBuilder;
        }

        /// <summary>
        /// Every binary column counts as a stamp, so it is never inserted, updated or compared and
        /// is always serialized as a number.
        /// </summary>
        private static bool IsStamp(DataColumn col)
        {
            return col.DataType.Name == "Byte[]";
        }
        /// <summary>
        /// The main table is the service's client-data table; it is handled with its own id rules,
        /// id lookup, licence cap and deletion through the log table.
        /// </summary>
        private static bool IsMainTable(string tabla, TipoServicio ts)
        {
            return tabla == ts._TablaDatosCliente;
        }
        /// <summary>
        /// The column name must be exactly "ID"; other casings are not caught here.
        /// </summary>
        private static bool IsMainID(DataColumn col, string tabla, TipoServicio ts)
        {
            if (col.ColumnName == "ID")
            {
                return UtilsDB.IsMainTable(tabla, ts);
            }
            return false;
        }
        /// <summary>
        /// Columns the database fills itself, so they are left out of every generated INSERT and
        /// UPDATE.
        /// </summary>
        private static bool IsMainIdOrStamp(DataColumn col, string tabla, TipoServicio ts)
        {
            if (UtilsDB.IsMainID(col, tabla, ts))
            {
                return true;
            }
            return UtilsDB.IsStamp(col);
        }


        /// <summary>
        /// The main table is read with the service's client column list and a stamp of -1, which
        /// LeeTabla turns into the condition " stamp&lt;-1"; other tables are read in full.
        /// </summary>
        private static UtilsDB.Tabla PreparaTabla(string tabla, TipoServicio tipoServicio)
        {
            if (!(tabla == tipoServicio._TablaDatosCliente))
            {
                return new UtilsDB.Tabla(tabla);
            }
            return new UtilsDB.Tabla(tabla, tipoServicio._CamposCliente, new long?(-1), null);
        }

        /// <summary>
        /// Reverses the first eight bytes in place, so a big-endian stamp is read as the same
        /// number by BitConverter on a little-endian machine. A value that is not a byte array
        /// gives 0.
        /// </summary>
        private static long ReverseByteArray(object item)
        {
            byte[] bytes = item as byte[];
            if (bytes == null)
            {
                return 0;
            }
            // Only the first eight bytes are used, so the array must hold at least eight.
            Array.Reverse(bytes, 0, 8);
            return BitConverter.ToInt64(bytes, 0);
        }
        /// <summary>
        /// Describes what LeeTabla should read: table name, optional column list, optional stamp
        /// bound and optional company filter.
        /// </summary>
        public struct Tabla
        {
            /// <summary>
            /// Null means all columns, or id and nombre for tipo "GUN".
            /// </summary>
            public string[] Campos;

            /// <summary>
            /// Filters by company only when above zero; for an "ID" entry it is instead the id that
            /// TextoTabla writes.
            /// </summary>
            public int? IDEmpresa;

            public string Nombre;

            /// <summary>
            /// Null means no stamp filter; negative values select stamps below it and others select
            /// stamps above it.
            /// </summary>
            public long? stamp;
            public Tabla(string nombre)
            {
                this.Nombre = nombre;
                this.Campos = null;
                this.stamp = null;
                this.IDEmpresa = null;
            }

            public Tabla(string nombre, string[] campos, long? stamp = null, int? idEmpresa = null)
            {
                this.Nombre = nombre;
                this.Campos = campos;
                this.stamp = stamp;
                this.IDEmpresa = idEmpresa;
            }
        }
    }
}
