/*
 * Bridges COM connection-point events to .NET delegates for the two events OnEnrollEvent and
 * OnCaptureEvent. The provider is built on an object that must implement
 * IConnectionPointContainer. When a handler is added and no connection point is held, it looks one
 * up by a fixed interface ID. Each added handler gets its own sink helper, which is advised on
 * that point and kept in a list together with the cookie Advise returned. The COM object calls the
 * sink, and the sink forwards the int argument to its one delegate. Removing a handler unadvises
 * its sink by cookie, and removing the last sink releases the connection point, so the next add
 * looks it up again. Every add and remove locks on the provider instance.
 */
#pragma warning disable 1591

namespace BrariVia
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    /// <summary>
    /// Each sink is given exactly one delegate by the provider and the other stays null, so a sink
    /// added for enroll ignores capture calls. ClassInterfaceType.None exposes only the event
    /// interface to COM.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IUCBioBSPEvents_SinkHelper : _IUCBioBSPEvents
    {
        public _IUCBioBSPEvents_OnEnrollEventEventHandler m_OnEnrollEventDelegate;
        public _IUCBioBSPEvents_OnCaptureEventEventHandler m_OnCaptureEventDelegate;
        /// <summary>
        /// Cookie returned by Advise for this sink; Unadvise needs it to detach exactly this sink.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// With no delegate set the call returns without doing anything.
        /// </summary>
        public void OnEnrollEvent(int a)
        {
            if (m_OnEnrollEventDelegate != null)
            {
                m_OnEnrollEventDelegate(a);
                return;
            }
        }
        
        public void OnCaptureEvent(int a)
        {
            if (m_OnCaptureEventDelegate != null)
            {
                m_OnCaptureEventDelegate(a);
                return;
            }
        }
        
        /// <summary>
        /// Internal, so only this assembly creates sinks; every sink starts with no cookie and no
        /// delegates.
        /// </summary>
        internal _IUCBioBSPEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnEnrollEventDelegate = null;
            m_OnCaptureEventDelegate = null;
        }
    }
    
    internal sealed partial class _IUCBioBSPEvents_EventProvider : _IUCBioBSPEvents_Event, IDisposable
    {
        /// <summary>
        /// Set once by the constructor and kept for later Init calls after the connection point has
        /// been released.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// List of advised sinks; it is null before the first Init and again after the last sink is
        /// removed.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means not connected, which makes the next add call Init.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        
        private void Init()
        {
            IConnectionPoint puntoConexion;
            // The byte array forms the interface ID of the outgoing event interface whose
            // connection point is requested.
            Guid idEventos = new Guid(new byte[] {220, 25, 169, 86, 0, 224, 118, 71, 165, 0, 74, 91, 3, 157, 29, 131}
            );
            m_ConnectionPointContainer.FindConnectionPoint(ref idEventos, out puntoConexion);
            m_ConnectionPoint = puntoConexion;
            // A fresh list replaces any earlier one, because Init only runs when no connection
            // point is held.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
            return;
        }
        
        public void add_OnEnrollEvent(_IUCBioBSPEvents_OnEnrollEventEventHandler h)
        {
            // Locks on the provider instance itself, so adds and removes for both events are
            // serialized with each other.
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUCBioBSPEvents_SinkHelper sinkHelper = new _IUCBioBSPEvents_SinkHelper();
                int cookie = 0;
                // Advise runs before the delegate is stored, so an event raised in between reaches
                // a sink whose delegate is still null and is dropped.
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnEnrollEventDelegate = h;
                // The sink is recorded only after Advise returns; if Advise throws, nothing is
                // added and the finally block still releases the lock.
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
            return;
        }

        /// <summary>
        /// Removes at most one sink, the first whose enroll delegate matches; a handler that was
        /// never added, or a null list, leaves everything unchanged.
        /// </summary>
        public void remove_OnEnrollEvent(_IUCBioBSPEvents_OnEnrollEventEventHandler h)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int helperNum = m_aEventSinkHelpers.Count;
                    int i = 0;
                    if (0 < helperNum)
                    {
                        for (; ; )
                        {
                            _IUCBioBSPEvents_SinkHelper sinkHelper = ((_IUCBioBSPEvents_SinkHelper)(m_aEventSinkHelpers[i]));
                            // Delegate Equals compares target and method, so a separately created
                            // delegate for the same method on the same object still matches.
                            if ((sinkHelper.m_OnEnrollEventDelegate != null) && (sinkHelper.m_OnEnrollEventDelegate.Equals(h) == true))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // helperNum is the count before RemoveAt: with one sink, helperNum
                                // is 1 and the connection is torn down; with two sinks, helperNum
                                // is 2 and the connection stays.
                                if (helperNum <= 1)
                                {
                                    // Clearing both fields returns the provider to its initial
                                    // state, so the next add calls Init and finds the connection
                                    // point again.
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            i = i + 1;
                            if (!(i < helperNum)) break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
            return;
        }
        
        /// <summary>
        /// Same steps as add_OnEnrollEvent, but the new sink gets only the capture delegate.
        /// </summary>
        public void add_OnCaptureEvent(_IUCBioBSPEvents_OnCaptureEventEventHandler h)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUCBioBSPEvents_SinkHelper sinkHelper = new _IUCBioBSPEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnCaptureEventDelegate = h;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
            return;
        }

        /// <summary>
        /// Sinks added for enroll have a null capture delegate, so this loop can never remove them.
        /// </summary>
        public void remove_OnCaptureEvent(_IUCBioBSPEvents_OnCaptureEventEventHandler h)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_aEventSinkHelpers != null)
                {
                    int helperNum = m_aEventSinkHelpers.Count;
                    int i = 0;
                    if (0 < helperNum)
                    {
                        for (; ; )
                        {
                            _IUCBioBSPEvents_SinkHelper sinkHelper = ((_IUCBioBSPEvents_SinkHelper)(m_aEventSinkHelpers[i]));
                            if ((sinkHelper.m_OnCaptureEventDelegate != null) && (sinkHelper.m_OnCaptureEventDelegate.Equals(h) == true))
                            {
                                m_aEventSinkHelpers.RemoveAt(i);
                                m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if (helperNum <= 1)
                                {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            i = i + 1;
                            if (!(i < helperNum)) break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
            return;
        }
        
        /// <summary>
        /// The cast throws if container does not implement IConnectionPointContainer; no connection
        /// point is looked up until the first handler is added.
        /// </summary>
        public _IUCBioBSPEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = ((IConnectionPointContainer)(container));
        }

        public void Dispose()
        {
            typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
}

#pragma warning restore 1591
