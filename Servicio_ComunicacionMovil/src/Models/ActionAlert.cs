using Newtonsoft.Json;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace Servicio_ComunicacionMovil.Models
{
    [GeneratedCode("NJsonSchema", "9.6.3.0")]
    public class ActionAlert : BaseModel, INotifyPropertyChanged
    {
        private int? _patientID;
        private string _patientName;
        private string _desc;
        private ActionReason _reason;
        private int _pendingActionID;
        private int? _idHabitacion;

        [JsonProperty("patientID", Required = Required.Default)]
        public int? PatientID
        {
            get
            {
                return _patientID;
            }
            set
            {
                if (_patientID != value)
                {
                    _patientID = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("patientName", Required = Required.Default)]
        public string PatientName
        {
            get
            {
                return _patientName;
            }
            set
            {
                if (_patientName != value)
                {
                    _patientName = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("reason", Required = Required.Default)]
        public ActionReason Reason
        {
            get
            {
                return _reason;
            }
            set
            {
                if (_reason != value)
                {
                    _reason = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("desc", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Desc
        {
            get
            {
                return _desc;
            }
            set
            {
                if (_desc != value)
                {
                    _desc = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("pendingActionID", Required = Required.Default)]
        public int PendingActionID
        {
            get
            {
                return _pendingActionID;
            }
            set
            {
                if (_pendingActionID != value)
                {
                    _pendingActionID = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("roomID")]
        public int? RoomID
        {
            get
            {
                return _idHabitacion;
            }
            set
            {
                if (_idHabitacion != value)
                {
                    _idHabitacion = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ActionAlert FromJson(string data)
        {
            return JsonConvert.DeserializeObject<ActionAlert>(data);
        }
    }
}
