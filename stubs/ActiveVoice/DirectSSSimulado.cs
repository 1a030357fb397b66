// Stand-in for the SAPI4 ActiveVoice text-to-speech control (COM coclass
// ACTIVEVOICEPROJECTLib.DirectSSClass), which only a Windows installation registers: under Mono
// "new DirectSSClass()" ends in DllNotFoundException (ole32.dll). No voice engine is rebuilt: it offers
// one engine mode of its own, and Speak writes silent 16-bit PCM, sized to the text, as a WAV file to
// the audio destination file given in attribute AtributoFicheroAudio. Only the members that
// Sapi4Voz.Speech calls do anything; the others throw NotSupportedException, and no event is raised.
namespace ActiveVoice
{
    using System;
    using System.IO;
    using ACTIVEVOICEPROJECTLib;

    public class DirectSSSimulado : DirectSS
    {
        /// <summary>Attribute holding the file that Speak writes its audio to (as Sapi4Voz.Speech sets it).</summary>
        public const int AtributoFicheroAudio = 1;

        private const int Frecuencia = 11025;
        private const int MilisegundosPorCaracter = 60;

        private static readonly string[] NombresModo = { "ActiveVoice simulada" };
        private static readonly string[] IDsModo = { "{6C1E0A5B-3F0D-4E52-9B0C-5A1D2B7E8F01}" };

        private int _ModoSeleccionado = 1;
        private string _FicheroAudio;

        public int ModoSeleccionado => _ModoSeleccionado;

        public string ModeName(int index) { return (index >= 1 && index <= NombresModo.Length) ? NombresModo[index - 1] : null; }

        public string ModeID(int index) { return (index >= 1 && index <= IDsModo.Length) ? IDsModo[index - 1] : null; }

        public void Select(int index)
        {
            if (index < 1 || index > NombresModo.Length)
                throw new ArgumentOutOfRangeException(nameof(index));
            _ModoSeleccionado = index;
        }

        public void set_AttributeString(int Attrib, string pVal)
        {
            if (Attrib != AtributoFicheroAudio)
                throw new NotSupportedException();
            _FicheroAudio = pVal;
        }

        public void Speak(string text)
        {
            if (_FicheroAudio == null)
                return;
            // The real control outputs synthesised speech, whereas this stub gives silence at 60
            // ms per character, mono 16-bit at 11025 Hz: 10 characters give 10*60*11025/1000*2 =
            // 13230 data bytes.
            int bytesDatos = (text ?? "").Length * MilisegundosPorCaracter * Frecuencia / 1000 * 2;
            using (BinaryWriter bw = new BinaryWriter(File.Create(_FicheroAudio)))
            {
                bw.Write(new[] { 'R', 'I', 'F', 'F' });
                bw.Write(36 + bytesDatos);
                bw.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                bw.Write(16);
                bw.Write((short)1);
                bw.Write((short)1);
                bw.Write(Frecuencia);
                bw.Write(Frecuencia * 2);
                bw.Write((short)2);
                bw.Write((short)16);
                bw.Write(new[] { 'd', 'a', 't', 'a' });
                bw.Write(bytesDatos);
                bw.Write(new byte[bytesDatos]);
            }
        }

