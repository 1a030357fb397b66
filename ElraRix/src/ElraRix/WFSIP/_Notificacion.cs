/*
 * Builds the block of native-callable function pointers that is handed to the engine. Crear treats
 * the struct's twelve IntPtr fields as one array starting at SustituirExtension and fills slot i
 * with the pointer for Delegados[i], so field order, array order and the engine's expected order
 * are one and the same.
 */
using System;
using System.Runtime.InteropServices;

namespace ElraRix.WFSIP
{
    /// <summary>
    /// Bloque que se entrega al motor con SetNotificacion: un puntero a función por cada método
    /// *Global de Module1, en este orden. Los delegados quedan en campos estáticos para que el
    /// recolector no los libere mientras el motor los llama.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct _Notificacion
    {
        /// <summary>
        /// Cdecl must match how the engine calls each pointer, and a bool return is marshaled as
        /// one byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal delegate bool DSustituirExtension(sbyte* extension, sbyte* host, sbyte* nueva);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DOnDTMF(uint IDLinea, sbyte tono, int duracion);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DOnDescolgar(uint IDLinea, sbyte* CallID);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DOnColgar(uint IDLinea, sbyte* CallID, int Razon, [MarshalAs(UnmanagedType.U1)] bool Pendiente, uint q931);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int DOnLlamando(uint IDLinea, sbyte* CallID, sbyte* Numero, sbyte* URI);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal delegate bool DOnSiguienteLinea(uint IDLinea, sbyte* Destino);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DOnRegistro(uint IDLinea, [MarshalAs(UnmanagedType.U1)] bool Correcto);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DOnFSK(uint IDLinea, uint TipoDato, byte valor);
        /// <summary>
        /// One delegate type serves Worker, OnCambioEstado and OnFinBuffer, since each takes only a
        /// line id.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DLinea(uint IDLinea);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DOnBufferAudio(uint IDLinea, int direccion, byte* buffer, int tamano, sbyte* formato);

        /// <summary>
        /// Sequential layout packs these same-size fields back to back: in a 64-bit process field i
        /// lies at offset 8 times i, so OnBufferAudio, index 11, is at offset 88.
        /// </summary>
        public IntPtr SustituirExtension, OnDTMF, OnDescolgar, OnColgar, OnLlamando, OnSiguienteLinea,
            OnRegistro, OnFSK, Worker, OnCambioEstado, OnFinBuffer, OnBufferAudio;

        /// <summary>
        /// Delegados.Length must equal the field count, twelve, because Crear writes that many
        /// consecutive slots from SustituirExtension.
        /// </summary>
        static readonly Delegate[] Delegados = {
            new DSustituirExtension(Module1.SustituirExtensionGlobal), new DOnDTMF(Module1.OnDTMFGlobal),
            new DOnDescolgar(Module1.OnDescolgarGlobal), new DOnColgar(Module1.OnColgarGlobal),
            new DOnLlamando(Module1.OnLlamandoGlobal), new DOnSiguienteLinea(Module1.OnSiguienteLineaGlobal),
            new DOnRegistro(Module1.OnRegistroGlobal), new DOnFSK(Module1.OnFSKGlobal),
            new DLinea(Module1.WorkerGlobal), new DLinea(Module1.OnCambioEstadoGlobal),
            new DLinea(Module1.OnFinBufferGlobal), new DOnBufferAudio(Module1.OnBufferAudioGlobal) };

        /// <summary>
        /// n is a local, so its field's address can be taken without a fixed statement; the filled
        /// struct is returned by value.
        /// </summary>
        internal static _Notificacion Crear()
        {
            _Notificacion n = new _Notificacion();
            IntPtr* p = &n.SustituirExtension;
            for (int i = 0; i < Delegados.Length; i++)
                p[i] = Marshal.GetFunctionPointerForDelegate(Delegados[i]);
            return n;
        }
    }
}
