/*
 * Holds one actual punch: its time, its incidence type, an untyped parameter, and disabled and
 * manual flags. The incidence type may be null, and every derived member checks for that first. In
 * that case MarcaEntrada and MarcaSalida return false, TipoAccion falls back to AccionPorDefecto,
 * TipoHora returns null and GetColor returns pure red.
 */
using System;
using System.Drawing;

namespace ProcesadorFichajesLib
{
    #region class FichajeReal
    public class FichajeReal
    {
        #region Atributos
        private int _Identificador;
        private DateTime _Fecha;
        private TipoIncidencia _TipoIncidencia;
        private object _Parametro;
        private bool _Deshabilitado;
        private bool _EsManual;
        #endregion

        #region Propiedades
        public int Identificador
        {
            get { return _Identificador; }
            set { _Identificador = value; }
        }

        /// <summary>
        /// Declared virtual so that a derived class can override how the time is read or stored.
        /// </summary>
        public virtual DateTime Fecha
        {
            get { return _Fecha; }
            set { _Fecha = value; }
        }

        public TipoIncidencia TipoIncidencia
        {
            get { return _TipoIncidencia; }
            set { _TipoIncidencia = value; }
        }

        public object Parametro
        {
            get { return _Parametro; }
            set { _Parametro = value; }
        }

        public bool Deshabilitado
        {
            get { return _Deshabilitado; }
            set { _Deshabilitado = value; }
        }

        public bool EsManual
        {
            get { return _EsManual; }
            set { _EsManual = value; }
        }
        #endregion

        #region Constructor y destructor
        public FichajeReal()
        {
            // Identificador starts at 0 and changes only through its setter; no shared counter is
            // used here.
            Identificador = 0;
        }
        #endregion

        #region Metodos
        public bool MarcaEntrada()
        {
            if (_TipoIncidencia == null)
                return false;
            // Entrada and InicioPeriodo both count as entry marks, so the start of a period is
            // treated like a clock-in.
            return ((TipoIncidencia.TipoAccion.Entrada == _TipoIncidencia.Accion)
                || (_TipoIncidencia.Accion == TipoIncidencia.TipoAccion.InicioPeriodo));
        }

        public bool MarcaSalida()
        {
            if (_TipoIncidencia == null)
                return false;
            // Salida and FinPeriodo both count as exit marks. An action in neither pair, such as
            // AccionPorDefecto, makes both methods return false.
            return ((TipoIncidencia.TipoAccion.Salida == _TipoIncidencia.Accion)
                || (TipoIncidencia.TipoAccion.FinPeriodo == _TipoIncidencia.Accion));
        }

        #region Soporte para tipos de incidencia nulos

        public TipoIncidencia.TipoAccion TipoAccion
        {
            get
            {
                if (_TipoIncidencia == null)
                {
                    return TipoIncidencia.TipoAccion.AccionPorDefecto;
                }
                else
                {
                    return _TipoIncidencia.Accion;
                }
            }
        }

        public TipoHora TipoHora
        {
            get
            {
                if (_TipoIncidencia == null)
                    return null;
                return _TipoIncidencia.TipoHora;
            }
        }
        #endregion

        public Color GetColor(int indice)
        {
            // FichajeProcesado passes 0 for the normal colour and 1 for the pending one. The
            // .Value call requires the incidence type to return a colour for that index; otherwise
            // it throws InvalidOperationException.
            if (this.TipoIncidencia == null)
                return Color.FromArgb(255, 0, 0);
            else
                return this.TipoIncidencia.GetColor(indice).Value;
        }
        #endregion
    }
    #endregion

    
}
