using System.Windows.Forms;

namespace PGNucleo
{
    /// <summary>An item of a combo: the text it shows and the value it stands for (DisplayMember "Texto", ValueMember "Valor").</summary>
    public partial class ParCombo
    {
        public string Texto { get; set; }

        public object Valor { get; set; }

        public ParCombo(string texto, object valor)
        {
            Texto = texto;
            Valor = valor;
        }

        public override string ToString()
        {
            return Texto;
        }

        /// <summary>The combo's item whose value equals valor, or null.</summary>
        public static ParCombo BuscarPorValor(ComboBox combo, object valor)
        {
            foreach (object item in combo.Items)
            {
                ParCombo par = item as ParCombo;
                if (par != null && Equals(par.Valor, valor))
                    return par;
            }
            return null;
        }
    }
}
