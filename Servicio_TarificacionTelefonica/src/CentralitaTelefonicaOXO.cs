/*
 * Connects to a telephone exchange through a CAP service session, pulls call tickets one at a
 * time, and saves billable calls to the database. Conectar must run first, because it creates ser
 * and sets idSesion, and every later call uses both. BucleComunicacion asks for one ticket and
 * hands its XML text to ProcesarMensaje. ProcesarMensaje reads the ticket's fields with
 * DaNodoNombre and calls deleteCurrentTicket with the ticket's checksum when it rejects the ticket
 * or after the call is stored. ProcesarMensaje returns 1 whenever it returns.
 */
using System;
using CAPService.AlcXMLCAPService;
using System.Data.SqlClient;
using PGNucleo;
using System.Xml;
using PAComun.Clases.ServicioTarificacionTelefonica;

namespace Servicio_TarificacionTelefonica
{
    public partial class CentralitaTelefonicaOXO : CentralitaTelefonica
    {
        /// <summary>
        /// Service proxy created in Conectar and reused for every later request, so it must be set
        /// before BucleComunicacion or Desconectar run.
        /// </summary>
        private CAPService.CAPService ser;
        /// <summary>
        /// Session handle filled by login through its ref parameter, then passed to getTicket,
        /// deleteCurrentTicket and logout.
        /// </summary>
        private int idSesion;


        #region Implementacion de propiedades y metodos abstractos

        public override PAComun.Clases.ServicioTarificacionTelefonica.TipoCentralita GetTipoCentralita
        {
            get { return TipoCentralita.OXO; }
        }

        #region Consexion a la centralita
       
        public override void Conectar(int tiempo)
        {
            // Connection data comes from Configuracion, so the service configuration must be
            // loaded before connecting.
            if (Configuracion == null)
            { 
                throw new Exception(Properties.Resources.Servicio_TarificacionTelefonica_NoHaCargadoLaConfiguracionDelServicio);
            }

            

            ser= new CAPService.CAPService();
            CAPStatus res= ser.SetConnectionParameters(Configuracion.DireccionIP,Configuracion.Usuario,Configuracion.Password , true,"","","","");
           
            // Reset before login writes the new session handle back through ref.
            idSesion=0;
            res= ser.login(Configuracion.Usuario,Configuracion.Password ,100, ref idSesion);
           

            // Only the login status decides the outcome; any value other than ACC_OK throws with
            // the status name appended to the message.
            if (res != CAPStatus.ACC_OK)
            {
                throw new Exception(Properties.Resources.Centralita_Alcatel_OXO_SeHaProducidoUnErrorDeTipo+" " + res.ToString());
            }
            
        }

        public override void Desconectar()
        {
            // Ends the session opened by Conectar and throws with the status text if the service
            // does not answer ACC_OK.
            CAPStatus res = ser.logout(idSesion);

            if (res != CAPStatus.ACC_OK)
            {
                throw new Exception("***ERROR al desconectar de la centralita***: " + res.ToString());
            }

            
        }
        #endregion

        public override int TiempoEsperaBucle
        {
            get { return 10; }
        }

        #region Bucle comunicacion

        /// <summary>
        /// Each pass fetches at most one ticket, so a queue of N tickets needs N passes.
        /// </summary>
        public override void BucleComunicacion()
        {
            String ticket = "";
            PGLog.LogInfo(DateTime.Now.ToString() + ": Pidiendo mensaje");
            CAPStatus res = ser.getTicket(idSesion, ref ticket);
            // An empty queue ends the pass silently, without logging that a ticket was received.
            if (res == CAPStatus.ACP_NOMORE_RECORDS) //No hay mas mensajes en la cola
                return;
            // Logged for any status except ACP_NOMORE_RECORDS, including failures, but only ACC_OK
            // leads to processing.
            PGLog.LogInfo(DateTime.Now.ToString() + ": Ticket recibido");
            if (res == CAPStatus.ACC_OK)
            {
                PGLog.LogInfo(DateTime.Now.ToString() + ": Iniciando procesamiento de ticket");
                PGLog.LogInfo(DateTime.Now.ToString() + ticket);
                //Procesar el mensaje y actualizar el log de errores
                this.ProcesarMensaje(ticket);
                PGLog.LogInfo(DateTime.Now.ToString() + ": Ticket procesado");
            }
            
        }
        #endregion
        #region Procesamiento 

