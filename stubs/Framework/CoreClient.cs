// Stand-in for the maker's data-core client library (Aoc.Core, Aoc.CoreClient): talks to stubs/core
// over a line-based text protocol on TCP (one request line, the reply until the server closes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Aoc.Core
{
	public class Item
	{
		public Item(string symbol, string name) { Symbol = symbol; Name = name; }
		public string Symbol { get; private set; }
		public string Name { get; private set; }
		public override string ToString() { return Symbol; }
	}

	/// <summary>A branch-header row of a cluster.</summary>
	public class ItemHeader : Item
	{
		public ItemHeader(string text) : base(text, text) { }
	}

	public class Field
	{
		public Field(string name) { Name = name; }
		public string Name { get; private set; }
		public override string ToString() { return Name; }
	}

	public class FieldInfo
	{
		public Field Field { get; set; }
	}

	/// <summary>A property the layout serializer writes and reads.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class SaveableAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	public class GlobalizedDisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
	{
		public GlobalizedDisplayNameAttribute(string displayName) : base(Locale.GetString(displayName)) { }
	}

	[AttributeUsage(AttributeTargets.All)]
	public class GlobalizedCategoryAttribute : System.ComponentModel.CategoryAttribute
	{
		public GlobalizedCategoryAttribute(string category) : base(Locale.GetString(category)) { }
	}

	/// <summary>A sub-object the object browser can navigate to.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AceObjectAttribute : Attribute
	{
	}

	/// <summary>The property is loaded after the one named.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class DependsOnAttribute : Attribute
	{
		public DependsOnAttribute(string propertyName) { PropertyName = propertyName; }
		public string PropertyName { get; private set; }
	}
}

namespace Aoc.Core.Curve
{
	public class CurveDataManager
	{
		static readonly CurveDataManager s_Instance = new CurveDataManager();
		public static CurveDataManager Instance { get { return s_Instance; } }
		public Aoc.CoreClient.CoreClient CoreClient { get; set; }
	}
}

namespace Aoc.Core.Notifier
{
	/// <summary>A user told of information the core pushes (the external providers' status).</summary>
	public interface ICoreInfoUser : Aoc.CoreClient.ICoreClientUser
	{
		void ProcessResult(XElement elm);
		string LastValue { get; set; }
	}
}

namespace Aoc.CoreClient
{
	using Aoc.Core;

	public enum ConnectionStatus { Disconnected, Connecting, Connected }
	public enum EScope { Pre, Post }

	public interface ICoreClientUser
	{
		void OnConnected();
		void OnPermissions();
	}

	/// <summary>Receives a cluster's updates.</summary>
	public interface IClusterUser
	{
		void OnClusterUpdate(ClusterUpdates updates);
	}

	public interface ICoreMainClient : ICoreClientUser
	{
		void OnCoreLoginError(string err);
		void OnCoreErrorMessage(string err);
		void OnCoreErrorRetry(string msg);
	}

	public interface ICoreFileNotifyUser
	{
		void OnNotifyCoreFile(FileInfo fi);
	}

	public class SpreadHelper
	{
		public int ReqFromCoreCount { get; set; }
	}

	public class AocHistUser
	{
		public static int CoreUpdateInterval { get; set; }
		public static int ForceUpdateInterval { get; set; }
	}

	public class AocItemTradesClient
	{
		public static int CoreUpdateInterval { get; set; }
	}

	/// <summary>The connection to the data server ("core").</summary>
	public class CoreClient
	{
		static readonly CoreClient s_Instance = new CoreClient();
		public static CoreClient Instance { get { return s_Instance; } }

		readonly object m_Lock = new object();
		readonly List<ICoreClientUser> m_Users = new List<ICoreClientUser>();
		readonly HashSet<string> m_CachedItems = new HashSet<string>();
		readonly HashSet<string> m_CachedFields = new HashSet<string>();
		string m_User = "", m_Password = "", m_App = "", m_Version = "";
		string m_LastError;
		volatile ConnectionStatus m_Status = ConnectionStatus.Disconnected;
		volatile bool m_DataConnected, m_Upgrading;
		Thread m_StatusThread;
		int m_Interval = 1000;

		protected CoreClient()
		{
			SpreadHelper = new SpreadHelper();
			MaxItemSearchResult = 100;
		}

