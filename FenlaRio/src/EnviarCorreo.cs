/*
 * Sends one HTML mail over SMTP. Each connection and address setting comes from its public
 * property when that property is set, and from a built-in default otherwise. The caller sets
 * whichever properties it needs and then calls Send. Each Get helper picks the property or its
 * default at the moment Send builds the client and the message. Send reports success as a bool and
 * writes a send failure's message to the console instead of throwing.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace FenlaRio
{
    internal class EnviarCorreo
    {
        public string Servidor { get; set; }
        public int Puerto { get; set; }
        public string Origen { get; set; }
        public string Destino { get; set; }
        public string Usuario { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Each Get helper treats null or empty as unset, and zero as unset for the port, so
        /// assigning an empty string also falls back to the default rather than sending an empty
        /// value.
        /// </summary>
        private string GetServidor()
        {
            if (!string.IsNullOrEmpty(Servidor))
            {
                return Servidor;
            }

            return ServidorDef;
        }
        private int GetPuerto()
        {
            if (Puerto != 0)
            {
                return Puerto;
            }

            return PuertoDef;
        }
        private string GetOrigen()
        {
            if (!string.IsNullOrEmpty(Origen))
            {
                return Origen;
            }

            return OrigenDef;
        }
        private string GetDestino()
        {
            if (!string.IsNullOrEmpty(Destino))
            {
                return Destino;
            }

            return DestinoDef;
        }
        private string GetUsuario()
        {
            if (!string.IsNullOrEmpty(Usuario))
            {
                return Usuario;
            }

            return UsuarioDef;
        }
        private string GetPassword()
        {
            if (!string.IsNullOrEmpty(Password))
            {
                return Password;
            }

            return PasswordDef;
        }

        /// <summary>
        /// These fallback values are used only when the matching property is unset.
        /// </summary>
        string ServidorDef = "smtp.mailhost.example";
        int PuertoDef = 25;
        string OrigenDef = "noreply@mailhost.example";
        string DestinoDef = "soporte@mailhost.example";
        string UsuarioDef = "<SMTP_USER>";
        string PasswordDef = "<SMTP_PASSWORD>";

        /// <summary>
        /// Starts with every property unset, so an instance used as-is sends with only the defaults
        /// above.
        /// </summary>
        public EnviarCorreo()
        {
            Servidor = null;
            Puerto = 0;
            Origen = null;
            Usuario = null;
            Password = null;
            Destino = null;
        }
        private void ResetearParametros()
        {
            Servidor = null;
            Puerto = 0;
            Origen = null;
            Usuario = null;
            Password = null;
            Destino = null;
        }
        /// <summary>
        /// Only exceptions from cliente.Send are caught. The MailAddress constructors run before
        /// the try, so a malformed origin or destination throws to the caller instead of returning
        /// false.
        /// </summary>
        public bool Send(string asunto, string mensaje)
        {
            SmtpClient cliente;
            MailMessage Correo;
            bool res = false;

            cliente = new SmtpClient();
            cliente.Host = GetServidor();
            cliente.Port = GetPuerto();
            // SSL is switched off, so the chosen server must accept a non-SSL connection on the
            // chosen port.
            cliente.EnableSsl = false;
            cliente.UseDefaultCredentials = false;

            cliente.Credentials = new NetworkCredential(GetUsuario(), GetPassword());
            Correo = new MailMessage();
            Correo.To.Add(new MailAddress(GetDestino()));
            Correo.From = new MailAddress(GetOrigen());
            Correo.Subject = asunto;

            Correo.Body = mensaje;

            // The body is marked as HTML, so mensaje is interpreted as markup by the receiving
            // client.
            Correo.IsBodyHtml = true;
            Correo.Priority = MailPriority.Normal;

            try
            {
                cliente.Send(Correo);
                res = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                res = false;
            }

            return res;
        }
    }
}
