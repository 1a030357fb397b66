/*
 * Wraps a CSTA link held as an integer handle. Requests to start or stop monitoring an extension
 * go out through Module1, and each one waits for its reply under a shared mutex, so these methods
 * never have two requests outstanding at once. The class records which extensions it has asked to
 * monitor. Desconectar stops the event thread before sending quit on the link. An
 * ICSTANotificacion field holds the receiver of calling, talking and idle callbacks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace CSTA
{
    //============================================================
    // C L A S E   C S T A
    //============================================================

    public sealed partial class CSTA
    {
        //************************************************************
        //** M E T O D O S   D E L   T H R E A D   D E   E V E N T O S
        //************************************************************

        #region THREAD DE EVENTOS

        //============================================================
        // C S T A
        // Constructor
        //============================================================

        public CSTA()
        {
            // The mutex serializes link requests and disconnection. _Inicializado starts false, so
            // Desconectar does nothing until that flag is set.
            this._Lock = new Mutex();
            this._ThreadEventos = null;
            this._Interface = null;
            this._Inicializado = false;
            this._ExtensionesMonitorizadas = new List<string>();
        }

        //============================================================
        // DESCONECTAR
        //============================================================

        public void Desconectar()
        {
            // Without a link ever opened there is no event thread to stop.
            if (!this._Inicializado) return;
            // Holding the mutex makes shutdown wait for any Monitorizar or FinMonitorizar request
            // still waiting for its reply.
            this._Lock.WaitOne();
            this._Saliendo = true;
            // After _Saliendo is raised, the thread gets up to 2000 ms to finish; only then is it
            // aborted.
            this._ThreadEventos.Join(2000);
            if(this._ThreadEventos.IsAlive == true) this._ThreadEventos.Abort();
            _Lock.ReleaseMutex();
            // Quit is sent only after the lock is released and the event thread has been joined or
            // aborted.
            Module1.SendQuit(this._Link);
        }

        #endregion

        #region MONITORIZACION

        //============================================================
        // MONITORIZAR
        //============================================================
        // Activa la monitorización de la extensión pasada
        // como parámetro.
        //============================================================

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Monitorizar(string extension)
        {
            // Checking first keeps each extension in the list at most once, even when monitoring
            // is requested twice.
            if (!_ExtensionesMonitorizadas.Contains(extension))
                _ExtensionesMonitorizadas.Add(extension);

            IntPtr extensionptr;
            // The native call takes an ANSI char pointer, so the string is copied to unmanaged
            // memory and freed right after sending.
            extensionptr = Marshal.StringToHGlobalAnsi(extension);
            int invokeId;
            unsafe
            {
                sbyte * strptr = (sbyte*)extensionptr.ToPointer();
                // The lock spans both the send and the wait, so the reply for this invoke id is
                // awaited before another request can go out.
                this._Lock.WaitOne();
                invokeId = (int)Module1.SendMonitorStart(
                    _Link, // description
                    strptr, // extension
                    0,
                    0,
                    0,
                    0
                    );

                Marshal.FreeHGlobal((IntPtr)strptr);
                ExtCstaMsg* msg;
                msg = this.EsperarRespuesta(invokeId, 10);
                this._Lock.ReleaseMutex();
                // A null reply counts as failure; any other reply is freed and gives true without
                // its content being inspected.
                if (msg == null) return false;
                Module1.ExtCstaMsg__Free(msg);
                msg = null;
            }
            return true;
        }
        public void FinMonitorizar(string extension)
        {
            // Removal comes first and does nothing for an unlisted extension. The reply to the
            // stop request is freed but not checked, so callers get no result.
            _ExtensionesMonitorizadas.Remove(extension);
            IntPtr extensionptr;
            extensionptr = Marshal.StringToHGlobalAnsi(extension);
            int invokeId;
            unsafe
            {
                ExtCstaMsg* msg;
                sbyte * strptr = (sbyte*)extensionptr.ToPointer();
                this._Lock.WaitOne();
                invokeId = (int)Module1.SendMonitorStop(
                    _Link, 
                    strptr, // extension
                    0,
                    0,
                    0
                    );

                Marshal.FreeHGlobal((IntPtr)strptr);
                msg = this.EsperarRespuesta(invokeId, 10);
                this._Lock.ReleaseMutex();
                if (msg != null) Module1.ExtCstaMsg__Free(msg);
                msg = null;
            }
        }
        #endregion

        /// <summary>
        /// Handle passed to every Module1 call.
        /// </summary>
        private int _Link;
        private Thread _ThreadEventos;
        private Mutex _Lock;
        private ICSTANotificacion _Interface;
        private Boolean _Inicializado;
        private List<string> _ExtensionesMonitorizadas;
        private Boolean _Saliendo;
    }

    /// <summary>
    /// Receiver of per-extension state changes: calling and talking carry llamante and marcado,
    /// while reposo carries only the extension.
    /// </summary>
    public interface ICSTANotificacion
    {
        void OnEstadoLlamando(string extension, string llamante, string marcado);
        void OnEstadoHablando(string extension, string llamante, string marcado);
        void OnEstadoReposo(string extension);
    }
}
