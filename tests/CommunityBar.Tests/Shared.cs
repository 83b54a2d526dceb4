using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GroupLab.Networking;
using Xunit;

namespace CommunityBar.Tests
{
	/// <summary>
	/// One stand-in server for the whole run, and the UI-thread pumping that the posted
	/// notifications need. Each test works under its own paths, so tests do not see each other.
	/// </summary>
	static class Shared
	{
		private static DictionaryServer server;

		public static string Url
		{
			get
			{
				if(server == null)
				{
					server = new DictionaryServer(0);
					server.Start();
				}
				return "tcp://127.0.0.1:" + server.Port;
			}
		}

		/// <summary>A person's own dictionary on the server, posting to the given window.</summary>
		public static SharedDictionary Open(Form ui)
		{
			IntPtr handle = ui.Handle;
			SharedDictionary sd = new SharedDictionary();
			sd.Url = Url;
			sd.SynchronizingObject = ui;
			sd.Open();
			return sd;
		}

		public static string NewKey(string under)
		{
			return under + "/" + Guid.NewGuid().ToString("N");
		}

		/// <summary>Runs the message loop until the condition holds, failing after ten seconds.</summary>
		public static void Until(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while(!condition())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		/// <summary>Runs the message loop for a while, so that what was posted has arrived.</summary>
		public static void Settle()
		{
			DateTime end = DateTime.Now.AddMilliseconds(300);
			while(DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Answers the next modal dialog, such as a message box, with the given result, after filling
		/// it in where a fill is given.
		/// </summary>
		public static void Answer(DialogResult result, Action<Form> fill = null)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach(Form f in Application.OpenForms)
					if(f.Modal)
					{
						timer.Dispose();
						if(fill != null)
							fill(f);
						f.DialogResult = result;
						break;
					}
			};
			timer.Start();
		}

		public static T OpenForm<T>() where T : Form
		{
			foreach(Form f in Application.OpenForms)
				if(f is T)
					return (T)f;
			return null;
		}

		public static T Get<T>(object o, string field)
		{
			for(Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if(f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, field);
		}

		public static object Call(object o, string method, params object[] args)
		{
			for(Type t = o.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if(m != null)
					return m.Invoke(o, args);
			}
			throw new MissingMethodException(o.GetType().Name, method);
		}
	}

	/// <summary>
	/// Ann and Bob, each with a dictionary of their own on the server, and Ann's item of the given
	/// type in a place she is a member of.
	/// </summary>
	public abstract class TwoPeopleTest : IDisposable
	{
		protected Form ui = new Form();
		protected SharedDictionary ann, bob;
		protected string annKey, bobKey, placeKey, itemKey;

		protected TwoPeopleTest(string type)
		{
			ann = Shared.Open(ui);
			bob = Shared.Open(ui);
			annKey = Shared.NewKey("/users");
			bobKey = Shared.NewKey("/users");
			ann[annKey] = "Ann";
			ann[annKey + "/online"] = true;
			bob[bobKey] = "Bob";
			placeKey = Shared.NewKey("/places");
			ann[placeKey] = "Kitchen";
			ann[placeKey + "/member/ann"] = annKey;
			itemKey = placeKey + "/items/" + type;
			Map item = new Map();
			item["type"] = type;
			item["owner"] = annKey;
			item["place"] = placeKey;
			ann[itemKey] = item;
		}

		public virtual void Dispose()
		{
			foreach(Form f in new System.Collections.ArrayList(Application.OpenForms))
				f.Dispose();
			ann.Close();
			bob.Close();
			ui.Dispose();
		}
	}
}
