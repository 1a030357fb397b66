using System;

namespace PGNucleo
{
    public partial class GestorClase
    {
        /// <summary>Shows a configuration property as a combo whose items are the list in the property Origen
        /// (DisplayMember shown, ValueMember stored).</summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class ComboAttribute : Attribute
        {
            public string Origen { get; }

            public string DisplayMember { get; }

            public string ValueMember { get; }

            public ComboAttribute(string origen, string displayMember, string valueMember)
            {
                Origen = origen;
                DisplayMember = displayMember;
                ValueMember = valueMember;
            }
        }
    }
}
