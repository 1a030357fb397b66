/*
 * Pairs an expected (theoretical) punch with an actual one and exposes views derived from that
 * pair: state, notification kind, manual link, colour and visibility. MarcaEntrada, MarcaSalida
 * and the colour in the Correcto and Pendiente states use Teorico when it is present and otherwise
 * fall back to Real, so at least one of the two must be set before they are read. Realizado,
 * Deshabilitado, EsManual and IdFichajesTeoricos handle a missing side themselves. Each instance
 * gets a fresh Identificador from ObjetoProcesado when it is constructed.
 */
using System;
using System.Drawing;

namespace ProcesadorFichajesLib
{
    #region class FichajeProcesado
	public class FichajeProcesado : ObjetoProcesado
	{
        #region Enumerados
        /// <summary>
        /// The explicit numbers fix each state's integer value. Color gives Correcto and Pendiente
        /// the punch's own colours and gives every other state the shared error colour.
        /// </summary>
        public enum TipoEstado
        {
            Correcto = 0,
            NoRealizado = 1,
            Pendiente = 2,
            Incoherente = 3,
            Deshabilitado = 4
        }

        /// <summary>
        /// The constructor sets Ninguna, and nothing here assigns any other value.
        /// </summary>
        public enum TipoNotificacion
        {
            Ninguna = 0,
            FichajeRealizado = 1,
            FichajeFueraPrograma = 2,
            FichajeNoRealizado = 3,
            FichajeIncoherente = 4
        }
        #endregion

        #region Atributos
        private DateTime _Fecha;
        private TipoIncidencia _TipoIncidencia;
        private TipoHora _TipoHora;
        private TipoIncidencia.TipoAccion _TipoAccion;

        private FichajeTeorico _Teorico;
        private FichajeReal _Real;
        private TipoEstado _Estado;
        /// <summary>
        /// This field is shared by all instances. It is returned for Incoherente, NoRealizado and
        /// any state without its own case.
        /// </summary>
        private static Color _ColorError = Color.Red;

        private TipoNotificacion _Notificacion;
        private RelacionFichajes _RelacionManual;

        private DateTime _FechaReferencia;
        #endregion

        #region Propiedades
        public DateTime Fecha
        {
            get { return _Fecha; }
            set { _Fecha = value; }
        }

        public TipoIncidencia TipoIncidencia
        {
            get { return _TipoIncidencia; }
            set { _TipoIncidencia = value; }
        }

        public TipoHora TipoHora
        {
            get { return _TipoHora; }
            set { _TipoHora = value; }
        }

        public TipoIncidencia.TipoAccion TipoAccion
        {
            get { return _TipoAccion; }
            set { _TipoAccion = value; }
        }

        public FichajeTeorico Teorico
        {
            get { return _Teorico; }
            set { _Teorico = value; }
        }

        public FichajeReal Real
        {
            get { return _Real; }
            set { _Real = value; }
        }

        public TipoEstado Estado
        {
            get { return _Estado; }
            set { _Estado = value; }
        }

        public TipoNotificacion Notificacion
        {
            get { return _Notificacion; }
            set { _Notificacion = value; }
        }

        public RelacionFichajes RelacionManual
        {
            get { return _RelacionManual; }
            set { _RelacionManual = value; }
        }

        public bool EsManual
        {
            get {
                // Only the real punch carries a manual flag, so a record with no real punch counts
                // as not manual.
                if (Real != null)
                    return Real.EsManual;
                return false;
            }
        }
    
        public int IdFichajesTeoricos
        {
            get {
                // 0 stands for "no theoretical punch" and cannot be told apart from a Teorico
                // whose id is itself 0.
                if (_Teorico == null)
                    return 0;
                return _Teorico.IdFichajesTeoricos;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Starts with neither punch and in state NoRealizado, so an unfilled record reports
        /// Realizado false and the error colour.
        /// </summary>
        public FichajeProcesado()
        {
            _Teorico = null;
            _Real = null;
            _Estado = TipoEstado.NoRealizado;
            _Notificacion = TipoNotificacion.Ninguna;
            _RelacionManual = null;
        }
        #endregion

        #region Metodos
        public bool MarcaEntrada
        {
            get
            {
                // Teorico takes precedence, so when both punches exist the real punch's incidence
                // type is not consulted.
                if (Teorico != null)
                    return Teorico.MarcaEntrada();
                else
                    return Real.MarcaEntrada();
            }
        }
        public bool MarcaSalida
        {
            get
            {
                if (Teorico != null)
                    return Teorico.MarcaSalida();
                else
                    return Real.MarcaSalida();
            }
        }
        public bool Realizado
        {
            get { return (Real != null); }
        }
        public bool Deshabilitado
        {
            get
            {
                if (Real == null)
                    return false;
                return Real.Deshabilitado;
            }
        }

        public Color Color
        {
            get
            {
                // Index 0 selects the normal colour and 1 the pending one, taken from Teorico if
                // present, else from Real. For example, Pendiente with only a Real that has no
                // incidence type returns Real.GetColor(1), which is pure red.
                switch (_Estado)
                {
                    case TipoEstado.Correcto:
                        if (Teorico != null)
                            return Teorico.GetColor(0);
                        return Real.GetColor(0);
                    case TipoEstado.Incoherente:
                        return _ColorError;
                    case TipoEstado.NoRealizado:
                        return _ColorError;
                    case TipoEstado.Pendiente:
                        if (Teorico != null)
                            return Teorico.GetColor(1);
                        return Real.GetColor(1);
                    default:
                        return _ColorError;
                }                
            }
        }
        /// <summary>
        /// Retorna si el fichjae es un fichaje teorico o no.
        /// Los unicos fichajes que no son teoricos son los que se importan de 
        /// dispositivos con tipo indefinido.
        /// </summary>
        public bool Programado
        {
            get { return _Teorico != null; }
        }

        public DateTime FechaReferencia
        {
            get { return _FechaReferencia; }
            set { _FechaReferencia = value; }
        }

        public bool Visible
        {
            get
            {
                // A record without a theoretical punch is always shown; otherwise it is shown only
                // when Teorico is not Automatico.
                if (_Teorico == null)
                    return true;
                return !_Teorico.Automatico;
            }
        }
        

        #endregion
    }
    #endregion

}
