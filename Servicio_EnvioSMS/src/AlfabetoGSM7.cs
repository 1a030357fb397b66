/*
 * Decodes received SMS PDUs given as hex text and builds outgoing PDUs, using two lookup strings
 * in which a character's index is its 7-bit code. DecPDU does all its parsing in its constructor,
 * reading bytes through one cursor and packed septets through a bit buffer refilled from that same
 * cursor, then exposes the sender, header bytes, timestamp and text. EncPDU also builds its whole
 * byte array in its constructor, appending to a list and packing septets least significant bit
 * first, and inserts the length byte once the septet count is known.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Servicio_EnvioSMS
{
    class AlfabetoGSM7
    {
        /// <summary>
        /// A character's index in this string is its 7-bit code: encoding uses IndexOf to get the
        /// code, and decoding indexes by the code it read.
        /// </summary>
        internal static String _ConversionGSM7 =
            "@£$¥èéùìòÇ`Øø`ÅåΔ_ΦΓΛΩΠΨΣΘΞ`ÆæßÉ"
            + " !\"#¤%&'()*+,-./0123456789:;<=>?"
            + "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ`¿"
            + "abcdefghijklmnopqrstuvwxyzäöñüà";

        /// <summary>
        /// Holds the characters reached through code 27: the septet after a 27 is looked up here,
        /// and encoding writes 27 followed by the index found here.
        /// </summary>
        internal static String _ConversionEXT7 =
            "`````````ç``````````^```````````"
            + "````````{}`````\\````````````"
            + "[~]`|Á```````Í`````Ó`````Ú````"
            + "```````á```€```í`````ó`````ú"
            + "``````````";
    }
    class DecPDU
    {
        /// <summary>
        /// Cursor into _Datos shared by every Get method; because it is a byte, the parser can
        /// never reach past offset 255.
        /// </summary>
        private byte _Posicion;
        /// <summary>
        /// Bit reader state: _ByteBuffer holds the byte being split into bits, and _BitPos is the
        /// next bit to take from it, starting at the least significant.
        /// </summary>
        private byte _BitPos;
        private byte _ByteBuffer;
        private byte[] _Datos;
        public byte Tipo { get; private set; }
        public string Numero { get; private set; }
        public byte PID { get; private set; }
        public byte DCS { get; private set; }
        public DateTime Fecha { get; private set; }
        public string Texto { get; private set; }
        #region Get
        private byte GetByte()
        {
            if (this._Posicion >= this._Datos.Length)
                throw new FormatException("PDU incompleta");
            return this._Datos[this._Posicion++];
        }
        /// <summary>
        /// Skips n bytes, and throws when that would pass the end of the data or the range of the
        /// byte-sized cursor.
        /// </summary>
        private void Saltar(byte n)
        {
            int nueva = this._Posicion + n;
            if (nueva > this._Datos.Length || nueva > byte.MaxValue)
                throw new FormatException("PDU incompleta");
            this._Posicion = (byte)nueva;
        }
        /// <summary>
        /// Reads one swapped-digit byte, with the low nibble as tens and the high nibble as units,
        /// so 0x52 yields 25.
        /// </summary>
        private byte GetByteHalfNibble()
        {
            byte b = this.GetByte();
            return (byte)(((b & 0x0F) * 10) + (b >> 4));
        }
        /// <summary>
        /// Loads the first byte for bit reading; it must run before GetBit, which only refills
        /// after bit 7 of the buffer has been used.
        /// </summary>
        private void ResetBit()
        {
            this._BitPos = 0;
            this._ByteBuffer = this.GetByte();
        }
        private byte GetBit()
        {
            if (this._BitPos > 7)
            {
                this._ByteBuffer = this.GetByte();
                this._BitPos = 0;
            }
            byte b = ((this._ByteBuffer & (1 << this._BitPos)) == 0) ? ((byte)0) : ((byte)1);
            this._BitPos++;
            return b;
        }
        /// <summary>
        /// Assembles a septet least significant bit first, crossing byte boundaries as needed:
        /// bytes 0xC8 0x34 give 0x48, then 0x69.
        /// </summary>
        private byte Get7Bit()
        {
            int i;
            int b = 0;
            for (i = 0; i < 7; i++)
            {
                if (this.GetBit() != 0) 
                    b |= 1 << i;
            }

            return (byte)(b);
        }
        /// <summary>
        /// Reads tamano septets, drops the first ignorar of them (the space a user data header
        /// takes) and maps the rest through the main table; code 27 is not output but makes the
        /// next septet come from the extension table.
        /// </summary>
        private string DecGSM7(byte tamano, byte ignorar)
        {
            bool ext = false;
            StringBuilder res = new StringBuilder();
            this.ResetBit();
            for (int i=0; i<tamano; i++)
            {
                int val = this.Get7Bit();
                if (ignorar != 0)
                {
                    ignorar--;
                    continue;
                }
                if (ext)
                {
                    res.Append(AlfabetoGSM7._ConversionEXT7[val]);
                    ext = false;
                    continue;
                }
                if (val == 27)
                {
                    ext = true;
                    continue;
                }
                res.Append(AlfabetoGSM7._ConversionGSM7[val]);
            }
            return res.ToString();
        }
        /// <summary>
        /// Reads address digits in semi-octet order, low nibble first, and stops at a 0xF filler
        /// nibble; tamNumero must already be even, because the loop reads tamNumero/2 bytes. Type
        /// bits 4-6 choose between digits and packed text.
        /// </summary>
        private string GetNumero(byte tipoNumero, byte tamNumero)
        {
            StringBuilder numero = new StringBuilder();
            switch ((tipoNumero >> 4) & 0x7)
            {
                case 0x00: //Unknown
                case 0x01: //Internal
                case 0x02: //Local
                case 0x03: //Special
                case 0x04: //Subscriber
                    // A leading '+' is added only when those bits equal 1.
                    if (((tipoNumero >> 4) & 0x7) == 1) //Internal
                        numero.Append("+");
                    for (int i = 0; i < tamNumero / 2; i++)
                    {
                        byte da = this.GetByte();
                        int digito = da & 0x0F;
                        if (digito == 0x0F)
                            break;
                        numero.Append((char)(digito + '0'));
                        digito = da >> 4;
                        if (digito == 0x0F)
                            break;
                        numero.Append((char)(digito + '0'));
                    }
                    break;
                case 0x05: //Alfanumerico
                    // tamNumero counts semi-octets, so the text holds tamNumero*4 bits: 14
                    // semi-octets give 56 bits, or 8 septets.
                    numero.Append(this.DecGSM7((byte)(tamNumero * 4 / 7), 0));
                    break;
                case 0x06: //Reservado
                    break;
                case 0x07: //Reservado
                    break;
                default:
                    break;
            }
            return numero.ToString();
        }
        #endregion

        public DecPDU(String PDUHex)
        {
            byte b;
            this._Posicion = 0;

            // Each byte takes two hex characters, so an odd trailing character is ignored.
            int total = PDUHex.Length / 2;
            this._Datos = new byte[total];
            for (int i = 0; i < total; i++)
            {
                this._Datos[i] = byte.Parse(PDUHex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }
            b = this.GetByte();
            // The first byte is the length of the SMSC field, so that many bytes are skipped
            // whole.
            this.Saltar(b); //SMSC
            this.Tipo = this.GetByte();

            byte tamNumero, tipoNumero;
            tamNumero = this.GetByte();
            tipoNumero = this.GetByte();
            // The address length is given in digits; rounding up to even matches the whole bytes
            // stored, so 11 digits become 12 and are read as 6 bytes.
            tamNumero += (byte)(tamNumero % 2);
            this.Numero = this.GetNumero(tipoNumero, tamNumero);

            this.PID = this.GetByte();
            this.DCS = this.GetByte();

            //Fecha
            Int32 y, M, d, h, m, s;
            // The timestamp is seven swapped-digit bytes, and the two-digit year is placed in
            // 2000-2099. The time-zone byte is read only to move the cursor forward, and the
            // DateTime constructor throws on out-of-range fields.
            y = this.GetByteHalfNibble() + 2000;
            M = this.GetByteHalfNibble();
            d = this.GetByteHalfNibble();
            h = this.GetByteHalfNibble();
            m = this.GetByteHalfNibble();
            s = this.GetByteHalfNibble();
            this.GetByteHalfNibble(); //Tiempo zona
            this.Fecha = new DateTime(y, M, d, h, m, s);

            // User data length: septets in the GSM 7-bit branch, bytes in the other branches.
            b = this.GetByte();
            // Bits 2-3 of DCS choose the alphabet.
            if (((this.DCS >> 2) & 0x03) == 0x00) //GSM7Bit
            {
                byte ignorar = 0;
                // When bit 0x40 of the first byte is set, the data starts with a header. Its
                // length byte plus one gives the header size in bytes, which is turned into
                // septets rounded up and skipped. For example, length 5 gives 6 bytes, which is 48
                // bits: 6 septets with 6 bits left over, so 7 septets are skipped.
                if ((this.Tipo & 0x40) != 0)
                {
                    byte tamSMS = (byte)(this.GetByte() + 1);
                    // Steps back so that DecGSM7 starts at the header length byte, since the
                    // skipped septets include it.
                    this._Posicion--;
                    int bitOcupados = (tamSMS * 8) / 7;
                    int bitsSobrantes = (tamSMS * 8) % 7;
                    ignorar = (byte)bitOcupados;
                    if (bitsSobrantes != 0)
                        ignorar++;
                }
                this.Texto = this.DecGSM7(b, ignorar);
                return;
            }
            if ((this.Tipo & 0x40) != 0)
            {
                byte udhl = this.GetByte();
                this.Saltar(udhl);
                // The declared length counts the header and its length byte, so both are
                // subtracted to leave the length of the body.
                b = (byte)(b - udhl - 1);
            }
            byte[] mensaje = new byte[b];
            for (int i = 0; i < b; i++)
                mensaje[i] = this.GetByte();
            if (((this.DCS >> 2) & 0x03) == 0x01)//Ascii7Bit
            {
                this.Texto = Encoding.ASCII.GetString(mensaje, 0, b);
                return;
            }
            if (((this.DCS >> 2) & 0x03) == 0x02)//UTF16
            {
                this.Texto = Encoding.BigEndianUnicode.GetString(mensaje, 0, b);
                return;
            }
            // Any other alphabet value yields empty text.
            this.Texto="";
        }

    }
    class EncPDU
    {
        /// <summary>
        /// Bytes of the PDU under construction; ToArray turns them into PDU at the end.
        /// </summary>
        private List<byte> _TmpPDU = new List<byte>();
        /// <summary>
        /// Number of septets written by EncGSM7, later inserted as the user data length.
        /// </summary>
        private int _Septetos;
        private int _BitPos;
        private byte _ByteBuffer;

        public byte[] PDU { get; private set; }
        private void ResetBit()
        {
            this._BitPos = 0;
            this._ByteBuffer = 0x00;
        }
        /// <summary>
        /// Writes one bit at _BitPos. A full byte is appended only when the next bit arrives, so
        /// the last byte stays in the buffer until FillBits.
        /// </summary>
        private void PutBit(byte b)
        {
            if (this._BitPos > 7)
            {
                this._TmpPDU.Add(this._ByteBuffer);
                this._ByteBuffer = 0;
                this._BitPos = 0;
            }
            if (b != 0)
                this._ByteBuffer |= (byte)(1 << this._BitPos);
            this._BitPos++;
        }
        private void Put7Bit(byte b)
        {
            for (int i = 0; i < 7; i++)
            {
                if ((b & (1 << i)) != 0)
                    this.PutBit(1);
                else
                    this.PutBit(0);
            }
        }
        /// <summary>
        /// Appends the pending byte, whether partial or full; when _BitPos is 0, nothing was
        /// written. 160 septets are 1120 bits, exactly 140 bytes, and the last of those bytes is
        /// appended here.
        /// </summary>
        private void FillBits()
        {
            if (this._BitPos != 0)
                this._TmpPDU.Add(this._ByteBuffer);
        }
        /// <summary>
        /// Packs text as septets and stops at 160. An extension character needs two septets, so
        /// when only one fits, it and everything after it are left out. Characters found in neither
        /// table are skipped.
        /// </summary>
        public void EncGSM7(String texto)
        {
            int t = 0;

            this.ResetBit();
            foreach (char ch in texto)
            {
                if (t >= 160)
                    break;
                //Intenta primero sin extension
                int pos = AlfabetoGSM7._ConversionGSM7.IndexOf(ch);
                if (pos != -1)
                {
                    this.Put7Bit((byte)(pos));
                    t++;
                    continue;
                }
                //Intenta con la extension
                pos = AlfabetoGSM7._ConversionEXT7.IndexOf(ch);
                if (pos != -1)
                {
                    if (t + 2 > 160)
                        break;
                    this.Put7Bit(27);
                    this.Put7Bit((byte)pos);
                    t += 2;
                }
            }
            this._Septetos = t;
            this.FillBits();
        }
        /// <summary>
        /// Writes digits two per byte, with the first digit in the low nibble, and pads an odd
        /// count with 0xF: "12345" gives 0x21, 0x43, 0xF5.
        /// </summary>
        private void PutNumero(String numero)
        {
            int tam = numero.Length;
            tam += numero.Length & 0x01;
            for (int i = 0; i < tam/2; i++)
            {
                byte abyte = 0x00;
                byte nib=0x0F;
                if ((2*i)<numero.Length)
                    nib = (byte)(numero[2 * i] - '0');
                abyte |= nib;
                nib = 0x0F;
                if ((2*i+1)<numero.Length)
                    nib = (byte)(numero[2 * i + 1] - '0');
                abyte |= (byte)(nib << 4);
                this._TmpPDU.Add(abyte);
            }
        }
        public EncPDU(String destino, String texto, PAComun.ServicioEnvioSMS.EnviarSMS.TipoSMS tipo)
        {
            // An SMSC length of 0 leaves the service centre out of the PDU.
            this._TmpPDU.Add(0x00);
            this._TmpPDU.Add(0x11);
            this._TmpPDU.Add(0x00);

            // The address length counts digits only, without the '+'.
            this._TmpPDU.Add((byte)(destino.Length > 0 && destino[0] == '+' ? destino.Length - 1 : destino.Length));
            // 0x91 marks a number written with '+', and the '+' is then stripped; other numbers
            // get 0xA1.
            if (destino[0] == '+')
            {
                this._TmpPDU.Add(0x91);
                destino = destino.Substring(1);
            }
            else
            {
                this._TmpPDU.Add(0xA1);
            }
            this.PutNumero(destino);
            this._TmpPDU.Add(0x00);

            // DCS is 0x10 for the flash type and 0x00 otherwise; both leave bits 2-3 at zero, the
            // GSM 7-bit alphabet.
            if (tipo == PAComun.ServicioEnvioSMS.EnviarSMS.TipoSMS.Flash)
                this._TmpPDU.Add(0x10);
            else
                this._TmpPDU.Add(0x00);

            this._TmpPDU.Add(0xAA);
            // The septet count is only known after encoding, so this position is noted first and
            // the count byte is inserted there afterwards, ahead of the packed text.
            int posTam = this._TmpPDU.Count;
            this.EncGSM7(texto);
            this._TmpPDU.Insert(posTam, (byte)this._Septetos);
            this.PDU = this._TmpPDU.ToArray();
        }
    }
}
