/*
 * Opens the native link to the switch and starts a background reader thread that takes every
 * message off it. Replies go into _Respuestas, where EsperarRespuesta picks the one with its
 * invoke id, and call events for monitored extensions go to the listener passed to Conectar.
 * _Respuestas is shared queue, lock and monitor at once, so replies arrive only once Conectar has
 * started the reader.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace CSTA
{
    public sealed partial class CSTA
    {
        #region CONEXION

        //============================================================
        // CONECTAR
        //============================================================
        // Abre el enlace con la centralita y arranca el thread
        // de eventos. Devuelve false si el enlace no se abre.
        //============================================================

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Conectar(string ip, ICSTANotificacion notificacion)
        {
            // OpenLink receives a null-terminated ANSI copy of ip, which is freed right after the
            // call returns.
            IntPtr ipptr = Marshal.StringToHGlobalAnsi(ip);
            unsafe
            {
                this._Link = Module1.OpenLink((sbyte*)ipptr.ToPointer());
            }
            Marshal.FreeHGlobal(ipptr);
            // A negative value means failure; _Link keeps it, but no listener, flag or thread is
            // set.
            if (this._Link < 0) return false;

            this._Interface = notificacion;
            // Cleared before the thread starts, since the reader loop ends at once while _Saliendo
            // is true.
            this._Saliendo = false;
            this._ThreadEventos = new Thread(this.ThreadEventos);
            this._ThreadEventos.IsBackground = true;
            this._ThreadEventos.Start();
            this._Inicializado = true;
            return true;
        }

        //============================================================
        // ESPERAR RESPUESTA
        //============================================================
        // Espera hasta 'decimas' décimas de segundo la respuesta
        // con el invokeId pasado; null si no llega.
        //============================================================

        private unsafe ExtCstaMsg* EsperarRespuesta(int invokeId, int decimas)
        {
            // decimas counts tenths of a second: decimas = 30 sets a deadline 3000 ms from now.
            DateTime limite = DateTime.Now.AddMilliseconds(decimas * 100);
            lock (this._Respuestas)
            {
                while (true)
                {
                    while (this._Respuestas.Count > 0)
                    {
                        ExtCstaMsg* msg = (ExtCstaMsg*)this._Respuestas.Dequeue();
                        // The match is returned unfreed, so the caller owns it and must release it
                        // with ExtCstaMsg__Free.
                        if (msg->InvokeId == invokeId) return msg;
                        // Respuesta tardía de una petición anterior.
                        Module1.ExtCstaMsg__Free(msg);
                    }
                    // Recomputed on each pass because PulseAll wakes this thread for every reply,
                    // not only the awaited one.
                    int resta = (int)(limite - DateTime.Now).TotalMilliseconds;
                    if (resta <= 0) return null;
                    // Wait releases the lock while sleeping, which lets the reader enqueue, and
                    // retakes it before the queue is drained again.
                    Monitor.Wait(this._Respuestas, resta);
                }
            }
        }

        #endregion

        #region THREAD DE EVENTOS

        //============================================================
        // THREAD EVENTOS
        //============================================================
        // Lee los mensajes del enlace: las respuestas se dejan a
        // EsperarRespuesta y los eventos de llamada de una
        // extensión monitorizada se notifican al interface.
        //============================================================

        private unsafe void ThreadEventos()
        {
            while (!this._Saliendo)
            {
                ExtCstaMsg* msg = Module1.ReadMsg(this._Link, 100);
                if (msg == null) continue;
                if (msg->Type == ExtCstaMsg.Reply)
                {
                    lock (this._Respuestas)
                    {
                        // Not freed here: the continue below jumps back before the try, whose
                        // finally frees every other message.
                        this._Respuestas.Enqueue((IntPtr)msg);
                        Monitor.PulseAll(this._Respuestas);
                    }
                    continue;
                }
                try
                {
                    // Listener calls run on this reader thread, so a slow listener also holds back
                    // replies to EsperarRespuesta.
                    string extension = new string(msg->Device);
                    if (this._ExtensionesMonitorizadas.Contains(extension))
                    {
                        switch (msg->EventType)
                        {
                            case ExtCstaMsg.Delivered:
                                this._Interface.OnEstadoLlamando(extension, new string(msg->Calling), new string(msg->Called));
                                break;
                            case ExtCstaMsg.Established:
                                this._Interface.OnEstadoHablando(extension, new string(msg->Calling), new string(msg->Called));
                                break;
                            case ExtCstaMsg.ConnectionCleared:
                                this._Interface.OnEstadoReposo(extension);
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    // Un fallo del interface no termina el thread de eventos.
                }
                finally
                {
                    Module1.ExtCstaMsg__Free(msg);
                }
            }
        }

        #endregion

        /// <summary>
        /// Holds native reply pointers until a waiter returns or frees them.
        /// </summary>
        private readonly Queue<IntPtr> _Respuestas = new Queue<IntPtr>();
    }
}
