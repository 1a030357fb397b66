/*
 * Receives events from a COM source through the _DirectSSEvents interface and hands each one to
 * managed code. Every event method checks its own public delegate field and, when a handler is
 * set, calls it with the same arguments in the same order; when the field is null the event is
 * ignored. Handlers are assigned to these fields from outside the class, so the class itself only
 * forwards and keeps no event state. The class also carries an integer field, m_dwCookie, which
 * starts at zero and is never read here.
 */
#pragma warning disable 1591

namespace ACTIVEVOICEPROJECTLib
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    using _FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

    /// <summary>
    /// ClassInterfaceType.None stops an automatic class interface from being generated, so COM
    /// callers reach this object only through the interfaces it implements. FHidden marks the type
    /// as hidden in the type library.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _DirectSSEvents_SinkHelper : _DirectSSEvents
    {
        /// <summary>
        /// Each delegate field stands for one event method below, and null means no handler is
        /// attached. The fields are public so that code outside the class can assign and clear them
        /// directly.
        /// </summary>
        public _DirectSSEvents_ClickInEventHandler m_ClickInDelegate;
        public _DirectSSEvents_ClickOutEventHandler m_ClickOutDelegate;
        public _DirectSSEvents_AudioStartEventHandler m_AudioStartDelegate;
        public _DirectSSEvents_AudioStopEventHandler m_AudioStopDelegate;
        public _DirectSSEvents_AttribChangedEventHandler m_AttribChangedDelegate;
        public _DirectSSEvents_VisualEventHandler m_VisualDelegate;
        public _DirectSSEvents_WordPositionEventHandler m_WordPositionDelegate;
        public _DirectSSEvents_BookMarkEventHandler m_BookMarkDelegate;
        public _DirectSSEvents_TextDataStartedEventHandler m_TextDataStartedDelegate;
        public _DirectSSEvents_TextDataDoneEventHandler m_TextDataDoneDelegate;
        public _DirectSSEvents_ActiveVoiceStartupEventHandler m_ActiveVoiceStartupDelegate;
        public _DirectSSEvents_DebuggingEventHandler m_DebuggingDelegate;
        public _DirectSSEvents_ErrorEventHandler m_ErrorDelegate;
        public _DirectSSEvents_warningEventHandler m_warningDelegate;
        public _DirectSSEvents_VisualFutureEventHandler m_VisualFutureDelegate;
        /// <summary>
        /// Starts at zero and is not used by any method in this class.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// The constructor is internal, so only code in this assembly can create a sink. Each
        /// assignment sets the value a new object already has, so every event is ignored until a
        /// handler is assigned.
        /// </summary>
        internal _DirectSSEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_ClickInDelegate = null;
            m_ClickOutDelegate = null;
            m_AudioStartDelegate = null;
            m_AudioStopDelegate = null;
            m_AttribChangedDelegate = null;
            m_VisualDelegate = null;
            m_WordPositionDelegate = null;
            m_BookMarkDelegate = null;
            m_TextDataStartedDelegate = null;
            m_TextDataDoneDelegate = null;
            m_ActiveVoiceStartupDelegate = null;
            m_DebuggingDelegate = null;
            m_ErrorDelegate = null;
            m_warningDelegate = null;
            m_VisualFutureDelegate = null;
        }

        public void ClickIn(int a, int b)
        {
            // This null check is the only guard in each forwarding method. Without it, an event
            // raised before a handler is set would throw a NullReferenceException back into the
            // COM caller.
            if (m_ClickInDelegate != null) {
                m_ClickInDelegate(a, b);
            }
        }

        public void ClickOut(int a, int b)
        {
            if (m_ClickOutDelegate != null) {
                m_ClickOutDelegate(a, b);
            }
        }

        public void AudioStart(int a, int b)
        {
            if (m_AudioStartDelegate != null) {
                m_AudioStartDelegate(a, b);
            }
        }

        public void AudioStop(int a, int b)
        {
            if (m_AudioStopDelegate != null) {
                m_AudioStopDelegate(a, b);
            }
        }

        public void AttribChanged(int a)
        {
            if (m_AttribChangedDelegate != null) {
                m_AttribChangedDelegate(a);
            }
        }

        /// <summary>
        /// All thirteen arguments, a mix of int and short, are forwarded by position, so the
        /// handler must take them in exactly this order.
        /// </summary>
        public void Visual(int a, int b, short c, short d, int e, short f, short g, short h, short i, short j, short k, short l, short m)
        {
            if (m_VisualDelegate != null) {
                m_VisualDelegate(a, b, c, d, e, f, g, h, i, j, k, l, m);
            }
        }

        public void WordPosition(int a, int b, int c)
        {
            if (m_WordPositionDelegate != null) {
                m_WordPositionDelegate(a, b, c);
            }
        }

        public void BookMark(int a, int b, int c)
        {
            if (m_BookMarkDelegate != null) {
                m_BookMarkDelegate(a, b, c);
            }
        }

        public void TextDataStarted(int a, int b)
        {
            if (m_TextDataStartedDelegate != null) {
                m_TextDataStartedDelegate(a, b);
            }
        }

        public void TextDataDone(int a, int b, int c)
        {
            if (m_TextDataDoneDelegate != null) {
                m_TextDataDoneDelegate(a, b, c);
            }
        }

        public void ActiveVoiceStartup(int a, int b)
        {
            if (m_ActiveVoiceStartupDelegate != null) {
                m_ActiveVoiceStartupDelegate(a, b);
            }
        }

        /// <summary>
        /// This event carries no data, so the handler is called with no arguments.
        /// </summary>
        public void Debugging()
        {
            if (m_DebuggingDelegate != null) {
                m_DebuggingDelegate();
            }
        }

        /// <summary>
        /// The uint code and both strings are passed to the handler exactly as they arrive.
        /// </summary>
        public void Error(uint a, string b, string c)
        {
            if (m_ErrorDelegate != null) {
                m_ErrorDelegate(a, b, c);
            }
        }

        /// <summary>
        /// The lowercase name is kept as it stands because it implements the interface member of
        /// the same name.
        /// </summary>
        public void warning(uint a, string b, string c)
        {
            if (m_warningDelegate != null) {
                m_warningDelegate(a, b, c);
            }
        }

        /// <summary>
        /// Like Visual, but with fourteen arguments, and the int and short positions differ from
        /// Visual's, so each handler must match its own signature.
        /// </summary>
        public void VisualFuture(int a, int b, int c, short d, short e, int f, short g, short h, short i, short j, short k, short l, short m, short n)
        {
            if (m_VisualFutureDelegate != null) {
                m_VisualFutureDelegate(a, b, c, d, e, f, g, h, i, j, k, l, m, n);
            }
        }
    }
}
