// Stands in for the subscriptions of the GroupLab.Networking shared dictionary, which cannot be had
// here.
using System;
using System.ComponentModel;

namespace GroupLab.Networking
{
	public enum SubscriptionNotification
	{
		NewValue,
		Deleted,
		Removed = Deleted
	}

	public delegate void SubscriptionEventHandler(object sender, SubscriptionEventArgs e);

	public class SubscriptionEventArgs : EventArgs
	{
		private SubscriptionNotification reason;
		private object value, previousValue;
		private string path;
		private bool hasIndex, hasPreviousValue;

		internal SubscriptionEventArgs(SubscriptionNotification reason, object value, string path, bool hasIndex, object previousValue, bool hasPreviousValue)
		{
			this.reason = reason;
			this.value = value;
			this.path = path;
			this.hasIndex = hasIndex;
			this.previousValue = previousValue;
			this.hasPreviousValue = hasPreviousValue;
		}

		public SubscriptionNotification Reason { get { return reason; } }
		public object Value { get { return value; } }
		/// <summary>The changed path; "path#N" for an appended value.</summary>
		public string Path { get { return path; } }
		public bool HasIndex { get { return hasIndex; } }
		public object PreviousValue { get { return previousValue; } }
		public bool HasPreviousValue { get { return hasPreviousValue; } }
	}

	/// <summary>
	/// Reports every value of Dictionary matching Pattern, then every change to one, once started
	/// (EndInit with Enabled, Dictionary and Pattern set).
	/// </summary>
	public class Subscription : Component, ISupportInitialize
	{
		private SharedDictionary dictionary;
		private string pattern;
		private bool enabled = true;
		private bool ended;
		// Non-null while started. A notification posted to an earlier start is dropped.
		private SharedDictionary running;
		private int start;

		public event SubscriptionEventHandler Notified;

		public SharedDictionary Dictionary
		{
			get { return dictionary; }
			set { Stop(); dictionary = value; Update(); }
		}

		/// <summary>A path; '?' stands for one whole segment.</summary>
		public string Pattern
		{
			get { return pattern; }
			set { Stop(); pattern = value; Update(); }
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; Update(); }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
			ended = true;
			Update();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
				Stop();
			base.Dispose(disposing);
		}

		private void Update()
		{
			if(!ended || !enabled || dictionary == null || pattern == null)
				Stop();
			else if(running == null)
			{
				running = dictionary;
				start++;
				dictionary.Subscribe(this);
			}
		}

		private void Stop()
		{
			if(running != null)
			{
				running.Unsubscribe(this);
				running = null;
			}
		}

		/// <summary>Posts the notification to the dictionary's synchronizing object.</summary>
		internal void Post(SubscriptionEventArgs e)
		{
			int posted = start;
			dictionary.Post(delegate
			{
				if(running != null && start == posted && Notified != null)
					Notified(this, e);
			});
		}
	}
}
