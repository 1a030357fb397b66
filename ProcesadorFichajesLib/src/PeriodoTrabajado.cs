/*
 * Represents a worked span bounded by two FichajeProcesado records, together with an hour type, a
 * numeric state, a description and a reference date. Inicial, Final, IdTipoHora and Color read
 * straight through those references. FichajeInicial, FichajeFinal and TipoHora are all null after
 * construction, so they must be assigned before those members are used.
 */
using System;
using System.Drawing;

namespace ProcesadorFichajesLib
{
	public class PeriodoTrabajado : ObjetoProcesado
	{
        #region Atributos
        private FichajeProcesado _FichajeInicial;
        private FichajeProcesado _FichajeFinal;
        private TipoHora _TipoHora;
        private int _Estado;
        private string _Descripcion;
        private DateTime _FechaReferencia;
        #endregion

        #region Propiedades
        public FichajeProcesado FichajeInicial
        {
            get { return _FichajeInicial; }
            set { _FichajeInicial = value; }
        }

        public FichajeProcesado FichajeFinal
        {
            get { return _FichajeFinal; }
            set { _FichajeFinal = value; }
        }

        public TipoHora TipoHora
        {
            get { return _TipoHora; }
            set { _TipoHora = value; }
        }

        public int Estado
        {
            get { return _Estado; }
            set { _Estado = value; }
        }

        public string Descripcion
        {
            get { return _Descripcion; }
            set { _Descripcion = value; }
        }

        public DateTime FechaReferencia
        {
            get { return _FechaReferencia; }
            set { _FechaReferencia = value; }
        }
        #endregion

        #region Constructor
        public PeriodoTrabajado()
        {
            _FichajeInicial = null;
            _FichajeFinal = null;
            _TipoHora = null;
            // Estado starts at 0. Descripcion and FechaReferencia keep their defaults, null and
            // DateTime.MinValue.
            _Estado = 0;
        }
        #endregion

        #region Métodos
        public Color Color
        {
            get
            {
                // Only the final punch's state decides the colour variant; the initial punch's
                // state plays no part. A final punch in Pendiente gives TipoHora.GetColor(1), and
                // any other state gives GetColor(0).
                if (FichajeFinal.Estado == FichajeProcesado.TipoEstado.Pendiente)
                    return TipoHora.GetColor(1).Value;
                return TipoHora.GetColor(0).Value;
            }
        }

        public int IdTipoHora
        {
            get
            {
                return TipoHora.Identificador;
            }
        }

        public DateTime Inicial
        {
            get
            {
                return FichajeInicial.Fecha;
            }
        }

        public DateTime Final
        {
            get
            {
                return FichajeFinal.Fecha;
            }
        }

        #endregion
	}
}
