/*
 * Encrypts and decrypts console messages with AES, using a key and IV both derived from a text key
 * by SHA-256. Inicializar must run before either transform. Finalizar disposes the transforms and
 * makes EstaInicializado false, which ComunicacionTCP checks before sending or decrypting.
 * Outgoing text gets four random bytes in front and a \0 at the end, and the ciphertext is
 * returned as Base64 ASCII. On decryption the four leading bytes are skipped.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Servicio_IntegracionNX1071.Comunicacion.Dominio;

namespace Servicio_IntegracionNX1071.Comunicacion.Infraestructura
{
    public class EncriptacionSHA256 : IEncriptacion
    {
        bool _Inicializado = false;
        ICryptoTransform _Codificador = null;
        ICryptoTransform _Decodificador = null;

        #region interfaz IEncriptacion
        public bool EstaInicializado { get => _Inicializado; }
        public string DesencriptarMensaje(byte[] mensajeEncriptado)
        {
            int tamaño = mensajeEncriptado.Length;
            int desplazamiento = 0;

            // Zeros padding is not removed by the decryptor, so the returned text still ends in
            // the \0 terminator and the zero fill; the caller trims them.
            byte[] _mensajeDesencriptado = _Decodificador.TransformFinalBlock(mensajeEncriptado, desplazamiento, tamaño);

            // Skips the four random bytes EncriptarMensaje puts in front.
            string mensaje = Encoding.UTF8.GetString(_mensajeDesencriptado, 4, _mensajeDesencriptado.Length - 4);
            return mensaje;
        }

        public byte[] EncriptarMensaje(string mensaje)
        {
            // The \0 marks the real end of the text once zero padding is added.
            byte[] mensajeBytes = Encoding.UTF8.GetBytes(mensaje + "\0");
            byte[] mensajeRellenado = new byte[mensajeBytes.Length + 4];
            byte[] mensajeInicialiación = new byte[4];
            // Four random bytes lead each message, so repeated texts encrypt differently.
            using (RandomNumberGenerator generador = RandomNumberGenerator.Create())
                generador.GetBytes(mensajeInicialiación);
            Array.Copy(mensajeBytes, 0, mensajeRellenado, 4, mensajeBytes.Length);
            Array.Copy(mensajeInicialiación, 0, mensajeRellenado, 0, 4);

            // Example: "abc" is 4 bytes with the \0 and 8 with the prefix. 8 / 16 gives 0 full
            // blocks, so the loop below is skipped and the buffer is sized for 2 output blocks, 32
            // bytes.
            int cntBloques = mensajeRellenado.Length / _Codificador.InputBlockSize ;
            cntBloques = cntBloques + 2;
            byte[] mensajeEncriptado = new byte[_Codificador.OutputBlockSize *cntBloques ];  

            int size = mensajeRellenado.Length;
            int bufferPos = 0;
            int tempPos = 0;

            for (int i = 0; i < mensajeRellenado.Length / _Codificador.InputBlockSize; i++)
            {
                int processed = _Codificador.TransformBlock( mensajeRellenado, bufferPos, _Codificador.InputBlockSize, mensajeEncriptado , tempPos);
                bufferPos += _Codificador.InputBlockSize;
                size -= _Codificador.InputBlockSize;
                tempPos += processed;
            }

            // In the example, the remaining 8 bytes are zero-filled to one 16-byte block. Only
            // tempPos bytes, here 16, are Base64-encoded, giving 24 characters.
            byte[] processedData = _Codificador.TransformFinalBlock(mensajeRellenado, bufferPos, size);
            Array.Copy(processedData, 0, mensajeEncriptado, tempPos, processedData.Length);
            tempPos += processedData.Length;

            string strBase64 = Convert.ToBase64String(mensajeEncriptado,0,tempPos);
            byte[] strBase64Ascii = Encoding.ASCII.GetBytes(strBase64);
            return strBase64Ascii;
         
        }

        public void Finalizar()
        {
            if (_Codificador != null) { _Codificador.Dispose(); _Codificador = null; }
            if(_Decodificador !=null) { _Decodificador.Dispose(); _Decodificador = null; }
            _Inicializado = false;
        }
        /*
         inicializa el codificador y decodificador a partir de una clave
         */
        public void Inicializar(string key)
        {
            
            using (SHA256 sha256 = new SHA256Managed())
            {
                // The AES key is the 32-byte SHA-256 of the ASCII key text, which makes it
                // AES-256.
                byte[] claveMD5 = sha256.ComputeHash(Encoding.ASCII.GetBytes(key));
                AesManaged algoritmo = new AesManaged();
                //fijar relleno con ceros b8 00 00 00 en lugar de 7 veces el caracter menor b8 b8 b8 b8 b8 b8 b8, no da error el EN6900 al descencriptar si lo relleno a cero
                //en la simulación no recibe el último caracter si rellenamos con ceros y no añadimos el \0
                //añadido el caracter \0 y ahora si vemos el último caracter en al pasarela(este caracter se elimina al descrifrar)
                algoritmo.Padding = PaddingMode.Zeros;
                algoritmo.Key = claveMD5;
                // The IV is the first 16 bytes of the hash of that hash, so it depends only on the
                // key.
                claveMD5 = sha256.ComputeHash(claveMD5);
                byte[] iv = new byte[16];
                Array.Copy(claveMD5, iv, 16);
                algoritmo.IV = iv;
                _Codificador = algoritmo.CreateEncryptor();
                _Decodificador = algoritmo.CreateDecryptor();
            }
            // Set only after both transforms exist.
            _Inicializado = true;
        }
        #endregion
    }
}
