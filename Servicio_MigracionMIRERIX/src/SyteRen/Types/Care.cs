namespace SyteRen.Types
{
    /// <summary>A care of the API (the migrator keeps a list of them).</summary>
    public class Care
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
