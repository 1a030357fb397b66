using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using PGNucleo;
using BD;
using Servicio_TarificacionTelefonica.Properties;
using PAComun.Clases.ServicioTarificacionTelefonica;


namespace Servicio_TarificacionTelefonica
{
	public class Servicio_TarificacionTelefonica : PGServicio
	{
		/// <summary>
		/// Conexión a centralitas telefónicas
		/// </summary>
		ProcesamientoCentralita _Conexion;
		

		/// <summary>
		/// Notificador de mensajes en la interfaz de este servicio
		/// </summary>
		NotificadorInterfaz _Notificador;


		#region Propiedades sobrecargadas

		public override int IDServicio
		{
			// Fixed service identifier expected by the host; changing it makes this a different
			// service.
			get { return 12; }
		}

		public override string Nombre
		{
			get { return Resources.Servicio_TarificacionTelefonica_ServicioDeTarificacionTelefonica; }
		}

		public override string Descripcion
		{
			get { return Resources.Servicio_TarificacionTelefonica_ServicioQueDescargaLaInformacionRelativasALasL_Etc; }
		}

		public override Image Imagen
		{
			get { return PAComun.Properties.Resources.Servicio_TarificacionLlamadas; }
		}

		public override List<Type> ClasesEventoRecepcion
		{
			get
			{
				return new List<Type>();
			}
		}

		public override bool RequiereLicencia
		{
			get { return true; }
		}

		/// <summary>
		/// Tipo de ventana a utilizar por el servicio
		/// </summary>
		protected override Type ClaseVentana
		{
			get { return typeof(FServicioTarificacion); }
		}

		#endregion


		protected override void OnIniciar()
		{
			// Inicialización del notificador de mensajes
			_Notificador = new NotificadorInterfaz();
			// Null if the host window is not an FServicioTarificacion, and the notifier then drops
			// every message.
			_Notificador.Ventana = Ventana as FServicioTarificacion;

			// Creación de la hebra de conexiones
			_Conexion = new ProcesamientoCentralita();
			_Conexion.Configuracion = MiConfiguracion;
			_Conexion.NotificadorLog = _Notificador;

			// Inicio del proceso en su propia hebra
			_Conexion.Conectar();

			// Informe(s) a mostrar a los usuarios involucrados en la tarificación telefónica
			CargarInformes();
		}


		protected override void OnFinalizar()
		{
			_Conexion.Desconectar();
		}


		protected override void OnProcesarEvento(PGEvento evento)
		{
		}


		#region Configuración

		/// <summary>
		/// Tipo de configuración utilizada en el servicio
		/// </summary>
		protected override Type ClaseConfiguracion
		{
			get { return typeof(ConfiguracionServicioTarificacion); }
		}

		/// <summary>
		/// Devuelve la configuración aplicada a esta estación
		/// </summary>
		ConfiguracionServicioTarificacion MiConfiguracion
		{
			get { return Configuracion as ConfiguracionServicioTarificacion; }
		}

		#endregion


		#region Funciones auxiliares

		/// <summary>
		/// Ajusta los informes de tarificación de los perfiles que ya tengan alguno de ellos:
		/// según el tipo de tarificación configurado, se quitan los informes de un grupo y se
		/// añaden todos los del otro grupo.
		/// </summary>
		void CargarInformes()
		{
			using (BDDataContext bd = new BDDataContext())
			{
				// Informes
				List<int> listaInformesPerfil = new List<int> { -8, -7, -5, -4 };
				List<int> listaInformesPerfilGestion = new List<int> { -9, -3 };

				// Lista de todos los informes a comparar
				List<int> listaInformes = new List<int>();
				listaInformes.AddRange(listaInformesPerfilGestion);
				listaInformes.AddRange(listaInformesPerfil);

				// Data
				List<int> listaPerfilesData = bd.PGT_Permiso_Perfil_Informes.Where(x => listaInformes.Contains(x.IDInforme)).Select(x => x.IDPerfil).Distinct().ToList();
				
				// In this mode the management pair (-9, -3) is the set that must be present and
				// the four profile reports are removed; the other mode does the reverse.
				if (MiConfiguracion.Tarificacion == TipoTarificacion.Si_Facturacion_PPV)
				{
					// Si hay alguno debe tenerlos todos (no tiene que estar todos en ambos)
					foreach (int idG in listaPerfilesData)
					{
						foreach (int idInf in listaInformesPerfil)
						{
							// Each lookup is its own query, so a profile costs six round trips
							// before the single submit.
							PGT_Permiso_Perfil_Informe per = bd.PGT_Permiso_Perfil_Informes.FirstOrDefault(x => x.IDInforme == idInf && x.IDPerfil == idG);

							if (per != null)
							{
								bd.PGT_Permiso_Perfil_Informes.DeleteOnSubmit(per);
							}
						}

						foreach (int idInf in listaInformesPerfilGestion)
						{
							PGT_Permiso_Perfil_Informe per = bd.PGT_Permiso_Perfil_Informes.FirstOrDefault(x => x.IDInforme == idInf && x.IDPerfil == idG);

							// Si no hay nada los crea
							if (per == null)
							{
								per = new PGT_Permiso_Perfil_Informe();
								per.IDInforme = idInf;
								per.IDPerfil = idG;

								bd.PGT_Permiso_Perfil_Informes.InsertOnSubmit(per);
							}
						}
					}
				}
				else
				{
					// Si hay alguno debe tenerlos todos (no tiene que estar todos en ambos)
					foreach (int idG in listaPerfilesData)
					{
						foreach (int idInf in listaInformesPerfilGestion)
						{
							PGT_Permiso_Perfil_Informe per = bd.PGT_Permiso_Perfil_Informes.FirstOrDefault(x => x.IDInforme == idInf && x.IDPerfil == idG);

							if (per != null)
							{
								bd.PGT_Permiso_Perfil_Informes.DeleteOnSubmit(per);
							}
						}

						foreach (int idInf in listaInformesPerfil)
						{
							PGT_Permiso_Perfil_Informe per = bd.PGT_Permiso_Perfil_Informes.FirstOrDefault(x => x.IDInforme == idInf && x.IDPerfil == idG);

							if (per == null)
							{
								per = new PGT_Permiso_Perfil_Informe();
								per.IDInforme = idInf;
								per.IDPerfil = idG;

								bd.PGT_Permiso_Perfil_Informes.InsertOnSubmit(per);
							}
						}
					}
				}

				// All deletions and insertions are saved in one submit; a failure here leaves
				// every profile as it was.
				bd.SubmitChanges();
			}
		}

		#endregion
	}
}
