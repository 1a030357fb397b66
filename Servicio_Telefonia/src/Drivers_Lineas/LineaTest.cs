/*
 * Test line driver: it accepts incoming calls unless it is already in an active SIP call, speaks
 * the configured message on answer and reacts to keypad tones, logging each step through the
 * inherited log window. Its only setting, the message text, lives in the nested ConfiguracionLinea
 * object that ConfiguracionXML serializes and Configurar edits through FLineaTest_Configuracion.
 * Pressing '#' sends tone '1', '2' plays the prerecorded test prompt and '3' speaks the configured
 * text again.
 */
using System;
using System.Collections.Generic;
using VoIP;

using System.Windows.Forms;
using PGNucleo;
using PAComun.ServicioVoz;

namespace Servicio_Telefonia.Drivers_Lineas
{
    public sealed class LineaTest : LineaLogGenerico
    {
        private enum Mensajes
        {
            /// <summary>
            /// Numeric id under which the test prompt is offered by OnPeticionMensajesPregrabados
            /// and played by Decir on tone '2'.
            /// </summary>
            PRUEBA = 9999
        }
        #region Propiedades

        public override string TextoEstado
        {
            get { return Properties.Resources.ATLinea_Reposo; }
        }

        public override string NombreTipoLinea
        {
            get { return Properties.Resources.LineaTest_LineaDePruebas; }
        }

        public override string ConfiguracionXML
        {
            get
            {
                return PGObjetoSerializableXML.Serializar(_ConfiguracionLinea);
            }
            set 
            {
                try
                {
                    // A deserialization failure is swallowed, so the previous configuration, at
                    // first the default message, stays in effect.
                    _ConfiguracionLinea = (ConfiguracionLinea)PGObjetoSerializableXML.Deserializar(typeof(ConfiguracionLinea), value);
                }
                catch(Exception) { }
            }
        }

        private ConfiguracionLinea _ConfiguracionLinea = new ConfiguracionLinea();

        /// <summary>
        /// Works on the XML passed in, not on the live _ConfiguracionLinea: unreadable XML falls
        /// back to a default object, OK returns the edited object serialized again, and Cancel
        /// returns config unchanged.
        /// </summary>
        public override string Configurar(string config)
        {
            using (FLineaTest_Configuracion f = new FLineaTest_Configuracion())
            {
                try
                {
                    f.Configuracion = (ConfiguracionLinea)PGObjetoSerializableXML.Deserializar(typeof(ConfiguracionLinea), config);
                }
                catch (Exception)
                {
                    f.Configuracion = new ConfiguracionLinea();
                }

                if (f.ShowDialog() == DialogResult.OK)
                    return PGObjetoSerializableXML.Serializar(f.Configuracion);
                else
                    return config;
            }
        }

        public override List<MensajePregrabado> OnPeticionMensajesPregrabados()
        {
            return new List<MensajePregrabado>() { new MensajePregrabado((int)Mensajes.PRUEBA, "Mensaje de prueba de sonido") };
        }

        public override bool TieneConfiguracion
        {
            get { return true; }
        }

        public override void OnEventoRecibido(PGEvento evento)
        {
        }

        public override List<Type> OnPeticionEventos()
        {
            return null; 
        }

        public override void OnMensajeAudioRecibido()
        {
        }

        #endregion

        #region Eventos

        private DateTime TiempoUltimoTono;

        #endregion

        #region Metodos Auxiliares

        public override void OnColgar(string CallID, LineaVoIP.CallEndReason Razon, bool Pendiente, uint q931)
        {
            Log("Colgado: {0}", Razon.ToString());
        }

        public override void OnDTMF(char tono, int duracion)
        {
            Log("Tono {0}", tono);
            // The three tone checks are independent; any other tone is only logged.
            if (tono == '#')
            {
                GeneraDTMF('1', 2000);
            }

            if(tono == '2')
            {
                Decir((int)Mensajes.PRUEBA, false);                
            }

            if (tono == '3')
            {
                Decir(_ConfiguracionLinea.Mensaje, false);
            }
        }

        public override void OnDescolgar(string CallID)
        {
            TiempoUltimoTono = DateTime.Now;
            // Speaks the text from the current configuration as soon as the call is answered.
            Decir(_ConfiguracionLinea.Mensaje, false);
            Log("Descolgando");
        }

        public override void OnFSK(LineaVoIP.DatoFSK TipoDato, byte valor)
        {
        }

        public override LineaVoIP.RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            Log("Llamada Recibida");

            // A second call arriving during an active call gets OCUPADO; in every other state the
            // call is accepted.
            if (Estado == LineaVoIP.EstadoLinea.SIP_ACTIVA)
            {
                Log("Respuesta: OCUPADO");
                return LineaVoIP.RespuestaEntrante.OCUPADO;
            }
            else
            {
                Log("Respuesta: ACEPTAR");
                return LineaVoIP.RespuestaEntrante.ACEPTAR;
            }
        }

        public override void Worker()
        {
            // The switch has only a default branch, so each Worker pass does nothing.
            switch (Estado)
            {
                default:
                    break;
            }
        }
        #endregion

        public class ConfiguracionLinea
        {
            /// <summary>
            /// The default gives a freshly built object, such as the fallback in Configurar, a
            /// message to speak.
            /// </summary>
            public string Mensaje = "Prueba de llamada";
        }
    }
}
