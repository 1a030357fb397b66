/*
 * Turns a name, surname and seat either into an HTML preview or into a printer job.
 * UtilesPrevisualizacion cuts each field to a fixed character limit and wraps it in monospaced
 * HTML chosen by TipoEtiqueta. InterfazImpresoraTags builds a job from the shared BaseFile header,
 * one uppercased text command per field and a final "A" line holding the label count, then uploads
 * it over FTP. Each print call opens, uses and disposes its own FTP connection, so the connection
 * properties are the only state calls share.
 */
using System.Text;
using System;
using FluentFTP;
using System.Net;

namespace InterfazImpresoraTags
{
    public class UtilesPrevisualizacion
    {
        /// <summary>
        /// MaxCharsF4 limits the 15px preview lines and MaxCharsF5 limits the 18px ones.
        /// </summary>
        private const int MaxCharsF4 = 33;
        private const int MaxCharsF5 = 26;

        /// <summary>
        /// Keeps at most the first 33 characters: a 40-character string loses its last 7, and a
        /// shorter one comes back unchanged. A null argument throws on Length.
        /// </summary>
        public static string AjustarFuente4(string texto)
        {
            if (texto.Length > MaxCharsF4)
                return texto.Substring(0, MaxCharsF4);
            else
                return texto;
        }

        /// <summary>
        /// Same as AjustarFuente4 but with a 26-character limit, so a 30-character string keeps its
        /// first 26.
        /// </summary>
        public static string AjustarFuente5(string texto)
        {
            if (texto.Length > MaxCharsF5)
                return texto.Substring(0, MaxCharsF5);
            else
                return texto;
        }

        /// <summary>
        /// Only the fields a label type uses reach the body: Nombre ignores plaza, and Plaza
        /// ignores nombre and apellidos.
        /// </summary>
        public static string PrevisualizacionEtiqueta(TipoEtiqueta tipoEtiqueta, string nombre, string apellidos, string plaza)
        {
            var texto = "";
            // A value outside the three cases leaves texto empty, so the result is an empty body.
            switch (tipoEtiqueta)
            {
                case TipoEtiqueta.Nombre:
                    texto +=
                        "<pre style=\"font-family:'Consolas';font-size:18px\">" + UtilesPrevisualizacion.AjustarFuente5(nombre) + "</pre>"
                        + "<pre style=\"font-family:'Consolas';font-size:15px\">" + UtilesPrevisualizacion.AjustarFuente4(apellidos) + "</pre>"
                        ;
                    break;
                case TipoEtiqueta.NombrePlaza:
                    // One pre block holds all three lines, separated by Environment.NewLine, at
                    // 15px.
                    texto +=
                        "<pre style=\"font-family:'Consolas';font-size:15px\">"
                        + UtilesPrevisualizacion.AjustarFuente4(nombre) + Environment.NewLine
                        + UtilesPrevisualizacion.AjustarFuente4(apellidos) + Environment.NewLine
                        + UtilesPrevisualizacion.AjustarFuente4(plaza) + "</pre>";
                    break;
                case TipoEtiqueta.Plaza:
                    // A line break comes before the single larger seat line.
                    texto +=
                        "<br>"
                        + "<p style=\"font-family:'Consolas';font-size:18px\">" + UtilesPrevisualizacion.AjustarFuente5(plaza) + "</p>";
                    break;
            }
            return "<html><body>" + texto + "</body></html>";
        }

    }

    public enum TipoEtiqueta
    {
        Nombre,
        Plaza,
        NombrePlaza
    }

    public class ImpresoraTagsConexionException : Exception
    {
        public ImpresoraTagsConexionException() { }
    }

    public class InterfazImpresoraTags
    {
        public string FtpServerUrl { get; set; } = "10.70.11.180";
        public string User { get; set; } = "ftpprint";
        public string Password { get; set; } = "<password>";

        /// <summary>
        /// Header shared by all three print methods, which put it unchanged at the start of every
        /// job.
        /// </summary>
        private readonly string BaseFile = "m m" + Environment.NewLine +
                                     "J" + Environment.NewLine +
                                     "H 80" + Environment.NewLine +
                                     "S l1;0,0,23,25,84" + Environment.NewLine +
                                     "O R" + Environment.NewLine;

        public InterfazImpresoraTags(string ftpServerUrl, string user, string password)
        {
            FtpServerUrl = ftpServerUrl;
            User = user;
            Password = password;
        }

        public void ImprimirEtiquetasNombre(string nombre, string apellidos, int cantidad)
        {
            // For example, cantidad 3 makes the job end with the line "A 3".
            string messageToSend = BaseFile +
                                      "T 5,10,0,596,5;" + nombre.ToUpper() + Environment.NewLine +
                                      "T 5,18,0,596,4;" + apellidos.ToUpper() + Environment.NewLine +
                                      "A " + cantidad.ToString() + Environment.NewLine;

            ImprimirFichero(messageToSend);
        }

        public void ImprimirEtiquetasPlaza(string plaza, int cantidad)
        {
            // Same layout as ImprimirEtiquetasNombre but with a single uppercased seat line.
            string messageToSend = BaseFile +
                                      "T 5,15,0,596,5;" + plaza.ToUpper() + Environment.NewLine +
                                      "A " + cantidad.ToString() + Environment.NewLine;

            ImprimirFichero(messageToSend);
        }

        public void ImprimirEtiquetasNombreYPlaza(string nombre, string apellidos, string plaza, int cantidad)
        {
            // Three uppercased lines, each in its own text command, come before the count line.
            string messageToSend = BaseFile +
                                      "T 5,10,0,596,4;" + nombre.ToUpper() + Environment.NewLine +
                                      "T 5,15,0,596,4;" + apellidos.ToUpper() + Environment.NewLine +
                                      "T 5,20,0,596,4;" + plaza.ToUpper() + Environment.NewLine +
                                      "A " + cantidad.ToString() + Environment.NewLine;

            ImprimirFichero(messageToSend);
        }

        private void ImprimirFichero(string fileContent)
        {
            // The job is encoded as UTF-8 before upload.
            byte[] Messagebuffer = Encoding.UTF8.GetBytes(fileContent);

            try
            {
                // The using block disposes the client even when Connect or Upload throws.
                using (var client = new FtpClient(FtpServerUrl))
                {
                    client.Credentials = new NetworkCredential(User, Password);
                    client.Connect();
                    // Writes the job as tags.txt and replaces any file of that name; false tells
                    // FluentFTP not to create missing remote folders.
                    client.Upload(Messagebuffer, "tags.txt", FtpRemoteExists.Overwrite, false);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
