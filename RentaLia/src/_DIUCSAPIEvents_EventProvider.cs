/*
 * Connects managed event subscriptions to a COM connection point. Each add method takes a lock on
 * the provider instance and calls Init on first use to find the connection point. It then advises
 * a new _DIUCSAPIEvents_SinkHelper that carries that one handler, stores the returned cookie on
 * the helper, and appends the helper to a list shared by all events. Each remove method scans that
 * list from the oldest entry for the first helper whose field for its own event equals the
 * handler, takes it out and unadvises its cookie. If that helper was the only one left across all
 * events, the remove method also releases the connection point and nulls both fields, so the next
 * add starts over through Init. The container has to be given to the constructor before any add,
 * because Init queries it.
 */
namespace RentaLia {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;
    
    
    internal sealed partial class _DIUCSAPIEvents_EventProvider : RentaLia._DIUCSAPIEvents_Event, System.IDisposable {
        
        /// <summary>
        /// This provider maps the managed add and remove of each _DIUCSAPIEvents_Event event onto
        /// COM connection-point Advise and Unadvise calls, with one sink helper per handler. The
        /// container passed to the constructor is kept for the provider's whole lifetime, so the
        /// connection point can be found again after the last handler is removed.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Holds one _DIUCSAPIEvents_SinkHelper per subscribed handler, in the order they were
        /// added. Remove takes the first match, so this order decides which duplicate goes first.
        /// The list is null before the first add and after the last removal.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// A null value means no subscription is active. Init sets it, and it is cleared after
        /// ReleaseComObject when the last helper is removed.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Finds the connection point for the event interface identified below and starts an empty
        /// helper list. It is called only under the lock, and only while m_ConnectionPoint is null.
        /// </summary>
        private void Init() {
            // The lookup writes into this local first, so the field is assigned only once
            // FindConnectionPoint has returned normally.
            IConnectionPoint oCP = null;
            // These 16 bytes form the interface ID handed to FindConnectionPoint, in the order the
            // System.Guid(byte[]) constructor expects. Changing any byte changes which connection
            // point is asked for.
            System.Guid g = new System.Guid(new byte[] {
                        24,
                        7,
                        168,
                        118,
                        203,
                        160,
                        48,
                        77,
                        151,
                        149,
                        146,
                        160,
                        113,
                        46,
                        6,
                        41});
            // A failing HRESULT from FindConnectionPoint surfaces through interop as an exception.
            // The fields are then left null, so the next add simply calls Init again.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out oCP);
            // From this point the add methods see a non-null connection point and skip Init. The
            // list is assigned on the next line under the same lock, so no other add or remove can
            // observe one field set without the other.
            this.m_ConnectionPoint = oCP;
            // When Init is reached from an add, the previous list is already null, so replacing it
            // loses no helpers.
            this.m_aEventSinkHelpers = new ArrayList();
        }
        
