/*
 * Models the fields of a care-register form and turns a loosely typed field into a strongly typed
 * one. CareRegisterFieldDTO accepts every attribute any field kind may carry, with none of them
 * required. Get() reads Code through GetFieldType() to choose a subclass of CareRegisterField. It
 * copies the shared properties, then copies only the members that kind declares. The typed
 * subclasses mark every member Required.Always, so Newtonsoft.Json throws if one is absent when
 * reading, or null when writing. The DTO is what CareRegisterToSave carries in its Fields list.
 */
using Newtonsoft.Json;
using SyteRen.Types;
using SyteRen.Utils;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SyteRen.Models
{
    /// <summary>
    /// Base of every typed field. Because all four members are Required.Always, a typed field with
    /// a null Code, Type or Name cannot be serialized.
    /// </summary>
    public class CareRegisterField
    {
        [JsonProperty("code", Required = Required.Always)]
        public string Code { get; set; }

        [JsonProperty("type", Required = Required.Always)]
        public string Type { get; set; }

        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Must be a JSON boolean, not the words of the trailing comment.
        /// </summary>
        [JsonProperty("mandatory", Required = Required.Always)] //Yes / No
        public bool Mandatory { get; set; } //Yes / No
    }

    public class CareRegisterCheckField : CareRegisterField
    {
        [JsonProperty("value", Required = Required.Always)]
        public bool Value { get; set; }
    }

    public class CareRegisterDateField : CareRegisterField
    {
        [JsonProperty("value", Required = Required.Always)]
        public string Value { get; set; }

        [JsonProperty("format", Required = Required.Always)]
        public string Format { get; set; } //En teoria siempre es DateTime.ISO8601 = “yyyy-MM-dd’T’HH:mm:ss’Z’”;

        [JsonProperty("opened", Required = Required.Always)]
        public bool Opened { get; set; } //¿Se puede modificar?
    }

    public class CareRegisterDatetimeField : CareRegisterField
    {
        [JsonProperty("value", Required = Required.Always)]
        public string Value { get; set; }

        [JsonProperty("format", Required = Required.Always)]
        public string Format { get; set; } //En teoria siempre es DateTime.ISO8601 = “yyyy-MM-dd’T’HH:mm:ss’Z’”;

        [JsonProperty("opened", Required = Required.Always)]
        public bool Opened { get; set; } //¿Se puede modificar?
    }

    public class CareRegisterTextField : CareRegisterField
    {
        /// <summary>
        /// Implica que Code = TEXT y Type = Texto
        /// </summary>
        public CareRegisterTextField()
        {
            // Default Code and Type for a text field. Get() overwrites both afterwards with the
            // DTO's own values.
            Code = "TEXT";
            Type = "Texto";
        }

        /// <summary>
        /// Campo de las anotaciones/observaciones en un formulario de registro de cuidado.
        /// </summary>
        /// <param name="notes">Anotaciones/Observaciones</param>
        public CareRegisterTextField(string notes)
        {
            Code = "TEXT";
            Type = "Texto";
            // Every member gets a value because all are Required.Always. Measure is an empty
            // string rather than null for the same reason, and a null notes would make
            // serialization throw.
            Name = "Observaciones";
            Mandatory = false;
            Measure = "";
            Value = notes;
        }

        [JsonProperty("value", Required = Required.Always)]
        public string Value { get; set; }

        [JsonProperty("measure", Required = Required.Always)]
        public string Measure { get; set; }
    }

    /// <summary>
    /// The list and yes/no fields carry their options. Get() rebuilds each option from its Name
    /// alone.
    /// </summary>
    public class CareRegisterListField : CareRegisterField
    {
        [JsonProperty("value", Required = Required.Always)]
        public string Value { get; set; }

        [JsonProperty("measure", Required = Required.Always)]
        public string Measure { get; set; } //Nombre de la medida para registrar el cuidado. Ejemplo: Edad

        [JsonProperty("options", Required = Required.Always)]
        public IEnumerable<NameValueOption> Options { get; set; }
    }

    public class CareRegisterNumericField : CareRegisterField
    {
        [JsonProperty("value", Required = Required.Always)]
        public string Value { get; set; }

        [JsonProperty("measure", Required = Required.Always)]
        public string Measure { get; set; } //Medida física

        [JsonProperty("min", Required = Required.Always)]
        public string Min { get; set; }

        [JsonProperty("max", Required = Required.Always)]
        public string Max { get; set; }
    }

    public class CareRegisterYesNoField : CareRegisterField
    {
        [JsonProperty("value", Required = Required.Always)]
        public string Value { get; set; }

        [JsonProperty("options", Required = Required.Always)]
        public IEnumerable<NameValueOption> Options { get; set; }
    }

    /// <summary>
    /// Catch-all shape used on the wire. All members are Required.Default, so any subset may be
    /// present. The string members start as empty strings, so they are not null when their key is
    /// missing.
    /// </summary>
    public class CareRegisterFieldDTO : CareRegisterField
    {
        [JsonProperty("format", Required = Required.Default)]
        public string Format { get; set; } = string.Empty;

        /// <summary>
        /// Typed as object because the JSON value may be text or a boolean depending on the field
        /// kind. Get() casts it to the type that kind expects.
        /// </summary>
        [JsonProperty("value", Required = Required.Default)]
        public object Value { get; set; }

        [JsonProperty("measure", Required = Required.Default)]
        public string Measure { get; set; } = string.Empty; //Medida física

        [JsonProperty("min", Required = Required.Default)]
        public string Min { get; set; } = string.Empty;

        [JsonProperty("max", Required = Required.Default)]
        public string Max { get; set; } = string.Empty;

        [JsonProperty("opened", Required = Required.Default)]
        public bool Opened { get; set; } //¿Se puede modificar?

        [JsonProperty("options", Required = Required.Default)]
        public IEnumerable<NameValueOption> Options { get; set; }

        /// <summary>
        /// Siempre devuelve algo. Cuando no existe el código en FieldTypesEnum, devuelve DESCONOCIDO
        /// </summary>
        /// <returns></returns>
        public FieldTypesEnum GetFieldType()
        {
            // The initial value is discarded; both branches below assign field.
            FieldTypesEnum field = new FieldTypesEnum();
            // Enum.IsDefined with a string matches enum member names exactly, case included.
            // "TEXT" matches, but "text" or an empty Code falls to DESCONOCIDO. A null Code makes
            // IsDefined throw ArgumentNullException.
            if (Enum.IsDefined(typeof(FieldTypesEnum), this.Code))
                field = (FieldTypesEnum)Enum.Parse(typeof(FieldTypesEnum), this.Code);
            else
                field = FieldTypesEnum.DESCONOCIDO;
            return field;
        }

        /// <summary>
        /// Si existe el tipo, lo crea y devuelve. Si no existe devuelve un null
        /// </summary>
        /// <returns></returns>
        public CareRegisterField Get()
        {
            FieldTypesEnum fieldType = this.GetFieldType();
            CareRegisterField crf = null;


            // Each case creates the subclass, copies the shared four properties, then copies only
            // the members that subclass declares. Other DTO members, such as Min on a TEXT field,
            // are dropped.
            switch (fieldType)
            {
                case FieldTypesEnum.TEXT:
                    CareRegisterTextField textCrf = new CareRegisterTextField();
                    this.InitializeCareRegisterCommonProperties(textCrf);

                    // A direct cast: a null Value gives a null string, but a value that is not a
                    // string (for example a JSON number, read as long) throws
                    // InvalidCastException.
                    textCrf.Value = (string)this.Value;
                    textCrf.Measure = this.Measure;

                    crf = textCrf;
                    break;

                case FieldTypesEnum.NUMERIC:
                    CareRegisterNumericField numericCrf = new CareRegisterNumericField();
                    this.InitializeCareRegisterCommonProperties(numericCrf);

                    numericCrf.Value = (string)this.Value;
                    numericCrf.Measure = this.Measure;
                    numericCrf.Min = this.Min;
                    numericCrf.Max = this.Max;

                    crf = numericCrf;
                    break;

                case FieldTypesEnum.LIST:
                    CareRegisterListField listCrf = new CareRegisterListField();
                    this.InitializeCareRegisterCommonProperties(listCrf);

                    listCrf.Value = (string)this.Value;
                    listCrf.Measure = this.Measure;
                    // Select checks Options at once and throws if it is null. The projection
                    // itself is deferred, so new NameValueOption objects are built each time the
                    // result is enumerated.
                    listCrf.Options = from o in this.Options
                                      select new NameValueOption(o.Name);

                    crf = listCrf;
                    break;

                case FieldTypesEnum.CHECK:
                    CareRegisterCheckField checkCrf = new CareRegisterCheckField();
                    this.InitializeCareRegisterCommonProperties(checkCrf);

                    // Unboxing: Value must hold a bool. A null or string Value throws.
                    checkCrf.Value = (bool)this.Value;

                    crf = checkCrf;
                    break;

                case FieldTypesEnum.YESNO:
                    CareRegisterYesNoField yesNoCrf = new CareRegisterYesNoField();
                    this.InitializeCareRegisterCommonProperties(yesNoCrf);

                    yesNoCrf.Value = (string)this.Value;
                    yesNoCrf.Options = from o in this.Options
                                      select new NameValueOption(o.Name);

                    crf = yesNoCrf;
                    break;

                // DATE and DATETIME are handled the same way: value, format and the Opened flag
                // are copied without checking that the value matches the format.
                case FieldTypesEnum.DATE:
                    CareRegisterDateField dateCrf = new CareRegisterDateField();
                    this.InitializeCareRegisterCommonProperties(dateCrf);

                    dateCrf.Value = (string)this.Value;
                    dateCrf.Format = this.Format;
                    dateCrf.Opened = this.Opened;

                    crf = dateCrf;
                    break;

                case FieldTypesEnum.DATETIME:
                    CareRegisterDatetimeField datetimeCrf = new CareRegisterDatetimeField();
                    this.InitializeCareRegisterCommonProperties(datetimeCrf);

                    datetimeCrf.Value = (string)this.Value;
                    datetimeCrf.Format = this.Format;
                    datetimeCrf.Opened = this.Opened;

                    crf = datetimeCrf;
                    break;

                // An unknown code leaves crf null, so callers of Get() must handle a null result.
                case FieldTypesEnum.DESCONOCIDO: break;
            }

            return crf;
        }

        /// <summary>
        /// Copies Code, Type, Name and Mandatory onto any subclass, despite the parameter name. It
        /// must run before the kind-specific assignments, which do not touch these four members.
        /// </summary>
        private void InitializeCareRegisterCommonProperties(CareRegisterField textCrf)
        {
            textCrf.Code = this.Code;
            textCrf.Type = this.Type;
            textCrf.Name = this.Name;
            textCrf.Mandatory = this.Mandatory;
        }
    }
}
