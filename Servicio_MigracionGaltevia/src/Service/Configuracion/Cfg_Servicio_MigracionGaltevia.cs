/*
 * Holds the migration service's settings and checks them before they are accepted. The properties
 * back the configuration form, with Category and Obligatorio attributes on each field. Validar
 * converts the interval to minutes and rejects anything under five minutes or a daily hour outside
 * 0 to 23. It then calls the API with the entered key and settings. InicializarConfiguracion adds
 * a button after the ApiKey field that runs the same connection test on demand, using the values
 * currently typed into the form rather than the saved ones.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Servicio_MigracionGaltevia.Model.Webservice;
using PAComun;
using PAComun.Clases;
using ServicioMigracion = PAComun.Clases.ServicioMigracion;
using PGNucleo;
using static PGNucleo.GestorClase;
using Servicio_MigracionGaltevia.Tools;

namespace Servicio_MigracionGaltevia.Service.Configuracion
{
    public class Cfg_Servicio_MigracionGaltevia : PGConfiguracion
    {
        #region Propiedades

        /// <summary>
        /// Defaults: run every 10 hours. Hour 3 applies only when the unit is days.
        /// </summary>
        ServicioMigracion.TipoUnidadTiempoMigracion _UnidadesMigracion = ServicioMigracion.TipoUnidadTiempoMigracion.Horas;
        int _TiempoMigracion = 10;
        int _HoraMigracion = 3;
        private string apiKey = "";
        private bool devEnvironment = false;

        [Category("0_ParametrosAPI"), Obligatorio(true)]
        public string ApiKey
        {
            get { return apiKey; }
            set { apiKey = value; }
        }
        /// <summary>
        /// Carries no attributes, unlike the other fields. Its value is passed to
        /// GalteviaApiManager, which uses it to pick a built-in address when no URLGaltevia setting
        /// exists.
        /// </summary>
        public bool DevEnvironment
        {
            get { return devEnvironment; }
            set { devEnvironment = value; }
        }

        [Category("1Seccion_TiempoMigracion"), Obligatorio(true)]
        public int TiempoMigracion
        {
            get { return _TiempoMigracion; }
            set { _TiempoMigracion = value; }
        }

        [Category("1Seccion_TiempoMigracion"), Obligatorio(true)]
        public ServicioMigracion.TipoUnidadTiempoMigracion UnidadesMigracion
        {
            get { return _UnidadesMigracion; }
            set { _UnidadesMigracion = value; }
        }

        [Category("1Seccion_TiempoMigracion"), Obligatorio(true)]
        public int HoraMigracion
        {
            get { return _HoraMigracion; }
            set { _HoraMigracion = value; }
        }
        #endregion                

        #region Constructor
        public Cfg_Servicio_MigracionGaltevia()
        { }
        #endregion

        #region Métodos
        public override void Validar()
        {
            int unidad;
            // Converts the unit to minutes: Minutos is 1, Horas is 60, and any other value, days
            // included, is 1440. Only that last branch checks the hour.
            switch (UnidadesMigracion)
            {
                case ServicioMigracion.TipoUnidadTiempoMigracion.Minutos:
                    unidad = 1;
                    break;
                case ServicioMigracion.TipoUnidadTiempoMigracion.Horas:
                    unidad = 60;
                    break;
                default:
                    unidad = 1440;
                    if (HoraMigracion < 0 || HoraMigracion > 23)
                    {
                        throw new Exception(PAComun.Properties.Resources.ServicioMigracion_LaHoraDeMigracionDebeEstarComprendidaEntreLas0_Etc);
                    }
                    break;
            }

            // Example: 4 Minutos gives 4 and is rejected, while 1 Horas gives 60 and passes. A
            // zero or negative TiempoMigracion always fails here.
            if (unidad * TiempoMigracion < 5)
            {
                throw new Exception(PAComun.Properties.Resources.ServicioMigracion_ElTiempoMinimoEntreDosMigracionesConsecutivasE_Etc);
            }

            // Task.Run starts the async test on a pool thread before blocking on it, so the wait
            // does not deadlock on a UI synchronization context. Any failed request rejects the
            // whole configuration.
            if(!Task.Run(() => TestConnection(ApiKey, DevEnvironment)).GetAwaiter().GetResult())
            {
                throw new Exception(Properties.Resources.FalloConexionGaltevia);
            }
        }

        #region Inicializar Configuracion
        public override bool InicializarConfiguracion(GestorClase gc, bool contextoServidor)
        {
            GestorClase.CampoBoton botonTestConexion = new GestorClase.CampoBoton();
            botonTestConexion.Nombre = "ComprobarConexionWS";
            botonTestConexion.Etiqueta = PAComun.Properties.Resources.ServicioMigracion_ComprobarConexionConElWebService;
            botonTestConexion.TextoAyuda = PAComun.Properties.Resources.ServicioMigracion_PulseEnElBotonParaComprobarSiLaDireccionDelWeb_Etc;
            botonTestConexion.TextoBoton = PAComun.Properties.Resources.ServicioMigracion_PulseAquiParaValidarLaConexion;
            // The lambda passes gc as the sender because the handler reads the live form values
            // through it.
            botonTestConexion.Click += (sender, campo, e) => ComprobarConexionWS_Click(gc, botonTestConexion, e);
            // Places the button immediately after the ApiKey field in the form.
            gc.Configuracion.Insert(gc.Configuracion.IndexOf(gc["ApiKey"]) + 1, botonTestConexion);
            return true;
        }
        /// <summary>
        /// async void because it is an event handler. All exceptions are caught inside, so the user
        /// always sees one of the two messages.
        /// </summary>
        private async void ComprobarConexionWS_Click(object eventSender, GestorClase.CampoBoton campo, EventArgs eventArgs)
        {
            var worked = false;
            try
            {
                if (eventSender is GestorClase gc)
                {
                    // Reads the unsaved form values, so the button tests what the user has typed.
                    // A null ApiKey value or a DevEnvironment value that is not a bool throws, and
                    // this is reported as a failed connection.
                    worked = await TestConnection(gc["ApiKey"].Valor.ToString(), (bool)gc["DevEnvironment"].Valor);
                }
            }
            catch { worked = false; }
            if (!worked)
            {
                PGMessageBox.Avisar(Properties.Resources.FalloConexionGaltevia);
            }
            else
            {
                PGMessageBox.Mensaje(Properties.Resources.TestConexionCorrecta);
            }
        }

        /// <summary>
        ///     Muestra u oculta los campos HoraMigracion según se haya configurado.
        /// </summary>
        public void ActualizarHorariosMigracion(GestorClase gc)
        {
            try
            {
                // HoraMigracion is shown only for the Dias unit. If reading or casting the unit
                // throws, the field is hidden.
                if ((ServicioMigracion.TipoUnidadTiempoMigracion)gc["UnidadesMigracion"].Valor == ServicioMigracion.TipoUnidadTiempoMigracion.Dias)
                {
                    gc["HoraMigracion"].Visible = true;
                }
                else gc["HoraMigracion"].Visible = false;
            }
            catch { gc["HoraMigracion"].Visible = false; }
        }
        /// <summary>
        ///     Al modificar cambiar el valor de los campos que definen el horario de migración, actualiza
        ///     los valores.
        /// </summary>
        void ConfiguracionServicioMigracion_UnidadesCambiado(object sender, GestorClase.Campo campo, EventArgs e)
        {
            GestorClase gc = sender as GestorClase;
            // Only changes to UnidadesMigracion refresh the hour field's visibility; other fields
            // are ignored.
            if (campo.Nombre == "UnidadesMigracion")
            {
                ActualizarHorariosMigracion(gc);
            }
        }

        private async Task<bool> TestConnection(string apikey, bool devEnv)
        {
            var worked = true;
            try
            {
                // A short-lived client with a 30-second timeout. Requesting plantas serves as the
                // probe, and null or blank text from GetDataAsString means the test failed.
                var galteviaApiManager = new GalteviaApiManager(apikey, 30, devEnv);

                string response = await galteviaApiManager.GetDataAsString("plantas").ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(response))
                {
                    worked = false;
                }
            }
            catch (Exception)
            {
                worked = false;
            }
            return worked;
        }
        #endregion
        #endregion
    }
}
