namespace Servicio_Telefonia
{
    /// <summary>The shorter forms in which the drivers queue teleprogramming jobs (no job row, no mask, the terminal's own parameter).</summary>
    public partial class ATControlLineas
    {
        internal bool Teleprogramar(int IDTerminal, int parametro, string valor = "") => Teleprogramar(IDTerminal, parametro, valor, null);

        internal bool TeleprogramarMascara(int IDTerminal, int parametro, string valor, string mascara) => TeleprogramarMascara(IDTerminal, parametro, valor, mascara, null);

        public bool TeleLeer(int IDTerminal, int parametro) => TeleLeer(IDTerminal, parametro, IDTerminal);
    }
}
