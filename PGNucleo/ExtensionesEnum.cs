using System;

namespace PGNucleo
{
    public static class ExtensionesEnum
    {
        /// <summary>The value's translated name (PAComun resource "Type_Value"), else its own name.</summary>
        public static string ToStringTrans(this Enum valor)
        {
            return PAComun.Properties.Resources.ResourceManager.GetString(valor.GetType().Name + "_" + valor) ?? valor.ToString();
        }
    }
}