        public string EngineID(int index) { throw new NotSupportedException(); }
        public string MfgName(int index) { throw new NotSupportedException(); }
        public string ProductName(int index) { throw new NotSupportedException(); }
        public string Speaker(int index) { throw new NotSupportedException(); }
        public string Style(int index) { throw new NotSupportedException(); }
        public int Gender(int index) { throw new NotSupportedException(); }
        public int Age(int index) { throw new NotSupportedException(); }
        public int Features(int index) { throw new NotSupportedException(); }
        public int Interfaces(int index) { throw new NotSupportedException(); }
        public int EngineFeatures(int index) { throw new NotSupportedException(); }
        public int LanguageID(int index) { throw new NotSupportedException(); }
        public string Dialect(int index) { throw new NotSupportedException(); }
        public void AudioPause() { throw new NotSupportedException(); }
        public void AudioReset() { throw new NotSupportedException(); }
        public void AudioResume() { throw new NotSupportedException(); }
        public void Inject(string value) { throw new NotSupportedException(); }
        public string Phonemes(int charset, int Flags, string input) { throw new NotSupportedException(); }
        public void PosnGet(ref int hi, ref int lo) { throw new NotSupportedException(); }
        public void TextData(int characterset, int Flags, string text) { throw new NotSupportedException(); }
        public void InitAudioDestMM(int deviceid) { throw new NotSupportedException(); }
        public void AboutDlg(int hWnd, string title) { throw new NotSupportedException(); }
        public void GeneralDlg(int hWnd, string title) { throw new NotSupportedException(); }
        public void LexiconDlg(int hWnd, string title) { throw new NotSupportedException(); }
        public void TranslateDlg(int hWnd, string title) { throw new NotSupportedException(); }
        public int FindEngine( string EngineID, string MfgName, string ProductName, string ModeID, string ModeName, int LanguageID, string Dialect, string Speaker, string Style, int Gender, int Age, int Features, int Interfaces, int EngineFeatures, int RankEngineID, int RankMfgName, int RankProductName, int RankModeID, int RankModeName, int RankLanguage, int RankDialect, int RankSpeaker, int RankStyle, int RankGender, int RankAge, int RankFeatures, int RankInterfaces, int RankEngineFeatures) { throw new NotSupportedException(); }
        public void GetPronunciation( int charset, string text, int Sense, ref string Pronounce, ref int PartOfSpeech, ref string EngineInfo) { throw new NotSupportedException(); }
        public void InitAudioDestDirect(int direct) { throw new NotSupportedException(); }
        public void InitAudioDestObject(int @object) { throw new NotSupportedException(); }
        public int Find(string RankList) { throw new NotSupportedException(); }
        public string get_AttributeString(int Attrib) { throw new NotSupportedException(); }
        public int get_AttributeMemory(int Attrib, ref int size) { throw new NotSupportedException(); }
        public void set_AttributeMemory(int Attrib, ref int size, int pVal) { throw new NotSupportedException(); }
        public void LexAddTo(uint lex, int charset, string text, string Pronounce, int PartOfSpeech, int EngineInfo, int engineinfosize) { throw new NotSupportedException(); }
        public void LexGetFrom(int lex, int charset, string text, int Sense, ref string Pronounce, ref int PartOfSpeech, ref int EngineInfo, ref int sizeofengineinfo) { throw new NotSupportedException(); }
        public void LexRemoveFrom(int lex, string text, int Sense) { throw new NotSupportedException(); }
        public void QueryLexicons(int f, ref int pdw) { throw new NotSupportedException(); }
        public void ChangeSpelling(int lex, string stringa, string stringb) { throw new NotSupportedException(); }

        public event _DirectSSEvents_ClickInEventHandler ClickIn;
        public event _DirectSSEvents_ClickOutEventHandler ClickOut;
        public event _DirectSSEvents_AudioStartEventHandler AudioStart;
        public event _DirectSSEvents_AudioStopEventHandler AudioStop;
        public event _DirectSSEvents_AttribChangedEventHandler AttribChanged;
        public event _DirectSSEvents_VisualEventHandler Visual;
        public event _DirectSSEvents_WordPositionEventHandler WordPosition;
        public event _DirectSSEvents_BookMarkEventHandler BookMark;
        public event _DirectSSEvents_TextDataStartedEventHandler TextDataStarted;
        public event _DirectSSEvents_TextDataDoneEventHandler TextDataDone;
        public event _DirectSSEvents_ActiveVoiceStartupEventHandler ActiveVoiceStartup;
        public event _DirectSSEvents_DebuggingEventHandler Debugging;
        public event _DirectSSEvents_ErrorEventHandler Error;
        public event _DirectSSEvents_warningEventHandler warning;
        public event _DirectSSEvents_VisualFutureEventHandler VisualFuture;
    }
}
