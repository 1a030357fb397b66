using Servicio_IntegracionNX1071.Avisos.Aplicacion.UseCases.Enum;

namespace Servicio_IntegracionNX1071.Shared
{
    /// <summary>The result codes that the repositories and use cases set and test (plain ints, so with or without a cast).</summary>
    public partial class UseCaseResult
    {
        public static class Result
        {
            public const int None = 0;
            public const int AllFine = 1;
            public const int Removed = 2;
            public const int Error = 3;
        }

        /// <summary>What the notice repository answers to a new alarm or task: a known ID is what the use cases test
        /// as ITEM_ALREADY_EXISTS, so a repeated alarm or task is not sent again.</summary>
        public static class Results
        {
            public const int OK = (int)UseCaseAlarmResult.ITEM_OK;
            public const int Error = (int)UseCaseAlarmResult.ITEM_ALREADY_EXISTS;
        }

        public static class ResultadoUsoCasos
        {
            public const int OK = 1;
            public const int EXCEPCION = 3;
        }

        public static class Codes
        {
            public const int OK = 1;
            public const int RepositoryEmpty = 4;
        }
    }
}
