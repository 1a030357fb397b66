/*
 * Tests of the punch engine, each building a one-day schedule on a fixed date and checking what
 * Run makes of it. The helpers build the shared incidence and hour types, theoretical punches
 * filed in a list, and real punches; Jornada gives every test the same 08:00-15:00 day in list 1,
 * and tests add their own punches, relations or lists before calling Run with the last date to
 * consider. After Run, tests read the pairings, states, periods and minute counts. One test
 * changes a static default of FichajeTeorico and puts it back before it ends.
 */
using System;
using System.Linq;
using ProcesadorFichajesLib;
using Xunit;
using Accion = ProcesadorFichajesLib.TipoIncidencia.TipoAccion;

namespace PAServidor.Tests.Part015
{
    /// <summary>
    /// Part 015: the punch engine, driven as its callers do (Set, Eliminar..., Run, then the results).
    /// </summary>
    public class ProcesadorFichajesTests
    {
        /// <summary>
        /// Every time in these tests is built on this day; the exception message checked further
        /// down prints it as 2024.03.04.
        /// </summary>
        static readonly DateTime Dia = new DateTime(2024, 3, 4);
        readonly TipoHora _Normal = NuevoTipoHora(1);
        /// <summary>
        /// The numeric ids are the only thing that tells these types apart, and the periods below
        /// report them as IdTipoHora, so 1 marks normal time and 5 absence time.
        /// </summary>
        readonly TipoHora _Error = NuevoTipoHora(-2);
        readonly TipoHora _Ausencia = NuevoTipoHora(5);
        /// <summary>
        /// These incidences carry no hour type of their own; only the absence exits built inside
        /// some tests carry one.
        /// </summary>
        readonly TipoIncidencia _Inicio = NuevaIncidencia(1, Accion.InicioPeriodo, null);
        readonly TipoIncidencia _Fin = NuevaIncidencia(2, Accion.FinPeriodo, null);
        readonly TipoIncidencia _Salida = NuevaIncidencia(3, Accion.Salida, null);
        readonly TipoIncidencia _Entrada = NuevaIncidencia(4, Accion.Entrada, null);

        static TipoHora NuevoTipoHora(int id)
        {
            TipoHora tipo = new TipoHora();
            tipo.Identificador = id;
            return tipo;
        }

        static TipoIncidencia NuevaIncidencia(int id, Accion accion, TipoHora tipoHora)
        {
            TipoIncidencia tipo = new TipoIncidencia();
            tipo.Identificador = id;
            tipo.Accion = accion;
            tipo.TipoHora = tipoHora;
            return tipo;
        }

        static DateTime Hora(int h, int m) { return Dia.AddHours(h).AddMinutes(m); }

        /// <summary>
        /// By default the punch goes in list 1; the list given here is meant to be the same one the
        /// caller passes to Set.
        /// </summary>
        static FichajeTeorico Teorico(int id, int h, int m, TipoIncidencia tipo, int lista = 1)
        {
            FichajeTeorico fichaje = new FichajeTeorico();
            fichaje.Identificador = id;
            fichaje.Fecha = Hora(h, m);
            fichaje.FechaReferencia = Dia;
            fichaje.TipoIncidencia = tipo;
            fichaje.IdFichajesTeoricos = lista;
            return fichaje;
        }

        /// <summary>
        /// Leaving the type null gives an untyped punch, which the schedule's start and end take in
        /// most tests.
        /// </summary>
        static FichajeReal Real(int id, int h, int m, TipoIncidencia tipo = null)
        {
            FichajeReal fichaje = new FichajeReal();
            fichaje.Identificador = id;
            fichaje.Fecha = Hora(h, m);
            fichaje.TipoIncidencia = tipo;
            return fichaje;
        }

        /// <summary>A processor with the 08:00-15:00 schedule (ids 1 and 2) in list 1.</summary>
        ProcesadorFichajes Jornada(params FichajeReal[] reales)
        {
            ProcesadorFichajes procesador = new ProcesadorFichajes();
            procesador.TipoHoraError = _Error;
            procesador.TipoHoraNormal = _Normal;
            procesador.TipoHoraAusencia = _Ausencia;
            procesador.Set(1, Teorico(1, 8, 0, _Inicio));
            procesador.Set(1, Teorico(2, 15, 0, _Fin));
            foreach (FichajeReal real in reales) procesador.Set(real);
            return procesador;
        }

