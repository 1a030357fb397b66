namespace DispositivoSupremaLib
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Un horario 
    /// Es una matriz con 9 dias, cada dia tiene 5 períodos, cada periodo tiene un minuto de inicio y un minuto de final
    /// </summary>
    public class SprHorario
    {
        public enum TipoAccion
        {
            NADA = 0,
            INSERTAR = 1,
            ELIMINAR =2
        }

        /// <summary>
        /// Numero de períodos por día
        /// </summary>
        public const int NumPeriodos = 5;

        /// <summary>
        /// Numero de dias 7 dias de la semana, 1 días de excepción 1 forzado
        /// </summary>
        public const int NumDias = 7 + 1 + 1;
        /// <summary>
        /// Inicio de cada periodo. En minutos. 
        /// El primer día es el Lunes (=0)
        /// </summary>
        private int[,] _Inicio = null;

        /// <summary>
        /// Fixed schedule ids used by CrearAccesoSiempre and CrearAccesoNunca, so these two
        /// schedules keep the same identifier on every terminal.
        /// </summary>
        public static UInt32 IdHorarioSiempre = 254;
        public static UInt32 IdHorarioNunca = 253;



        /// <summary>
        /// El identificador del horario
        /// </summary>
        public UInt32 Identificador { get; set; }

        public TipoAccion Accion { get; set; }
        /// <summary>
        /// Final de cada periodo. En minutos
        /// El primer día es el Lunes (=0)
        /// </summary>
        private int[,] _Fin = null;

        /// <summary>
        /// Null until filled by the caller; code reading it must handle the null case.
        /// </summary>
        public List<UInt32> listaIdBaseDatos;

        /// <summary>
        /// Constructor
        /// Crea un horario sin ningún periodo de acceso
        /// </summary>
        public SprHorario()
        {
            _Inicio = new int[NumDias, NumPeriodos];
            _Fin = new int[NumDias, NumPeriodos];

            for (int numDia = 0; numDia < NumDias; numDia++)
            {
                for (int numPeriodo = 0; numPeriodo < NumPeriodos; numPeriodo++)
                {
                    _Inicio[numDia, numPeriodo] = 0;
                    _Fin[numDia, numPeriodo] = 0;
                }
            }
            listaIdBaseDatos = null;
        }

        /// <summary>
        /// Establece el minuto de inicio de un periodo
        /// </summary>
        public void SetInicio(int numDia, int numPeriodo, int minutoInicio)
        {
            // Only the upper bound is checked, so a negative day or period still throws
            // IndexOutOfRangeException.
            if (numDia >= NumDias)
            {
                return;
            }
            if (numPeriodo >= NumPeriodos)
            {
                return;
            }
            _Inicio[numDia, numPeriodo] = minutoInicio;
        }

        /// <summary>
        /// Establece el minuto de final de un periodo
        /// </summary>
        public void SetFin(int numDia, int numPeriodo, int minutoFin)
        {
            if (numDia >= NumDias)
            {
                return;
            }
            if (numPeriodo >= NumPeriodos)
            {
                return;
            }
            _Fin[numDia, numPeriodo] = minutoFin;
        }

        /// <summary>
        /// Obtiene el minuto de inicio de un periodo
        /// </summary>
        public int GetInicio(int numDia, int numPeriodo)
        {
            // Out-of-range indexes read as 0, the same value as an empty period, so they cannot be
            // told apart from a period with no access.
            if (numDia >= NumDias)
            {
                return 0;
            }
            if (numPeriodo >= NumPeriodos)
            {
                return 0;
            }

            return _Inicio[numDia, numPeriodo];
        }

        /// <summary>
        /// Obtiene el minuto final de un periodo
        /// </summary>
        public int GetFin(int numDia, int numPeriodo)
        {
            if (numDia >= NumDias)
            {
                return 0;
            }
            if (numPeriodo >= NumPeriodos)
            {
                return 0;
            }


            return _Fin[numDia, numPeriodo];
        }

        /// <summary>
        /// Compara el horario con un horario recibido
        /// </summary>
        public bool EsIgual(SprHorario horario)
        {
            // Only the seven weekdays are compared; the exception day and the forced day (indexes
            // 7 and 8) never make two schedules differ.
            for (int numDia = 0; numDia < 7; numDia++)
            {
                for (int numPeriodo = 0; numPeriodo < NumPeriodos; numPeriodo++)
                {
                    int inicio = _Inicio[numDia, numPeriodo];
                    int inicio2 = horario.GetInicio(numDia, numPeriodo);

                    int final = _Fin[numDia, numPeriodo];
                    int final2 = horario.GetFin(numDia, numPeriodo);

                    if (inicio != inicio2)
                    {
                        return false;
                    }

                    if (final != final2)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Detecta que el horario da siempre acceso
        /// </summary>
        public static bool EsAccesoSiempre(SprHorario horario)
        {
            // Only period 0 of each weekday is checked: 0 to 1440 minutes (24 * 60) counts as
            // always open whatever the other periods hold.
            for (int numDia = 0; numDia < 7; numDia++)
            {
                if (horario.GetInicio(numDia, 0) != 0)
                {
                    return false;
                }

                if (horario.GetFin(numDia, 0) != 1440)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Detecta que el horario nunca da acceso
        /// </summary>
        public static bool EsAccesoNunca(SprHorario horario)
        {
            // Every period of the seven weekdays must be 0 to 0; the exception and forced days are
            // not looked at.
            for (int numDia = 0; numDia < 7; numDia++)
            {
                for (int numPeriodo = 0; numPeriodo < NumPeriodos; numPeriodo++)
                {
                    if (horario.GetInicio(numDia, numPeriodo) != 0)
                    {
                        return false;
                    }

                    if (horario.GetFin(numDia, numPeriodo) != 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Crea un horario que siempre da acceso
        /// </summary>
        public void CrearAccesoSiempre()
        {
            // All nine days and every period are filled, including the exception and forced days
            // that the comparisons ignore.
            for (int numDia = 0; numDia < NumDias; numDia++)
            {
                for (int numPeriodo = 0; numPeriodo < NumPeriodos; numPeriodo++)
                {
                    _Inicio[numDia, numPeriodo] = 0;
                    _Fin[numDia, numPeriodo] = 1440;
                }
            }
            this.Identificador = IdHorarioSiempre;
        }

        /// <summary>
        /// Crea un horario que nunca da acceso
        /// </summary>
        public void CrearAccesoNunca()
        {
            for (int numDia = 0; numDia < NumDias; numDia++)
            {
                for (int numPeriodo = 0; numPeriodo < NumPeriodos; numPeriodo++)
                {
                    _Inicio[numDia, numPeriodo] = 0;
                    _Fin[numDia, numPeriodo] = 0;
                }
            }

            this.Identificador = IdHorarioNunca;
        }
    }
}
