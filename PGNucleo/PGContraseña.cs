using System;
using System.Security.Cryptography;
using System.Text;

namespace PGNucleo
{
    /// <summary>Users' passwords as they are kept (PGT_Usuarios.Password).</summary>
    public static class PGContraseña
    {
        /// <summary>SHA-256 of the UTF-8 text, in Base64.</summary>
        public static string Encriptar(string contraseña)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(contraseña ?? "")));
        }
    }
}
