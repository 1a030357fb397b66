/*
 * Matches scheduled clock events against real clock events and turns the result into typed worked
 * periods and attendance figures. Run drives the pipeline: ProcesarFichajes matches each scheduled
 * list, ProcesarFichajesOptativos prunes it, the lists are merged day by day, PostProcesarFichajes
 * adjusts the result, automatic and leftover real events are added, and ProcesarPeriodos splits it
 * into periods. CalcularPeriodosTeoricos repeats the matching with on-time synthetic clockings to
 * get the scheduled periods. The minute, delay, absence and working-day queries read only the
 * processed, period and special-day lists that Run leaves behind. Hour types, the opening window
 * and manual relations are read during Run, so they are set before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProcesadorFichajesLib
{
    public class ProcesadorFichajes
    {
        #region atributos privados
        /// <summary>
        /// Scheduled event lists keyed by Identificador; Run matches each list on its own and
        /// keeps, for each day, the result of the list that wins the precedence rules.
        /// </summary>
        private List<FichajesTeoricos> _ConjuntoFichajesTeoricos;
        /// <summary>
        /// Identifier of the preferred list. Run uses it to settle days without real events, and
        /// falls back to the first list's identifier when no list has this one.
        /// </summary>
        private int _IdListaTeoricaPrincipal;
        /// <summary>
        /// Rebuilt by Run from the scheduled events present in the final merged result;
        /// CalcularPeriodosTeoricos simulates on-time clocking from it.
        /// </summary>
        private List<FichajeTeorico> _FichajesTeoricosSeleccionados;
        /// <summary>
        /// Real clock events. Matching works on sorted copies, and Run ends by replacing this field
        /// with a new list sorted newest first.
        /// </summary>
        private List<FichajeReal> _FichajesReales;
        /// <summary>
        /// Manual links from a scheduled event identifier to a real event identifier;
        /// ProcesarFichajes applies them before any time-window matching.
        /// </summary>
        private List<RelacionFichajes> _RelacionesFichajes;
        private List<FichajeProcesado> _FichajesProcesados;
        private List<PeriodoTrabajado> _PeriodosTrabajados;
        /// <summary>
        /// Periods obtained by simulating every scheduled event clocked exactly on time.
        /// CalcularPeriodosTeoricos fills it, and the theoretical-minute and working-day queries
        /// read it.
        /// </summary>
        private List<PeriodoTrabajado> _PeriodosTeoricos;
        /// <summary>
        /// Special days add their own minute totals to the queries, and those marked Flexible
        /// override the hour type of every processed event on their date during Run.
        /// </summary>
        private List<DiaEspecial> _DiasEspeciales;
        /// <summary>
        /// Hour type given to each segment ProcesarPeriodos judges inconsistent, and to flushed
        /// pending segments whose own type is null.
        /// </summary>
        private TipoHora _TipoHoraError;
        /// <summary>
        /// Default type when a scheduled start or hour-type change carries none, and the type a
        /// special day without a type counts as.
        /// </summary>
        private TipoHora _TipoHoraNormal;
        /// <summary>
        /// When set, unscheduled real events outside a scheduled block are paired into
        /// free-schedule periods; it is also what GetTipoHora returns when neither end has a type.
        /// </summary>
        private TipoHora _TipoHoraHorarioLibre;
        /// <summary>
        /// Periods of this type are added to the delay minutes and delay counts; null turns that
        /// part off.
        /// </summary>
        private TipoHora _TipoHoraRetraso;
        /// <summary>
        /// Periods of this type are added to the absence minutes and absence counts; null turns
        /// that part off.
        /// </summary>
        private TipoHora _TipoHoraAusencia;
        private String _Trabajador;
        /// <summary>
        /// Opening time of day used to validate free-schedule starts and ends; only its hour and
        /// minute are read, and null means the centre is always open.
        /// </summary>
        private DateTime? _HoraApertura;
        /// <summary>
        /// Together with _NumMinutosAbierto, the length of the opening window after _HoraApertura.
        /// Both start at 0, so unless SetHorasCentroAbierto is called the window is a single
        /// instant and only an event exactly at the opening minute passes.
        /// </summary>
        private UInt32 _NumHorasAbierto;
        private UInt32 _NumMinutosAbierto;
        #endregion

        /// <summary>
        /// The setters store the caller's list objects, so later calls read and change those same
        /// lists in place.
        /// </summary>
        public List<FichajesTeoricos> ConjuntoFichajesTeoricos { get { return _ConjuntoFichajesTeoricos; } set { _ConjuntoFichajesTeoricos = value; } }
        public Int32 IdListaTeoricaPrincipal { get { return _IdListaTeoricaPrincipal; } set { _IdListaTeoricaPrincipal = value; } }
        public List<FichajeTeorico> FichajesTeoricosSeleccionados { get { return _FichajesTeoricosSeleccionados; } set { _FichajesTeoricosSeleccionados = value; } }
        public List<FichajeReal> FichajesReales { get { return _FichajesReales; } set { _FichajesReales = value; } }
        public List<RelacionFichajes> RelacionesFichajes { get { return _RelacionesFichajes; } set { _RelacionesFichajes = value; } }
        /// <summary>
        /// Run clears this list and then swaps in new sorted lists, so read it after Run instead of
        /// keeping a reference taken earlier.
        /// </summary>
        public List<FichajeProcesado> FichajesProcesados { get { return _FichajesProcesados; } }
        public List<PeriodoTrabajado> PeriodosTrabajados { get { return _PeriodosTrabajados; } }
        public List<PeriodoTrabajado> PeriodosTeoricos { get { return _PeriodosTeoricos; } }
        public List<DiaEspecial> DiasEspeciales { get { return _DiasEspeciales; } set { _DiasEspeciales = value; } }
        public TipoHora TipoHoraError { get { return _TipoHoraError; } set { _TipoHoraError = value; } }
        public TipoHora TipoHoraNormal { get { return _TipoHoraNormal; } set { _TipoHoraNormal = value; } }
        public TipoHora TipoHoraHorarioLibre { get { return _TipoHoraHorarioLibre; } set { _TipoHoraHorarioLibre = value; } }
        public TipoHora TipoHoraRetraso { get { return _TipoHoraRetraso; } set { _TipoHoraRetraso = value; } }
        public TipoHora TipoHoraAusencia { get { return _TipoHoraAusencia; } set { _TipoHoraAusencia = value; } }
        public String Trabajador { get { return _Trabajador; } set { _Trabajador = value; } }
        /// <summary>
        /// Keeps the opening time on a fixed placeholder date because later code reads only Hour
        /// and Minute. Hours 0–23 and minutes 0–59 are accepted, anything above throws; for example
        /// (8, 30) stores 08:30.
        /// </summary>
        public void SetHoraApertura(UInt32 hora, UInt32 minuto) {
            if(hora > 23) throw new Exception("La hora de apertura no puede ser superior a 24");
            if(minuto > 59) throw new Exception("El minuto de apertura no puede ser superior a 60");
            _HoraApertura = new DateTime(2000, 1, 1, (Int32)hora, (Int32)minuto, 0);
        }

        /// <summary>
        /// Removes the opening window: EsValidoInicioJornada and EsValidoFinJornada then skip the
        /// time check and GetFechaCierre returns null, so free-schedule periods have no closing
        /// limit.
        /// </summary>
        public void SiempreAbierto() { _HoraApertura = null; }

        /// <summary>
        /// Accepts lengths from 0:00 up to exactly 24:00, and 24 hours only with 0 minutes: (24, 0)
        /// and (9, 45) pass, while (24, 5), (25, 0) and (10, 60) throw.
        /// </summary>
        public void SetHorasCentroAbierto(UInt32 horas, UInt32 minutos) {
            if (horas > 24) {
                throw new Exception("el número de horas que el centro puede estar abierto no puede ser superior a 24");
            }
            if (horas == 24 && minutos != 0) {
                throw new Exception("el número de horas que el centro puede estar abierto no puede ser superior 24");
            }
            if (minutos > 59) throw new Exception("el número de minutos que el centro puede estar abierto no puede ser superior 60");
            _NumHorasAbierto = horas;
            _NumMinutosAbierto = minutos;
        }

        private void Set(FichajeProcesado fichaje, List<FichajeProcesado> fichajesProcesados) { fichajesProcesados.Add(fichaje); }

        /// <summary>
        /// Scans forward from contador for the first InicioPeriodo with Programado set and returns
        /// its index. It returns -1 when the scan runs off the end, including when contador already
        /// starts at or past Count.
        /// </summary>
        private Int32 GetIndiceInicioPeriodoLaboralProgramado(Int32 contador, List<FichajeProcesado> fichajesProcesados) {						
            while (fichajesProcesados.Count > contador) {
                if (fichajesProcesados[contador].TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo && fichajesProcesados[contador].Programado) {
                    break;
                }
                contador += 1;
            }
            if (fichajesProcesados.Count <= contador) return -1;
            return contador;
        }

        /// <summary>
        /// Mirror of the previous search, for a scheduled FinPeriodo, with the same -1 result when
        /// none is found from contador onward.
        /// </summary>
        private Int32 GetIndiceFinPeriodoLaboralProgramado(Int32 contador, List<FichajeProcesado> fichajeProcesado) {						
            while (fichajeProcesado.Count > contador) {
                if (fichajeProcesado[contador].TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo && fichajeProcesado[contador].Programado) {
                    break;
                }
                contador += 1;
            }
            if (fichajeProcesado.Count <= contador) return -1;
            return contador;
        }

        /// <summary>
        /// Walks _RelacionesFichajes, not a parameter, for links whose scheduled side is this
        /// event. It returns the index in fichajesReales of the first linked real event actually
        /// present there, together with that link. Links whose real event is absent are skipped,
        /// and -1 with a null link means there is no match.
        /// </summary>
        private Int32 GetIndiceFichajeRelacionado(List<FichajeTeorico> fichajesTeoricos, List<FichajeReal> fichajesReales, FichajeTeorico fichaje, out RelacionFichajes relacionEncontrada) {
            foreach (RelacionFichajes relacion in _RelacionesFichajes)
            {
                if (relacion.IdFichajeTeorico == fichaje.Identificador)
                {
                    for (Int32 contador = 0; contador < fichajesReales.Count; contador++)
                    {
                        if (fichajesReales[contador].Identificador == relacion.IdFichajeReal)
                        {
                            relacionEncontrada = relacion;
                            return contador;
                        }
                    } 
                }
            }
            relacionEncontrada = null;
            return -1;		
        }

        /// <summary>
        /// Reverse lookup: from a real event, through its manual links, to the index of the first
        /// linked scheduled event found in fichajesTeoricos. It gives -1 and a null link when none
        /// is present.
        /// </summary>
        private Int32 GetIndiceFichajeRelacionado(List<FichajeTeorico> fichajesTeoricos, List<FichajeReal> fichajesReales, FichajeReal fichaje, out RelacionFichajes relacionEncontrada) {
            foreach (RelacionFichajes relacion in _RelacionesFichajes)
            {
                if (relacion.IdFichajeReal == fichaje.Identificador)
                {
                    for (Int32 contador = 0; contador < fichajesTeoricos.Count; contador++)
                    {
                        if (fichajesTeoricos[contador].Identificador == relacion.IdFichajeTeorico)
                        {
                            relacionEncontrada = relacion;
                            return contador;
                        }
                    }				
                }
            }
            relacionEncontrada = null;
            return -1;		
        }

        /// <summary>
        /// Wraps an unscheduled real event in a processed entry with a synthetic scheduled event at
        /// the same instant, so later steps treat it as matched and already Correcto.
        /// </summary>
        private FichajeProcesado GetProcesado(FichajeReal fichajeReal, TipoIncidencia tipoIncidencia, TipoHora tipoHora)
        {
            FichajeProcesado procesado = new FichajeProcesado();
            // The incidence is written onto the caller's real event object itself, not only onto
            // the new processed entry.
            fichajeReal.TipoIncidencia = tipoIncidencia;
            procesado.Real = fichajeReal;
            procesado.Teorico = new FichajeTeorico();
            procesado.Teorico.Fecha = fichajeReal.Fecha;
            procesado.Teorico.TipoIncidencia = tipoIncidencia;
            procesado.Teorico.TipoHora = tipoHora;
            procesado.Estado = FichajeProcesado.TipoEstado.Correcto;
            return procesado;		
        }

        /// <summary>
        /// Starts with empty collections, no hour types and no opening window, so time of day does
        /// not restrict free-schedule starts and ends until SetHoraApertura is called.
        /// </summary>
        public ProcesadorFichajes()
        {
                _ConjuntoFichajesTeoricos = new List<FichajesTeoricos>();
                _FichajesReales = new List<FichajeReal>();
                _FichajesTeoricosSeleccionados = new List<FichajeTeorico>();
                _RelacionesFichajes= new List<RelacionFichajes>();
                _FichajesProcesados = new List<FichajeProcesado>();
                _PeriodosTrabajados = new List<PeriodoTrabajado>();
                _PeriodosTeoricos = new List<PeriodoTrabajado>();
                _HoraApertura = null;
                _NumHorasAbierto = 0;
                _NumMinutosAbierto = 0;
                _DiasEspeciales = new List<DiaEspecial>();
        }

        public void EliminarFichajesTeoricos() { _ConjuntoFichajesTeoricos.Clear(); }

        public void EliminarFichajesReales() { _FichajesReales.Clear(); }

        public void EliminarRelacionesFichajes() { _RelacionesFichajes.Clear(); }

        /// <summary>
        /// Removes every relation with this Identificador, so duplicates of one id all go in a
        /// single call.
        /// </summary>
        public void EliminarRelacionFichajesByIdentificador(Int32 identificador) { _RelacionesFichajes.RemoveAll(x => x.Identificador == identificador); }

        /// <summary>
        /// Matches by Identificador, not by reference, so every stored real event sharing the
        /// identifier is removed.
        /// </summary>
        public void Eliminar(FichajeReal fichaje) { _FichajesReales.RemoveAll(x => x.Identificador == fichaje.Identificador); }

        /// <summary>
        /// Adds to the list with the given identifier, creating the list with that identifier
        /// when it does not exist yet.
        /// </summary>
        public void Set(Int32 idLista, FichajeTeorico fichaje)
        {
            FichajesTeoricos listaSeleccionado = _ConjuntoFichajesTeoricos.FirstOrDefault(x => x.Identificador == idLista);
            if (listaSeleccionado == null)
            {
                listaSeleccionado = new FichajesTeoricos();
                listaSeleccionado.Identificador = idLista;
                listaSeleccionado.Lista = new List<FichajeTeorico>();
                _ConjuntoFichajesTeoricos.Add(listaSeleccionado);
            }
            listaSeleccionado.Lista.Add(fichaje);
        }

        public void Set(RelacionFichajes relacion) { _RelacionesFichajes.Add(relacion); }

        public void Set(FichajeReal fichaje) { _FichajesReales.Add(fichaje); }

        private FichajeReal TransformarFichajeTeoricoEnReal(FichajeTeorico teorico)
        {
            if (teorico.TipoAccion == TipoIncidencia.TipoAccion.CambioTipoHora) return null;
            FichajeReal resultado = new FichajeReal();
            resultado.Fecha = teorico.Fecha;
            resultado.Identificador = teorico.Identificador;
            resultado.TipoIncidencia = null;
            return resultado;
        }
        
        /// <summary>
        /// Resolves optional scheduled blocks against the first matching result. Pass one pairs an
        /// optional InicioPeriodo with an immediately following optional FinPeriodo. Pass two pairs
        /// an optional Salida with a following optional Entrada, which is an optional break. A pair
        /// that is not fully clocked has every scheduled event in its time span removed from the
        /// caller's fichajesTeoricos. Returns true when events were removed, or when pass one
        /// marked interior events optional, and Run then matches the list again.
        /// </summary>
        public Boolean ProcesarFichajesOptativos(List<FichajeProcesado> fichajesProcesados, List<FichajeTeorico> fichajesTeoricos)
        {
            Boolean resultado = false;
            //Primero determinamos los opcionales de los pares de inicio y fin de periodo
            List<FichajeTeorico> copiaTeoricos = fichajesTeoricos.Where(x => x.Optativo && (x.TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo || x.TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo)).ToList<FichajeTeorico>();
            // Pairs are consecutive elements of this filtered copy, which keeps the order of
            // fichajesTeoricos. Flags changed below stay set on the shared scheduled objects.
            Int32 contador = 0;
            while (contador < copiaTeoricos.Count())
            {
                // An optional event that cannot start a pair loses its optional flag for good and
                // is treated as mandatory. This covers a leading FinPeriodo, a start that is the
                // last element, and a start not followed by a FinPeriodo.
                if (copiaTeoricos[contador].TipoAccion != TipoIncidencia.TipoAccion.InicioPeriodo)
                {
                    copiaTeoricos[contador].Optativo = false;
                    contador++;
                    continue;
                }
                if (copiaTeoricos.Count() <= contador + 1) {
                    copiaTeoricos[contador].Optativo = false;
                    contador++;
                    continue;
                }
                if (copiaTeoricos[contador + 1].TipoAccion != TipoIncidencia.TipoAccion.FinPeriodo)
                {
                    copiaTeoricos[contador].Optativo = false;
                    contador++;
                    continue;
                }
                // Finds the processed entries by reference to the scheduled objects; their
                // Realizado value decides whether the optional block was actually worked.
                FichajeProcesado procesadoInicio = fichajesProcesados.FirstOrDefault(x => x.Teorico != null && x.Teorico == copiaTeoricos[contador]);
                FichajeProcesado procesadoFin = fichajesProcesados.FirstOrDefault(x => x.Teorico != null && x.Teorico == copiaTeoricos[contador + 1]);
                // If either end was not clocked, the whole block is dropped. Example: an optional
                // 16:00–18:00 block whose 18:00 end is unmatched loses every scheduled event from
                // 16:00 through 18:00 inclusive, so the rematch ignores that block.
                if (!procesadoInicio.Realizado || !procesadoFin.Realizado)
                {
                    fichajesTeoricos.RemoveAll(x => x.Fecha >= copiaTeoricos[contador].Fecha && x.Fecha <= copiaTeoricos[contador + 1].Fecha);
                    resultado = true;
                }
                else
                {
                    // When both ends were clocked, the events strictly inside the block become
                    // optional, so breaks inside it are then judged by the second pass.
                    foreach (FichajeTeorico teoricoInterior in fichajesTeoricos.Where(x => x.Fecha > copiaTeoricos[contador].Fecha && x.Fecha < copiaTeoricos[contador + 1].Fecha)) {
                        teoricoInterior.Optativo = true;
                        resultado = true;
                    }
                }
                // Skips both members of the pair just handled.
                contador += 2;
            }

            // Rebuilt after pass one, so it includes interior events that were just marked
            // optional and leaves out any that were removed.
            copiaTeoricos = fichajesTeoricos.Where(x => x.Optativo && (x.TipoAccion == TipoIncidencia.TipoAccion.Entrada || x.TipoAccion == TipoIncidencia.TipoAccion.Salida)).ToList<FichajeTeorico>();
            contador = 0;
            while (contador < copiaTeoricos.Count())
            {
                // A break pair must start with a Salida; any other leading event, or a Salida with
                // no following Entrada, loses its optional flag.
                if (copiaTeoricos[contador].TipoAccion != TipoIncidencia.TipoAccion.Salida)
                {
                    copiaTeoricos[contador].Optativo = false;
                    contador += 1;
                    continue;
                }
                if (copiaTeoricos.Count() <= contador + 1)
                {
                    copiaTeoricos[contador].Optativo = false;
                    contador += 1;
                    continue;
                }
                if (copiaTeoricos[contador + 1].TipoAccion != TipoIncidencia.TipoAccion.Entrada)
                {
                    copiaTeoricos[contador].Optativo = false;
                    contador += 1;
                    continue;
                }
                FichajeProcesado procesadoInicio = fichajesProcesados.FirstOrDefault(x => x.Teorico != null && x.Teorico == copiaTeoricos[contador]);
                FichajeProcesado procesadoFin = fichajesProcesados.FirstOrDefault(x => x.Teorico != null && x.Teorico == copiaTeoricos[contador + 1]);
                // If either side of the break was not clocked, the break and everything between
                // its two ends is removed, so the rematched day has no scheduled break there.
                if (!procesadoInicio.Realizado || !procesadoFin.Realizado)
                {
                    fichajesTeoricos.RemoveAll(x => x.Fecha >= copiaTeoricos[contador].Fecha && x.Fecha <= copiaTeoricos[contador + 1].Fecha);
                    resultado = true;
                }
                else
                {
                    // Clearing both flags without setting resultado means a fully clocked break
                    // does not trigger a rematch on its own.
                    copiaTeoricos[contador].Optativo = false;
                    copiaTeoricos[contador + 1].Optativo = false;
                }
                contador += 2;
            }
            
            return resultado;
        }

        /// <summary>
        /// Returns a synthetic real event at the scheduled instant, with Identificador 0, only for
        /// a non-null scheduled event flagged Automatico; otherwise it returns null.
        /// </summary>
        private FichajeReal GetFichajeReal(FichajeTeorico teorico) {
            if (teorico == null)
            {
                return null;
            }
            if (teorico.Automatico == false) {
                return null;
            }
            FichajeReal resultado = new FichajeReal();
            resultado.Identificador = 0;
            resultado.Fecha = teorico.Fecha;

            return resultado;
        }

        /// <summary>
        /// Splits early starts and late ends into a pre-shift or post-shift part and a regular
        /// part, using only entries that carry both a scheduled and a real event. For a start
        /// clocked before schedule with TipoHoraPreJornada set, the entry takes the pre-shift type
        /// and a CambioTipoHora entry at the scheduled time restores the regular type. Example:
        /// scheduled 09:00, clocked 08:40 gives 08:40–09:00 pre-shift. A late end gets the mirror
        /// treatment with TipoHoraPostJornada. New entries are appended at the end, so callers sort
        /// afterwards.
        /// </summary>
        public void PostProcesarFichajes(List<FichajeProcesado> fichajesProcesados) {
            Boolean periodoActivo = false;
            Boolean yaProcesado = false;
            // Iterates a snapshot because the loop appends to, and may remove from, the list being
            // walked.
            foreach (FichajeProcesado procesado in fichajesProcesados.ToList<FichajeProcesado>())
            {
                // Unmatched scheduled entries and unscheduled real entries are left untouched and
                // do not change the period-tracking flags.
                if (procesado.Real == null || procesado.Teorico == null)
                {
                }
                else if (procesado.TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo) {
                    // Opens a period; yaProcesado then records whether a clocked hour-type change
                    // happens inside it.
                    periodoActivo = true;
                    yaProcesado = false;
                    if (procesado.Teorico.TipoHoraPreJornada == null)
                    {
                        continue;
                    }
                    // A start clocked on time or late keeps its entry unchanged.
                    if (procesado.Teorico.Fecha <= procesado.Real.Fecha)
                    {
                        continue;
                    }
                    procesado.Fecha = procesado.Real.Fecha;
                    procesado.TipoIncidencia = procesado.Teorico.TipoIncidencia;
                    procesado.TipoHora = procesado.Teorico.TipoHoraPreJornada;
                    procesado.TipoAccion = TipoIncidencia.TipoAccion.InicioPeriodo;
                    procesado.Real = procesado.Real;
                    procesado.Teorico = procesado.Teorico;
                    // The added entry shares the start's scheduled event and reference date but
                    // has no real event, and it brings back the scheduled regular type from the
                    // scheduled instant on.
                    FichajeProcesado cambioHoraProcesado = new FichajeProcesado();
                    cambioHoraProcesado.Fecha = procesado.Teorico.Fecha;
                    cambioHoraProcesado.TipoIncidencia = procesado.Teorico.TipoIncidencia;
                    cambioHoraProcesado.TipoHora = procesado.Teorico.TipoHora;
                    cambioHoraProcesado.TipoAccion = TipoIncidencia.TipoAccion.CambioTipoHora;
                    cambioHoraProcesado.Real = null;
                    cambioHoraProcesado.Teorico = procesado.Teorico;
                    cambioHoraProcesado.FechaReferencia = procesado.FechaReferencia;
                    cambioHoraProcesado.RelacionManual = null;
                    fichajesProcesados.Add(cambioHoraProcesado);
                }
                else if (procesado.TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo) { 
                    // Closes the period. A late end is split only when TipoHoraPostJornada is set,
                    // the clocked time is after the scheduled one, and no clocked hour-type change
                    // happened inside the period.
                    periodoActivo = false;
                    if (procesado.Teorico.TipoHoraPostJornada == null)
                    {
                        continue;
                    }
                    if (procesado.Teorico.Fecha >= procesado.Real.Fecha)
                    {
                        continue;
                    }
                    if (yaProcesado)
                    {
                        continue;
                    }
                    procesado.Fecha = procesado.Real.Fecha;
                    procesado.TipoIncidencia = procesado.Teorico.TipoIncidencia;
                    procesado.TipoHora = procesado.Teorico.TipoHoraPostJornada;
                    procesado.TipoAccion = procesado.Teorico.TipoAccion;
                    procesado.Real = procesado.Real;
                    procesado.Teorico = procesado.Teorico;
                    // Unlike the start case, the change entry at the scheduled end carries the
                    // post-shift type. Example: scheduled 17:00, clocked 17:45 switches to the
                    // post-shift type at 17:00, so 17:00–17:45 is counted with it.
                    FichajeProcesado cambioHoraProcesado = new FichajeProcesado();
                    cambioHoraProcesado.Fecha = procesado.Teorico.Fecha;
                    cambioHoraProcesado.TipoIncidencia = procesado.Teorico.TipoIncidencia;
                    cambioHoraProcesado.TipoHora = procesado.Teorico.TipoHoraPostJornada;
                    cambioHoraProcesado.TipoAccion = TipoIncidencia.TipoAccion.CambioTipoHora;
                    cambioHoraProcesado.Real = null;
                    cambioHoraProcesado.Teorico = procesado.Teorico;
                    cambioHoraProcesado.FechaReferencia = procesado.FechaReferencia;
                    cambioHoraProcesado.RelacionManual = null;
                    fichajesProcesados.Add(cambioHoraProcesado);
                }
                else if (procesado.TipoAccion == TipoIncidencia.TipoAccion.CambioTipoHora) {
                    // Hour-type changes matter only between a start and an end; a clocked one sets
                    // yaProcesado, which blocks the post-shift split of that period's end.
                    if (periodoActivo == false) continue;
                    if (procesado.Real == null)
                    {
                        if (yaProcesado) fichajesProcesados.Remove(procesado);
                    }
                    else yaProcesado = true; 
                }
            }
        }
        
        /// <summary>
        /// Builds a processed entry. Action, incidence and hour type come from the scheduled event
        /// when there is one, otherwise from the real event. The time is the clocked one when
        /// clocked, otherwise the scheduled one. At least one of the two events must be non-null.
        /// </summary>
        private FichajeProcesado CrearFichajeProcesado(DateTime fechaReferencia, FichajeTeorico fichajeTeorico, FichajeReal fichajeReal, RelacionFichajes relacion = null) {
            FichajeProcesado procesado = new FichajeProcesado();
            // Only the date is kept, so entries are grouped by working day whatever the hour of
            // the reference passed in.
            procesado.FechaReferencia = fechaReferencia.Date;
            if (fichajeTeorico != null)
            {
                procesado.TipoIncidencia = fichajeTeorico.TipoIncidencia;
                procesado.TipoHora = fichajeTeorico.TipoHora;
                procesado.TipoAccion = fichajeTeorico.TipoAccion;
            }
            else {
                procesado.TipoIncidencia = fichajeReal.TipoIncidencia;
                procesado.TipoHora = fichajeReal.TipoHora;
                procesado.TipoAccion = fichajeReal.TipoAccion;
            }
            if(fichajeReal != null)
                procesado.Fecha = fichajeReal.Fecha;
            else
                procesado.Fecha = fichajeTeorico.Fecha;
            procesado.Real = fichajeReal;
            procesado.Teorico = fichajeTeorico;
            return procesado;
        }

        /// <summary>
        /// Matches scheduled and real events day by day and writes the result, sorted by time, into
        /// fichajesProcesadosIni. For each reference day the scheduled events are cut into blocks,
        /// from a first event to the next FinPeriodo. Each event is matched through a manual
        /// relation or to the earliest acceptable real event in its window, and unmatched real
        /// events inside a block become unscheduled entries. A consumed real event is removed from
        /// the working copy so it cannot match again, and real events still left at the end become
        /// standalone entries.
        /// </summary>
        public void ProcesarFichajes(List<FichajeTeorico> fichajesTeoricosIni, List<FichajeReal> fichajesRealesIni, List<RelacionFichajes> relacionesManualesIni, List<FichajeProcesado> fichajesProcesadosIni) {
            List<FichajeProcesado> fichajesProcesados = new List<FichajeProcesado>();
            // The output list is cleared first, so passing a list that already holds results
            // replaces them.
            fichajesProcesadosIni.Clear();
            // Sorted copies leave the caller's lists unchanged; only the working copy of real
            // events shrinks as events are consumed.
            List<FichajeReal> realesProceso = fichajesRealesIni.OrderBy(x => x.Fecha).ToList<FichajeReal>();
            List<FichajeTeorico> teoricosProceso = fichajesTeoricosIni.OrderBy(x => x.Fecha).ToList<FichajeTeorico>();
            FichajeTeorico primerFichajeTeorico = teoricosProceso.FirstOrDefault();
            FichajeTeorico ultimoFichajeTeorico = teoricosProceso.LastOrDefault();
            DateTime? inicioTeoricos = null;
            DateTime? finTeoricos = null;
            if (primerFichajeTeorico != null) inicioTeoricos = primerFichajeTeorico.Fecha;
            if(ultimoFichajeTeorico != null) finTeoricos = ultimoFichajeTeorico.Fecha;
            // With no scheduled events the day loop is skipped, and every real event ends up as a
            // standalone entry.
            if (inicioTeoricos != null && finTeoricos != null)
            {
                finTeoricos = finTeoricos.Value.Date;
                inicioTeoricos = inicioTeoricos.Value.Date;
                // Days run from the date of the earliest scheduled time to the date of the latest.
                // Events are picked by exact equality of FechaReferencia with that midnight value,
                // so an event referenced to a day outside this span, or carrying a time of day, is
                // never processed.
                for (DateTime fecha = inicioTeoricos.Value; fecha <= finTeoricos.Value; fecha = fecha.AddDays(1))
                {
                    List<FichajeTeorico> teoricosPorFechaRef = new List<FichajeTeorico>();
                    teoricosPorFechaRef.AddRange(teoricosProceso.Where(x => x.FechaReferencia == fecha));
                    teoricosPorFechaRef = teoricosPorFechaRef.OrderBy(x => x.Fecha).ToList<FichajeTeorico>();
                    // Each pass consumes one block. Events are removed from this list as they are
                    // handled, and that is what ends the loop.
                    while (teoricosPorFechaRef.Count() != 0)
                    {
                        primerFichajeTeorico = teoricosPorFechaRef.FirstOrDefault();
                        if (primerFichajeTeorico.TipoAccion != TipoIncidencia.TipoAccion.InicioPeriodo)
                        {
                            new Exception(String.Format("El primer fichaje el {0} no es un inicio de periodo laboral", fecha.ToString("yyyy.MM.dd")));
                        }
                        // The block ends at the first FinPeriodo strictly after the block's first
                        // event. A day whose remaining events have no later FinPeriodo throws, for
                        // example a stray Entrada after the day's last end.
                        ultimoFichajeTeorico = teoricosPorFechaRef.FirstOrDefault(x => x.Fecha > primerFichajeTeorico.Fecha && x.TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo);
                        if (ultimoFichajeTeorico == null)
                        {
                            throw new Exception(String.Format("El último fichaje el {0} no es un fin de periodo laboral", fecha.ToString("yyyy.MM.dd")));
                        }
                        if (teoricosPorFechaRef.Where(x => x.Fecha > primerFichajeTeorico.Fecha && x.Fecha < ultimoFichajeTeorico.Fecha && x.TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo).Count() != 0)
                        {
                            new Exception(String.Format("Hay dos inicios de periodo laboral seguidos el {0}", fecha.ToString("yyyy.MM.dd")));
                        }
                        // The block includes both ends and everything scheduled between them on
                        // this reference day.
                        List<FichajeTeorico> subTeoricos = teoricosPorFechaRef.Where(x => x.Fecha >= primerFichajeTeorico.Fecha && x.Fecha <= ultimoFichajeTeorico.Fecha).OrderBy(x => x.Fecha).ToList<FichajeTeorico>();
                        FichajeProcesado primerProcesado = null;
                        FichajeProcesado ultimoProcesado = null;
                        foreach (FichajeTeorico fichajeTeorico in subTeoricos)
                        {
                            FichajeProcesado procesado = null;
                            // A manual relation takes precedence over the time window. The linked
                            // real event is looked up in the working copy, so a real event already
                            // consumed earlier gives an entry with no real event.
                            RelacionFichajes relacionProcesar = relacionesManualesIni.FirstOrDefault(x => x.IdFichajeTeorico == fichajeTeorico.Identificador);
                            teoricosPorFechaRef.Remove(fichajeTeorico);
                            if (relacionProcesar != null)
                            {
                                FichajeReal realRelacion = realesProceso.FirstOrDefault(x => x.Identificador == relacionProcesar.IdFichajeReal);
                                if(realRelacion == null)
                                {
                                    new Exception(String.Format("Hay una relacion manual sin fecha real asociado el {0}", fecha.ToString("yyyy.MM.dd")));
                                }
                                procesado = CrearFichajeProcesado(fecha, fichajeTeorico, realRelacion, relacionProcesar);
                                realesProceso.Remove(realRelacion);
                            }
                            else
                            {
                                FichajeReal real = null;
                                // Candidates lie in the inclusive window from
                                // MinutosAsignacionIzda minutes before to MinutosAsignacionDcha
                                // minutes after the scheduled time. Example: 09:00 with 15 and 30
                                // accepts real events from 08:45 to 09:30, tried earliest first.
                                List<FichajeReal> realesCandidatos = realesProceso.Where(x => x.Fecha >= fichajeTeorico.Fecha.AddMinutes(-fichajeTeorico.MinutosAsignacionIzda) && x.Fecha <= fichajeTeorico.Fecha.AddMinutes(fichajeTeorico.MinutosAsignacionDcha)).OrderBy(x => x.Fecha).ToList<FichajeReal>();
                                foreach (FichajeReal realCandidato in realesCandidatos)
                                {
                                    // Only a result of 0 from EsAsignable assigns the candidate;
                                    // 1, 2 and 3 leave it, and the next candidate is tried.
                                    switch (fichajeTeorico.EsAsignable(realCandidato))
                                    {
                                        case 0:
                                            real = realCandidato;
                                            break;
                                        case 1:
                                            break;
                                        case 2:
                                            break;
                                        case 3:
                                            break;
                                    }
                                    if(real != null) break;
                                }
                                // An unmatched scheduled event still produces an entry, at its
                                // scheduled time and with no real event.
                                procesado = CrearFichajeProcesado(fecha, fichajeTeorico, real, relacionProcesar);
                                if (real != null) realesProceso.Remove(real);
                            }
                            if (procesado != null)
                            {
                                fichajesProcesados.Add(procesado);
                                if (primerProcesado == null) primerProcesado = procesado;
                                ultimoProcesado = procesado;
                            }
                        }
                        // Real events still left inside the block's span become unscheduled
                        // entries of this reference day. The span runs from the first entry's time
                        // to the last entry's, using clocked times where present.
                        if (primerProcesado != null)
                        {
                            List<FichajeReal> realesExtra = realesProceso.Where(x => x.Fecha >= primerProcesado.Fecha && x.Fecha <= ultimoProcesado.Fecha).ToList<FichajeReal>();
                            foreach (FichajeReal realExtra in realesExtra)
                            {
                                FichajeProcesado procesado = CrearFichajeProcesado(fecha, null, realExtra);
                                fichajesProcesados.Add(procesado);
                                realesProceso.Remove(realExtra);
                            }
                        }
                    }
                }
            }
            // Everything not consumed becomes a standalone entry whose reference day is its own
            // date.
            foreach (FichajeReal realFuera in realesProceso)
            {
                FichajeProcesado procesado = CrearFichajeProcesado(realFuera.Fecha, null, realFuera);
                fichajesProcesados.Add(procesado);
            }
            // Blocks are built per day, so this final sort by time merges all entries into one
            // timeline.
            fichajesProcesados = fichajesProcesados.OrderBy(x => x.Fecha).ToList<FichajeProcesado>();
            fichajesProcesadosIni.AddRange(fichajesProcesados);
        }

        /// <summary>
        /// Every call in ProcesarPeriodos passes true, so each new segment goes to the pending list
        /// first and reaches periodosTrabajados only through one of the ProcesarPendientes flushes.
        /// </summary>
        private void incluirPeriodo(List<PeriodoTrabajado> periodosTrabajados, List<PeriodoTrabajado> periodosPendientes, PeriodoTrabajado periodo, Boolean incluirPendientes)
        {
            if (incluirPendientes)
            {
                periodosPendientes.Add(periodo);
            }
            else
            {
                periodosTrabajados.Add(periodo);
            }
        }

        /// <summary>
        /// Flushes pending segments as errors: each one is retyped to _TipoHoraError and moved to
        /// periodosTrabajados, and the pending list is emptied.
        /// </summary>
        private void ProcesarPendientesError(List<PeriodoTrabajado> periodosTrabajados, List<PeriodoTrabajado> cambiosHora) {
            foreach (PeriodoTrabajado cambio in cambiosHora)
            {
                cambio.TipoHora = _TipoHoraError;
                periodosTrabajados.Add(cambio);
            }
            cambiosHora.Clear();
        }

        /// <summary>
        /// Flushes pending segments keeping the type each was given, using the error type only
        /// where none was set.
        /// </summary>
        private void ProcesarPendientesIn(List<PeriodoTrabajado> periodosTrabajados, List<PeriodoTrabajado> cambiosHora) {
            foreach (PeriodoTrabajado cambio in cambiosHora)
            {
                if(cambio.TipoHora == null) cambio.TipoHora = TipoHoraError;
                periodosTrabajados.Add(cambio);
            }
            cambiosHora.Clear();
        }

        /// <summary>
        /// Flushes pending segments under one common type, the one the settling event established,
        /// or the error type when that is null.
        /// </summary>
        private void ProcesarPendientesOut(List<PeriodoTrabajado> periodosTrabajados, List<PeriodoTrabajado> cambiosHora, TipoHora tipoHora)
        {
            foreach (PeriodoTrabajado cambio in cambiosHora)
            {
                cambio.TipoHora = tipoHora;
                if (tipoHora == null) cambio.TipoHora = TipoHoraError;
                periodosTrabajados.Add(cambio);
            }
            cambiosHora.Clear();
        }

        /// <summary>
        /// A free-schedule start must be a start or default action and, when an opening time is
        /// set, fall inside the window on its own calendar date. Example: opening at 07:30 for 10 h
        /// gives 07:30–17:30 with both ends included, so 07:10 and 17:45 fail while 07:30 and 17:30
        /// pass.
        /// </summary>
        private Boolean EsValidoInicioJornada(FichajeProcesado fichaje)
        {
            if (fichaje.TipoAccion != TipoIncidencia.TipoAccion.InicioPeriodo && fichaje.TipoAccion != TipoIncidencia.TipoAccion.AccionPorDefecto)
            {
                return false;
            }
            if (_HoraApertura != null)
            {
                // The window is anchored to the event's own date. With an opening at 22:00 for 4
                // h, an event at 01:00 is compared with 22:00 of its own day and rejected.
                DateTime minimaHoraIni = fichaje.Fecha.Date.AddHours(_HoraApertura.Value.Hour).AddMinutes(_HoraApertura.Value.Minute);
                if (minimaHoraIni > fichaje.Fecha) return false;
                DateTime maximaHoraIni = minimaHoraIni.AddHours(_NumHorasAbierto).AddMinutes(_NumMinutosAbierto);
                if (maximaHoraIni < fichaje.Fecha) return false;
            }
            return true;
        }

        /// <summary>
        /// Latest time at which the pending free-schedule start may be closed: the opening time
        /// plus the open length, on the start's date. It is null when the centre is always open.
        /// With 07:30 and 10 h, a start at 08:00 may be closed until 17:30.
        /// </summary>
        private DateTime? GetFechaCierre(FichajeProcesado fichaje) {
            if (_HoraApertura == null) return null;
            DateTime minimaHoraIni = fichaje.Fecha.Date.AddHours(_HoraApertura.Value.Hour).AddMinutes(_HoraApertura.Value.Minute);
            DateTime maximaHoraIni = minimaHoraIni.AddHours(_NumHorasAbierto).AddMinutes(_NumMinutosAbierto);
            return maximaHoraIni;
        }

        /// <summary>
        /// Same window test as for starts, but it accepts end or default actions.
        /// </summary>
        private Boolean EsValidoFinJornada(FichajeProcesado fichaje) { 
            if(fichaje.TipoAccion != TipoIncidencia.TipoAccion.FinPeriodo && fichaje.TipoAccion != TipoIncidencia.TipoAccion.AccionPorDefecto){
                return false;
            }
            if (_HoraApertura != null)
            {
                DateTime minimaHoraIni = fichaje.Fecha.Date.AddHours(_HoraApertura.Value.Hour).AddMinutes(_HoraApertura.Value.Minute);
                if (minimaHoraIni > fichaje.Fecha) return false;
                DateTime maximaHoraIni = minimaHoraIni.AddHours(_NumHorasAbierto).AddMinutes(_NumMinutosAbierto);
                if (maximaHoraIni < fichaje.Fecha) return false;
            }
            return true;
        }
        
        /// <summary>
        /// Combines the types of a free-schedule start and end. Equal identifiers, or a single
        /// non-null type, give that type; two different types give the error type; two nulls give
        /// the free-schedule type.
        /// </summary>
        private TipoHora GetTipoHora(TipoHora tipoInicial, TipoHora tipoFinal) {
            if (tipoInicial != null)
            {
                if (tipoFinal != null)
                {
                    if (tipoFinal.Identificador != tipoInicial.Identificador)
                    {
                        return TipoHoraError;
                    }
                    else
                    {
                        return tipoInicial;
                    }
                }
                else
                {
                    return tipoInicial;
                }
            }
            else
            {
                if (tipoFinal != null)
                {
                    return tipoFinal;
                }
                else
                {
                    return _TipoHoraHorarioLibre;
                }
            }
        }

        /// <summary>
        /// Walks the processed entries in order of reference day and time, and turns the gaps
        /// between consecutive entries into typed periods in periodosTrabajados, which is cleared
        /// first. State 0 is outside a scheduled block, where unscheduled real events may form
        /// free-schedule periods. State 1 is inside a block opened by a scheduled start, and the
        /// whole block is resolved when its scheduled end arrives. Segments wait in a buffer until
        /// an event settles their type. Each entry's Estado is updated in place, and fechaActual
        /// separates missed past events from pending future ones.
        /// </summary>
        public void ProcesarPeriodos(DateTime fechaActual, List<FichajeProcesado> fichajesProcesados, List<PeriodoTrabajado> periodosTrabajados) {
            DateTime fechaReferencia = DateTime.Now;
            DateTime? fechaCierre = null;
            // Buffer of segments whose final type is not yet known; see incluirPeriodo and the
            // ProcesarPendientes helpers.
            List<PeriodoTrabajado> periodosInvalidos = new List<PeriodoTrabajado>();
            periodosTrabajados.Clear();
            // Sorting a local copy leaves the caller's list order alone, but the entries are
            // shared, so the Estado changes below are visible to the caller.
            fichajesProcesados = fichajesProcesados.OrderBy(x => x.FechaReferencia).ThenBy(x => x.Fecha).ToList<FichajeProcesado>();
            // 0 means outside a scheduled block; 1 means after a scheduled start and waiting for
            // its scheduled end.
            Int32 estado = 0;
            Int32 contador = 0;
            Int32 idInicio = 0;
            Int32 idActual = 0;
            // Pending free-schedule start in state 0; fechaCierre holds its closing limit.
            FichajeProcesado faltaEntrada = null;
            Boolean resultado = true;
            // Hour type set by the last clocked scheduled Salida. Its reference date is kept in
            // ultimoFichajeReal, so a later block on the same reference day whose start was not
            // clocked can inherit it.
            TipoHora tipoHoraActiva = null;
            DateTime ultimoFichajeReal = DateTime.Now;
            while (resultado)
            {
                if (contador >= fichajesProcesados.Count)
                {
                    break;
                }
                // Disabled entries are skipped by the state machine.
                if(fichajesProcesados[contador].Deshabilitado)
                {
                    contador++;
                    continue;
                }
                if (estado == 0)
                {
                    if (fichajesProcesados[contador].Teorico != null)
                    {
                        // Only a scheduled InicioPeriodo opens a block; any other scheduled event
                        // in state 0 only cancels a pending free-schedule start.
                        if (fichajesProcesados[contador].TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo)
                        {
                            estado = 1;
                            idInicio = contador;
                            fechaReferencia = fichajesProcesados[contador].Teorico.Fecha.Date;
                        }
                        faltaEntrada = null;
                    }
                    else
                    {
                        // Free-schedule pairing runs only when a free-schedule type is configured;
                        // otherwise unscheduled events outside blocks produce no periods.
                        if(_TipoHoraHorarioLibre != null)
                        {
                            if (faltaEntrada == null)
                            {
                                // The first unscheduled event that is a valid start becomes the
                                // pending start; invalid ones are ignored.
                                if (EsValidoInicioJornada(fichajesProcesados[contador]))
                                {
                                    faltaEntrada = fichajesProcesados[contador];
                                    fechaCierre = GetFechaCierre(faltaEntrada);
                                }
                            }
                            else
                            {
                                Boolean procesadoCierre = false;
                                // Without an opening window any valid end closes the pending
                                // start. Example: start 08:00 and end 16:00 give one period typed
                                // by GetTipoHora, and both entries become Correcto.
                                if (fechaCierre == null)
                                {
                                    if (EsValidoFinJornada(fichajesProcesados[contador]))
                                    {
                                        PeriodoTrabajado periodoTrabajado = new PeriodoTrabajado();
                                        periodoTrabajado.FichajeInicial = faltaEntrada;
                                        periodoTrabajado.FichajeFinal = fichajesProcesados[contador];
                                        periodoTrabajado.TipoHora = GetTipoHora(periodoTrabajado.FichajeInicial.TipoHora, periodoTrabajado.FichajeFinal.TipoHora);
                                        // The period's reference day is the start's clocked date,
                                        // so a period that crosses midnight counts for the day it
                                        // began.
                                        periodoTrabajado.FechaReferencia = faltaEntrada.Real.Fecha.Date;
                                        periodosTrabajados.Add(periodoTrabajado);
                                        faltaEntrada.Estado = FichajeProcesado.TipoEstado.Correcto;
                                        fichajesProcesados[contador].Estado = FichajeProcesado.TipoEstado.Correcto;
                                        faltaEntrada = null;
                                        fechaCierre = null;
                                        procesadoCierre = true;
                                    }
                                }
                                else
                                {
                                    // With a window, the end must not be later than the closing
                                    // limit. Example: a limit of 17:30 rejects an end at 18:00,
                                    // which is then tested as a new start instead.
                                    if (fechaCierre >= fichajesProcesados[contador].Fecha)
                                    {
                                        if (EsValidoFinJornada(fichajesProcesados[contador]))
                                        {
                                            PeriodoTrabajado periodoTrabajado = new PeriodoTrabajado();
                                            periodoTrabajado.FichajeInicial = faltaEntrada;
                                            periodoTrabajado.FichajeFinal = fichajesProcesados[contador];
                                            periodoTrabajado.TipoHora = GetTipoHora(periodoTrabajado.FichajeInicial.TipoHora, periodoTrabajado.FichajeFinal.TipoHora);
                                            periodoTrabajado.FechaReferencia = faltaEntrada.Real.Fecha.Date;
                                            periodosTrabajados.Add(periodoTrabajado);
                                            faltaEntrada.Estado = FichajeProcesado.TipoEstado.Correcto;
                                            fichajesProcesados[contador].Estado = FichajeProcesado.TipoEstado.Correcto;
                                            faltaEntrada = null;
                                            fechaCierre = null;
                                            procesadoCierre = true;
                                        }
                                    }
                                }
                                // An event that did not close the period becomes the new pending
                                // start if it can start one; otherwise the pending start is
                                // cleared. So of two starts in a row, only the later one is kept.
                                if (!procesadoCierre)
                                {
                                    if (EsValidoInicioJornada(fichajesProcesados[contador]))
                                    {
                                        faltaEntrada = fichajesProcesados[contador];
                                        fechaCierre = GetFechaCierre(faltaEntrada);
                                    }
                                    else
                                    {
                                        faltaEntrada = null;
                                        fechaCierre = null;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (estado == 1)
                {
                    if (fichajesProcesados[contador].Teorico != null)
                    {
                        // The block is resolved only when its scheduled end appears, by walking
                        // from the entry after the start up to this end. Unscheduled and other
                        // scheduled events in between are handled inside that walk.
                        if (fichajesProcesados[contador].TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo)
                        {
                            faltaEntrada = null;
                            estado = 0;
                            idActual = contador;
                            // correcto tracks whether the worker counts as inside at the current
                            // point of the walk. It starts from whether the scheduled start was
                            // clocked.
                            Boolean correcto = fichajesProcesados[idInicio].Real != null;
                            // tipoHoraCalendario is the type for the next worked segment, and
                            // tipoHoraSiguiente the type to return to after a break or change.
                            // Both start from the start's type, or the normal type when it has
                            // none.
                            TipoHora tipoHoraCalendario = fichajesProcesados[idInicio].TipoHora;
                            if (tipoHoraCalendario == null) tipoHoraCalendario = TipoHoraNormal;
                            TipoHora tipoHoraSiguiente = tipoHoraCalendario;
                            // When the start was not clocked, the opening gap takes its type from
                            // the last clocked Salida of the same reference day. If there is none,
                            // it takes the type of the first clocked Entrada after this block on
                            // that reference day; failing that, it gets the error type.
                            if (!correcto)
                            {
                                if (tipoHoraActiva != null)
                                {
                                    if (fichajesProcesados[contador].FechaReferencia != ultimoFichajeReal)
                                    {
                                        tipoHoraActiva = null;
                                    }
                                }
                                if (tipoHoraActiva != null)
                                {
                                    tipoHoraCalendario = tipoHoraActiva;
                                }
                                else
                                {
                                    tipoHoraCalendario = TipoHoraError;
                                    for (Int32 index = idActual + 1; index < fichajesProcesados.Count; index++)
                                    {
                                        if (fichajesProcesados[index].FechaReferencia != fichajesProcesados[contador].FechaReferencia)
                                        {
                                            break;
                                        }
                                        if(fichajesProcesados[index].Real != null)
                                        {
                                            if (fichajesProcesados[index].TipoAccion == TipoIncidencia.TipoAccion.Entrada)
                                            {
                                                if (fichajesProcesados[index].TipoHora != null)
                                                {
                                                    tipoHoraCalendario = fichajesProcesados[index].TipoHora;
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                fichajesProcesados[idInicio].Estado = FichajeProcesado.TipoEstado.Correcto;
                            }
                            // Each step builds the segment from the previous entry to this one.
                            // The branch depends on correcto and on the entry's action, and it
                            // sets the entry's Estado and how the buffer is flushed.
                            for (Int32 index = idInicio + 1; index <= idActual; index++)
                            {
                                // Inside: the segment up to this entry was worked time.
                                if (correcto)
                                {
                                    switch (fichajesProcesados[index].TipoAccion)
                                    {
                                        // A second start inside a worked stretch is incoherent.
                                        // Its segment is buffered and the whole buffer, this
                                        // segment included, is flushed as error.
                                        case TipoIncidencia.TipoAccion.InicioPeriodo:
                                            PeriodoTrabajado periodoInInvalido = new PeriodoTrabajado();
                                            periodoInInvalido.FichajeInicial = fichajesProcesados[index - 1];
                                            periodoInInvalido.FichajeFinal = fichajesProcesados[index];
                                            periodoInInvalido.FechaReferencia = fechaReferencia;
                                            periodoInInvalido.TipoHora = _TipoHoraError;
                                            incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoInInvalido, true);
                                            ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                            correcto = true;
                                            tipoHoraActiva = null;
                                            tipoHoraCalendario = tipoHoraSiguiente;
                                            fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Incoherente;
                                            break;
                                        // An Entrada while already inside is incoherent. The
                                        // buffer is flushed as error before this segment is added,
                                        // so this segment stays pending and the next settling
                                        // event decides its final type.
                                        case TipoIncidencia.TipoAccion.Entrada:
                                            if (fichajesProcesados[index].Real != null)
                                            {
                                                PeriodoTrabajado periodoInInvalido2 = new PeriodoTrabajado();
                                                periodoInInvalido2.FichajeInicial = fichajesProcesados[index - 1];
                                                periodoInInvalido2.FichajeFinal = fichajesProcesados[index];
                                                periodoInInvalido2.FechaReferencia = fechaReferencia;
                                                periodoInInvalido2.TipoHora = _TipoHoraError;
                                                ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                                incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoInInvalido2, true);
                                                correcto = true;
                                                tipoHoraActiva = null;
                                                tipoHoraCalendario = tipoHoraSiguiente;
                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Incoherente;
                                            }
                                            else
                                            {
                                                // Handled like a clocked Entrada, except that the
                                                // next worked segment defaults to the error type
                                                // because the entry was never clocked.
                                                PeriodoTrabajado periodoInInvalido2 = new PeriodoTrabajado();
                                                periodoInInvalido2.FichajeInicial = fichajesProcesados[index - 1];
                                                periodoInInvalido2.FichajeFinal = fichajesProcesados[index];
                                                periodoInInvalido2.FechaReferencia = fechaReferencia;
                                                periodoInInvalido2.TipoHora = _TipoHoraError;
                                                ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                                incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoInInvalido2, true);
                                                correcto = true;
                                                tipoHoraActiva = null;
                                                tipoHoraCalendario = TipoHoraError;
                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Incoherente;
                                            }
                                            break;
                                        // An unscheduled end settles the buffer, keeping each
                                        // segment's own type, and switches to outside.
                                        case TipoIncidencia.TipoAccion.FinPeriodo:
                                            if (fichajesProcesados[index].Teorico == null)
                                            {
                                                PeriodoTrabajado periodoInInvalido2 = new PeriodoTrabajado();
                                                periodoInInvalido2.FichajeInicial = fichajesProcesados[index - 1];
                                                periodoInInvalido2.FichajeFinal = fichajesProcesados[index];
                                                periodoInInvalido2.FechaReferencia = fechaReferencia;
                                                periodoInInvalido2.TipoHora = tipoHoraSiguiente;
                                                incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoInInvalido2, true);
                                                ProcesarPendientesIn(periodosTrabajados, periodosInvalidos);
                                                correcto = false;
                                                tipoHoraCalendario = fichajesProcesados[index].TipoHora;
                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                            }
                                            else
                                            {
                                                // A scheduled end that was not clocked makes the
                                                // whole worked stretch an error and marks the end
                                                // NoRealizado.
                                                if (fichajesProcesados[index].Real == null)
                                                {
                                                    PeriodoTrabajado periodoInInvalido4 = new PeriodoTrabajado();
                                                    periodoInInvalido4.FichajeInicial = fichajesProcesados[index - 1];
                                                    periodoInInvalido4.FichajeFinal = fichajesProcesados[index];
                                                    periodoInInvalido4.FechaReferencia = fechaReferencia;
                                                    periodoInInvalido4.TipoHora = TipoHoraError;
                                                    incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoInInvalido4, true);
                                                    ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                                    correcto = false;
                                                    tipoHoraCalendario = fichajesProcesados[index].TipoHora;
                                                    fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.NoRealizado;
                                                }
                                                else
                                                {
                                                    // A clocked scheduled end settles the buffer keeping
                                                    // each segment's own type, unless the current type
                                                    // is already the error type; then everything is
                                                    // flushed as error.
                                                    if (tipoHoraCalendario.Identificador == _TipoHoraError.Identificador)
                                                    {
                                                        PeriodoTrabajado periodoInInvalido3 = new PeriodoTrabajado();
                                                        periodoInInvalido3.FichajeInicial = fichajesProcesados[index - 1];
                                                        periodoInInvalido3.FichajeFinal = fichajesProcesados[index];
                                                        periodoInInvalido3.FechaReferencia = fechaReferencia;
                                                        periodoInInvalido3.TipoHora = tipoHoraCalendario;
                                                        incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoInInvalido3, true);
                                                        ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                                        correcto = false;
                                                        tipoHoraCalendario = fichajesProcesados[index].TipoHora;
                                                        fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                                    }
                                                    else
                                                    {
                                                        PeriodoTrabajado periodoInInvalido4 = new PeriodoTrabajado();
                                                        periodoInInvalido4.FichajeInicial = fichajesProcesados[index - 1];
                                                        periodoInInvalido4.FichajeFinal = fichajesProcesados[index];
                                                        periodoInInvalido4.FechaReferencia = fechaReferencia;
                                                        periodoInInvalido4.TipoHora = tipoHoraSiguiente;
                                                        incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoInInvalido4, true);
                                                        ProcesarPendientesIn(periodosTrabajados, periodosInvalidos);
                                                        correcto = false;
                                                        tipoHoraCalendario = fichajesProcesados[index].TipoHora;
                                                        fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                                    }
                                                }
                                            }
                                            break;
                                        // A scheduled type change inside worked time buffers the
                                        // segment with the previous type, then switches both
                                        // current and return types to the new one, or to the
                                        // normal type when none is given. Example: 09:00–11:00
                                        // normal, change at 11:00 to overtime, then 11:00–13:00
                                        // overtime.
                                        case TipoIncidencia.TipoAccion.CambioTipoHora:
                                            PeriodoTrabajado periodoIn = new PeriodoTrabajado();
                                            periodoIn.FichajeInicial = fichajesProcesados[index - 1];
                                            periodoIn.FichajeFinal = fichajesProcesados[index];
                                            periodoIn.FechaReferencia = fechaReferencia;
                                            periodoIn.TipoHora = tipoHoraSiguiente;
                                            incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoIn, true);
                                            tipoHoraCalendario = fichajesProcesados[index].TipoHora;
                                            if (tipoHoraCalendario == null) tipoHoraCalendario = TipoHoraNormal;
                                            tipoHoraSiguiente = tipoHoraCalendario;
                                            fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                            break;
                                        // A clocked Salida closes the worked stretch with the
                                        // current type and settles the buffer with own types. The
                                        // Salida's own type then applies to the break that follows
                                        // and is remembered for the day.
                                        case TipoIncidencia.TipoAccion.Salida:
                                            if (fichajesProcesados[index].Real != null)
                                            {
                                                PeriodoTrabajado periodoSalida = new PeriodoTrabajado();
                                                periodoSalida.FichajeInicial = fichajesProcesados[index - 1];
                                                periodoSalida.FichajeFinal = fichajesProcesados[index];
                                                periodoSalida.FechaReferencia = fechaReferencia;
                                                periodoSalida.TipoHora = tipoHoraCalendario;
                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                                incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoSalida, true);
                                                ProcesarPendientesIn(periodosTrabajados, periodosInvalidos);
                                                correcto = false;
                                                tipoHoraCalendario = fichajesProcesados[index].TipoHora;
                                                tipoHoraActiva = tipoHoraCalendario;
                                                ultimoFichajeReal = fichajesProcesados[index].FechaReferencia;
                                            }
                                            else
                                            {
                                                // An unclocked Salida keeps the worker inside. The
                                                // stretch is flushed as error, the Salida is
                                                // NoRealizado, and the following segment is typed as
                                                // error too.
                                                PeriodoTrabajado periodoSalida = new PeriodoTrabajado();
                                                periodoSalida.FichajeInicial = fichajesProcesados[index - 1];
                                                periodoSalida.FichajeFinal = fichajesProcesados[index];
                                                periodoSalida.FechaReferencia = fechaReferencia;
                                                tipoHoraCalendario = periodoSalida.TipoHora = TipoHoraError;
                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.NoRealizado;
                                                incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoSalida, true);
                                                ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                            }
                                            break;
                                        // A default action inside worked time ends the stretch
                                        // like an unscheduled end: the segment gets the return
                                        // type, the buffer is flushed with own types, and the walk
                                        // switches to outside.
                                        case TipoIncidencia.TipoAccion.AccionPorDefecto:
                                            PeriodoTrabajado periodoInDef = new PeriodoTrabajado();
                                            periodoInDef.FichajeInicial = fichajesProcesados[index - 1];
                                            periodoInDef.FichajeFinal = fichajesProcesados[index];
                                            periodoInDef.FechaReferencia = fechaReferencia;
                                            periodoInDef.TipoHora = tipoHoraSiguiente;
                                            incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoInDef, true);
                                            ProcesarPendientesIn(periodosTrabajados, periodosInvalidos);
                                            correcto = false;
                                            tipoHoraCalendario = fichajesProcesados[index].TipoHora;
                                            fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                            break;
                                    }
                                }
                                else
                                {
                                    // Outside: the segment up to this entry was a break or a
                                    // missed stretch, and an event that brings the worker back in
                                    // decides how the buffer is typed.
                                    switch (fichajesProcesados[index].TipoAccion)
                                    {
                                        // A start while outside is Correcto when its type is
                                        // absent or matches the current type, and the whole buffer
                                        // then takes the current type. A mismatch, or a missing
                                        // current type, makes it Incoherente and flushes the
                                        // buffer as error.
                                        case TipoIncidencia.TipoAccion.InicioPeriodo:
                                            PeriodoTrabajado periodoVInValido = new PeriodoTrabajado();
                                            periodoVInValido.FichajeInicial = fichajesProcesados[index - 1];
                                            periodoVInValido.FichajeFinal = fichajesProcesados[index];
                                            periodoVInValido.FechaReferencia = fechaReferencia;
                                            if (tipoHoraCalendario == null)
                                            {
                                                periodoVInValido.TipoHora = TipoHoraError;
                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Incoherente;
                                            }
                                            else
                                            {
                                                if (fichajesProcesados[index].TipoHora == null)
                                                {
                                                    periodoVInValido.TipoHora = tipoHoraCalendario;
                                                    fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                                }
                                                else
                                                {
                                                    if (tipoHoraCalendario.Identificador != fichajesProcesados[index].TipoHora.Identificador)
                                                    {
                                                        periodoVInValido.TipoHora = TipoHoraError;
                                                        fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Incoherente;
                                                    }
                                                    else
                                                    {
                                                        periodoVInValido.TipoHora = tipoHoraCalendario;
                                                        fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                                    }
                                                }
                                            }
                                            incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInValido, true);
                                            if (fichajesProcesados[index].Estado == FichajeProcesado.TipoEstado.Correcto)
                                            {
                                                ProcesarPendientesOut(periodosTrabajados, periodosInvalidos, tipoHoraCalendario);
                                            }
                                            else
                                            {
                                                ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                            }
                                            correcto = true;
                                            tipoHoraActiva = null;
                                            tipoHoraCalendario = tipoHoraSiguiente;                                                
                                            break;
                                        // An unscheduled end, or a clocked scheduled end, while
                                        // outside is incoherent and flushes as error. The current
                                        // type is cleared, so the next returning event supplies
                                        // its own type.
                                        case TipoIncidencia.TipoAccion.FinPeriodo:
                                            if (fichajesProcesados[index].Teorico == null)
                                            {
                                                PeriodoTrabajado periodoVInvalido = new PeriodoTrabajado();
                                                periodoVInvalido.FichajeInicial = fichajesProcesados[index - 1];
                                                periodoVInvalido.FichajeFinal = fichajesProcesados[index];
                                                periodoVInvalido.FechaReferencia = fechaReferencia;
                                                periodoVInvalido.TipoHora = TipoHoraError;
                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Incoherente;
                                                incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                                correcto = false;
                                                tipoHoraCalendario = null;
                                            }
                                            else
                                            {
                                                if (fichajesProcesados[index].Real != null)
                                                {
                                                    PeriodoTrabajado periodoVInvalido = new PeriodoTrabajado();
                                                    periodoVInvalido.FichajeInicial = fichajesProcesados[index - 1];
                                                    periodoVInvalido.FichajeFinal = fichajesProcesados[index];
                                                    periodoVInvalido.FechaReferencia = fechaReferencia;
                                                    periodoVInvalido.TipoHora = TipoHoraError;
                                                    fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Incoherente;
                                                    incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                    ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                                    correcto = false;
                                                    tipoHoraCalendario = null;
                                                }
                                                else
                                                {
                                                    PeriodoTrabajado periodoVInvalido = new PeriodoTrabajado();
                                                    periodoVInvalido.FichajeInicial = fichajesProcesados[index - 1];
                                                    periodoVInvalido.FichajeFinal = fichajesProcesados[index];
                                                    periodoVInvalido.FechaReferencia = fechaReferencia;
                                                    // An unclocked scheduled end is NoRealizado if it is
                                                    // before fechaActual, and Pendiente otherwise. The
                                                    // flush that follows retypes every buffered segment,
                                                    // this one included, to the current type, or to the
                                                    // error type when there is none.
                                                    if (fichajesProcesados[index].Fecha < fechaActual)
                                                    {
                                                        periodoVInvalido.TipoHora = tipoHoraCalendario != null ? tipoHoraCalendario : TipoHoraError;
                                                        fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.NoRealizado;
                                                    }
                                                    else
                                                    {
                                                        periodoVInvalido.TipoHora = tipoHoraSiguiente;
                                                        fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Pendiente;
                                                    }
                                                    incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                    ProcesarPendientesOut(periodosTrabajados, periodosInvalidos, tipoHoraCalendario);
                                                    correcto = false;
                                                    tipoHoraCalendario = fichajesProcesados[index].TipoHora;
                                                }
                                            }
                                            break;
                                        // A clocked Entrada ends the break. With no current type,
                                        // the Entrada's own type is used, or error if it has none.
                                        // With a current type, a missing or equal Entrada type
                                        // keeps it, and a different one is accepted only when the
                                        // current type is the error type. Example: after a missed
                                        // start (current type error), an Entrada typed normal
                                        // retypes the buffer to normal.
                                        case TipoIncidencia.TipoAccion.Entrada:
                                            if (fichajesProcesados[index].Real != null)
                                            {
                                                PeriodoTrabajado periodoVInvalido = new PeriodoTrabajado();
                                                periodoVInvalido.FichajeInicial = fichajesProcesados[index - 1];
                                                periodoVInvalido.FichajeFinal = fichajesProcesados[index];
                                                periodoVInvalido.FechaReferencia = fechaReferencia;
                                                if (tipoHoraCalendario == null)
                                                {
                                                    if (fichajesProcesados[index].TipoHora == null)
                                                    {
                                                        periodoVInvalido.TipoHora = TipoHoraError;
                                                        fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Incoherente;
                                                        incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                        ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                                    }
                                                    else
                                                    {
                                                        periodoVInvalido.TipoHora = tipoHoraCalendario = fichajesProcesados[index].TipoHora;
                                                        fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                                        incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                        ProcesarPendientesOut(periodosTrabajados, periodosInvalidos, tipoHoraCalendario);
                                                    }
                                                }
                                                else
                                                {
                                                    if (fichajesProcesados[index].TipoHora == null)
                                                    {
                                                        periodoVInvalido.TipoHora = tipoHoraCalendario;
                                                        fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                                        incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                        ProcesarPendientesOut(periodosTrabajados, periodosInvalidos, tipoHoraCalendario);
                                                    }
                                                    else
                                                    {
                                                        if (tipoHoraCalendario.Identificador == fichajesProcesados[index].TipoHora.Identificador)
                                                        {
                                                            periodoVInvalido.TipoHora = tipoHoraCalendario;
                                                            fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                                            incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                            ProcesarPendientesOut(periodosTrabajados, periodosInvalidos, tipoHoraCalendario);
                                                        }
                                                        else
                                                        {
                                                            if (tipoHoraCalendario.Identificador == TipoHoraError.Identificador)
                                                            {
                                                                periodoVInvalido.TipoHora = fichajesProcesados[index].TipoHora;
                                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                                                incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                                ProcesarPendientesOut(periodosTrabajados, periodosInvalidos, periodoVInvalido.TipoHora);
                                                            }
                                                            else
                                                            {
                                                                periodoVInvalido.TipoHora = TipoHoraError;
                                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Incoherente;
                                                                incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                                ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                                            }
                                                        }
                                                    }                                                        
                                                }
                                                // Back inside; the next worked segment returns to
                                                // the block's regular type.
                                                tipoHoraActiva = null;
                                                correcto = true;
                                                tipoHoraActiva = null;
                                                tipoHoraCalendario = tipoHoraSiguiente;
                                            }
                                            else
                                            {
                                                // An unclocked Entrada leaves the worker outside
                                                // with its segment still pending; it is NoRealizado
                                                // if past and Pendiente if still ahead.
                                                PeriodoTrabajado periodoVInvalido = new PeriodoTrabajado();
                                                periodoVInvalido.FichajeInicial = fichajesProcesados[index - 1];
                                                periodoVInvalido.FichajeFinal = fichajesProcesados[index];
                                                periodoVInvalido.FechaReferencia = fechaReferencia;
                                                if (fichajesProcesados[index].Fecha < fechaActual)
                                                {
                                                    periodoVInvalido.TipoHora = tipoHoraCalendario == null ? _TipoHoraError : tipoHoraCalendario;
                                                    fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.NoRealizado;
                                                }
                                                else
                                                {
                                                    periodoVInvalido.TipoHora = tipoHoraSiguiente;
                                                    fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Pendiente;                                                            
                                                }
                                                incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                correcto = false;
                                            }
                                            break;
                                        // A type change while outside is only a missed or pending
                                        // event. Its segment is buffered and only the return type
                                        // changes, so the new type applies after the next return.
                                        case TipoIncidencia.TipoAccion.CambioTipoHora:
                                            PeriodoTrabajado periodoVIn = new PeriodoTrabajado();
                                            periodoVIn.FichajeInicial = fichajesProcesados[index - 1];
                                            periodoVIn.FichajeFinal = fichajesProcesados[index];
                                            periodoVIn.FechaReferencia = fechaReferencia;
                                            if (fichajesProcesados[index].Fecha < fechaActual)
                                            {
                                                periodoVIn.TipoHora = tipoHoraCalendario != null ? tipoHoraCalendario : tipoHoraSiguiente;
                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.NoRealizado;
                                            }
                                            else
                                            {
                                                periodoVIn.TipoHora = tipoHoraSiguiente;
                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Pendiente;
                                            }
                                            incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVIn, true);
                                            tipoHoraSiguiente = fichajesProcesados[index].TipoHora;
                                            if (tipoHoraSiguiente == null) tipoHoraSiguiente = TipoHoraNormal;
                                            break;
                                        // A clocked Salida while already outside is incoherent and
                                        // flushes as error; its type becomes the current type for
                                        // the segment that follows.
                                        case TipoIncidencia.TipoAccion.Salida:
                                            if (fichajesProcesados[index].Real != null)
                                            {
                                                PeriodoTrabajado periodoVInvalido = new PeriodoTrabajado();
                                                periodoVInvalido.FichajeInicial = fichajesProcesados[index - 1];
                                                periodoVInvalido.FichajeFinal = fichajesProcesados[index];
                                                periodoVInvalido.FechaReferencia = fechaReferencia;
                                                periodoVInvalido.TipoHora = _TipoHoraError;
                                                fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Incoherente;
                                                incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                                tipoHoraCalendario = fichajesProcesados[index].TipoHora;
                                            }
                                            else
                                            {
                                                PeriodoTrabajado periodoVInvalido = new PeriodoTrabajado();
                                                periodoVInvalido.FichajeInicial = fichajesProcesados[index - 1];
                                                periodoVInvalido.FichajeFinal = fichajesProcesados[index];
                                                periodoVInvalido.FechaReferencia = fechaReferencia;
                                                // An unclocked Salida while outside stays pending
                                                // when it is past. When it is still ahead it is
                                                // Pendiente, and the buffer, this segment included,
                                                // is flushed as error.
                                                if (fichajesProcesados[index].Fecha < fechaActual)
                                                {
                                                    periodoVInvalido.TipoHora = tipoHoraCalendario == null ? _TipoHoraError : tipoHoraCalendario;
                                                    fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.NoRealizado;
                                                    incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                }
                                                else
                                                {
                                                    periodoVInvalido.TipoHora = tipoHoraSiguiente;
                                                    fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Pendiente;
                                                    incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                    ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                                }
                                            }
                                            break;
                                        // A clocked default action brings the worker back in with
                                        // the current type, or as incoherent when no current type
                                        // is set. An unclocked one adds no segment.
                                        case TipoIncidencia.TipoAccion.AccionPorDefecto:
                                            if (fichajesProcesados[index].Real != null)
                                            {
                                                PeriodoTrabajado periodoVInvalido = new PeriodoTrabajado();
                                                periodoVInvalido.FichajeInicial = fichajesProcesados[index - 1];
                                                periodoVInvalido.FichajeFinal = fichajesProcesados[index];
                                                periodoVInvalido.FechaReferencia = fechaReferencia;
                                                periodoVInvalido.TipoHora = tipoHoraCalendario;
                                                if (periodoVInvalido.TipoHora == null)
                                                {
                                                    fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Incoherente;
                                                    periodoVInvalido.TipoHora = TipoHoraError;
                                                }
                                                else
                                                {
                                                    fichajesProcesados[index].Estado = FichajeProcesado.TipoEstado.Correcto;
                                                }
                                                incluirPeriodo(periodosTrabajados, periodosInvalidos, periodoVInvalido, true);
                                                if (fichajesProcesados[index].Estado == FichajeProcesado.TipoEstado.Correcto)
                                                {
                                                    ProcesarPendientesOut(periodosTrabajados, periodosInvalidos, tipoHoraCalendario);
                                                }
                                                else
                                                {
                                                    ProcesarPendientesError(periodosTrabajados, periodosInvalidos);
                                                }
                                                correcto = true;
                                                tipoHoraActiva = null;
                                                tipoHoraCalendario = tipoHoraSiguiente;
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                contador++;
            }
            // Some branches mark NoRealizado without checking the date, so this final pass turns
            // any NoRealizado entry at or after fechaActual into Pendiente.
            foreach (FichajeProcesado fichaje in fichajesProcesados) {
                if (fichaje.Estado != FichajeProcesado.TipoEstado.NoRealizado) continue;
                if(fichaje.Fecha >= fechaActual) fichaje.Estado = FichajeProcesado.TipoEstado.Pendiente;
            }
        }

        /// <summary>
        /// Appends the given entries to _FichajesProcesados as they are, without checking for
        /// duplicates.
        /// </summary>
        private void incluir(List<FichajeProcesado> fichajesProcesadosOrigen) {
            foreach (FichajeProcesado fichaje in fichajesProcesadosOrigen) {
                _FichajesProcesados.Add(fichaje);
            }
        }

        private void incluir(List<PeriodoTrabajado> periodosTrabajadosOrigen) {
            foreach (PeriodoTrabajado periodo in periodosTrabajadosOrigen)
            {
                _PeriodosTrabajados.Add(periodo);
            }
        }

        /// <summary>
        /// Totals over all hour types; the incidence count from the typed overload is computed and
        /// then discarded.
        /// </summary>
        public void GetInfoEntreFechas(DateTime? fechaInicio, DateTime? fechaFin, out Int32 numMinutosReales, out Int32 numMinutosRealesFactor, out Int32 numMinutosTeoricos, out Int32 numMinutosTeoricosFactor)
        {
            Int32 numIncidencias = 0;
            GetInfoEntreFechasByTipoHora(fechaInicio, fechaFin, 0, out numMinutosReales, out numMinutosRealesFactor, out numMinutosTeoricos, out numMinutosTeoricosFactor, out numIncidencias);
        }

        /// <summary>
        /// Sums minutes over the reference days from fechaInicio to fechaFin; either bound may be
        /// null for an open end. It can be limited to one hour type, where 0 means all types. Real
        /// minutes come from worked periods that have already ended by now, plus special days with
        /// valid real hours. Theoretical minutes come from theoretical periods plus special days.
        /// The factor variants weight each period by its type's Factor, and numIncidencias counts
        /// distinct reference days with worked periods plus, for a specific type, each matching
        /// special day.
        /// </summary>
        public void GetInfoEntreFechasByTipoHora(DateTime? fechaInicio, DateTime? fechaFin, Int32 idTipoHora, out Int32 numMinutosReales, out Int32 numMinutosRealesFactor, out Int32 numMinutosTeoricos, out Int32 numMinutosTeoricosFactor, out Int32 numIncidencias)
        {
            numMinutosReales = 0;
            numMinutosRealesFactor = 0;
            numMinutosTeoricos = 0;
            numMinutosTeoricosFactor = 0;
            numIncidencias = 0;
            List<DiaEspecial> diasEspecialesFinales = null;
            // Special days are filtered on Fecha with both bounds inclusive and compared as full
            // date-times, while periods are filtered below by whole reference days.
            if (fechaInicio == null && fechaFin == null)
            {
                diasEspecialesFinales = _DiasEspeciales;
            }
            else if (fechaInicio == null && fechaFin != null)
            {
                diasEspecialesFinales = _DiasEspeciales.Where(x => x.Fecha <= fechaFin).ToList<DiaEspecial>();
            }
            else if (fechaInicio != null && fechaFin == null)
            {
                diasEspecialesFinales = _DiasEspeciales.Where(x => x.Fecha >= fechaInicio).ToList<DiaEspecial>();
            }
            else
            {
                diasEspecialesFinales = _DiasEspeciales.Where(x => x.Fecha >= fechaInicio && x.Fecha <= fechaFin).ToList<DiaEspecial>();
            }
            List<PeriodoTrabajado> periodosTrabajadosTodos = null;
            List<PeriodoTrabajado> periodosTeoricosTodos = null;
            DateTime fechaUltimoFichajeValido = DateTime.Now;
            // The end bound is exclusive at the midnight after fechaFin, so a fechaFin at any hour
            // includes every period referenced to that day.
            if (fechaInicio == null)
            {
                if (fechaFin == null)
                {
                    periodosTrabajadosTodos = _PeriodosTrabajados.ToList<PeriodoTrabajado>();
                    periodosTeoricosTodos = _PeriodosTeoricos.ToList<PeriodoTrabajado>();
                }
                else
                {
                    periodosTrabajadosTodos = _PeriodosTrabajados.Where(x => x.FechaReferencia < fechaFin.Value.Date.AddDays(1)).ToList<PeriodoTrabajado>();
                    periodosTeoricosTodos = _PeriodosTeoricos.Where(x => x.FechaReferencia < fechaFin.Value.Date.AddDays(1)).ToList<PeriodoTrabajado>();
                }
            }
            else
            {
                if (fechaFin == null)
                {
                    periodosTrabajadosTodos = _PeriodosTrabajados.Where(x => x.FechaReferencia >= fechaInicio.Value.Date).ToList<PeriodoTrabajado>();
                    periodosTeoricosTodos = _PeriodosTeoricos.Where(x => x.FechaReferencia >= fechaInicio.Value.Date).ToList<PeriodoTrabajado>();
                }
                else
                {
                    periodosTrabajadosTodos = _PeriodosTrabajados.Where(x => x.FechaReferencia < fechaFin.Value.Date.AddDays(1) && x.FechaReferencia >= fechaInicio.Value.Date).ToList<PeriodoTrabajado>();
                    periodosTeoricosTodos = _PeriodosTeoricos.Where(x => x.FechaReferencia < fechaFin.Value.Date.AddDays(1) && x.FechaReferencia >= fechaInicio.Value.Date).ToList<PeriodoTrabajado>();
                }
            }
            DateTime? fechaReferencia = null;
            // With no type filter every special day adds its theoretical minutes, and its real
            // minutes only when HoraRealesValidas is set.
            if (idTipoHora == 0) 
            {
                foreach (DiaEspecial diaEspecial in diasEspecialesFinales) {
                    numMinutosTeoricos += diaEspecial.MinutosTeoricos;
                    numMinutosTeoricosFactor += diaEspecial.MinutosTeoricosFactor;
                    if (diaEspecial.HoraRealesValidas)
                    {
                        numMinutosReales += diaEspecial.MinutosReales;
                        numMinutosRealesFactor += diaEspecial.MinutosRealesFactor;
                    }
                }
            }
            else {                
                foreach (DiaEspecial diaEspecial in diasEspecialesFinales)
                {
                    // A special day without a type counts as the normal type, and is skipped
                    // entirely when no normal type is configured.
                    if (diaEspecial.TipoHora == null)
                    {
                        if (TipoHoraNormal != null)
                        {
                            if (idTipoHora == TipoHoraNormal.Identificador)
                            {
                                numMinutosTeoricos += diaEspecial.MinutosTeoricos;
                                numMinutosTeoricosFactor += diaEspecial.MinutosTeoricosFactor;
                                if (diaEspecial.HoraRealesValidas)
                                {
                                    numMinutosRealesFactor += diaEspecial.MinutosRealesFactor;
                                    numMinutosReales += diaEspecial.MinutosReales;
                                }
                                numIncidencias += 1;
                            }
                        }
                    }
                    else if (diaEspecial.TipoHora.Identificador == idTipoHora)
                    {
                        numMinutosTeoricos += diaEspecial.MinutosTeoricos;
                        numMinutosTeoricosFactor += diaEspecial.MinutosTeoricosFactor;
                        if (diaEspecial.HoraRealesValidas)
                        {
                            numMinutosRealesFactor += diaEspecial.MinutosRealesFactor;
                            numMinutosReales += diaEspecial.MinutosReales;
                        }
                        numIncidencias += 1;                        
                    }
                }
            }
            // Filtering by type reads TipoHora.Identificador, so every period needs a type when a
            // specific type is requested.
            if(idTipoHora != 0)
            {
                periodosTrabajadosTodos = periodosTrabajadosTodos.Where(x => x.TipoHora.Identificador == idTipoHora).ToList<PeriodoTrabajado>();
                periodosTeoricosTodos = periodosTeoricosTodos.Where(x => x.TipoHora.Identificador == idTipoHora).ToList<PeriodoTrabajado>();
            }
            // Worked periods that end after the current moment are left out of the real minutes;
            // theoretical periods are not cut this way.
            periodosTrabajadosTodos = periodosTrabajadosTodos.Where(x => x.Final <= fechaUltimoFichajeValido).ToList<PeriodoTrabajado>();
            foreach (PeriodoTrabajado periodo in periodosTrabajadosTodos)
            {
                // Minutes are truncated per period. Example: a 90-minute period with factor 1.5
                // adds 90 real and 135 weighted minutes, and a 25-minute period at 1.25 adds 31
                // weighted.
                numMinutosReales += (Int32)(periodo.Final - periodo.Inicial).TotalMinutes;
                Single factor = 1.0f;
                if (periodo.TipoHora != null) factor = periodo.TipoHora.Factor;
                numMinutosRealesFactor += (Int32)(factor * (periodo.Final - periodo.Inicial).TotalMinutes);
            }
            fechaReferencia = null;
            // Sorted by reference day, each change of day adds one incidence, so three periods on
            // one day and one on the next count 2.
            foreach (PeriodoTrabajado periodo in periodosTrabajadosTodos.OrderBy(x => x.FechaReferencia))
            {
                if (fechaReferencia != null)
                {
                    if (fechaReferencia == periodo.FechaReferencia) continue;
                }
                fechaReferencia = periodo.FechaReferencia;
                numIncidencias += 1;
            }
            foreach (PeriodoTrabajado periodo in periodosTeoricosTodos)
            {
                numMinutosTeoricos += (Int32)(periodo.Final - periodo.Inicial).TotalMinutes;
                Single factor = 1.0f;
                if (periodo.TipoHora != null) factor = periodo.TipoHora.Factor;
                numMinutosTeoricosFactor += (Int32)(factor * (periodo.Final - periodo.Inicial).TotalMinutes);
            }
        }

        /// <summary>
        /// Late-start minutes for one day, with -1 meaning there is nothing to report. Each
        /// scheduled start clocked at or after its time adds the delay, and periods of the delay
        /// type on that day add their real minutes. Example: due 09:00, clocked 09:12 gives 12;
        /// with 20 minutes of delay-type periods the result is 32. A start clocked exactly on time
        /// gives 0 instead of -1.
        /// </summary>
        public void GetRetrasoByFecha(DateTime fecha, Int32 indice, out Int32 numMinutos) {
            numMinutos = -1;
            List<FichajeProcesado> retrasos = _FichajesProcesados.Where(x => x.TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo && x.Fecha.Date == fecha.Date).ToList<FichajeProcesado>();
            foreach (FichajeProcesado retraso in retrasos) {
                if (retraso.Teorico == null || retraso.Real == null) {	
                }
                else {
                    // Early arrivals are skipped; they do not offset delays elsewhere on the day.
                    if (retraso.Teorico.Fecha > retraso.Real.Fecha)
                    {
                        continue;
                    }
                    if (numMinutos == -1) numMinutos = 0;
                    numMinutos += (Int32)(retraso.Real.Fecha - retraso.Teorico.Fecha).TotalMinutes;
                }
            }
            if (_TipoHoraRetraso != null)
            {
                Int32 numMinutosTemp;
                Int32 numMinutosRealesFactor;
                Int32 numMinutosTeorico;
                Int32 numMinutosTeoricoFactor;
                Int32 numIncidencias;
                GetInfoEntreFechasByTipoHora(fecha, fecha, _TipoHoraRetraso.Identificador, out numMinutosTemp, out numMinutosRealesFactor, out numMinutosTeorico, out numMinutosTeoricoFactor, out numIncidencias);
                // Zero minutes from typed periods keep a -1 result, since adding 0 leaves -1
                // unchanged.
                if (numMinutosTemp != 0)
                {
                    if (numMinutos == -1) numMinutos = 0;
                }
                numMinutos += numMinutosTemp;
            }
        }

        /// <summary>
        /// Same calculation as GetRetrasoByFecha, over the dates from fechaInicio to fechaFin
        /// inclusive.
        /// </summary>
        public void GetRetrasoEntreFechas(DateTime fechaInicio, DateTime fechaFin, out Int32 numMinutos) {
            numMinutos = -1;
            List<FichajeProcesado> retrasos = _FichajesProcesados.Where(x =>  x.TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo && x.Fecha.Date >= fechaInicio.Date && x.Fecha.Date <= fechaFin.Date).ToList<FichajeProcesado>();
            foreach (FichajeProcesado retraso in retrasos) {
                if (retraso.Teorico == null || retraso.Real == null) {
                }
                else {
                    if (retraso.Teorico.Fecha > retraso.Real.Fecha) {
                        continue;
                    }
                    if (numMinutos == -1) numMinutos = 0;
                    numMinutos += (Int32)(retraso.Real.Fecha - retraso.Teorico.Fecha).TotalMinutes;
                }
            }
            if (_TipoHoraRetraso != null)
            {
                Int32 numMinutosTemp;
                Int32 numMinutosRealesFactor;
                Int32 numMinutosTeorico;
                Int32 numMinutosTeoricoFactor;
                Int32 numIncidencias;
                GetInfoEntreFechasByTipoHora(fechaInicio, fechaFin, _TipoHoraRetraso.Identificador, out numMinutosTemp, out numMinutosRealesFactor, out numMinutosTeorico, out numMinutosTeoricoFactor, out numIncidencias);
                if (numMinutosTemp != 0)
                {
                    if (numMinutos == -1) numMinutos = 0;
                }
                numMinutos += numMinutosTemp;
            }
        }

        /// <summary>
        /// Counts worked periods of the delay type whose reference day lies from inicio to fin.
        /// Reference days are midnight values, so a fin at midnight still includes its own day.
        /// Every period needs a type here.
        /// </summary>
        public int GetNumRetrasosEntreFechasByTipoHora(DateTime inicio, DateTime fin)
        {
            if (_TipoHoraRetraso == null) return 0;
            var periodos = _PeriodosTrabajados.Where(x => x.FechaReferencia >= inicio && x.FechaReferencia <= fin && x.TipoHora.Identificador == _TipoHoraRetraso.Identificador);
            return periodos.Count();
        }

        /// <summary>
        /// Counts days with a late scheduled block. Each scheduled start immediately followed by a
        /// scheduled end is judged by EsUnRetraso, and once a day is counted its other blocks are
        /// skipped, so a day counts at most once. Periods of the delay type are then added one by
        /// one.
        /// </summary>
        public int GetNumRetrasosEntreFechas(DateTime inicio, DateTime fin, int minutosFlexibilidad)
        {

            int numRetrasos = 0;
            // Only entries with a scheduled event take part, so unscheduled real events can
            // neither form nor break a pair.
            List<FichajeProcesado> aProcesar = _FichajesProcesados.Where(x => x.Fecha.Date >= inicio && x.Fecha.Date <= fin && (x.TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo || x.TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo) && x.Teorico != null).OrderBy(x => x.Fecha).ToList<FichajeProcesado>();
            Int32 idx = 0;
            DateTime? fechaUltimo = null;
            while (idx < aProcesar.Count())
            {
                if (fechaUltimo != null)
                {
                    if (fechaUltimo.Value.Date == aProcesar[idx].Fecha.Date)
                    {
                        idx++;
                        continue;
                    }
                }
                if (aProcesar[idx].TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo)
                {
                    if(idx + 1 < aProcesar.Count)
                    {
                        if(aProcesar[idx + 1].TipoAccion != TipoIncidencia.TipoAccion.FinPeriodo)
                        {
                            idx++;
                            continue;
                        }
                        // A pair where either side was not clocked is never counted.
                        if (aProcesar[idx].Teorico != null && aProcesar[idx].Real != null && aProcesar[idx + 1].Teorico != null && aProcesar[idx + 1].Real != null) { 
                            if (EsUnRetraso(aProcesar[idx], aProcesar[idx + 1], minutosFlexibilidad))
                            {
                                numRetrasos += 1;
                                fechaUltimo = aProcesar[idx].Fecha;
                            }                         
                        }
                    }
                    // Both members of the pair are consumed whether counted or not. A start
                    // followed by another start advances by one only, so the second start can pair
                    // with the next end.
                    idx += 2;
                }
                else { 
                    idx++;
                }
            }

            if (_TipoHoraRetraso != null)
            {
                numRetrasos += GetNumRetrasosEntreFechasByTipoHora(inicio, fin);
            }
            return numRetrasos;
        }

        /// <summary>
        /// A block is late when its start was clocked after schedule and either the delay exceeds
        /// the tolerance or the clocked block is shorter than scheduled. Example with tolerance 10
        /// and schedule 09:00–14:00: 09:05–13:58 is late (293 &lt; 300 minutes), 09:05–14:10 is
        /// not, and 09:20–15:00 is late by the tolerance rule.
        /// </summary>
        private Boolean EsUnRetraso(FichajeProcesado fichajeInicial, FichajeProcesado fichajeFinal, int numMinutosFlexibilidad)
        {
            if(fichajeInicial.Teorico.Fecha >= fichajeInicial.Real.Fecha) return false;
            if ((fichajeInicial.Real.Fecha - fichajeInicial.Teorico.Fecha).TotalMinutes > numMinutosFlexibilidad) return true;
            Int32 tiempoTeoricoJornada = (Int32)(fichajeFinal.Teorico.Fecha - fichajeInicial.Teorico.Fecha).TotalMinutes;
            Int32 tiempoRealJornada = (Int32)(fichajeFinal.Real.Fecha - fichajeInicial.Real.Fecha).TotalMinutes;
            return tiempoTeoricoJornada > tiempoRealJornada;
        }


        /// <summary>
        /// Like GetNumRetrasosEntreFechas, but it judges only the start's delay against the
        /// tolerance and ignores the block's length; a day still counts at most once.
        /// </summary>
        public int GetNumRetrasosNaturalesEntreFechas(DateTime inicio, DateTime fin, int minutosFlexibilidad)
        {
        
            int numRetrasos = 0;
            List<FichajeProcesado> aProcesar = _FichajesProcesados.Where(x => x.Fecha.Date >= inicio && x.Fecha.Date <= fin && x.TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo && x.Teorico != null).OrderBy(x => x.Fecha).ToList<FichajeProcesado>();
            DateTime? fechaUltimo = null;
            foreach (FichajeProcesado fichaje in aProcesar)
            {
                if (fechaUltimo != null)
                {
                   if (fechaUltimo.Value.Date == fichaje.Fecha.Date)
                   {
                        continue;
                   }
                }
                if (fichaje.Teorico != null && fichaje.Real != null)
                {
                    if (EsUnRetrasoNatural(fichaje, minutosFlexibilidad))
                    {
                        numRetrasos += 1;
                        fechaUltimo = fichaje.Fecha;
                    }
                }
            }
            
            if (_TipoHoraRetraso != null)
            {
                numRetrasos += GetNumRetrasosEntreFechasByTipoHora(inicio, fin);
            }
            return numRetrasos;
        }

        /// <summary>
        /// True only when the start was clocked later than scheduled by strictly more than the
        /// tolerance; a delay exactly equal to the tolerance is not late.
        /// </summary>
        private Boolean EsUnRetrasoNatural(FichajeProcesado fichajeInicial, int numMinutosFlexibilidad)
        {
            if (fichajeInicial.Teorico.Fecha >= fichajeInicial.Real.Fecha) return false;
            return (fichajeInicial.Real.Fecha - fichajeInicial.Teorico.Fecha).TotalMinutes > numMinutosFlexibilidad;
        }


        /// <summary>
        /// An absence is an early finish that is not already a delay. The end was clocked before
        /// schedule, and either by more than the tolerance or with a clocked block shorter than
        /// scheduled. Example with tolerance 10 and 09:00–14:00: 08:55–13:45 is an absence, while
        /// 08:55–13:55 is not (300 minutes either way).
        /// </summary>
        private Boolean EsUnaAusencia(FichajeProcesado fichajeInicial, FichajeProcesado fichajeFinal, int numMinutosFlexibilidad) { 
            if(EsUnRetraso(fichajeInicial, fichajeFinal, numMinutosFlexibilidad)) return false;
            if (fichajeFinal.Teorico.Fecha <= fichajeFinal.Real.Fecha) return false;
            if ((fichajeFinal.Teorico.Fecha - fichajeFinal.Real.Fecha).TotalMinutes > numMinutosFlexibilidad) return true;
            Int32 tiempoTeoricoJornada = (Int32)(fichajeFinal.Teorico.Fecha - fichajeInicial.Teorico.Fecha).TotalMinutes;
            Int32 tiempoRealJornada = (Int32)(fichajeFinal.Real.Fecha - fichajeInicial.Real.Fecha).TotalMinutes;
            return tiempoTeoricoJornada > tiempoRealJornada;
        }


        /// <summary>
        /// Counts each period of the absence type whose reference day lies from inicio to fin.
        /// </summary>
        public int GetNumAusenciasEntreFechasByTipoHora(DateTime inicio, DateTime fin)
        {
            if (_TipoHoraAusencia == null) return 0;
            var periodos = _PeriodosTrabajados.Where(x => x.FechaReferencia >= inicio && x.FechaReferencia <= fin && x.TipoHora.Identificador == _TipoHoraAusencia.Identificador);
            return periodos.Count();
        }

        /// <summary>
        /// Counts absent blocks in the range. Unlike the delay count, several blocks on the same
        /// day each count.
        /// </summary>
        public int GetNumAusenciasEntreFechas(DateTime inicio, DateTime fin, int minutosFlexibilidad)
        {
            int numAusencias = 0;
            List<FichajeProcesado> aProcesar = _FichajesProcesados.Where(x => x.Fecha.Date >= inicio && x.Fecha.Date <= fin && (x.TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo || x.TipoAccion==TipoIncidencia.TipoAccion.FinPeriodo) && x.Teorico != null).OrderBy(x=>x.Fecha).ToList<FichajeProcesado>();
            Int32 idx = 0;
            while (idx < aProcesar.Count())
            {            
                if (aProcesar[idx].TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo)
                {
                    if (idx + 1 < aProcesar.Count)
                    {
                        if (aProcesar[idx + 1].TipoAccion != TipoIncidencia.TipoAccion.FinPeriodo)
                        {
                            idx++;
                            continue;
                        }
                        if (aProcesar[idx].Teorico != null && aProcesar[idx].Real != null && aProcesar[idx + 1].Teorico != null && aProcesar[idx + 1].Real != null)
                        {
                            if (EsUnaAusencia(aProcesar[idx], aProcesar[idx + 1], minutosFlexibilidad))
                            {
                                numAusencias += 1;
                            }
                        }
                    }
                    idx += 2;
                }
                else
                {
                    idx++;
                }
            }

            if (_TipoHoraAusencia != null)
            {
                numAusencias += GetNumAusenciasEntreFechasByTipoHora(inicio, fin);
            }
            return numAusencias;
        }

        /// <summary>
        /// Early-leave minutes for one day, with -1 meaning nothing was found. Each scheduled end
        /// clocked at or before its time adds the minutes left early, then periods of the absence
        /// type on that day add their real minutes. Example: due 17:00, clocked 16:40 gives 20.
        /// </summary>
        public void GetAusenciaByFecha(DateTime fecha, Int32 indice, out Int32 numMinutos) {
            numMinutos = -1;
            List<FichajeProcesado> comentariosVarios = _FichajesProcesados.Where(x => x.TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo && x.Fecha.Date == fecha.Date).ToList<FichajeProcesado>();
            foreach (FichajeProcesado comentario in comentariosVarios) {
                if (comentario.Teorico == null || comentario.Real == null)
                {
                }
                else {
                    if (comentario.Teorico.Fecha < comentario.Real.Fecha)
                    {
                        continue;
                    }
                    if (numMinutos == -1) numMinutos = 0;
                    numMinutos += (Int32)(comentario.Teorico.Fecha - comentario.Real.Fecha).TotalMinutes;
                }
            }
            if (_TipoHoraAusencia != null)
            {
                Int32 numMinutosTemp;
                Int32 numMinutosRealesFactor;
                Int32 numMinutosTeorico;
                Int32 numMinutosTeoricoFactor;
                Int32 numIncidencias;
                GetInfoEntreFechasByTipoHora(fecha, fecha, _TipoHoraAusencia.Identificador, out numMinutosTemp, out numMinutosRealesFactor, out numMinutosTeorico, out numMinutosTeoricoFactor, out numIncidencias);
                if (numMinutosTemp != 0)
                {
                    if (numMinutos == -1) numMinutos = 0;
                }
                numMinutos += numMinutosTemp;
            }
        }

        /// <summary>
        /// Same as GetAusenciaByFecha over inicio to fin. The bounds are compared with each entry's
        /// date, so an inicio carrying a time of day leaves out its own date.
        /// </summary>
        public void GetAusenciasEntreFechas(DateTime inicio, DateTime fin, out Int32 numMinutos) {
            numMinutos = -1;
            List<FichajeProcesado> comentariosVarios = _FichajesProcesados.Where(x => x.TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo && x.Fecha.Date >= inicio && x.Fecha.Date <= fin).ToList<FichajeProcesado>();
            foreach (FichajeProcesado comentario in comentariosVarios) {
                if (comentario.Teorico == null || comentario.Real == null) {
                }
                else {
                    if (comentario.Teorico.Fecha < comentario.Real.Fecha) {
                        continue;
                    }
                    if (numMinutos == -1) numMinutos = 0;
                    numMinutos += (Int32)(comentario.Teorico.Fecha - comentario.Real.Fecha).TotalMinutes;
                }
            }
            if (_TipoHoraAusencia != null)
            {
                Int32 numMinutosTemp;
                Int32 numMinutosRealesFactor;
                Int32 numMinutosTeorico;
                Int32 numMinutosTeoricoFactor;
                Int32 numIncidencias;
                GetInfoEntreFechasByTipoHora(inicio, fin, _TipoHoraAusencia.Identificador, out numMinutosTemp, out numMinutosRealesFactor, out numMinutosTeorico, out numMinutosTeoricoFactor, out numIncidencias);
                if (numMinutosTemp != 0)
                {
                    if (numMinutos == -1) numMinutos = 0;
                }
                numMinutos += numMinutosTemp;
            }
        }

        /// <summary>
        /// First scheduled start in list order, after inicioBusqueda when one is given; it gives
        /// the next start only when the list is sorted by time.
        /// </summary>
        private FichajeProcesado GetInicioPeriodoLaboral(List<FichajeProcesado> listaFichajes, DateTime? inicioBusqueda) {
            if (inicioBusqueda != null)	return listaFichajes.FirstOrDefault(x => x.TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo && x.Fecha > inicioBusqueda.Value && x.Teorico != null);

            return listaFichajes.FirstOrDefault(x => x.TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo && x.Teorico != null);
        }

        /// <summary>
        /// Same search for the next scheduled end.
        /// </summary>
        private FichajeProcesado GetFinPeriodoLaboral(List<FichajeProcesado> listaFichajes, DateTime? inicioBusqueda) {
            if (inicioBusqueda != null) return listaFichajes.FirstOrDefault(x => x.TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo && x.Fecha > inicioBusqueda.Value && x.Teorico != null);

            return listaFichajes.FirstOrDefault(x => x.TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo && x.Teorico != null);
        }

        /// <summary>
        /// True when no start or end, scheduled or not, lies strictly between the two entries'
        /// times.
        /// </summary>
        private Boolean ComprobarPeriodoLaboral(List<FichajeProcesado> listaFichajes, FichajeProcesado iniProcesado, FichajeProcesado finProcesado) {
            return listaFichajes.Where(x => x.Fecha > iniProcesado.Fecha && x.Fecha < finProcesado.Fecha && (x.TipoAccion == TipoIncidencia.TipoAccion.InicioPeriodo || x.TipoAccion == TipoIncidencia.TipoAccion.FinPeriodo)).ToList<FichajeProcesado>().Count() == 0;
        }

        /// <summary>
        /// Scores two candidate results for one day and returns true when listaInicial is strictly
        /// better. If the first has no scheduled events, it wins only when it also has no real
        /// events. If the second has no scheduled events, the first wins only when the second has
        /// real events. Otherwise both are walked block by block and scored by their share of
        /// clocked events, and ties go to the second.
        /// </summary>
        private Boolean EsMejorProcesamiento(List<FichajeProcesado> listaInicial, List<FichajeProcesado> listaFinal) { 
            Int32[] numTotalMinutos = new Int32[2];
            Int32[] numTeoricoTotal = new Int32[2];
            Int32[] numTeoricoCumplido = new Int32[2];
            Int32[] numMinOpcTotal = new Int32[2];
            Int32[] numMinOpcCumplidos = new Int32[2];

            Boolean hayRealesIni = HayFichajesReales(listaInicial);
            Boolean hayTeoricosIni = HayFichajesTeoricos(listaInicial);
            Boolean hayRealesFin = HayFichajesReales(listaFinal);
            Boolean hayTeoricosFin = HayFichajesTeoricos(listaFinal);
            // A result with no scheduled events is judged only by whether it holds real events.
            if (!hayTeoricosIni) 
            {
                return !hayRealesIni;
            }
            if (!hayTeoricosFin)
            {
                return hayRealesFin;
            }
            List<FichajeProcesado> aProcesar =null;
            for(Int32 iter = 0; iter < 2; iter++)
            {
                Boolean cond = true;
                if (iter == 0)
                {
                    aProcesar = listaInicial;
                }
                else
                {
                    aProcesar = listaFinal;
                }
                numTotalMinutos[iter] = 0;
                numTeoricoCumplido[iter] = 0;
                numTeoricoTotal[iter] = 0;
                numMinOpcTotal[iter] = 0;
                numMinOpcCumplidos[iter] = 0;

                FichajeProcesado inicioPeriodo = GetInicioPeriodoLaboral(aProcesar, null);
                FichajeProcesado finPeriodo = GetFinPeriodoLaboral(aProcesar, null);
                // Each block adds two to the denominator (one each in numTotalMinutos and
                // numTeoricoTotal) and one to the numerator per clocked start or end. Each event
                // strictly inside, other than a type change, adds one to the denominator and, if
                // clocked, one to the numerator.
                do
                {
                    numTotalMinutos[iter]++;
                    numTeoricoTotal[iter]++;
                    if (inicioPeriodo.Realizado) numTeoricoCumplido[iter]++;
                    if (finPeriodo.Realizado) numTeoricoCumplido[iter]++;
                    List<FichajeProcesado> opcionales = aProcesar.Where(x => x.Fecha > inicioPeriodo.Fecha && x.Fecha < finPeriodo.Fecha).ToList<FichajeProcesado>();
                    foreach (FichajeProcesado optativo in opcionales)
                    {
                        if (optativo.TipoAccion == TipoIncidencia.TipoAccion.CambioTipoHora) continue;
                        numMinOpcTotal[iter]++;
                        if (optativo.Realizado) numMinOpcCumplidos[iter]++;
                    }
                    // The next start and end are both searched after the current end's time, so
                    // blocks are walked in order; the walk stops when either is missing.
                    inicioPeriodo = GetInicioPeriodoLaboral(aProcesar, inicioPeriodo == null ? (DateTime?)(null) : finPeriodo.Fecha);
                    finPeriodo = GetFinPeriodoLaboral(aProcesar, finPeriodo == null ? (DateTime?)(null) : finPeriodo.Fecha);
                    cond = inicioPeriodo != null && finPeriodo != null;
                } while (cond);
            }
            // Integer percentage. Example: a block with both ends clocked and two inner events,
            // one clocked, scores (1 + 2) × 100 / (2 + 1 + 1) = 75.
            Double porcentajeIni = (numMinOpcCumplidos[0] + numTeoricoCumplido[0]) * 100 / (numMinOpcTotal[0] + numTeoricoTotal[0] + numTotalMinutos[0]);
            Double porcentajeFin = (numMinOpcCumplidos[1] + numTeoricoCumplido[1]) * 100 / (numMinOpcTotal[1] + numTeoricoTotal[1] + numTotalMinutos[1]);
            return porcentajeIni > porcentajeFin;
        }
        
        /// <summary>
        /// Counts working days in the optional range. Each special day with positive theoretical
        /// minutes counts once, and each reference day with at least one theoretical period of
        /// positive length counts once.
        /// </summary>
        public Int32 GetNumDiasLaboralesEntreFechas(DateTime? fechaInicio, DateTime? fechaFin) { 
            Int32 numDias = 0;
            List<DiaEspecial> diasEspecialesFinales = null;
            if(fechaInicio == null && fechaFin == null)
            {
                diasEspecialesFinales = _DiasEspeciales;
            }
            else if(fechaInicio == null && fechaFin != null)
            {
                diasEspecialesFinales = _DiasEspeciales.Where(x => x.Fecha <= fechaFin).ToList<DiaEspecial>();
            }
            else if(fechaInicio != null && fechaFin == null)
            {
                diasEspecialesFinales = _DiasEspeciales.Where(x => x.Fecha >= fechaInicio).ToList<DiaEspecial>();
            }
            else
            {
                diasEspecialesFinales = _DiasEspeciales.Where(x => x.Fecha >= fechaInicio && x.Fecha <= fechaFin).ToList<DiaEspecial>();
            }
            List<PeriodoTrabajado> periodosTeoricosTodos = null;
            if (fechaInicio == null)
            {
                if (fechaFin == null)
                {
                    periodosTeoricosTodos = _PeriodosTeoricos;
                }
                else
                {
                    periodosTeoricosTodos = _PeriodosTeoricos.Where(x => x.FechaReferencia < fechaFin.Value.Date.AddDays(1)).ToList<PeriodoTrabajado>();
                }
            }
            else
            {
                if (fechaFin == null)
                {
                    periodosTeoricosTodos = _PeriodosTeoricos.Where(x => x.FechaReferencia >= fechaInicio.Value.Date).ToList<PeriodoTrabajado>();
                }
                else
                {
                    periodosTeoricosTodos = _PeriodosTeoricos.Where(x => x.FechaReferencia < fechaFin.Value.Date.AddDays(1) && x.FechaReferencia >= fechaInicio.Value.Date).ToList<PeriodoTrabajado>();
                }
            }

            foreach(DiaEspecial diaEspecial in diasEspecialesFinales)
            {
                if(diaEspecial.MinutosTeoricos > 0) numDias++;
            }
            DateTime? fechaReferencia = null;
            foreach (PeriodoTrabajado periodo in periodosTeoricosTodos.OrderBy(x => x.FechaReferencia))
            {
                if (fechaReferencia != null)
                {
                    if (fechaReferencia == periodo.FechaReferencia) continue;
                }
                // The day is remembered only when it is counted, so a zero-length period does not
                // stop a later period on the same day from counting it.
                if ((Int32)(periodo.Final - periodo.Inicial).TotalMinutes > 0)
                {
                    numDias += 1;
                    fechaReferencia = periodo.FechaReferencia;
                }
            }

            return numDias;
        }

        /// <summary>
        /// Recomputes _PeriodosTeoricos by simulating a perfect record. Each selected scheduled
        /// event with AplicarCalculoTeorico becomes a real event at its own time, and the result is
        /// matched, post-processed and cut into periods like the real data. It reads
        /// _FichajesTeoricosSeleccionados and _FichajesProcesados, which Run fills just before
        /// calling it.
        /// </summary>
        public void CalcularPeriodosTeoricos() {
            List<FichajeReal> realesTeoricos = new List<FichajeReal>();
            List<FichajeTeorico> fichajesTeoricosSeleccionados = _FichajesTeoricosSeleccionados.ToList<FichajeTeorico>();
            fichajesTeoricosSeleccionados.RemoveAll(x => x.AplicarCalculoTeorico == false);
            foreach (FichajeTeorico teorico in fichajesTeoricosSeleccionados) { 
                // Non-optional events come from the selected list; optional ones are taken from
                // the processed entries instead.
                if(teorico.Optativo) continue;
                FichajeReal teoricoReal = TransformarFichajeTeoricoEnReal(teorico);
                if (teoricoReal != null) realesTeoricos.Add(teoricoReal);
            }
            foreach (FichajeProcesado procesado in _FichajesProcesados) { 
                if(procesado.Teorico == null) continue;
                if (procesado.Teorico.AplicarCalculoTeorico == false) continue;
                if (!procesado.Teorico.Optativo) continue;
                FichajeReal teoricoReal = TransformarFichajeTeoricoEnReal(procesado.Teorico);
                if (teoricoReal != null) realesTeoricos.Add(teoricoReal);
            }
            realesTeoricos = realesTeoricos.OrderBy(x => x.Fecha).ToList<FichajeReal>();
            fichajesTeoricosSeleccionados = fichajesTeoricosSeleccionados.OrderBy(x => x.FechaReferencia).ThenBy(x => x.Fecha).ToList<FichajeTeorico>();
            List<FichajeProcesado> procesadosTeoricos = new List<FichajeProcesado>();
            // No manual relations are passed, so the simulated real events are assigned only
            // through each scheduled event's time window and EsAsignable.
            ProcesarFichajes(fichajesTeoricosSeleccionados, realesTeoricos, new List<RelacionFichajes>(), procesadosTeoricos);
            PostProcesarFichajes(procesadosTeoricos);
            // A reference date a year ahead puts every scheduled event in the past for the
            // NoRealizado or Pendiente choice; the target list is cleared inside ProcesarPeriodos.
            ProcesarPeriodos(DateTime.Now.AddYears(1), procesadosTeoricos, _PeriodosTeoricos);
        }
        
        private Boolean HayFichajesReales(List<FichajeProcesado> procesados) {
            return procesados.Where(x => x.Real != null).Count() != 0;
        }

        private Boolean HayFichajesTeoricos(List<FichajeProcesado> procesados) { 
            return procesados.Where(x => x.Teorico != null).Count() != 0;
        }

        /// <summary>
        /// Identifier of the scheduled list a day's result came from, read from its first scheduled
        /// entry; it is 0 when the day has none.
        /// </summary>
        private Int32 GetIdListaFichajesTeoricos(List<FichajeProcesado> procesado) {
            FichajeProcesado teoricoEncontrado = procesado.FirstOrDefault(x => x.Teorico != null);
            if (teoricoEncontrado == null) return 0;
            return teoricoEncontrado.Teorico.IdFichajesTeoricos;
        }

        /// <summary>
        /// Builds synthetic real events for each Automatico scheduled event up to ultimaFecha. The
        /// loop stops at the first later event, so the input must be sorted by time.
        /// </summary>
        private List<FichajeReal> ProcesarFichajesAutomaticos(List<FichajeTeorico> fichajesTeoricos, DateTime ultimaFecha) {
            List<FichajeReal> resultado = new List<FichajeReal>();
            foreach (FichajeTeorico teorico in fichajesTeoricos) {
                if(teorico.Fecha > ultimaFecha) {
                    break;
                }
                if (!teorico.Automatico) continue;
                FichajeReal nuevoReal = new FichajeReal();
                nuevoReal.Identificador = 0;
                nuevoReal.Fecha = teorico.Fecha;
                nuevoReal.TipoIncidencia = null;
                nuevoReal.Deshabilitado = false;
                resultado.Add(nuevoReal);
            }
            return resultado;
        }

        /// <summary>
        /// When several processed entries point to the same real event object, keeps one,
        /// preferring an entry with a scheduled event, and removes the rest from the caller's list.
        /// It loops over a copy because it removes while iterating.
        /// </summary>
        private void EliminarFichajesRealesDuplicados(List<FichajeProcesado> procesadosIni) {
            List<FichajeProcesado> procesadosCopia = procesadosIni.ToList<FichajeProcesado>();
            foreach (FichajeProcesado procesado in procesadosCopia) {
                if(procesado.Real == null) continue;
                List<FichajeProcesado> incorrectos = procesadosIni.Where(x => x.Real == procesado.Real).ToList<FichajeProcesado>();
                if (incorrectos.Count() == 1) continue;
                FichajeProcesado buscarTeorico = incorrectos.FirstOrDefault(x => x.Teorico != null);
                if (buscarTeorico == null)
                {
                    buscarTeorico = incorrectos.First();
                }
                incorrectos.Remove(buscarTeorico);
                foreach (FichajeProcesado procEliminar in incorrectos) {
                    procesadosIni.Remove(procEliminar);
                }
            }
        }

        /// <summary>
        /// Real events are compared by Identificador, not by reference.
        /// </summary>
        private Boolean ContieneFichajeReal(List<FichajeProcesado> procesados, List<FichajeReal> reales) {
            foreach (FichajeProcesado comprobarReal in procesados.Where(x => x.Real != null)) {
                if (reales.FirstOrDefault(x => x.Identificador == comprobarReal.Real.Identificador) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Main entry point; it rebuilds every result from the configured lists. ultimaFecha is the
        /// cut-off: automatic scheduled events up to it get synthetic clockings, it decides which
        /// days without clocking are dropped while merging several lists, and ProcesarPeriodos uses
        /// it to tell missed events from pending ones.
        /// </summary>
        public void Run(DateTime ultimaFecha) {
            List<FichajeProcesado> fichajesProcesadosTotal = null;
            List<FichajeProcesado> procesados = new List<FichajeProcesado>();
            //Determino la lista principal de trabajo y proceso primero los fichajes        
            if (_ConjuntoFichajesTeoricos.Count == 0)
            {
                // With no lists configured, an empty list with identifier 1 is added, so the loop
                // still runs once and every real event comes out as an unscheduled entry.
                FichajesTeoricos teoricos = new FichajesTeoricos();
                teoricos.Identificador = 1;
                teoricos.Lista = new List<FichajeTeorico>();
                _ConjuntoFichajesTeoricos.Add(teoricos);
            }
            // Preferred list for days without any clocking; it falls back to the first list's
            // identifier when IdListaTeoricaPrincipal names none.
            Int32 idListaMarca = IdListaTeoricaPrincipal;
            if (_ConjuntoFichajesTeoricos.FirstOrDefault(x => x.Identificador == idListaMarca) == null) {
                if (_ConjuntoFichajesTeoricos.Count() != 0)
                {
                    idListaMarca = _ConjuntoFichajesTeoricos[0].Identificador;
                }
            }
            //Recorro las listas de fichajes teoricos para establecer el orden de precedencia
            foreach (FichajesTeoricos lista in _ConjuntoFichajesTeoricos)
            {
                // Tracks real events already used by days chosen during this list's merge; it is
                // reset for each list.
                List<FichajeReal> realesMarcados = new List<FichajeReal>();
                procesados = new List<FichajeProcesado>();
                List<FichajeReal> realesLista = new List<FichajeReal>();
                realesLista.AddRange(_FichajesReales);
                // Each list is matched on its own against all real events; conflicts between lists
                // are settled day by day below.
                ProcesarFichajes(lista.Lista, realesLista, _RelacionesFichajes, procesados);
                // When optional blocks were removed or re-flagged, the list is matched again
                // against the trimmed schedule.
                if (ProcesarFichajesOptativos(procesados, lista.Lista))
                {
                    procesados.Clear();
                    ProcesarFichajes(lista.Lista, _FichajesReales, _RelacionesFichajes, procesados);
                }
                procesados = procesados.OrderBy(x => x.Fecha).ToList<FichajeProcesado>();
                // The first list's result becomes the base; later lists are merged into it.
                if (fichajesProcesadosTotal == null)
                {
                    fichajesProcesadosTotal = procesados;
                }
                else
                {
                    if (fichajesProcesadosTotal.Count == 0)
                    {
                        fichajesProcesadosTotal = procesados;
                    }
                    else
                    {
                        //Determino la fecha de comienzo y fin que tienen
                        List<FichajeProcesado> fichajesActual = fichajesProcesadosTotal.ToList<FichajeProcesado>();
                        List<FichajeProcesado> fichajeProceso = procesados.ToList<FichajeProcesado>();
                        // The merge range runs from the earliest to the latest reference day of
                        // both results, read at the ends of their time-sorted lists.
                        DateTime fechaInicio = fichajesActual.FirstOrDefault().FechaReferencia;
                        DateTime fechaFin = fichajesActual.LastOrDefault().FechaReferencia;
                        if (fichajeProceso.Count() != 0)
                        {
                            if (fichajeProceso.FirstOrDefault().FechaReferencia < fechaInicio) fechaInicio = fichajeProceso.FirstOrDefault().FechaReferencia;
                            if (fichajeProceso.LastOrDefault().FechaReferencia > fechaFin) fechaFin = fichajeProceso.LastOrDefault().FechaReferencia;
                        }
                        // The merged list is rebuilt from the copies taken above.
                        fichajesProcesadosTotal.Clear();
                        for(DateTime fecha = fechaInicio; fecha <= fechaFin; fecha = fecha.AddDays(1))
                        {
                            List<FichajeProcesado> jornadaActual = fichajesActual.Where(x => x.FechaReferencia.Date == fecha).OrderBy(x=> x.Fecha).ToList<FichajeProcesado>();
                            List<FichajeProcesado> jornadaProceso = fichajeProceso.Where(x => x.FechaReferencia.Date == fecha).OrderBy(x => x.Fecha).ToList<FichajeProcesado>();
                            List<FichajeProcesado> jornadaElegida = jornadaProceso;
                            // Days are chosen in order. A day whose result reuses a real event
                            // already claimed by an earlier chosen day loses to the other list's
                            // version of that day.
                            Boolean actualConFichajeReal = ContieneFichajeReal(jornadaActual, realesMarcados);
                            Boolean procesoConFichajeReal = ContieneFichajeReal(jornadaProceso, realesMarcados);
                            if (actualConFichajeReal)
                            {
                                jornadaElegida = jornadaProceso;
                            }
                            else if (procesoConFichajeReal)
                            {
                                jornadaElegida = jornadaActual;
                            }
                            else
                            {
                                // Days with no clocking at all: up to ultimaFecha, a day missing
                                // scheduled events in either result is dropped. Otherwise the day
                                // comes from the preferred list, and if neither result comes from
                                // it the day is dropped.
                                if (!HayFichajesReales(jornadaActual) && !HayFichajesReales(jornadaProceso))
                                {
                                    if (!HayFichajesTeoricos(jornadaActual) || !HayFichajesTeoricos(jornadaProceso))
                                    {
                                        if (fecha <= ultimaFecha)
                                        {
                                            continue;
                                        }
                                    }
                                    if (idListaMarca == GetIdListaFichajesTeoricos(jornadaActual))
                                    {
                                        fichajesProcesadosTotal.AddRange(jornadaActual);
                                    }
                                    else if (idListaMarca == GetIdListaFichajesTeoricos(jornadaProceso)) {
                                        fichajesProcesadosTotal.AddRange(jornadaProceso);                                
                                    }
                                    continue;
                                }
                                // A day whose scheduled events include one with a manual relation
                                // keeps that result, checking the current merge first.
                                if (jornadaActual.Where(x => x.Teorico != null && _RelacionesFichajes.Select(y => y.IdFichajeTeorico).Contains(x.Teorico.Identificador)).Count() != 0)
                                {
                                    jornadaElegida = jornadaActual;
                                }
                                else if (jornadaProceso.Where(x => x.Teorico != null && _RelacionesFichajes.Select(y => y.IdFichajeTeorico).Contains(x.Teorico.Identificador)).Count() != 0)
                                {
                                    jornadaElegida = jornadaProceso;
                                }
                                else
                                {
                                    // Otherwise the better-scored result wins, and the new list
                                    // takes ties and every other remaining case.
                                    if (EsMejorProcesamiento(jornadaActual, jornadaProceso))
                                    {
                                        jornadaElegida = jornadaActual;
                                    }
                                }
                            }
                            // The chosen day's real events are claimed so later days cannot reuse
                            // them.
                            fichajesProcesadosTotal.AddRange(jornadaElegida);
                            foreach (FichajeProcesado fichajeElegido in jornadaElegida.Where(x => x.Real != null))
                            {
                                realesMarcados.Add(fichajeElegido.Real);
                            }
                        }
                        // Entries of the new list referenced before the range, or more than one
                        // day after it, are appended as they are.
                        fichajesProcesadosTotal.AddRange(procesados.Where(x => x.FechaReferencia.Date < fechaInicio).ToList<FichajeProcesado>());
                        fichajesProcesadosTotal.AddRange(procesados.Where(x => x.FechaReferencia.Date > fechaFin.AddDays(1)).ToList<FichajeProcesado>());
                        fichajesProcesadosTotal = fichajesProcesadosTotal.OrderBy(x => x.Fecha).ToList<FichajeProcesado>();
                    }
                }
            }
            // Fills the public list in place first; it is replaced by sorted copies below.
            _FichajesProcesados.Clear();
            if (fichajesProcesadosTotal != null) { 
                _FichajesProcesados.AddRange(fichajesProcesadosTotal);
            }
            _FichajesTeoricosSeleccionados.Clear();
            // The scheduled events in use are recorded for CalcularPeriodosTeoricos.
            foreach (FichajeProcesado fichaje in _FichajesProcesados.Where(x => x.Teorico != null))
            {
                _FichajesTeoricosSeleccionados.Add(fichaje.Teorico);
            }
            _FichajesTeoricosSeleccionados = _FichajesTeoricosSeleccionados.OrderBy(x => x.Fecha).ToList<FichajeTeorico>();
            _FichajesProcesados = _FichajesProcesados.OrderBy(x => x.Fecha).ToList<FichajeProcesado>();
            // Runs before the automatic completion below, so only events clocked for real are
            // split into pre-shift and post-shift parts.
            PostProcesarFichajes(_FichajesProcesados);
            // Scheduled events flagged Automatico that are due by ultimaFecha and not clocked get
            // a synthetic real event with Identificador 0 at their scheduled time, so they count
            // as clocked in the periods.
            foreach (FichajeProcesado procesado in _FichajesProcesados)
            {
                if (procesado.Teorico == null) continue;
                if (procesado.Teorico.Fecha > ultimaFecha) continue;			
                if(!procesado.Teorico.Automatico) continue;
                if (procesado.Real != null) continue;
                FichajeReal nuevoReal = new FichajeReal();
                nuevoReal.Identificador = 0;
                nuevoReal.Fecha = procesado.Teorico.Fecha;
                nuevoReal.TipoIncidencia = null;
                nuevoReal.Deshabilitado = false;
                procesado.Real = nuevoReal;
            }
            // Real events not attached to any entry, compared by reference, are added back as
            // unscheduled entries, for example ones matched only in a day result that lost the
            // merge.
            List<FichajeReal> realesSinProcesado = _FichajesReales.ToList<FichajeReal>();
            foreach (FichajeProcesado fichaje in _FichajesProcesados.Where(x => x.Real != null))
            {
                realesSinProcesado.Remove(fichaje.Real);
            }
            foreach (FichajeReal pendiente in realesSinProcesado)
            {
                FichajeProcesado procesado = CrearFichajeProcesado(pendiente.Fecha.Date, null, pendiente);
                _FichajesProcesados.Add(procesado);
            }
            _FichajesProcesados = _FichajesProcesados.OrderBy(x => x.Fecha).ToList<FichajeProcesado>();
            List<FichajeProcesado> fichajesProgramados = _FichajesProcesados.ToList<FichajeProcesado>();
            // Disabled entries stay in _FichajesProcesados but are left out of the period
            // calculation.
            fichajesProgramados.RemoveAll(x => x.Deshabilitado);
            // On flexible special days, every remaining entry of that reference day takes the
            // day's hour type, which may be null.
            foreach (DiaEspecial calendario in _DiasEspeciales.Where(x => x.Flexible == true))
            {
                foreach (FichajeProcesado fichaje in fichajesProgramados.Where(x => x.FechaReferencia == calendario.Fecha))
                {
                    fichaje.TipoHora = calendario.TipoHora;
                }
            }
            // Worked periods come from the filtered entries; then the theoretical periods are
            // rebuilt from the scheduled events selected above.
            ProcesarPeriodos(ultimaFecha, fichajesProgramados, _PeriodosTrabajados);
            CalcularPeriodosTeoricos();
            // The stored real events are replaced by a new list sorted newest first.
            _FichajesReales = _FichajesReales.OrderByDescending(x => x.Fecha).ToList<FichajeReal>();            
        }
    }
}
