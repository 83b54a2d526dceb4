// Stands in for the server of the GroupLab.Networking shared dictionary, which cannot be had here:
// it holds the master copy and sends every change to every connected SharedDictionary.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GroupLab.Networking
{
	/// <summary>
	/// Holds the master copy (path -> serialized value, or a list of them for a Vector) on a loopback
	/// port. Applies each client's request in one order and sends the result to every client, the
	/// sender included; a new client first gets the whole copy.
	/// </summary>
	public class DictionaryServer
	{
		internal const byte SetOp = 1, AppendOp = 2, RemoveOp = 3;

		private class Client
		{
			public TcpClient Tcp;
			public BinaryWriter Writer;
		}

		private int port;
		// values, clients, listener and every write to a client are guarded by lock(values).
		private Dictionary<string, object> values = new Dictionary<string, object>();
		private List<Client> clients = new List<Client>();
		private TcpListener listener;

		public DictionaryServer(int port)
		{
			this.port = port;
		}

		/// <summary>The port; for port 0, the one actually bound once started.</summary>
		public int Port { get { return port; } }

		public void Start()
		{
			TcpListener started = new TcpListener(IPAddress.Loopback, port);
			started.Start();
			port = ((IPEndPoint)started.LocalEndpoint).Port;
			lock(values)
				listener = started;
			Run(delegate { Accept(started); });
		}

		/// <summary>Stops listening and drops every client.</summary>
		public void Stop()
		{
			lock(values)
			{
				if(listener != null)
					listener.Stop();
				listener = null;
				foreach(Client client in clients)
					client.Tcp.Close();
				clients.Clear();
			}
		}

		private static void Run(ThreadStart work)
		{
			Thread thread = new Thread(work);
			thread.IsBackground = true;
			thread.Start();
		}

		private void Accept(TcpListener from)
		{
			try
			{
				while(true)
				{
					TcpClient tcp = from.AcceptTcpClient();
					tcp.NoDelay = true;
					Client client = new Client();
					client.Tcp = tcp;
					client.Writer = new BinaryWriter(tcp.GetStream());
					lock(values)
					{
						if(listener != from)
						{
							tcp.Close();
							return;
						}
						try
						{
							WriteCopy(client.Writer);
						}
						catch(IOException)
						{
							tcp.Close();
							continue;
						}
						clients.Add(client);
					}
					Run(delegate { Serve(client); });
				}
			}
			catch(SocketException)
			{
			}
			catch(ObjectDisposedException)
			{
			}
		}

		private void WriteCopy(BinaryWriter writer)
		{
			writer.Write(values.Count);
			foreach(KeyValuePair<string, object> pair in values)
			{
				writer.Write(pair.Key);
				List<byte[]> list = pair.Value as List<byte[]>;
				writer.Write(list != null);
				if(list != null)
				{
					writer.Write(list.Count);
					foreach(byte[] item in list)
						WriteBlob(writer, item);
				}
				else
					WriteBlob(writer, (byte[])pair.Value);
			}
			writer.Flush();
		}

		/// <summary>One client's reader thread: applies its requests and sends each result to everyone.</summary>
		private void Serve(Client sender)
		{
			BinaryReader reader = new BinaryReader(sender.Tcp.GetStream());
			try
			{
				while(true)
				{
					byte op = reader.ReadByte();
					string path = reader.ReadString();
					byte[] value = op == RemoveOp ? null : ReadBlob(reader);
					lock(values)
					{
						int index = 0;
						List<string> removed = new List<string>();
						if(op == SetOp)
							values[path] = value;
						else if(op == AppendOp)
						{
							object old;
							values.TryGetValue(path, out old);
							List<byte[]> list = old as List<byte[]>;
							if(list == null)
								values[path] = list = new List<byte[]>();
							index = list.Count;
							list.Add(value);
						}
						else
						{
							foreach(string key in values.Keys)
								if(key == path || key.StartsWith(path + "/"))
									removed.Add(key);
							foreach(string key in removed)
								values.Remove(key);
						}
						foreach(Client client in clients.ToArray())
						{
							try
							{
								BinaryWriter writer = client.Writer;
								writer.Write(op);
								writer.Write(client == sender);
								writer.Write(path);
								if(op == AppendOp)
									writer.Write(index);
								if(op == RemoveOp)
								{
									writer.Write(removed.Count);
									foreach(string key in removed)
										writer.Write(key);
								}
								else
									WriteBlob(writer, value);
								writer.Flush();
							}
							catch(Exception)
							{
								clients.Remove(client);
								client.Tcp.Close();
							}
						}
					}
				}
			}
			catch(Exception)
			{
			}
			lock(values)
				clients.Remove(sender);
			sender.Tcp.Close();
		}

		internal static void WriteBlob(BinaryWriter writer, byte[] blob)
		{
			writer.Write(blob.Length);
			writer.Write(blob);
		}

		internal static byte[] ReadBlob(BinaryReader reader)
		{
			int length = reader.ReadInt32();
			byte[] blob = reader.ReadBytes(length);
			if(blob.Length < length)
				throw new EndOfStreamException();
			return blob;
		}
	}
}
