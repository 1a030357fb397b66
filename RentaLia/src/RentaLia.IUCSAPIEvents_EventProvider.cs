namespace RentaLia
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections; 
    
    internal sealed partial class IUCSAPIEvents_EventProvider : IUCSAPIEvents_Event, IDisposable
    {
        //Reference to the server's connection point container
        private IConnectionPointContainer m_ConnectionPointContainer;
        
        //To keep track of this instance's eventsink(s)
        private ArrayList m_aEventSinkHelpers;
        
        //Reference to the server's connection point
        private IConnectionPoint m_ConnectionPoint;
        
        //Initializes the connection point container & Connection point
        private void Init()
        {
            // Init runs only from an add_ method, under the instance lock, when m_ConnectionPoint
            // is null. That happens on the first subscription, and again after the last sink of
            // any event kind was removed and the connection point released. Each run starts a new,
            // empty sink list.
            IConnectionPoint pCP = null;
            
            //Locate the server's connection point for the IUCSAPIEvents events
            System.Guid IID_IUCSAPIEvents= new System.Guid(new byte[]{0x72,0x5E,0x75,0x37,0xEF,0xBD,0x89,0x47,0x8A,0xBF,0x09,0xE0,0xA8,0xF8,0xAE,0x57});
        // The interface ID is passed by ref because FindConnectionPoint takes it by reference. The
        // ComTypes declaration has no PreserveSig, so a failure HRESULT from the container, such
        // as no connection point for this ID, is thrown as an exception. The calling add_ method
        // then fails with m_ConnectionPoint still null, and its finally block releases the lock.
        m_ConnectionPointContainer.FindConnectionPoint(ref IID_IUCSAPIEvents, out pCP);  
          
            // m_ConnectionPoint is set before the list is created. Every add_ method uses both
            // right after Init returns, so Init must leave them non-null together.
            m_ConnectionPoint = pCP;
            
            //Create the ArrayList to keep track of event sink(s)
            m_aEventSinkHelpers = new ArrayList();
        }
    
        //Called by the hosting application to attach delegates to this provider
        public void add_EventPrivateMessage(IUCSAPIEvents_EventPrivateMessageEventHandler pHandler)
        {
            // Subscribes one handler for EventPrivateMessage. Each call advises its own sink, so
            // adding the same handler twice gives two sinks, two cookies and two invocations per
            // event.
            try
            {
                // The lock object is the provider instance and is shared by every add_ and remove_
                // method. Subscription changes for all event kinds are therefore serialized with
                // each other and with Init.
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                // A sink carries one delegate, and its other delegate fields stay unset. This is
                // how the remove_ methods tell sinks of different event kinds apart in the one
                // shared list.
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                // Advise hands back the cookie that names this one connection on the server.
                // Unadvise accepts nothing else, so the cookie has to be kept on the sink.
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                // Reached only after Advise succeeded. If Advise throws, the sink never enters the
                // list and the finally block still releases the lock.
                oSink.m_dwCookie = dwCookie;
                
                // pHandler is stored without a check, and remove_EventPrivateMessage later
                // compares against exactly this value with Equals.
                oSink.m_EventPrivateMessageDelegate = pHandler;
                
                // The sink enters the list only after its cookie and delegate are both set, so a
                // remove_ call that takes the lock next sees a complete entry.
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                // Exit in finally keeps the lock from being held after Init, Advise or the list
                // Add throws.
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventPrivateMessage(IUCSAPIEvents_EventPrivateMessageEventHandler pHandler)
        {
            // Removes at most one EventPrivateMessage sink whose delegate equals pHandler. A
            // handler that was never added, or a call made while the list is null, changes nothing
            // and throws nothing.
            try
            {
                // Same instance lock as the add_ methods, so the list cannot change between
                // counting, searching and RemoveAt.
                System.Threading.Monitor.Enter(this);
                
                // The list is null before the first add and after the last sink was released, and
                // there is nothing to search then.
                if (m_aEventSinkHelpers != null)
                {
                    // nCount is read once, before anything is removed, and counts the sinks of
                    // every event kind in the shared list. Example: two EventPrivateMessage sinks
                    // and one EventPublicMessage sink give nCount 3, so removing one of them
                    // leaves the connection point in place.
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    // The fixed bound stays valid because the loop breaks right after RemoveAt and
                    // never reads an index of the shrunk list.
                    for (int i = 0; i < nCount; i++)
                    {
                        // The list only ever receives sink helpers from the add_ methods, so this
                        // cast matches every element.
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Sinks added for other event kinds have this field unset and are skipped,
                        // so Equals is never called on a null field. Delegate.Equals compares
                        // target and method, so a new delegate for the same method on the same
                        // object matches too.
                        if (oSink.m_EventPrivateMessageDelegate != null && oSink.m_EventPrivateMessageDelegate.Equals(pHandler))
                        {
                            // The sink leaves the list before Unadvise. If Unadvise throws, the
                            // list no longer holds it and the finally block still releases the
                            // lock.
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                // Example: with nCount 1 the list held only this sink and is now
                                // empty. Setting the field to null after the release sends the
                                // next add_ call through Init to find a connection point again,
                                // instead of using the released wrapper.
                                m_ConnectionPoint = null;
                                
                                // The remove_ methods test for a null list, not an empty one, so
                                // the list is dropped together with the connection point. The
                                // container reference is kept, which lets Init re-create both
                                // without a new server reference.
                                m_aEventSinkHelpers = null;
                            }
                            
                            // Only the first matching sink goes per call. A handler that was added
                            // twice needs a second remove_ call for its other sink.
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Released in finally so an exception from Unadvise or ReleaseComObject does not
                // leave the provider locked.
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventPublicMessage(IUCSAPIEvents_EventPublicMessageEventHandler pHandler)
        {
            // Subscribes one EventPublicMessage handler. Like every add_ method, it advises a new
            // sink each time, whether or not the same handler is already registered.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Only this field of the sink is set, so only remove_EventPublicMessage can match
                // the sink later.
                oSink.m_EventPublicMessageDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventPublicMessage(IUCSAPIEvents_EventPublicMessageEventHandler pHandler)
        {
            // Removes the first EventPublicMessage sink holding pHandler. Removing the last
            // EventPublicMessage handler releases the connection point only if no sink of any
            // other event kind remains.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Sinks of other event kinds leave this field null and are passed over
                        // without calling Equals.
                        if (oSink.m_EventPublicMessageDelegate != null && oSink.m_EventPublicMessageDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventSetSmartCardLayout(IUCSAPIEvents_EventSetSmartCardLayoutEventHandler pHandler)
        {
            // Subscribes one EventSetSmartCardLayout handler. On a provider with no connection
            // point, it first runs Init under the same lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Stored after Advise returned, so a failed Advise never leaves an
                // EventSetSmartCardLayout handler half registered.
                oSink.m_EventSetSmartCardLayoutDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventSetSmartCardLayout(IUCSAPIEvents_EventSetSmartCardLayoutEventHandler pHandler)
        {
            // Removes one EventSetSmartCardLayout sink. An unknown handler leaves the list, the
            // cookies and the connection point untouched.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Equals matches delegates by target and method, so the handler passed
                        // here need not be the same delegate instance that was added.
                        if (oSink.m_EventSetSmartCardLayoutDelegate != null && oSink.m_EventSetSmartCardLayoutDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventSetWiegandFormat(IUCSAPIEvents_EventSetWiegandFormatEventHandler pHandler)
        {
            // Subscribes one EventSetWiegandFormat handler under the shared instance lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Only remove_EventSetWiegandFormat reads this field, so the sink stays advised
                // until that method is called with an equal handler.
                oSink.m_EventSetWiegandFormatDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventSetWiegandFormat(IUCSAPIEvents_EventSetWiegandFormatEventHandler pHandler)
        {
            // Removes one EventSetWiegandFormat sink. With nCount 2 the list keeps one sink and
            // the connection point stays; the release happens only when the list held a single
            // sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // A null field marks a sink of another event kind, and the check keeps
                        // Equals from running on it.
                        if (oSink.m_EventSetWiegandFormatDelegate != null && oSink.m_EventSetWiegandFormatDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetTerminalOption(IUCSAPIEvents_EventGetTerminalOptionEventHandler pHandler)
        {
            // Subscribes one EventGetTerminalOption handler. A second add of the same handler
            // advises a second sink, so the handler then runs twice per event.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // The delegate field for this event kind is the only one set on this sink.
                oSink.m_EventGetTerminalOptionDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetTerminalOption(IUCSAPIEvents_EventGetTerminalOptionEventHandler pHandler)
        {
            // Removes one EventGetTerminalOption sink per call. After a double add, two calls are
            // needed before the handler stops running.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Skips sinks of other event kinds, whose field for this event is null.
                        if (oSink.m_EventGetTerminalOptionDelegate != null && oSink.m_EventGetTerminalOptionDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventSetTerminalOption(IUCSAPIEvents_EventSetTerminalOptionEventHandler pHandler)
        {
            // Subscribes one EventSetTerminalOption handler. The first add on a fresh or released
            // provider runs Init.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Set after the cookie, so the list never holds an EventSetTerminalOption sink
                // without its cookie.
                oSink.m_EventSetTerminalOptionDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventSetTerminalOption(IUCSAPIEvents_EventSetTerminalOptionEventHandler pHandler)
        {
            // Removes one EventSetTerminalOption sink. A null list or an unknown handler is a
            // no-op.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // The match uses Equals on the stored delegate, so a new delegate for the
                        // same method and target removes the sink.
                        if (oSink.m_EventSetTerminalOptionDelegate != null && oSink.m_EventSetTerminalOptionDelegate.Equals(pHandler))
                        {
                            // Taken out of the list first, so if Unadvise then throws, the list no
                            // longer holds this sink.
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventTerminalStatusEx(IUCSAPIEvents_EventTerminalStatusExEventHandler pHandler)
        {
            // Subscribes one EventTerminalStatusEx handler. Each sink gets its own cookie from
            // Advise.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Only remove_EventTerminalStatusEx looks at this field.
                oSink.m_EventTerminalStatusExDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventTerminalStatusEx(IUCSAPIEvents_EventTerminalStatusExEventHandler pHandler)
        {
            // Removes the first EventTerminalStatusEx sink whose delegate equals pHandler, then
            // stops.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    // Counts sinks of all event kinds. A count of 1 is the only case that drops
                    // the connection point.
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        if (oSink.m_EventTerminalStatusExDelegate != null && oSink.m_EventTerminalStatusExDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventEmergency(IUCSAPIEvents_EventEmergencyEventHandler pHandler)
        {
            // Subscribes one EventEmergency handler under the shared instance lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // This sink answers only to remove_EventEmergency, because no other delegate field
                // is set.
                oSink.m_EventEmergencyDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventEmergency(IUCSAPIEvents_EventEmergencyEventHandler pHandler)
        {
            // Removes one EventEmergency sink. If other sinks of any kind remain in the list, the
            // connection point and the list are kept.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Null here means the sink belongs to another event kind.
                        if (oSink.m_EventEmergencyDelegate != null && oSink.m_EventEmergencyDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventSetEmergency(IUCSAPIEvents_EventSetEmergencyEventHandler pHandler)
        {
            // Subscribes one EventSetEmergency handler. If Advise throws, nothing is added and the
            // lock is released.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Stored on the sink so remove_EventSetEmergency can find it by Equals.
                oSink.m_EventSetEmergencyDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventSetEmergency(IUCSAPIEvents_EventSetEmergencyEventHandler pHandler)
        {
            // Removes one EventSetEmergency sink per call: the earliest added among equal
            // handlers.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Skips sinks whose field for this event was never set.
                        if (oSink.m_EventSetEmergencyDelegate != null && oSink.m_EventSetEmergencyDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            // Stops after the first match so the fixed loop bound never runs past
                            // the shrunk list.
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventTerminalControl(IUCSAPIEvents_EventTerminalControlEventHandler pHandler)
        {
            // Subscribes one EventTerminalControl handler. Every add is a separate Advise on the
            // shared connection point.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // The only delegate set on this sink, which ties the sink to EventTerminalControl.
                oSink.m_EventTerminalControlDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventTerminalControl(IUCSAPIEvents_EventTerminalControlEventHandler pHandler)
        {
            // Removes one EventTerminalControl sink. Example: with nCount 1 this sink was the last
            // of any kind, so the connection point is released and the list dropped.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // The null check skips sinks of other kinds first; Equals then compares by
                        // target and method.
                        if (oSink.m_EventTerminalControlDelegate != null && oSink.m_EventTerminalControlDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventRegistFace(IUCSAPIEvents_EventRegistFaceEventHandler pHandler)
        {
            // Subscribes one EventRegistFace handler under the instance lock shared with every
            // other add_ and remove_ method.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Set only after Advise succeeded and the cookie was stored.
                oSink.m_EventRegistFaceDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventRegistFace(IUCSAPIEvents_EventRegistFaceEventHandler pHandler)
        {
            // Removes one EventRegistFace sink. Unknown handlers and a null list change nothing.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Sinks for other events have null here and are not compared.
                        if (oSink.m_EventRegistFaceDelegate != null && oSink.m_EventRegistFaceDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        //ACU
        //Called by the hosting application to attach delegates to this provider
        public void add_EventACUStatus(IUCSAPIEvents_EventACUStatusEventHandler pHandler)
        {
            // Subscribes one EventACUStatus handler. Adding it twice registers it twice.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Only remove_EventACUStatus matches on this field.
                oSink.m_EventACUStatusDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventACUStatus(IUCSAPIEvents_EventACUStatusEventHandler pHandler)
        {
            // Removes one EventACUStatus sink per call.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    // nCount is read once, before removal, and includes sinks of every event kind.
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Null marks a sink of another kind, which is skipped without calling
                        // Equals.
                        if (oSink.m_EventACUStatusDelegate != null && oSink.m_EventACUStatusDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }


        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetOptionFromACU(IUCSAPIEvents_EventGetOptionFromACUEventHandler pHandler)
        {
            // Subscribes one EventGetOptionFromACU handler. Init runs first if no connection point
            // is held.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Ties this sink to EventGetOptionFromACU; its other delegate fields stay unset.
                oSink.m_EventGetOptionFromACUDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetOptionFromACU(IUCSAPIEvents_EventGetOptionFromACUEventHandler pHandler)
        {
            // Removes one EventGetOptionFromACU sink. The connection point is released only when
            // the list held this sink alone.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Matches by Equals, so an equal delegate removes the sink even if it is
                        // another instance.
                        if (oSink.m_EventGetOptionFromACUDelegate != null && oSink.m_EventGetOptionFromACUDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }


        //Called by the hosting application to attach delegates to this provider
        public void add_EventSetOptionToACU(IUCSAPIEvents_EventSetOptionToACUEventHandler pHandler)
        {
            // Subscribes one EventSetOptionToACU handler under the shared lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // The stored value is what remove_EventSetOptionToACU compares against.
                oSink.m_EventSetOptionToACUDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventSetOptionToACU(IUCSAPIEvents_EventSetOptionToACUEventHandler pHandler)
        {
            // Removes one EventSetOptionToACU sink. Calling it with a handler that was never added
            // is a no-op.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Sinks of other event kinds are skipped by the null check.
                        if (oSink.m_EventSetOptionToACUDelegate != null && oSink.m_EventSetOptionToACUDelegate.Equals(pHandler))
                        {
                            // Taken out of the list first; if Unadvise then throws, the list no
                            // longer holds it.
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetLockScheduleFromACU(IUCSAPIEvents_EventGetLockScheduleFromACUEventHandler pHandler)
        {
            // Subscribes one EventGetLockScheduleFromACU handler. A failing Advise leaves the list
            // as it was.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Only this delegate field is set, so the sink belongs to
                // EventGetLockScheduleFromACU alone.
                oSink.m_EventGetLockScheduleFromACUDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetLockScheduleFromACU(IUCSAPIEvents_EventGetLockScheduleFromACUEventHandler pHandler)
        {
            // Removes the first equal EventGetLockScheduleFromACU sink and stops.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // The null check keeps sinks of other kinds out of the comparison.
                        if (oSink.m_EventGetLockScheduleFromACUDelegate != null && oSink.m_EventGetLockScheduleFromACUDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventSetLockScheduleToACU(IUCSAPIEvents_EventSetLockScheduleToACUEventHandler pHandler)
        {
            // Subscribes one EventSetLockScheduleToACU handler. Each add creates and advises a new
            // sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Read back only by remove_EventSetLockScheduleToACU.
                oSink.m_EventSetLockScheduleToACUDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventSetLockScheduleToACU(IUCSAPIEvents_EventSetLockScheduleToACUEventHandler pHandler)
        {
            // Removes one EventSetLockScheduleToACU sink. A null list means no sinks exist, and
            // the call returns.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Equals matches delegates with the same target and method.
                        if (oSink.m_EventSetLockScheduleToACUDelegate != null && oSink.m_EventSetLockScheduleToACUDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventAlarmFromACU(IUCSAPIEvents_EventAlarmFromACUEventHandler pHandler)
        {
            // Subscribes one EventAlarmFromACU handler under the shared instance lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Set after the cookie, so the listed sink is complete when the lock is released.
                oSink.m_EventAlarmFromACUDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventAlarmFromACU(IUCSAPIEvents_EventAlarmFromACUEventHandler pHandler)
        {
            // Removes one EventAlarmFromACU sink. Example: with sinks of three kinds listed,
            // nCount is 3 and the connection point stays after this removal.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Sinks of other event kinds carry null here.
                        if (oSink.m_EventAlarmFromACUDelegate != null && oSink.m_EventAlarmFromACUDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
      }

        //SIREN
        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetSirenFromTerminal(IUCSAPIEvents_EventGetSirenFromTerminalEventHandler pHandler)
        {
            // Subscribes one EventGetSirenFromTerminal handler. Init runs first when no connection
            // point is held.
            try
            {
                System.Threading.Monitor.Enter(this);

                //Init this instance
                if (m_ConnectionPoint == null) Init();

                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();

                int dwCookie = 0;

                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);

                oSink.m_dwCookie = dwCookie;

                // The one delegate set on this sink.
                oSink.m_EventGetSirenFromTerminalDelegate = pHandler;

                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetSirenFromTerminal(IUCSAPIEvents_EventGetSirenFromTerminalEventHandler pHandler)
        {
            // Removes one EventGetSirenFromTerminal sink. A duplicate add needs a duplicate
            // remove.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Null marks a sink of another kind; only non-null fields are compared.
                        if (oSink.m_EventGetSirenFromTerminalDelegate != null && oSink.m_EventGetSirenFromTerminalDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventSetSirenToTerminal(IUCSAPIEvents_EventSetSirenToTerminalEventHandler pHandler)
        {
            // Subscribes one EventSetSirenToTerminal handler. Adding the same handler again
            // advises a second sink.
            try
            {
                System.Threading.Monitor.Enter(this);

                //Init this instance
                if (m_ConnectionPoint == null) Init();

                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();

                int dwCookie = 0;

                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);

                oSink.m_dwCookie = dwCookie;

                // Links this sink to remove_EventSetSirenToTerminal only.
                oSink.m_EventSetSirenToTerminalDelegate = pHandler;

                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventSetSirenToTerminal(IUCSAPIEvents_EventSetSirenToTerminalEventHandler pHandler)
        {
            // Removes one EventSetSirenToTerminal sink. The connection point goes only with the
            // last sink of any kind.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Compared by Equals after the null check.
                        if (oSink.m_EventSetSirenToTerminalDelegate != null && oSink.m_EventSetSirenToTerminalDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetTerminalTime(IUCSAPIEvents_EventGetTerminalTimeEventHandler pHandler)
        {
            // Subscribes one EventGetTerminalTime handler. If Init or Advise throws, the list is
            // unchanged and the lock is released.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Stored so remove_EventGetTerminalTime can find this sink.
                oSink.m_EventGetTerminalTimeDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetTerminalTime(IUCSAPIEvents_EventGetTerminalTimeEventHandler pHandler)
        {
            // Removes one EventGetTerminalTime sink. An unknown handler is a no-op.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Skips sinks whose field for this event is null.
                        if (oSink.m_EventGetTerminalTimeDelegate != null && oSink.m_EventGetTerminalTimeDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }


        //지문적용 
        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetFpMinutiaeFromTerminal(IUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler pHandler)
        {
            // Subscribes one EventGetFpMinutiaeFromTerminal handler under the shared lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Only this field is set, so no other remove_ method can take this sink out.
                oSink.m_EventGetFpMinutiaeFromTerminalDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetFpMinutiaeFromTerminal(IUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler pHandler)
        {
            // Removes the first equal EventGetFpMinutiaeFromTerminal sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Delegates equal by target and method match, not only the identical
                        // instance.
                        if (oSink.m_EventGetFpMinutiaeFromTerminalDelegate != null && oSink.m_EventGetFpMinutiaeFromTerminalDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventAntipassbackEx(IUCSAPIEvents_EventAntipassbackExEventHandler pHandler)
        {
            // Subscribes one EventAntipassbackEx handler. Each call is its own Advise with its own
            // cookie.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventAntipassback field, so a sink set here is never matched
                // by remove_EventAntipassback.
                oSink.m_EventAntipassbackExDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventAntipassbackEx(IUCSAPIEvents_EventAntipassbackExEventHandler pHandler)
        {
            // Removes one EventAntipassbackEx sink. Other sinks keep the connection point alive.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // The null check runs first, so sinks for other events are skipped.
                        if (oSink.m_EventAntipassbackExDelegate != null && oSink.m_EventAntipassbackExDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetVoipInfoFromTerminal(IUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler pHandler)
        {
            // Subscribes one EventGetVoipInfoFromTerminal handler. Init runs first on a fresh or
            // released provider.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // The only delegate field set on this sink.
                oSink.m_EventGetVoipInfoFromTerminalDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetVoipInfoFromTerminal(IUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler pHandler)
        {
            // Removes one EventGetVoipInfoFromTerminal sink. A null list returns at once.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Matches by Equals once the field is known to be non-null.
                        if (oSink.m_EventGetVoipInfoFromTerminalDelegate != null && oSink.m_EventGetVoipInfoFromTerminalDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventSetVoipInfoToTerminal(IUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler pHandler)
        {
            // Subscribes one EventSetVoipInfoToTerminal handler under the shared instance lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Set after Advise, so a failed Advise leaves no sink behind.
                oSink.m_EventSetVoipInfoToTerminalDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventSetVoipInfoToTerminal(IUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler pHandler)
        {
            // Removes one EventSetVoipInfoToTerminal sink per call.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Sinks of other event kinds have null here.
                        if (oSink.m_EventSetVoipInfoToTerminalDelegate != null && oSink.m_EventSetVoipInfoToTerminalDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventTerminalConnected(IUCSAPIEvents_EventTerminalConnectedEventHandler pHandler)
        {
            // Subscribes one EventTerminalConnected handler. Duplicates are not detected, and each
            // gets its own sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Tied to remove_EventTerminalConnected alone.
                oSink.m_EventTerminalConnectedDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventTerminalConnected(IUCSAPIEvents_EventTerminalConnectedEventHandler pHandler)
        {
            // Removes one EventTerminalConnected sink. The connection point is released only if
            // this was the last sink in the list.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Compared with Equals only when non-null.
                        if (oSink.m_EventTerminalConnectedDelegate != null && oSink.m_EventTerminalConnectedDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventTerminalDisconnected(IUCSAPIEvents_EventTerminalDisconnectedEventHandler pHandler)
        {
            // Subscribes one EventTerminalDisconnected handler. The first add after a release runs
            // Init again.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventTerminalConnected field; each sink holds one kind.
                oSink.m_EventTerminalDisconnectedDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventTerminalDisconnected(IUCSAPIEvents_EventTerminalDisconnectedEventHandler pHandler)
        {
            // Removes one EventTerminalDisconnected sink. Unknown handlers change nothing.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Null here means the sink serves another event.
                        if (oSink.m_EventTerminalDisconnectedDelegate != null && oSink.m_EventTerminalDisconnectedDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }


        //실시간 출입 이력
        //Called by the hosting application to attach delegates to this provider
        public void add_EventRealTimeAccessLog(IUCSAPIEvents_EventRealTimeAccessLogEventHandler pHandler)
        {
            // Subscribes one EventRealTimeAccessLog handler under the shared lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Only remove_EventRealTimeAccessLog can match this sink.
                oSink.m_EventRealTimeAccessLogDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventRealTimeAccessLog(IUCSAPIEvents_EventRealTimeAccessLogEventHandler pHandler)
        {
            // Removes the first equal EventRealTimeAccessLog sink and stops the search.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Other kinds are skipped before Equals runs.
                        if (oSink.m_EventRealTimeAccessLogDelegate != null && oSink.m_EventRealTimeAccessLogDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //요청한 출입이력
        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetAccessLog(IUCSAPIEvents_EventGetAccessLogEventHandler pHandler)
        {
            // Subscribes one EventGetAccessLog handler. A second add of the same handler doubles
            // its calls.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventGetAccessLogCount and EventRealTimeAccessLog fields.
                oSink.m_EventGetAccessLogDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetAccessLog(IUCSAPIEvents_EventGetAccessLogEventHandler pHandler)
        {
            // Removes one EventGetAccessLog sink per call.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Matches delegates equal by target and method.
                        if (oSink.m_EventGetAccessLogDelegate != null && oSink.m_EventGetAccessLogDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //요청한 이력 갯수
        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetAccessLogCount(IUCSAPIEvents_EventGetAccessLogCountEventHandler pHandler)
        {
            // Subscribes one EventGetAccessLogCount handler. Init runs first when no connection
            // point is held.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // The one delegate field this sink carries.
                oSink.m_EventGetAccessLogCountDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetAccessLogCount(IUCSAPIEvents_EventGetAccessLogCountEventHandler pHandler)
        {
            // Removes one EventGetAccessLogCount sink. The list and connection point are dropped
            // only when it was the sole sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // The null check skips sinks of other events.
                        if (oSink.m_EventGetAccessLogCountDelegate != null && oSink.m_EventGetAccessLogCountDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //사용자
        //Called by the hosting application to attach delegates to this provider
        public void add_EventAddUser(IUCSAPIEvents_EventAddUserEventHandler pHandler)
        {
            // Subscribes one EventAddUser handler under the shared instance lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Stored after the cookie, so a listed sink always has the cookie Unadvise needs.
                oSink.m_EventAddUserDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventAddUser(IUCSAPIEvents_EventAddUserEventHandler pHandler)
        {
            // Removes one EventAddUser sink. A null list or an unknown handler is a no-op.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Equals runs only on a non-null field.
                        if (oSink.m_EventAddUserDelegate != null && oSink.m_EventAddUserDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //DeleteUser()
        //Called by the hosting application to attach delegates to this provider
        public void add_EventDeleteUser(IUCSAPIEvents_EventDeleteUserEventHandler pHandler)
        {
            // Subscribes one EventDeleteUser handler. Each add advises a new sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventDeleteAllUser field; this sink is matched only by
                // remove_EventDeleteUser.
                oSink.m_EventDeleteUserDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventDeleteUser(IUCSAPIEvents_EventDeleteUserEventHandler pHandler)
        {
            // Removes one EventDeleteUser sink per call.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Sinks of other kinds have null here.
                        if (oSink.m_EventDeleteUserDelegate != null && oSink.m_EventDeleteUserDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }


        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetUserCount(IUCSAPIEvents_EventGetUserCountEventHandler pHandler)
        {
            // Subscribes one EventGetUserCount handler. A failed Advise adds nothing.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // The only delegate set on this sink.
                oSink.m_EventGetUserCountDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetUserCount(IUCSAPIEvents_EventGetUserCountEventHandler pHandler)
        {
            // Removes the first EventGetUserCount sink equal to pHandler.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Null check first, then Equals by target and method.
                        if (oSink.m_EventGetUserCountDelegate != null && oSink.m_EventGetUserCountDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetUserInfoList(IUCSAPIEvents_EventGetUserInfoListEventHandler pHandler)
        {
            // Subscribes one EventGetUserInfoList handler under the shared lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Read back only by remove_EventGetUserInfoList.
                oSink.m_EventGetUserInfoListDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetUserInfoList(IUCSAPIEvents_EventGetUserInfoListEventHandler pHandler)
        {
            // Removes one EventGetUserInfoList sink. Other sinks keep the connection point.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Skips sinks of other event kinds.
                        if (oSink.m_EventGetUserInfoListDelegate != null && oSink.m_EventGetUserInfoListDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetUserData(IUCSAPIEvents_EventGetUserDataEventHandler pHandler)
        {
            // Subscribes one EventGetUserData handler. Init runs first on a fresh or released
            // provider.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Ties the sink to EventGetUserData alone.
                oSink.m_EventGetUserDataDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetUserData(IUCSAPIEvents_EventGetUserDataEventHandler pHandler)
        {
            // Removes one EventGetUserData sink. A duplicate add needs a duplicate remove.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Null marks another kind of sink.
                        if (oSink.m_EventGetUserDataDelegate != null && oSink.m_EventGetUserDataDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //**************************VUPNPLUS
        //사용자 인증
        //Called by the hosting application to attach delegates to this provider
        public void add_EventAuthTypeWithUserID(IUCSAPIEvents_EventAuthTypeWithUserIDEventHandler pHandler)
        {
            // Subscribes one EventAuthTypeWithUserID handler. Each add is its own Advise.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventAuthTypeWithUniqueID field.
                oSink.m_EventAuthTypeWithUserIDDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventAuthTypeWithUserID(IUCSAPIEvents_EventAuthTypeWithUserIDEventHandler pHandler)
        {
            // Removes one EventAuthTypeWithUserID sink per call.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Compared by Equals only when non-null.
                        if (oSink.m_EventAuthTypeWithUserIDDelegate != null && oSink.m_EventAuthTypeWithUserIDDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //카드 인증
        //Called by the hosting application to attach delegates to this provider
        public void add_EventVerifyCard(IUCSAPIEvents_EventVerifyCardEventHandler pHandler)
        {
            // Subscribes one EventVerifyCard handler under the shared instance lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Only remove_EventVerifyCard reads this field.
                oSink.m_EventVerifyCardDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventVerifyCard(IUCSAPIEvents_EventVerifyCardEventHandler pHandler)
        {
            // Removes one EventVerifyCard sink. An unknown handler or a null list changes nothing.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Skips sinks of other kinds before comparing.
                        if (oSink.m_EventVerifyCardDelegate != null && oSink.m_EventVerifyCardDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //비밀번호 인증
        //Called by the hosting application to attach delegates to this provider
        public void add_EventVerifyPassword(IUCSAPIEvents_EventVerifyPasswordEventHandler pHandler)
        {
            // Subscribes one EventVerifyPassword handler. Duplicates each get their own sink and
            // cookie.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // The one delegate this sink carries.
                oSink.m_EventVerifyPasswordDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventVerifyPassword(IUCSAPIEvents_EventVerifyPasswordEventHandler pHandler)
        {
            // Removes the first equal EventVerifyPassword sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Null here means the sink serves another event.
                        if (oSink.m_EventVerifyPasswordDelegate != null && oSink.m_EventVerifyPasswordDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

		        //지문:1:1 인증
        //Called by the hosting application to attach delegates to this provider
        public void add_EventVerifyFinger1to1(IUCSAPIEvents_EventVerifyFinger1to1EventHandler pHandler)
        {
            // Subscribes one EventVerifyFinger1to1 handler. Init runs first when needed.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventVerifyFinger1toN field.
                oSink.m_EventVerifyFinger1to1Delegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventVerifyFinger1to1(IUCSAPIEvents_EventVerifyFinger1to1EventHandler pHandler)
        {
            // Removes one EventVerifyFinger1to1 sink per call.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Equals by target and method after the null check.
                        if (oSink.m_EventVerifyFinger1to1Delegate != null && oSink.m_EventVerifyFinger1to1Delegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

		        //지문:1:N 인증
        //Called by the hosting application to attach delegates to this provider
        public void add_EventVerifyFinger1toN(IUCSAPIEvents_EventVerifyFinger1toNEventHandler pHandler)
        {
            // Subscribes one EventVerifyFinger1toN handler under the shared lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Matched only by remove_EventVerifyFinger1toN.
                oSink.m_EventVerifyFinger1toNDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventVerifyFinger1toN(IUCSAPIEvents_EventVerifyFinger1toNEventHandler pHandler)
        {
            // Removes one EventVerifyFinger1toN sink. The connection point stays while other sinks
            // remain.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Sinks of other kinds are skipped.
                        if (oSink.m_EventVerifyFinger1toNDelegate != null && oSink.m_EventVerifyFinger1toNDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

		//펌웨어 업그레이드
		//Called by the hosting application to attach delegates to this provider
        public void add_EventFirmwareUpgrading(IUCSAPIEvents_EventFirmwareUpgradingEventHandler pHandler)
        {
            // Subscribes one EventFirmwareUpgrading handler. A failing Advise leaves the list
            // unchanged.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventFirmwareUpgraded and EventFirmwareVersion fields.
                oSink.m_EventFirmwareUpgradingDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventFirmwareUpgrading(IUCSAPIEvents_EventFirmwareUpgradingEventHandler pHandler)
        {
            // Removes one EventFirmwareUpgrading sink per call.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // The null check skips sinks of other events.
                        if (oSink.m_EventFirmwareUpgradingDelegate != null && oSink.m_EventFirmwareUpgradingDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventFirmwareUpgraded(IUCSAPIEvents_EventFirmwareUpgradedEventHandler pHandler)
        {
            // Subscribes one EventFirmwareUpgraded handler under the shared instance lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // The one delegate set on this sink.
                oSink.m_EventFirmwareUpgradedDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventFirmwareUpgraded(IUCSAPIEvents_EventFirmwareUpgradedEventHandler pHandler)
        {
            // Removes the first equal EventFirmwareUpgraded sink. Unknown handlers are a no-op.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Compared by Equals only when set.
                        if (oSink.m_EventFirmwareUpgradedDelegate != null && oSink.m_EventFirmwareUpgradedDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventFirmwareVersion(IUCSAPIEvents_EventFirmwareVersionEventHandler pHandler)
        {
            // Subscribes one EventFirmwareVersion handler. Each add advises a new sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Read back only by remove_EventFirmwareVersion.
                oSink.m_EventFirmwareVersionDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventFirmwareVersion(IUCSAPIEvents_EventFirmwareVersionEventHandler pHandler)
        {
            // Removes one EventFirmwareVersion sink. Dropping the last sink of any kind releases
            // the connection point.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Null marks a sink of another kind.
                        if (oSink.m_EventFirmwareVersionDelegate != null && oSink.m_EventFirmwareVersionDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

		//문열림, 문열림제어발생
		//Called by the hosting application to attach delegates to this provider
        public void add_EventOpenDoor(IUCSAPIEvents_EventOpenDoorEventHandler pHandler)
        {
            // Subscribes one EventOpenDoor handler. Init runs first on a fresh or released
            // provider.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Ties this sink to EventOpenDoor alone.
                oSink.m_EventOpenDoorDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventOpenDoor(IUCSAPIEvents_EventOpenDoorEventHandler pHandler)
        {
            // Removes one EventOpenDoor sink per call. A handler added twice needs two calls.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Equals by target and method after the null check.
                        if (oSink.m_EventOpenDoorDelegate != null && oSink.m_EventOpenDoorDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

		//트랜잭션 결과
		//Called by the hosting application to attach delegates to this provider
        public void add_EventTerminalStatus(IUCSAPIEvents_EventTerminalStatusEventHandler pHandler)
        {
            // Subscribes one EventTerminalStatus handler under the shared lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventTerminalStatusEx field; each is removed only by its own
                // remove_ method.
                oSink.m_EventTerminalStatusDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventTerminalStatus(IUCSAPIEvents_EventTerminalStatusEventHandler pHandler)
        {
            // Removes one EventTerminalStatus sink. An unknown handler changes nothing.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Skips sinks whose field for this event is null.
                        if (oSink.m_EventTerminalStatusDelegate != null && oSink.m_EventTerminalStatusDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

		
		//일반 제어기
		//Called by the hosting application to attach delegates to this provider
        public void add_EventControlPeripheralDevice(IUCSAPIEvents_EventControlPeripheralDeviceEventHandler pHandler)
        {
            // Subscribes one EventControlPeripheralDevice handler. Duplicates are advised again.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // The only delegate this sink carries.
                oSink.m_EventControlPeripheralDeviceDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventControlPeripheralDevice(IUCSAPIEvents_EventControlPeripheralDeviceEventHandler pHandler)
        {
            // Removes the first equal EventControlPeripheralDevice sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Null check first, so Equals never runs on another kind's sink.
                        if (oSink.m_EventControlPeripheralDeviceDelegate != null && oSink.m_EventControlPeripheralDeviceDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

		//TA function 운용
		//Called by the hosting application to attach delegates to this provider
        public void add_EventSetTAFunction(IUCSAPIEvents_EventSetTAFunctionEventHandler pHandler)
        {
            // Subscribes one EventSetTAFunction handler. A failed Advise adds nothing.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventGetTAFunction and EventSetTATime fields.
                oSink.m_EventSetTAFunctionDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventSetTAFunction(IUCSAPIEvents_EventSetTAFunctionEventHandler pHandler)
        {
            // Removes one EventSetTAFunction sink per call.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Matches equal delegates, not only the same instance.
                        if (oSink.m_EventSetTAFunctionDelegate != null && oSink.m_EventSetTAFunctionDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

		//TA 함수 시간대 운용
		//Called by the hosting application to attach delegates to this provider
        public void add_EventSetTATime(IUCSAPIEvents_EventSetTATimeEventHandler pHandler)
        {
            // Subscribes one EventSetTATime handler under the shared instance lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Read back only by remove_EventSetTATime.
                oSink.m_EventSetTATimeDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventSetTATime(IUCSAPIEvents_EventSetTATimeEventHandler pHandler)
        {
            // Removes one EventSetTATime sink. Other sinks keep the connection point.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Sinks of other kinds have null here.
                        if (oSink.m_EventSetTATimeDelegate != null && oSink.m_EventSetTATimeDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

		        //Called by the hosting application to attach delegates to this provider
        public void add_EventGetTAFunction(IUCSAPIEvents_EventGetTAFunctionEventHandler pHandler)
        {
            // Subscribes one EventGetTAFunction handler. Init runs first if no connection point is
            // held.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Ties the sink to EventGetTAFunction alone.
                oSink.m_EventGetTAFunctionDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventGetTAFunction(IUCSAPIEvents_EventGetTAFunctionEventHandler pHandler)
        {
            // Removes one EventGetTAFunction sink. A null list returns at once.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Equals after the null check.
                        if (oSink.m_EventGetTAFunctionDelegate != null && oSink.m_EventGetTAFunctionDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

		//************+++++++++++++++++++UHF인증

        //Called by the hosting application to attach delegates to this provider
        public void add_EventAuthTypeWithUniqueID(IUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler pHandler)
        {
            // Subscribes one EventAuthTypeWithUniqueID handler. Each add gets its own cookie.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventAuthTypeWithUserID field.
                oSink.m_EventAuthTypeWithUniqueIDDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventAuthTypeWithUniqueID(IUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler pHandler)
        {
            // Removes one EventAuthTypeWithUniqueID sink per call.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Skips sinks of other events.
                        if (oSink.m_EventAuthTypeWithUniqueIDDelegate != null && oSink.m_EventAuthTypeWithUniqueIDDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //전체 사용자 삭제
        //Called by the hosting application to attach delegates to this provider
        public void add_EventDeleteAllUser(IUCSAPIEvents_EventDeleteAllUserEventHandler pHandler)
        {
            // Subscribes one EventDeleteAllUser handler under the shared lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Matched only by remove_EventDeleteAllUser, never by remove_EventDeleteUser.
                oSink.m_EventDeleteAllUserDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventDeleteAllUser(IUCSAPIEvents_EventDeleteAllUserEventHandler pHandler)
        {
            // Removes the first equal EventDeleteAllUser sink. Unknown handlers are a no-op.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Null marks a sink of another kind.
                        if (oSink.m_EventDeleteAllUserDelegate != null && oSink.m_EventDeleteAllUserDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventPictureLog(IUCSAPIEvents_EventPictureLogEventHandler pHandler)
        {
            // Subscribes one EventPictureLog handler. Duplicates each get a sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // The one delegate this sink carries.
                oSink.m_EventPictureLogDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventPictureLog(IUCSAPIEvents_EventPictureLogEventHandler pHandler)
        {
            // Removes one EventPictureLog sink. The last sink of any kind takes the connection
            // point with it.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Compared by Equals only when set.
                        if (oSink.m_EventPictureLogDelegate != null && oSink.m_EventPictureLogDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventAntipassback(IUCSAPIEvents_EventAntipassbackEventHandler pHandler)
        {
            // Subscribes one EventAntipassback handler. Init runs first when needed.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventAntipassbackEx field.
                oSink.m_EventAntipassbackDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventAntipassback(IUCSAPIEvents_EventAntipassbackEventHandler pHandler)
        {
            // Removes one EventAntipassback sink per call.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Skips sinks of other events before comparing.
                        if (oSink.m_EventAntipassbackDelegate != null && oSink.m_EventAntipassbackDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventSetAccessControlData(IUCSAPIEvents_EventSetAccessControlDataEventHandler pHandler)
        {
            // Subscribes one EventSetAccessControlData handler under the shared instance lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Read back only by remove_EventSetAccessControlData.
                oSink.m_EventSetAccessControlDataDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventSetAccessControlData(IUCSAPIEvents_EventSetAccessControlDataEventHandler pHandler)
        {
            // Removes one EventSetAccessControlData sink. A null list or an unknown handler
            // changes nothing.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Equals by target and method after the null check.
                        if (oSink.m_EventSetAccessControlDataDelegate != null && oSink.m_EventSetAccessControlDataDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventFingerImageData(IUCSAPIEvents_EventFingerImageDataEventHandler pHandler)
        {
            // Subscribes one EventFingerImageData handler. A failing Advise leaves the list as it
            // was.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Ties the sink to EventFingerImageData alone.
                oSink.m_EventFingerImageDataDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventFingerImageData(IUCSAPIEvents_EventFingerImageDataEventHandler pHandler)
        {
            // Removes the first equal EventFingerImageData sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Null here means the sink serves another event.
                        if (oSink.m_EventFingerImageDataDelegate != null && oSink.m_EventFingerImageDataDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventUserFileUpgrading(IUCSAPIEvents_EventUserFileUpgradingEventHandler pHandler)
        {
            // Subscribes one EventUserFileUpgrading handler. Each add advises a new sink.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // Separate from the EventUserFileUpgraded field.
                oSink.m_EventUserFileUpgradingDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventUserFileUpgrading(IUCSAPIEvents_EventUserFileUpgradingEventHandler pHandler)
        {
            // Removes one EventUserFileUpgrading sink per call.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Skips sinks of other kinds.
                        if (oSink.m_EventUserFileUpgradingDelegate != null && oSink.m_EventUserFileUpgradingDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        //Called by the hosting application to attach delegates to this provider
        public void add_EventUserFileUpgraded(IUCSAPIEvents_EventUserFileUpgradedEventHandler pHandler)
        {
            // Subscribes one EventUserFileUpgraded handler under the shared lock.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                //Init this instance
                if (m_ConnectionPoint == null) Init();
                
                IUCSAPIEvents_SinkHelper oSink = new IUCSAPIEvents_SinkHelper();
                
                int dwCookie = 0;
                
                //Advise the connection point
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                
                oSink.m_dwCookie = dwCookie;
                
                // The only delegate set on this sink.
                oSink.m_EventUserFileUpgradedDelegate = pHandler;
                
                m_aEventSinkHelpers.Add(oSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        //Called by the hosting application to remove delegates from this provider
        public void remove_EventUserFileUpgraded(IUCSAPIEvents_EventUserFileUpgradedEventHandler pHandler)
        {
            // Removes one EventUserFileUpgraded sink. Other sinks keep the connection point.
            try
            {
                System.Threading.Monitor.Enter(this);
                
                if (m_aEventSinkHelpers != null)
                {
                    int nCount = m_aEventSinkHelpers.Count;
                    
                    for (int i = 0; i < nCount; i++)
                    {
                        IUCSAPIEvents_SinkHelper oSink = (IUCSAPIEvents_SinkHelper)(m_aEventSinkHelpers[i]);
                        
                        // Compared by Equals only when non-null.
                        if (oSink.m_EventUserFileUpgradedDelegate != null && oSink.m_EventUserFileUpgradedDelegate.Equals(pHandler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            
                            //Unadvise the connection point
                            m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                            
                            //If we do not have any more delegate registered with this instance, let's clear 
                            //the member variables so that this instance can be re-initialized later with new connection points.
                            if (nCount == 1)
                            {
                                //Release the connection point
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                
                                m_ConnectionPoint = null;
                                
                                m_aEventSinkHelpers = null;
                            }
                            
                            break;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
		/// <summary>
		/// Keeps the server object as its connection point container. Nothing is advised, and Init
		/// does not run, until the first add_ call. The cast throws InvalidCastException if the
		/// object does not implement IConnectionPointContainer.
		/// </summary>
		public IUCSAPIEvents_EventProvider(object RCWServerReference)
		{
            m_ConnectionPointContainer = (IConnectionPointContainer)RCWServerReference;
		}
	 
        /// <summary>
        /// Calls Finalize now instead of leaving it to the garbage collector.
        /// </summary>
        public void Dispose()
        {
            typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            // Takes this object off finalization so Finalize does not run a second time.
            GC.SuppressFinalize(this);
        }
    }
}
