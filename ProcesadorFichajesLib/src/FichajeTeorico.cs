using System;

namespace ProcesadorFichajesLib
{
    #region class FichajeTeorico
	public class FichajeTeorico : FichajeReal
	{
        #region Atributos estaticos
        // Indican los minutos de diferencia entre un fichaje real y uno programado
        // cuando se debe realizar automaticamente la asignación.
        // Se especifican aqui y no en cada fichaje para optimizar el rendimiento y
        // la asignación se puede cambiar en un solo sitio.
        private static int _MinutosAsignacionDchaDefecto = 30;
        private static int _MinutosAsignacionIzdaDefecto = 30;
        #endregion
        #region Atributos
        private int _MinutosAsignacionDcha;
        private int _MinutosAsignacionIzda;
        private DateTime _FechaReferencia;
        private bool _Notificar;
        // En los fichajes de hora inicio guardo ajo aqui el tipo de hora.
        private TipoHora _TipoHora;
        // Especifico el tipo para los fichajes que se no inicio o final jornada
        private TipoHora _TipoHoraPreJornada;
        private TipoHora _TipoHoraPostJornada;

        private bool _Optativo;
        private bool _Automatico;
        private bool _AplicarCalculoTeorico = true;
        private int _IdFichajesTeoricos;
        #endregion

        #region Propiedades
        public int MinutosAsignacionDcha
        {
            get { return _MinutosAsignacionDcha; }
            set { _MinutosAsignacionDcha = value; }
        }

        public int MinutosAsignacionIzda
        {
            get { return _MinutosAsignacionIzda; }
            set { _MinutosAsignacionIzda = value; }
        }

        public DateTime FechaReferencia
        {
            get { return _FechaReferencia; }
            set { _FechaReferencia = value; }
        }

        public bool Notificar
        {
            get { return _Notificar; }
            set { _Notificar = value; }
        }

        public TipoHora TipoHora
        {
            get {
                // Falls back to the incident type's hour type, so with neither set this getter
                // throws on a null TipoIncidencia.
                if (_TipoHora != null)
                    return _TipoHora;
                else
                    return this.TipoIncidencia.TipoHora;
            }
            set { _TipoHora = value; }
        }

        public TipoHora TipoHoraPreJornada
        {
            get { return _TipoHoraPreJornada; }
            set { _TipoHoraPreJornada = value; }
        }

        public TipoHora TipoHoraPostJornada
        {
            get { return _TipoHoraPostJornada; }
            set { _TipoHoraPostJornada = value; }
        }

        public bool Optativo
        {
            get { return _Optativo; }
            set { _Optativo = value; }
        }

        /// <summary>
        /// True si se quiere que el cálculo teórico tenga en cuenta este fichaje
        /// El cálculo teórico es el que hace el visor del BackServices para mostrarle al usuario
        /// cuanto realiza está jornada.
        /// </summary>
        public bool AplicarCalculoTeorico
        {
            get { return _AplicarCalculoTeorico; }
            set { _AplicarCalculoTeorico = value; }
        }

        /// <summary>
        /// Un fichaje automatico no se muestra en el visor del usuario, es de control interno
        /// para cualquier uso que pueda tener el SyviFen
        /// </summary>
        public bool Automatico
        {
            get { return _Automatico; }
            set { _Automatico = value; }
        }