        /// <summary>
        /// Subscribes a handler to EventPrivateMessage. Init runs on first use, then a new sink
        /// helper is advised with its m_EventPrivateMessageDelegate set. Adding the same handler
        /// twice advises twice.
        /// </summary>
        public void add_EventPrivateMessage(_DIUCSAPIEvents_EventPrivateMessageEventHandler eventHandler) {
            // Every add and remove method locks this same instance, so the lazy Init, the helper
            // list and the connection point all change under one lock. Any other code that locks
            // on this provider object contends with these methods.
            System.Threading.Monitor.Enter(this);
            // The try block opens right after Enter, so the finally block runs only once the lock
            // is really held.
            try {
                // The connection point is looked up lazily on the first subscription, and again
                // after the last removal released it. Whenever it is non-null the list is non-null
                // as well, because Init sets both and remove clears both together.
                if ((this.m_ConnectionPoint == null)) {
                    // If FindConnectionPoint throws inside Init, the exception leaves this method
                    // before any helper exists, and the caller sees it. The handler is then not
                    // subscribed.
                    this.Init();
                }
                // Only the cookie and m_EventPrivateMessageDelegate are written on this helper
                // here. The remove methods for other events read their own fields, so they pass
                // over it.
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                // The 0 is overwritten through Advise's out parameter. If Advise throws, the value
                // never reaches the helper.
                int dwCookie = 0;
                // Every handler gets its own sink helper and its own Advise call. With N
                // subscriptions across all events, the source therefore holds N sinks, each with
                // its own cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                // The cookie is the only handle Unadvise accepts, so it is kept on the helper that
                // remove will later find.
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // A null handler is advised like any other. Remove never finds it, though, because
                // the match requires a non-null field.
                _DIUCSAPIEventssh.m_EventPrivateMessageDelegate = eventHandler;
                // The helper joins the list only after Advise has returned. If Init or Advise
                // throws, the list is unchanged and the finally block still releases the lock.
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                // Exit sits in finally, so the lock is released even when Init, Advise or the list
                // operation throws.
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventPrivateMessage subscription. Example: after adding handlers A, B and A,
        /// one remove of A leaves [B, A], and both A subscriptions stay advised until removed one
        /// by one.
        /// </summary>
        public void remove_EventPrivateMessage(_DIUCSAPIEvents_EventPrivateMessageEventHandler eventHandler) {
            // This takes the same lock as every add method, so a concurrent add cannot run Init or
            // append to the list while this method scans, removes or releases.
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means either no add has run yet or the last subscription was already
                // removed. Removing then does nothing and does not throw. A handler that is not in
                // the list also leaves everything unchanged.
                if ((this.m_aEventSinkHelpers != null)) {
                    // count covers the helpers of every event, not only EventPrivateMessage ones.
                    // Example: with [PublicMessage helper, PrivateMessage helper A], count is 2.
                    // Removing A finds it at index 1, unadvises it and keeps the connection point,
                    // because 2 > 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    // The scan starts at the oldest helper, which is why the earliest-added
                    // duplicate of a handler is the one removed first.
                    int index = 0;
                    // The list can be non-null yet empty, for instance when Init succeeded but the
                    // Advise that followed it threw. The loop is then skipped and the connection
                    // point field stays assigned.
                    if ((0 < count)) {
                        // count and index are never refreshed after RemoveAt, because every path
                        // that removes an entry also leaves the loop at once. The shifted indices
                        // are therefore never read.
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            // Only the add methods put entries into this list, so every entry is a
                            // _DIUCSAPIEvents_SinkHelper.
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // A helper carries only the delegate of the event it was created for.
                            // The null check skips helpers that belong to other events, so removal
                            // here never touches them. Delegate.Equals matches delegates with the
                            // same target and method, so a freshly built delegate for the same
                            // method on the same object still finds the earlier one.
                            if (((_DIUCSAPIEventssh.m_EventPrivateMessageDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventPrivateMessageDelegate.Equals(eventHandler))) {
                                // Only the first helper whose delegate matches is removed. A
                                // handler added twice has two helpers and two cookies, and needs
                                // two removes. The helper is taken out of the list before Unadvise
                                // is called with the cookie that Advise returned for it.
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                // If Unadvise throws, the helper is already out of the list and
                                // the exception leaves through the finally block. The release
                                // below is then not reached.
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // count is the list size taken before RemoveAt, so count > 1 means
                                // at least one other helper is still advised on the same
                                // connection point. That connection point must stay alive, so the
                                // loop just stops.
                                if ((count > 1)) {
                                    break;
                                }
                                // This path runs only when the list held a single helper before
                                // the removal, so the last subscription of any event has just been
                                // dropped. The connection point is released and both fields are
                                // nulled, which puts the provider back where the constructor left
                                // it. The next add then runs Init again and looks the connection
                                // point up afresh from the container. Example: with helpers [A,
                                // B], removing A leaves B and keeps the connection point; removing
                                // B afterwards comes through here.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                // The lock is released on every path: after a match, after a full scan with no
                // match, and when Unadvise or ReleaseComObject throws.
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventPublicMessage through its own advised sink helper, which
        /// carries it in m_EventPublicMessageDelegate.
        /// </summary>
        public void add_EventPublicMessage(_DIUCSAPIEvents_EventPublicMessageEventHandler eventHandler) {
            // This locks the provider instance, the same monitor every other add and remove uses,
            // so this add cannot run while a remove is scanning the list or releasing the
            // connection point.
            System.Threading.Monitor.Enter(this);
            try {
                // A null connection point here means that no add has succeeded yet, or that the
                // last helper of every event was removed. In both cases the list is null too, and
                // Init rebuilds both.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Advise registers the helper with the COM source and returns its cookie. A
                // failing HRESULT arrives as an exception, and the helper is then dropped without
                // being listed.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // remove_EventPublicMessage compares against this field only. The same delegate
                // added to EventPrivateMessage as well sits on a separate helper and has to be
                // removed separately.
                _DIUCSAPIEventssh.m_EventPublicMessageDelegate = eventHandler;
                // The list keeps the helpers of all events interleaved in add order. Example:
                // adding P to EventPrivateMessage and then Q here gives [P's helper, Q's helper].
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest helper whose m_EventPublicMessageDelegate equals the handler. If
        /// it was the last helper of any event, the connection point is released as well.
        /// </summary>
        public void remove_EventPublicMessage(_DIUCSAPIEvents_EventPublicMessageEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // Without this check, a remove before any add would dereference a null list.
                // Instead the method returns with nothing changed.
                if ((this.m_aEventSinkHelpers != null)) {
                    // count is read once, before any RemoveAt, so later it still reports the size
                    // the list had when the scan began.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            // The cast holds as long as only the add methods fill the list, since
                            // each of them adds a _DIUCSAPIEvents_SinkHelper.
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Example: with helpers [H1 holding A, H2 holding A] for
                            // EventPublicMessage, removing A matches H1 at index 0. H2 stays
                            // advised under its own cookie.
                            if (((_DIUCSAPIEventssh.m_EventPublicMessageDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventPublicMessageDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                // Unadvise takes this helper's own cookie, so only this sink is
                                // disconnected. Other helpers, even those holding the same
                                // delegate, stay registered.
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                if ((count > 1)) {
                                    break;
                                }
                                // ReleaseComObject drops this provider's runtime reference to the
                                // connection point. Init will query the container for it again on
                                // the next add.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventSetSmartCardLayout, with one new advised helper per call,
        /// even for a handler that is already subscribed.
        /// </summary>
        public void add_EventSetSmartCardLayout(_DIUCSAPIEvents_EventSetSmartCardLayoutEventHandler eventHandler) {
            // Same monitor as all other accessors. Holding it across Init and Advise keeps a
            // second add from running Init twice.
            System.Threading.Monitor.Enter(this);
            try {
                // Testing the connection point alone is enough, because Init sets it together with
                // the list and remove clears both together.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The helper object itself is what the source receives, so every subscription is a
                // distinct sink with a distinct cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                // The cookie is stored before the list entry is added, so every listed helper
                // already carries a cookie that Unadvise can use.
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                _DIUCSAPIEventssh.m_EventSetSmartCardLayoutDelegate = eventHandler;
                // This line is reached only after Advise has succeeded, so the list never holds a
                // helper that the source was not given.
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                // Exit runs in finally even when Init or Advise throws, so a failed subscription
                // never leaves the provider locked.
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Drops the first helper holding this handler in m_EventSetSmartCardLayoutDelegate and
        /// unadvises its cookie. An unknown handler is ignored.
        /// </summary>
        public void remove_EventSetSmartCardLayout(_DIUCSAPIEvents_EventSetSmartCardLayoutEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means no helper of any event is registered. The method then exits
                // through finally without touching the connection point.
                if ((this.m_aEventSinkHelpers != null)) {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // The null test comes first, so Equals is never called on a missing
                            // delegate. A helper made for another event keeps its handler in a
                            // different field and does not match here.
                            if (((_DIUCSAPIEventssh.m_EventSetSmartCardLayoutDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventSetSmartCardLayoutDelegate.Equals(eventHandler))) {
                                // Removing the entry before calling Unadvise means the list no
                                // longer holds this helper, even if Unadvise then throws.
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Example: with [layout handler L, Wiegand handler W], count is 2.
                                // Removing L unadvises it and stops here, keeping the connection
                                // point for W.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, a later remove_EventSetWiegandFormat of
                                // W sees count 1 and reaches the equivalent line in that method.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventSetWiegandFormat. The helper is advised before it is
        /// listed, so a failed Advise leaves no entry behind.
        /// </summary>
        public void add_EventSetWiegandFormat(_DIUCSAPIEvents_EventSetWiegandFormatEventHandler eventHandler) {
            // Enter comes before try. If Enter itself threw, the finally block would not call Exit
            // on a lock that was never taken.
            System.Threading.Monitor.Enter(this);
            try {
                if ((this.m_ConnectionPoint == null)) {
                    // Init throws if the container has no connection point for the identifier it
                    // passes. The handler is then not subscribed and nothing is stored.
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                // The variable exists to receive the out argument. The value Advise returns is the
                // one kept.
                int dwCookie = 0;
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // This is written after Advise, so the helper is registered with the source before
                // its Wiegand delegate field is set.
                _DIUCSAPIEventssh.m_EventSetWiegandFormatDelegate = eventHandler;
                // The list is the only place the remove methods look for helpers and cookies. A
                // helper that never reached it could not be unadvised through them.
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventSetWiegandFormat subscription. The connection point is released only
        /// when no helper of any event remains.
        /// </summary>
        public void remove_EventSetWiegandFormat(_DIUCSAPIEvents_EventSetWiegandFormatEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: with four helpers listed for various events, one of them for
                    // EventSetWiegandFormat, count is 4. Removing that one leaves the connection
                    // point in place.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    // For an empty list the loop would not run anyway, so this test only skips
                    // setting up the loop.
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            // The helper is read by position. The index is valid because nothing
                            // changes the list before a match is found.
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Delegate equality compares target and method, so handler methods on
                            // two different instances of the same class do not match each other.
                            if (((_DIUCSAPIEventssh.m_EventSetWiegandFormatDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventSetWiegandFormatDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                // After this call the source stops holding this helper under the
                                // cookie.
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                if ((count > 1)) {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                // Nulling the list keeps it paired with the connection point: both
                                // are null together, so the check in the add methods and the check
                                // in the remove methods agree.
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetTerminalOption. The connection point is looked up first
        /// if no subscription is active.
        /// </summary>
        public void add_EventGetTerminalOption(_DIUCSAPIEvents_EventGetTerminalOptionEventHandler eventHandler) {
            // The lock is held across the possible Init, the Advise and the list append, so those
            // three steps happen as one unit from the point of view of other accessors.
            System.Threading.Monitor.Enter(this);
            try {
                if ((this.m_ConnectionPoint == null)) {
                    // After Init the connection point stays non-null until some remove drops the
                    // last helper, so Init runs once per period of activity.
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each EventGetTerminalOption subscription is a separate Advise. Two adds of the
                // same handler give two cookies and need two removes.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventSetTerminalOption uses a different field, so a handler subscribed to both
                // events is stored on two helpers.
                _DIUCSAPIEventssh.m_EventGetTerminalOptionDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the first helper whose m_EventGetTerminalOptionDelegate equals the handler.
        /// Helpers for EventSetTerminalOption are never matched here.
        /// </summary>
        public void remove_EventGetTerminalOption(_DIUCSAPIEvents_EventGetTerminalOptionEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after adding G here and S to EventSetTerminalOption, the list is
                    // [G's helper, S's helper] and count is 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, index 0 holds G's helper and matches. S's
                            // helper keeps S in its EventSetTerminalOption field, which this test
                            // does not read.
                            if (((_DIUCSAPIEventssh.m_EventGetTerminalOptionDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetTerminalOptionDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 is above 1, so the scan ends and
                                // S keeps both its subscription and the connection point.
                                if ((count > 1)) {
                                    break;
                                }
                                // This path runs only when the list held a single helper, so
                                // releasing the connection point cannot cut off a subscription of
                                // another event.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventSetTerminalOption through a separate helper and cookie.
        /// </summary>
        public void add_EventSetTerminalOption(_DIUCSAPIEvents_EventSetTerminalOptionEventHandler eventHandler) {
            // Serialises this add with every other add and remove on the provider, including those
            // for EventGetTerminalOption, which share the list.
            System.Threading.Monitor.Enter(this);
            try {
                if ((this.m_ConnectionPoint == null)) {
                    // The first add across all events pays for the FindConnectionPoint lookup.
                    // Later adds reuse the stored connection point.
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // If the source refuses the sink, an exception leaves here and the list and the
                // other helpers stay as they were.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only this field is matched by remove_EventSetTerminalOption, which is what keeps
                // its removals apart from EventGetTerminalOption.
                _DIUCSAPIEventssh.m_EventSetTerminalOptionDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventSetTerminalOption subscription. Helpers for EventGetTerminalOption are
        /// never matched here.
        /// </summary>
        public void remove_EventSetTerminalOption(_DIUCSAPIEvents_EventSetTerminalOptionEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // Reading the field under the lock guarantees that it cannot be nulled by another
                // remove between this check and the use below.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: a list of [S1, G1, S2], with S for EventSetTerminalOption and G for
                    // EventGetTerminalOption, gives count 3.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, removing the handler held by S1 and S2
                            // matches S1 at index 0. G1 is skipped here because it was never
                            // reached.
                            if (((_DIUCSAPIEventssh.m_EventSetTerminalOptionDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventSetTerminalOptionDelegate.Equals(eventHandler))) {
                                // Continuing the example, the list becomes [G1, S2]. S2 is still
                                // advised and needs its own remove.
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count was 3, so the scan stops here and
                                // the connection point stays.
                                if ((count > 1)) {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                // The lock is released whether or not a matching helper was found.
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventTerminalStatusEx. Its helpers are kept apart from those of
        /// EventTerminalStatus.
        /// </summary>
        public void add_EventTerminalStatusEx(_DIUCSAPIEvents_EventTerminalStatusExEventHandler eventHandler) {
            // Locking the whole instance means that a subscription to EventTerminalStatusEx waits
            // for any remove of another event that is currently running.
            System.Threading.Monitor.Enter(this);
            try {
                // When the last remove has just cleared the connection point, this test is true
                // again and the next add looks the connection point up afresh.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Advise hands the helper to the source and returns the cookie that identifies
                // this one registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventTerminalStatus has its own field, so a handler added to both events is held
                // on two distinct helpers with two cookies.
                _DIUCSAPIEventssh.m_EventTerminalStatusExDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventTerminalStatusEx subscription, matching only
        /// m_EventTerminalStatusExDelegate and never EventTerminalStatus helpers.
        /// </summary>
        public void remove_EventTerminalStatusEx(_DIUCSAPIEvents_EventTerminalStatusExEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A remove called before any add, or twice after a single add, reaches this check
                // with a null list and does nothing.
                if ((this.m_aEventSinkHelpers != null)) {
                    // The number of helpers for other events matters here: it alone decides
                    // whether the connection point survives this remove.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Example: after adds of H to EventTerminalStatus and then to
                            // EventTerminalStatusEx, the list is [status helper, statusEx helper].
                            // Only the second helper holds H in this field, so it is the one
                            // found.
                            if (((_DIUCSAPIEventssh.m_EventTerminalStatusExDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventTerminalStatusExDelegate.Equals(eventHandler))) {
                                // The entry is removed at the found index before Unadvise. The
                                // loop never reads a shifted index afterwards, because it stops
                                // right after this block.
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                if ((count > 1)) {
                                    break;
                                }
                                // Here the helper just removed was the only one in the list, so no
                                // sink of any event remains on the connection point.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventEmergency, with one advised helper per call.
        /// </summary>
        public void add_EventEmergency(_DIUCSAPIEvents_EventEmergencyEventHandler eventHandler) {
            // The monitor is taken on this same instance by every accessor, so EventEmergency and
            // EventSetEmergency subscriptions are serialised against each other.
            System.Threading.Monitor.Enter(this);
            try {
                if ((this.m_ConnectionPoint == null)) {
                    // The connection point is shared by all events. Whichever event is subscribed
                    // first triggers the lookup.
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each add produces its own registration. The source can then hold several sinks
                // for EventEmergency handlers at once.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // The handler goes into the EventEmergency field. remove_EventSetEmergency reads a
                // different field and cannot remove it.
                _DIUCSAPIEventssh.m_EventEmergencyDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest helper whose m_EventEmergencyDelegate matches. EventSetEmergency
        /// helpers are not affected.
        /// </summary>
        public void remove_EventEmergency(_DIUCSAPIEvents_EventEmergencyEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // When this is null the connection point is null as well, so nothing here could be
                // unadvised.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: with [Emergency E1, SetEmergency S1], count is 2 for both remove
                    // methods, whichever event is being removed.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, removing E1 matches at index 0. S1 keeps its
                            // handler in the EventSetEmergency field, which this test does not
                            // read.
                            if (((_DIUCSAPIEventssh.m_EventEmergencyDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventEmergencyDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point alive
                                // for S1.
                                if ((count > 1)) {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                // With the list nulled, remove_EventSetEmergency would return at
                                // once. That is consistent, since no helpers of any event are
                                // left.
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventSetEmergency, with one advised helper per call.
        /// </summary>
        public void add_EventSetEmergency(_DIUCSAPIEvents_EventSetEmergencyEventHandler eventHandler) {
            // This is the same lock as remove_EventEmergency, so this add never sees the list
            // between a RemoveAt and the release that may follow it.
            System.Threading.Monitor.Enter(this);
            try {
                // After remove_EventEmergency released the connection point, this test is true
                // again and Init restores it.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // A new cookie is issued for this helper, separate from the cookies of any
                // EventEmergency helpers.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                _DIUCSAPIEventssh.m_EventSetEmergencyDelegate = eventHandler;
                // The append happens after the cookie and delegate are set, so a later scan sees a
                // helper that is fully filled in.
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventSetEmergency subscription. EventEmergency helpers are not affected.
        /// </summary>
        public void remove_EventSetEmergency(_DIUCSAPIEvents_EventSetEmergencyEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: with [S1] alone, count is 1, so removing S1 also releases the
                    // connection point.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Handlers added to EventEmergency are never matched here, even when
                            // the delegate is the same, because they sit in another field.
                            if (((_DIUCSAPIEventssh.m_EventSetEmergencyDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventSetEmergencyDelegate.Equals(eventHandler))) {
                                // Continuing the example, the list is empty after this RemoveAt.
                                // It is nulled below instead of being kept as an empty list.
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, count was 1, so the release path runs
                                // and the provider returns to its pre-subscription state.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventTerminalControl, advising a new helper that carries it in
        /// m_EventTerminalControlDelegate.
        /// </summary>
        public void add_EventTerminalControl(_DIUCSAPIEvents_EventTerminalControlEventHandler eventHandler) {
            // Enter blocks until any other add or remove on this provider has left its lock.
            System.Threading.Monitor.Enter(this);
            try {
                // This checks the shared connection point, not anything specific to
                // EventTerminalControl.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The helper, not the delegate, is what gets advised. The delegate only travels
                // inside it.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                _DIUCSAPIEventssh.m_EventTerminalControlDelegate = eventHandler;
                // The helper joins the same list as the helpers of all other events, in call
                // order.
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first EventTerminalControl helper holding this handler. The connection point
        /// is released if that helper was the last one.
        /// </summary>
        public void remove_EventTerminalControl(_DIUCSAPIEvents_EventTerminalControlEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means the provider is in its starting state, so removing from it has
                // no effect.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: if three EventTerminalControl adds of T happened and nothing else,
                    // count is 3 on the first remove of T, 2 on the second and 1 on the third.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            if (((_DIUCSAPIEventssh.m_EventTerminalControlDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventTerminalControlDelegate.Equals(eventHandler))) {
                                // Continuing the example, each remove of T takes index 0, because
                                // the oldest remaining T helper is always first.
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, the first two removes stop here because
                                // count was 3 and then 2.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the third remove arrives here with count
                                // 1 and releases the connection point.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventRegistFace through its own helper and cookie.
        /// </summary>
        public void add_EventRegistFace(_DIUCSAPIEvents_EventRegistFaceEventHandler eventHandler) {
            // The lock guards the lazy lookup as well, so two first adds on different threads
            // cannot both run Init.
            System.Threading.Monitor.Enter(this);
            try {
                // This is false while any helper of any event is advised, so EventRegistFace
                // reuses the existing connection point.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The source receives a distinct sink even when another helper already holds the
                // same delegate.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventRegistFace reads this field back.
                _DIUCSAPIEventssh.m_EventRegistFaceDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest helper whose m_EventRegistFaceDelegate equals the handler. Other
        /// helpers keep their cookies.
        /// </summary>
        public void remove_EventRegistFace(_DIUCSAPIEvents_EventRegistFaceEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // When this is null, the loop and the release path are skipped entirely.
                if ((this.m_aEventSinkHelpers != null)) {
                    // This snapshot is compared with 1 later, which decides whether the connection
                    // point is released.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // A delegate built again from the same method on the same target
                            // equals the stored one, so it matches. A separately written lambda is
                            // a different method and does not.
                            if (((_DIUCSAPIEventssh.m_EventRegistFaceDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventRegistFaceDelegate.Equals(eventHandler))) {
                                // The removal happens at the current index. Since the loop ends
                                // right after, no later index is skewed by the shift.
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                if ((count > 1)) {
                                    break;
                                }
                                // The list held exactly this one helper, so releasing now leaves
                                // no registration pointing at this connection point.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventACUStatus, with a new advised helper per call.
        /// </summary>
        public void add_EventACUStatus(_DIUCSAPIEvents_EventACUStatusEventHandler eventHandler) {
            // Waits for the provider lock shared by all accessors before touching the list or the
            // connection point.
            System.Threading.Monitor.Enter(this);
            try {
                // The first subscriber of any event causes the connection point lookup.
                // EventACUStatus has no lookup of its own.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Failures from Advise surface as exceptions before the cookie or the handler is
                // stored.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                _DIUCSAPIEventssh.m_EventACUStatusDelegate = eventHandler;
                // The list length grows by one for each successful add, whatever the event. That
                // total is what the remove methods compare with 1.
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventACUStatus subscription. An unknown handler leaves the list and the
        /// connection point unchanged.
        /// </summary>
        public void remove_EventACUStatus(_DIUCSAPIEvents_EventACUStatusEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A remove for a handler that was never added returns here once no subscriptions
                // exist.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: with [ACUStatus U, GetOptionFromACU O], count is 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, a remove of a handler that matches neither U
                            // nor O runs both iterations without a match and changes nothing.
                            if (((_DIUCSAPIEventssh.m_EventACUStatusDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventACUStatusDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, removing U stops here with O still
                                // advised.
                                if ((count > 1)) {
                                    break;
                                }
                                // Only the last helper of all events gets here, so the release
                                // cannot cut off O while O is listed.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetOptionFromACU, stored in m_EventGetOptionFromACUDelegate
        /// on a fresh helper.
        /// </summary>
        public void add_EventGetOptionFromACU(_DIUCSAPIEvents_EventGetOptionFromACUEventHandler eventHandler) {
            // All ACU-related events share this provider's lock and list with every other event.
            System.Threading.Monitor.Enter(this);
            try {
                // The lookup is deferred until a handler is actually added, so the container is
                // not queried before that.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The source issues a cookie for this registration alone.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventSetOptionToACU stores its handlers in another field, so the two ACU option
                // events never share a helper.
                _DIUCSAPIEventssh.m_EventGetOptionFromACUDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper matching on m_EventGetOptionFromACUDelegate.
        /// EventSetOptionToACU helpers are skipped.
        /// </summary>
        public void remove_EventGetOptionFromACU(_DIUCSAPIEvents_EventGetOptionFromACUEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // The null list check also covers a remove that arrives after the last helper was
                // already released.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [Get O1, Set S1, Get O2] gives count 3.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, removing O1's handler, also held by O2,
                            // matches at index 0. O2 stays advised.
                            if (((_DIUCSAPIEventssh.m_EventGetOptionFromACUDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetOptionFromACUDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 3 means the connection point
                                // stays.
                                if ((count > 1)) {
                                    break;
                                }
                                // Here the list held only the matching helper, so no other
                                // registration depends on the connection point.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventSetOptionToACU, stored in m_EventSetOptionToACUDelegate on
        /// a fresh helper.
        /// </summary>
        public void add_EventSetOptionToACU(_DIUCSAPIEvents_EventSetOptionToACUEventHandler eventHandler) {
            // Every accessor takes the same monitor, so EventSetOptionToACU and
            // EventGetOptionFromACU subscriptions do not interleave.
            System.Threading.Monitor.Enter(this);
            try {
                // After Init the connection point stays until the last helper of any event is
                // removed.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The helper is registered as a sink, and the cookie returned identifies it later.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventSetOptionToACU looks at this field.
                _DIUCSAPIEventssh.m_EventSetOptionToACUDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper matching on m_EventSetOptionToACUDelegate.
        /// EventGetOptionFromACU helpers are skipped.
        /// </summary>
        public void remove_EventSetOptionToACU(_DIUCSAPIEvents_EventSetOptionToACUEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // When no subscriptions exist, the remove leaves everything unchanged.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [Set S1] alone gives count 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, S1's handler matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventSetOptionToACUDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventSetOptionToACUDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 does not exceed 1, so the
                                // release path below runs.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released and a
                                // later add of any event calls Init again.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetLockScheduleFromACU, with one advised helper per call.
        /// </summary>
        public void add_EventGetLockScheduleFromACU(_DIUCSAPIEvents_EventGetLockScheduleFromACUEventHandler eventHandler) {
            // The lock spans the whole subscription, from the lookup through the list append.
            System.Threading.Monitor.Enter(this);
            try {
                // A true result starts a fresh period of activity: Init assigns the connection
                // point and a new empty list.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // One Advise per add, so duplicate handlers become duplicate registrations with
                // their own cookies.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // This is the only place this event's handlers are recorded, apart from the
                // source's own hold on the helper.
                _DIUCSAPIEventssh.m_EventGetLockScheduleFromACUDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest EventGetLockScheduleFromACU helper holding the handler. It
        /// releases the connection point only when it was the last helper.
        /// </summary>
        public void remove_EventGetLockScheduleFromACU(_DIUCSAPIEvents_EventGetLockScheduleFromACUEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // Without this check, a remove in the starting state would fail on the null list.
                if ((this.m_aEventSinkHelpers != null)) {
                    // This snapshot, taken before any change, is what the release decision later
                    // reads.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Example: [GetLock L, SetLock M]; removing L matches at index 0, and
                            // M's helper, holding M in another field, is never compared.
                            if (((_DIUCSAPIEventssh.m_EventGetLockScheduleFromACUDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetLockScheduleFromACUDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count is 2, so this remove leaves the
                                // connection point for M.
                                if ((count > 1)) {
                                    break;
                                }
                                // If the helper was the only entry, the connection point is
                                // released right after its Unadvise.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventSetLockScheduleToACU, with one advised helper per call.
        /// </summary>
        public void add_EventSetLockScheduleToACU(_DIUCSAPIEvents_EventSetLockScheduleToACUEventHandler eventHandler) {
            // The same monitor as the GetLockSchedule accessors, so their adds and removes cannot
            // overlap with this one.
            System.Threading.Monitor.Enter(this);
            try {
                // Init only runs when no helper of any event is advised.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie from this call is the only value Unadvise can later use for this
                // helper.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // The handler is kept only on this helper, separate from the other lock-schedule
                // event.
                _DIUCSAPIEventssh.m_EventSetLockScheduleToACUDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest EventSetLockScheduleToACU helper holding the handler. It releases
        /// the connection point only when it was the last helper.
        /// </summary>
        public void remove_EventSetLockScheduleToACU(_DIUCSAPIEvents_EventSetLockScheduleToACUEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list here means everything is already released, so the method does
                // nothing.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [GetLock L] alone, then a remove of M for this event: count is 1
                    // and the scan finds no match.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, L's helper keeps L in another field, so it
                            // is not compared and the list stays [GetLock L].
                            if (((_DIUCSAPIEventssh.m_EventSetLockScheduleToACUDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventSetLockScheduleToACUDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // When count exceeds 1, other helpers still need the connection
                                // point, so this remove stops here.
                                if ((count > 1)) {
                                    break;
                                }
                                // Reached only with a count of 1. The connection point reference
                                // held since Init is released here.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventAlarmFromACU. A new sink helper is advised even if the
        /// handler is already present.
        /// </summary>
        public void add_EventAlarmFromACU(_DIUCSAPIEvents_EventAlarmFromACUEventHandler eventHandler) {
            // Monitor.Enter on this instance serialises this add against every other accessor of
            // the provider.
            System.Threading.Monitor.Enter(this);
            try {
                // Whether another event already looked up the connection point decides whether
                // Init runs now.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The source keeps this helper registered until Unadvise is called with this
                // cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Setting the EventAlarmFromACU field is what lets remove_EventAlarmFromACU find
                // this helper later.
                _DIUCSAPIEventssh.m_EventAlarmFromACUDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventAlarmFromACU subscription, matching only m_EventAlarmFromACUDelegate.
        /// </summary>
        public void remove_EventAlarmFromACU(_DIUCSAPIEvents_EventAlarmFromACUEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // This check covers removes that run before any add or after the final release.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [Alarm A, Alarm A] gives count 2 for the first remove of A and
                    // count 1 for the second.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, both removes match at index 0, because the
                            // first one removed the older helper.
                            if (((_DIUCSAPIEventssh.m_EventAlarmFromACUDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventAlarmFromACUDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, the first remove stops here, since count
                                // was 2.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the second remove reaches this line with
                                // count 1 and releases the connection point.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetSirenFromTerminal through its own advised helper.
        /// </summary>
        public void add_EventGetSirenFromTerminal(_DIUCSAPIEvents_EventGetSirenFromTerminalEventHandler eventHandler) {
            // The lock covers Init as well as Advise, so they cannot overlap with a release
            // running in a remove.
            System.Threading.Monitor.Enter(this);
            try {
                // A remove of the last helper may have cleared the connection point, and then this
                // add looks it up again.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // A new registration is made even if this handler is already subscribed to
                // EventGetSirenFromTerminal.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventSetSirenToTerminal uses another field on another helper, so the two siren
                // events stay separate.
                _DIUCSAPIEventssh.m_EventGetSirenFromTerminalDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper whose m_EventGetSirenFromTerminalDelegate equals the handler.
        /// EventSetSirenToTerminal helpers stay.
        /// </summary>
        public void remove_EventGetSirenFromTerminal(_DIUCSAPIEvents_EventGetSirenFromTerminalEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // When the list is null, this remove returns without looking at the connection
                // point.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [GetSiren G, SetSiren S] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, G's helper matches at index 0. S's helper
                            // keeps S in its SetSiren field and would not match even if S were the
                            // same delegate as G.
                            if (((_DIUCSAPIEventssh.m_EventGetSirenFromTerminalDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetSirenFromTerminalDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // S.
                                if ((count > 1)) {
                                    break;
                                }
                                // Only a remove of the last listed helper of any event gets this
                                // far.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventSetSirenToTerminal through its own advised helper.
        /// </summary>
        public void add_EventSetSirenToTerminal(_DIUCSAPIEvents_EventSetSirenToTerminalEventHandler eventHandler) {
            // Locking the provider makes the null check, Init, Advise and the append one step for
            // other threads.
            System.Threading.Monitor.Enter(this);
            try {
                // Both siren events rely on the same connection point, which the first add of
                // either event looks up.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie returned here belongs to this helper only.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventSetSirenToTerminal reads this field.
                _DIUCSAPIEventssh.m_EventSetSirenToTerminalDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper whose m_EventSetSirenToTerminalDelegate equals the handler.
        /// EventGetSirenFromTerminal helpers stay.
        /// </summary>
        public void remove_EventSetSirenToTerminal(_DIUCSAPIEvents_EventSetSirenToTerminalEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list also follows a remove that already released everything, so repeated
                // removes are harmless.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [SetSiren S] gives count 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, S matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventSetSirenToTerminalDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventSetSirenToTerminalDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test, so the release
                                // path runs.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released and
                                // both fields are nulled next.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetTerminalTime, with one helper and one cookie per call.
        /// </summary>
        public void add_EventGetTerminalTime(_DIUCSAPIEvents_EventGetTerminalTimeEventHandler eventHandler) {
            // The lock on this instance is the only synchronisation for the three fields.
            System.Threading.Monitor.Enter(this);
            try {
                // The connection point is shared, so this add may reuse one looked up by any
                // earlier add.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The helper becomes a registered sink of the source under the returned cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // The handler is stored in the EventGetTerminalTime field, which only
                // remove_EventGetTerminalTime compares.
                _DIUCSAPIEventssh.m_EventGetTerminalTimeDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises one EventGetTerminalTime helper, the earliest one added with this handler.
        /// </summary>
        public void remove_EventGetTerminalTime(_DIUCSAPIEvents_EventGetTerminalTimeEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // When this is null, no registration exists to undo.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [GetTime T1, PublicMessage P, GetTime T2], with T1 and T2 the same
                    // delegate, gives count 3.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, T1 at index 0 matches. P is not reached, and
                            // T2 stays for a later remove.
                            if (((_DIUCSAPIEventssh.m_EventGetTerminalTimeDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetTerminalTimeDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 3 makes this remove stop without
                                // releasing.
                                if ((count > 1)) {
                                    break;
                                }
                                // The release here needs the list to have held one helper before
                                // this removal.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetFpMinutiaeFromTerminal, stored in
        /// m_EventGetFpMinutiaeFromTerminalDelegate.
        /// </summary>
        public void add_EventGetFpMinutiaeFromTerminal(_DIUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler eventHandler) {
            // All accessors lock this same object, so subscriptions to different events still run
            // one after another.
            System.Threading.Monitor.Enter(this);
            try {
                // Init is skipped whenever some helper is currently advised.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The source is given a new sink object each time, never a reused helper.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // The handler is stored only in this event's field on this one helper.
                _DIUCSAPIEventssh.m_EventGetFpMinutiaeFromTerminalDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventGetFpMinutiaeFromTerminal subscription. Nothing happens if no helper
        /// holds the handler.
        /// </summary>
        public void remove_EventGetFpMinutiaeFromTerminal(_DIUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list stands for no active subscription, so the method does nothing.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [FpMinutiae F] with a remove of some other handler Z gives count 1,
                    // and no match follows.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, F's delegate is not equal to Z, so the loop
                            // ends without changing the list or the connection point.
                            if (((_DIUCSAPIEventssh.m_EventGetFpMinutiaeFromTerminalDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetFpMinutiaeFromTerminalDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // With more helpers present, the loop stops here and leaves the
                                // connection point.
                                if ((count > 1)) {
                                    break;
                                }
                                // Reached only when the matching helper was the single listed one.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventAntipassbackEx. Its helpers are kept apart from those of
        /// EventAntipassback.
        /// </summary>
        public void add_EventAntipassbackEx(_DIUCSAPIEvents_EventAntipassbackExEventHandler eventHandler) {
            // The lock makes this add wait for any remove of EventAntipassback that is running,
            // because both use the same list.
            System.Threading.Monitor.Enter(this);
            try {
                // The lookup happens only when the connection point is absent.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Every call to this method creates and advises a separate sink.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventAntipassback stores its handlers in a separate field, so the two events
                // never remove each other's helpers.
                _DIUCSAPIEventssh.m_EventAntipassbackExDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventAntipassbackEx subscription, matching only
        /// m_EventAntipassbackExDelegate and never EventAntipassback helpers.
        /// </summary>
        public void remove_EventAntipassbackEx(_DIUCSAPIEvents_EventAntipassbackExEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // Removing when nothing is subscribed does nothing.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [Antipassback A, AntipassbackEx X] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, X's helper at index 1 matches. A's helper
                            // keeps A in its EventAntipassback field and is passed over.
                            if (((_DIUCSAPIEventssh.m_EventAntipassbackExDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventAntipassbackExDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 leaves the connection point for
                                // A.
                                if ((count > 1)) {
                                    break;
                                }
                                // Reached with count 1 only, when the matching helper was the one
                                // entry.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetVoipInfoFromTerminal through a new advised helper.
        /// </summary>
        public void add_EventGetVoipInfoFromTerminal(_DIUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler eventHandler) {
            // This is the shared provider lock, held until the finally block.
            System.Threading.Monitor.Enter(this);
            try {
                // Whichever of the VoIP events is subscribed first triggers the lookup for both.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Advise makes this helper a registered sink and returns its cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // The GetVoipInfo handler is stored in its own field, apart from the SetVoipInfo
                // handlers.
                _DIUCSAPIEventssh.m_EventGetVoipInfoFromTerminalDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest helper whose m_EventGetVoipInfoFromTerminalDelegate matches.
        /// EventSetVoipInfoToTerminal helpers are untouched.
        /// </summary>
        public void remove_EventGetVoipInfoFromTerminal(_DIUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // No subscription of any event exists when this is null.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [GetVoip G, SetVoip S, GetVoip G] gives count 3.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, the first G matches at index 0. The second G
                            // stays advised.
                            if (((_DIUCSAPIEventssh.m_EventGetVoipInfoFromTerminalDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetVoipInfoFromTerminalDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 3 keeps the connection point.
                                if ((count > 1)) {
                                    break;
                                }
                                // Only the single-helper case releases the connection point.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventSetVoipInfoToTerminal through a new advised helper.
        /// </summary>
        public void add_EventSetVoipInfoToTerminal(_DIUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler eventHandler) {
            // The same lock as all other accessors, held for the whole subscription.
            System.Threading.Monitor.Enter(this);
            try {
                // The shared connection point may already have been looked up by an earlier add of
                // EventGetVoipInfoFromTerminal.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this SetVoipInfo registration on its own.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventSetVoipInfoToTerminal reads this field.
                _DIUCSAPIEventssh.m_EventSetVoipInfoToTerminalDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest helper whose m_EventSetVoipInfoToTerminalDelegate matches.
        /// EventGetVoipInfoFromTerminal helpers are untouched.
        /// </summary>
        public void remove_EventSetVoipInfoToTerminal(_DIUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means no registration exists.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after the list [GetVoip G, SetVoip S, GetVoip G] has lost its first
                    // G, it is [S, G], and count is 2 here.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, S at index 0 matches.
                            if (((_DIUCSAPIEventssh.m_EventSetVoipInfoToTerminalDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventSetVoipInfoToTerminalDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // the remaining G.
                                if ((count > 1)) {
                                    break;
                                }
                                // The connection point is released only after the one remaining
                                // helper was unadvised.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventTerminalConnected, which has its own helpers apart from
        /// EventTerminalDisconnected.
        /// </summary>
        public void add_EventTerminalConnected(_DIUCSAPIEvents_EventTerminalConnectedEventHandler eventHandler) {
            // Locking serialises this add with EventTerminalDisconnected and every other accessor,
            // since all share one list.
            System.Threading.Monitor.Enter(this);
            try {
                // The first add of any event after a full release calls Init again.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The returned cookie is the key for this TerminalConnected registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Connected and disconnected handlers are kept in different fields and therefore
                // on different helpers.
                _DIUCSAPIEventssh.m_EventTerminalConnectedDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventTerminalConnected subscription. If it was the last helper of any event,
        /// the connection point is released.
        /// </summary>
        public void remove_EventTerminalConnected(_DIUCSAPIEvents_EventTerminalConnectedEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // This check makes a remove in the starting state do nothing.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [Connected C, Disconnected D] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, C's helper matches at index 0. D's helper is
                            // never compared.
                            if (((_DIUCSAPIEventssh.m_EventTerminalConnectedDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventTerminalConnectedDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // D.
                                if ((count > 1)) {
                                    break;
                                }
                                // Reached when the matching helper was the list's only entry.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventTerminalDisconnected, with one advised helper per call.
        /// </summary>
        public void add_EventTerminalDisconnected(_DIUCSAPIEvents_EventTerminalDisconnectedEventHandler eventHandler) {
            // The add waits on the provider lock, the same one any remove takes.
            System.Threading.Monitor.Enter(this);
            try {
                // When a remove of the last helper has cleared the connection point, this add
                // restores it through Init.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each add makes its own registration with the source.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventTerminalDisconnected reads this field.
                _DIUCSAPIEventssh.m_EventTerminalDisconnectedDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventTerminalDisconnected subscription. Helpers for EventTerminalConnected
        /// are never matched.
        /// </summary>
        public void remove_EventTerminalDisconnected(_DIUCSAPIEvents_EventTerminalDisconnectedEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // When this is null, nothing is subscribed, so there is nothing to unadvise.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after C was removed from [Connected C, Disconnected D], the list is
                    // [D] and count is 1 here.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, D matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventTerminalDisconnectedDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventTerminalDisconnectedDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test, so the release
                                // follows.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released and
                                // both fields go back to null.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventRealTimeAccessLog. A repeated add advises a second sink for
        /// the same handler.
        /// </summary>
        public void add_EventRealTimeAccessLog(_DIUCSAPIEvents_EventRealTimeAccessLogEventHandler eventHandler) {
            // The provider lock covers the whole subscription.
            System.Threading.Monitor.Enter(this);
            try {
                // Init runs only when no connection point is held.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // A second add of the same handler produces a second sink and a second cookie
                // here.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventRealTimeAccessLog matches on this field.
                _DIUCSAPIEventssh.m_EventRealTimeAccessLogDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the first EventRealTimeAccessLog helper holding the handler, leaving any
        /// duplicates advised.
        /// </summary>
        public void remove_EventRealTimeAccessLog(_DIUCSAPIEvents_EventRealTimeAccessLogEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means no helper is listed, so nothing is done.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [RealTime R, RealTime R] gives count 2 for the first remove of R.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, the first R at index 0 matches.
                            if (((_DIUCSAPIEventssh.m_EventRealTimeAccessLogDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventRealTimeAccessLogDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 means the other R keeps the
                                // connection point alive.
                                if ((count > 1)) {
                                    break;
                                }
                                // The release needs the matched helper to have been the only one
                                // listed.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetAccessLog through a fresh helper and cookie.
        /// </summary>
        public void add_EventGetAccessLog(_DIUCSAPIEvents_EventGetAccessLogEventHandler eventHandler) {
            // The same monitor as every accessor, so this add sees the list and the connection
            // point consistently.
            System.Threading.Monitor.Enter(this);
            try {
                // The lookup is shared with every other event.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie is specific to this GetAccessLog registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventGetAccessLogCount uses another field on other helpers.
                _DIUCSAPIEventssh.m_EventGetAccessLogDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventGetAccessLog subscription. EventGetAccessLogCount helpers are separate
        /// and stay.
        /// </summary>
        public void remove_EventGetAccessLog(_DIUCSAPIEvents_EventGetAccessLogEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // When this is null, the remove returns without changes.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [AccessLog L, AccessLogCount K] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, L matches at index 0. K's helper keeps K in
                            // its GetAccessLogCount field.
                            if (((_DIUCSAPIEventssh.m_EventGetAccessLogDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetAccessLogDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // K.
                                if ((count > 1)) {
                                    break;
                                }
                                // Reached only when no other helper was listed.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetAccessLogCount through a fresh helper and cookie.
        /// </summary>
        public void add_EventGetAccessLogCount(_DIUCSAPIEvents_EventGetAccessLogCountEventHandler eventHandler) {
            // Subscribing takes the same provider lock as every other accessor.
            System.Threading.Monitor.Enter(this);
            try {
                // After a full release this add calls Init again.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The source receives this helper as a new sink.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventGetAccessLogCount reads this field.
                _DIUCSAPIEventssh.m_EventGetAccessLogCountDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventGetAccessLogCount subscription. EventGetAccessLog helpers are separate
        /// and stay.
        /// </summary>
        public void remove_EventGetAccessLogCount(_DIUCSAPIEvents_EventGetAccessLogCountEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A remove without any subscription does nothing here.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after L was removed from [AccessLog L, AccessLogCount K], the list
                    // is [K] and count is 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, K matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventGetAccessLogCountDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetAccessLogCountDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test, so the release
                                // runs.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released and
                                // both fields are nulled.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventAddUser, stored in m_EventAddUserDelegate.
        /// </summary>
        public void add_EventAddUser(_DIUCSAPIEvents_EventAddUserEventHandler eventHandler) {
            // This is the shared provider lock.
            System.Threading.Monitor.Enter(this);
            try {
                // Init runs only when no connection point is held.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each add advises its own sink under a new cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventAddUser compares this field.
                _DIUCSAPIEventssh.m_EventAddUserDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest helper whose m_EventAddUserDelegate equals the handler.
        /// </summary>
        public void remove_EventAddUser(_DIUCSAPIEvents_EventAddUserEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing is subscribed.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [AddUser U, DeleteUser D, AddUser U] gives count 3.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, the first U at index 0 matches. The U at
                            // index 2 stays advised.
                            if (((_DIUCSAPIEventssh.m_EventAddUserDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventAddUserDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 3 keeps the connection point.
                                if ((count > 1)) {
                                    break;
                                }
                                // The release happens only when this helper was the sole entry.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventDeleteUser, with helpers kept apart from those of
        /// EventDeleteAllUser.
        /// </summary>
        public void add_EventDeleteUser(_DIUCSAPIEvents_EventDeleteUserEventHandler eventHandler) {
            // The lock is held across the lookup, Advise and append.
            System.Threading.Monitor.Enter(this);
            try {
                // This add may reuse a connection point that an earlier add of any other event
                // looked up.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this DeleteUser registration alone.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventDeleteAllUser stores its handlers in another field.
                _DIUCSAPIEventssh.m_EventDeleteUserDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventDeleteUser subscription. EventDeleteAllUser helpers are not matched.
        /// </summary>
        public void remove_EventDeleteUser(_DIUCSAPIEvents_EventDeleteUserEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // When the list is null, nothing is done.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [DeleteUser D, DeleteAllUser A] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, D at index 0 matches, and A is never
                            // compared.
                            if (((_DIUCSAPIEventssh.m_EventDeleteUserDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventDeleteUserDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // A.
                                if ((count > 1)) {
                                    break;
                                }
                                // Reached only with a single listed helper.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetUserCount, with one advised helper per call.
        /// </summary>
        public void add_EventGetUserCount(_DIUCSAPIEvents_EventGetUserCountEventHandler eventHandler) {
            // Serialised with all other accessors through the instance lock.
            System.Threading.Monitor.Enter(this);
            try {
                // The lookup happens only while no connection point is held.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each call registers a separate sink.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventGetUserCount reads this field.
                _DIUCSAPIEventssh.m_EventGetUserCountDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first EventGetUserCount helper holding the handler. An unknown handler is
        /// ignored.
        /// </summary>
        public void remove_EventGetUserCount(_DIUCSAPIEvents_EventGetUserCountEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A remove with nothing subscribed returns at this check.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [UserCount N] with a remove of N gives count 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, N matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventGetUserCountDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetUserCountDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 leads on to the release.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released because
                                // no sink remains.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetUserInfoList, with one advised helper per call.
        /// </summary>
        public void add_EventGetUserInfoList(_DIUCSAPIEvents_EventGetUserInfoListEventHandler eventHandler) {
            // All subscription changes for the provider go through this one lock.
            System.Threading.Monitor.Enter(this);
            try {
                // Init is called again after a full release.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Advise issues a cookie for this helper alone.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // The GetUserInfoList handler lives only in this field of this helper.
                _DIUCSAPIEventssh.m_EventGetUserInfoListDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper matching on m_EventGetUserInfoListDelegate and unadvises its
        /// cookie.
        /// </summary>
        public void remove_EventGetUserInfoList(_DIUCSAPIEvents_EventGetUserInfoListEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means no subscription exists.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [UserInfoList I, UserData J] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, I's helper matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventGetUserInfoListDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetUserInfoListDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // J.
                                if ((count > 1)) {
                                    break;
                                }
                                // Only reached when the matched helper was the only one.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetUserData, with one advised helper per call.
        /// </summary>
        public void add_EventGetUserData(_DIUCSAPIEvents_EventGetUserDataEventHandler eventHandler) {
            // The shared monitor is taken before any field is read.
            System.Threading.Monitor.Enter(this);
            try {
                // The first subscriber of any event causes the lookup.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Duplicate adds of one handler produce duplicate registrations.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventGetUserData reads this field.
                _DIUCSAPIEventssh.m_EventGetUserDataDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper matching on m_EventGetUserDataDelegate and unadvises its
        /// cookie.
        /// </summary>
        public void remove_EventGetUserData(_DIUCSAPIEvents_EventGetUserDataEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list makes the remove do nothing.
                if ((this.m_aEventSinkHelpers != null)) {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, J matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventGetUserDataDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetUserDataDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventAuthTypeWithUserID. Its helpers are kept apart from
        /// EventAuthTypeWithUniqueID.
        /// </summary>
        public void add_EventAuthTypeWithUserID(_DIUCSAPIEvents_EventAuthTypeWithUserIDEventHandler eventHandler) {
            // This add is serialised with the UniqueID variant and every other accessor.
            System.Threading.Monitor.Enter(this);
            try {
                // The connection point is looked up only when none is held.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this UserID registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventAuthTypeWithUniqueID uses another field, so the two variants stay separate.
                _DIUCSAPIEventssh.m_EventAuthTypeWithUserIDDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventAuthTypeWithUserID subscription and never matches
        /// EventAuthTypeWithUniqueID helpers.
        /// </summary>
        public void remove_EventAuthTypeWithUserID(_DIUCSAPIEvents_EventAuthTypeWithUserIDEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing is registered.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [UserID U, UniqueID Q] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, U matches at index 0. Q's helper keeps Q in
                            // its UniqueID field.
                            if (((_DIUCSAPIEventssh.m_EventAuthTypeWithUserIDDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventAuthTypeWithUserIDDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // Q.
                                if ((count > 1)) {
                                    break;
                                }
                                // The release is reached only with count 1.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventVerifyCard through its own advised sink helper.
        /// </summary>
        public void add_EventVerifyCard(_DIUCSAPIEvents_EventVerifyCardEventHandler eventHandler) {
            // The same lock as every other accessor.
            System.Threading.Monitor.Enter(this);
            try {
                // Init runs only when no helper of any event is advised.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // A new sink is registered, with its own cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventVerifyCard reads this field.
                _DIUCSAPIEventssh.m_EventVerifyCardDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest helper whose m_EventVerifyCardDelegate equals the handler.
        /// </summary>
        public void remove_EventVerifyCard(_DIUCSAPIEvents_EventVerifyCardEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A remove with nothing subscribed returns at this check.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [VerifyCard V, VerifyPassword W] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, V matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventVerifyCardDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventVerifyCardDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // W.
                                if ((count > 1)) {
                                    break;
                                }
                                // Only the last listed helper's removal releases the connection
                                // point.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventVerifyPassword through its own advised sink helper.
        /// </summary>
        public void add_EventVerifyPassword(_DIUCSAPIEvents_EventVerifyPasswordEventHandler eventHandler) {
            // The shared provider lock is held throughout the subscription.
            System.Threading.Monitor.Enter(this);
            try {
                // After a full release, Init runs again here.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this VerifyPassword registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventVerifyPassword reads this field.
                _DIUCSAPIEventssh.m_EventVerifyPasswordDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest helper whose m_EventVerifyPasswordDelegate equals the handler.
        /// </summary>
        public void remove_EventVerifyPassword(_DIUCSAPIEvents_EventVerifyPasswordEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing is registered.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after V was removed from [VerifyCard V, VerifyPassword W], the list
                    // is [W] and count is 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, W matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventVerifyPasswordDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventVerifyPasswordDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventVerifyFinger1to1. Its helpers are kept apart from
        /// EventVerifyFinger1toN.
        /// </summary>
        public void add_EventVerifyFinger1to1(_DIUCSAPIEvents_EventVerifyFinger1to1EventHandler eventHandler) {
            // Both fingerprint events share this lock with all other accessors.
            System.Threading.Monitor.Enter(this);
            try {
                // The lookup happens only when no connection point is held.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // A separate sink is registered for each add.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventVerifyFinger1toN keeps its handlers in another field.
                _DIUCSAPIEventssh.m_EventVerifyFinger1to1Delegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventVerifyFinger1to1 subscription. EventVerifyFinger1toN helpers are
        /// skipped.
        /// </summary>
        public void remove_EventVerifyFinger1to1(_DIUCSAPIEvents_EventVerifyFinger1to1EventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means there is nothing to remove.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [1to1 F, 1toN G] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, F matches at index 0, and G is not compared.
                            if (((_DIUCSAPIEventssh.m_EventVerifyFinger1to1Delegate != null) 
                                        && _DIUCSAPIEventssh.m_EventVerifyFinger1to1Delegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // G.
                                if ((count > 1)) {
                                    break;
                                }
                                // Reached only when the matched helper was the single entry.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventVerifyFinger1toN. Its helpers are kept apart from
        /// EventVerifyFinger1to1.
        /// </summary>
        public void add_EventVerifyFinger1toN(_DIUCSAPIEvents_EventVerifyFinger1toNEventHandler eventHandler) {
            // This is the same instance lock as the 1to1 accessors.
            System.Threading.Monitor.Enter(this);
            try {
                // Init is skipped while any helper is advised.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this 1toN registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventVerifyFinger1toN reads this field.
                _DIUCSAPIEventssh.m_EventVerifyFinger1toNDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventVerifyFinger1toN subscription. EventVerifyFinger1to1 helpers are
        /// skipped.
        /// </summary>
        public void remove_EventVerifyFinger1toN(_DIUCSAPIEvents_EventVerifyFinger1toNEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing is subscribed.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after F was removed from [1to1 F, 1toN G], the list is [G] and
                    // count is 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, G matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventVerifyFinger1toNDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventVerifyFinger1toNDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventFirmwareUpgrading, with a new helper and cookie per call.
        /// </summary>
        public void add_EventFirmwareUpgrading(_DIUCSAPIEvents_EventFirmwareUpgradingEventHandler eventHandler) {
            // Taken before the connection point test, so no other accessor can change the field
            // between the test and its use.
            System.Threading.Monitor.Enter(this);
            try {
                // The shared connection point is looked up at most once while helpers exist.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each add is a separate registration with its own cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventFirmwareUpgraded stores its handlers in a different field.
                _DIUCSAPIEventssh.m_EventFirmwareUpgradingDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventFirmwareUpgrading subscription. EventFirmwareUpgraded helpers stay
        /// advised.
        /// </summary>
        public void remove_EventFirmwareUpgrading(_DIUCSAPIEvents_EventFirmwareUpgradingEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list makes this remove do nothing.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [Upgrading U, Upgraded D] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, U matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventFirmwareUpgradingDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventFirmwareUpgradingDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // D.
                                if ((count > 1)) {
                                    break;
                                }
                                // The release is reached only for a single listed helper.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventFirmwareUpgraded, with a new helper and cookie per call.
        /// </summary>
        public void add_EventFirmwareUpgraded(_DIUCSAPIEvents_EventFirmwareUpgradedEventHandler eventHandler) {
            // The same lock as the other firmware accessors.
            System.Threading.Monitor.Enter(this);
            try {
                // After a full release, Init runs again here.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this FirmwareUpgraded registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventFirmwareUpgraded reads this field.
                _DIUCSAPIEventssh.m_EventFirmwareUpgradedDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventFirmwareUpgraded subscription. EventFirmwareUpgrading helpers stay
        /// advised.
        /// </summary>
        public void remove_EventFirmwareUpgraded(_DIUCSAPIEvents_EventFirmwareUpgradedEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means no registration exists.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after U was removed from [Upgrading U, Upgraded D], the list is [D]
                    // and count is 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, D matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventFirmwareUpgradedDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventFirmwareUpgradedDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventFirmwareVersion, stored in m_EventFirmwareVersionDelegate.
        /// </summary>
        public void add_EventFirmwareVersion(_DIUCSAPIEvents_EventFirmwareVersionEventHandler eventHandler) {
            // The shared monitor guards the list and the connection point.
            System.Threading.Monitor.Enter(this);
            try {
                // Init runs only when no connection point is held.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The source gets a new sink under a new cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventFirmwareVersion reads this field.
                _DIUCSAPIEventssh.m_EventFirmwareVersionDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest EventFirmwareVersion helper holding the handler.
        /// </summary>
        public void remove_EventFirmwareVersion(_DIUCSAPIEvents_EventFirmwareVersionEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A remove with nothing subscribed returns here.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [Version R, OpenDoor O] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, R matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventFirmwareVersionDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventFirmwareVersionDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // O.
                                if ((count > 1)) {
                                    break;
                                }
                                // Only a lone helper's removal reaches this release.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventOpenDoor through a new advised helper.
        /// </summary>
        public void add_EventOpenDoor(_DIUCSAPIEvents_EventOpenDoorEventHandler eventHandler) {
            // All accessors lock this same provider instance.
            System.Threading.Monitor.Enter(this);
            try {
                // The lookup is shared across events and done only when missing.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each add registers a separate sink.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventOpenDoor reads this field.
                _DIUCSAPIEventssh.m_EventOpenDoorDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventOpenDoor subscription. The connection point is released only if no
        /// helper remains.
        /// </summary>
        public void remove_EventOpenDoor(_DIUCSAPIEvents_EventOpenDoorEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing to remove.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after R was removed from [Version R, OpenDoor O], the list is [O]
                    // and count is 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, O matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventOpenDoorDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventOpenDoorDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventTerminalStatus. Its helpers are kept apart from
        /// EventTerminalStatusEx.
        /// </summary>
        public void add_EventTerminalStatus(_DIUCSAPIEvents_EventTerminalStatusEventHandler eventHandler) {
            // This is the same lock as the EventTerminalStatusEx accessors.
            System.Threading.Monitor.Enter(this);
            try {
                // Init runs only while no helper is advised.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this TerminalStatus registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventTerminalStatusEx uses another field, so the two status events never share a
                // helper.
                _DIUCSAPIEventssh.m_EventTerminalStatusDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventTerminalStatus subscription and never matches EventTerminalStatusEx
        /// helpers.
        /// </summary>
        public void remove_EventTerminalStatus(_DIUCSAPIEvents_EventTerminalStatusEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing is registered.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [Status S, StatusEx X] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, S matches at index 0, and X is not compared.
                            if (((_DIUCSAPIEventssh.m_EventTerminalStatusDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventTerminalStatusDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // X.
                                if ((count > 1)) {
                                    break;
                                }
                                // Reached only when the matched helper was the only one listed.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventControlPeripheralDevice, with one advised helper per call.
        /// </summary>
        public void add_EventControlPeripheralDevice(_DIUCSAPIEvents_EventControlPeripheralDeviceEventHandler eventHandler) {
            // The shared lock is held for the whole subscription.
            System.Threading.Monitor.Enter(this);
            try {
                // After a full release, Init runs again here.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each add is a separate sink with its own cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventControlPeripheralDevice reads this field.
                _DIUCSAPIEventssh.m_EventControlPeripheralDeviceDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the first helper whose m_EventControlPeripheralDeviceDelegate equals the
        /// handler.
        /// </summary>
        public void remove_EventControlPeripheralDevice(_DIUCSAPIEvents_EventControlPeripheralDeviceEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing to do.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [Peripheral P] with a remove of P gives count 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, P matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventControlPeripheralDeviceDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventControlPeripheralDeviceDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventSetTAFunction through its own helper and cookie.
        /// </summary>
        public void add_EventSetTAFunction(_DIUCSAPIEvents_EventSetTAFunctionEventHandler eventHandler) {
            // The time-attendance events share this lock with every accessor.
            System.Threading.Monitor.Enter(this);
            try {
                // The lookup happens only when no connection point is held.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this SetTAFunction registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventGetTAFunction keeps its handlers in a different field.
                _DIUCSAPIEventssh.m_EventSetTAFunctionDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventSetTAFunction subscription. EventGetTAFunction helpers are not matched.
        /// </summary>
        public void remove_EventSetTAFunction(_DIUCSAPIEvents_EventSetTAFunctionEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing is registered.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [SetTA F, SetTATime T, GetTA G] gives count 3.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, F matches at index 0. G's helper is not
                            // reached.
                            if (((_DIUCSAPIEventssh.m_EventSetTAFunctionDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventSetTAFunctionDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 3 keeps the connection point.
                                if ((count > 1)) {
                                    break;
                                }
                                // Only a lone helper's removal releases the connection point.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventSetTATime through its own helper and cookie.
        /// </summary>
        public void add_EventSetTATime(_DIUCSAPIEvents_EventSetTATimeEventHandler eventHandler) {
            // The same instance lock as all other accessors.
            System.Threading.Monitor.Enter(this);
            try {
                // Init is skipped while any helper is advised.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // A new sink is registered under its own cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventSetTATime reads this field.
                _DIUCSAPIEventssh.m_EventSetTATimeDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper matching on m_EventSetTATimeDelegate and unadvises it.
        /// </summary>
        public void remove_EventSetTATime(_DIUCSAPIEvents_EventSetTATimeEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing to remove.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after F was removed from [SetTA F, SetTATime T, GetTA G], the list
                    // is [T, G] and count is 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, T matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventSetTATimeDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventSetTATimeDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // G.
                                if ((count > 1)) {
                                    break;
                                }
                                // Reached only when the list held this one helper.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventGetTAFunction through its own helper and cookie.
        /// </summary>
        public void add_EventGetTAFunction(_DIUCSAPIEvents_EventGetTAFunctionEventHandler eventHandler) {
            // The shared lock serialises this add with the other time-attendance accessors.
            System.Threading.Monitor.Enter(this);
            try {
                // After a full release, Init runs again here.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this GetTAFunction registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventGetTAFunction reads this field.
                _DIUCSAPIEventssh.m_EventGetTAFunctionDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventGetTAFunction subscription. EventSetTAFunction helpers are not matched.
        /// </summary>
        public void remove_EventGetTAFunction(_DIUCSAPIEvents_EventGetTAFunctionEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means no registration exists.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: the list [G] left over from the earlier examples gives count 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, G matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventGetTAFunctionDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventGetTAFunctionDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventAuthTypeWithUniqueID, with helpers kept apart from
        /// EventAuthTypeWithUserID.
        /// </summary>
        public void add_EventAuthTypeWithUniqueID(_DIUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler eventHandler) {
            // This is the same lock as the EventAuthTypeWithUserID accessors.
            System.Threading.Monitor.Enter(this);
            try {
                // Init runs only when no connection point is held.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each add registers a separate sink.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventAuthTypeWithUniqueID reads this field.
                _DIUCSAPIEventssh.m_EventAuthTypeWithUniqueIDDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventAuthTypeWithUniqueID subscription and never matches
        /// EventAuthTypeWithUserID helpers.
        /// </summary>
        public void remove_EventAuthTypeWithUniqueID(_DIUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing is subscribed.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after U was removed from [UserID U, UniqueID Q], the list is [Q]
                    // and count is 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, Q matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventAuthTypeWithUniqueIDDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventAuthTypeWithUniqueIDDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventDeleteAllUser, with helpers kept apart from
        /// EventDeleteUser.
        /// </summary>
        public void add_EventDeleteAllUser(_DIUCSAPIEvents_EventDeleteAllUserEventHandler eventHandler) {
            // This is the same lock as the EventDeleteUser accessors.
            System.Threading.Monitor.Enter(this);
            try {
                // The lookup is shared and happens only when missing.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this DeleteAllUser registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventDeleteAllUser reads this field.
                _DIUCSAPIEventssh.m_EventDeleteAllUserDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventDeleteAllUser subscription. EventDeleteUser helpers are not matched.
        /// </summary>
        public void remove_EventDeleteAllUser(_DIUCSAPIEvents_EventDeleteAllUserEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing to remove.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after D was removed from [DeleteUser D, DeleteAllUser A], the list
                    // is [A] and count is 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, A matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventDeleteAllUserDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventDeleteAllUserDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventPictureLog, stored in m_EventPictureLogDelegate on a fresh
        /// helper.
        /// </summary>
        public void add_EventPictureLog(_DIUCSAPIEvents_EventPictureLogEventHandler eventHandler) {
            // The shared provider lock is held throughout.
            System.Threading.Monitor.Enter(this);
            try {
                // After a full release, Init runs again here.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each add registers a separate sink under its own cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventPictureLog reads this field.
                _DIUCSAPIEventssh.m_EventPictureLogDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Unadvises the earliest EventPictureLog helper holding the handler. An unknown handler is
        /// ignored.
        /// </summary>
        public void remove_EventPictureLog(_DIUCSAPIEvents_EventPictureLogEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means no registration exists.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [PictureLog P, Antipassback A] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, P matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventPictureLogDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventPictureLogDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // A.
                                if ((count > 1)) {
                                    break;
                                }
                                // Only the removal of the last listed helper releases the
                                // connection point.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventAntipassback. Its helpers are kept apart from
        /// EventAntipassbackEx.
        /// </summary>
        public void add_EventAntipassback(_DIUCSAPIEvents_EventAntipassbackEventHandler eventHandler) {
            // This is the same lock as the EventAntipassbackEx accessors.
            System.Threading.Monitor.Enter(this);
            try {
                // Init runs only while no helper is advised.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this Antipassback registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventAntipassback reads this field.
                _DIUCSAPIEventssh.m_EventAntipassbackDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventAntipassback subscription and never matches EventAntipassbackEx
        /// helpers.
        /// </summary>
        public void remove_EventAntipassback(_DIUCSAPIEvents_EventAntipassbackEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing is subscribed.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after P was removed from [PictureLog P, Antipassback A], the list
                    // is [A] and count is 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, A matches at index 0. A helper holding A in
                            // its AntipassbackEx field would not.
                            if (((_DIUCSAPIEventssh.m_EventAntipassbackDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventAntipassbackDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventSetAccessControlData, with one advised helper per call.
        /// </summary>
        public void add_EventSetAccessControlData(_DIUCSAPIEvents_EventSetAccessControlDataEventHandler eventHandler) {
            // The shared lock guards the subscription steps.
            System.Threading.Monitor.Enter(this);
            try {
                // The lookup happens only when no connection point is held.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each add registers a separate sink.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventSetAccessControlData reads this field.
                _DIUCSAPIEventssh.m_EventSetAccessControlDataDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper matching on m_EventSetAccessControlDataDelegate and unadvises
        /// its cookie.
        /// </summary>
        public void remove_EventSetAccessControlData(_DIUCSAPIEvents_EventSetAccessControlDataEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing to remove.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [AccessControl C, FingerImage F] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, C matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventSetAccessControlDataDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventSetAccessControlDataDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // F.
                                if ((count > 1)) {
                                    break;
                                }
                                // Reached only when the matched helper was the single entry.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventFingerImageData, with one advised helper per call.
        /// </summary>
        public void add_EventFingerImageData(_DIUCSAPIEvents_EventFingerImageDataEventHandler eventHandler) {
            // The same instance lock as every other accessor.
            System.Threading.Monitor.Enter(this);
            try {
                // After a full release, Init runs again here.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this FingerImageData registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventFingerImageData reads this field.
                _DIUCSAPIEventssh.m_EventFingerImageDataDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes the first helper matching on m_EventFingerImageDataDelegate and unadvises its
        /// cookie.
        /// </summary>
        public void remove_EventFingerImageData(_DIUCSAPIEvents_EventFingerImageDataEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing is registered.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after C was removed from [AccessControl C, FingerImage F], the list
                    // is [F] and count is 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, F matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventFingerImageDataDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventFingerImageDataDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventUserFileUpgrading, with a new helper and cookie per call.
        /// </summary>
        public void add_EventUserFileUpgrading(_DIUCSAPIEvents_EventUserFileUpgradingEventHandler eventHandler) {
            // The user-file events share this lock with every accessor.
            System.Threading.Monitor.Enter(this);
            try {
                // Init runs only when no connection point is held.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // Each add registers a separate sink under a new cookie.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // EventUserFileUpgraded stores its handlers in another field.
                _DIUCSAPIEventssh.m_EventUserFileUpgradingDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventUserFileUpgrading subscription. EventUserFileUpgraded helpers stay
        /// advised.
        /// </summary>
        public void remove_EventUserFileUpgrading(_DIUCSAPIEvents_EventUserFileUpgradingEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means nothing to remove.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: [FileUpgrading U, FileUpgraded D] gives count 2.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, U matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventUserFileUpgradingDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventUserFileUpgradingDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 2 keeps the connection point for
                                // D.
                                if ((count > 1)) {
                                    break;
                                }
                                // Only a lone helper's removal reaches this release.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribes a handler to EventUserFileUpgraded, with a new helper and cookie per call.
        /// </summary>
        public void add_EventUserFileUpgraded(_DIUCSAPIEvents_EventUserFileUpgradedEventHandler eventHandler) {
            // This is the same lock as the EventUserFileUpgrading accessors.
            System.Threading.Monitor.Enter(this);
            try {
                // After a full release, Init runs again here.
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = new RentaLia._DIUCSAPIEvents_SinkHelper();
                int dwCookie = 0;
                // The cookie identifies this UserFileUpgraded registration.
                this.m_ConnectionPoint.Advise(_DIUCSAPIEventssh, out dwCookie);
                _DIUCSAPIEventssh.m_dwCookie = dwCookie;
                // Only remove_EventUserFileUpgraded reads this field.
                _DIUCSAPIEventssh.m_EventUserFileUpgradedDelegate = eventHandler;
                this.m_aEventSinkHelpers.Add(_DIUCSAPIEventssh);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes one EventUserFileUpgraded subscription. If that was the last helper of any
        /// event, the connection point is released.
        /// </summary>
        public void remove_EventUserFileUpgraded(_DIUCSAPIEvents_EventUserFileUpgradedEventHandler eventHandler) {
            System.Threading.Monitor.Enter(this);
            try {
                // A null list means no registration exists.
                if ((this.m_aEventSinkHelpers != null)) {
                    // Example: after U was removed from [FileUpgrading U, FileUpgraded D], the
                    // list is [D] and count is 1.
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < count)) {
                        for (
                         ; (true & (index < count)); 
                         index = (index + 1)) {
                            RentaLia._DIUCSAPIEvents_SinkHelper _DIUCSAPIEventssh = ((RentaLia._DIUCSAPIEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                            // Continuing the example, D matches at index 0.
                            if (((_DIUCSAPIEventssh.m_EventUserFileUpgradedDelegate != null) 
                                        && _DIUCSAPIEventssh.m_EventUserFileUpgradedDelegate.Equals(eventHandler))) {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(_DIUCSAPIEventssh.m_dwCookie);
                                // Continuing the example, count 1 fails this test.
                                if ((count > 1)) {
                                    break;
                                }
                                // Continuing the example, the connection point is released and the
                                // provider is back in its starting state.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Stores the event source. Nothing is queried until the first add, so a provider that
        /// never receives a handler never touches the connection point.
        /// </summary>
        public _DIUCSAPIEvents_EventProvider(object container) {
            // The cast queries the object for IConnectionPointContainer and throws
            // InvalidCastException if it is not supported.
            this.m_ConnectionPointContainer = ((IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Dispose reads neither the helper list nor the connection point. Advised helpers are
        /// unadvised only through the remove methods.
        /// </summary>
        public void Dispose() {
            // Finalize is invoked through reflection here (C# does not allow calling it directly).
            typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            // Suppressing finalization afterwards stops the GC from calling Finalize a second time
            // for this object.
            System.GC.SuppressFinalize(this);
        }
    }
}
