namespace PGNucleo.LibChunghwa
{
    public static class ExtensionesNullable
    {
        /// <summary>The value as its nullable type.</summary>
        public static T? ToNullable<T>(this T valor) where T : struct => valor;
    }
}
