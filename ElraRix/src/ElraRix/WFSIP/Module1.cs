/*
 * Exposes a native library named WFSIP to managed code through cdecl P/Invoke entry points. They
 * cover line creation, registration, calls, bridging, audio buffers, WAV playback, tones, DTMF and
 * FSK. The *Global methods run in the other direction: each takes a line identifier, finds the
 * line with VoIP.LineaVoIP.DaLineaPorID, and forwards the native arguments to that line's matching
 * On* method. Strings arriving as sbyte* are turned into managed strings before the call.
 * Exceptions are passed to Excepcion instead of being thrown back to the caller.
 * SustituirExtensionGlobal and OnSiguienteLineaGlobal return text by copying it as ANSI bytes,
 * with a zero terminator, into a buffer the caller supplies.
 */
namespace ElraRix.WFSIP
{
    /// <summary>
    /// Only static members, so the class is used as a namespace for the native declarations and the
    /// callbacks.
    /// </summary>
    internal class Module1
    { 
        /// <summary>
        /// Every import sets SetLastError, so Marshal.GetLastWin32Error read right after a call
        /// returns the error the marshaller saved for it. SuppressUnmanagedCodeSecurity skips the
        /// code-access security stack walk on each call. sbyte* and byte* arguments are raw
        /// addresses, so the caller must keep that memory valid and fixed until the call returns.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern unsafe void SetInterface(sbyte* Param0);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern int GetInitError();

        /// <summary>
        /// Returns a raw pointer into native memory. To read it as text, wrap it with new
        /// string(sbyte*), which stops at the first zero byte.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern unsafe sbyte* Registro(int Param0);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern int CuentaRegistros();

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void StopSIP();

        /// <summary>
        /// Marshalling the return as U1 means the native function returns a single byte, and any
        /// nonzero value becomes true.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern bool InitSIP();

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern bool IsInited();

        /// <summary>
        /// The U1 attribute on a bool argument sends it as one byte, 1 for true and 0 for false,
        /// instead of the default four-byte Win32 BOOL.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void SetCapturarAudio(uint Param0, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool Param1);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void DesRegistrar(uint Param0);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void EnviarDTMFOutOfBand(uint Param0, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool Param1);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void SetVolFSK(uint Param0, float Param1);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void SetVol(uint Param0, float Param1);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void SetTXAudio(uint Param0, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool Param1);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void DetectarFSK(uint Param0, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool Param1);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern unsafe void GeneraFSK(uint Param0, byte* Param1, uint Param2, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool Param3);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern bool BufferTerminado(uint Param0);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void StopBuffer(uint Param0);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern unsafe void ReproducirBuffer(uint Param0, byte* Param1, int Param2, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool Param3);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern unsafe void AnadirBloqueBuffer(uint Param0, byte* Param1, int Param2);

        /// <summary>
        /// Both trailing bool arguments and the return value are marshalled as single bytes.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern unsafe bool ReproducirWav(uint Param0, sbyte* Param1, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool Param2, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool Param3);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern int Estado(uint Param0);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void GeneraSilencio(uint Param0, int Param1);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void GeneraTono(uint Param0, double Param1, int Param2);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void DtmfPut(uint Param0, sbyte Param1, int Param2);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern unsafe bool Transfer(uint Param0, sbyte* Param1);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void DesconectarLineaPuente(uint Param0);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void ConectarLineaPuente(uint Param0, uint Param1);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void DescolgarEntrante(uint Param0);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void Colgar(uint Param0);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern unsafe bool SuplantarExtension(uint Param0, sbyte* Param1);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern unsafe bool Llamar(uint Param0, sbyte* Param1, sbyte* Param2);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void Finalizar(uint Param0);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern unsafe bool Registrar(uint Param0, sbyte* Param1, sbyte* Param2, sbyte* Param3, sbyte* Param4);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        public static extern bool EstaRegistrada(uint Param0);

        /// <summary>
        /// Returns a uint, the same type that the other entry points and every callback below take
        /// as their first argument.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern unsafe uint CrearLinea(int Param0, sbyte* Param1);

        /// <summary>
        /// Receives a pointer to a _Notificacion value. The struct is passed by address, so its
        /// memory has to stay valid for the whole call.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern unsafe void SetNotificacion(_Notificacion* Param0);

