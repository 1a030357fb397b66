/*
 * Converts one SAParametroCodificacion into an ActionReasonParam and moves that model to and from
 * JSON with Newtonsoft. DeSAParametroCodificacion first copies the fields every parameter has,
 * then uses the TipoParametro text to pick Type and fill only the value and limit fields for that
 * kind. Fields belonging to other kinds keep their defaults. ToJson and FromJson pass the whole
 * object through JsonConvert in both directions.
 */
using Newtonsoft.Json;
using PAComun;
using PAComun.Clases.Areas.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion;
using PAComun.Clases.Areas.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion.SAParametroCodificacionLista;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using Servicio_ComunicacionMovil.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Servicio_ComunicacionMovil.Models
{
    public class ActionReasonParam : BaseModel, System.ComponentModel.INotifyPropertyChanged
    {
        public TipoMotivoParam Type { get; set; }
        public TipoDispositivoBluetooth BluetoothParam { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Mandatory { get; set; }
        public string ValueText { get; set; }
        public double? ValueNumber { get; set; }
        public bool? ValueCheck { get; set; }
        public List<int> ValueList { get; set; }
        public bool ValueListMultiSelect { get; set; }
        public List<ActionReasonParamListItem> ListItems { get; set; }
        public string ValueNumberUnit { get; set; }
        public int? ValueTextMaxLength { get; set; }
        public double? ValueNumberMinValue { get; set; }
        public double? ValueNumberMaxValue { get; set; }
        public int? Decimales { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ActionReasonParam FromJson(string data)
        {
            return JsonConvert.DeserializeObject<ActionReasonParam>(data);
        }

        public static ActionReasonParam DeSAParametroCodificacion(PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion param)
        {
            ActionReasonParam res = new ActionReasonParam();
            res.Description = param.Descripcion;
            res.ID = param.ID;
            res.Mandatory = param.Obligatorio;
            res.Name = param.Nombre;
            // The cases match exact strings, accents included. Any other text, null included,
            // falls through to the text branch.
            switch (param.TipoParametro)
            {
                case "Selección":
                    res.Type = TipoMotivoParam.CHECK;
                    // This cast unboxes, so a null Valor gives a null ValueCheck. Any other Valor
                    // must hold a boxed bool.
                    res.ValueCheck = (bool?)param.Valor;
                    break;
                case "Lista":
                    res.Type = TipoMotivoParam.LIST;
                    res.ValueListMultiSelect = (param.ConfiguracionParametro as SAConfigParametroCodificacionLista).SeleccionMultiple;
                    // Items marked Eliminado are dropped and the rest are sorted by ascending
                    // Prioridad. For example, priorities 3, 1, 2 come out as 1, 2, 3. OrderBy is
                    // stable, so equal priorities keep their stored order. Each item keeps only
                    // its ID and Texto.
                    res.ListItems = (param.ConfiguracionParametro as SAConfigParametroCodificacionLista).ListaValores.Where(x => x.Eliminado == false).OrderBy(x => x.Prioridad).Select(x => new ActionReasonParamListItem() { Identificador = x.ID, Nombre = x.Texto }).ToList();
                    // When no value is stored, ValueList stays null rather than becoming an empty
                    // list.
                    if (param.Valor != null)
                        res.ValueList = (List<int>)param.Valor;
                    break;
                case "Numérico":
                    res.Type = TipoMotivoParam.NUMERIC;
                    // Only the numeric and text branches set BluetoothParam. Check and list
                    // parameters keep the enum's default value.
                    res.BluetoothParam = (param.ConfiguracionParametro as SAConfigParametroCodificacionNumerico).Bluetooth;
                    res.ValueNumberMaxValue = (param.ConfiguracionParametro as SAConfigParametroCodificacionNumerico).Maximo;
                    res.ValueNumberMinValue = (param.ConfiguracionParametro as SAConfigParametroCodificacionNumerico).Minimo;
                    res.ValueNumberUnit = (param.ConfiguracionParametro as SAConfigParametroCodificacionNumerico).Unidad;
                    res.Decimales = (param.ConfiguracionParametro as SAConfigParametroCodificacionNumerico).Decimales;
                    if (param.Valor != null)
                        res.ValueNumber = (double)param.Valor;
                    break;
                default:
                    // Text is the fallback kind, so whatever reaches this branch has its
                    // configuration read as SAConfigParametroCodificacionTexto.
                    res.Type = TipoMotivoParam.TEXT;
                    res.BluetoothParam = (param.ConfiguracionParametro as SAConfigParametroCodificacionTexto).Bluetooth;
                    res.ValueTextMaxLength = (param.ConfiguracionParametro as SAConfigParametroCodificacionTexto).LongitudMaxima;
                    if (param.Valor != null)
                        res.ValueText = param.InfoValorParametro;
                    break;
            }
            // The result has Type and the shared fields always set, plus only the fields of the
            // chosen branch.
            return res;
        }
    }
}
