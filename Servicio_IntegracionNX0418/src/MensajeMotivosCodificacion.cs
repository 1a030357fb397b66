/*
 * Sends alarm and task coding reasons together as one stream of MotivosAlarma messages of up to 20
 * entries each, telling them apart by Tipo 1 for alarms and 2 for tasks.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX0418
{
    public class MensajeMotivosCodificacion : MensajeNX0418Enviar
    {
        private int MAX_NUM_MOTIVOS = 20;
        private Dictionary<int, string> _MotivosAlarmas;
        private Dictionary<int, string> _MotivosTareas;

        /// <summary>
        /// Alarm reasons go first, then task reasons, and the count carries across both loops, so
        /// one message can mix the two types. For example, 15 alarm and 10 task reasons give a
        /// first message with 15 alarm and 5 task entries and FinTransmision 0, then 5 task entries
        /// with FinTransmision 1.
        /// </summary>
        public override List<string> Mensaje
        {
            get
            {
                List<MotivosAlarma> lista = new List<MotivosAlarma>();
                MotivosAlarma motivosAlarma = new MotivosAlarma();
                // Keys come in Dictionary enumeration order, which the type does not promise to be
                // sorted.
                foreach (int motivo in _MotivosAlarmas.Keys)
                {
                    if (motivosAlarma.ListaMotivos.Count == MAX_NUM_MOTIVOS)
                    {
                        motivosAlarma.FinTransmision = 0;
                        lista.Add(motivosAlarma);
                        motivosAlarma = new MotivosAlarma();
                    }

                    MotivosAlarma.Motivo entradaMotivo = new MotivosAlarma.Motivo();
                    entradaMotivo.ID = motivo;
                    entradaMotivo.Texto = _MotivosAlarmas[motivo];
                    entradaMotivo.Tipo = 1;
                    motivosAlarma.ListaMotivos.Add(entradaMotivo);
                }
                foreach (int motivo in _MotivosTareas.Keys)
                {
                    if (motivosAlarma.ListaMotivos.Count == MAX_NUM_MOTIVOS)
                    {
                        motivosAlarma.FinTransmision = 0;
                        lista.Add(motivosAlarma);
                        motivosAlarma = new MotivosAlarma();
                    }
                    MotivosAlarma.Motivo entradaMotivo = new MotivosAlarma.Motivo();
                    entradaMotivo.ID = motivo;
                    entradaMotivo.Texto = _MotivosTareas[motivo];
                    entradaMotivo.Tipo = 2;
                    motivosAlarma.ListaMotivos.Add(entradaMotivo);
                }
                motivosAlarma.FinTransmision = 1;
                lista.Add(motivosAlarma);

                // Serializamos la lista
                List<string> salida = new List<string>();
                foreach (MotivosAlarma motivosSalida in lista)
                {
                    salida.Add(motivosSalida.Serializar());
                }
                return salida;
            }
        }

        /// <summary>
        /// Both dictionaries are stored by reference and read each time Mensaje is evaluated.
        /// </summary>
        public MensajeMotivosCodificacion(Dictionary<int, string> motivosAlarma, Dictionary<int, string> motivosTarea)
        {
            _MotivosAlarmas = motivosAlarma;
            _MotivosTareas = motivosTarea;
        }

    }
}
