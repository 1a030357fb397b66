using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Linq;

namespace ServicioIntegracionBelrimex.ComunicacionUDP
{
  class EventoUDP
  {
    public DateTime FechaRecepcion;
    public String ZonaOrigen;
    public String Evento;
  }

  /// <summary>
  /// Esta clase implementa la recepción de los encadenamientos UDP de BELRIMEX (Aviso de zona)
  /// </summary>
  class ServidorUDP
  {
    //Comm.
    private Socket _SocketUDP = null;
    private Thread _HebraRecepcion = null;

    private bool _Continuar = false;
    private int _PuertoUDP = 6345;
    private int _NumSegundosReintentoConexion = 2;
    private int _TiempoEsperaFinHebraRecepcion = 20000;

    private String _DireccionIP = null;

    private int _TamMensaje = 98;

    /// <summary>
    /// Constructor
    /// </summary>
    public ServidorUDP()
    {
      _SocketUDP = null;
      _HebraRecepcion = null;
      _Continuar = false;
    }

    /// <summary>
    /// Inicia la comunicación
    /// </summary>
    /// <param name="puertoUDP"></param>
    public void Start(String direccionIP, int puertoUDP)
    {
      _PuertoUDP = puertoUDP;
      _DireccionIP = direccionIP;

      _Continuar = true;

      _HebraRecepcion = new Thread(new ThreadStart(DoWork));
      _HebraRecepcion.Start();
    }

    /// <summary>
    /// Inicia la recepción del servidor UDP
    /// </summary>
    public void StartRecepcion()
    {
      // Retries the bind until it succeeds or Stop clears _Continuar. If _Continuar is cleared,
      // the method exits with _SocketUDP still null.
      while (_Continuar)
      {
        try
        {
          //Se crea el socket
          _SocketUDP = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
          // Broadcast is enabled so that notices sent to a broadcast address are accepted as well.
          _SocketUDP.EnableBroadcast = true;

          if (string.IsNullOrEmpty(_DireccionIP))
            _SocketUDP.Bind(new IPEndPoint(IPAddress.Any, _PuertoUDP));
          else
            _SocketUDP.Bind(new IPEndPoint(IPAddress.Parse(_DireccionIP), _PuertoUDP));

          if (InicioRecepcion != null) InicioRecepcion(DateTime.UtcNow, _DireccionIP, _PuertoUDP);

        }
        catch (Exception ex)
        {
          // The socket is disposed and set to null before the retry, so a half-created socket is
          // never reused.
          if (_SocketUDP != null) _SocketUDP.Dispose();
          _SocketUDP = null;

          if (ErrorInicioRecepcion != null)
          {
            ErrorInicioRecepcion(DateTime.UtcNow, String.Format("Error iniciando la recepción: {0}", ex.Message));
            ErrorInicioRecepcion(DateTime.UtcNow, String.Format("Reintento de conexión en {0} segundos", _NumSegundosReintentoConexion));
          }
          // The wait is _NumSegundosReintentoConexion * 1000 ms, 2000 ms with the default. Each
          // failed attempt raises ErrorInicioRecepcion twice.
          Thread.Sleep(_NumSegundosReintentoConexion * 1000);
          continue;
        }
        return;
      }
    }

    /// <summary>
    /// Pare de la recepción del servidor UDP
    /// </summary>
    public void StopRecepcion()
    {
      // Called both after reception errors and at the end of DoWork, so a repeated call with no
      // socket does nothing.
      if (_SocketUDP == null) return;

      _SocketUDP.Dispose();
      _SocketUDP = null;
    }

