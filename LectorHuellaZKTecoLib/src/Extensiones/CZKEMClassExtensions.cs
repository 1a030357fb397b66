/*
 * Extension helpers over the zkemkeeper SDK object. One reads the PIN2Width system option as an
 * integer; the other disables the device for the lifetime of a disposable guard.
 */
using System;
using zkemkeeper;

namespace LectorHuellaZKTecoLib.Extensiones
{
    internal static class CZKEMClassExtensions
    {
        internal static int GetPIN2Width(this CZKEMClass axCZKEM, int dwMachineNumber)
        {
            string value;
            axCZKEM.GetSysOption(dwMachineNumber, "~PIN2Width", out value);
            // Convert.ToInt32 returns 0 for a null string and throws FormatException for
            // non-numeric text.
            return Convert.ToInt32(value);
        }

        internal static DispositivoBloqueado BloquearDispositivo(this CZKEMClass axCZKEM, int dwMachineNumber)
        {
            return new DispositivoBloqueado(axCZKEM, dwMachineNumber);
        }

        /// <summary>
        /// Disables the device in its constructor and enables it again in Dispose. Used in a using
        /// block, re-enabling also happens when the body throws.
        /// </summary>
        internal class DispositivoBloqueado : IDisposable
        {
            private readonly CZKEMClass _axCZKEM;
            private readonly int _dwMachineNumber;

            internal DispositivoBloqueado(CZKEMClass axCZKEM, int dwMachineNumber)
            {
                this._axCZKEM = axCZKEM;
                this._dwMachineNumber = dwMachineNumber;
                this._axCZKEM.EnableDevice(this._dwMachineNumber, false);
            }

            public void Dispose()
            {
                this._axCZKEM.EnableDevice(this._dwMachineNumber, true);
            }
        }

    }

}