		public string CoreUrl { get; private set; }
		public string IISUrl { get; private set; }
		public string DownloadFolder { get; private set; }
		public SpreadHelper SpreadHelper { get; private set; }
		public Aoc.Web.WebProxyMode WebProxyMode { get; set; }
		public int SpreadNicDuration { get; set; }
		public int MaxItemSearchResult { get; set; }
		public int RemoteTokenDuration { get; private set; }
		public bool DisconnectedOnExit { get; private set; }

		public void SetRemoteTokenDuration(int minutes) { RemoteTokenDuration = minutes; }

		#region protocol
		/// <summary>"net.tcp://host:port" → endpoint; "localhost" is the loopback address.</summary>
		public static IPEndPoint ParseUrl(string url)
		{
			var uri = new Uri(url);
			IPAddress ip;
			if (uri.Host == "localhost") ip = IPAddress.Loopback;
			else if (!IPAddress.TryParse(uri.Host, out ip)) ip = Dns.GetHostAddresses(uri.Host).First();
			return new IPEndPoint(ip, uri.Port);
		}

		/// <summary>Sends one request to the core at <paramref name="url"/> and returns its reply.</summary>
		public static string Request(string url, int timeoutMs, params string[] parts)
		{
			using (var tcp = new TcpClient())
			{
				IPEndPoint ep = ParseUrl(url);
				IAsyncResult connecting = tcp.BeginConnect(ep.Address, ep.Port, null, null);
				if (!connecting.AsyncWaitHandle.WaitOne(timeoutMs)) throw new IOException("core does not answer at " + url);
				tcp.EndConnect(connecting);
				tcp.ReceiveTimeout = timeoutMs * 4;
				var stream = tcp.GetStream();
				byte[] line = Encoding.UTF8.GetBytes(String.Join("\t", parts.Select(p => (p ?? "").Replace('\t', ' ').Replace('\n', ' '))) + "\n");
				stream.Write(line, 0, line.Length);
				using (var reader = new StreamReader(stream, Encoding.UTF8))
				{
					return reader.ReadToEnd().TrimEnd('\r', '\n');
				}
			}
		}

		string Ask(params string[] parts)
		{
			if (String.IsNullOrEmpty(CoreUrl)) throw new InvalidOperationException("not connected");
			return Request(CoreUrl, 3000, parts);
		}

		/// <summary>The core's answer, or null when it cannot be reached.</summary>
		string TryAsk(params string[] parts)
		{
			try
			{
				return Ask(parts);
			}
			catch (Exception e)
			{
				if (!(e is IOException || e is SocketException || e is AggregateException || e is InvalidOperationException)) throw;
				m_Status = ConnectionStatus.Disconnected;
				return null;
			}
		}
		#endregion

		#region connection
		public bool Initialize(string iisUrl, string coreUrl, string user, string password, string appName, string appVersion, int updateIntervalMs, string downloadFolder)
		{
			m_User = user ?? ""; m_Password = password ?? ""; m_App = appName; m_Version = appVersion;
			m_Interval = Math.Max(updateIntervalMs, 100);
			DownloadFolder = downloadFolder;
			IISUrl = iisUrl ?? "";
			m_LastError = null;
			DisconnectedOnExit = false;
			if (!String.IsNullOrEmpty(IISUrl))
			{
				var dealer = new Solvelin.Ace.Web.AocDealerHelper(WebProxyMode);
				var parms = new Dictionary<string, string>();
				string token = dealer.GetToken(IISUrl, m_User, m_Password, appName, "", ref parms);
				if (token == null || token.StartsWith("!error"))
				{
					m_LastError = "!iiserr!login!" + dealer.ConnectionError;
					return false;
				}
				if (String.IsNullOrEmpty(coreUrl) && parms.ContainsKey("core")) coreUrl = parms["core"];
			}
			return Connect(coreUrl);
		}

