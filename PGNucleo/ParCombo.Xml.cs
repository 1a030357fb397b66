namespace PGNucleo
{
    public partial class ParCombo
    {
        /// <summary>For the XML serializer: configurations keep lists of items (NX0015's Enums).</summary>
        public ParCombo()
        {
        }
    }
}