    /// <summary>
    /// Gestiona los errores de recepción e informa al cliente
    /// </summary>
    /// <param name="excepcion"></param>
    public void ProcesarExcepcionRecepcion(Exception excepcion)
    {
      // Length and format errors carry the received size and bytes. Any other exception is
      // reported with size 0 and a null buffer.
      if (excepcion is ExcepcionMensajeLongitudNoEsperada)
      {
        if (ErrorRecepcion != null)
        {
          ErrorRecepcion(DateTime.UtcNow, "Error recepcion:" + excepcion.Message, (excepcion as ExcepcionMensajeLongitudNoEsperada).TamMensaje, (excepcion as ExcepcionMensajeLongitudNoEsperada).Mensaje);
        }
      }
      else if (excepcion is ExcepcionMensajeFormatoIncorrecto)
      {
        if (ErrorRecepcion != null)
          ErrorRecepcion(DateTime.UtcNow, "Formato incorrecto:" + excepcion.Message, (excepcion as ExcepcionMensajeFormatoIncorrecto).TamMensaje, (excepcion as ExcepcionMensajeFormatoIncorrecto).Mensaje);
      }
      else
      {
        if (ErrorRecepcion != null)
          ErrorRecepcion(DateTime.UtcNow, "Excepción en proceso de recepcion:" + excepcion.Message, 0, null);
      }
    }

    /// <summary>
    /// Recibe un mensaje
    /// </summary>
    void DoWork()
    {
      StartRecepcion();

      // Each pass sleeps 16 ms before polling. While no full frame is queued, Recibir returns null
      // right away, so idle polling costs about 60 wake-ups per second.
      while (_Continuar)
      {
        //Se mantiene una espera de 16ms para evitar picos de tráfico. A priori es despreciable y evitaremos comportamientos "agresivos"
        Thread.Sleep(16);

        try
        {
          byte[] mensaje = Recibir();
          if (mensaje == null)
          {
            continue;
          }

          if (RecibidoMensaje != null) RecibidoMensaje(DateTime.UtcNow, mensaje);

          Procesar(mensaje);
        }
        catch (Exception ex)
        {
          // Any error, including one thrown by a RecibidoMensaje or RecibidoEvento subscriber, is
          // reported here. The socket is then rebuilt.
          ProcesarExcepcionRecepcion(ex);
          StopRecepcion();
          // If Stop was requested meanwhile, StartRecepcion leaves the socket null. The loop then
          // ends without calling Recibir.
          StartRecepcion();
        }
      }
      StopRecepcion();
    }

    /// <summary>
    /// Solicitar la detención de la comunicación
    /// </summary>
    /// <returns></returns>
    public void Stop()
    {
      //Detener la recepción
      _Continuar = false;
      // Waits up to _TiempoEsperaFinHebraRecepcion, 20000 ms, for DoWork to see the cleared flag.
      // Past that, the thread is aborted. Stop assumes Start has already created the thread.
      if (!_HebraRecepcion.Join(_TiempoEsperaFinHebraRecepcion))
        _HebraRecepcion.Abort();
    }

    /// <summary>
    /// Logica de recepcion de mensajed. Devuelve el mensaje recibido.
    /// Si la logitud es incorrecta o no es posible recibir el mensaje salta una excepción
    /// </summary>
    /// <returns></returns>
    public byte[] Recibir()
    {
      byte[] bResult = new byte[_TamMensaje];

      int iLength = 0;

      EndPoint originEP = new IPEndPoint(IPAddress.Any, 0);

      // Available counts every queued byte, not just one datagram, so this only skips polling
      // while fewer than 98 bytes wait. It does not prove that the next datagram is 98 bytes.
      if (_SocketUDP.Available < _TamMensaje)
        return null;

      // A datagram larger than the buffer makes ReceiveFrom throw a SocketException. A shorter one
      // returns its real length and leaves the rest of bResult zeroed.
      iLength = _SocketUDP.ReceiveFrom(bResult, ref originEP);

      // A length mismatch is raised as an exception, so DoWork reports it and then closes and
      // rebinds the socket.
      if (iLength != _TamMensaje)
        throw new ExcepcionMensajeLongitudNoEsperada(iLength, bResult);

      return bResult;
    }

    /// <summary>
    /// Devuelve si el servidor UDP está operativo
    /// </summary>
    public bool EstaFuncionando
    {
      get
      {
        // Reports true from Start until DoWork returns, including while the bind is still being
        // retried.
        if (_HebraRecepcion == null) return false;
        else return _HebraRecepcion.IsAlive;
      }
    }

    /// <summary>
    /// Se ha iniciado la recepción de paquetes UDP con belrimex
    /// </summary>
    public event NotificarInicioRecepcion InicioRecepcion;
    public delegate void NotificarInicioRecepcion(DateTime fechaUTC, String direccionIP, int puertoUDP);

