/*
 * Checks a person's identity document against the control-letter scheme used for Spanish DNI/NIE
 * numbers. The text is lower-cased and its trailing letter is split off. A leading x, y or z is
 * replaced by 0, 1 or 2, and the remaining eight characters are parsed as a number. That number
 * modulo 23 is mapped through CalcularCodigoControlNIFNIE to the expected letter. Any wrong
 * length, shape or parse failure returns false instead of throwing.
 */
using BD;
using PAComun;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Servicio_MigracionGaltevia.Tools
{
    public static class ExtensionToolsGaltevia
    {
        /// <summary>
        /// Documento must be non-null, because its Length is read before any other check is made.
        /// </summary>
        public static bool ValidarNumeroNIFNIE(this PAC_Persona persona)
        {
            string NIF = persona.Documento;

            // Only 9-character values pass, for example eight digits plus a letter, or x/y/z plus
            // seven digits plus a letter.
            if (NIF.Length == 9)
            {
                char letra;
                // Lower-cased so the comparison matches the lower-case letters returned by the
                // lookup table.
                string nif = string.Copy(NIF).ToLower();
                string letrasNIE = "xyz";
                if (Char.IsLetter(nif.Last()))
                {
                    letra = nif.Last();
                    // letra keeps the control letter, and nif is left with the eight characters
                    // that carry the number.
                    nif = nif.Remove(nif.Length - 1);

                    if (Char.IsLetter(nif.First()))
                    {
                        if (letrasNIE.Contains(nif.First()))
                        {
                            // The prefix letter becomes a digit while the length stays at eight;
                            // for example "x1234567l" becomes "01234567", and 1234567 % 23 = 19
                            // maps to 'l', so the check passes.
                            switch (nif.First())
                            {
                                case 'x':
                                    nif = nif.Remove(0, 1);
                                    nif = nif.Insert(0, "0");
                                    break;
                                case 'y':
                                    nif = nif.Remove(0, 1);
                                    nif = nif.Insert(0, "1");
                                    break;
                                case 'z':
                                    nif = nif.Remove(0, 1);
                                    nif = nif.Insert(0, "2");
                                    break;
                            }
                            // int.Parse throws on any letter or other non-digit character in the
                            // body, and the catch turns that into false; eight digits can never
                            // overflow an int.
                            try
                            {
                                int numero = int.Parse(nif);
                                int resto = numero % 23;
                                // A non-negative number gives a remainder from 0 to 22, so the
                                // lookup always returns a letter on this path.
                                char? codigoLetra = CalcularCodigoControlNIFNIE(resto);
                                if (codigoLetra != null && codigoLetra == letra)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            catch (Exception)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (Char.IsDigit(nif.First()))
                    {
                        // Plain DNI path: for example "12345678z" gives 12345678 % 23 = 14, which
                        // maps to 'z', so the check passes.
                        try
                        {
                            int numero = int.Parse(nif);
                            int resto = numero % 23;
                            char? codigoLetra = CalcularCodigoControlNIFNIE(resto);
                            if (codigoLetra != null && codigoLetra == letra)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Maps a remainder from 0 to 22 to its control letter in lower case; any other value
        /// returns null, which never equals a char.
        /// </summary>
        static char? CalcularCodigoControlNIFNIE(int resto)
        {
            switch (resto)
            {
                case 0:
                    return 't';
                case 1:
                    return 'r';
                case 2:
                    return 'w';
                case 3:
                    return 'a';
                case 4:
                    return 'g';
                case 5:
                    return 'm';
                case 6:
                    return 'y';
                case 7:
                    return 'f';
                case 8:
                    return 'p';
                case 9:
                    return 'd';
                case 10:
                    return 'x';
                case 11:
                    return 'b';
                case 12:
                    return 'n';
                case 13:
                    return 'j';
                case 14:
                    return 'z';
                case 15:
                    return 's';
                case 16:
                    return 'q';
                case 17:
                    return 'v';
                case 18:
                    return 'h';
                case 19:
                    return 'l';
                case 20:
                    return 'c';
                case 21:
                    return 'k';
                case 22:
                    return 'e';
                default:
                    return null;
            }
        }
    }
}
