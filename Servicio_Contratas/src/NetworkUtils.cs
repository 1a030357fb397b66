/*
 * Static helpers that build HTML notification mails and send them over SMTP using settings held in
 * the shared Config. Sender and HdrLogin are built from Empresa. SendMail wraps the caller's body
 * between Header and Footer, and GenerateTable and NewLineToBR produce HTML fragments for that
 * body. Config must be assigned before SendMail or SenderAddress is used, because they read it
 * without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using PAComun.ServicioContratas;

namespace Servicio_Contratas
{
    public static class NetworkUtils
    {
        /// <summary>
        /// Shared by every mail member. Only Empresa tolerates a null value.
        /// </summary>
        public static ConfiguracionServicioContratas Config { get; set; }

        public static string Empresa
        {
            get {
                // With no config, Sender becomes "Portal web de Contratas de " with nothing after
                // it.
                if (Config != null) return Config.NombreEmpresa;
                else                return "";
            }
        }
        public static string Sender
        {
            get
            {
                return "Portal web de Contratas de " + Empresa;
            }
        }
        public static string HdrLogin
        {
            get
            {
                return "Datos de acceso al " + Sender;
            }
        }

        private static string SenderAddress
        {
            get {
                return NetworkUtils.Config.SmtpUser;
            }
        }

        private static string Header
        {
            get
            {
                // Opens the paragraph that Footer closes, so the caller's body ends up inside a
                // single <p>.
                return "<p>";
            }
        }

        private static string Footer
        {
            get
            {
                // Footer text embeds Sender, so it names the company from Config.
                return "</p><br/>" +
                        "<font size=\"1\">" +
                        "<p><b>Por favor, piense en el medioambiente antes de imprimir este e-mail.</p></b>\r\n            " +
                        "<p>Este mensaje y sus archivos adjuntos pueden contener información confidencial y están dirigidos exclusivamente a su destinatario.  Si Ud. no es el destinatario de este mensaje y lo ha recibido por error, debe prodecer a borrarlo inmediatamente.</p>\r\n            " +
                        "<p>Este mensaje ha sido generado automáticamente por el " + Sender + ". Por favor, no responda a este mensaje.</p></font>";
            }
        }

        public static string NewLineToBR(string input)
        {
            // Only '\n' is replaced. In "\r\n" input the '\r' stays in front of each <br/>.
            return input.Replace("\n", "<br/>");
        }
        public static string NewLineToBR(StringBuilder sb)
        {
            return NewLineToBR(sb.ToString());
        }

        /// <summary>
        /// Envía el mail pasado como parámetro con los datos del correo y la configuración SMTP adecuada
        /// </summary>
        /// <param name="to"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        public static string SendMail(IEnumerable<string> to,
                                      string subject,
                                      string body)
        {
            // Count() enumerates the sequence once here and foreach enumerates it again later. An
            // empty return value means the mail was sent, and non-empty text explains why it was
            // not.
            if (to.Count() == 0)
            {
                return "No hay destinatarios del correo";
            }


            string smtpUser = NetworkUtils.Config.SmtpUser;
            string smtpPass = NetworkUtils.Config.SmtpPass;
            string smtpHost = NetworkUtils.Config.SmtpHost;
            int smtpPort = NetworkUtils.Config.SmtpPort;


            MailMessage mail = new MailMessage();
            // The From address is the same SMTP user that authenticates below.
            mail.From = new MailAddress(smtpUser);
            mail.Subject = subject;
            mail.IsBodyHtml = true;
            // IsBodyHtml is set because Header, Footer and the body are HTML.
            mail.Body = Header + body + Footer;

            // The using disposes the message on every exit path, including the rethrow.
            using (mail)
            {
                // A malformed address makes MailAddress throw here, before the try, so none of the
                // SMTP diagnostics below are logged for it.
                foreach (var direccion in to) mail.To.Add(new MailAddress(direccion));

                SmtpClient smtp = new SmtpClient();
                smtp.UseDefaultCredentials = false;
                smtp.Host = smtpHost;
                smtp.Port = smtpPort;
                smtp.EnableSsl = NetworkUtils.Config.SmtpSSL;
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.Credentials = new NetworkCredential(smtpUser, smtpPass);
                // The timeout is in milliseconds, so 15 seconds.
                smtp.Timeout = 15000;

                try
                {
                    smtp.Send(mail);
                    return "";
                }
                catch (Exception ex)
                {
                    // Logs the connection settings to help diagnose the failure, then rethrows so
                    // the caller still sees the exception.
                    PGNucleo.PGLog.LogError("Error enviando el correo: ", ex);
                    PGNucleo.PGLog.LogInfo("Host: "               + smtp.Host);
                    PGNucleo.PGLog.LogInfo("port: "               + smtp.Port);
                    PGNucleo.PGLog.LogInfo("SSL: "                + smtp.EnableSsl);
                    PGNucleo.PGLog.LogInfo("Default credentials: " + smtp.UseDefaultCredentials);
                    PGNucleo.PGLog.LogInfo("Delivery method: "    + smtp.DeliveryMethod);
                    PGNucleo.PGLog.LogInfo("User: "               + smtpUser);
                    // Only a masked placeholder is logged, and an empty string when no password is
                    // configured.
                    PGNucleo.PGLog.LogInfo("Pass: "               + (string.IsNullOrEmpty(smtpPass) ? "" : "********"));
                    throw;
                }
            }

        }

        /// <summary>
        /// Genera una tabla con los datos pasados en content
        /// </summary>
        /// <param name="headers">Cabeceras de las columnas</param>
        /// <param name="content">Contenido a colocar en las filas.
        /// <para>NOTA: la función recorre la lista en profundidad, es decir,
        /// entra los elementos de la primera fila, luego los de la segunda y así sucesivamente</para></param>
        /// <param name="caption">Texto de la tabla</param>
        /// <returns></returns>
        public static StringBuilder GenerateTable(string[] headers,
                                                 List<string> content,
                                                 string caption="")
        {
            StringBuilder mainBody = new StringBuilder("<table cellspacing=\"0\" cellpadding=\"10\" border=\"0\" style=\"width: 100%;\">");

            // An empty headers array makes colCount zero, and the modulo below then throws
            // DivideByZeroException.
            int colCount = headers.Length;
            int length = content.Count;
            
            // Cells are filled row by row, so the cell count must be a multiple of the column
            // count. With 3 headers, 6 cells make two rows, and 7 cells throw.
            if (length % colCount != 0)
            {
                throw new Exception("Malformed table");
            }
            // A caption that is null, empty or a single space is omitted.
            if (!string.IsNullOrEmpty(caption) && caption != " ")
            {  
                mainBody.Append("<caption>").Append(caption).Append("</caption>");
            }
            // This header row is left open. It is closed by the "</tr>" written at the start of
            // the first data row, or by the final append when content is empty.
            mainBody.Append("<tr style=\"background-color: #d2d2ff;\">");

            foreach (var header in headers)
            {
                mainBody.Append("<th style=\"text-align: left;\">").Append(header).Append("</th>");
            }
                

            for (int i = 0; i < length; ++i)
            {
                // Each new row first closes the previous one.
                if (i % colCount == 0)
                {
                    mainBody.Append("</tr><tr");

                    /* para que se vea alternado */
                    if ((i % (2*colCount)) == 0) mainBody.Append(" style=\"background-color: #f2f2f2;\"");
                    
                    mainBody.Append(">");
                }

                // Cell and header text are inserted as given, so any markup in them becomes part
                // of the table.
                mainBody.Append("<td>").Append(content[i]).Append("</td>");
            }
            
            mainBody.Append("</tr></table>");

            return mainBody;
        }

        private static Random rnd = new Random();
        private static string symbols = "!$&?./+-";

    }
}
