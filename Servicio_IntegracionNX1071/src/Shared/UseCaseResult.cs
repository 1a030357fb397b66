/*
 * Collects distinct integer results in the order they were first added; adding a value already
 * present does nothing.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Shared
{
    public partial class UseCaseResult
    {
        private List<int> _ValueList = new List<int>();

        public UseCaseResult()
        {
        }

        public UseCaseResult(int value)
        {
            SetResult(value);
        }

        public void SetResult(int value)
        {
            if (_ValueList.Contains(value)) return;
            _ValueList.Add(value);
        }

        /// <summary>
        /// Example: merging {2, 3} into {1, 2} gives {1, 2, 3}.
        /// </summary>
        public void SetResults(UseCaseResult newValues)
        {
            foreach (int valor in newValues._ValueList)
            {
                SetResult(valor);
            }
        }

        public bool ContainsResult(int value)
        {
            return _ValueList.Contains(value);
        }
    }
}
