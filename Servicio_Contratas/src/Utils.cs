/*
 * Look-ups used by the contractor service. One maps entity type codes to resource strings, and two
 * query user emails with raw ADO.NET commands on the connection of a BDDataContext. Both queries
 * open the connection only if it is not already open and leave it open afterwards. Both read the
 * email from column 1 and skip empty values, then close the reader on success and before
 * rethrowing an error.
 */
using BD;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Net.Mail;
using PAComun.ServicioContratas;

namespace Servicio_Contratas
{
    public class Utils
    {
        /// <summary>
        /// Texto que se utiliza para representar a la entidad definida por el parámetro tipo
        /// </summary>
        /// <param name="tipo"></param>
        /// <returns></returns>
        public static string NombreEntidad(int tipo)
        {
            // Codes 1 to 4 map to work, company, employee and vehicle texts. For example, 3 gives
            // EntidadEmpleado, and any other value throws with the EntidadDesconocida text.
            switch (tipo)
            {
                case 1: return global::Servicio_Contratas.Properties.Resources.EntidadObra;
                case 2: return global::Servicio_Contratas.Properties.Resources.EntidadEmpresa;
                case 3: return global::Servicio_Contratas.Properties.Resources.EntidadEmpleado;
                case 4: return global::Servicio_Contratas.Properties.Resources.EntidadVehículo;
                default:
                    throw new Exception(global::Servicio_Contratas.Properties.Resources.EntidadDesconocida);
            }
        }

        /// <summary>
        /// Busca los emails de los usuarios asociados a la empresa, separados por ';'
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="idEmpresa"></param>
        /// <returns></returns>
        public static string BuscarEMailsEmpresa(BDDataContext dc, int idEmpresa)
        {
            StringBuilder sb = new StringBuilder();
            DbConnection conn = dc.Connection;
            // The connection belongs to dc. It is opened here when needed and never closed here.
            if (conn.State != System.Data.ConnectionState.Open)
                conn.Open();

            using (DbCommand command = conn.CreateCommand())
            {
                // Users are joined to their company links, so each link to idEmpresa yields one
                // row.
                command.CommandText = "SELECT u.id, u.email,e .IdEmpresa FROM AspNetUsers u, AspNetUserEmpresas e WHERE u.Id = e.ApplicationUser_Id AND e.IdEmpresa = " + idEmpresa;
                DbDataReader lector = command.ExecuteReader();
                try
                {
                    if (lector.HasRows)
                    {
                        while (lector.Read())
                        {
                            // A NULL email reads as DBNull, whose ToString is empty, so it is
                            // skipped.
                            if (String.IsNullOrEmpty(lector[1].ToString()) == false)
                            {
                                // The separator goes only between entries: two users give "a;b",
                                // and none give "".
                                if (sb.Length != 0) sb.Append(";");
                                sb.Append(lector[1].ToString());
                            }
                        }
                    }
                    // The reader is not in a using, so it is closed explicitly here and again in
                    // the catch before rethrowing.
                    lector.Close();
                    return sb.ToString();
                }
                catch (Exception)
                {
                    lector.Close();
                    throw;
                }
            }
        }

        /// <summary>
        /// Busca los emails de los usuarios administradores (usuarios sin empresa asociada)
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        public static List<string> BuscarListaAdmins(BDDataContext dc)
        {
            List<string> admins = new List<string>();
            DbConnection conn = dc.Connection;
            if (conn.State != System.Data.ConnectionState.Open)
                conn.Open();

            using (DbCommand command = conn.CreateCommand())
            {
                // Administrators are users with no row in AspNetUserEmpresas. One fixed account
                // address is excluded.
                command.CommandText = "SELECT u.id, u.email FROM AspNetUsers u WHERE u.id NOT IN " +
                " (SELECT ApplicationUser_Id FROM AspNetUserEmpresas) AND u.Email != 'admin@admin.com'";
                DbDataReader lector = null;
                try
                {
                    lector = command.ExecuteReader();

                    if (lector.HasRows)
                    {
                        while (lector.Read())
                        {
                            if (String.IsNullOrEmpty(lector[1].ToString()) == false)
                            {
                                // Emails are returned as a list, and the list is empty when no
                                // user matches.
                                admins.Add(lector[1].ToString());
                            }
                        }
                    }
                    lector.Close();
                    return admins;
                }
                catch
                {
                    lector.Close();
                    throw;
                }
            }
        }
    }
}
