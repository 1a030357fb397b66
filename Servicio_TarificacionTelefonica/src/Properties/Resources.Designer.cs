namespace Servicio_TarificacionTelefonica.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Servicio_TarificacionTelefonica.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string Centralita_Alcatel_OXO_SeHaProducidoUnErrorDeTipo
        {
            get { return ResourceManager.GetString("Centralita_Alcatel_OXO_SeHaProducidoUnErrorDeTipo", resourceCulture); }
        }

        internal static string Centralitas_ConexionConLaCentralitaCerrada
        {
            get { return ResourceManager.GetString("Centralitas_ConexionConLaCentralitaCerrada", resourceCulture); }
        }

        internal static string Centralitas_ConexionEstablecidaConLaCentralita
        {
            get { return ResourceManager.GetString("Centralitas_ConexionEstablecidaConLaCentralita", resourceCulture); }
        }

        internal static string Centralitas_Desconocido
        {
            get { return ResourceManager.GetString("Centralitas_Desconocido", resourceCulture); }
        }

        internal static string Centralitas_EnConversacion
        {
            get { return ResourceManager.GetString("Centralitas_EnConversacion", resourceCulture); }
        }

        internal static string Centralitas_ErrorIniciandoElProtocoloDeComunicacionConLaCe_Etc
        {
            get { return ResourceManager.GetString("Centralitas_ErrorIniciandoElProtocoloDeComunicacionConLaCe_Etc", resourceCulture); }
        }

        internal static string Centralitas_ErrorLeyendoLaCamaSeAsignaraLaLlamadaALaCama1
        {
            get { return ResourceManager.GetString("Centralitas_ErrorLeyendoLaCamaSeAsignaraLaLlamadaALaCama1", resourceCulture); }
        }

        internal static string Centralitas_ErrorLeyendoUnMensajeEnviadoDesdeLaCentralita
        {
            get { return ResourceManager.GetString("Centralitas_ErrorLeyendoUnMensajeEnviadoDesdeLaCentralita", resourceCulture); }
        }

        internal static string Centralitas_Ext
        {
            get { return ResourceManager.GetString("Centralitas_Ext", resourceCulture); }
        }

        internal static string Centralitas_LaExtensionEstaAsociadaAUnTerminalQueNoEstaIns_Etc
        {
            get { return ResourceManager.GetString("Centralitas_LaExtensionEstaAsociadaAUnTerminalQueNoEstaIns_Etc", resourceCulture); }
        }

        internal static string Centralitas_LlamadaEntrante
        {
            get { return ResourceManager.GetString("Centralitas_LlamadaEntrante", resourceCulture); }
        }

        internal static string Centralitas_LlamadaNoTarificableElTelefono0DebeSerIgnorada
        {
            get { return ResourceManager.GetString("Centralitas_LlamadaNoTarificableElTelefono0DebeSerIgnorada", resourceCulture); }
        }

        internal static string Centralitas_LlamadaNoTarificableLaExtension0DebeSerIgnorad_Etc
        {
            get { return ResourceManager.GetString("Centralitas_LlamadaNoTarificableLaExtension0DebeSerIgnorad_Etc", resourceCulture); }
        }

        internal static string Centralitas_LlamadaNoTarificableNoSePuedeDeterminarElTipoD_Etc
        {
            get { return ResourceManager.GetString("Centralitas_LlamadaNoTarificableNoSePuedeDeterminarElTipoD_Etc", resourceCulture); }
        }

        internal static string Centralitas_LlamadaNoTarificableNoSePuedeEstablecerLaHoraD_Etc
        {
            get { return ResourceManager.GetString("Centralitas_LlamadaNoTarificableNoSePuedeEstablecerLaHoraD_Etc", resourceCulture); }
        }

        internal static string Centralitas_LlamadaNoTarificableTipoDeLlamadaNoEsSaliente
        {
            get { return ResourceManager.GetString("Centralitas_LlamadaNoTarificableTipoDeLlamadaNoEsSaliente", resourceCulture); }
        }

        internal static string Centralitas_LlamadaTransferida
        {
            get { return ResourceManager.GetString("Centralitas_LlamadaTransferida", resourceCulture); }
        }

        internal static string Centralitas_NoAsignable
        {
            get { return ResourceManager.GetString("Centralitas_NoAsignable", resourceCulture); }
        }

        internal static string Centralitas_NoHayNinginaTarifaAsociada
        {
            get { return ResourceManager.GetString("Centralitas_NoHayNinginaTarifaAsociada", resourceCulture); }
        }

        internal static string Centralitas_NoHayNingpnClienteAsociadoALaCama0DeLaHabitaci_Etc
        {
            get { return ResourceManager.GetString("Centralitas_NoHayNingpnClienteAsociadoALaCama0DeLaHabitaci_Etc", resourceCulture); }
        }

        internal static string Centralitas_NoHayNingpnClienteAsociadoALasPlazasDeLaExtens_Etc
        {
            get { return ResourceManager.GetString("Centralitas_NoHayNingpnClienteAsociadoALasPlazasDeLaExtens_Etc", resourceCulture); }
        }

        internal static string Centralitas_NoHaySeleccionadoNingpnOperadorTelefonico
        {
            get { return ResourceManager.GetString("Centralitas_NoHaySeleccionadoNingpnOperadorTelefonico", resourceCulture); }
        }

        internal static string Centralitas_NoSeHaEncontradoNingpnTerminalAsociadoALaExten_Etc
        {
            get { return ResourceManager.GetString("Centralitas_NoSeHaEncontradoNingpnTerminalAsociadoALaExten_Etc", resourceCulture); }
        }

        internal static string Centralitas_NoSeHaEncontradoNingunaPlazaAsociadaALaExtensi_Etc
        {
            get { return ResourceManager.GetString("Centralitas_NoSeHaEncontradoNingunaPlazaAsociadaALaExtensi_Etc", resourceCulture); }
        }

        internal static string Centralitas_NoSeHaPodidoLeerElNpmeroDePasos
        {
            get { return ResourceManager.GetString("Centralitas_NoSeHaPodidoLeerElNpmeroDePasos", resourceCulture); }
        }

        internal static string Centralitas_NoSePuedeDeterminarLaDuracionDeLaLlamada
        {
            get { return ResourceManager.GetString("Centralitas_NoSePuedeDeterminarLaDuracionDeLaLlamada", resourceCulture); }
        }

        internal static string Centralitas_NoSePuedeEncontrarUnaPlazaAsociadaALaCama0DeLa_Etc
        {
            get { return ResourceManager.GetString("Centralitas_NoSePuedeEncontrarUnaPlazaAsociadaALaCama0DeLa_Etc", resourceCulture); }
        }

        internal static string Centralitas_OK
        {
            get { return ResourceManager.GetString("Centralitas_OK", resourceCulture); }
        }

        internal static string Centralitas_TfnoOrigen
        {
            get { return ResourceManager.GetString("Centralitas_TfnoOrigen", resourceCulture); }
        }

        internal static string NoHaIntroducidoElOperadorParaDescargarTarifasRelleneEstaInformacionEnLaConfiguracionDelServicio
        {
            get { return ResourceManager.GetString("NoHaIntroducidoElOperadorParaDescargarTarifasRelleneEstaInformacionEnLaConfiguracionDelServicio", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_Cama
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_Cama", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_Cliente
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_Cliente", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_DescargandoNuevasTarifasTelefonicasTarifasDesc_Etc
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_DescargandoNuevasTarifasTelefonicasTarifasDesc_Etc", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_Destino
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_Destino", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_Duracion
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_Duracion", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_ErrorAlConectarConLaCentralita
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_ErrorAlConectarConLaCentralita", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_ErrorConectandoAlServidorRemotoParaComprobarSi_Etc
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_ErrorConectandoAlServidorRemotoParaComprobarSi_Etc", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_ErrorEnLaComunicacionConLaCentralita
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_ErrorEnLaComunicacionConLaCentralita", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_ERRORGuardandoEnBD
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_ERRORGuardandoEnBD", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_ErrorLeyendoElTamanoDeLasExtensionesDeHabitaci_Etc
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_ErrorLeyendoElTamanoDeLasExtensionesDeHabitaci_Etc", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_Extension
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_Extension", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_FechaDeLaProximaDescargaDeTarifas
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_FechaDeLaProximaDescargaDeTarifas", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_Hora
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_Hora", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_LlamadaExtAdministrativa
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_LlamadaExtAdministrativa", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_LlamadaHabitacion
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_LlamadaHabitacion", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_LlamadaNOASIGNABLE
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_LlamadaNOASIGNABLE", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_NoHaCargadoLaConfiguracionDelServicio
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_NoHaCargadoLaConfiguracionDelServicio", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_NoSePuedenDescargarLasTarifasHastaQueSeHayaCon_Etc
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_NoSePuedenDescargarLasTarifasHastaQueSeHayaCon_Etc", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_Pasos
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_Pasos", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_Plaza
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_Plaza", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_SeHaDescargadoUnaTarifaDelOperador0QueAplicaAP_Etc
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_SeHaDescargadoUnaTarifaDelOperador0QueAplicaAP_Etc", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_ServicioDeTarificacionTelefonica
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_ServicioDeTarificacionTelefonica", resourceCulture); }
        }

        internal static string Servicio_TarificacionTelefonica_ServicioQueDescargaLaInformacionRelativasALasL_Etc
        {
            get { return ResourceManager.GetString("Servicio_TarificacionTelefonica_ServicioQueDescargaLaInformacionRelativasALasL_Etc", resourceCulture); }
        }
    }
}
