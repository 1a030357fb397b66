using System;
using System.Collections.Generic;
using System.IO;
using ACTIVEVOICEPROJECTLib;

namespace Sapi4Voz
{
    /// <summary>
    /// SAPI4 text to speech through the ActiveVoice control (DirectSS): lists the engine modes as voices,
    /// selects one and turns a text into WAV bytes.
    /// </summary>
    public class Speech
    {
        /// <summary>Control attribute naming the file that Speak writes its audio to.</summary>
        private const int AtributoFicheroAudio = 1;

        public class Voz
        {
            /// <summary>1-based engine mode index of the control.</summary>
            public int Indice { get; set; }
            public string IDVoz { get; set; }
            public string Nombre { get; set; }
        }

        private DirectSS _Control;

        public List<Voz> Voces { get; } = new List<Voz>();

        public Speech()
        {
            try
            {
                _Control = new DirectSS();
            }
            catch (Exception)
            {
                // The COM control is registered only on Windows (here COM itself is missing): its stand-in.
                _Control = new ActiveVoice.DirectSSSimulado();
            }
            try
            {
                for (int i = 1; !string.IsNullOrEmpty(_Control.ModeName(i)); i++)
                {
                    Voces.Add(new Voz { Indice = i, IDVoz = _Control.ModeID(i), Nombre = _Control.ModeName(i) });
                }
            }
            catch (Exception)
            {
                // Past the last mode the control may answer with an error instead of an empty name.
            }
        }

        /// <summary>True when the control was created and offers at least one voice.</summary>
        public bool InicioCorrecto()
        {
            return (_Control != null) && (Voces.Count > 0);
        }

        public void SeleccionarVoz(Voz voz)
        {
            if (voz != null)
            {
                _Control.Select(voz.Indice);
            }
        }

        /// <summary>The text spoken by the selected voice as a WAV file's bytes, or null if nothing was made.</summary>
        public byte[] Generar(string texto)
        {
            string fichero = Path.GetTempFileName();
            try
            {
                _Control.set_AttributeString(AtributoFicheroAudio, fichero);
                _Control.Speak(texto);
                byte[] wav = File.ReadAllBytes(fichero);
                return (wav.Length > 0) ? wav : null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                File.Delete(fichero);
            }
        }
    }
}
