/*
 * Holds plain data records that all derive from ObjetoHX, which gives each one an integer
 * Identificador and a Procesado flag. The classes have no behavior, only public fields or
 * auto-properties, and nullable members can be left without a value. ListaObjetosHX stores these
 * records, finds them by Identificador, and uses Procesado to drop entries that were not refreshed
 * during a list change.
 */
using System;

namespace Servicio_IntegracionMatrix
{
    public class ObjetoHX
    {
        /// <summary>
        /// This is the key for ListaObjetosHX.GetByIdentificador, which returns the first match.
        /// Eliminar removes every entry with an equal value, so duplicates are all removed
        /// together.
        /// </summary>
        public int Identificador;

        /// <summary>
        /// MarcarNoProcesados sets this to false. Entries still false when EliminarNoProcesados
        /// runs are removed.
        /// </summary>
        public bool Procesado;
    }

    public class CalendarioHX : ObjetoHX
    {
    }


    public class ReglaHX : ObjetoHX
    {
        public int _IdCalendario;
        public int _Orden;
        public int? _IdTipoDia;


    }

    public class TipoDiaHX : ObjetoHX
    {
        public DateTime? _FechaInicio;
        public DateTime? _FechaFin;
        public int _IncluirAgno;
        public int _Lunes;
        public int _Martes;
        public int _Miercoles;
        public int _Jueves;
        public int _Viernes;
        public int _Sabado;
        public int _Domingo;
    }

    public class TipoDiaInclusionHX : ObjetoHX
    {
        public int _IdTipoDia;
        public int _IdTipoDiaInclusion;
        public int _Incluir;
    }

    public class DiaEspecialHX : ObjetoHX
    {
        public int _IdTipoDia;
        public int _Incluir;
        public int _Dia;
        public int _Mes;
        public int? _Agno;
    }

    public class PerfilHX : ObjetoHX
    {
        public int _IdCalendario;
    }

    public class TarjetaPreHX : ObjetoHX
    {
        public string _Codigo;
    }

    /// <summary>
    /// Used as InfoVisita.InfoTarjeta.
    /// </summary>
    public class TarjetaAccHX : ObjetoHX
    {
        public int IdPerfil { get; set; }
        public string Codigo { get; set; }
    }


    public class PinAccHX : ObjetoHX
    {
        public int IdPerfil { get; set; }
        public int? IdTarjeta { get; set; }

        public string PIN { get; set; }
    }

    public class TarjeteroHX : ObjetoHX
    {
        public string _NumeroSerie;
        public int _Tipo;
    }

    /// <summary>
    /// This record is looked up by the pair _IdTarjetero and _IdPerfil in
    /// ListaTarjeterosPerfilesHX.GetByIdentificador. That search returns null as soon as it meets
    /// an element of any other type.
    /// </summary>
    public class TarjeteroPerfilHX : ObjetoHX
    {
        public int _IdTarjetero;
        public int _IdPerfil;
        public int? _IdCalendario;
        public int? _AccesoSecundario;
    }
    public class HorarioHX : ObjetoHX
    {
        public int _IdReglaCalendario;
        public int? _MinutoInicio;
        public int? _MinutoFin;
    }


    // Auxiliares
    public class EtiquetaActHX : ObjetoHX
    {
        public string Codigo;
        public int IdPerfil;
    }

    public class LectorActHX : ObjetoHX
    {
        public string NumeroSerie;
    }

    public class PerfilActHX : ObjetoHX
    {
        public int IdCalendario;
        public int Minutos;
        public bool AlarmaLectorNoPerfil;
        public bool AlarmaFueraCalendario;
    }


    public class PerfilLectorActHX : ObjetoHX
    {
        public int IdPerfil;
        public int IdLector;
        public int? IdCalendario;
        public int? Minutos;
        public bool? AlarmaFueraCalendario;
    }
}