        /// <summary>
        /// Single fails the test both when no processed punch holds that theoretical punch and when
        /// more than one does.
        /// </summary>
        static FichajeProcesado DeTeorico(ProcesadorFichajes procesador, int idTeorico)
        {
            return procesador.FichajesProcesados.Single(x => x.Teorico != null && x.Teorico.Identificador == idTeorico);
        }

        [Fact]
        public void Run_EmparejaLosFichajesRealesConLosTeoricos()
        {
            ProcesadorFichajes procesador = Jornada(Real(10, 8, 10), Real(11, 15, 5), Real(12, 20, 0));
            // With 23:00 as the last date every punch of the day is in the past, so nothing here
            // can be left pending.
            procesador.Run(Hora(23, 0));

            Assert.Equal(10, DeTeorico(procesador, 1).Real.Identificador);
            Assert.Equal(11, DeTeorico(procesador, 2).Real.Identificador);
            Assert.All(new[] { 1, 2 }, id => Assert.Equal(FichajeProcesado.TipoEstado.Correcto, DeTeorico(procesador, id).Estado));
            // The punch far from any scheduled one stays as a processed punch of its own.
            Assert.Null(procesador.FichajesProcesados.Single(x => x.Real != null && x.Real.Identificador == 12).Teorico);
        }

        [Theory]
        [InlineData(12, 15, FichajeProcesado.TipoEstado.Pendiente)]
        [InlineData(16, 0, FichajeProcesado.TipoEstado.NoRealizado)]
        public void Run_MarcaLosTeoricosSinFicharComoPendientesONoRealizadosSegunUltimaFecha(int h, int m, FichajeProcesado.TipoEstado esperado)
        {
            // The real 12:01 matches the 12:00 exit; nothing is near 12:30 or 15:00, so those two
            // take the state chosen by the last date: 12:15 comes before both (Pendiente), 16:00
            // after both (NoRealizado).
            ProcesadorFichajes procesador = Jornada(Real(10, 8, 0), Real(11, 12, 1));
            procesador.Set(1, Teorico(3, 12, 0, _Salida));
            procesador.Set(1, Teorico(4, 12, 30, _Entrada));
            procesador.Run(Hora(h, m));

            Assert.Equal(FichajeProcesado.TipoEstado.Correcto, DeTeorico(procesador, 3).Estado);
            Assert.Equal(esperado, DeTeorico(procesador, 4).Estado);
            Assert.Equal(esperado, DeTeorico(procesador, 2).Estado);
        }

        [Fact]
        public void Run_FichajeRealDeEntradaEstandoDentroEsIncoherente()
        {
            // After the 08:00 start the worker is already inside, so a typed entry at 10:00
            // contradicts that state.
            ProcesadorFichajes procesador = Jornada(Real(10, 8, 0), Real(11, 10, 0, _Entrada), Real(12, 15, 0));
            procesador.Run(Hora(23, 0));

            Assert.Equal(FichajeProcesado.TipoEstado.Incoherente, procesador.FichajesProcesados.Single(x => x.Real != null && x.Real.Identificador == 11).Estado);
        }

        [Fact]
        public void Run_CalculaPeriodosTrabajadosYTeoricos()
        {
            // An exit whose incidence carries the absence type makes the time until the next entry
            // count as absence.
            TipoIncidencia salidaAusencia = NuevaIncidencia(6, Accion.Salida, _Ausencia);
            ProcesadorFichajes procesador = Jornada(Real(10, 8, 10), Real(11, 11, 0, salidaAusencia), Real(12, 11, 30, _Entrada), Real(13, 14, 45));
            procesador.Run(Hora(23, 0));

            Assert.Equal(new[] { "08:10-11:00/1", "11:00-11:30/5", "11:30-14:45/1" },
                procesador.PeriodosTrabajados.OrderBy(x => x.Inicial).Select(x => x.Inicial.ToString("HH:mm") + "-" + x.Final.ToString("HH:mm") + "/" + x.IdTipoHora));
            Assert.Equal(new[] { "08:00-15:00/1" },
                procesador.PeriodosTeoricos.Select(x => x.Inicial.ToString("HH:mm") + "-" + x.Final.ToString("HH:mm") + "/" + x.IdTipoHora));
            int reales, realesFactor, teoricos, teoricosFactor, incidencias;
            procesador.GetInfoEntreFechasByTipoHora(Dia, Dia, _Normal.Identificador, out reales, out realesFactor, out teoricos, out teoricosFactor, out incidencias);
            // 08:10-11:00 is 170 minutes and 11:30-14:45 is 195; the 30 minutes between them are
            // absence time and the scheduled 420 minutes (08:00-15:00) stay the theoretical total.
            Assert.Equal(170 + 195, reales);
            Assert.Equal(420, teoricos);
            Assert.Equal(1, procesador.GetNumDiasLaboralesEntreFechas(Dia, Dia));
        }

