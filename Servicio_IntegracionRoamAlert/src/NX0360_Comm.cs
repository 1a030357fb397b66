/*
 * Uploads firmware to a device over the framed serial link and checks it sector by sector. The
 * image is padded with zeros to a multiple of 1024 bytes, and its last two bytes hold a CRC-16.
 * Each 1024-byte sector goes out as twenty-byte blocks plus one short tail block, each
 * acknowledged with its offset, followed by a request that the device check that sector's CRC. A
 * final whole-image check must pass before the end-of-update message is sent. The CRC routine adds
 * into the field _Crc16Tx, so that field must be reset to 0 before each calculation.
 */
namespace Servicio_IntegracionRoamAlert
{
    using System;
    using System.Runtime.InteropServices;
    using static ActualizacionFW;
    using PAComun;

    public class NX0360_Comm
    {
        /// <summary>
        /// Running CRC register for Crc16Add1021; it is not masked to 16 bits, so only its low 16
        /// bits are meaningful.
        /// </summary>
        uint _Crc16Tx = 0;

        /// <summary>
        /// Feeds one byte into the CRC, most significant bit first, with polynomial 0x1021. Each
        /// step compares the register's bit 15 with the next data bit and shifts, XORing in the
        /// polynomial when the two differ.
        /// </summary>
        void Crc16Add1021(byte n)
        {
            uint j;
            uint yyy = (uint)(n << 8);
            for (j = 0; j < 8; j++)
            {
                if ((((_Crc16Tx ^ yyy) & 0x8000) != 0))
                {
                    _Crc16Tx = (_Crc16Tx << 1) ^ 0x1021;
                }
                else
                {
                    _Crc16Tx <<= 1;
                }
                yyy <<= 1;
            }
        }