    /// <summary>
    /// Se ha recibido un mensaje válido.
    /// </summary>
    public event NotificarRecepcionMensaje RecibidoMensaje;
    public delegate void NotificarRecepcionMensaje(DateTime fechaUTC, byte[] mensaje);

    /// <summary>
    /// Se ha recibido un evento
    /// </summary>
    public event NotificarRecepcionEvento RecibidoEvento;
    public delegate void NotificarRecepcionEvento(DateTime fechaUTC, EventoUDP evento);

    /// <summary>
    /// Se ha detectado un error en la recepción de un mensaje
    /// </summary>
    public event NotificarErrorRecepcion ErrorRecepcion;
    public delegate void NotificarErrorRecepcion(DateTime fechaUTC, String descripcionError, int tamMensaje, byte[] mensaje);

    /// <summary>
    /// Se ha producido un error I/O
    /// </summary>
    public event NotificarErrorInicioRecepcion ErrorInicioRecepcion;
    public delegate void NotificarErrorInicioRecepcion(DateTime fechaUTC, String descripcionError);

    /// <summary>
    /// Se ha finalizado la recepción del servidor UDP
    /// </summary>
    public event NotificarFinRecepcion FinRecepcion;
    public delegate void NotificarFinRecepcion(DateTime fechaUTC, String descripcion);

    /// <summary>
    /// Procesar el mensaje recibido.
    /// </summary>
    /// <param name="mensaje"></param>
    public void Procesar(byte[] mensaje)
    {
      // Recibir only returns 98-byte buffers, so this check matters only when Procesar is called
      // directly.
      if (mensaje.Count() != _TamMensaje)
        throw new ExcepcionMensajeLongitudNoEsperada(mensaje.Count(), mensaje);

      if (mensaje[0] != 0x02)
        throw new ExcepcionMensajeFormatoIncorrecto("El mensaje no empieza por 0x02", mensaje.Count(), mensaje);

      if (mensaje[_TamMensaje - 1] != 0x03)
        throw new ExcepcionMensajeFormatoIncorrecto("El mensaje no acaba por 0x03", mensaje.Count(), mensaje);

      ASCIIEncoding ascii = new ASCIIEncoding();
      // Bytes 63..77 hold the keyword. NUL padding is stripped, but spaces are not, so a
      // space-padded keyword fails the comparison.
      String clave = ascii.GetString(mensaje, 63, 15).Replace("\0", "");

      if (clave != "BELRIMEXIP")
        throw new ExcepcionMensajeFormatoIncorrecto("El mensaje no contiene la palabra clave <BELRIMEX>", mensaje.Count(), mensaje);

      // Without subscribers the frame is still checked in full, so format errors are reported even
      // when no event is built.
      if (RecibidoEvento == null)
        return;

      // Zone name in bytes 31..45 and event text in bytes 79..94. The 98-byte frame spans indexes
      // 0..97, with 0x02 at 0 and 0x03 at 97.
      String szNM = ascii.GetString(mensaje, 31, 15).Replace("\0", "");
      String szAD = ascii.GetString(mensaje, 79, 16).Replace("\0", "");

      EventoUDP evento = new EventoUDP();
      DateTime fechaRecepcion = DateTime.UtcNow;
      evento.FechaRecepcion = fechaRecepcion;
      evento.ZonaOrigen = szNM.Trim();
      evento.Evento = szAD.Trim();

      RecibidoEvento(fechaRecepcion, evento);
    }


  }
  class ExcepcionMensajeLongitudNoEsperada : Exception
  {
    public int TamMensaje;
    public byte[] Mensaje;

    public ExcepcionMensajeLongitudNoEsperada(int tamMensaje, byte[] mensaje) : base("Se ha recibido un mensaje con una longitud inesperada")
    {
      TamMensaje = tamMensaje;
      Mensaje = mensaje;
    }
  }
  class ExcepcionMensajeFormatoIncorrecto : Exception
  {
    public int TamMensaje;
    public byte[] Mensaje;

    public ExcepcionMensajeFormatoIncorrecto(String descripcion, int tamMensaje, byte[] mensaje) : base(descripcion)
    {
      TamMensaje = tamMensaje;
      Mensaje = mensaje;
    }
  }
}