        public override int ProcesarMensaje(String mensaje)
        {
            // Holds the checksum once it is parsed, so the outer catch can delete a ticket that
            // failed later on. While it is still null, a failure leaves the ticket in the queue.
            int? checksumTicket = null;
            try
            {
                DateTime? FechaLlamada = null;
                DateTime? HoraLlamada = null;

                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(mensaje);
                }
                catch (Exception exc)
                {
                    //Existen algunos tickets mal formados.Eliminarlos inmediatamente
                    int indCheck1 = 0;
                    
                    // Finds the checksum by plain text search, because the XML could not be
                    // parsed. For example, with "<Checksum>42</Checksum>", indCheck1 moves just
                    // past the opening tag and tamaño is 2, giving 42. If a tag is missing,
                    // IndexOf gives -1, tamaño turns negative, and Substring throws into the outer
                    // catch without deleting anything.
                    indCheck1 = mensaje.IndexOf("<Checksum>");
                    int indCheck2 = mensaje.IndexOf("</Checksum>");
                    indCheck1=indCheck1 + "<Checksum>".Length;
                    int tamaño = indCheck2 - indCheck1;
                    int checksum= int.Parse(mensaje.Substring(indCheck1,tamaño));
                    ser.deleteCurrentTicket(idSesion,checksum);
                    PGLog.LogInfo(DateTime.Now.ToString() + ": ERROR 1");
                    PGLog.LogInfo(DateTime.Now.ToString() + exc.Message);
                    return 1;
                }
                // Only top-level nodes are scanned, and XML allows one root element, so each
                // message handles at most one CallAccounting element.
                foreach(var nodo in doc.ChildNodes)
                {
                    //Nos interesan nodos de CallAccounting
                    if(nodo is XmlElement && (nodo as XmlElement).Name=="CallAccounting")
                    {
                        //Datos que se guardarán en la base de datos
                        TipoLlamada tipoCGM = TipoLlamada.Saliente;
                        DateTime fecha;
                        string extSalida, extOrigen, nombreOrigen;
                        int segundos, importe;
                        int? codigoNegocio = null;
                        

                        String nombreUsuario ="";
                        //Obtenemos el checksum de la llamada
                        XmlElement nodoCheck = DaNodoNombre((nodo as XmlElement).ChildNodes,"Checksum");
                        // A ticket without a Checksum is skipped without deletion, because no
                        // checksum is available to delete it with.
                        if (nodoCheck==null)
                            continue;
                        int checksum = Int32.Parse(nodoCheck.InnerText);                        
                        checksumTicket = checksum;
                        //Comprobamos el tipo de llamada
                        nodoCheck = DaNodoNombre((nodo as XmlElement).ChildNodes,"TicketType");
                        // Only a TicketType of exactly "Call" is billable; anything else, or a
                        // missing node, is deleted and logged.
                        if(nodoCheck ==null ||nodoCheck.InnerText!="Call")
                        {
                            //Ticket no corresponde con tiquete de llamada,borrar el ticket
                            ser.deleteCurrentTicket(idSesion,checksum);
                            EnviarEventoLog(String.Format("***ERROR***: Llamada no tarificable({1}): TicketType = {0}",nodoCheck != null ? nodoCheck.InnerText : "null",checksum),false);
                            continue;
                        }

                        //Pasamos a comprobar el tipo de transaccion
                      nodoCheck = DaNodoNombre((nodo as XmlElement).ChildNodes,"CommunicationType");
                      if(nodoCheck ==null)
                      {
                          //Ticket no corresponde con tiquete de llamada,borrar el ticket
                            ser.deleteCurrentTicket(idSesion,checksum);
                            EnviarEventoLog(String.Format("***ERROR***: Llamada no tarificable({0}): CommunicationType = null",checksum),false);
                            continue;                            
                      }

                      //Identificar el tipo de llamada
                      if(nodoCheck.InnerText=="Outgoing") //Saliente
                      {                          
                          tipoCGM = TipoLlamada.Saliente;
                      }
                      else if(nodoCheck.InnerText=="OutgoingTransfer") //Saliente transferida
                      {
                          tipoCGM = TipoLlamada.SalienteTransferida;
                      }
                      else if(nodoCheck.InnerText=="IncomingTransfer") //Entrante
                      {
                          tipoCGM = TipoLlamada.Entrante;
                      }
                      else
                      {
                          // Any other communication type is deleted with no log entry.
                          ser.deleteCurrentTicket(idSesion,checksum);
                          continue;
                      }
                        //Para las llamadas validas, recogemos los datos de la misma y los guardamos en la base de datos.
                        
                        //Obtenemos la fecha de la llamada
                        nodoCheck = DaNodoNombre((nodo as XmlElement).ChildNodes,"Date");
                        XmlElement nodoHora = DaNodoNombre((nodo as XmlElement).ChildNodes,"Time");
                        // A missing Date or Time logs both values and deletes the ticket. No
                        // continue is needed here, because the else branch holds all the remaining
                        // work.
                        if (nodoCheck == null || nodoHora == null)
                        {
                            EnviarEventoLog(String.Format("***ERROR***: Llamada no tarificable({1}): Date = {0}",nodoCheck != null ? nodoCheck.InnerText : "null",checksum), false);
                            EnviarEventoLog(String.Format("***ERROR***: Llamada no tarificable({1}): Time = {0}",nodoHora != null ? nodoHora.InnerText : "null",checksum), false);
                            ser.deleteCurrentTicket(idSesion,checksum);
                        }
                        else
                        {
                            try
                            {
                                FechaLlamada = DateTime.Parse(nodoCheck.InnerText);
                                HoraLlamada = DateTime.Parse(nodoHora.InnerText);
                                // Takes the day from the Date node and the time of day from the
                                // Time node and drops fractions of a second. DateTime.Parse
                                // follows the current culture, so the accepted date formats depend
                                // on the host settings.
                                fecha = new DateTime(FechaLlamada.Value.Year, FechaLlamada.Value.Month, FechaLlamada.Value.Day, HoraLlamada.Value.Hour, HoraLlamada.Value.Minute, HoraLlamada.Value.Second);
                            }
                            catch
                            {
                                ser.deleteCurrentTicket(idSesion,checksum);
                                // At this point nodoCheck still holds the Date node, so both raw
                                // strings are logged.
                                EnviarEventoLog("***ERROR***: No se puede determinar la hora de la llamada. Cadena recibida:" + nodoCheck.InnerText + " " + nodoHora.InnerText, false);
                                continue;
                            }
                            

                            //Obtenemos el numero al que se ha llamado
                            nodoCheck = DaNodoNombre((nodo as XmlElement).ChildNodes,"DialledNumber");
                            if (nodoCheck == null)
                            {
                                ser.deleteCurrentTicket(idSesion,checksum);
                                EnviarEventoLog(String.Format("***ERROR***: Llamada no tarificable({1}): DialledNumber = {0}","null",checksum), false);
                                continue;
                            }
                            // Kept as text, so leading zeros and symbols in the dialled number
                            // survive.
                            extSalida = nodoCheck.InnerText;

                            //Obtenemos la duración de la llamada en segundos
                            nodoCheck = DaNodoNombre((nodo as XmlElement).ChildNodes,"CallDuration");
                            if (nodoCheck == null)
                            {
                                ser.deleteCurrentTicket(idSesion,checksum);
                                EnviarEventoLog(String.Format("***ERROR***: Llamada no tarificable({1}): CallDuration = {0}","null",checksum), false);
                                continue;
                            }
                            String[] duracion = nodoCheck.InnerText.Split(':');
                            // A duration hour field of 24 or more is reduced by 24 only once. For
                            // example, "25:01:05" becomes 1*3600 + 1*60 + 5 = 3665 seconds. The
                            // string must have at least three colon-separated parts. Otherwise the
                            // indexing or parse throws into the outer catch, which deletes the
                            // ticket.
                            if (int.Parse(duracion[0]) >= 24)
                            {
                                duracion[0] = (int.Parse(duracion[0])-24).ToString();
                            }
                            segundos = int.Parse(duracion[0]) * 3600 + int.Parse(duracion[1]) * 60 + int.Parse(duracion[2]);
                            //Obtenemos el importe de la llamada
                            nodoCheck = DaNodoNombre((nodo as XmlElement).ChildNodes,"TaxesAmount");
                            if (nodoCheck == null)
                            {
                                ser.deleteCurrentTicket(idSesion,checksum);
                                EnviarEventoLog(String.Format("***ERROR***: Llamada no tarificable({1}): TaxesAmount = {0}","null",checksum), false);
                                continue;
                            }
                            // A value that is not an integer throws into the outer catch, which
                            // deletes the ticket through checksumTicket.
                            importe = int.Parse(nodoCheck.InnerText);
                            //Obtenemos los datos del nodo ChargedUserID
                            nodoCheck = DaNodoNombre((nodo as XmlElement).ChildNodes,"ChargedUserID");
                            if (nodoCheck == null)
                            {
                                EnviarEventoLog(String.Format("***ERROR***: Llamada no tarificable({0}): No hay ChargedUserID",checksum), false);
                                ser.deleteCurrentTicket(idSesion,checksum);
                                continue;
                            }
                            // ChargedUserID serves as both the origin extension and the origin
                            // name, unless BusinessCode later replaces extOrigen.
                            extOrigen = nombreOrigen = nodoCheck.InnerText;

                            //Obtenemos el nombre del usuario y el codigo de negocio
                            nodoCheck = DaNodoNombre((nodo as XmlElement).ChildNodes,"SubscriberName");
                            // SubscriberName is optional; without it an empty user name is stored.
                            if(nodoCheck!=null)
                            {
                                nombreUsuario = nodoCheck.InnerText;
                            }

                            nodoCheck = DaNodoNombre((nodo as XmlElement).ChildNodes,"BusinessCode");
                            if(nodoCheck!=null)
                            {
                                try
                                {
                                    // With NumeroCompleto, the whole BusinessCode becomes the
                                    // code. Otherwise the first TamañoExtensionesHabitacion
                                    // characters become the origin extension and the rest the
                                    // code. For example, a size of 3 and "2015" give extOrigen
                                    // "201" and code 5.
                                    if (Configuracion.CodigoNegocio == TipoCodigoNegocio.NumeroCompleto)
                                    {
                                        codigoNegocio = Int32.Parse(nodoCheck.InnerText);
                                    }
                                    else
                                    {
                                        extOrigen = nodoCheck.InnerText.Substring(0, TamañoExtensionesHabitacion);
                                        codigoNegocio = Int32.Parse(nodoCheck.InnerText.Substring(TamañoExtensionesHabitacion));
                                    }
                                }
                                catch(Exception exc)
                                {
                                    PGLog.LogInfo(DateTime.Now.ToString() + ": ERROR 2");
                                    PGLog.LogInfo(DateTime.Now.ToString() + exc.Message);
                                }
                            }

                            
                           
                            PGLog.LogInfo(DateTime.Now.ToString() + ": A GUARDAR EN LA BD");

                            // The ticket is deleted only when the insert reports success; on false
                            // it stays in the exchange's queue.
                            if(GuardarLlamadaEnBD(tipoCGM,extSalida,fecha,segundos,importe,extOrigen,nombreOrigen,nombreUsuario,codigoNegocio))
                            {
                                //Llamada correctamente insertada en la bd,la eliminamos del buffer
                                ser.deleteCurrentTicket(idSesion,checksum);
                            }
                        }

                    }

                }


                
                return 1;
            }
            catch(Exception ex)
            {
                // Any unexpected failure after the checksum was read deletes the ticket, so the
                // same bad ticket is not fetched again.
                if (checksumTicket.HasValue)
                    ser.deleteCurrentTicket(idSesion, checksumTicket.Value);
                PGLog.LogInfo(DateTime.Now.ToString() + ": ERROR 3");
                PGLog.LogInfo(DateTime.Now.ToString() + ex.Message);
                return 1;
            }
            
        }

        /// <summary>
        /// Returns the first direct child whose Name matches exactly, with case and any prefix.
        /// Nested descendants are not searched, and the method returns null when nothing matches.
        /// </summary>
        private XmlElement DaNodoNombre(XmlNodeList lista,string nombre)
        {
            foreach(var nodo in lista)
            {
                if ((nodo as XmlElement).Name == nombre)
                    return nodo as XmlElement;
            }
            return null;
        }
        #endregion

        #endregion
    }
}