        #region TipoIncidenciaEntradaDef, TipoIncidenciaSalidaDef
        // En los chats en los que se usa el SyviFen se utiliza el control de localizaciones del SyviFen que necesita que a los
        // usuarios se le asigne un tipo de incidencia (Entrada o Salida) por defecto.
        // Este tipo es el que utilizaremos cuando necesitemos estas marcas para que coincidan con el teorico.
        public static TipoIncidencia TipoIncidenciaEntradaDef { set; get; }
        public static TipoIncidencia TipoIncidenciaSalidaDef { set; get; }
        #endregion
        public Int32 IdFichajesTeoricos
        {
            get { return _IdFichajesTeoricos; }
            set { _IdFichajesTeoricos = value; }
        }
        #endregion
        #region Metodos privados
        private int EsAsignable(DateTime fecha)
        {
            // Miro si el fichaje idoneo para el asignacion.
            if (Fecha < fecha)
            {
                if ((fecha - Fecha).TotalMinutes > _MinutosAsignacionDcha)
                    return 3;
            }
            else
            {
                if ((Fecha - fecha).TotalMinutes > _MinutosAsignacionIzda)
                    return 1;
            }
            return 2;
        }
        private int EsAsignable(DateTime fecha, TipoIncidencia tipoIncidencia)
        {
            // Miro si el fichaje idoneo para el asignacion.
            // En el caso de fichajes de tipo < Inicio jornada >
            // las horas de entrada y salida se dan por validas porque posteriormente
            // el tipo de la entrada se sustituira por < Entrada >
            if (TipoAccion == TipoIncidencia.TipoAccion.CambioTipoHora)
            {
                return EsAsignable(fecha);
            }
            else
            {
                if (Fecha < fecha)
                {
                    if ((fecha - Fecha).TotalMinutes > _MinutosAsignacionDcha)
                        return 3;
                }
                else
                {
                    if ((Fecha - fecha).TotalMinutes > _MinutosAsignacionIzda)
                        return 1;
                }
                // Inside the window, 0 means the real punch matches: it has no incident type, the
                // same type as this scheduled punch, or a default entry or exit type that fits
                // this punch's action. Any other type gives 2.
                if (tipoIncidencia == null)
                {
                    return 0;
                }
                else if (tipoIncidencia.Identificador == this.TipoIncidencia.Identificador)
                {
                    return 0;
                }
                else
                {
                    // The default types are static and shared by every scheduled punch, so
                    // changing them alters matching everywhere.
                    if (TipoIncidenciaEntradaDef != null)
                    {
                        if (tipoIncidencia.Identificador == TipoIncidenciaEntradaDef.Identificador)
                        {
                            if ((TipoAccion == TipoIncidencia.TipoAccion.AccionPorDefecto)
                                    || (TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo)
                                    || (TipoAccion == TipoIncidencia.TipoAccion.Entrada))
                                return 0;
                        }
                    }
                    if (TipoIncidenciaSalidaDef != null)
                    {
                        if (tipoIncidencia.Identificador == TipoIncidenciaSalidaDef.Identificador)
                        {
                            if ((TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo)
                                    || (TipoAccion == TipoIncidencia.TipoAccion.Salida))
                                return 0;
                        }
                    }
                    return 2;
                }
            }
        }
        #endregion

        #region Metodos
        // En algunos casos se utilizan las acciones del fichaje teorico (que es la que tiene el tipo de incidencia) en otros la del real
        private TipoIncidencia.TipoAccion Accion
        {
            // Unlike the inherited TipoAccion, this reads TipoIncidencia directly and throws when
            // it is null.
            get { return TipoIncidencia.Accion; }
        }

        public static Int32 MinutosAsignacionDchaDefecto
        {
            get { return FichajeTeorico._MinutosAsignacionDchaDefecto; }
            set { FichajeTeorico._MinutosAsignacionDchaDefecto = value; }
        }

        public static Int32 MinutosAsignacionIzdaDefecto
        {
            get { return FichajeTeorico._MinutosAsignacionIzdaDefecto; }
            set { FichajeTeorico._MinutosAsignacionIzdaDefecto = value; }
        }

        #endregion

        #region Constructor y destructor
        public FichajeTeorico()
        {
            MinutosAsignacionDcha = MinutosAsignacionDchaDefecto;
            MinutosAsignacionIzda = MinutosAsignacionIzdaDefecto;
            Notificar = false;
            Optativo = false;
            Automatico = false;
        }
        #endregion

        public int EsAsignable(FichajeReal fichaje)
        {
            // Disabled real punches return 4 before any time check, so they never match however
            // close they are.
            if (fichaje.Deshabilitado)
                return 4;
            // The cast to TipoIncidencia selects the two-argument overload; a bare null would not
            // pick it.
            if (fichaje.TipoIncidencia == null)
                return EsAsignable(fichaje.Fecha, (TipoIncidencia)null);
            return EsAsignable(fichaje.Fecha, fichaje.TipoIncidencia);
        }
    }
    #endregion


}
