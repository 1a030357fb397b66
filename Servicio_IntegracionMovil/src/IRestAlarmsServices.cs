using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Servicio_IntegracionMovil
{
    /// <summary>
    /// The REST contract of the Android alarm app: each Routing route bound to its method, answering JSON. The image
    /// is read by its ID in the path, the other values from the query string: Mono's System.ServiceModel.Web reads no
    /// more than one member of a JSON body, and a POST without a body ends the process.
    /// </summary>
    [ServiceContract]
    public interface IRestAlarmsServices
    {
        [OperationContract]
        [WebGet(UriTemplate = Routing.registerDevice + "?token={token}&androidID={androidID}&code={code}", ResponseFormat = WebMessageFormat.Json)]
        string registerDevice(string token, string androidID, string code);

        [OperationContract]
        [WebGet(UriTemplate = Routing.deRegisterDevice + "?token={token}&androidID={androidID}", ResponseFormat = WebMessageFormat.Json)]
        string deRegisterDevice(string token, string androidID);

        [OperationContract]
        [WebGet(UriTemplate = Routing.loginUser + "?pin={pin}", ResponseFormat = WebMessageFormat.Json)]
        List<string> loginUser(string pin);

        [OperationContract]
        [WebGet(UriTemplate = Routing.acceptAlarm + "?alarm={alarm}&trabajador={trabajador}", ResponseFormat = WebMessageFormat.Json)]
        string acceptAlarm(string alarm, string trabajador);

        [OperationContract]
        [WebGet(UriTemplate = Routing.getImage, ResponseFormat = WebMessageFormat.Json)]
        string getImage(string imageID);

        [OperationContract]
        [WebGet(UriTemplate = Routing.getAlarms, ResponseFormat = WebMessageFormat.Json)]
        string getAlarms();
    }
}
