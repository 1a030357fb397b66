/*
 * Reads, writes and resamples PCM WAV audio. LeerWav walks the RIFF chunks until it has a format
 * and then a data chunk. ConvertirAWav writes a fixed 44-byte header followed by the raw bytes.
 * ConvertirFormato reads each sample through Muestra as a 16-bit value, interpolates to the new
 * rate and writes 8- or 16-bit frames. The stream methods never dispose their reader or writer, so
 * a stream passed in stays open for the caller; the file methods open and close their own.
 */
using System;
using System.IO;
using System.Text;

namespace PAComun.ServicioVoz
{
    /// <summary>
    /// Reading, writing and converting audio. A sound file (".snd") holds the audio as a PCM WAV file.
    /// </summary>
    public partial class MensajeAudio
    {
        /// <summary>The audio of a sound file.</summary>
        public static MensajeAudio LeerArchivoSonido(string fichero)
        {
            using (FileStream fs = new FileStream(fichero, FileMode.Open, FileAccess.Read))
                return LeerWav(fs);
        }

        public void GrabarArchivoSonido(string fichero)
        {
            using (FileStream fs = new FileStream(fichero, FileMode.Create))
                ConvertirAWav(fs);
        }

        /// <summary>The audio of a PCM WAV stream, or null when the stream is not one.</summary>
        public static MensajeAudio LeerWav(Stream origen)
        {
            BinaryReader br = new BinaryReader(origen);
            if (Encoding.ASCII.GetString(br.ReadBytes(4)) != "RIFF")
                return null;
            // Skips the RIFF size; the loop stops on the data chunk or at the end of the stream
            // instead.
            br.ReadInt32();
            if (Encoding.ASCII.GetString(br.ReadBytes(4)) != "WAVE")
                return null;
            FormatoAudio? formato = null;
            while (true)
            {
                byte[] id = br.ReadBytes(4);
                // ReadBytes returns fewer bytes at the end of the stream, so running out before a
                // data chunk gives null.
                if (id.Length < 4)
                    return null;
                int tamaño = br.ReadInt32();
                string bloque = Encoding.ASCII.GetString(id);
                if (bloque == "fmt ")
                {
                    // Chunks are padded to an even length, and tamaño & 1 adds the pad byte, so a
                    // 17-byte chunk reads 18.
                    byte[] fmt = br.ReadBytes(tamaño + (tamaño & 1));
                    // Format tag 1 is PCM; any other tag is refused.
                    if (BitConverter.ToInt16(fmt, 0) != 1)
                        return null;
                    // Takes the rate from offset 4, the channel count from offset 2 and the bits
                    // per sample from offset 14. Only a count of exactly 2 counts as stereo.
                    formato = new FormatoAudio(BitConverter.ToInt32(fmt, 4), BitConverter.ToInt16(fmt, 2) == 2, BitConverter.ToInt16(fmt, 14));
                }
                else if (bloque == "data" && formato.HasValue)
                {
                    return new MensajeAudio { Formato = formato.Value, Datos = br.ReadBytes(tamaño) };
                }
                else
                {
                    br.ReadBytes(tamaño + (tamaño & 1));
                }
            }
        }

        /// <summary>Writes the audio to the stream as a PCM WAV file.</summary>
        public void ConvertirAWav(Stream destino)
        {
            byte[] datos = Datos ?? new byte[0];
            short canales = (short)(Formato.Stereo ? 2 : 1);
            // Bytes per frame: stereo 16-bit gives 2 * 16 / 8 = 4, so at 8000 Hz the byte rate
            // written below is 32000.
            short bloque = (short)(canales * Formato.Bits / 8);
            BinaryWriter bw = new BinaryWriter(destino);
            bw.Write(Encoding.ASCII.GetBytes("RIFF"));
            // 36 covers "WAVE" (4), the fmt chunk (8 + 16) and the data header (8); with 1000 data
            // bytes the RIFF size is 1036.
            bw.Write(36 + datos.Length);
            bw.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            bw.Write(16);
            bw.Write((short)1);
            bw.Write(canales);
            bw.Write(Formato.Frecuencia);
            bw.Write(Formato.Frecuencia * bloque);
            bw.Write(bloque);
            bw.Write((short)Formato.Bits);
            bw.Write(Encoding.ASCII.GetBytes("data"));
            bw.Write(datos.Length);
            bw.Write(datos);
            // Flush pushes out the buffered bytes without closing destino.
            bw.Flush();
        }

        /// <summary>The same audio in another format (rate by linear interpolation, 8 or 16 bits, mono or stereo).</summary>
        public MensajeAudio ConvertirFormato(FormatoAudio formato)
        {
            byte[] datos = Datos ?? new byte[0];
            int canalesOrigen = Formato.Stereo ? 2 : 1;
            int bytesOrigen = Formato.Bits / 8;
            // muestras counts frames, not bytes. A zero rate or a format under 8 bits gives no
            // frames, and so an empty result.
            int muestras = (Formato.Frecuencia == 0 || bytesOrigen == 0) ? 0 : datos.Length / (canalesOrigen * bytesOrigen);
            // The product goes through long so that large inputs do not overflow int. Example: 100
            // frames at 8000 Hz converted to 16000 Hz gives 200 frames.
            int muestrasDestino = muestras == 0 ? 0 : (int)((long)muestras * formato.Frecuencia / Formato.Frecuencia);
            int canalesDestino = formato.Stereo ? 2 : 1;
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < muestrasDestino; i++)
            {
                // Source position of output frame i. In the 8000-to-16000 example, i = 3 gives
                // 1.5, so j = 1 and the value lies halfway between frames 1 and 2.
                double pos = (double)i * Formato.Frecuencia / formato.Frecuencia;
                int j = (int)pos;
                // k is clamped so the last frames reuse the final source frame instead of reading
                // past it.
                int k = Math.Min(j + 1, muestras - 1);
                for (int c = 0; c < canalesDestino; c++)
                {
                    // Stereo to mono keeps only the left channel; mono to stereo copies the single
                    // channel to both.
                    int canal = Math.Min(c, canalesOrigen - 1);
                    double a = Muestra(datos, j, canal, canalesOrigen, bytesOrigen);
                    double b = Muestra(datos, k, canal, canalesOrigen, bytesOrigen);
                    short m = (short)Math.Round(a + (b - a) * (pos - j));
                    // With 8 bits, the top byte is kept and moved to the unsigned range, so 16384
                    // becomes 64 + 128 = 192. Any other Bits value writes 16-bit samples through
                    // BitConverter.
                    if (formato.Bits == 8)
                        ms.WriteByte((byte)((m >> 8) + 128));
                    else
                        ms.Write(BitConverter.GetBytes(m), 0, 2);
                }
            }
            return new MensajeAudio { Formato = formato, Datos = ms.ToArray() };
        }

        /// <summary>A sample as a 16-bit value.</summary>
        private static short Muestra(byte[] datos, int indice, int canal, int canales, int bytes)
        {
            // Samples are interleaved by frame: frame 5, channel 1 of 16-bit stereo starts at (5 *
            // 2 + 1) * 2 = 22.
            int p = (indice * canales + canal) * bytes;
            // 8-bit samples are unsigned around 128 and are scaled up, so 200 gives 72 << 8 =
            // 18432. Any other width is read as 16-bit.
            return bytes == 1 ? (short)((datos[p] - 128) << 8) : BitConverter.ToInt16(datos, p);
        }
    }
}
