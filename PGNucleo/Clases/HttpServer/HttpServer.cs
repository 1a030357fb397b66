/*
 * Accepts TCP connections on a background thread and serves each one on its own thread.
 * HttpProcessor parses the request line, query string and headers, reads a POST body by
 * Content-Length, then calls the subclass's handler. That handler writes the answer through
 * WriteSuccess or WriteFailure and then WriteReponse, after which the output is flushed and the
 * socket closed. Stop closes the listener, so the blocking accept throws and the accept loop ends.
 * Any failure while handling a request is swallowed and the connection is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PGNucleo.Clases.HttpServer
{
    /// <summary>A small HTTP/1.x server on a TCP port: each connection is one request, handed to HandleGETRequest or
    /// HandlePOSTRequest (with the body) through an HttpProcessor that writes the answer.</summary>
    public abstract class HttpServer
    {
        protected int port;
        private TcpListener _Listener;
        private Thread _Hilo;

        protected HttpServer(int port)
        {
            this.port = port;
        }

        public void Start()
        {
            _Listener = new TcpListener(IPAddress.Any, port);
            _Listener.Start();
            // A background thread does not keep the process alive once the application's
            // foreground threads end.
            _Hilo = new Thread(Escuchar) { IsBackground = true };
            _Hilo.Start();
        }

        public void Stop()
        {
            _Listener?.Stop();
            _Listener = null;
        }

        private void Escuchar()
        {
            try
            {
                // The loop runs until Stop nulls and stops the listener; the exception this raises
                // in AcceptTcpClient is caught below and ends the thread silently.
                while (_Listener != null)
                {
                    TcpClient cliente = _Listener.AcceptTcpClient();
                    // cliente is declared inside the loop, so each lambda captures its own
                    // connection, and every request gets its own HttpProcessor and thread.
                    new Thread(() => new HttpProcessor(cliente, this).Process()) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        public abstract void HandleGETRequest(HttpProcessor p);

        public abstract void HandlePOSTRequest(HttpProcessor p, StreamReader inputData);
    }

    /// <summary>One request: its method, URL (HttpRequest), path (HttpPathInfo), query parameters and headers.</summary>
    public class HttpProcessor
    {
        private readonly TcpClient _Cliente;
        private readonly HttpServer _Servidor;
        private Stream _Entrada;
        private StreamWriter _Salida;
        private Dictionary<string, string> _Parametros = new Dictionary<string, string>();

        public string HttpMethod { get; private set; }
        public string HttpRequest { get; private set; }
        public string HttpPathInfo { get; private set; }
        public Dictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HttpProcessor(TcpClient cliente, HttpServer servidor)
        {
            _Cliente = cliente;
            _Servidor = servidor;
        }

        public void Process()
        {
            try
            {
                // Reading and writing share one network stream; reads go through this buffer, so
                // the POST body must be read from _Entrada, which may already hold bytes read past
                // the headers.
                _Entrada = new BufferedStream(_Cliente.GetStream());
                // UTF8Encoding(false) writes no byte-order mark, so the status line is the first
                // thing the client receives.
                _Salida = new StreamWriter(_Cliente.GetStream(), new UTF8Encoding(false));
                // "GET /x?a=1 HTTP/1.1" splits into method, target and version; a line with fewer
                // than two parts throws and the request is dropped.
                string[] linea = LeerLinea().Split(' ');
                HttpMethod = linea[0].ToUpperInvariant();
                HttpRequest = linea[1];
                int q = HttpRequest.IndexOf('?');
                // For example, "/datos?id=5&n=a+b" gives the path "/datos" and the parameters
                // id="5" and n="a b".
                HttpPathInfo = q < 0 ? HttpRequest : HttpRequest.Substring(0, q);
                if (q >= 0)
                    foreach (KeyValuePair<string, string> kv in ParseStringToDictionary(HttpRequest.Substring(q + 1), "&", "="))
                        _Parametros[kv.Key] = Uri.UnescapeDataString(kv.Value.Replace('+', ' '));
                // Headers end at the first empty line; end of stream also yields "" and stops the
                // loop.
                for (string h; (h = LeerLinea()) != "";)
                {
                    // A line with no colon, or one starting with a colon, is ignored; a repeated
                    // header keeps its last value.
                    int dp = h.IndexOf(':');
                    if (dp > 0)
                        HttpHeaders[h.Substring(0, dp).Trim()] = h.Substring(dp + 1).Trim();
                }
                if (HttpMethod == "POST")
                {
                    // A missing Content-Length gives an empty body; a non-numeric one throws, and
                    // the request is dropped without an answer.
                    int largo = HttpHeaders.TryGetValue("Content-Length", out string cl) ? int.Parse(cl) : 0;
                    byte[] cuerpo = new byte[largo];
                    // Read may return fewer bytes than asked, so this loop repeats until largo
                    // bytes have arrived or the stream ends; a short body leaves the remaining
                    // bytes as zero.
                    for (int leidos = 0, n; leidos < largo && (n = _Entrada.Read(cuerpo, leidos, largo - leidos)) > 0; leidos += n) { }
                    _Servidor.HandlePOSTRequest(this, new StreamReader(new MemoryStream(cuerpo), Encoding.UTF8));
                }
                else
                    _Servidor.HandleGETRequest(this);
                // The handlers only fill the StreamWriter's buffer; without this flush nothing
                // reaches the client before the socket closes.
                _Salida.Flush();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success and failure alike, so every connection is closed after a single
                // request.
                _Cliente.Close();
            }
        }

        private string LeerLinea()
        {
            StringBuilder sb = new StringBuilder();
            // Each byte becomes one char, so only single-byte text reads correctly; '\r' is
            // dropped, and '\n' or end of stream ends the line.
            for (int c; (c = _Entrada.ReadByte()) != -1 && c != '\n';)
                if (c != '\r')
                    sb.Append((char)c);
            return sb.ToString();
        }

        /// <summary>The query parameter's value, or null.</summary>
        public string GetParameter(string nombre) => _Parametros.TryGetValue(nombre, out string v) ? v : null;

        public void WriteSuccess(string contentType = "text/html")
        {
            // No Content-Length is sent; with HTTP/1.0 and Connection: close, the client takes the
            // closing of the socket as the end of the body.
            _Salida.Write("HTTP/1.0 200 OK\r\nContent-Type: " + contentType + "\r\nConnection: close\r\n\r\n");
        }

        public void WriteFailure()
        {
            _Salida.Write("HTTP/1.0 404 File not found\r\nConnection: close\r\n\r\n");
        }

        /// <summary>Writes the body of the answer.</summary>
        public void WriteReponse(string texto)
        {
            _Salida.Write(texto);
        }

        /// <summary>"k1=v1,k2=v2" split by the separators (the value keeps any further kv separator).</summary>
        public static Dictionary<string, string> ParseStringToDictionary(string texto, string separador, string separadorValor)
        {
            Dictionary<string, string> r = new Dictionary<string, string>();
            foreach (string par in texto.Split(new[] { separador }, StringSplitOptions.RemoveEmptyEntries))
            {
                // i > 0 skips pairs with no separator and pairs with an empty key; a repeated key
                // keeps its last value.
                int i = par.IndexOf(separadorValor, StringComparison.Ordinal);
                if (i > 0)
                    r[par.Substring(0, i)] = par.Substring(i + separadorValor.Length);
            }
            return r;
        }
    }
}
