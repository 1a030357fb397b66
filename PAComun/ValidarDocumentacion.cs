using System.Text.RegularExpressions;

namespace PAComun
{
    /// <summary>Checks of identity documents.</summary>
    public static class ValidarDocumentacion
    {
        private const string LetrasControl = "TRWAGMYFPDXBNJZSQVHLCKE";

        /// <summary>A Spanish DNI (8 digits and its letter) or NIE (X, Y or Z, 7 digits and the letter), with the right
        /// control letter: the number modulo 23, the NIE's first letter read as 0, 1 or 2.</summary>
        public static bool ValidarDNI_NIE(string documento)
        {
            if (documento == null || !Regex.IsMatch(documento = documento.ToUpperInvariant(), "^([XYZ]\\d{7}|\\d{8})[A-Z]$"))
                return false;
            string numero = "XYZ".IndexOf(documento[0]) is int i && i >= 0 ? i + documento.Substring(1, 7) : documento.Substring(0, 8);
            return LetrasControl[int.Parse(numero) % 23] == documento[8];
        }
    }
}
