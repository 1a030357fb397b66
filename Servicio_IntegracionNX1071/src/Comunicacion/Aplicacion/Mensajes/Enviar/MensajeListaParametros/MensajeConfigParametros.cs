using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.MotivosCodificacion;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar;
using PAComun.ConfiguracionRecursosXML;
using static PGNucleo.GestorClase;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaParametros
{
	/// <summary>
	/// Builds the configuration messages by reflection: each non-static property of the NX1071
	/// configuration marked with a TagParametro attribute becomes one parameter, sent in chunks of
	/// up to MAX_NUM_PARAMS.
	/// </summary>
	public class MensajeConfigParametros : MensajeAEnviar
	{
		/// <summary>
		/// Chunk size. With 23 tagged properties the messages carry 10, 10 and 3 parameters, with
		/// FinTransmision 0, 0 and 1.
		/// </summary>
		private const int MAX_NUM_PARAMS = 10;
		private InterfacesServicio _Repo;
		private NX1071 _Configuracion;


		// Constructor
		public MensajeConfigParametros(InterfacesServicio repo, NX1071 config)
		{
			_Repo = repo;
			_Configuracion = config;
		}
		// Propiedades
		public override List<string> Mensaje
		{
			get
			{
				// Lista de listaparametros para poder enviar hasta NUM_MAX_PARAMS
				List<ListaParametros> listaListaParametros = new List<ListaParametros>();

				// Only instance properties are read, because GetValue is called on the
				// configuration object itself.
				var props = _Configuracion.GetType().GetProperties().Where(prop => !prop.GetGetMethod().IsStatic);

				// Creamos la lista con los parámetros apropiados
				ListaParametros listaParams = new ListaParametros();
				foreach (PropertyInfo propiedad in props)
				{
					// A failure on one property is logged and that property is skipped, so the
					// remaining parameters are still sent.
					try
					{
						// Si la propiedad corresponde a un parámetro de configuración, la añadimos al listado
						if (DarAtributo(propiedad, "TagParametro") is TagParametroAttribute tagParametroAtributo)
						{
							// The chunk is closed only when an eleventh parameter arrives, so the
							// last chunk is never empty unless no property is tagged at all.
							if (listaParams.Parametros.Count == MAX_NUM_PARAMS)
							{
								listaParams.FinTransmision = 0;
								listaListaParametros.Add(listaParams);
								listaParams = new ListaParametros();
							}
							Parametro param = new Parametro();
							param.IDParametro = (int)tagParametroAtributo.Tag;
							Object valor = propiedad.GetValue(_Configuracion, null);

							// For enum values, the tag on the matching enum member replaces the
							// member name; a member without the tag falls back to its name through
							// ToString below.
							if (propiedad.PropertyType.IsEnum && valor != null)
							{
								// Miramos si el enum tiene el atributo TagPArametro
								Type tipo = propiedad.PropertyType;
								foreach (FieldInfo fieldInfo in tipo.GetFields(BindingFlags.Public | BindingFlags.Static))
								{
									// Members are matched by name against ToString, so a combined
									// flags value or an undefined number matches no member and is
									// sent as ToString gives it.
									if (fieldInfo.Name != valor.ToString())
										continue;

									if (DarAtributo(fieldInfo, "TagParametro") is TagParametroAttribute tpAttr)
										valor = tpAttr.Tag.ToString();

									break;
								}
							}

							// Enviamos siempre el valor como string, porque la consola sólo guarda cadena
							if (valor != null)
							{
								// Booleans are sent as "1"/"0" instead of "True"/"False".
								if (valor is bool)
									param.Valor = ((bool)valor) ? "1" : "0";
								else
									param.Valor = valor.ToString();
							}

							listaParams.Parametros.Add(param);
						}
					}
					catch (Exception ex)
					{
						_Repo.LogEventos.MensajeExcepcion("", "", "Error extrayendo la configuración de la consola", "0x005133", ex);
					}

				}
				// The last chunk always carries FinTransmision 1, so the console knows the
				// sequence is complete. With no tagged properties, one empty chunk is still sent.
				listaParams.FinTransmision = 1;
				listaListaParametros.Add(listaParams);

				// Serializar los elementos que hay en el listado
				List<string> resultado = new List<string>();
				foreach (ListaParametros lp in listaListaParametros)
				{
					resultado.Add(lp.Serializar());
				}
				return resultado;
			}
		}

		/// <summary>
		/// Returns the first custom attribute whose type name is the given name plus "Attribute",
		/// or null. Inherited attributes are not looked at.
		/// </summary>
		private object DarAtributo(PropertyInfo propiedad, string atributo)
		{
			// Si la propiedad es null, directamente sacamos null
			if (propiedad == null)
				return null;

			// Recorremos los atributos de la propiedad
			var customAttrs = propiedad.GetCustomAttributes(false);
			return customAttrs.FirstOrDefault(x => x.GetType().Name == atributo + "Attribute");
		}

		private static object DarAtributo(FieldInfo fieldInfo, string atributo)
		{
			// Si la propiedad es null, directamente sacamos null
			if (fieldInfo == null)
				return null;

			// Recorremos los atributos de la propiedad
			var customAttrs = fieldInfo.GetCustomAttributes(false);
			return customAttrs.FirstOrDefault(x => x.GetType().Name == atributo + "Attribute");
		}

		private static object DarAtributo(Type tipo, string atributo)
		{
			// Si la propiedad es null, directamente sacamos null
			if (tipo == null)
				return null;

			// Recorremos los atributos de la propiedad
			var customAttrs = tipo.GetCustomAttributes(false);
			return customAttrs.FirstOrDefault(x => x.GetType().Name == atributo + "Attribute");
		}
	}
}
