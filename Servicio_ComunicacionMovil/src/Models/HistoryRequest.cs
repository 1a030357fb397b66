/*
 * Carries the filters of a history query as JSON: a date range held as raw strings, an item type,
 * optional room, staff and patient ids, language and type strings, and optional paging. Every key
 * is Required.Default, so FromJson accepts any subset of them. Absent nullable fields stay null
 * and an absent itemType becomes 0. Each setter stores the value and calls RaisePropertyChanged
 * only when it changes. The class is internal, so only this assembly builds or reads it.
 */
using Newtonsoft.Json;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace Servicio_ComunicacionMovil.Models
{
    internal class HistoryRequest: BaseModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Dates stay strings; nothing here parses or range-checks them, so an end date before the
        /// start date passes through unchanged.
        /// </summary>
        private string _startDate;
        private string _endDate;
        /// <summary>
        /// Non-nullable: a missing itemType and an explicit 0 deserialise the same way.
        /// </summary>
        private int _itemType;
        private int? _roomID;
        private string _lang;
        private string _type;
        private int? _medicalStaffID;
        private int? _patientID;
        /// <summary>
        /// Page and PageSize get no defaults or bounds here; null, zero or negative values are kept
        /// as given.
        /// </summary>
        private int? _page;
        private int? _pageSize;

        [JsonProperty("startDate", Required = Required.Default)]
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

        [JsonProperty("endDate", Required = Required.Default)]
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

        [JsonProperty("itemType", Required = Required.Default)]
        public int ItemType
        {
            get
            {
                return _itemType;
            }
            set
            {
                if (_itemType != value)
                {
                    _itemType = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nullable ids let the JSON omit a filter; an omitted key and an explicit null both end up
        /// as null.
        /// </summary>
        [JsonProperty("roomID", Required = Required.Default)]
        public int? RoomID
        {
            get
            {
                return _roomID;
            }
            set
            {
                if (_roomID != value)
                {
                    _roomID = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("lang", Required = Required.Default)]
        public string Lang
        {
            get
            {
                return _lang;
            }
            set
            {
                if (_lang != value)
                {
                    _lang = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Type is a free string, separate from the integer ItemType; neither is checked against
        /// known values.
        /// </summary>
        [JsonProperty("type", Required = Required.Default)]
        public string Type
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

        [JsonProperty("medicalStaffID", Required = Required.Default)]
        public int? MedicalStaffID
        {
            get
            {
                return _medicalStaffID;
            }
            set
            {
                if (_medicalStaffID != value)
                {
                    _medicalStaffID = value;
                    RaisePropertyChanged();
                }
            }
        }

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

        [JsonProperty("page", Required = Required.Default)]
        public int? Page
        {
            get
            {
                return _page;
            }
            set
            {
                if (_page != value)
                {
                    _page = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("pageSize", Required = Required.Default)]
        public int? PageSize
        {
            get
            {
                return _pageSize;
            }
            set
            {
                if (_pageSize != value)
                {
                    _pageSize = value;
                    RaisePropertyChanged();
                }
            }
        }


        /// <summary>
        /// Null members are written as JSON null, because no property here sets
        /// NullValueHandling.Ignore.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Malformed JSON makes Json.NET throw; the literal null yields a null result.
        /// </summary>
        public static HistoryRequest FromJson(string data)
        {
            return JsonConvert.DeserializeObject<HistoryRequest>(data);
        }
    }
}