        public bool ActualizarFWNX036x(MiSerialPort puertoCOM, byte direccion, byte[] fileBuf)
        {
            int filelen = fileBuf.Length;
            byte versionHW = fileBuf[769];
            byte subVersionHW = fileBuf[770];
            byte[] mensaje;
            byte[] respuesta;
            int timeout = 1500;
            int timeoutReintentos = 0;
            int filelenReal = filelen + 2;
            int i;

            // Makes room for the image plus two CRC bytes, rounded up to whole 1024-byte sectors.
            // Example: a 3000-byte file needs 3002 bytes and becomes 3072, three sectors; a
            // 1022-byte file becomes exactly 1024.
            if ((filelenReal & 0x3ff) != 0)
            {
                filelenReal = (filelenReal & ~0x3ff) + 0x400;
            }
            mensaje = new byte[filelenReal];
            Array.Copy(fileBuf, mensaje, filelen);

            for (i = filelen; i < filelenReal; i++)
            {
                mensaje[i] = 0x00;
            }

            // The whole-image CRC covers everything except its own two slots, zero padding
            // included, and is stored low byte first.
            _Crc16Tx = 0;
            for (i = 0; i < filelenReal - 2; i++)
            {
                Crc16Add1021(mensaje[i]);
            }

            mensaje[filelenReal - 2] = (byte)(_Crc16Tx & 0xff);
            mensaje[filelenReal - 1] = (byte)((_Crc16Tx >> 8) & 0xff);

            int numSectores = filelenReal / 1024;
            for (i = 0; i < filelenReal / 1024; i++)
            {
                MensajeVisorEventos("Enviando sector " + (i + 1) + "/" + numSectores, FServicioRoamAlert.TipoMensajeLog.DEBUG);
                // The inner loop sends twenty-byte blocks while a full block still leaves room: j
                // runs 0, 20 … 1000, so it stops at 1020 and the last 4 bytes go in the tail
                // block.
                int j = 0;

                /* enviar mensaje de paquete sector */
                while (j + 20 < 1024)
                {
                    byte[] bloque = new byte[20];
                    System.Array.Copy(mensaje, i * 1024 + j, bloque, 0, 20);
                    byte[] mensajePaqueteSector = Mensajes.MensajeUpdateBloqueSectorNX036x(direccion, i * 1024 + j, bloque);

                    // On a timeout j is not advanced, so the same block is sent again.
                    // timeoutReintentos counts consecutive timeouts, is shared by every retry loop
                    // below, and aborts the update after more than 10.
                    EnviarMensaje(puertoCOM, mensajePaqueteSector);
                    if (!Comunicacion.LeerMensajeBus(puertoCOM, timeout, out _, out respuesta))
                    {
                        timeoutReintentos++;
                        if (timeoutReintentos > 10)
                        {
                            MensajeVisorEventos("Escritura de bloque: El puerto no responde", FServicioRoamAlert.TipoMensajeLog.ERROR);
                            return false;
                        }
                    }
                    else
                    {
                        // A valid ACK has 0x35 in byte 1 and 0x48 in byte 3, and echoes the
                        // block's offset in bytes 4-5, low byte first; any mismatch aborts the
                        // update without a retry.
                        timeoutReintentos = 0;
                        /* comprobar que el ACK es el del bloque que he mandado */
                        if (respuesta[1] != 0x35 || respuesta[3] != 0x48)
                        {
                            MensajeVisorEventos("Escritura de bloque: ACK inválido", FServicioRoamAlert.TipoMensajeLog.ERROR);
                            return false;
                        }
                        else if ((respuesta[5] << 8 | respuesta[4]) != i * 1024 + j)
                        {
                            MensajeVisorEventos("Escritura de bloque: ACK no corresponde a mensaje enviado", FServicioRoamAlert.TipoMensajeLog.ERROR);
                            return false;
                        }
                        else
                        {
                            j += 20;
                        }
                    }
                };

                /* enviar bloque para finalizar */
                byte[] bloqueFinal = new byte[1024 - j];
                System.Array.Copy(mensaje, i * 1024 + j, bloqueFinal, 0, bloqueFinal.Length);
                byte[] mensajePaqueteSector2 = Mensajes.MensajeUpdateBloqueSectorNX036x(direccion, i * 1024 + j, bloqueFinal);
                // The tail block repeats until a good ACK leaves timeoutReintentos at 0. After a
                // timeout the frame is written once right away, then again at the top of the loop.
                do
                {
                    EnviarMensaje(puertoCOM, mensajePaqueteSector2);
                    if (!Comunicacion.LeerMensajeBus(puertoCOM, timeout, out _, out respuesta))
                    {
                        EnviarMensaje(puertoCOM, mensajePaqueteSector2);
                        timeoutReintentos++;
                        if (timeoutReintentos > 10)
                        {
                            MensajeVisorEventos("Escritura bloque resto: El puerto no responde", FServicioRoamAlert.TipoMensajeLog.ERROR);
                            return false;
                        }
                    }
                    else
                    {
                        timeoutReintentos = 0;
                        /* comprobar que el ACK es el del bloque que he mandado */
                        if (respuesta[1] != 0x35 || respuesta[3] != 0x48)
                        {
                            MensajeVisorEventos("Escritura bloque resto: Tipo de mensaje de ACK no corresponde", FServicioRoamAlert.TipoMensajeLog.ERROR);
                            return false;
                        }
                        else if ((respuesta[5] << 8 | respuesta[4]) != i * 1024 + j)
                        {
                            MensajeVisorEventos("Actualizacion resto: Mensaje de ACK incorrecto", FServicioRoamAlert.TipoMensajeLog.ERROR);
                            return false;
                        }
                        else
                        {
                            timeoutReintentos = 0;
                        }
                    }
                }
                while (timeoutReintentos > 0);

                /* calcular y comprobar el CRC de los bloques */
                _Crc16Tx = 0;
                // Recomputes the CRC of this sector alone, starting from 0, so the device can
                // compare it against what it stored.
                for(int k = 0; k < 1024; k++)
                {
                    Crc16Add1021(mensaje[i * 1024 + k]);
                }

                // The ACK must echo the sector's start offset, and byte 6 equal to 0xff means the
                // device's CRC differs.
                byte[] mensajeComprobarCRC = Mensajes.MensajePedirCRCFirmwareNX036x(direccion, i * 1024, _Crc16Tx);
                do
                {
                    EnviarMensaje(puertoCOM, mensajeComprobarCRC);
                    if (!Comunicacion.LeerMensajeBus(puertoCOM, timeout, out _, out respuesta))
                    {
                        timeoutReintentos++;
                        if (timeoutReintentos > 10)
                        {
                            MensajeVisorEventos("Validación CRC bloque: El puerto no responde", FServicioRoamAlert.TipoMensajeLog.ERROR);
                            return false;
                        }
                    }
                    else
                    {
                        /* comprobar que el ACK corresponde con lo enviado */
                        if (respuesta[1] != 0x35 || respuesta[3] != 0x48)
                        {
                            MensajeVisorEventos("Validación CRC bloque: Tipo de mensaje de ACK no corresponde", FServicioRoamAlert.TipoMensajeLog.ERROR);
                            return false;
                        }
                        else if ((respuesta[5] << 8 | respuesta[4]) != i * 1024)
                        {
                            MensajeVisorEventos("Validación CRC bloque: Mensaje de ACK incorrecto", FServicioRoamAlert.TipoMensajeLog.ERROR);
                            return false;
                        }
                        else if(respuesta[6] == 0xff)
                        {
                            MensajeVisorEventos("Validación CRC bloque: CRC incorrecto", FServicioRoamAlert.TipoMensajeLog.ERROR);
                            return false;
                        }
                        else
                        {
                            timeoutReintentos = 0;
                        }
                    }
                }
                while (timeoutReintentos > 0);
            }

            /* enviar peticion si va bien la actualización */
            MensajeVisorEventos("Validación FW: Enviando mensaje FW Check", FServicioRoamAlert.TipoMensajeLog.DEBUG);

            // Asks the device to check the whole padded image of filelenReal bytes; success is a
            // reply with 0x49 in byte 3 and 1 in byte 4.
            byte[] mensajeFirmwareCheck = Mensajes.MensajeCheckFirmwareNX036x(direccion, filelenReal);
            do
            {
                EnviarMensaje(puertoCOM, mensajeFirmwareCheck);
                if (!Comunicacion.LeerMensajeBus(puertoCOM, timeout, out _, out respuesta))
                {
                    timeoutReintentos++;
                    if (timeoutReintentos > 10)
                    {
                        MensajeVisorEventos("Validación CRC FW: El puerto no responde", FServicioRoamAlert.TipoMensajeLog.ERROR);
                        return false;
                    }
                }
                else
                {
                    /* comprobar que el ACK corresponde con lo enviado */
                    if (respuesta[1] != 0x35 || respuesta[3] != 0x49)
                    {
                        MensajeVisorEventos("Validación FW: Tipo de mensaje de ACK no corresponde", FServicioRoamAlert.TipoMensajeLog.ERROR);
                        return false;
                    }
                    else if (respuesta[4] != 1)
                    {
                        MensajeVisorEventos("Validación FW: La antena indica que el FW no es correcto", FServicioRoamAlert.TipoMensajeLog.ERROR);
                        return false;
                    }
                    else
                    {
                        timeoutReintentos = 0;
                    }
                }
            }
            while (timeoutReintentos > 0);

            // Enviar mensaje de Fin
            MensajeVisorEventos("Actualizacion: Enviando mensaje Fin Actualización", FServicioRoamAlert.TipoMensajeLog.DEBUG);
            // The end message is written once and no reply is awaited; any input still pending is
            // then discarded.
            byte[] mensajeFinUpdateFW = Mensajes.MensajeUpdateFirmwareNX036x(direccion, filelenReal);
            EnviarMensaje(puertoCOM, mensajeFinUpdateFW);

            MensajeVisorEventos("Actualización finalizada con éxito", FServicioRoamAlert.TipoMensajeLog.ATENCION);
            puertoCOM.ReadExisting();
            return true;
        }

        /* Enviar mensaje de reset */
        bool EnviarMensajeReset(MiSerialPort puerto, byte direccion)
        {
            // Always returns true, since write errors are caught inside EnviarMensaje.
            byte[] mensajeReset = Mensajes.MensajeResetNX036x(direccion);
            EnviarMensaje(puerto, mensajeReset);
            return true;
        }

        /// <summary>
        /// Clears pending input, then frames the payload and writes it; returns false if any of
        /// these steps throws.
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
    }
}
