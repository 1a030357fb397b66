using System;
using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ServicioVoz
{
    /// <summary>Audio format: sample rate, channels and bits per sample.</summary>
    [Serializable]
    public struct FormatoAudio
    {
        public int Frecuencia { get; set; }
        public bool Stereo { get; set; }
        public int Bits { get; set; }

        public FormatoAudio(int frecuencia, bool stereo, int bits)
        {
            Frecuencia = frecuencia;
            Stereo = stereo;
            Bits = bits;
        }
    }

    /// <summary>A block of PCM audio in its format.</summary>
    [Serializable]
    public partial class MensajeAudio
    {
        public FormatoAudio Formato { get; set; }
        public byte[] Datos { get; set; }
    }

    /// <summary>A prerecorded prompt that a service offers to the voice service: its id and its texts.</summary>
    [Serializable]
    public class MensajePregrabado
    {
        public int IDMensaje { get; set; }
        public string Descripcion { get; set; }
        public string Texto { get; set; }

        public MensajePregrabado()
        {
        }

        public MensajePregrabado(int idMensaje, string descripcion)
            : this(idMensaje, descripcion, descripcion)
        {
        }

        public MensajePregrabado(int idMensaje, string descripcion, string texto)
        {
            IDMensaje = idMensaje;
            Descripcion = descripcion;
            Texto = texto;
        }
    }

    /// <summary>Asks the voice service to speak a text.</summary>
    [Serializable]
    public class SVPeticionMensajeVoz : PGEvento
    {
        public string Mensaje { get; set; }
        /// <summary>Speaking rate, -10 to 10 (0 normal).</summary>
        public int Velocidad { get; set; }
        /// <summary>The audio may come from, and goes to, the voice service's phrase cache.</summary>
        public bool Cacheable { get; set; } = true;
        public FormatoAudio? Formato { get; set; }
        public bool Encolar { get; set; }
        public bool Repetir { get; set; }
        public string Origen { get; set; }
    }

    /// <summary>Asks the voice service for a prerecorded prompt.</summary>
    [Serializable]
    public class SVPeticionMensajePregrabado : PGEvento
    {
        public int IDMensaje { get; set; }
        public FormatoAudio? Formato { get; set; }
        public bool Encolar { get; set; }
        public bool Repetir { get; set; }
        public string Origen { get; set; }
    }

    /// <summary>The audio of a request (Referencia is the request's GUID).</summary>
    [Serializable]
    public class SVRespuestaAudioGenerado : PGEvento
    {
        public Guid Referencia { get; set; }
        public int IDMensaje { get; set; }
        public bool Encolar { get; set; }
        public bool Repetir { get; set; }
        public MensajeAudio Audio { get; set; }
        /// <summary>The spoken text (of a SVPeticionMensajeVoz).</summary>
        public string Texto { get; set; }
        public List<PGNucleo.Clases.Eventos.PGDestino.PGDestino> Destinos { get; set; }
    }

    /// <summary>Asks every service for the prerecorded prompts it uses.</summary>
    [Serializable]
    public class SVSolicitarMensajesPregrabados : PGEvento
    {
    }

    /// <summary>The prerecorded prompts of a service.</summary>
    [Serializable]
    public class SVRespuestaMensajesPregrabados : PGEvento
    {
        public List<MensajePregrabado> Mensajes { get; set; } = new List<MensajePregrabado>();
    }
}
