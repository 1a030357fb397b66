/*
 * Starts a remote programming session on a terminal line and builds the request frame that carries
 * it. Teleprogramar records the terminal, clears per-session flags, fills the shared
 * _TeleprogsActuales list and moves the download state machine to a start state. Firmware,
 * dataflash, device firmware and overlay jobs each go alone. Any other job is grouped by
 * DarBloqueTeleprogs with the terminal's pending jobs of the same command type. EnviarTramaTP
 * expects that list to be filled: the first entry's Tipo and Parametro range pick one request
 * type, every entry is converted into it, and the request goes out through _CommTerminal. Access
 * to the list is guarded by locking the list itself.
 */
using System;
using System.Collections.Generic;
using Protocolo;
using PAComun;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0370 : LineaFenbeniaIP, IFSK
    {
        /// <summary>
        /// Each branch returns true, whatever happens later with the frame. The four bulk transfer
        /// types put only the given job in _TeleprogsActuales and choose their own start and error
        /// states. Every other type goes through DarBloqueTeleprogs and INICIARTP.
        /// </summary>
        public override bool Teleprogramar(ATControlLineas.Teleprogramacion teleprogramacion)
        {
            _IDTerminalProgramando   = teleprogramacion.IDTerminal;

            // Per-session flags are cleared before any state change so nothing left from an
            // earlier session on this line affects the new one; _Motivo starts as Calidad.
            _Colgando                = false;
            _IDAvisoAsociado         = null;   // Aviso para el que trabaja este hilo de control de línea
            _LineaAsociada           = null;   // Salida asociada a la línea
            _FueraDeHora             = false;
            _PruebasPendientes       = false;
            _LeerTodoAlAcabar        = false;
            _CIUMal                  = false;
            _Motivo                  = MotivoFinalizacion.Calidad;

            if (teleprogramacion.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.FIRMWARE)
            {
                // Locking the list keeps readers such as EnviarTramaTP from seeing it half
                // replaced, and Clear drops any block left from an earlier session.
                lock (_TeleprogsActuales)
                {
                    _TeleprogsActuales.Clear();
                    _TeleprogsActuales.Add(teleprogramacion);
                }
                CambiarEstado(EstadoDescarga.INICIARFW, 1, EstadoDescarga.ERRORTP);
                return true;
            }
            else if (teleprogramacion.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.DATAFLASH)
            {
                lock (_TeleprogsActuales)
                {
                    _TeleprogsActuales.Clear();
                    _TeleprogsActuales.Add(teleprogramacion);
                }
                CambiarEstado(EstadoDescarga.INICIARDF, 1, EstadoDescarga.ERRORDF);
                return true;
            }
            else if (teleprogramacion.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.FIRMWAREDISPOSITIVO)
            {
                lock (_TeleprogsActuales)
                {
                    _TeleprogsActuales.Clear();
                    _TeleprogsActuales.Add(teleprogramacion);
                }
                // Device firmware shares ERRORTP as its error state with plain firmware, while
                // dataflash and overlay have their own error states.
                CambiarEstado(EstadoDescarga.INICIARFWPERI, 1, EstadoDescarga.ERRORTP);
                return true;
            }
            else if (teleprogramacion.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.OVERLAY)
            {
                lock (_TeleprogsActuales)
                {
                    _TeleprogsActuales.Clear();
                    _TeleprogsActuales.Add(teleprogramacion);
                }
                CambiarEstado(EstadoDescarga.INICIAROVL, 1, EstadoDescarga.ERROROVL);
                return true;
            }
            else
            {
                // For ordinary jobs the given one is placed first and may be joined by other
                // pending jobs of the same terminal, so one frame can carry several.
                DarBloqueTeleprogs(teleprogramacion);
                CambiarEstado(EstadoDescarga.INICIARTP, 1, EstadoDescarga.ERRORTP);
                return true;
            }
        }

        /// <summary>
        /// Buscar programaciones pendientes del terminal y mandarle el bloque de hasta 10 que sean todas del mismo tipo
        /// </summary>
        private void DarBloqueTeleprogs(ATControlLineas.Teleprogramacion teleprog)
        {
            // Este indica el tipo de comando. No se pueden combinar tipos
            int nTipoComando = -1;

            lock (_TeleprogsActuales)
            {
                _TeleprogsActuales.Clear();

                // Este es obligatorio mandarlo
                if (teleprog != null)
                {
                    // The given job is marked as in transmission, but unlike the pending ones
                    // below it gets no attempt count or timestamp. Its command type fixes the type
                    // that every added job must share.
                    teleprog.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Transmision;
                    _TeleprogsActuales.Add(teleprog);
                    nTipoComando = Drivers_Lineas.LineaFenbenia.DarTipoTeleprog(teleprog);
                }

                // Pending jobs are looked up by _IDTerminalProgramando, which Teleprogramar sets
                // before calling here.
                List<ATControlLineas.Teleprogramacion> ltmp = _ControlLineas.DarListaTeleprogsPendientes(_IDTerminalProgramando);

                int nCogidasTipoUnoUno = 0;
                int nAnadidas = 0;
                // At most 10 pending jobs are added, so together with a given job the block holds
                // up to 11 entries. nCogidasTipoUnoUno is the index into ltmp and counts every
                // entry read, skipped ones included.
                while (nAnadidas < 10)
                {
                    // Stops when ltmp is used up, so an empty list adds nothing. On the next
                    // check, a type 5 in nTipoComando returns at once, so a type 5 job travels
                    // alone, whether it was the given job or the first pending one.
                    if (nCogidasTipoUnoUno >= ltmp.Count)
                        break;

                    // Si ya tenemos una que no deja combinar con otras, no cojemos ninguna mas
                    if (nTipoComando == 5)
                        return;

                    // Estos tipos solo se mandan de 3 en 3
                    if (nTipoComando == 2 || nTipoComando == 4 ||
                        nTipoComando == 8 || nTipoComando == 10)
                    {
                        // For types 2, 4, 8 and 10 the limit of 3 applies to entries read from
                        // ltmp, not to entries added. Trace with a given job of type 2 and pending
                        // [a type 2, b type 3, c type 2, d type 2]: a is added, b is read and
                        // skipped, c is added. Three entries have then been read, so d is never
                        // reached, and the block is the given job, a and c.
                        if (nCogidasTipoUnoUno >= 3)
                            return;
                    }

                    ATControlLineas.Teleprogramacion t = ltmp[nCogidasTipoUnoUno];
                    nCogidasTipoUnoUno++;

                    // With no given job, the first pending entry sets the type and is always
                    // added, even if its Parametro is above 9000. Later entries above 9000 or of
                    // another type are skipped but still count as read.
                    if (nTipoComando == -1) // Solo se da la primera vez
                        nTipoComando = Drivers_Lineas.LineaFenbenia.DarTipoTeleprog(t);
                    else
                    {
                        // Si es de pueto de 9000 esta aparte de las demás
                        if (t.Parametro > 9000 || nTipoComando != Drivers_Lineas.LineaFenbenia.DarTipoTeleprog(t))
                            continue;
                    }

                    // Only added pending entries get a new attempt time and have nIntentos raised.
                    t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Transmision;
                    t.FechaUltimoIntento = DateTime.Now;
                    t.nIntentos++;
                    _TeleprogsActuales.Add(t);
                    nAnadidas++;
                }
            }
        }

        /// <summary>
        /// Mandar la trama de las programaciones
        /// </summary>
        private void EnviarTramaTP()
        {
            // Requires at least one entry, since _TeleprogsActuales[0] on an empty list throws
            // ArgumentOutOfRangeException. The first entry alone chooses the request type, and
            // every entry in the list is then converted into that type; DarBloqueTeleprogs keeps
            // the block to one command type. TELELEER entries produce read requests and all others
            // produce write requests.
            if (_TeleprogsActuales[0].Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.TELELEER)
            {
                // Son de boton de teleprogramar
                if (_TeleprogsActuales[0].Parametro >= 2000 && _TeleprogsActuales[0].Parametro < 3000)
                {
                    PeticionLeerTeleprogTexto peticion = new PeticionLeerTeleprogTexto();
                    peticion.Parametros = new List<ParametroTeleprogTexto>();
                    lock (_TeleprogsActuales)
                    {
                        foreach (ATControlLineas.Teleprogramacion teleprogramacion in _TeleprogsActuales)
                        {
                            // The number is cast straight to the protocol enum, with no range
                            // reduction, unlike the 3000 to 3999 ranges below.
                            peticion.Parametros.Add((ParametroTeleprogTexto)teleprogramacion.Parametro);
                        }
                    }

                     _CommTerminal.EnviarPeticion(peticion);
                    CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                    return;
                }
                else if (_TeleprogsActuales[0].Parametro >= 3000 && _TeleprogsActuales[0].Parametro <= 3499)
                {
                    PeticionLeerTeleprogExtra peticion = new PeticionLeerTeleprogExtra();
                    peticion.Parametros = new List<ushort>();
                    lock (_TeleprogsActuales)
                    {
                        foreach (ATControlLineas.Teleprogramacion teleprogramacion in _TeleprogsActuales)
                        {
                            // Example: 3007 % 500 gives 7, and 3499 gives 499.
                            peticion.Parametros.Add((ushort)(teleprogramacion.Parametro % 500));      // La teleprog tiene los primeros 3 digitos para informar que tipo es
                        }
                    }

                    _CommTerminal.EnviarPeticion(peticion);
                    CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                    return;
                }
                else if (_TeleprogsActuales[0].Parametro >= 3500 && _TeleprogsActuales[0].Parametro <= 3999)
                {
                    PeticionLeerTeleprogTextoExtra peticion = new PeticionLeerTeleprogTextoExtra();
                    peticion.Parametros = new List<ushort>();
                    lock (_TeleprogsActuales)
                    {
                        foreach (ATControlLineas.Teleprogramacion teleprogramacion in _TeleprogsActuales)
                        {
                            // Example: 3512 % 500 gives 12, and 3500 gives 0.
                            peticion.Parametros.Add((ushort)(teleprogramacion.Parametro % 500));      // La teleprog tiene los primeros 3 digitos para informar que tipo es
                        }
                    }

                    _CommTerminal.EnviarPeticion(peticion);
                    CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                    return;
                }
                else if (_TeleprogsActuales[0].Parametro > 9000)
                {
                    // Only 9001 sends a frame; other values above 9000 send nothing yet still move
                    // to RXTRAMATP. A value of exactly 9000 is not above 9000, so it falls through
                    // to the generic read below.
                    if (_TeleprogsActuales[0].Parametro == 9001)
                    {
                        _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.SolicitarConfiguracion, 0, 0, 0, 0, 0));
                    }
                    CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                    return;
                }
                else
                {
                    // Enviar la trama de teleprogramar
                    PeticionLeerTeleprog peticion = new PeticionLeerTeleprog();
                    peticion.Parametros = new List<ParametroTeleprog>();
                    lock (_TeleprogsActuales)
                    {
                        foreach (ATControlLineas.Teleprogramacion teleprogramacion in _TeleprogsActuales)
                        {
                            peticion.Parametros.Add((ParametroTeleprog)teleprogramacion.Parametro);
                        }
                    }

                    _CommTerminal.EnviarPeticion(peticion);
                    CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                    return;
                }
            }

            // No es del boton de leer: es de teleprogramar, hay 2 para textos y 3 normales
            if (_TeleprogsActuales[0].Parametro >= 3000 && _TeleprogsActuales[0].Parametro <= 3499)
            {
                // Write ranges are tested in the order 3000–3499, 3500–3999, 2000–2999, then 9000
                // and up. Values below 2000 or from 4000 to 8999 reach the mask test further down.
                PeticionTeleprogramarExtra peticion = new PeticionTeleprogramarExtra();
                peticion.Teleprogramaciones = new List<TeleprogramacionParamExtra>();
                lock (_TeleprogsActuales)
                {
                    foreach (ATControlLineas.Teleprogramacion teleprogramacion in _TeleprogsActuales)
                    {
                        try
                        {
                            TeleprogramacionParamExtra tmp = new TeleprogramacionParamExtra();
                            tmp.Parametro = (ushort)(teleprogramacion.Parametro % 500);      // La teleprog tiene los primeros 3 digitos para informar que tipo es
                            // A null or empty Valor, or a Parametro of 9000 or more, is sent as 0.
                            // Text that uint.Parse rejects lands in the catch, for example "-1",
                            // "abc" or "4294967296", which overflows.
                            if (teleprogramacion.Parametro >= 9000 || teleprogramacion.Valor == null || teleprogramacion.Valor == "")
                                tmp.Valor = 0;
                            else
                                tmp.Valor = uint.Parse(teleprogramacion.Valor);
                            peticion.Teleprogramaciones.Add(tmp);
                        }
                        catch
                        {
                            // The failing entry is marked Erronea and left out of the request,
                            // while the rest are still sent. The request goes out even if every
                            // entry failed.
                            teleprogramacion.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Erronea;
                            teleprogramacion.TextoError = Properties.Resources.LineaFenbenia_ErrorConvirtiendoValorDelParametro;
                        }
                    }
                }

                _CommTerminal.EnviarPeticion(peticion);
                CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                return;
            }
            else if (_TeleprogsActuales[0].Parametro >= 3500 && _TeleprogsActuales[0].Parametro <= 3999)
            {
                PeticionTeleprogramarTextoExtra peticion = new PeticionTeleprogramarTextoExtra();
                peticion.Teleprogramaciones = new List<TeleprogramacionTextoExtra>();
                lock (_TeleprogsActuales)
                {
                    foreach (ATControlLineas.Teleprogramacion teleprogramacion in _TeleprogsActuales)
                    {
                        TeleprogramacionTextoExtra tmp = new TeleprogramacionTextoExtra();
                        tmp.Parametro = (ushort)(teleprogramacion.Parametro % 500);      // La teleprog tiene los primeros 3 digitos para informar que tipo es
                        // ASCII encoding turns any non-ASCII character into '?' before the bytes
                        // are copied.
                        byte[] texto = System.Text.Encoding.ASCII.GetBytes(teleprogramacion.Valor == null ? "" : teleprogramacion.Valor);
                        byte[] valor = new byte[33];
                        // Builds a fixed 33-byte field holding up to 32 bytes of text. Shorter
                        // text is padded with zeros, text longer than 32 bytes is cut at 32, and
                        // byte 32 is always 0, so the field is always terminated. Example: "AB"
                        // gives 65, 66 and then 31 zeros.
                        for (int i = 0; i < 32; i++)
                        {
                            if (i < texto.Length)
                            {
                                valor[i] = texto[i];
                            }
                            else
                            {
                                valor[i] = 0;
                            }
                        }
                        valor[32] = 0;
                        tmp.Valor = valor;
                        peticion.Teleprogramaciones.Add(tmp);
                    }
                }

                _CommTerminal.EnviarPeticion(peticion);
                CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                return;
            }
            else if (_TeleprogsActuales[0].Parametro >= 2000 && _TeleprogsActuales[0].Parametro < 3000)
            {
                PeticionTeleprogramarTexto peticion = new PeticionTeleprogramarTexto();
                peticion.Teleprogramaciones = new List<TeleprogramacionTexto>();
                lock (_TeleprogsActuales)
                {
                    foreach (ATControlLineas.Teleprogramacion teleprogramacion in _TeleprogsActuales)
                    {
                        TeleprogramacionTexto tmp = new TeleprogramacionTexto();
                        tmp.Parametro = (ParametroTeleprogTexto)teleprogramacion.Parametro;
                        // Code page 1252 is used here instead of ASCII, so characters in that page
                        // keep their single-byte value; the same 33-byte padding follows.
                        byte[] texto = System.Text.Encoding.GetEncoding(1252).GetBytes(teleprogramacion.Valor == null ? "" : teleprogramacion.Valor);
                        byte[] valor = new byte[33];
                        for (int i = 0; i < 32; i++)
                        {
                            if (i < texto.Length)
                            {
                                valor[i] = texto[i];
                            }
                            else
                            {
                                valor[i] = 0;
                            }
                        }
                        valor[32] = 0;
                        tmp.Valor = valor;
                        peticion.Teleprogramaciones.Add(tmp);
                    }
                }

                _CommTerminal.EnviarPeticion(peticion);
                CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                return;
            }
            else if (_TeleprogsActuales[0].Parametro >= 9000)
            {
                if (_TeleprogsActuales[0].Parametro == 9002)
                {
                    // Enviar la trama de alarma
                    _CommTerminal.EnviarPeticion(new PeticionAccionAlarma(OperacionAlarma.EnviarSinParar));
                    CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                    return;
                }
                else if (_TeleprogsActuales[0].Parametro == 9004)
                {
                    // Any non-empty Valor other than "0", for example "1" or "yes", selects
                    // PararEncender. A null, empty or "0" Valor selects PararApagar.
                    if (!string.IsNullOrEmpty(_TeleprogsActuales[0].Valor) && _TeleprogsActuales[0].Valor != "0")
                        _CommTerminal.EnviarPeticion(new PeticionAccionAlarma(OperacionAlarma.PararEncender));
                    else
                        _CommTerminal.EnviarPeticion(new PeticionAccionAlarma(OperacionAlarma.PararApagar));
                    CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                    return;
                }
                else if (_TeleprogsActuales[0].Parametro == 9003)
                {
                    // The return skips CambiarEstado, so this method leaves the state as
                    // IniciarProgramacionAccesos left it.
                    IniciarProgramacionAccesos(_TeleprogsActuales[0].IDTerminal);
                    return;
                }
                else if (_TeleprogsActuales[0].Parametro == 9006)
                {
                    // As with 9003, the state is not changed here after
                    // IniciarProgramacionAtencion returns.
                    IniciarProgramacionAtencion(_TeleprogsActuales[0].IDTerminal);
                    return;
                }
                else if (_TeleprogsActuales[0].Parametro == 9005)
                {
                    // Alarmas secuenciales
                    ulong uValor = UInt64.Parse(_TeleprogsActuales[0].Valor, System.Globalization.NumberStyles.HexNumber);
                    // Valor is read as hexadecimal without a 0x prefix. Bits 0–31 go in the first
                    // number and bits 32–39 in the second, and higher bits are dropped. Example:
                    // "1200000005" gives 5 and 0x12. A null or non-hex Valor throws from
                    // UInt64.Parse with no catch here, before any frame is sent or state changes.
                    _CommTerminal.EnviarPeticion(new PeticionAccionAlarmaParams(OperacionAlarma.EnviarSecuencial, (uint)(uValor & 0xFFFFFFFF), (uint)(uValor >> 32) & 0xFF, 0, 0));
                }
                // Reached by 9005 and by any value from 9000 up not matched above; those unmatched
                // values send nothing and still move to RXTRAMATP.
                CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                return;
            }

            // Si las teleprogs tienen máscara sera de tipo and-or, es decir, no son de una teleprog, sino de FIELD
            if (!string.IsNullOrEmpty(_TeleprogsActuales[0].Mascara))
            {
                // Enviar la trama de teleprogramar
                PeticionTeleprogramarAndOr peticion = new PeticionTeleprogramarAndOr();
                // Only the first entry's Mascara picks this branch. A later entry with no mask
                // gets ValorAnd 0xffffffff, so all bits pass the AND and only ValorOr takes
                // effect.
                peticion.Teleprogramaciones = new List<TeleprogramacionAndOr>();
                lock (_TeleprogsActuales)
                {
                    foreach (ATControlLineas.Teleprogramacion teleprogramacion in _TeleprogsActuales)
                    {
                        try
                        {
                            TeleprogramacionAndOr tmp = new TeleprogramacionAndOr();
                            tmp.Parametro = (ParametroTeleprog)teleprogramacion.Parametro;
                            // Value and mask are both parsed as decimal, not hex. If either fails,
                            // the entry is dropped as Erronea, as in the other write branches.
                            if (teleprogramacion.Parametro >= 9000 || teleprogramacion.Valor == null || teleprogramacion.Valor == "")
                                tmp.ValorOr = 0;
                            else
                                tmp.ValorOr  = uint.Parse(teleprogramacion.Valor);
                            if (teleprogramacion.Mascara == null || teleprogramacion.Mascara == "")
                                tmp.ValorAnd = 0xffffffff;
                            else
                                tmp.ValorAnd = uint.Parse(teleprogramacion.Mascara);
                            peticion.Teleprogramaciones.Add(tmp);
                        }
                        catch
                        {
                            teleprogramacion.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Erronea;
                            teleprogramacion.TextoError = Properties.Resources.LineaFenbenia_ErrorConvirtiendoValorDelParametro;
                        }
                    }
                }

                _CommTerminal.EnviarPeticion(peticion);
                CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                return;
            }
            else
            {
                // Enviar la trama de teleprogramar
                PeticionTeleprogramar peticion = new PeticionTeleprogramar();
                peticion.Teleprogramaciones = new List<Protocolo.Teleprogramacion>();
                lock (_TeleprogsActuales)
                {
                    foreach (ATControlLineas.Teleprogramacion teleprogramacion in _TeleprogsActuales)
                    {
                        try
                        {
                            Protocolo.Teleprogramacion tmp = new Protocolo.Teleprogramacion();
                            tmp.Parametro = (ParametroTeleprog)teleprogramacion.Parametro;
                            // Same value rules as the other numeric write branches: 0 for empty
                            // values or a Parametro of 9000 and up, and entries that fail to parse
                            // are marked Erronea and left out.
                            if (teleprogramacion.Parametro >= 9000 || teleprogramacion.Valor == null || teleprogramacion.Valor == "")
                                tmp.Valor = 0;
                            else
                                tmp.Valor = uint.Parse(teleprogramacion.Valor);
                            peticion.Teleprogramaciones.Add(tmp);
                        }
                        catch
                        {
                            teleprogramacion.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Erronea;
                            teleprogramacion.TextoError = Properties.Resources.LineaFenbenia_ErrorConvirtiendoValorDelParametro;
                        }
                    }
                }

                _CommTerminal.EnviarPeticion(peticion);
                CambiarEstado(EstadoDescarga.RXTRAMATP, 1, EstadoDescarga.TXTRAMATP);
                return;
            }
        }

        /// <summary>
        /// The body is empty, so calls have no effect on this line.
        /// </summary>
        public void ActivarFSK(bool activar)
        {
        }
    }
}
