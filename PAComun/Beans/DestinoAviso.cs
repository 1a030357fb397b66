namespace PAComun.Beans
{
    /// <summary>A destination of a notice reduced to its actor type and ID (destinations are compared by value).</summary>
    public struct DestinoAviso
    {
        public int IDTipo { get; }

        public int ID { get; }

        public DestinoAviso(int idTipo, int id)
        {
            IDTipo = idTipo;
            ID = id;
        }
    }
}
