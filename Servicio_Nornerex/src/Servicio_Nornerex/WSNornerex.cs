using System.IO;
using System.Text;
using BD;
using Eventos;
using WebSocketSharp;

namespace Servicio_Nornerex
{
    /// <summary>
    /// The rounds app's connection (route /Snx). Each text message is a block of lines, the first naming it:
    /// "NFC", GUID, Fecha, IDPersona, IDRecursoTag, IDIncidencia, Observaciones: one reading of the round GUID (with neither
    /// tag nor incidence it is the round's start mark); "FIN", GUID, Fecha, IDPersona: the round's end mark, after which the
    /// round is closed (PGEvento_CerrarRonda). Empty lines are missing values. Answers "OK", or "ERROR" when GUID or Fecha is
    /// missing.
    /// </summary>
    public class WSNornerex : WSBehaviour
    {
        protected override void OnOpen()
        {
            TIPO = "App " + Context.UserEndPoint;
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (!e.IsText)
                return;
            LogIncoming(e.Data);

            var datos = ReadData(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(e.Data))), 7);
            var fecha = DateParse(datos[2]);
            if (datos[0] != "NFC" && datos[0] != "FIN")
            {
                LogIncoming("Mensaje incorrecto");
                return;
            }
            if (datos[1] == null || fecha == null)
            {
                LogOutgoing("ERROR");
                return;
            }

            bool fin = datos[0] == "FIN";
            using (var dc = new BDDataContext())
            {
                dc.RON_DescargaNFCs.InsertOnSubmit(new RON_DescargaNFC
                {
                    GUID = datos[1],
                    Fecha = fecha.Value,
                    IDPersona = IntParse(datos[3]),
                    IdRecursoTag = fin ? null : IntParse(datos[4]),
                    IdIncidencia = fin ? null : IntParse(datos[5]),
                    Observaciones = fin ? null : datos[6]
                });
                dc.SubmitChanges();
            }
            LogOutgoing("OK");

            if (fin)
                notifServicio?.EnviarEvento(new PGEvento_CerrarRonda { Guid = datos[1], Fecha = fecha.Value });
        }
    }
}
