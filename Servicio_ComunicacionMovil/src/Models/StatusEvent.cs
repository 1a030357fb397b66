using Newtonsoft.Json;
using System.ComponentModel;

namespace Servicio_ComunicacionMovil.Models {

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "9.6.3.0")]
    public class StatusEvent : INotifyPropertyChanged {
        public enum State {
            DISPARADA,
            ACEPTADA,
            ATENDIDA,
            CODIFICADA
        }

        private int _id;
        private string _desc;
        private string _date;
        private int _pendingActionID;

        [JsonProperty("id", Required = Required.Always)]
        public int Id {
            get { return _id; }
            set {
                if (_id != value) {
                    _id = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("desc", Required = Required.Default)]
        public string Desc {
            get { return _desc; }
            set {
                if (_desc != value) {
                    _desc = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("date", Required = Required.Default)]
        public string Date {
            get { return _date; }
            set {
                if (_date != value) {
                    _date = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("pendingActionID", Required = Required.Default)]
        public int PendingActionID {
            get { return _pendingActionID; }
            set {
                if (_pendingActionID != value) {
                    _pendingActionID = value;
                    RaisePropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ToJson() {
            return JsonConvert.SerializeObject( this );
        }

        public static StatusEvent FromJson( string data ) {
            return JsonConvert.DeserializeObject<StatusEvent>( data );
        }

        protected virtual void RaisePropertyChanged() { }
    }
}
