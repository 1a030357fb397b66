using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SyteRen.Types;
using SyteRen.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace SyteRen.Services
{
    using Models;
    using PGNucleo;

    public class MirerixClient : IGeteable, IPosteable
    {
        private WebClient client;
        private Login _login = new Login();
        private string BaseUri = "https://demo.mirerix.es/api/index.php";
        private const string UriAccountLogin = "/account/login";

        private string _token;
        private DateTime _tokenExpirationTime;

        public MirerixClient(string urlBase, string user, string password)
        {
            // UTF-8 is set so accented names and notes survive both upload and download.
            client = new WebClient()
            {
                Encoding = Encoding.UTF8
            };
            BaseUri = urlBase;
            _login.UserName = user;
            _login.Password = password;
        }

        /// <summary>
        /// Comprueba la autenticación en Mirerix
        /// </summary>
        public void Login()
        {
           try
           {
                // Login
                Authentication authentication = JsonConvert.DeserializeObject<Authentication>(client.UploadString(BaseUri + UriAccountLogin, "POST", _login.ToJson()));

                // Mirerix - Después de hacer el login, hay que añadir el token en la cabecera de cliente
                client.Headers.Remove("x-mirerix-token");
                // Any previous token header is removed first, so a repeated login replaces the
                // header and does not add a second value.
                client.Headers.Add("x-mirerix-token", authentication.Token);
            }
            catch (WebException ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            } 
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Comprueba la autenticación en Mirerix
        /// </summary>
        public void Login(string baseUri, string userName, string password)
        {
            try
            {
                // This overload logs in with the given URL and credentials without storing them,
                // so later Get/Post calls still use the BaseUri set in the constructor.
                Login login = new Login();
                login.UserName = userName;
                login.Password = password;

                // Login
                Authentication authentication = JsonConvert.DeserializeObject<Authentication>(client.UploadString(baseUri + UriAccountLogin, "POST", login.ToJson()));

                // Mirerix - Después de hacer el login, hay que añadir el token en la cabecera de cliente
                client.Headers.Remove("x-mirerix-token");
                client.Headers.Add("x-mirerix-token", authentication.Token);
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Devuelve la información requerida del recurso requerido
        /// </summary>
        /// <typeparam name="T">Tipo de los elementos incluidos en la colección de respuesta</typeparam>
        /// <param name="resource">URI del recurso</param>
        /// <returns>Colección de tipo T con la respuesta</returns>
        public async Task<IEnumerable<T>> GetAsync<T>(string resource)
        {
            IEnumerable<T> collecction = new List<T>();
            try
            {
                Uri url = new Uri(BaseUri + resource);
                // On any failure the error is logged and rethrown to the caller.
                collecction = JsonConvert.DeserializeObject<IEnumerable<T>>(await client.DownloadStringTaskAsync(url));
            }
            catch (Exception ex)
            {
                PGLog.LogError("ERROR: SyteRen.Services.GetAsync - " +
                               "Resource: " + BaseUri + resource +
                               " - Mensaje: " + ex.Message, ex);
                throw;
            }
            return collecction;
        }

        /// <summary>
        /// Envia información y recibe respuesta del servicio web
        /// </summary>
        /// <typeparam name="I">Tipo de la clase que sera enviada</typeparam>
        /// <typeparam name="O">Tipo de la respuesta</typeparam>
        /// <param name="resource">URI del recurso</param>
        /// <param name="data"> Objeto a enviar</param>
        /// <returns>Objeto con la respuesta del servicio</returns>
        public async Task<O> PostAsync<I, O>(string resource, I data)
        {
            // On failure the error is logged and rethrown to the caller.
            O respuesta = default(O);
            string json = string.Empty;
            try
            {
                Uri url = new Uri(BaseUri + resource);
                // A public parameterless ToJson on the request type takes precedence over the
                // default serializer. The lookup uses the static type I, not the runtime type of
                // data.
                System.Reflection.MethodInfo serializeFunction = typeof(I).GetMethod("ToJson");
                if (serializeFunction != null)
                    json = (string)serializeFunction.Invoke(data, null);
                else
                    json = JsonConvert.SerializeObject(data);
                respuesta = JsonConvert.DeserializeObject<O>(await client.UploadStringTaskAsync(url, "POST", json));

            }
            catch (Exception ex)
            {
                // The logged message includes the request body, so credentials or resident data in
                // it end up in the log.
                PGLog.LogError("ERROR: SyteRen.Services.PostAsync - " +
                               "Resource: " + BaseUri + resource +
                               " - Datos: " + json +
                               " - Mensaje: " + ex.Message, ex);
                throw;
            }

            return respuesta;

        }
    }
}
