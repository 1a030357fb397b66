/*
 * Updates the firmware and the configuration of another device type over the same framed link. For
 * firmware it reads the image size from header bytes, computes a CRC-16 over the image and sends a
 * start message. Then, for each 1024-byte sector, it sends that sector's CRC and eight 128-byte
 * blocks, each acknowledged with a matching sequence id. At the end it waits for a final reply
 * without sending anything. The running CRC lives in the field _Crc16Tx, which must be set to
 * 0xffff before each calculation. The configuration path sends one message and checks one reply.
 */
namespace Servicio_IntegracionRoamAlert
{
    using System;
    using System.Linq;
    using static ActualizacionFW;
    using PAComun;
    using ConfiguracionRecursosXML = PAComun.ConfiguracionRecursosXML;

    public class NX0950_Comm
    {
        /// <summary>
        /// Running CRC register; it is an int shifted without masking, so only its low 16 bits take
        /// part in the computation.
        /// </summary>
        int _Crc16Tx = 0;

        /// <summary>
        /// Feeds one byte, most significant bit first, with polynomial 0x8005. Bit 15 of the
        /// register, shifted down to bit 7, is compared with the data byte's top bit, and the
        /// polynomial is XORed in when they differ.
        /// </summary>
        void Crc16AddTx(byte n)
        {
            for (int i = 0; i < 8; i++)
            {
                if (((((_Crc16Tx & 0x8000) >> 8) ^ (n & 0x80))) != 0)
                {
                    _Crc16Tx = (_Crc16Tx << 1) ^ 0x8005;
                }
                else
                {
                    _Crc16Tx = (_Crc16Tx << 1);
                }
                n <<= 1;
            }
        }

