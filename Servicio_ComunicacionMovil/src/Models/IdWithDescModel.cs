/*
 * Base for models that carry an integer id and a description. Both are Required.Always in JSON, so
 * deserialising throws if either key is missing.
 */
using Newtonsoft.Json;

namespace Servicio_ComunicacionMovil.Models
{
    public class IdWithDescModel: BaseModel
    {
        private int _id;
        private string _desc;

        [JsonProperty("id", Required = Required.Always)]
        public int Id {
            get
            {
                return _id;
            }
            // Unlike Desc, a changed Id is stored without calling RaisePropertyChanged.
            set
            {
                if (_id != value)
                {
                    _id = value;
                }
            }
        }

        [JsonProperty("desc", Required = Required.Always)]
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
    }
}
