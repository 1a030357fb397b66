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
        public static int DEMO_TAG_LIMIT = 20;
        public static StringBuilder AppendUnixLine(this StringBuilder sb, string line) => sb.Append(line).Append('\n');
        
        public static int _IdEmpresa = 0;

        public struct CUD
        {
            public int create;
            public int update;
            public int delete;
            public long rowcolumn;

            public CUD(int c, int u, int d)
            {
                this.create = c;
                this.update = u;
                this.delete = d;
                this.rowcolumn = 0;
            }

            public static CUD operator+(CUD c1, CUD c2)
            {
                return new CUD(c1.create + c2.create, c1.update + c2.update, c1.delete + c2.delete);
            }
        }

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

        public static UtilsDB.CUD LeeDatosIni(Action<string> Log, byte[] bytes, TipoServicio tipoServicio, bool tieneLicencia)
        {
            UtilsDB.CUD cUD;
            cUD = new UtilsDB.CUD();
            BDDataContext bDD = new BDDataContext();
            using (StreamReader streamReader = new StreamReader(new MemoryStream(bytes)))
            {
                long num = (long)0;
                while (!streamReader.EndOfStream)
                {
                    UtilsDB.CUD empresa;
                    empresa = new UtilsDB.CUD();
                    string str = streamReader.ReadLine();
                    string str1 = streamReader.ReadLine();
                    if (string.IsNullOrEmpty(str1))
                    {
                        str1 = "0";
                    }
                    int num1 = int.Parse(str1);
                    if (str == "ID")
                    {
                        _IdEmpresa = num1;
                        string str2 = string.Concat(new object[] { "select count(*) from ", tipoServicio._TablaEmpresa, " where id=", _IdEmpresa });
                        DataTable dataTables = bDD.EjecutarConsultaSQL(str2);
                        bool flag = dataTables.Rows.Count != 1;
                        if (!flag && (int)dataTables.Rows[0].ItemArray[0] == 0)
                        {
                            flag = true;
                        }
                        if (flag)
                        {
                            try
                            {
                                str2 = string.Concat(new object[] { "SET IDENTITY_INSERT ", tipoServicio._TablaEmpresa, " ON;insert into ", tipoServicio._TablaEmpresa, " (ID,Usuario,Nombre,Pass) values(", _IdEmpresa, ",'','',''); SET IDENTITY_INSERT ", tipoServicio._TablaEmpresa, " OFF;" });
                                bDD.EjecutarConsultaSQL(str2);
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
                            Log(string.Concat(str.Substring(4), ", Registros: ", num1));
                        }
                        if (!UtilsDB.ExisteTabla(bDD, str))
                        {
                            throw new InvalidDataException(string.Concat("Tabla desconocida: ", str));
                        }
                        DataTable dataTables1 = UtilsDB.LeeTabla(UtilsDB.PreparaTabla(str, tipoServicio), bDD, null, false, false);
                        int count = dataTables1.Columns.Count;
                        List<object> objs1 = new List<object>();
                        object obj = null;
                        List<string[]> strArrays = new List<string[]>();
                        for (int i = 0; i < num1; i++)
                        {
                            string[] strArrays1 = new string[count];
                            for (int j = 0; j < count; j++)
                            {
                                strArrays1[j] = streamReader.ReadLine();
                            }
                            strArrays.Add(strArrays1);
                        }
                        bool flag1 = UtilsDB.IsMainTable(str, tipoServicio);
                        if (flag1)
                        {
                            if (num1 > 0)
                            {
                                for (int k = 0; k <= (num1 - 1) / 1000; k++)
                                {
                                    string columnName = dataTables1.Columns[0].ColumnName;
                                    string str3 = "SELECT " + columnName + " FROM " + str + " WHERE " + columnName + " IN (";
                                    for (int l = k * 1000; l < (k + 1) * 1000 && l < num1; l++)
                                    {
                                        str3 = str3 + "'" + UtilsDB.Escapa(strArrays.ElementAt<string[]>(l)[0]) + "',";
                                    }
                                    str3 = str3.Substring(0, str3.Length - 1) + ")";
                                    foreach (DataRow row in bDD.EjecutarConsultaSQL(str3).Rows)
                                    {
                                        objs1.Add(row.ItemArray[0]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (DataRow dataRow in dataTables1.Rows)
                            {
                                objs1.Add(dataRow.ItemArray[0]);
                            }
                        }
                        for (int m = 0; m < num1; m++)
                        {
                            int num2 = 0;
                            int num3 = 0;
                            string str4 = "";
                            DataRow item = null;
                            bool flag2 = true;
                            bool flag3 = false;
                            string[] strArrays2 = strArrays.ElementAt<string[]>(m);
                            for (int n = 0; n < count; n++)
                            {
                                if (dataTables1.Columns[n].ColumnName.ToLower() == tipoServicio._IdLogBorrar.ToLower())
                                {
                                    obj = strArrays2[n].ToString();
                                }
                                if (n == 0)
                                {
                                    if (!int.TryParse(strArrays2[0], out num2))
                                    {
                                        str4 = strArrays2[0];
                                        num3 = objs1.IndexOf(str4);
                                    }
                                    else
                                    {
                                        num3 = objs1.IndexOf(num2);
                                    }
                                    flag2 = (flag3 = num3 >= 0);
                                    flag2 &= dataTables1.Rows.Count > num3;
                                    item = (flag2 ? dataTables1.Rows[num3] : null);
                                }
                                object obj1 = (item != null ? item.ItemArray[n] ?? "" : "");
                                if (dataTables1.Columns[n].ColumnName == "stamp")
                                {
                                    long num4 = long.Parse(strArrays2[n]);
                                    if (num4 > num)
                                    {
                                        num = num4;
                                    }
                                }
                                else if (flag2 && obj1.ToString() != strArrays2[n])
                                {
                                    flag2 = false;
                                }
                            }
                            if (!flag2 && str != tipoServicio._TablaLogBorrar)
                            {
                                if (!tieneLicencia && str == tipoServicio._TablaDatosCliente)
                                {
                                    try
                                    {
                                        int? nullable = bDD.EjecutarConsultaSQL("select count(*) from " + str).Rows[0].ItemArray[0] as int?;
                                        if (nullable.HasValue && nullable.Value > 9)
                                        {
                                            continue;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                if (!flag3)
                                {
                                    string str5 = UtilsDB.CreaDatosInsert(str, dataTables1.Columns, strArrays2, bDD, tipoServicio);
                                    if (!string.IsNullOrEmpty(str5))
                                    {
                                        if (Log != null)
                                        {
                                            Log(str5);
                                        }
                                    }
                                    else
                                    {
                                        empresa.create++;
                                    }
                                }
                                else
                                {
                                    string str6 = UtilsDB.CreaDatosUpdate(str, dataTables1.Columns, strArrays2, bDD, tipoServicio);
                                    if (!string.IsNullOrEmpty(str6))
                                    {
                                        if (Log != null)
                                        {
                                            Log(str6);
                                        }
                                    }
                                    else
                                    {
                                        empresa.update++;
                                    }
                                }
                            }
                            if (str == tipoServicio._TablaLogBorrar && obj != null)
                            {
                                try
                                {
                                    string str7 = UtilsDB.CreaDelete(tipoServicio._TablaDatosCliente, obj, tipoServicio._IdLogBorrar);
                                    bDD.EjecutarConsultaSQL(str7);
                                    empresa.delete++;
                                }
                                catch
                                {
                                }
                            }
                            if (num3 > -1 && dataTables1.Rows.Count > num3)
                            {
                                dataTables1.Rows.RemoveAt(num3);
                                objs1.RemoveAt(num3);
                            }
                        }
                        if (str != tipoServicio._TablaLogBorrar && str != tipoServicio._TablaDatosCliente)
                        {
                            empresa.delete = objs1.Count;
                            StringBuilder stringBuilder = new StringBuilder();
                            if (objs1.Count > 0)
                            {
                                foreach (object obj2 in objs1)
                                {
                                    stringBuilder.AppendLine(UtilsDB.CreaDelete(str, (int)obj2, "ID"));
                                }
                                bDD.EjecutarConsultaSQL(stringBuilder.ToString());
                            }
                        }
                        cUD += empresa;
                        if (Log != null)
                        {
                            Log(string.Format("Creados {0}, actualizados {1}, borrados {2}", empresa.create, empresa.update, empresa.delete));
                        }
                    }
                }
                cUD.rowcolumn = num;
                return cUD;
            }
        }

        public static byte[] SendStamp(long stamp)
        {
            byte[] numArray = new byte[9];
            BitConverter.GetBytes(stamp).CopyTo(numArray, 1);
            return numArray;
        }
        public static DataTable LeeTabla(UtilsDB.Tabla t, BDDataContext dc, string tipo, bool soloCliente = false, bool esBorrado = false)
        {
            string empresa = string.Empty;
            string empresa1 = string.Empty;
            int minValue;
            empresa = t.Nombre;
            empresa1 = tipo;
            string[] campos = t.Campos;
            long? stamp = t.stamp;
            int? nullable = t.IDEmpresa;
            if (dc == null)
            {
                dc = new BDDataContext();
            }
            string str = ((empresa1 == "GUN" ? true : false) ? "id, nombre" : "*");
            if (campos != null)
            {
                StringBuilder stringBuilder = new StringBuilder();
                string[] strArrays = campos;
                for (int i = 0; i < strArrays.Length; i++)
                {
                    string str1 = strArrays[i];
                    stringBuilder.Append(str1).Append(",");
                }
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
                str = stringBuilder.ToString();
            }
            if (empresa == "LAV_Color" && !str.Contains("Color") && !str.Contains("*"))
            {
                str = str + ",Color";
            }
            if (empresa == "LAV_TipoAntenaLog" && !str.Contains("TablaAsociada") && !str.Contains("*"))
            {
                str = str + ",TablaAsociada,Error";
            }
            string str2 = string.Format("select {0} from {1}", str, empresa);
            string str3 = "";
            if (stamp.HasValue)
            {
                string str4 = " stamp";
                long? nullable1 = stamp;
                long num = (long)0;
                str3 = string.Concat(str4, (nullable1.GetValueOrDefault() < num ? true : !nullable1.HasValue) ? "<" : ">", stamp);
            }
            if (soloCliente)
            {
                str2 = str2 + " t JOIN LAV_CambiosCliente cc on cc.IDTag = t.IDTag";
                if (str3.Length > 0)
                {
                    str3 = str3 + " and ";
                }
                str3 = str3 + "cc.EsBorrado = " + (esBorrado ? "1" : "0");
            }
            else if (empresa == "LAV_Prenda")
            {
                if (str3.Length > 0)
                {
                    str3 = str3 + " and ";
                }
                str3 = str3 + "AltaEnCliente <> 1";
            }
            int? nullable2 = nullable;
            minValue = 0;
            if (nullable2.HasValue && nullable2.GetValueOrDefault() > minValue)
            {
                if (str3.Length > 0)
                {
                    str3 = str3 + " and ";
                }
                str3 = str3 + "IDEmpresa = " + nullable;
            }
            if (!string.IsNullOrEmpty(str3))
            {
                str2 = str2 + " where " + str3;
            }
            return dc.EjecutarConsultaSQL(str2);
        }

        public static StringBuilder TextoTabla(UtilsDB.Tabla t, BDDataContext dc, string tipo, bool soloCliente = false, bool esBorrado = false, bool demo = false)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (t.Nombre == "ID")
            {
                int? nullable = tipo == "GUN" ? (int?)_IdEmpresa : t.IDEmpresa;
                UtilsDB.AppendUnixLine(UtilsDB.AppendUnixLine(stringBuilder, t.Nombre), nullable.ToString());
                return stringBuilder;
            }
            DataTable dataTables = UtilsDB.LeeTabla(t, dc, tipo, soloCliente, esBorrado);
            int count = dataTables.Rows.Count;

            if (count > DEMO_TAG_LIMIT && demo && t.Nombre == "VLAV_Prenda")
                count = DEMO_TAG_LIMIT;

            UtilsDB.AppendUnixLine(UtilsDB.AppendUnixLine(stringBuilder, t.Nombre), count.ToString());
            for (int i = 0; i < count; i++)
            {
                object[] itemArray = dataTables.Rows[i].ItemArray;
                for (int j = 0; j < itemArray.Length; j++)
                {
                    object obj = itemArray[j];
                    if (!(obj is byte[]))
                    {
                        UtilsDB.AppendUnixLine(stringBuilder, obj.ToString());
                    }
                    else
                    {
                        long num = UtilsDB.ReverseByteArray(obj);
                        UtilsDB.AppendUnixLine(stringBuilder, num.ToString());
                    }
                }
            }
            if (stringBuilder.ToString().Contains("VLAV_Persona"))
                return new StringBuilder(stringBuilder.ToString().Replace("VLAV_Persona", "PAC_Persona"));
            return stringBuilder;
        }

        public static StringBuilder TextoTablas(string[] tablas, int idEmp, string _tipo, bool soloCliente = false, bool esBorrado = false)
        {
            UtilsDB.Tabla[] tablaArray = new UtilsDB.Tabla[(int)tablas.Length];
            for (int i = 0; i < (int)tablas.Length; i++)
            {
                tablaArray[i] = new UtilsDB.Tabla(tablas[i]);
                if (tablaArray[i].Nombre == "ID")
                {
                    tablaArray[i].IDEmpresa = new int?(idEmp);
                }
            }
            return UtilsDB.TextoTablas(tablaArray, _tipo, soloCliente, esBorrado, false);
        }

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


        private static string CreaDatosInsert(string tabla, DataColumnCollection cols, string[] datos, BDDataContext dc, TipoServicio ts)
        {
            StringBuilder stringBuilder = new StringBuilder();
            bool flag = !UtilsDB.IsMainTable(tabla, ts);
            if (flag)
            {
                stringBuilder.Append("SET IDENTITY_INSERT ").Append(tabla).Append(" ON; ");
            }
            stringBuilder.Append(UtilsDB.CreaInsert(cols, datos, tabla, ts, !flag));
            if (flag)
            {
                stringBuilder.Append("SET IDENTITY_INSERT ").Append(tabla).Append(" OFF");
            }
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

        private static string CreaDatosUpdate(string tabla, DataColumnCollection cols, string[] datos, BDDataContext dc, TipoServicio ts)
        {
            string str = UtilsDB.CreaUpdate(tabla, cols, datos, ts).ToString();
            try
            {
                dc.EjecutarConsultaSQL(str);
            }
            catch (Exception)
            {
                return str;
            }
            return null;
        }

        private static string CreaDelete(string tabla, object valorid, string nombreid = "ID")
        {
            StringBuilder stringBuilder = new StringBuilder("DELETE FROM ");
            stringBuilder.Append(tabla).AppendFormat(" WHERE {0}='{1}'", nombreid, UtilsDB.Escapa(valorid));
            return stringBuilder.ToString();
        }

        private static string Escapa(object valor)
        {
            return valor == null ? null : valor.ToString().Replace("'", "''");
        }

        private static bool ExisteTabla(BDDataContext dc, string tabla)
        {
            if (string.IsNullOrEmpty(tabla))
            {
                return false;
            }
            DataTable dt = dc.EjecutarConsultaSQL(string.Concat("select case when OBJECT_ID(N'", UtilsDB.Escapa(tabla), "') is null then 0 else 1 end"));
            return dt.Rows.Count == 1 && Convert.ToInt32(dt.Rows[0][0]) == 1;
        }

        private static StringBuilder CreaInsert(DataColumnCollection cols, string[] datos, string tabla, TipoServicio ts, bool noId)
        {
            StringBuilder stringBuilder = new StringBuilder("INSERT ");
            stringBuilder.Append(tabla).Append(" (");
            int num = -1;
            int num1 = 0;
            foreach (DataColumn col in cols)
            {
                if (UtilsDB.IsMainIdOrStamp(col, tabla, ts))
                {
                    continue;
                }
                if (!noId || col.ColumnName.ToUpper() != "ID")
                {
                    stringBuilder.Append(col.ColumnName).Append(",");
                    num1++;
                }
                else
                {
                    num = num1;
                }
            }
            stringBuilder.Remove(stringBuilder.Length - 1, 1).Append(") VALUES(");
            for (int i = 0; i < (int)datos.Length; i++)
            {
                if (!UtilsDB.IsMainIdOrStamp(cols[i], tabla, ts) && i != num)
                {
                    string str = null;
                    if (!cols[i].ColumnName.ToLower().StartsWith("fecha"))
                    {
                        str = (string.IsNullOrEmpty(datos[i]) ? "NULL" : string.Concat("'", UtilsDB.Escapa(datos[i]), "'"));
                    }
                    else
                    {
                        if (DateTime.TryParse(datos[i], out DateTime dateTime))
                        {
                            datos[i] = dateTime.ToString("yyyy-MM-dd");
                            str = "'" + datos[i] + "'";
                        }
                        else
                        {
                            str = (string.IsNullOrEmpty(datos[i]) ? "NULL" : string.Concat("'", UtilsDB.Escapa(datos[i]), "'"));
                        }
                    }
                    stringBuilder.Append(str).Append(",");
                }
            }
            stringBuilder.Remove(stringBuilder.Length - 1, 1).Append(");");
            return stringBuilder;
        }
        private static StringBuilder CreaUpdate(string tabla, DataColumnCollection cols, string[] datos, TipoServicio ts)
        {
            StringBuilder stringBuilder = new StringBuilder("UPDATE ");
            stringBuilder.Append(tabla).Append(" SET ");
            int num = 0;
            for (int i = 1; i < cols.Count; i++)
            {
                if (!UtilsDB.IsMainIdOrStamp(cols[i], tabla, ts))
                {
                    string columnName = cols[i].ColumnName;
                    if (columnName.ToLower() == "idtag")
                    {
                        num = i;
                    }
                    else
                    {
                        string empty = null;
                        if (!columnName.ToLower().StartsWith("fecha"))
                        {
                            empty = (string.IsNullOrEmpty(datos[i]) ? "NULL" : string.Concat("'", UtilsDB.Escapa(datos[i]), "'"));
                        }
                        else
                        {
                            if (DateTime.TryParse(datos[i], out DateTime dateTime))
                            {
                                datos[i] = dateTime.ToString("yyyy-MM-dd");
                                empty = "'" + datos[i] + "'";
                            }
                            else
                            {
                                empty = (string.IsNullOrEmpty(datos[i]) ? "NULL" : string.Concat("'", UtilsDB.Escapa(datos[i]), "'"));
                            }
                        }
                        stringBuilder.Append(columnName).Append("=").Append(empty).Append(",");
                    }
                }
            }
            stringBuilder.Remove(stringBuilder.Length - 1, 1).Append(" WHERE ").Append(cols[num].ColumnName).Append("='").Append(UtilsDB.Escapa(datos[num])).Append("'");
            return stringBuilder;
        }

        private static bool IsStamp(DataColumn col)
        {
            return col.DataType.Name == "Byte[]";
        }
        private static bool IsMainTable(string tabla, TipoServicio ts)
        {
            return tabla == ts._TablaDatosCliente;
        }
        private static bool IsMainID(DataColumn col, string tabla, TipoServicio ts)
        {
            if (col.ColumnName == "ID")
            {
                return UtilsDB.IsMainTable(tabla, ts);
            }
            return false;
        }
        private static bool IsMainIdOrStamp(DataColumn col, string tabla, TipoServicio ts)
        {
            if (UtilsDB.IsMainID(col, tabla, ts))
            {
                return true;
            }
            return UtilsDB.IsStamp(col);
        }


        private static UtilsDB.Tabla PreparaTabla(string tabla, TipoServicio tipoServicio)
        {
            if (!(tabla == tipoServicio._TablaDatosCliente))
            {
                return new UtilsDB.Tabla(tabla);
            }
            return new UtilsDB.Tabla(tabla, tipoServicio._CamposCliente, new long?(-1), null);
        }

        private static long ReverseByteArray(object item)
        {
            byte[] numArray = item as byte[];
            if (numArray == null)
            {
                return (long)0;
            }
            Array.Reverse(numArray, 0, 8);
            return BitConverter.ToInt64(numArray, 0);
        }
        public struct Tabla
        {
            public string[] Campos;

            public int? IDEmpresa;

            public string Nombre;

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
