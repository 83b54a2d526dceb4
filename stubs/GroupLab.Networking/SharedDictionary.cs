// Stands in for the GroupLab.Networking shared dictionary, which cannot be had here: a local copy of
// the whole dictionary held by a DictionaryServer, kept up to date over one TCP connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace GroupLab.Networking
{
	/// <summary>
	/// A local copy of the shared dictionary. Reads come from the copy; writes go to the server and
	/// return once the server's answer has been applied here. Notifications are posted to the
	/// SynchronizingObject.
	/// </summary>
	public class SharedDictionary : Component
	{
		/// <summary>The values appended at one path ("path#-0").</summary>
		[Serializable]
		public class Vector : IEnumerable
		{
			private ArrayList items = new ArrayList();
			internal Vector() { }
			internal void Add(object item) { items.Add(item); }
			public int Count { get { return items.Count; } }
			public object this[int i] { get { return items[i]; } }
			public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
		}

		/// <summary>One path and its value, as given by a read with a pattern.</summary>
		public class Entry
		{
			private string path;
			private object value;
			internal Entry(string path, object value) { this.path = path; this.value = value; }
			public string Path { get { return path; } }
			public object Value { get { return value; } }
		}

		private const string AppendSuffix = "#-0";
		private static readonly TimeSpan answerTimeout = TimeSpan.FromSeconds(10);

		// Everything below is guarded by lock(copy).
		private SortedDictionary<string, object> copy = new SortedDictionary<string, object>(StringComparer.Ordinal);
		private List<Subscription> subscriptions = new List<Subscription>();
		private TcpClient tcp;
		private bool connected;
		private int sent, answered;

		private object sendLock = new object();
		private BinaryWriter writer;

		public string Url { get; set; }
		public ISynchronizeInvoke SynchronizingObject { get; set; }
		public event EventHandler Disconnected;

		public bool Connected { get { lock(copy) return connected; } }

		/// <summary>Connects to the server at Url ("tcp://host:port") and takes its whole copy.</summary>
		public void Open()
		{
			Uri uri = new Uri(Url);
			TcpClient client = new TcpClient(uri.Host, uri.Port);
			client.NoDelay = true;
			BinaryReader reader = new BinaryReader(client.GetStream());
			SortedDictionary<string, object> snapshot = new SortedDictionary<string, object>(StringComparer.Ordinal);
			for(int n = reader.ReadInt32(); n > 0; n--)
			{
				string path = reader.ReadString();
				if(reader.ReadBoolean())
				{
					Vector vector = new Vector();
					for(int count = reader.ReadInt32(); count > 0; count--)
						vector.Add(ReadValue(reader));
					snapshot[path] = vector;
				}
				else
					snapshot[path] = ReadValue(reader);
			}
			lock(copy)
			{
				copy = snapshot;
				tcp = client;
				connected = true;
				sent = answered = 0;
			}
			lock(sendLock)
				writer = new BinaryWriter(client.GetStream());
			Thread thread = new Thread(delegate() { Read(client, reader); });
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>Ends the connection; raises nothing.</summary>
		public void Close()
		{
			TcpClient client;
			lock(copy)
			{
				client = tcp;
				tcp = null;
				connected = false;
				Monitor.PulseAll(copy);
			}
			if(client != null)
				client.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
				Close();
			base.Dispose(disposing);
		}

		/// <summary>True when a value stands at exactly this path.</summary>
		public bool Contains(string path)
		{
			lock(copy)
				return copy.ContainsKey(path);
		}

		/// <summary>
		/// Get: a plain path gives its value or null; a path with '?' segments gives an IEnumerable of
		/// Entry for every match. Set: "path#-0" appends to the Vector at path, otherwise sets the value.
		/// </summary>
		public object this[string path]
		{
			get
			{
				lock(copy)
				{
					if(Array.IndexOf(path.Split('/'), "?") < 0)
					{
						object value;
						copy.TryGetValue(path, out value);
						return value;
					}
					ArrayList entries = new ArrayList();
					foreach(KeyValuePair<string, object> pair in copy)
						if(Matches(path, pair.Key))
							entries.Add(new Entry(pair.Key, pair.Value));
					return entries;
				}
			}
			set
			{
				MemoryStream stream = new MemoryStream();
				new BinaryFormatter().Serialize(stream, value);
				if(path.EndsWith(AppendSuffix))
					Send(DictionaryServer.AppendOp, path.Substring(0, path.Length - AppendSuffix.Length), stream.ToArray());
				else
					Send(DictionaryServer.SetOp, path, stream.ToArray());
			}
		}

		/// <summary>Removes the path and every path below it.</summary>
		public void Remove(string path)
		{
			Send(DictionaryServer.RemoveOp, path, null);
		}

		/// <summary>True when the path has as many segments as the pattern and each matches ('?' matches any).</summary>
		internal static bool Matches(string pattern, string path)
		{
			string[] p = pattern.Split('/'), s = path.Split('/');
			if(p.Length != s.Length)
				return false;
			for(int i = 0; i < p.Length; i++)
				if(p[i] != "?" && p[i] != s[i])
					return false;
			return true;
		}

		/// <summary>Starts reporting to the subscription, beginning with every value that matches now.</summary>
		internal void Subscribe(Subscription subscription)
		{
			lock(copy)
			{
				subscriptions.Add(subscription);
				foreach(KeyValuePair<string, object> pair in copy)
					if(Matches(subscription.Pattern, pair.Key))
						subscription.Post(new SubscriptionEventArgs(SubscriptionNotification.NewValue, pair.Value, pair.Key, false, null, false));
			}
		}

		internal void Unsubscribe(Subscription subscription)
		{
			lock(copy)
				subscriptions.Remove(subscription);
		}

		/// <summary>Runs the action later on the SynchronizingObject's thread (a pool thread when there is none).</summary>
		internal void Post(Action action)
		{
			ISynchronizeInvoke target = SynchronizingObject;
			if(target != null)
				target.BeginInvoke(action, null);
			else
				ThreadPool.QueueUserWorkItem(delegate { action(); });
		}

		/// <summary>
		/// Sends one request and waits until this copy has applied the server's answer to it. Without a
		/// connection the request is dropped: Disconnected tells the owner that changes no longer go out.
		/// </summary>
		private void Send(byte op, string path, byte[] value)
		{
			int number;
			lock(sendLock)
			{
				lock(copy)
				{
					if(!connected)
						return;
					number = ++sent;
				}
				try
				{
					writer.Write(op);
					writer.Write(path);
					if(value != null)
						DictionaryServer.WriteBlob(writer, value);
					writer.Flush();
				}
				catch(IOException)
				{
					return;
				}
			}
			DateTime end = DateTime.UtcNow + answerTimeout;
			lock(copy)
			{
				while(answered < number)
				{
					TimeSpan left = end - DateTime.UtcNow;
					if(!connected)
						return;
					if(left <= TimeSpan.Zero)
						throw new InvalidOperationException("The server did not answer.");
					Monitor.Wait(copy, left);
				}
			}
		}

		/// <summary>The connection's reader thread: applies what the server sends, in its order.</summary>
		private void Read(TcpClient client, BinaryReader reader)
		{
			try
			{
				while(true)
				{
					byte op = reader.ReadByte();
					bool own = reader.ReadBoolean();
					string path = reader.ReadString();
					int index = op == DictionaryServer.AppendOp ? reader.ReadInt32() : 0;
					object value = op == DictionaryServer.RemoveOp ? null : ReadValue(reader);
					string[] removed = new string[op == DictionaryServer.RemoveOp ? reader.ReadInt32() : 0];
					for(int i = 0; i < removed.Length; i++)
						removed[i] = reader.ReadString();
					lock(copy)
					{
						if(client != tcp)
							return;
						Apply(op, path, index, value, removed);
						if(own)
						{
							answered++;
							Monitor.PulseAll(copy);
						}
					}
				}
			}
			catch(Exception)
			{
				lock(copy)
				{
					if(client != tcp)
						return;
					tcp = null;
					connected = false;
					Monitor.PulseAll(copy);
				}
				client.Close();
				Post(delegate
				{
					if(Disconnected != null)
						Disconnected(this, EventArgs.Empty);
				});
			}
		}

		/// <summary>Applies one change to the copy and posts it to every matching subscription. Under lock(copy).</summary>
		private void Apply(byte op, string path, int index, object value, string[] removed)
		{
			if(op == DictionaryServer.SetOp)
			{
				object previous;
				bool had = copy.TryGetValue(path, out previous);
				copy[path] = value;
				Notify(path, new SubscriptionEventArgs(SubscriptionNotification.NewValue, value, path, false, previous, had));
			}
			else if(op == DictionaryServer.AppendOp)
			{
				object old;
				copy.TryGetValue(path, out old);
				Vector vector = old as Vector;
				if(vector == null)
					copy[path] = vector = new Vector();
				vector.Add(value);
				Notify(path, new SubscriptionEventArgs(SubscriptionNotification.NewValue, value, path + "#" + index, true, null, false));
			}
			else
			{
				foreach(string gone in removed)
				{
					object previous;
					if(copy.TryGetValue(gone, out previous))
					{
						copy.Remove(gone);
						Notify(gone, new SubscriptionEventArgs(SubscriptionNotification.Deleted, null, gone, false, previous, true));
					}
				}
			}
		}

		private void Notify(string path, SubscriptionEventArgs e)
		{
			foreach(Subscription subscription in subscriptions)
				if(Matches(subscription.Pattern, path))
					subscription.Post(e);
		}

		private static object ReadValue(BinaryReader reader)
		{
			return new BinaryFormatter().Deserialize(new MemoryStream(DictionaryServer.ReadBlob(reader)));
		}
	}
}
