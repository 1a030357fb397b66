// Stand-in for System.Speech.Synthesis (System.Speech is absent from Mono). The speaking is handed to
// Debian's espeak-ng: its voices are the installed voices, and Speak writes the PCM that espeak-ng
// makes (16-bit mono at its own rate) to the output stream in the format asked for. Only the members
// that part 056 calls.
namespace System.Speech.Synthesis
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Speech.AudioFormat;
    using System.Text;

    public class VoiceInfo
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
    }

    public class InstalledVoice
    {
        public VoiceInfo VoiceInfo { get; internal set; }
    }

    public class SpeechSynthesizer : IDisposable
    {
        private const string Programa = "espeak-ng";
        private VoiceInfo _Voz;
        private Stream _Salida;
        private SpeechAudioFormatInfo _Formato;

        /// <summary>-10 (slowest) to 10 (fastest), 0 the voice's normal speed.</summary>
        public int Rate { get; set; }

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            // "espeak-ng --voices": a header line, then "Pty Language Age/Gender VoiceName File ...".
            List<InstalledVoice> voces = new List<InstalledVoice>();
            string[] lineas = Ejecutar("--voices", null, out _).Split('\n');
            for (int i = 1; i < lineas.Length; i++)
            {
                string[] campos = lineas[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (campos.Length >= 5)
                    voces.Add(new InstalledVoice { VoiceInfo = new VoiceInfo { Id = campos[1], Name = campos[3] } });
            }
            return voces.AsReadOnly();
        }

        public void SelectVoice(string name)
        {
            foreach (InstalledVoice v in GetInstalledVoices())
            {
                if (v.VoiceInfo.Name == name)
                {
                    _Voz = v.VoiceInfo;
                    return;
                }
            }
            throw new ArgumentException("Voz no instalada: " + name, nameof(name));
        }

        public void SetOutputToAudioStream(Stream audioDestination, SpeechAudioFormatInfo formatInfo)
        {
            _Salida = audioDestination;
            _Formato = formatInfo;
        }

        public void Speak(string textToSpeak)
        {
            // espeak-ng's normal speed is 175 words per minute; rate 10 is three times faster, -10 three times slower.
            int palabrasMinuto = (int)(175 * Math.Pow(3, Math.Max(-10, Math.Min(10, Rate)) / 10.0));
            string argumentos = "--stdout -s " + palabrasMinuto + (_Voz != null ? " -v " + _Voz.Id : "");
            Ejecutar(argumentos, textToSpeak, out byte[] wav);
            if (_Salida == null)
                return;
            byte[] pcm = ConvertirPcm(wav, _Formato);
            _Salida.Write(pcm, 0, pcm.Length);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The PCM of espeak-ng's WAV (its header's sizes are unset, as it writes to a pipe: everything after
        /// the "data" chunk header is audio) in the format asked for.
        /// </summary>
        private static byte[] ConvertirPcm(byte[] wav, SpeechAudioFormatInfo formato)
        {
            int frecuencia = BitConverter.ToInt32(wav, 24);
            int datos = 12;
            while (datos + 8 <= wav.Length && Encoding.ASCII.GetString(wav, datos, 4) != "data")
                datos += 8 + BitConverter.ToInt32(wav, datos + 4);
            datos += 8;
            int muestras = Math.Max(0, (wav.Length - datos) / 2);
            if (formato == null)
                formato = new SpeechAudioFormatInfo(frecuencia, AudioBitsPerSample.Sixteen, AudioChannel.Mono);
            int salida = (int)((long)muestras * formato.SamplesPerSecond / frecuencia);
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < salida; i++)
            {
                // Linear interpolation between the two nearest source samples.
                double pos = (double)i * frecuencia / formato.SamplesPerSecond;
                int j = (int)pos;
                short a = BitConverter.ToInt16(wav, datos + 2 * j);
                short b = j + 1 < muestras ? BitConverter.ToInt16(wav, datos + 2 * (j + 1)) : a;
                short m = (short)(a + (b - a) * (pos - j));
                for (int c = 0; c < formato.ChannelCount; c++)
                {
                    if (formato.BitsPerSample == 8)
                        ms.WriteByte((byte)((m >> 8) + 128));
                    else
                        ms.Write(BitConverter.GetBytes(m), 0, 2);
                }
            }
            return ms.ToArray();
        }

        private static string Ejecutar(string argumentos, string entrada, out byte[] salida)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Programa, argumentos)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            using (Process p = Process.Start(psi))
            {
                using (StreamWriter sw = new StreamWriter(p.StandardInput.BaseStream, new UTF8Encoding(false)))
                    sw.Write(entrada ?? "");
                MemoryStream ms = new MemoryStream();
                p.StandardOutput.BaseStream.CopyTo(ms);
                p.WaitForExit();
                salida = ms.ToArray();
                return Encoding.UTF8.GetString(salida);
            }
        }
    }
}
