/*
 * Lets managed code subscribe to the events of a COM object through that object's connection
 * point. Each added handler is wrapped in its own `_DirectSSEvents_SinkHelper`, which is advised
 * on the connection point and kept in one list together with the cookie it got back. Removing a
 * handler finds its helper by delegate equality, unadvises it by that cookie and drops it from the
 * list. Every event shares the same list and connection point, both created lazily on the first
 * add. The connection point is released when the last helper of any event is removed. All add and
 * remove accessors lock the provider instance, so they never run against this shared state at the
 * same time.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;

namespace ACTIVEVOICEPROJECTLib
{
	/// <summary>
	/// Implements the event interface by routing each subscription to the COM object's connection
	/// point instead of keeping a managed delegate chain.
	/// </summary>
	internal sealed class _DirectSSEvents_EventProvider : _DirectSSEvents_Event, IDisposable
	{

		#region _DirectSSEvents_EventProvider Members

		/// <summary>
		/// Set once by the constructor. `Init` reads it each time the connection point has to be
		/// looked up again after the last handler was removed.
		/// </summary>
		private IConnectionPointContainer m_ConnectionPointContainer;

		
		/// <summary>
		/// Holds one sink helper per added handler, across all events. It is null before the first
		/// add and again after the last remove, together with `m_ConnectionPoint`.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;

		
		/// <summary>
		/// Null means no handler is currently advised. Every add accessor tests it to decide
		/// whether `Init` must run first.
		/// </summary>
		private IConnectionPoint m_ConnectionPoint;

		
		/// <summary>
		/// Looks up the connection point for the event interface and starts an empty helper list.
		/// It is called only from add accessors, inside the lock, when `m_ConnectionPoint` is null.
		/// It replaces both fields, so calling it while helpers were still advised would lose their
		/// cookies.
		/// </summary>
		private void Init()
		{
			// FindConnectionPoint always assigns this before it is stored below, so the null only
			// satisfies definite assignment.
			IConnectionPoint connectionPoint = null;
			// `Guid(byte[])` takes exactly 16 bytes. These form the interface identifier under
			// which the container is asked for its connection point.
			Guid guid = new Guid(new byte[]
			{
				151,
				133,
				231,
				238,
				34,
				254,
				208,
				17,
				139,
				239,
				0,
				96,
				8,
				24,
				65,
				222
			});
			// `guid` is passed by ref because the COM signature takes a reference to the
			// identifier. If the container has no such connection point, the call fails with an
			// exception and neither field below is changed.
			this.m_ConnectionPointContainer.FindConnectionPoint(ref guid, out connectionPoint);
			this.m_ConnectionPoint = connectionPoint;
			// The list is recreated here rather than in the constructor. A later add after a full
			// removal then starts from an empty list instead of the null one left by the remove
			// accessor.
			this.m_aEventSinkHelpers = new ArrayList();
		}

		
		/// <summary>
		/// Each of the provider's events repeats this add/remove pattern and differs only in which
		/// delegate field of the helper it sets and matches.
		/// </summary>
		public event _DirectSSEvents_ClickInEventHandler ClickIn
		{
			
			add
			{
				// Every accessor of every event locks the same object. Init, Advise and the list
				// update therefore happen as one step, and a concurrent remove cannot release the
				// connection point between them.
				lock (this)
				{
					// First subscription, or first one after every handler was removed: look the
					// connection point up again.
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					// A new helper per handler means each handler has its own advisory and cookie.
					// Adding the same delegate twice advises twice and stores two helpers.
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					// If Advise throws, the helper is never added to the list, but the connection
					// point found by `Init` stays set.
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					// The cookie is the only handle for ending this advisory later. The remove
					// accessor passes it to Unadvise.
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					// Only this one delegate field is set on the helper. Its other event fields
					// stay null, which is why the remove loops test for null before calling
					// Equals.
					directSSEvents_SinkHelper.m_ClickInDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					// The list is null when no handler was ever added or after the last one was
					// removed. Removing in either state does nothing, as does removing a delegate
					// that was never added.
					if (this.m_aEventSinkHelpers != null)
					{
						// The count is taken before any removal. It both bounds the loop and
						// decides below whether this was the last helper. For example, with two
						// helpers [ClickIn, Error], removing the Error handler sees count 2.
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							// Delegate Equals compares target and method, so a freshly created
							// delegate for the same method on the same instance matches the one
							// that was added.
							if (directSSEvents_SinkHelper.m_ClickInDelegate != null && directSSEvents_SinkHelper.m_ClickInDelegate.Equals(value))
							{
								// The helper is taken out of the list before its advisory ends.
								// The loop stops right after, so the shifted indices are never
								// read.
								this.m_aEventSinkHelpers.RemoveAt(indice);
								// Ends only this helper's advisory. Helpers for other handlers and
								// other events stay connected.
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								// Count 1 before removal means the list is now empty across all
								// events. With [ClickIn, Error], removing Error sees 2 and keeps
								// the connection point, and then removing ClickIn sees 1 and
								// releases it.
								if (count == 1)
								{
									// Releases the runtime callable wrapper's reference to the
									// connection point obtained in `Init`.
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									// Both fields return to their initial null state, so the next
									// add of any event runs `Init` again.
									this.m_aEventSinkHelpers = null;
								}
								// Only the first matching helper is removed. A delegate added
								// twice needs two removes to end both advisories.
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern as ClickIn, storing and matching the helper's ClickOut delegate field.
		/// </summary>
		public event _DirectSSEvents_ClickOutEventHandler ClickOut
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_ClickOutDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							// Helpers advised for other events have a null ClickOut field and are
							// skipped here even if they wrap the same delegate instance.
							if (directSSEvents_SinkHelper.m_ClickOutDelegate != null && directSSEvents_SinkHelper.m_ClickOutDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's AudioStart delegate field.
		/// </summary>
		public event _DirectSSEvents_AudioStartEventHandler AudioStart
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_AudioStartDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_AudioStartDelegate != null && directSSEvents_SinkHelper.m_AudioStartDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									// Reached only when this AudioStart helper was the sole entry.
									// Any remaining handler of another event would have kept count
									// above 1.
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's AudioStop delegate field.
		/// </summary>
		public event _DirectSSEvents_AudioStopEventHandler AudioStop
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_AudioStopDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_AudioStopDelegate != null && directSSEvents_SinkHelper.m_AudioStopDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's AttribChanged delegate field.
		/// </summary>
		public event _DirectSSEvents_AttribChangedEventHandler AttribChanged
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_AttribChangedDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_AttribChangedDelegate != null && directSSEvents_SinkHelper.m_AttribChangedDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's Visual delegate field.
		/// </summary>
		public event _DirectSSEvents_VisualEventHandler Visual
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_VisualDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_VisualDelegate != null && directSSEvents_SinkHelper.m_VisualDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's WordPosition delegate field.
		/// </summary>
		public event _DirectSSEvents_WordPositionEventHandler WordPosition
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_WordPositionDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_WordPositionDelegate != null && directSSEvents_SinkHelper.m_WordPositionDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's BookMark delegate field.
		/// </summary>
		public event _DirectSSEvents_BookMarkEventHandler BookMark
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_BookMarkDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_BookMarkDelegate != null && directSSEvents_SinkHelper.m_BookMarkDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's TextDataStarted delegate field.
		/// </summary>
		public event _DirectSSEvents_TextDataStartedEventHandler TextDataStarted
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_TextDataStartedDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_TextDataStartedDelegate != null && directSSEvents_SinkHelper.m_TextDataStartedDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's TextDataDone delegate field.
		/// </summary>
		public event _DirectSSEvents_TextDataDoneEventHandler TextDataDone
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_TextDataDoneDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_TextDataDoneDelegate != null && directSSEvents_SinkHelper.m_TextDataDoneDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's ActiveVoiceStartup delegate field.
		/// </summary>
		public event _DirectSSEvents_ActiveVoiceStartupEventHandler ActiveVoiceStartup
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_ActiveVoiceStartupDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_ActiveVoiceStartupDelegate != null && directSSEvents_SinkHelper.m_ActiveVoiceStartupDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's Debugging delegate field.
		/// </summary>
		public event _DirectSSEvents_DebuggingEventHandler Debugging
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_DebuggingDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_DebuggingDelegate != null && directSSEvents_SinkHelper.m_DebuggingDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's Error delegate field.
		/// </summary>
		public event _DirectSSEvents_ErrorEventHandler Error
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_ErrorDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_ErrorDelegate != null && directSSEvents_SinkHelper.m_ErrorDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's warning delegate field.
		/// </summary>
		public event _DirectSSEvents_warningEventHandler warning
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_warningDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							if (directSSEvents_SinkHelper.m_warningDelegate != null && directSSEvents_SinkHelper.m_warningDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Same pattern, using the helper's VisualFuture delegate field.
		/// </summary>
		public event _DirectSSEvents_VisualFutureEventHandler VisualFuture
		{
			
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						this.Init();
					}
					_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = new _DirectSSEvents_SinkHelper();
					int cookie;
					this.m_ConnectionPoint.Advise(directSSEvents_SinkHelper, out cookie);
					directSSEvents_SinkHelper.m_dwCookie = cookie;
					directSSEvents_SinkHelper.m_VisualFutureDelegate = value;
					this.m_aEventSinkHelpers.Add(directSSEvents_SinkHelper);
				}
			}
			
			remove
			{
				lock (this)
				{
					if (this.m_aEventSinkHelpers != null)
					{
						int count = this.m_aEventSinkHelpers.Count;
						for (int indice = 0; indice != count; indice++)
						{
							_DirectSSEvents_SinkHelper directSSEvents_SinkHelper = (_DirectSSEvents_SinkHelper)this.m_aEventSinkHelpers[indice];
							// With three VisualFuture helpers where only the third matches,
							// indices 0 and 1 are checked and skipped, index 2 is removed, and
							// count 3 keeps the connection point.
							if (directSSEvents_SinkHelper.m_VisualFutureDelegate != null && directSSEvents_SinkHelper.m_VisualFutureDelegate.Equals(value))
							{
								this.m_aEventSinkHelpers.RemoveAt(indice);
								this.m_ConnectionPoint.Unadvise(directSSEvents_SinkHelper.m_dwCookie);
								if (count == 1)
								{
									Marshal.ReleaseComObject(this.m_ConnectionPoint);
									this.m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								}
								break;
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Takes the COM object whose events are exposed. Nothing is looked up here; the connection
		/// point is found on the first add.
		/// </summary>
		public _DirectSSEvents_EventProvider(object container)
		{
			// The explicit cast throws InvalidCastException if the object does not support the
			// container interface. A null container passes the cast and is only dereferenced in
			// `Init`.
			this.m_ConnectionPointContainer = (IConnectionPointContainer)container;
		}

		
		/// <summary>
		/// Only suppresses finalization. Advisories are ended solely through the remove accessors.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