		bool Connect(string coreUrl)
		{
			if (String.IsNullOrEmpty(coreUrl))
			{
				m_LastError = "no core address";
				return false;
			}
			string reply = null;
			m_Status = ConnectionStatus.Connecting;
			// A core that is still starting is waited for up to 10 seconds.
			DateTime giveUp = DateTime.Now.AddSeconds(10);
			while (reply == null)
			{
				try
				{
					reply = Request(coreUrl, 3000, "LOGIN", m_User, m_Password, m_App, m_Version);
				}
				catch (Exception e)
				{
					if (DateTime.Now > giveUp || !(e is IOException || e is SocketException || e is AggregateException))
					{
						m_LastError = e.Message;
						m_Status = ConnectionStatus.Disconnected;
						return false;
					}
					Thread.Sleep(300);
				}
			}
			if (!reply.StartsWith("OK"))
			{
				m_LastError = reply;
				m_Status = ConnectionStatus.Disconnected;
				return false;
			}
			CoreUrl = coreUrl;
			m_Status = ConnectionStatus.Connected;
			PollStatus();
			if (m_StatusThread == null || !m_StatusThread.IsAlive)
			{
				m_StatusThread = new Thread(StatusLoop) { IsBackground = true, Name = "CoreClientStatus" };
				m_StatusThread.Start();
			}
			foreach (var u in Users) u.OnConnected();
			return true;
		}

		List<ICoreClientUser> Users { get { lock (m_Lock) return m_Users.ToList(); } }

		void StatusLoop()
		{
			while (true)
			{
				Thread.Sleep(m_Interval);
				if (DisconnectedOnExit) return;
				if (String.IsNullOrEmpty(CoreUrl) || m_Status == ConnectionStatus.Disconnected && m_Disconnected) continue;
				PollStatus();
			}
		}

		bool m_Disconnected;
		volatile Dictionary<string, string> m_StatusValues = new Dictionary<string, string>();

		/// <summary>A value of the core's last status answer ("msg", "data", "upgrading"); null when absent.</summary>
		public string GetStatusValue(string key)
		{
			string v;
			return m_StatusValues.TryGetValue(key, out v) ? v : null;
		}

		/// <summary>The core's news messages after <paramref name="lastId"/>, which moves to the last one read.</summary>
		public List<string> GetNews(ref int lastId)
		{
			var news = new List<string>();
			foreach (string line in Lines(Ask("NEWS", lastId.ToString())))
			{
				string[] f = line.Split('\t');
				int id;
				if (f.Length < 2 || !Int32.TryParse(f[0], out id)) continue;
				news.Add(f[1]);
				lastId = Math.Max(lastId, id);
			}
			return news;
		}

		static IEnumerable<string> Lines(string reply)
		{
			return reply.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0);
		}

		void PollStatus()
		{
			try
			{
				var values = ParseValues(Ask("STATUS"));
				m_StatusValues = values;
				m_DataConnected = values.ContainsKey("data") && values["data"] == "1";
				m_Upgrading = values.ContainsKey("upgrading") && values["upgrading"] == "1";
				if (m_Status != ConnectionStatus.Connected)
				{
					m_Status = ConnectionStatus.Connected;
					Request(CoreUrl, 3000, "LOGIN", m_User, m_Password, m_App, m_Version);
				}
				PushProviders(Ask("PROVIDERS"));
				foreach (var f in Users.OfType<FileInfoUser>()) Download(f);
			}
			catch (Exception)
			{
				m_Status = ConnectionStatus.Disconnected;
			}
		}

		string m_Providers;

