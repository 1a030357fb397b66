namespace Servicio_Telefonia
{
    /// <summary>The shorter forms in which the drivers queue teleprogramming jobs (no job row, no mask, the terminal's own parameter).</summary>
    public partial class ATControlLineas
    {
        internal bool Teleprogramar(int IDTerminal, int parametro, string valor = "") => Teleprogramar(IDTerminal, parametro, valor, null);

        internal bool TeleprogramarMascara(int IDTerminal, int parametro, string valor, string mascara) => TeleprogramarMascara(IDTerminal, parametro, valor, mascara, null);

        public bool TeleLeer(int IDTerminal, int parametro) => TeleLeer(IDTerminal, parametro, IDTerminal);
    }

    /// <summary>The parameter numbers the drivers queue under a name (this build's numbers where the code shows none:
    /// 9003 is the access programming, as LineaFenbenia.Metodos_Programacion says; the NX0340 door-entry settings take
    /// free numbers above its 3000/3500 blocks, the night hours those of the terminals, 34 and 35).</summary>
    public partial class ATControlLineas
    {
        public const int PROG_ACCESOS_ARTEMIS = 9003;
        public const int PROG_INICIO_HORA_NOCTURNO = 34;
        public const int PROG_FIN_HORA_NOCTURNO = 35;
        public const int PROG_RVTAMPER_AVISA_BLOQ_TECLADO = 3900;
        public const int PROG_DIAS_DESCARGA_INICIO_FIN = 3901;
        public const int PROG_TIEMPO_PRIMERA_DESCARGA = 3902;
        public const int PROG_TIEMPO_ENTRE_DESCARGAS = 3903;
        public const int PROG_MAXREITENTOS_DESCARGA = 3904;
        public const int PROG_HORAS_AUTOCHEK = 3905;

        /// <summary>Where a terminal's own inputs start in an input-action word (input n is n - 1, as on the modules).</summary>
        public enum ProgramacionAccionConEntrada { PosEntradaTerminal = -1 }
    }
}
