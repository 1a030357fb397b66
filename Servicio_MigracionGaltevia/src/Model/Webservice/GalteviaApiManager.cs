/*
 * Wraps HTTP access to the remote REST API. The constructor fixes the base address, timeout and
 * key. Each call builds the relative path extension/key, and GET calls optionally add a slash plus
 * the URL-encoded JSON of the parameter dictionary. GetDataAsString returns the raw body,
 * GetDataAsType streams the body and deserializes each JSON object into T, and PostData sends the
 * parameters as multipart form fields. No call lets an exception out: failures become null, a
 * partial list or false.
 */
using System.Net.Http;
using System;
using System.IO;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using PAComun;

namespace Servicio_MigracionGaltevia.Model.Webservice
{
    public class GalteviaApiManager
    {
        /// <summary>
        /// One HttpClient per instance, reused by all three request methods.
        /// </summary>
        readonly HttpClient galteviaHttpClient;
        readonly string ApiKey;
        readonly bool devEnvironment;

        /// <summary>Base address of the API in place of the code's (setting URLGaltevia); null: the code's.</summary>
        public static string URLGaltevia { get; set; } = System.Configuration.ConfigurationManager.AppSettings["URLGaltevia"];

        public GalteviaApiManager(string apikey, double secondsTimeout, bool devEnvironment = false)
        {
            // A non-null URLGaltevia setting always wins; only when it is null does devEnvironment
            // choose between the two built-in addresses. Relative paths such as plantas/... are
            // resolved against this base, so its trailing slash matters: without it the last path
            // segment would be replaced.
            var baseAddress = URLGaltevia ?? (devEnvironment ? "https://dev.residencias.example/rest/" : "https://centros.residencias.example/rest/");
            galteviaHttpClient = new HttpClient()
            {
                BaseAddress = new Uri(baseAddress),
                Timeout = TimeSpan.FromSeconds(secondsTimeout)
            };
            ApiKey = apikey;
            this.devEnvironment = devEnvironment;            
        }
        private bool CertificateValidationBypass(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            var request = sender as HttpWebRequest;
            return request != null && string.Equals(request.RequestUri.Host, galteviaHttpClient.BaseAddress.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///     Realiza una conexión y obtiene datos de Galtevia en formato texto
        /// </summary>
        /// <param name="extension">Extensión de la URL. Ej: plantas</param>
        /// <param name="parametros">Parámetros adicionales de la petición web. Ej: fechamod</param>
        public async Task<string> GetDataAsString(string extension, Dictionary<string, string> parametros = null)
        {
            try
            {
                string extraparams = "";
                // The lifted comparison is false for both a null and an empty dictionary, so
                // neither adds a path segment.
                if (parametros?.Count > 0)
                {
                    // The whole dictionary travels as one path segment. Its JSON text is
                    // URL-encoded so braces, quotes and colons survive: {"fechamod":"x"} becomes
                    // %7B%22fechamod%22%3A%22x%22%7D.
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(parametros);
                    extraparams = '/' + WebUtility.UrlEncode(json);
                }
                if (devEnvironment)
                {
                    ServicePointManager.ServerCertificateValidationCallback +=
                               new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationBypass);
                }
                var response = await galteviaHttpClient.GetAsync(extension + '/' + ApiKey + extraparams).ConfigureAwait(false);
                // A non-success status throws here and ends up as null below, just like a timeout
                // or a network error.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Null stands for every kind of failure. TestConnection in the configuration class
                // relies on this and treats null or blank text as a failed connection.
                return null;
            }
        }

        /// <summary>
        ///     Realiza una conexión y obtiene datos de Galtevia en formato typado. Si hubo un error, retorna la lista con lo obtenido hasta entonces
        /// </summary>
        /// <param name="extension">Extensión de la URL. Ej: plantas</param>
        /// <param name="parametros">Parámetros adicionales de la petición web. Ej: fechamod</param>
        public async Task<List<T>> GetDataAsType<T>(string extension, Dictionary<string, string> parametros = null)
        {
            // Created before the try so both return paths hand back what was read so far, and
            // never null.
            List<T> dataList = new List<T>();
            try
            {
                string extraparams = "";
                if (parametros?.Count > 0)
                {
                    var json = JsonConvert.SerializeObject(parametros);
                    extraparams = '/' + System.Net.WebUtility.UrlEncode(json);
                }
                if (devEnvironment)
                {
                    ServicePointManager.ServerCertificateValidationCallback +=
                               new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationBypass);
                }
                var response = await galteviaHttpClient.GetAsync(extension + '/' + ApiKey + extraparams).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();
                var serializer = new JsonSerializer();
                // The body is read as a stream through JsonTextReader instead of as one string, so
                // a long list is never held as a single block of text.
                using (var s = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var sr = new StreamReader(s))
                using (var reader = new JsonTextReader(sr))
                {
                    // Each StartObject token is handed to the serializer, which consumes that
                    // object and everything nested in it; the loop then resumes after it. For a
                    // top-level array, each element becomes one T. An object that fails to
                    // deserialize is left out of the list and reading carries on.
                    while (reader.Read())
                    {
                        // deserialize only when there's "{" character in the stream
                        if (reader.TokenType == JsonToken.StartObject)
                        {
                            try
                            {
                                dataList.Add(serializer.Deserialize<T>(reader));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                return dataList;
            }
            catch (Exception)
            {
                // A bad status or a broken stream returns the items gathered up to that point. If
                // the request itself failed, that is an empty list.
                return dataList;
            }
        }

        /// <summary>
        /// Posts to extension/key with no query segment. Returns true for any success status and
        /// false for any exception, including the one a null parametros raises in the foreach.
        /// </summary>
        public async Task<bool> PostData(string extension, Dictionary<string, string> parametros = null)
        {
            if (devEnvironment)
            {
                ServicePointManager.ServerCertificateValidationCallback +=
                           new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationBypass);
            }
            try
            {
                var form = new MultipartFormDataContent();
                // Each dictionary entry becomes one text part named by its key.
                foreach(var param in parametros)
                {
                    var content = new StringContent(param.Value);
                    form.Add(content, param.Key);
                }
                var response = await galteviaHttpClient.PostAsync(extension + '/' + ApiKey,form).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                string resultado = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