		/// <summary>The core's file, when it is new, is written complete into the user's folder (as name.part, then renamed).</summary>
		void Download(FileInfoUser f)
		{
			string reply = Ask("FILE", f.FileName, f.Stamp ?? "");
			int tab = reply.IndexOf('\t');
			if (tab < 0) return;
			string target = Path.Combine(f.Folder, f.FileName), part = target + ".part";
			try
			{
				Directory.CreateDirectory(f.Folder);
				File.WriteAllBytes(part, Convert.FromBase64String(reply.Substring(tab + 1)));
				if (File.Exists(target)) File.Delete(target);
				File.Move(part, target);
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "Download " + target);
				return;
			}
			f.Stamp = reply.Substring(0, tab);
			CoreFilesWatcher.Instance.Notify(new FileInfo(target));
		}

		/// <summary>The external providers' status goes to the info users when it changed (or a user is new).</summary>
		void PushProviders(string xml)
		{
			var infoUsers = Users.OfType<Aoc.Core.Notifier.ICoreInfoUser>().ToList();
			bool changed = xml != m_Providers;
			m_Providers = xml;
			foreach (var u in infoUsers)
			{
				if (!changed && u.LastValue == xml) continue;
				u.LastValue = xml;
				u.ProcessResult(XElement.Parse(xml));
			}
		}

		/// <summary>"a=1\tb=2" → dictionary.</summary>
		public static Dictionary<string, string> ParseValues(string reply)
		{
			var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string part in reply.Split('\t', '\n'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0) d[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
			}
			return d;
		}

		public bool TestConnection(string url)
		{
			try
			{
				return Request(url, 1000, "TEST") == "OK";
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>False with the core's refusal in <paramref name="error"/>; throws when no core answers.</summary>
		public bool PingCoreUrl(string url, string user, string clientName, string clientVersion, ref string error)
		{
			string reply = Request(url, 3000, "PING", user, clientName, clientVersion);
			if (reply == "OK") return true;
			error = reply;
			return false;
		}

		/// <summary>Connects anew with other settings (after DisconnectFromCore).</summary>
		public bool ReinitConnection(string iisUrl, string coreUrl, string user, string app, string password)
		{
			m_Disconnected = false;
			return Initialize(iisUrl, coreUrl, user, password, app, m_Version, m_Interval, DownloadFolder);
		}

		/// <summary>Moves the connection to the core at <paramref name="url"/>.</summary>
		public void ChangeCore(string url)
		{
			string old = CoreUrl;
			DisconnectFromCore();
			m_Disconnected = false;
			if (!Connect(url) && !String.IsNullOrEmpty(old)) Connect(old);
		}

		public ConnectionStatus GetConnectionStatus() { return m_Status; }
		public bool IsM2kDataConnected { get { return m_DataConnected; } }
		public bool IsCoreUpgrading { get { return m_Upgrading; } }
		public string GetInternetConnectionLastError() { return m_LastError; }

		public void RegisterCoreClientUser(ICoreClientUser user)
		{
			lock (m_Lock)
			{
				if (!m_Users.Contains(user)) m_Users.Add(user);
			}
		}

		public void UnRegisterCoreClientUser(ICoreClientUser user)
		{
			lock (m_Lock) m_Users.Remove(user);
		}

		public void DisconnectFromCore()
		{
			if (String.IsNullOrEmpty(CoreUrl)) return;
			try
			{
				Ask("LOGOUT", m_User);
			}
			catch (Exception)
			{
			}
			m_Disconnected = true;
			m_Status = ConnectionStatus.Disconnected;
		}

		/// <summary>No cluster updates any more.</summary>
		public void EndUpdates()
		{
			lock (m_Lock)
			{
				foreach (Cluster c in m_Clusters) c.Enabled = false;
			}
		}

		public void SetDisconnectedOnExit() { DisconnectedOnExit = true; }
		#endregion

		#region cache
		public void SetItemsToCache(IEnumerable<string> symbols)
		{
			lock (m_Lock) m_CachedItems.UnionWith(symbols);
		}

		public void SetFieldsToCache(IEnumerable<string> fields)
		{
			lock (m_Lock) m_CachedFields.UnionWith(fields);
		}

		public IEnumerable<string> GetCachedItems() { lock (m_Lock) return m_CachedItems.ToList(); }
		public IEnumerable<string> GetCachedFields() { lock (m_Lock) return m_CachedFields.ToList(); }

		/// <summary>Forgets the items, fields and values kept, so they are asked again.</summary>
		public void ClearAllCache()
		{
			lock (m_Lock)
			{
				m_Items.Clear();
				m_CachedItems.Clear();
				m_CachedFields.Clear();
			}
			RefreshAllClusters();
		}

		/// <summary>The items' grouping changed on the core: every cluster is read again.</summary>
		public void OnHierarchyChanged() { RefreshAllClusters(); }
		#endregion

		#region properties
		/// <summary>The core's property; "" when it has none, "!error…" when the core cannot be reached.</summary>
		public string GetCoreProperty(string name) { return TryAsk("PROP", name) ?? "!error!no connection to the core"; }
		public string GetCoreUserProperty(string name) { return TryAsk("USERPROP", m_User, name) ?? "!error!no connection to the core"; }

		/// <summary>The core's folder of that name (relative names are under the core's data folder).</summary>
		public string GetCorePath(string prop) { return TryAsk("PATH", prop) ?? "!error!no connection to the core"; }

		/// <summary>The core's database folder of the scope.</summary>
		public string GetCorePath(EScope scope) { return GetCorePath(scope.ToString()); }

		public string GetChatUrl() { return GetCoreProperty("ChatUrl"); }
		public string GetRssUrl() { return GetCoreProperty("RssUrl"); }
		public string M2KConnectionMode { get { return GetCoreProperty("M2KConnectionMode"); } }
		public string M2KTcpServe { get { return GetCoreProperty("M2KTcpServe"); } }

		/// <summary>A command the core's data provider carries out; false with the reason logged when refused.</summary>
		public bool ProviderCommand(string cmd)
		{
			string reply = TryAsk("PROVIDER", cmd);
			if (reply == "OK") return true;
			Logger.WriteError("Provider command {0}: {1}", cmd, reply ?? "no connection");
			return false;
		}
		#endregion

		#region data
		/// <summary>Updates handed to controls, full refreshes asked, clusters enabled.</summary>
		public int ClusterUpdCount { get; private set; }
		public int ClusterRefreshCount { get; private set; }
		public int ActiveClustersCount { get; private set; }

		/// <summary>Every cluster sends all its cells again.</summary>
		public void RefreshAllClusters()
		{
			lock (m_Lock)
			{
				foreach (Cluster c in m_Clusters) c.Reset();
			}
			ClusterRefreshCount++;
		}

		readonly List<Cluster> m_Clusters = new List<Cluster>();
		Thread m_ClusterThread;

		/// <summary>
		/// A live query "select f1,f2 from cluster"; once Enabled, the rows SetBounds asks for go to
		/// the owner's OnClusterUpdate, then again each cell whose value changes.
		/// </summary>
		public Cluster CreateCluster(string query, object owner)
		{
			var cluster = new Cluster(query) { Owner = owner as IClusterUser };
			lock (m_Lock) m_Clusters.Add(cluster);
			if (m_ClusterThread == null || !m_ClusterThread.IsAlive)
			{
				m_ClusterThread = new Thread(ClusterLoop) { IsBackground = true, Name = "CoreClientClusters" };
				m_ClusterThread.Start();
			}
			return cluster;
		}

		void ClusterLoop()
		{
			while (!DisconnectedOnExit)
			{
				Thread.Sleep(m_Interval);
				List<Cluster> active;
				lock (m_Lock)
				{
					m_Clusters.RemoveAll(c => c.IsDead);
					active = m_Clusters.Where(c => c.Enabled && c.Owner != null).ToList();
				}
				ActiveClustersCount = active.Count;
				foreach (Cluster c in active)
				{
					string reply = TryAsk("CLUSTER", c.Name, String.Join(",", c.Fields), c.FromRow.ToString(), c.ToRow.ToString());
					if (reply == null) break;
					if (c.Refresh(reply)) ClusterUpdCount++;
				}
			}
		}

		readonly Dictionary<string, Item> m_Items = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The item by symbol; null when the core has none or cannot be reached.</summary>
		public Item GetItem(string name)
		{
			if (String.IsNullOrEmpty(name)) return null;
			lock (m_Lock)
			{
				Item known;
				if (m_Items.TryGetValue(name, out known)) return known;
			}
			string reply = TryAsk("ITEM", name);
			if (reply == null) return null;
			string[] f = reply.Split('\t');
			if (f.Length < 2 || f[0] == "") return null;
			var item = new Item(f[0], f[1]);
			lock (m_Lock)
			{
				m_Items[name] = item;
				m_CachedItems.Add(item.Symbol);
			}
			return item;
		}

		/// <summary>The core's items whose symbol or name holds the text, at most MaxItemSearchResult.</summary>
		public List<Item> SearchItems(string text)
		{
			string reply = String.IsNullOrEmpty(text) ? null : TryAsk("SEARCH", text, MaxItemSearchResult.ToString());
			if (reply == null) return new List<Item>();
			return Lines(reply).Select(l => l.Split('\t')).Where(f => f.Length == 2).Select(f => new Item(f[0], f[1])).ToList();
		}

		public Field GetField(string name)
		{
			if (String.IsNullOrEmpty(name)) return null;
			lock (m_Lock) m_CachedFields.Add(name);
			return new Field(name);
		}

		/// <summary>The item's value of the field; null when it has none or the core cannot be reached.</summary>
		public object GetData(Item item, Field field, object extra)
		{
			if (item == null || field == null) return null;
			string reply = TryAsk("DATA", item.Symbol, field.Name);
			return reply == null || reply.StartsWith("!") ? null : reply;
		}

		/// <summary>Keeps the alert on the core (a new one when its Id is -1, which then gets the core's id).</summary>
		public void SaveAlert(Alert a)
		{
			string reply = Ask("SAVEALERT", a.Id.ToString(), a.TemplateId, a.ItemId, a.Field, a.Operator, a.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			a.Id = Int32.Parse(reply);
		}

		/// <summary>A new alert on the item from the core's template of that name (field, operator, value).</summary>
		public Alert AlertFromTemplate(string itemId, string templateName)
		{
			string[] f = (TryAsk("TEMPLATE", templateName) ?? "").Split('\t');
			double v;
			Double.TryParse(f.Length > 2 ? f[2] : "", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v);
			return new Alert { Id = -1, TemplateId = templateName, ItemId = itemId, Field = f.Length > 1 ? f[0] : "last", Operator = f.Length > 1 ? f[1] : ">", Value = v };
		}

		/// <summary>The core's alerts on the item ("" = all); with <paramref name="occurredOnly"/>, only those that fired.</summary>
		public Alert[] GetAlerts(string itemId, bool occurredOnly)
		{
			return Lines(Ask("ALERTS", itemId ?? "", occurredOnly ? "1" : "0")).Select(Alert.Parse).Where(a => a != null).ToArray();
		}
		#endregion
	}

	/// <summary>A live query "select f1,f2 from cluster" (see CoreClient.CreateCluster).</summary>
	public class Cluster
	{
		readonly Dictionary<string, string> m_Last = new Dictionary<string, string>();
		readonly Dictionary<string, Item> m_Items = new Dictionary<string, Item>();
		int m_Rows = -1;

		public Cluster(string query)
		{
			var m = System.Text.RegularExpressions.Regex.Match(query, @"^\s*select\s+(.+?)\s+from\s+(\S+)\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			if (!m.Success) throw new ArgumentException("bad cluster query: " + query);
			Fields = m.Groups[1].Value.Split(',').Select(f => f.Trim()).ToList();
			Name = m.Groups[2].Value;
			FromRow = 1;
		}

		public string Name { get; private set; }
		public IList<string> Fields { get; private set; }
		public bool Enabled { get; set; }
		public int FromRow { get; private set; }
		public int ToRow { get; private set; }

		/// <summary>The control its updates go to.</summary>
		public IClusterUser Owner { get; set; }

		internal bool IsDead { get { var c = Owner as System.Windows.Forms.Control; return c != null && c.IsDisposed; } }

		/// <summary>Rows are 1-based (row 0 is the system row); columns 0, 0 mean all.</summary>
		public void SetBounds(int fromRow, int toRow, int fromCol, int toCol)
		{
			FromRow = Math.Max(1, fromRow);
			ToRow = Math.Max(FromRow, toRow);
		}

		internal void Reset()
		{
			lock (m_Last) m_Last.Clear();
		}

		/// <summary>
		/// Reads the core's answer ("rows=N", then "r\tH\theader" or "r\tI\tsymbol\tname\tvalues…")
		/// and hands the owner the cells that changed; false when nothing did.
		/// </summary>
		internal bool Refresh(string reply)
		{
			string[] lines = reply.Split('\n');
			int rows;
			if (lines.Length == 0 || !lines[0].StartsWith("rows=") || !Int32.TryParse(lines[0].Substring(5), out rows)) return false;
			var cells = new List<ClusterCellUpdate>();
			lock (m_Last)
			{
				foreach (string line in lines.Skip(1))
				{
					string[] f = line.TrimEnd('\r').Split('\t');
					int r;
					if (f.Length < 3 || !Int32.TryParse(f[0], out r)) continue;
					Item item = RowItem(f);
					Changed(cells, r, 0, f[1] + f[2], item, null, null);
					for (int c = 1; f[1] == "I" && c <= Fields.Count && c + 3 < f.Length; c++)
					{
						Changed(cells, r, c, f[c + 3], item, new Field(Fields[c - 1]), Typed(f[c + 3]));
					}
				}
			}
			if (cells.Count == 0 && rows == m_Rows) return false;
			m_Rows = rows;
			var updates = new ClusterUpdates { RowsCount = rows, Cells = cells };
			var control = Owner as System.Windows.Forms.Control;
			if (control == null)
			{
				Owner.OnClusterUpdate(updates);
				return true;
			}
			if (!control.IsHandleCreated || control.IsDisposed)
			{
				Reset();
				return false;
			}
			control.BeginInvoke((Action)(() => { if (!control.IsDisposed) Owner.OnClusterUpdate(updates); }));
			return true;
		}

		Item RowItem(string[] f)
		{
			string key = f[1] + f[2];
			Item item;
			if (!m_Items.TryGetValue(key, out item))
			{
				item = f[1] == "H" ? new ItemHeader(f[2]) : new Item(f[2], f.Length > 3 ? f[3] : f[2]);
				m_Items[key] = item;
			}
			return item;
		}

		void Changed(List<ClusterCellUpdate> cells, int r, int c, string text, Item item, Field field, object value)
		{
			string key = r + "," + c, old;
			if (m_Last.TryGetValue(key, out old) && old == text) return;
			m_Last[key] = text;
			cells.Add(new ClusterCellUpdate { RowIndex = r, ColumnIndex = c, Item = item, Field = field, Value = c == 0 ? item : value });
		}

		/// <summary>Numbers as double, ISO times as DateTime, the rest as text; "" is no value.</summary>
		static object Typed(string text)
		{
			double d;
			DateTime t;
			if (text == "") return null;
			if (Double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) return d;
			if (text.Length > 18 && DateTime.TryParse(text, null, System.Globalization.DateTimeStyles.RoundtripKind, out t)) return t;
			return text;
		}
	}

	public class ClusterCellUpdate
	{
		public int RowIndex;
		public int ColumnIndex;
		public object Value;
		public Item Item;
		public Field Field;
	}

	public class ClusterUpdates
	{
		public int RowsCount { get; set; }
		public IEnumerable<ClusterCellUpdate> Cells { get; set; }
	}

	/// <summary>An alert: fires when the item's field passes the value (Operator "&gt;" or "&lt;").</summary>
	public class Alert
	{
		public int Id { get; set; }
		public string TemplateId { get; set; }
		public string ItemId { get; set; }
		public string Field { get; set; }
		public string Operator { get; set; }
		public double Value { get; set; }

		/// <summary>"id\ttemplate\titem\tfield\top\tvalue"</summary>
		public static Alert Parse(string line)
		{
			string[] f = line.Split('\t');
			int id;
			double v;
			if (f.Length < 6 || !Int32.TryParse(f[0], out id)) return null;
			Double.TryParse(f[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v);
			return new Alert { Id = id, TemplateId = f[1], ItemId = f[2], Field = f[3], Operator = f[4], Value = v };
		}

		public override string ToString()
		{
			return String.Join("\t", Id.ToString(), TemplateId, ItemId, Field, Operator, Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public bool IsFired()
		{
			var client = CoreClient.Instance;
			Item item = client.GetItem(ItemId);
			if (item == null) return false;
			double now;
			object data = client.GetData(item, client.GetField(Field), null);
			if (data == null || !Double.TryParse(data.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out now)) return false;
			return Operator == "<" ? now < Value : now > Value;
		}
	}

	/// <summary>Asks the core to send the named file into the folder.</summary>
	public class FileInfoUser : ICoreClientUser
	{
		public FileInfoUser(object owner, string fileName, string folder)
		{
			FileName = fileName;
			Folder = folder;
		}

		public string FileName { get; private set; }
		public string Folder { get; private set; }
		/// <summary>The core's stamp of the copy received last.</summary>
		public string Stamp { get; set; }

		/// <summary>On each connection the core sends its copy of the file again.</summary>
		public void OnConnected() { Stamp = null; }

		/// <summary>The user's rights changed: the core may now send another file of that name.</summary>
		public void OnPermissions() { Stamp = null; }
	}

	/// <summary>Tells its users about each file that arrives complete in the folder (written there, or renamed into it).</summary>
	public class CoreFilesWatcher
	{
		static readonly CoreFilesWatcher s_Instance = new CoreFilesWatcher();
		public static CoreFilesWatcher Instance { get { return s_Instance; } }
		readonly List<ICoreFileNotifyUser> m_Users = new List<ICoreFileNotifyUser>();
		FileSystemWatcher m_Watcher;

		public string Folder { get; private set; }
		public string Filter { get; private set; }

		public void Initialize(string folder, string filter)
		{
			Folder = folder;
			Filter = filter;
			if (m_Watcher != null) m_Watcher.Dispose();
			Directory.CreateDirectory(folder);
			m_Watcher = new FileSystemWatcher(folder, filter);
			m_Watcher.Created += (s, e) => Arrived(e.FullPath);
			m_Watcher.Renamed += (s, e) => Arrived(e.FullPath);
			m_Watcher.EnableRaisingEvents = true;
		}

		/// <summary>A file being written (name.part) is told of once it has its name.</summary>
		void Arrived(string path)
		{
			if (path.EndsWith(".part")) return;
			Thread.Sleep(200);
			if (File.Exists(path)) Notify(new FileInfo(path));
		}

		public void RegisterNotifyUser(ICoreFileNotifyUser user)
		{
			lock (m_Users) if (!m_Users.Contains(user)) m_Users.Add(user);
		}

		DateTime m_LastTime;
		string m_LastFile;

		/// <summary>Each completed file is told once, however many notices announce it.</summary>
		public void Notify(FileInfo fi)
		{
			List<ICoreFileNotifyUser> users;
			lock (m_Users)
			{
				fi.Refresh();
				if (fi.FullName == m_LastFile && fi.LastWriteTimeUtc == m_LastTime) return;
				m_LastFile = fi.FullName;
				m_LastTime = fi.LastWriteTimeUtc;
				users = m_Users.ToList();
			}
			foreach (var u in users)
			{
				try
				{
					u.OnNotifyCoreFile(fi);
				}
				catch (Exception e)
				{
					Logger.WriteException(e, "File " + fi.Name);
				}
			}
		}
	}
}

namespace Aoc.Web
{
	public enum WebProxyMode { System, None }
}

namespace Solvelin.Ace.Web
{
	using Aoc.Web;

	/// <summary>Client of the sign-in web service.</summary>
	public class AocDealerHelper
	{
		public AocDealerHelper(WebProxyMode proxyMode) { ProxyMode = proxyMode; }

		public WebProxyMode ProxyMode { get; private set; }
		public string ConnectionError { get; private set; }

		/// <summary>
		/// Asks the sign-in service "&lt;iisUrl&gt;/token" for a token; its answer's other values (the
		/// core's address "core") go to <paramref name="parms"/>. Null on a refusal or no answer,
		/// with the reason in ConnectionError.
		/// </summary>
		public string GetToken(string iisUrl, string user, string password, string app, string extra, ref Dictionary<string, string> parms)
		{
			ConnectionError = null;
			string url = String.Format("{0}/token?user={1}&password={2}&app={3}&extra={4}", iisUrl.TrimEnd('/'),
				Uri.EscapeDataString(user ?? ""), Uri.EscapeDataString(password ?? ""), Uri.EscapeDataString(app ?? ""), Uri.EscapeDataString(extra ?? ""));
			string answer;
			try
			{
				var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
				request.Timeout = 5000;
				if (ProxyMode == WebProxyMode.None) request.Proxy = null;
				using (var response = request.GetResponse())
				using (var reader = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
				{
					answer = reader.ReadToEnd().Trim();
				}
			}
			catch (Exception e)
			{
				ConnectionError = e.Message;
				return null;
			}
			if (answer.StartsWith("!error"))
			{
				ConnectionError = answer;
				return null;
			}
			var values = Aoc.CoreClient.CoreClient.ParseValues(answer);
			foreach (var kv in values) parms[kv.Key] = kv.Value;
			return values.ContainsKey("token") ? values["token"] : null;
		}
	}
}