        public bool ActualizarFWNX0950(MiSerialPort puertoCOM, byte direccion, uint nSerie, byte[] fileBuf)
        {
            int filelen = fileBuf.Length;
            byte versionHW = fileBuf[0x0301];
            byte subVersionHW = fileBuf[0x0302];

            byte[] serialBuf = new byte[1024];
            byte[] mensaje;
            int timeout = 200;
            int timeoutReintentos = 0;
            bool confirmacionRecibida = false;

            /* Calculamos el tamaño del mensaje truncando al número de bloques completos mas parcial */
            int TamanioMensaje = (fileBuf[0xc1] * 0x100 + fileBuf[0xc0]) + fileBuf[0xc8] + 1024;
            // The size is the 16-bit little-endian value at 0xC0-0xC1, plus the byte at 0xC8, plus
            // 1024, and more than 14 whole kilobytes is refused. Example: 0x3000 + 0x10 + 1024 =
            // 13328, which is 13 sectors and is truncated to 13312; an exact 0x3000 with 0 at 0xC8
            // also gives 13 sectors.
            if (TamanioMensaje / 1024 > 14)
            {
                return false;
            }
            // Calculo para coger el completo
            TamanioMensaje = TamanioMensaje / 1024 * 1024;
            mensaje = new byte[TamanioMensaje];

            // fileBuf must hold at least TamanioMensaje bytes, or BlockCopy throws.
            System.Buffer.BlockCopy(fileBuf, 0, mensaje, 0, TamanioMensaje); //preparamos el buffer del mensaje
            // The image CRC starts at 0xffff and is computed over fileBuf, whose first
            // TamanioMensaje bytes equal mensaje.
            _Crc16Tx = 0xffff; //reiniciar variable

            /* calcular checksum del mensaje */
            for (int i = 0; i < TamanioMensaje; i++)
            {
                Crc16AddTx(fileBuf[i]);
            }

            /* enviar mensaje de inicio */
            MensajeVisorEventos("Actualizacion (inicio): Enviando mensaje", FServicioRoamAlert.TipoMensajeLog.DEBUG);
            // The start message carries the serial number, the rounded size, the image CRC and the
            // two hardware version bytes read from offsets 0x301 and 0x302.
            byte[] mensajeInicio = Mensajes.MensajeInicioActualizarFWNX0950(nSerie, TamanioMensaje, _Crc16Tx, versionHW, subVersionHW);
                        
            // Any reply ends this loop. Each 200 ms timeout is followed by a resend, and more than
            // 10 timeouts abort the update.
            while (!confirmacionRecibida)
            {
                EnviarMensaje(puertoCOM, mensajeInicio);
                if (!Comunicacion.LeerMensajeBus(puertoCOM, timeout, out _, out serialBuf))
                {
                    timeoutReintentos++;
                    if (timeoutReintentos > 10)
                    {
                        MensajeVisorEventos("Actualizacion (inicio): Error de lectura del puerto", FServicioRoamAlert.TipoMensajeLog.ERROR);
                        return false;
                    }
                }
                else
                {
                    confirmacionRecibida = true;
                }
                if (timeoutReintentos > 0) MensajeVisorEventos($"Actualizacion (inicio): {timeoutReintentos} reintentos necesarios", FServicioRoamAlert.TipoMensajeLog.DEBUG);

            }

            // The reply must echo the serial number as a 24-bit big-endian value in bytes 3-5.
            // This is checked once, but the byte-1 test below reads whatever reply serialBuf holds
            // last.
            bool snOk = ((serialBuf[3] << 16) | (serialBuf[4] << 8) | serialBuf[5]) == nSerie;
            byte id = 0x01;
            // numBloque is the current sector's offset in the image, and numBuffer is the offset
            // of the 128-byte block inside that sector.
            int numBuffer = 0;
            int numBloque = 0;
            int numSectores = TamanioMensaje / 1024;

            for (int i = 0; i < TamanioMensaje / 1024; i++)
            {
                // When this check fails, the sector is skipped, but id still advances at the end
                // of the iteration.
                if (snOk && serialBuf[1] == 0x22) 
                {
                    _Crc16Tx = 0xffff; 
                    for (int j = 0; j < 1024; j++)
                    {
                        Crc16AddTx(fileBuf[j + numBloque]);
                    }                    

                    /* enviar mensaje de sector */
                    MensajeVisorEventos($"Actualizacion (Sector {i+1}/{numSectores}): Enviando mensaje", FServicioRoamAlert.TipoMensajeLog.DEBUG);
                    // The sector message takes id and its eight blocks take id+1 to id+8, so with
                    // the extra increment below the next sector starts at id+9. Starting from
                    // 0x01, sector 0 uses ids 1-9 and sector 1 starts at 10. As a byte, id wraps
                    // after 255.
                    byte[] mensajeSector = Mensajes.MensajeActualizarFWNX0950_Sector1K(nSerie, id, _Crc16Tx);

                    confirmacionRecibida = false;
                    timeoutReintentos = 0;

                    // Timeouts, replies shorter than seven bytes, and replies without 0x22 in byte
                    // 1 or with another id in byte 6 each count as one failed attempt and trigger
                    // a resend; more than 10 abort.
                    while (!confirmacionRecibida)
                    {
                        EnviarMensaje(puertoCOM, mensajeSector);
                        if (!Comunicacion.LeerMensajeBus(puertoCOM, timeout, out _, out serialBuf))
                        {
                            timeoutReintentos++;                            
                        }
                        else if (serialBuf.Count() < 7)
                        {
                            timeoutReintentos++;
                        }
                        else if (serialBuf[1] != 0x22 || id != serialBuf[6])
                        {
                            timeoutReintentos++;
                        }
                        else
                        {
                            confirmacionRecibida = true;
                        }

                        if (timeoutReintentos > 10 )
                        {
                            MensajeVisorEventos("Actualizacion (inicio): Error de lectura del puerto", FServicioRoamAlert.TipoMensajeLog.ERROR);
                            return false;
                        }
                        if (timeoutReintentos > 0) MensajeVisorEventos($"Actualizacion (inicio): {timeoutReintentos} reintentos necesarios", FServicioRoamAlert.TipoMensajeLog.DEBUG);
                    }

                    if (serialBuf[1] != 0x22 || id != serialBuf[6])
                    {
                        break;
                    }

                    // j counts down from 8, so the blocks carry indices 7 down to 0.
                    for (int j = 0x08; j > 0; j--)
                    {
                        id++;

                        /* enviar mensaje de bloque */
                        byte[] small = new byte[128];
                        // Copies 128 bytes from the sector offset numBloque plus the block offset
                        // numBuffer.
                        System.Buffer.BlockCopy(fileBuf, numBuffer + numBloque, small, 0, 128);
                        byte[] mensajeBloque = Mensajes.MensajeActualizarFWNX0950_Bloque(nSerie, id, (byte)(j - 1), small);                        
                        
                        confirmacionRecibida = false;
                        timeoutReintentos = 0;

                        while (!confirmacionRecibida)
                        {
                            EnviarMensaje(puertoCOM, mensajeBloque);
                            if (!Comunicacion.LeerMensajeBus(puertoCOM, timeout, out _, out serialBuf))
                            {
                                timeoutReintentos++;
                            }
                            else if (serialBuf.Count() < 7)
                            {
                                timeoutReintentos++;
                            }
                            else if (serialBuf[1] != 0x22 || id != serialBuf[6])
                            {
                                timeoutReintentos++;
                            }
                            else
                            {
                                if (timeoutReintentos > 0)
                                    MensajeVisorEventos($"Actualizacion (Bloque {j}): {timeoutReintentos} reintentos necesarios", FServicioRoamAlert.TipoMensajeLog.DEBUG);
                                confirmacionRecibida = true;
                            }

                            if (timeoutReintentos > 10)
                            {
                                MensajeVisorEventos($"Actualizacion (Bloque {j}): Error de lectura del puerto", FServicioRoamAlert.TipoMensajeLog.ERROR);
                                return false;
                            }
                        }

                        numBuffer += 128;
                    }
                    numBuffer = 0;
                    numBloque += 0x0400;
                }
                id++;
            }


            // After the last block nothing is sent. The device's final reply must arrive within
            // 200 ms, with 0x25 in byte 1 and 0 in byte 6.
            if (!Comunicacion.LeerMensajeBus(puertoCOM, timeout, out _, out serialBuf))
            {
                MensajeVisorEventos("Actualizacion (fin): Error de lectura del puerto", FServicioRoamAlert.TipoMensajeLog.ERROR);
                return false;
            }
            if (serialBuf.Count() < 7)
            {
                MensajeVisorEventos("Actualizacion (fin): Respuesta incompleta", FServicioRoamAlert.TipoMensajeLog.ERROR);
                return false;
            }
            if (serialBuf[1] == 0x25 && serialBuf[6] == 0)
            {
                MensajeVisorEventos("Actualización finalizada con éxito", FServicioRoamAlert.TipoMensajeLog.ATENCION);
                return true;
            }
            MensajeVisorEventos("Actualizacion (fin): Error en respuesta", FServicioRoamAlert.TipoMensajeLog.ERROR);
            return false;
        }

