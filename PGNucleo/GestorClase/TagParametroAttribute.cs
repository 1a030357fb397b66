using System;

namespace PGNucleo
{
    public partial class GestorClase
    {
        /// <summary>Marks a configuration property (or an enum value) with the parameter number that a device knows it by.</summary>
        [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
        public class TagParametroAttribute : Attribute
        {
            public int Tag { get; set; }

            public TagParametroAttribute(int tag)
            {
                Tag = tag;
            }
        }
    }
}
