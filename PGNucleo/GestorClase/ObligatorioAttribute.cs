using System;

namespace PGNucleo
{
    public partial class GestorClase
    {
        /// <summary>Marks a configuration property that the form asks to be filled in (the field's Obligatorio).</summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class ObligatorioAttribute : Attribute
        {
            public bool Obligatorio { get; set; }

            public ObligatorioAttribute(bool obligatorio)
            {
                Obligatorio = obligatorio;
            }
        }
    }
}