        /// <summary>
        /// Discards pending input, then frames and writes the payload; returns false if any step
        /// throws.
        /// </summary>
        bool EnviarMensaje(MiSerialPort puerto, byte[] mensaje)
        {
            try
            {
                puerto.ReadExisting();
                byte[] bufWrite = Comunicacion.PrepararMensaje(mensaje);
                puerto.Write(bufWrite, 0, bufWrite.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ActualizarConfigNX0950(MiSerialPort puertoCOM, uint nSerie, ConfiguracionRecursosXML.NX0950 config)
        {
            byte[] serialBuf = new byte[1024];
            byte[] mensaje;

            // A null config fails before any traffic on the port.
            if (config is null) return false;

            /* enviar mensaje de escribir configuracion */
            MensajeVisorEventos("Actualizando config: Enviando mensaje", FServicioRoamAlert.TipoMensajeLog.DEBUG);
            // Each numeric setting is cast to byte, so only its low 8 bits are sent.
            byte[] mensajeConfiguracion = Mensajes.MensajeEscribirConfigNX0950(nSerie, config.LedActivado, true, (byte)config.FiltroRSSI, (byte)config.TiempoEsperaRespuesta, (byte)config.TiempoTimeoutTag, (byte)config.ProtocoloRX);
            EnviarMensaje(puertoCOM, mensajeConfiguracion);

            // The message is sent once, without a retry; success is any reply within 2000 ms that
            // has 0x0F in byte 1.
            if (!Comunicacion.LeerMensajeBus(puertoCOM, 2000, out _, out serialBuf))
            {
                MensajeVisorEventos("Actualizando config: Error de lectura del puerto", FServicioRoamAlert.TipoMensajeLog.ERROR);
                return false;
            }
            if (serialBuf[1] == 0x0F)
            {
                MensajeVisorEventos("Actualización finalizada con éxito", FServicioRoamAlert.TipoMensajeLog.ATENCION);
                return true;
            }
            MensajeVisorEventos("Actualizando config: Recibido mensaje incorrecto de ACK", FServicioRoamAlert.TipoMensajeLog.ERROR);
            return false;
        }

    }
}
