/*
 * Holds one alarm's id, text and numeric state. getAlarm joins the text and the state, so content
 * "X" with estado 0 gives "X0", and aceptar sets the state to 1.
 */
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using BD;
using PAComun;
using PAComun.SistemaAvisos;
using PAComun.ConfiguracionRecursosXML;

namespace Servicio_IntegracionMovil
{
        class Alarm
    {
        private string id;
        private string content;
        private int estado;

        public Alarm(string id, string newContent,  int newEstado)
        {
            this.id = id;
            content = newContent;
            estado = newEstado;
        }

        public string getAlarm()
        {
            return content + estado;
        }

        public void aceptar()
        {
            estado = 1;
        }

        public string getId()
        {
            return id;
        }

       
    }

}