        [Fact]
        public void GetInfoEntreFechasByTipoHora_SumaLosMinutosRealesDeLosDiasEspecialesDeEseTipo()
        {
            // The worked day gives 420 real minutes; the special day the next day adds its own
            // stored minutes, so the two-day range sums 420+240 and, with factor, 420+360.
            ProcesadorFichajes procesador = Jornada(Real(10, 8, 0), Real(11, 15, 0));
            DiaEspecial especial = new DiaEspecial();
            especial.Fecha = Dia.AddDays(1);
            especial.TipoHora = _Normal;
            especial.MinutosReales = 240;
            especial.MinutosRealesFactor = 360;
            especial.HoraRealesValidas = true;
            procesador.DiasEspeciales.Add(especial);
            procesador.Run(Hora(23, 0));

            int reales, realesFactor, teoricos, teoricosFactor, incidencias;
            procesador.GetInfoEntreFechasByTipoHora(Dia, Dia.AddDays(1), _Normal.Identificador, out reales, out realesFactor, out teoricos, out teoricosFactor, out incidencias);
            Assert.Equal(420 + 240, reales);
            Assert.Equal(420 + 360, realesFactor);
        }

        [Fact]
        public void Retrasos_CuentanLosMinutosYLaJornadaCortaDentroDeLaFlexibilidad()
        {
            // Starting at 08:10 against an 08:00 start gives 10 minutes late, read back per day
            // through GetRetrasoByFecha.
            ProcesadorFichajes procesador = Jornada(Real(10, 8, 10), Real(11, 15, 0));
            procesador.Run(Hora(23, 0));

            int minutos;
            procesador.GetRetrasoByFecha(Dia, 0, out minutos);
            Assert.Equal(10, minutos);
            // 10 minutes late is within 15 minutes of slack, but the day is 410 of 420 minutes.
            Assert.Equal(1, procesador.GetNumRetrasosEntreFechas(Dia, Dia, 15));
            Assert.Equal(0, procesador.GetNumRetrasosNaturalesEntreFechas(Dia, Dia, 15));
        }

        [Fact]
        public void Ausencias_CuentanSalidaAnticipadaYPeriodosDeAusencia()
        {
            TipoIncidencia salidaAusencia = NuevaIncidencia(6, Accion.Salida, _Ausencia);
            // 15 minutes come from leaving at 14:45 instead of 15:00 and 30 from the 11:00-11:30
            // absence; with a 5-minute threshold both count, giving 2.
            ProcesadorFichajes procesador = Jornada(Real(10, 8, 0), Real(11, 11, 0, salidaAusencia), Real(12, 11, 30, _Entrada), Real(13, 14, 45));
            procesador.Run(Hora(23, 0));

            int minutos;
            procesador.GetAusenciaByFecha(Dia, 0, out minutos);
            Assert.Equal(15 + 30, minutos);
            Assert.Equal(2, procesador.GetNumAusenciasEntreFechas(Dia, Dia, 5));
        }

        [Fact]
        public void Ausencias_UnDiaConRetrasoNoCuentaTambienComoSalidaAnticipada()
        {
            // 20 minutes late counts as a delay, while leaving 15 minutes early on the same day is
            // not also counted as an absence.
            ProcesadorFichajes procesador = Jornada(Real(10, 8, 20), Real(11, 14, 45));
            procesador.Run(Hora(23, 0));

            Assert.Equal(1, procesador.GetNumRetrasosEntreFechas(Dia, Dia, 5));
            Assert.Equal(0, procesador.GetNumAusenciasEntreFechas(Dia, Dia, 5));
        }