        [global::System.Runtime.InteropServices.DllImport("WFSIP", SetLastError = true, CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [global::System.Security.SuppressUnmanagedCodeSecurity]
        public static extern void Inicializar();

        /// <summary>
        /// Writes into nueva only when the substitution succeeds. The buffer must hold at least
        /// extensionNueva.Length + 1 bytes, because the copy has no size argument to check against.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        internal static unsafe bool SustituirExtensionGlobal(sbyte* @extension, sbyte* host, sbyte* nueva)
        {
            int i;
            bool resultado;

            string extensionNueva = null;
            // With no substitution object, false is returned and nueva is left as it was.
            if (VoIP.Proxy.Sustitucion == null)
            {
                resultado = false;
            }
            else
            {
                // Starts as an empty string because it goes in by ref, and SustituirExtension may
                // replace it.
                extensionNueva = "";
                try
                {
                    // Both native strings are read up to their first zero byte to build the
                    // managed arguments.
                    bool sustituida = VoIP.Proxy.Sustitucion.SustituirExtension(new string(@extension), new string(host), ref extensionNueva);
                    if (sustituida)
                    {
                        // StringToHGlobalAnsi allocates unmanaged memory holding the ANSI bytes
                        // plus a terminator. The FreeHGlobal call after the copy releases that
                        // block.
                        global::System.IntPtr bloque = global::System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(extensionNueva);
                        sbyte* ptr = (sbyte*)(void*)bloque;
                        // The copy stops at the first zero byte or after extensionNueva.Length bytes,
                        // whichever comes first. For example, "204" copies 3 bytes, then the
                        // terminator below is written at nueva[3].
                        for (i = 0; *(ptr + i) != 0 && i < extensionNueva.Length; i++)
                        {
                            *(nueva + i) = *(ptr + i);
                        }
                        *(nueva + i) = 0;
                        // ptr and bloque hold the same address, so this frees the block allocated
                        // by StringToHGlobalAnsi.
                        global::System.Runtime.InteropServices.Marshal.FreeHGlobal((nint)(void*)ptr);
                    }
                    // When SustituirExtension returns false, this false is passed on and nueva is
                    // not written.
                    resultado = sustituida;
                }
                catch (global::System.Exception)
                {
                    // Any exception gives false, whether it comes from the substitution call or
                    // from the copy.
                    resultado = false;
                }
            }
            return resultado;

        }

        /// <summary>
        /// Hands a callback's exception to its line. When the line is not found either, the
        /// exception is dropped, so it never returns into the native caller.
        /// </summary>
        private static void Excepcion(uint IDLinea, global::System.Exception excepcion)
        {
            try
            {
                // A throw from OnExcepcion itself also ends up in the empty catch below.
                VoIP.LineaVoIP.DaLineaPorID(IDLinea).OnExcepcion(excepcion);
            }
            catch (global::System.Exception)
            {
            }
        }

        /// <summary>
        /// Callback for a DTMF tone on a line. The digit arrives as one signed byte and is cast
        /// straight to char.
        /// </summary>
        internal static void OnDTMFGlobal(uint IDLinea, sbyte tono, int duracion)
        {
            try
            {
                // In the default unchecked context, values 0 to 127 map to the same char, so 0x35
                // becomes '5'. Negative bytes sign-extend: -1 becomes U+FFFF.
                VoIP.LineaVoIP.DaLineaPorID(IDLinea).OnDTMF((char)tono, duracion);
            }
            catch (global::System.Exception excepcion)
            {
                Excepcion(IDLinea, excepcion);
            }

        }

        /// <summary>
        /// CallID is copied into a managed string before OnDescolgar runs, so the line never holds
        /// the native pointer.
        /// </summary>
        internal static unsafe void OnDescolgarGlobal(uint IDLinea, sbyte* CallID)
        {
            try
            {
                VoIP.LineaVoIP.DaLineaPorID(IDLinea).OnDescolgar(new string(CallID));
            }
            catch (global::System.Exception excepcion)
            {
                Excepcion(IDLinea, excepcion);
            }

        }

        /// <summary>
        /// Pendiente arrives as a one-byte bool. q931 is passed to the line unchanged.
        /// </summary>
        internal static unsafe void OnColgarGlobal(uint IDLinea, sbyte* CallID, int Razon, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool Pendiente, uint q931)
        {
            try
            {
                // The int reason is cast to CallEndReason without a range check. A value with no
                // named member still reaches OnColgar as that number.
                VoIP.LineaVoIP.DaLineaPorID(IDLinea).OnColgar(new string(CallID), (VoIP.LineaVoIP.CallEndReason)Razon, Pendiente, q931);
            }
            catch (global::System.Exception excepcion)
            {
                Excepcion(IDLinea, excepcion);
            }

        }

        /// <summary>
        /// The native caller receives OnLlamando's enum result as an int.
        /// </summary>
        internal static unsafe int OnLlamandoGlobal(uint IDLinea, sbyte* CallID, sbyte* Numero, sbyte* URI)
        {
            // Stays 0 if the lookup or OnLlamando throws, so 0 is what the native side sees on
            // failure.
            int result = default;
            try
            {
                result = (int)VoIP.LineaVoIP.DaLineaPorID(IDLinea).OnLlamando(new string(CallID), new string(Numero), new string(URI));
            }
            catch (global::System.Exception excepcion)
            {
                Excepcion(IDLinea, excepcion);
            }
            return result;

        }

        /// <summary>
        /// Returns true only when the line reports a destination. In that case the text is copied
        /// into Destino, which must hold at least textoDestino.Length + 1 bytes.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        internal static unsafe bool OnSiguienteLineaGlobal(uint IDLinea, sbyte* Destino)
        {
            string textoDestino = null;
            bool hayDestino = false;

            try
            {
                hayDestino = VoIP.LineaVoIP.DaLineaPorID(IDLinea).OnSiguienteLinea(out textoDestino);
                if (!hayDestino)
                {
                    // Returning here skips the copy below, so textoDestino is only converted when the line
                    // reported a destination.
                    return hayDestino;
                }
            }
            catch (global::System.Exception excepcion)
            {
                // A failure in the lookup or in OnSiguienteLinea is reported to the line and
                // answered with false, leaving Destino unwritten.
                Excepcion(IDLinea, excepcion);
                return false;
            }

            // This conversion and copy run outside the try above, so an exception raised here is
            // not routed to Excepcion.
            global::System.IntPtr bloque = global::System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(textoDestino);
            sbyte* ptr = (sbyte*)(void*)bloque;
            int i;
            // Same bounded copy as in SustituirExtensionGlobal. For example, "9001" copies 4 bytes
            // and puts the terminator at Destino[4].
            for (i = 0; *(ptr + i) != 0 && i < textoDestino.Length; i++)
            {
                *(Destino + i) = *(ptr + i);
            }
            *(Destino + i) = 0;
            // Releases the unmanaged block from StringToHGlobalAnsi once its bytes have been
            // copied into Destino.
            global::System.Runtime.InteropServices.Marshal.FreeHGlobal((nint)(void*)ptr);
            return hayDestino;

        }

        /// <summary>
        /// Correcto arrives as a single byte and is forwarded to OnRegistro as the registration
        /// outcome.
        /// </summary>
        internal static void OnRegistroGlobal(uint IDLinea, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool Correcto)
        {
            try
            {
                VoIP.LineaVoIP.DaLineaPorID(IDLinea).OnRegistro(Correcto);
            }
            catch (global::System.Exception excepcion)
            {
                Excepcion(IDLinea, excepcion);
            }

        }

        /// <summary>
        /// Callback for one FSK value. The data kind and a single byte are forwarded to the line.
        /// </summary>
        internal static void OnFSKGlobal(uint IDLinea, uint TipoDato, byte valor)
        {
            try
            {
                // TipoDato goes through int before the enum cast. In the unchecked context, values
                // above int.MaxValue wrap negative, so 0xFFFFFFFF becomes -1.
                VoIP.LineaVoIP.DaLineaPorID(IDLinea).OnFSK((VoIP.LineaVoIP.DatoFSK)(int)TipoDato, valor);
            }
            catch (global::System.Exception excepcion)
            {
                Excepcion(IDLinea, excepcion);
            }

        }

        /// <summary>
        /// Unlike the other callbacks, a failed lookup here is ignored silently instead of being
        /// passed to Excepcion.
        /// </summary>
        internal static void WorkerGlobal(uint IDLinea)
        {
            VoIP.LineaVoIP linea = null;
            try
            {
                linea = null;
                try
                {
                    // The inner try catches only lookup failures. Worker is called only when a
                    // line was found.
                    linea = VoIP.LineaVoIP.DaLineaPorID(IDLinea);
                }
                catch (global::System.Exception)
                {
                }
                if (linea != null)
                {
                    linea.Worker();
                }
            }
            catch (global::System.Exception excepcion)
            {
                // Only exceptions from Worker reach this point. Excepcion looks the line up again
                // before reporting.
                Excepcion(IDLinea, excepcion);
            }

        }

        /// <summary>
        /// Carries no data beyond the line identifier. Reading the new state is left to
        /// OnCambioEstado.
        /// </summary>
        internal static void OnCambioEstadoGlobal(uint IDLinea)
        {
            try
            {
                VoIP.LineaVoIP.DaLineaPorID(IDLinea).OnCambioEstado();
            }
            catch (global::System.Exception excepcion)
            {
                Excepcion(IDLinea, excepcion);
            }

        }

        /// <summary>
        /// Forwards a buffer-finished notice for the line to OnFinBuffer, with exceptions routed
        /// through Excepcion as in the other callbacks.
        /// </summary>
        internal static void OnFinBufferGlobal(uint IDLinea)
        {
            try
            {
                VoIP.LineaVoIP.DaLineaPorID(IDLinea).OnFinBuffer();
            }
            catch (global::System.Exception excepcion)
            {
                Excepcion(IDLinea, excepcion);
            }

        }

        /// <summary>
        /// The audio pointer and tamano are handed to OnBufferAudio without copying, so the line
        /// reads the native memory directly. Only formato is converted to a managed string.
        /// </summary>
        internal static unsafe void OnBufferAudioGlobal(uint IDLinea, int direccion, byte* buffer, int tamano, sbyte* formato)
        {
            try
            {
                // direccion is passed through as a plain int, with no conversion or check here.
                VoIP.LineaVoIP.DaLineaPorID(IDLinea).OnBufferAudio(direccion, buffer, tamano, new string(formato));
            }
            catch (global::System.Exception excepcion)
            {
                Excepcion(IDLinea, excepcion);
            }

        }
    }
}
