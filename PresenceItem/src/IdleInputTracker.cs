/*
 * Polls the system-wide time since the last keyboard or mouse input on a Windows Forms timer, and
 * turns it into two edge events: InputIdle once when idle time reaches the threshold, then
 * InputActive once when input resumes. The triggered flag carries state between ticks, so neither
 * event repeats while the state holds. Polling starts in the constructor, and Enabled pauses or
 * resumes it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PresenceItem
{
	public class IdleInputTracker
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct LASTINPUTINFO {
			public int size;
			public uint ticks;
		}
		Timer timer;

		[DllImport("user32")]
		private static extern bool GetLastInputInfo([In][Out]ref LASTINPUTINFO lii);

		[DllImport("kernel32")]
		private static extern uint GetTickCount();

		/// <summary>
		/// Threshold in milliseconds. The constructor always overwrites this default, and each tick
		/// reads it afresh, so a change through Interval applies from the next tick.
		/// </summary>
		private int triggerTime = 300000;
		private bool triggered = false;

		/// <summary>
		/// tickInterval is the polling period and timeout the idle threshold, both in milliseconds;
		/// with 1000 and 300000, idleness is reported at most about a second after five minutes
		/// without input.
		/// </summary>
		public IdleInputTracker(int tickInterval, int timeout) {
			triggerTime = timeout;
			timer = new Timer();
			timer.Interval = tickInterval;
			timer.Tick += new EventHandler(timer_Tick);
			timer.Enabled = true;
		}

		private void timer_Tick(object sender, EventArgs e) {
			TimeSpan idleTime = IdleTime;
			// With a 300000 ms threshold, a tick seeing 300400 ms raises InputIdle; later ticks
			// stay silent until one sees, say, 50 ms, which raises InputActive and rearms the idle
			// check.
			if(!triggered && idleTime.TotalMilliseconds >= triggerTime) {
				triggered = true;
				OnInputIdle(EventArgs.Empty);
			} else if(triggered && idleTime.TotalMilliseconds < triggerTime) {
				triggered = false;
				OnInputActive(EventArgs.Empty);	
			}
		}

		public static TimeSpan IdleTime {
			get {
				LASTINPUTINFO lii = new LASTINPUTINFO();
				// The Win32 call reads the structure's size field to know which layout it fills,
				// so it is set before the call.
				lii.size=Marshal.SizeOf(typeof(LASTINPUTINFO));
				GetLastInputInfo(ref lii);
				// Both values count milliseconds since system start in 32 bits, so their
				// difference is the idle time.
				uint tickCount = GetTickCount();
				if(tickCount >= lii.ticks) {
					return TimeSpan.FromMilliseconds(tickCount - lii.ticks);				
				} else {
					// The tick counter wraps at UInt32.MaxValue, and the step from it to 0 is one
					// more millisecond. For example, last input at 4294967000 and now 200 gives
					// 295 + 1 + 200 = 496 ms.
					return TimeSpan.FromMilliseconds((UInt64)UInt32.MaxValue - lii.ticks + 1 + tickCount);				
				}
			}
		}


		[Description("Time, in milliseconds, before triggering the InputIdle event.")]
		[DefaultValue(300000)]
		public int Interval {
			set {
				triggerTime = value;
			}
			get {
				return triggerTime;
			}
		}

		[Description("Occurs when there has been no user input for the duration given by the TiggerTime property.")]
		public event EventHandler InputIdle;

		protected virtual void OnInputIdle(EventArgs e) {
			if(InputIdle != null) InputIdle(this, e);
		}

		public event EventHandler InputActive;

		protected virtual void OnInputActive(EventArgs e) {
			if(InputActive != null) InputActive(this, e);
		}
		
		[Description("Gets or sets a value that determines if this tracker is active.")]
		[DefaultValue(true)]
		public bool Enabled {
			set {
				timer.Enabled = value;
			}
			get {
				return timer.Enabled;
			}
		}

	}
}