        [Fact]
        public void Run_SoloAsignaFichajesDentroDeLaVentanaDeSuTipoYHabilitados()
        {
            // A disabled punch stays in the input but must not be paired with a theoretical punch.
            FichajeReal deshabilitado = Real(13, 15, 0);
            deshabilitado.Deshabilitado = true;
            // 07:29 is 31 minutes early, 08:20 has another incidence type, 15:00 is disabled.
            ProcesadorFichajes procesador = Jornada(Real(10, 7, 29), Real(11, 8, 20, _Salida), Real(12, 8, 25), deshabilitado, Real(14, 15, 20));
            procesador.Run(Hora(23, 0));

            // Of the candidates for 08:00 only the 08:25 punch is inside the window, of the right
            // type and enabled; 15:20 takes 15:00 because the exact 15:00 punch is disabled.
            Assert.Equal(12, DeTeorico(procesador, 1).Real.Identificador);
            Assert.Equal(14, DeTeorico(procesador, 2).Real.Identificador);
        }

        [Fact]
        public void Run_ElInicioDePeriodoSeEmparejaConUnFichajeDelTipoDeEntradaPorDefecto()
        {
            TipoIncidencia entradaDef = NuevaIncidencia(7, Accion.Entrada, null);
            // This default is static and shared by every FichajeTeorico, so the finally block
            // resets it to keep other tests unaffected.
            FichajeTeorico.TipoIncidenciaEntradaDef = entradaDef;
            try
            {
                ProcesadorFichajes procesador = Jornada(Real(10, 8, 5, entradaDef), Real(11, 15, 0));
                procesador.Run(Hora(23, 0));

                Assert.Equal(10, DeTeorico(procesador, 1).Real?.Identificador);
            }
            finally
            {
                FichajeTeorico.TipoIncidenciaEntradaDef = null;
            }
        }

        [Fact]
        public void Run_LaRelacionManualPrevaleceHastaQueSeElimina()
        {
            // Left to itself the engine pairs the 08:05 punch with the 08:00 start; the relation
            // forces the 10:00 punch onto it instead.
            ProcesadorFichajes procesador = Jornada(Real(10, 8, 5), Real(11, 10, 0), Real(12, 15, 0));
            RelacionFichajes relacion = new RelacionFichajes();
            relacion.Identificador = 7;
            relacion.IdFichajeReal = 11;
            relacion.IdFichajeTeorico = 1;
            procesador.Set(relacion);
            procesador.Run(Hora(23, 0));
            Assert.Equal(11, DeTeorico(procesador, 1).Real.Identificador);

            // Run can be called again on the same processor: once relation 7 is removed, the
            // second run goes back to the 08:05 punch.
            procesador.EliminarRelacionFichajesByIdentificador(7);
            procesador.Run(Hora(23, 0));
            Assert.Equal(10, DeTeorico(procesador, 1).Real.Identificador);
        }

        [Fact]
        public void Run_UnDiaSinFinDePeriodoLaboralLanzaSuExcepcion()
        {
            // The day's schedule ends with an exit rather than a period end, which Run rejects
            // with a plain Exception carrying the date.
            ProcesadorFichajes procesador = new ProcesadorFichajes();
            procesador.TipoHoraError = _Error;
            procesador.Set(1, Teorico(1, 8, 0, _Inicio));
            procesador.Set(1, Teorico(2, 12, 0, _Salida));
            procesador.Set(Real(10, 8, 0));

            Exception excepcion = Assert.Throws<Exception>(() => procesador.Run(Hora(23, 0)));
            Assert.Equal("El último fichaje el 2024.03.04 no es un fin de periodo laboral", excepcion.Message);
        }

        [Fact]
        public void Run_CadaDiaSeQuedaConLaListaTeoricaQueEncajaConLosFichajes()
        {
            // Real punches at 15:02 and 22:01 fit list 2's 15:00-22:00 day and not list 1's
            // 08:00-15:00 one.
            ProcesadorFichajes procesador = Jornada(Real(10, 15, 2), Real(11, 22, 1));
            procesador.Set(2, Teorico(3, 15, 0, _Inicio, 2));
            procesador.Set(2, Teorico(4, 22, 0, _Fin, 2));
            // Even with list 1 set as the main list, the day is expected to take list 2 because
            // its punches fit it.
            procesador.IdListaTeoricaPrincipal = 1;
            procesador.Run(Hora(23, 0));

            Assert.Equal(new[] { 3, 4 }, procesador.FichajesTeoricosSeleccionados.Select(x => x.Identificador));
            Assert.Equal(10, DeTeorico(procesador, 3).Real.Identificador);
            Assert.Equal(11, DeTeorico(procesador, 4).Real.Identificador);
        }
    }
}
