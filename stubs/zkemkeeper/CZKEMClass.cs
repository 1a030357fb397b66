// Stand-in for ZKTeco's zkemkeeper COM object (coclass zkemkeeper.CZKEMClass, the Windows SDK of
// the fingerprint terminals; under Mono a COM class looks for ole32.dll). Only the members part
// 010 calls. No network: Connect_Net reaches the LectorZKTeco that a test or a try registered at
// that address and port, and every call works on that reader's users, templates, cards, work
// codes, short keys, access log and clock. Like the SDK, ReadAllUserID/ReadGeneralLogData/
// ReadTimeGLogData load a buffer that SSR_GetAllUserInfo/SSR_GetGeneralLogData then walk, and
// GetStrCardNumber gives the card of the user read last. GetLastError: 0 (also "no such data"),
// -1 not connected, -2 wrong communication password, -3 no reader at that address.
namespace zkemkeeper
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class CZKEMClass
    {
        private const string FORMATO_FECHA = "yyyy-MM-dd HH:mm:ss";
        private LectorZKTeco _Lector;
        private int _Clave;
        private int _UltimoError;
        private string _TarjetaPendiente = "0";
        private string _TarjetaLeida = "0";
        private Queue<LectorZKTeco.Usuario> _BufferUsuarios = new Queue<LectorZKTeco.Usuario>();
        private Queue<LectorZKTeco.Registro> _BufferRegistros = new Queue<LectorZKTeco.Registro>();

        public bool SetCommPassword(int CommKey)
        {
            _Clave = CommKey;
            return true;
        }

        public bool Connect_Net(string IPAdd, int Portl)
        {
            LectorZKTeco lector = LectorZKTeco.Buscar(IPAdd, Portl);
            if (lector == null) return Fallo(-3);
            if (lector.ClaveComunicacion != _Clave) return Fallo(-2);
            _Lector = lector;
            lock (lector) lector.Conexiones++;
            return Hecho();
        }

        public void Disconnect()
        {
            if (_Lector != null) lock (_Lector) _Lector.Conexiones--;
            _Lector = null;
        }

        public bool GetLastError(ref int dwErrorCode)
        {
            dwErrorCode = _UltimoError;
            return true;
        }

        private bool Hecho() { _UltimoError = 0; return true; }

        private bool Fallo(int codigo) { _UltimoError = codigo; return false; }

        /// <summary>Runs the call on the connected reader (locked), or fails with -1.</summary>
        private bool EnLector(Func<LectorZKTeco, bool> accion)
        {
            LectorZKTeco lector = _Lector;
            if (lector == null) return Fallo(-1);
            lock (lector)
            {
                _UltimoError = 0;
                return accion(lector);
            }
        }

        public bool SetDeviceTime(int dwMachineNumber) => EnLector(l => { l.DesfaseReloj = TimeSpan.Zero; return true; });

        public bool GetDeviceMAC(int dwMachineNumber, ref string sMAC)
        {
            string valor = null;
            bool r = EnLector(l => { valor = l.MAC; return true; });
            sMAC = valor;
            return r;
        }

        public bool GetSerialNumber(int dwMachineNumber, out string dwSerialNumber)
        {
            string valor = null;
            bool r = EnLector(l => { valor = l.NumeroSerie; return true; });
            dwSerialNumber = valor;
            return r;
        }

        public bool GetFirmwareVersion(int dwMachineNumber, ref string strVersion)
        {
            string valor = null;
            bool r = EnLector(l => { valor = l.Firmware; return true; });
            strVersion = valor;
            return r;
        }

        public bool GetSysOption(int dwMachineNumber, string Option, out string Value)
        {
            string valor = "";
            // Any option other than ~PIN2Width makes the call fail, whereas the SDK also answers
            // other device options.
            bool r = EnLector(l => { if (Option != "~PIN2Width") return false; valor = l.AnchoPIN2.ToString(); return true; });
            Value = valor;
            return r;
        }

        public bool EnableDevice(int dwMachineNumber, bool bFlag) => EnLector(l => { l.Habilitado = bFlag; return true; });

        /// <summary>
        /// Does nothing beyond the connection check, because changes here reach the reader's data
        /// at once. The SDK needs this call after uploads so the terminal reloads its cached data.
        /// </summary>
        public bool RefreshData(int dwMachineNumber) => EnLector(l => true);

        #region Work codes y teclas rápidas
        public bool SSR_ClearWorkCode() => EnLector(l => { l.WorkCodes.Clear(); return true; });

        public bool SSR_SetWorkCode(int AWorkCode, string Name) => EnLector(l => { l.WorkCodes[AWorkCode] = Name; return true; });

        public bool SSR_DeleteWorkCode(int PIN) => EnLector(l => l.WorkCodes.Remove(PIN));

        public bool SSR_GetWorkCode(int AWorkCode, out string Name)
        {
            string valor = "";
            bool r = EnLector(l => l.WorkCodes.TryGetValue(AWorkCode, out valor));
            Name = valor;
            return r;
        }

        public bool SSR_SetShortkey(int ShortKeyID, int ShortKeyFun, int StateCode, string StateName, int StateAutoChange, string StateAutoChangeTime)
        {
            return EnLector(l => { l.TeclasRapidas[ShortKeyID] = new LectorZKTeco.TeclaRapida { Funcion = ShortKeyFun, Estado = StateCode, Nombre = StateName, CambioAutomatico = StateAutoChange, HoraCambio = StateAutoChangeTime }; return true; });
        }

        public bool SSR_GetShortkey(int ShortKeyID, ref int ShortKeyFun, ref int StateCode, ref string StateName, ref int StateAutoChange, ref string StateAutoChangeTime)
        {
            LectorZKTeco.TeclaRapida tecla = null;
            if (!EnLector(l => l.TeclasRapidas.TryGetValue(ShortKeyID, out tecla))) return false;
            ShortKeyFun = tecla.Funcion;
            StateCode = tecla.Estado;
            StateName = tecla.Nombre;
            StateAutoChange = tecla.CambioAutomatico;
            StateAutoChangeTime = tecla.HoraCambio;
            return true;
        }
        #endregion

        #region Usuarios
        public bool ReadAllUserID(int dwMachineNumber)
        {
            return EnLector(l => { _BufferUsuarios = new Queue<LectorZKTeco.Usuario>(l.Usuarios.Values); return true; });
        }

        /// <summary>
        /// Loads nothing beyond the connection check, unlike the SDK, where it reads all templates
        /// into the PC's buffer. GetUserTmpExStr reads the reader's templates directly, so it works
        /// without this call.
        /// </summary>
        public bool ReadAllTemplate(int dwMachineNumber) => EnLector(l => true);

        public bool SSR_GetAllUserInfo(int dwMachineNumber, out string dwEnrollNumber, out string Name, out string Password, out int Privilege, out bool Enabled)
        {
            LectorZKTeco.Usuario u = null;
            bool r = EnLector(l => { if (_BufferUsuarios.Count == 0) return false; u = _BufferUsuarios.Dequeue(); return true; });
            dwEnrollNumber = u?.EnrollNumber;
            Name = u?.Nombre;
            Password = u?.Password;
            Privilege = u?.Privilegio ?? 0;
            Enabled = u?.Habilitado ?? false;
            _TarjetaLeida = u?.Tarjeta ?? "0";
            return r;
        }

        public bool GetStrCardNumber(out string ACardNumber)
        {
            ACardNumber = _TarjetaLeida;
            return _Lector != null;
        }

        public bool SetStrCardNumber(string ACardNumber)
        {
            _TarjetaPendiente = ACardNumber;
            return true;
        }

        public bool GetUserInfoEx(int dwMachineNumber, int dwEnrollNumber, out int VerifyStyle, out byte Reserved)
        {
            int estilo = 0;
            bool r = EnLector(l => { if (!l.Usuarios.TryGetValue(dwEnrollNumber.ToString(), out LectorZKTeco.Usuario u)) return false; estilo = u.EstiloVerificacion; return true; });
            VerifyStyle = estilo;
            Reserved = 0;
            return r;
        }

        public bool SetUserInfoEx(int dwMachineNumber, int dwEnrollNumber, int VerifyStyle, ref byte Reserved)
        {
            return EnLector(l => { if (!l.Usuarios.TryGetValue(dwEnrollNumber.ToString(), out LectorZKTeco.Usuario u)) return false; u.EstiloVerificacion = VerifyStyle; return true; });
        }

        public bool GetUserTmpExStr(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, out int Flag, out string TmpData, out int TmpLength)
        {
            string plantilla = null;
            bool r = EnLector(l => l.Usuarios.TryGetValue(dwEnrollNumber, out LectorZKTeco.Usuario u) && u.Plantillas.TryGetValue(dwFingerIndex, out plantilla));
            Flag = r ? 1 : 0;
            TmpData = plantilla ?? "";
            TmpLength = r ? plantilla.Length : 0;
            return r;
        }

        /// <summary>The user is made if the reader lacks it (its data follows with SSR_SetUserInfo).</summary>
        public bool SSR_SetUserTmpStr(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, string TmpData)
        {
            return EnLector(l => { Usuario(l, dwEnrollNumber).Plantillas[dwFingerIndex] = TmpData; return true; });
        }

        public bool SSR_DelUserTmpExt(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex)
        {
            return EnLector(l => l.Usuarios.TryGetValue(dwEnrollNumber, out LectorZKTeco.Usuario u) && u.Plantillas.Remove(dwFingerIndex));
        }

        /// <summary>Writes the user with the card staged by SetStrCardNumber ("0": none).</summary>
        public bool SSR_SetUserInfo(int dwMachineNumber, string dwEnrollNumber, string Name, string Password, int Privilege, bool Enabled)
        {
            return EnLector(l =>
            {
                LectorZKTeco.Usuario u = Usuario(l, dwEnrollNumber);
                u.Nombre = Name;
                u.Password = Password ?? "";
                u.Privilegio = Privilege;
                u.Habilitado = Enabled;
                u.Tarjeta = _TarjetaPendiente;
                return true;
            });
        }

        /// <summary>Backup number 12 deletes the whole user; 0-9 one finger's template.</summary>
        public bool SSR_DeleteEnrollData(int dwMachineNumber, string dwEnrollNumber, int dwBackupNumber)
        {
            // Backup numbers 10 and 11 only try to remove a template under that index, so they
            // fail here. The SDK uses them for the password and for all of the user's
            // fingerprints.
            return EnLector(l => dwBackupNumber == 12 ? l.Usuarios.Remove(dwEnrollNumber)
                : l.Usuarios.TryGetValue(dwEnrollNumber, out LectorZKTeco.Usuario u) && u.Plantillas.Remove(dwBackupNumber));
        }

        private static LectorZKTeco.Usuario Usuario(LectorZKTeco l, string enrollNumber)
        {
            if (!l.Usuarios.TryGetValue(enrollNumber, out LectorZKTeco.Usuario u)) l.Usuarios[enrollNumber] = u = new LectorZKTeco.Usuario { EnrollNumber = enrollNumber };
            return u;
        }
        #endregion

        #region Registro de accesos
        /// <summary>Loads the whole log; false (error 0) when it is empty.</summary>
        public bool ReadGeneralLogData(int dwMachineNumber)
        {
            return EnLector(l => { _BufferRegistros = new Queue<LectorZKTeco.Registro>(l.Registros.OrderBy(r => r.Fecha)); return _BufferRegistros.Count > 0; });
        }

        /// <summary>Loads the records from sTime to eTime, both included; false (error 0) when none.</summary>
        public bool ReadTimeGLogData(int dwMachineNumber, string sTime, string eTime)
        {
            DateTime desde = DateTime.ParseExact(sTime, FORMATO_FECHA, CultureInfo.InvariantCulture), hasta = DateTime.ParseExact(eTime, FORMATO_FECHA, CultureInfo.InvariantCulture);
            return EnLector(l => { _BufferRegistros = new Queue<LectorZKTeco.Registro>(l.Registros.Where(r => r.Fecha >= desde && r.Fecha <= hasta).OrderBy(r => r.Fecha)); return _BufferRegistros.Count > 0; });
        }

        public bool SSR_GetGeneralLogData(int dwMachineNumber, out string dwEnrollNumber, out int dwVerifyMode, out int dwInOutMode, out int dwYear, out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond, ref int dwWorkCode)
        {
            LectorZKTeco.Registro r = null;
            bool hay = EnLector(l => { if (_BufferRegistros.Count == 0) return false; r = _BufferRegistros.Dequeue(); return true; });
            dwEnrollNumber = r?.EnrollNumber;
            dwVerifyMode = r?.ModoVerificacion ?? 0;
            dwInOutMode = r?.Tipo ?? 0;
            DateTime f = r?.Fecha ?? default(DateTime);
            dwYear = f.Year; dwMonth = f.Month; dwDay = f.Day; dwHour = f.Hour; dwMinute = f.Minute; dwSecond = f.Second;
            if (hay) dwWorkCode = r.WorkCode;
            return hay;
        }

        /// <summary>Deletes the records up to the time given, included.</summary>
        public bool DeleteAttlogByTime(int dwMachineNumber, string sTime)
        {
            DateTime hasta = DateTime.ParseExact(sTime, FORMATO_FECHA, CultureInfo.InvariantCulture);
            return EnLector(l => { l.Registros.RemoveAll(r => r.Fecha <= hasta); return true; });
        }
        #endregion
    }
}
