/*
 * Builds and sends an alarm event for a terminal, finds a zone from free text, and writes XML
 * messages over the TCP connection. CrearAlarmaNorlador fills a CrearAlarma event, attaches a
 * client reference when the zone maps to exactly one client, and hands the event to the service's
 * server. GetZonaMitebex tries an exact match on the zone text first, then a partial one.
 * EnviarMensaje frames each message between 0x02 and 0x03, optionally encrypting it. On a send
 * error it drops the connection and marks the line NO_CONECTADO.
 */
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using PAComun.SistemaAvisos;
using PGNucleo;
using PGNucleo.Clases;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0015 : LineaFenbeniaIP, IProgramacion
    {
        /// <summary>
        /// Envia alarma de Norlador
        /// </summary>
        /// <param name="recursoTerminal">recurso pseudo</param>
        /// <param name="recursoalarma">recurso de la alarma</param>
        /// <param name="nombre">nombre de la alarma para el mensaje</param>
        private void CrearAlarmaNorlador(REC_Recurso recursoTerminal, REC_Recurso recursoalarma, string nombre)
        {
            // One data context serves both the origin-resource lookup and the client-zone query,
            // and is disposed once the event has been sent.
            using (BDDataContext dc = new BDDataContext())
            {
                CrearAlarma evAlarma = new CrearAlarma() { Aviso = new SAAviso() };
                evAlarma.Aviso.IDTipoAviso = 3;
                evAlarma.Aviso.Origen = SAActorAviso.De(SATipoActor.Recurso, recursoalarma.ID);
                evAlarma.Aviso.IDZona = recursoalarma.IDZona;
                evAlarma.Aviso.Programacion = new SAProgramacionAviso_Inmediato();
                evAlarma.Aviso.TipoAsignacion = SATipoAsignacionAviso.Automatica;
                evAlarma.Aviso.Texto = string.Format("alarma de {0} en {1}", nombre, recursoalarma.PLA_Zona.Nombre);
                evAlarma.EjecutarAcciones = true;
                evAlarma.EsRedisparo = false;
                // The format places argument 1 first, so the short description reads "Norlador."
                // followed by the name of the Debug member.
                evAlarma.DescripcionAlarmaCorto = string.Format("{1}.{0}", TipoEvento.Debug.ToString(), "Norlador");
                evAlarma.TipoAlarma = 1;
                evAlarma.Solo1Disparo = true;
                evAlarma.SinAudio = false;
                evAlarma.IDTerminalOrigen = recursoTerminal.ID;
                // The zone starts as the alarm resource's zone. It is replaced by the zone stored
                // in the database for the origin resource, when the origin is a resource and that
                // row exists.
                int? zona = evAlarma.Aviso.IDZona;
                if (evAlarma.Aviso.Origen != null && evAlarma.Aviso.Origen.IDTipoActor == (int)SATipoActor.Recurso)
                {
                    var recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == evAlarma.Aviso.Origen.ID);
                    if (recurso != null)
                    {
                        zona = recurso.IDZona;
                    }
                }
                if (zona != null)
                {
                    // Matches client-zone rows whose zone equals zona or appears among the zones
                    // PLA_LeerZonasHijas returns for it.
                    IQueryable<VPLA_ClienteZona> zonasCliente = dc.VPLA_ClienteZonas
                             .Where(x => x.IDZona == zona || dc.PLA_LeerZonasHijas(zona).Where(w => w.IDZona == x.IDZona).Count() != 0);
                    // A client reference is set only when exactly one row matches. With zero or
                    // several matches, Referencia stays unset. Count and ElementAt each run the
                    // query separately.
                    if (zonasCliente.Count() == 1)
                    {
                        evAlarma.Aviso.Referencia = new SAActorAviso_Cliente();
                        evAlarma.Aviso.Referencia.ID = zonasCliente.ElementAt(0).IDCliente;
                    }
                }
                // The event is addressed only to the terminal resource.
                evAlarma.IDRecursosDestino = new List<int>();
                evAlarma.IDRecursosDestino.Add(recursoTerminal.ID);
                this._ControlLineas.Servicio.Servidor.EnviarEvento(this._ControlLineas.Servicio, evAlarma);
            }
        }
        /// <summary>
        /// nos devuelve la zona correspondiente al texto de zona Mitebex
        /// </summary>
        /// <param name="zonaMitebex"> el texto de Mitebex zona</param>
        /// <returns>zona encontrada o null</returns>
        protected PLA_Zona GetZonaMitebex(string zonaMitebex)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                // The exact case-insensitive match wins. For example, a zone described "Norte"
                // beats "Zona Norte" for the input "norte". Only when there is no exact match is
                // the first description containing the text returned, and null when neither
                // exists.
                var zonaAck = dc.PLA_Zonas.FirstOrDefault(x => x.Descripcion.ToString().ToLower() == zonaMitebex.ToLower());
                if (zonaAck != null) { return zonaAck; }
                zonaAck = dc.PLA_Zonas.FirstOrDefault(x => x.Descripcion.ToString().ToLower().Contains(zonaMitebex.ToLower()));
                if (zonaAck != null) { return zonaAck; }
                return null;
            }
        }

        /// <summary>
        /// Writes 0x02, then the payload, then 0x03. The payload is the UTF-8 XML followed by a NUL
        /// byte, or that content encrypted and Base64-encoded.
        /// </summary>
        protected void EnviarMensaje(XmlDocument mensaje)
        {
            try
            {
                // When the connection reports it is not connected, nothing is written and no state
                // changes.
                if (this._Conexion.Connected)
                {
                    NetworkStream nstm = this._Conexion.GetStream();
                    try
                    {
                        // The NUL terminator is appended before encryption, so it is part of the
                        // encrypted content.
                        byte[] byMsg = System.Text.Encoding.UTF8.GetBytes(mensaje.InnerXml + "\0");
                        nstm.WriteByte(0x2);
                        if (this._Encriptacion != null)
                        {
                            // Four random bytes go in front of the plaintext. A 10-byte payload
                            // therefore becomes 14 bytes to encrypt.
                            byte[] datosCifrar = new byte[byMsg.Length + 4];
                            byte[] rbuf = new byte[4];
                            using (RandomNumberGenerator RND = RandomNumberGenerator.Create())
                            {
                                RND.GetBytes(rbuf);
                            }
                            Array.Copy(byMsg, 0, datosCifrar, 4, byMsg.Length);
                            Array.Copy(rbuf, 0, datosCifrar, 0, 4);

                            ICryptoTransform encryptor = this._Encriptacion.CreateEncryptor();
                            // The output buffer allows two blocks beyond the whole input blocks,
                            // which leaves room for the padded final block. With 16-byte blocks
                            // and 14 input bytes, bloques is 2 and cifrado holds 32 bytes.
                            int bloques = (datosCifrar.Length / encryptor.InputBlockSize) + 2;
                            byte[] cifrado = new byte[encryptor.OutputBlockSize * bloques];
                            int inputCount = datosCifrar.Length;
                            int inputOffset = 0;
                            int outputOffset = 0;
                            // Only whole input blocks go through TransformBlock. The remainder,
                            // which may be zero bytes, is passed to TransformFinalBlock. For 14
                            // bytes with 16-byte blocks, the loop runs zero times and the final
                            // call gets all 14 bytes.
                            for (int i = 0; i < (datosCifrar.Length / encryptor.InputBlockSize); i++)
                            {
                                int sal = encryptor.TransformBlock(
                                    datosCifrar, inputOffset, encryptor.InputBlockSize, cifrado, outputOffset);
                                inputOffset += encryptor.InputBlockSize;
                                inputCount -= encryptor.InputBlockSize;
                                outputOffset += sal;
                            }
                            byte[] bloqueFinal = encryptor.TransformFinalBlock(datosCifrar, inputOffset, inputCount);
                            Array.Copy(bloqueFinal, 0, cifrado, outputOffset, bloqueFinal.Length);
                            outputOffset += bloqueFinal.Length;
                            // Only the outputOffset bytes actually produced are encoded, so the
                            // unused tail of cifrado is not sent. Base64 text is pure ASCII, so
                            // the ASCII encoding preserves it exactly.
                            string textoBase64 = Convert.ToBase64String(cifrado, 0, outputOffset);
                            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(textoBase64);
                            nstm.Write(bytes, 0, bytes.Length);
                        }
                        else
                        {
                            nstm.Write(byMsg, 0, byMsg.Length);
                        }
                        // The end marker follows the payload in both the encrypted and the plain
                        // branch.
                        nstm.WriteByte(0x3);
                    }
                    catch (Exception ex)
                    {
                        // A write failure closes the stream and the client, clears the connection,
                        // and records the disconnection time. It then sets NO_CONECTADO, logs the
                        // error and raises OnCambioEstado.
                        if (this._Conexion != null)
                        {
                            if (this._Conexion.Connected)
                            {
                                this._Conexion.GetStream().Close();
                            }
                            this._Conexion.Close();
                        }
                        this._Conexion = null;
                        TiempoDesc = DateTime.Now;
                        this._EstadoConexion = EstadoConexion.NO_CONECTADO;
                        ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} pasa a estado NO_CONECTADO por error de TX: {2}", IP, DateTime.Now, ex.Message), null);
                        OnCambioEstado();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors raised outside the write block reach the same NO_CONECTADO state. The
                // connection reference is cleared without calling Close, and the log text carries
                // "2" so the two paths can be told apart.
                this._Conexion = null;
                TiempoDesc = DateTime.Now;
                this._EstadoConexion = EstadoConexion.NO_CONECTADO;
                ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} pasa a estado NO_CONECTADO 2 por error de TX: {2}", IP, DateTime.Now, ex.Message), null);
                OnCambioEstado();
            }
        }
    }
}
