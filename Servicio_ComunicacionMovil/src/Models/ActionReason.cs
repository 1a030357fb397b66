/*
 * Builds the JSON form of an action reason from a coding motive: its id, title, flags, parameter
 * list and an icon. DeSAAviso takes a notice's motive and hands it to DeSAMotivoCodificacion,
 * which copies the fields, picks or derives an image and filters the parameters. The serializer
 * skips Imagen, so the image travels as a Base64 PNG through ImagenBase64. ToString renders the
 * title plus one line for each parameter that has a value. Setters of the serialised properties
 * call RaisePropertyChanged only when the new value differs from the stored one.
 */
using Newtonsoft.Json;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using PGNucleo;
using Servicio_ComunicacionMovil.Types;
using Servicio_ComunicacionMovil.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Servicio_ComunicacionMovil.Models
{
    public class ActionReason : BaseModel, INotifyPropertyChanged
    {
        private int _id;
        private string _titulo;
        private string _descripcion;
        /// <summary>
        /// Starts as an empty list so ToString and serialisation work on a fresh instance; the
        /// foreach in ToString needs this list to be non-null.
        /// </summary>
        private List<ActionReasonParam> _listaParametros = new List<ActionReasonParam>();
        private string _observaciones;
        private bool _aRealizarEnHabitacion;
        private bool _asignadoParaAlarmas;
        private bool _asignadoParaTareas;
        private string _imagenBase64;

        [JsonProperty("id", Required = Required.Always)]
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                // The ints, bools and strings here compare by value, so assigning the current
                // value again raises no notification.
                if (_id != value)
                {
                    _id = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Maps to the JSON key titulo, not to a nombre key.
        /// </summary>
        [JsonProperty("titulo", Required = Required.Always)]
        public string Nombre
        {
            get
            {
                return _titulo;
            }
            set
            {
                if (_titulo != value)
                {
                    _titulo = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("descripcion", Required = Required.Default)]
        public string Descripcion
        {
            get
            {
                return _descripcion;
            }
            set
            {
                if (_descripcion != value)
                {
                    _descripcion = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("listaParametros", Required = Required.Default)]
        public List<ActionReasonParam> ListaParametros
        {
            get
            {
                return _listaParametros;
            }
            set
            {
                // Compares list references, not contents: assigning another list with equal items
                // still raises a change, while adding to or removing from the current list raises
                // none.
                if (_listaParametros != value)
                {
                    _listaParametros = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("observaciones", Required = Required.Default)]
        public string Observaciones
        {
            get
            {
                return _observaciones;
            }
            set
            {
                if (_observaciones != value)
                {
                    _observaciones = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("aRealizarEnHabitacion", Required = Required.Default)]
        public bool ARealizarEnHabitacion
        {
            get
            {
                return _aRealizarEnHabitacion;
            }
            set
            {
                if (_aRealizarEnHabitacion != value)
                {
                    _aRealizarEnHabitacion = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("asignadoParaTareas", Required = Required.Default)]
        public bool AsignadoParaTareas
        {
            get
            {
                return _asignadoParaTareas;
            }
            set
            {
                if (_asignadoParaTareas != value)
                {
                    _asignadoParaTareas = value;
                    RaisePropertyChanged();
                }
            }
        }

        [JsonProperty("asignadoParaAlarmas", Required = Required.Default)]
        public bool AsignadoParaAlarmas
        {
            get
            {
                return _asignadoParaAlarmas;
            }
            set
            {
                if (_asignadoParaAlarmas != value)
                {
                    _asignadoParaAlarmas = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Not serialised; ImagenBase64 carries this image in the JSON.
        /// </summary>
        [JsonIgnore]
        public Image Imagen { get; set; }

        [JsonProperty("image", Required = Required.Default)]
        public string ImagenBase64
        {
            // Re-encodes Imagen as PNG bytes and then Base64 on every read, so each serialisation
            // repeats the encoding; with no Imagen the result is the empty string.
            get
            {
                if (Imagen != null)
                {
                    using (var m = new System.IO.MemoryStream())
                    {
                        Imagen.Save(m, System.Drawing.Imaging.ImageFormat.Png);
                        return Convert.ToBase64String(m.ToArray());
                    }
                }

                return "";
            }
            set
            {
                _imagenBase64 = value;
            }
        }

        public override string ToString()
        {
            // Starts from the title and appends "\n - name: value" for each parameter whose
            // rendered value is non-empty. Example: Nombre "Fiebre", a CHECK parameter "Tos" set
            // to true and a NUMERIC "Temp" of 38.5 with unit "C" give "Fiebre\n - Tos: Si\n -
            // Temp: 38.5 C".
            var strOut = Nombre;

            foreach (var p in ListaParametros)
            {
                string paramValue = "";
                // Types without a case here leave paramValue empty, so those parameters are left
                // out of the text.
                switch (p.Type)
                {
                    case TipoMotivoParam.CHECK:
                        // A null check value is skipped; true renders as Si and false as No.
                        if (p.ValueCheck.HasValue)
                        {
                            paramValue = p.ValueCheck == true ? "Si" : "No";
                        }
                        break;
                    case TipoMotivoParam.NUMERIC:
                        if (p.ValueNumber.HasValue)
                        {
                            paramValue = p.ValueNumber + " " + p.ValueNumberUnit;
                        }
                        break;
                    case TipoMotivoParam.TEXT:
                        paramValue = p.ValueText;
                        break;
                    case TipoMotivoParam.LIST:
                        // Each selected id in ValueList is looked up in ListItems, and unmatched
                        // ids or a null ListItems add nothing. Ids 2 and 5 matching items A and B
                        // give "A;B;", keeping the trailing semicolon.
                        if (p.ValueList != null)
                        {
                            foreach (var v in p.ValueList)
                            {
                                var listItem = p.ListItems?.FirstOrDefault(x => x.Identificador == v);
                                if (listItem != null)
                                {
                                    paramValue += listItem.Nombre + ";";
                                }
                            }
                        }
                        break;
                }
                // Null or empty TEXT values are dropped here as well.
                if (!string.IsNullOrEmpty(paramValue))
                {
                    strOut += "\n - " + p.Name + ": " + paramValue;
                }
            }

            return strOut;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Throws a serialization exception when id or titulo is absent, because both are
        /// Required.Always.
        /// </summary>
        public static ActionReason FromJson(string data)
        {
            return JsonConvert.DeserializeObject<ActionReason>(data);
        }

        /// <summary>
        /// Copies a coding motive into a new ActionReason. The alarm and task flags are true when
        /// any entry of QuienLoTieneAsignado has the matching flag set. With cargarImagen false,
        /// Imagen stays null and ImagenBase64 yields an empty string.
        /// </summary>
        public static ActionReason DeSAMotivoCodificacion(SAMotivoCodificacion motivo, bool esRegistroDeCodificacion = false, bool cargarImagen = true)
        {
            ActionReason motivoOut = new ActionReason();
            motivoOut.ARealizarEnHabitacion = motivo.RealizarEnHabitacion;
            motivoOut.AsignadoParaAlarmas = motivo.QuienLoTieneAsignado.Any(x => x.Value.Alarmas);
            motivoOut.AsignadoParaTareas = motivo.QuienLoTieneAsignado.Any(x => x.Value.Tareas);
            motivoOut.Descripcion = motivo.Descripcion;
            motivoOut.ID = motivo.ID;
            motivoOut.Nombre = motivo.Nombre;
            // How the image is chosen: a motive image that has a CodigoImagen only gets
            // InvertImageColors. A motive image without one is drawn at 64x64. A missing image
            // falls back to the tarea_generica resource at 64x64, with white turned transparent
            // and the colours inverted.
            if (cargarImagen)
            {
                if (motivo.Imagen != null)
                {
                    if (motivo.CodigoImagen != null)
                    {
                        motivoOut.Imagen = motivo.Imagen.InvertImageColors();
                    }
                    else
                    {
                        motivoOut.Imagen = motivo.Imagen.GenerarBitmapDeImagen(new Size(64, 64));
                    }
                }
                else
                {
                    motivoOut.Imagen = Properties.Resources.tarea_generica.GenerarBitmapDeImagen(new Size(64, 64)).ConvertWhiteToTransparent().InvertImageColors();
                }
            }

            // Replaces the default list; the kept parameters are added in the motive's own order.
            motivoOut.ListaParametros = new List<ActionReasonParam>();
            // For a coding record, only parameters with a non-empty InfoValorParametro are kept.
            // Otherwise only those marked Activo are kept, whatever their value.
            if (esRegistroDeCodificacion)
            {
                foreach (var p in motivo.ListaParametros.Where(x => !string.IsNullOrEmpty(x.InfoValorParametro)))
                {
                    motivoOut.ListaParametros.Add(ActionReasonParam.DeSAParametroCodificacion(p));
                }
            }
            else
            {
                foreach (var p in motivo.ListaParametros.Where(x => x.Activo))
                {
                    motivoOut.ListaParametros.Add(ActionReasonParam.DeSAParametroCodificacion(p));
                }
            }            

            return motivoOut;
        }

        /// <summary>
        /// Returns null when the notice has no motive. Otherwise it converts the motive with the
        /// default options: not as a coding record, and with the image loaded.
        /// </summary>
        public static ActionReason DeSAAviso(PAComun.SistemaAvisos.SAAviso aviso)
        {
            if (aviso.Motivo == null)
            {
                return null;
            }

            return DeSAMotivoCodificacion(aviso.Motivo);
        }
    }
}
