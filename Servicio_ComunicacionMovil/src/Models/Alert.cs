using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Data.SqlTypes;

/*
•	Alertas normales = 1
•	Alertas de baños: = 2
•	Alertas de monitor =3
•	Alertas de ayuda = 4
•	Alertas de médico = 5
•	Alertas control errantes = 6
•	Alertas de ayuda y médico = 7
 */

namespace Servicio_ComunicacionMovil.Models
{
    [GeneratedCode("NJsonSchema", "9.6.3.0")]
    public class Alert: IdWithDescModel
    {
        public enum AlertType : int
        {
            NORMAL = 1,
            BAÑO = 2,
            MONITOR = 3,
            AYUDA = 4,
            MEDICO = 5,
            CONTROL_ERRANTES = 6,
            AYUDA_MEDICO = 7,
            AYUDA_MEDICO_ENFERMERA = 8,
            ACCESOS = 9,
        }

        private StatusEvent _status = new StatusEvent();
        private int _type;
        private Room _room = new Room();
        private string _startDate;
        private string _endDate;
        private int _priority;
        private ActionAlert _action = new ActionAlert();
        private string _origin;
        private List<StatusEvent> _statuses;
        private bool _requirePresenceInRoom;

        [JsonProperty("type", Required = Required.Always)]
        public int Type
        {
            get
            {
                return _type;
            }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("startDate", Required = Required.Always)]
        public string StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("endDate", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("priority", Required = Required.Always)]
        public int Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                if (_priority != value)
                {
                    _priority = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("status", Required = Required.Always)]
        public StatusEvent Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("origin", Required = Required.Always)]
        public string Origin
        {
            get
            {
                return _origin;
            }
            set
            {
                if (_origin != value)
                {
                    _origin = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("room", Required = Required.Always)]
        public Room Room
        {
            get
            {
                return _room;
            }
            set
            {
                if (_room != value)
                {
                    _room = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("action", Required = Required.Always)]
        public ActionAlert Action
        {
            get
            {
                return _action;
            }
            set
            {
                if (_action != value)
                {
                    _action = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("statuses", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<StatusEvent> Statuses
        {
            get
            {
                return _statuses;
            }
            set
            {
                if (_statuses != value)
                {
                    _statuses = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool RequirePresenceInRoom
        {
            get
            {
                return true;
            }
            set
            {
                if (_requirePresenceInRoom != value)
                {
                    _requirePresenceInRoom = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Alert FromJson(string data)
        {
            return JsonConvert.DeserializeObject<Alert>(data);
        }
    }
}
