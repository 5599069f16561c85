// Stand-in for the maker's "Mzi" control framework: the real-time control base, control discovery,
// the undo list, and the framework's services (messages, pop-ups, alerts, dimmer, tools).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using AceBase;
using Aoc;
using Aoc.Core;
using Aoc.CoreClient;

namespace AceBase
{
	/// <summary>An undoable command of the application.</summary>
	public abstract class AceCommand
	{
		public abstract void Execute();
		public abstract void Undo();
	}
}

namespace Solvelin.Ace.UI
{
	public enum MziControlUsage { None = 0, Page = 1, Frame = 2, All = 3 }

	/// <summary>Marks a class as a control users can place in a panel.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class MziControlAttribute : Attribute
	{
		public MziControlAttribute(string name, string description, string icon, MziControlUsage usage, string category)
		{
			Name = name;
			Description = description;
			Icon = icon;
			Usage = usage;
			Category = category;
		}

		public string Name { get; private set; }
		public string Description { get; private set; }
		public string Icon { get; private set; }
		public MziControlUsage Usage { get; private set; }
		public string Category { get; private set; }
	}

	/// <summary>A property users set in the properties window.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class MziPropertyAttribute : Attribute
	{
	}

	/// <summary>Shows a control in the properties window by its caption and lists its [MziProperty] properties.</summary>
	public class MziControlTypeConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			var c = value as IMziControl;
			if (destinationType == typeof(string) && c != null) return c.Caption;
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool GetPropertiesSupported(ITypeDescriptorContext context) { return true; }

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			return TypeDescriptor.GetProperties(value, new Attribute[] { new MziPropertyAttribute() });
		}
	}

	/// <summary>A control of the layout.</summary>
	public interface IMziControl : IMziIdentified
	{
		string Caption { get; }
		XmlElement GetXmlElement(XmlDocument doc);
		object Clone();
	}

	/// <summary>Base of the real-time controls: a user control fed by a cluster of the core.</summary>
	public class AceRTControlBase : UserControl, IMziControl, IMziSerializable, IClusterUser
	{
		public AceRTControlBase()
		{
			Id = MziSerializer.NewId("ctrl");
		}

		[Saveable] public string Id { get; set; }

		public virtual string Caption { get { return GetType().Name; } }

		/// <summary>True inside a forms designer.</summary>
		protected bool InDesignMode
		{
			get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime || DesignMode; }
		}

		public CoreClient CoreClient { get { return CoreClient.Instance; } }

		public Cluster Cluster { get; set; }

		public DateTime LastClusterUpdate { get; private set; }

		public virtual void OnClusterUpdate(ClusterUpdates updates)
		{
			LastClusterUpdate = DateTime.Now;
		}

		/// <summary>Called after Cluster was set; the cluster's updates go to this control.</summary>
		protected virtual void OnClusterChanged()
		{
			if (Cluster != null) Cluster.Owner = this;
		}

		/// <summary>A property changed: the layout needs saving.</summary>
		protected void OnPropertyChanged()
		{
			if (MziGui.Application != null) MziGui.Application.Dirty = true;
		}

		/// <summary>A new control of the same type with the same [Saveable] properties but its own Id.</summary>
		public virtual object Clone()
		{
			var copy = (AceRTControlBase)Activator.CreateInstance(GetType());
			foreach (PropertyInfo p in MziSerializer.SaveableProperties(GetType()))
			{
				if (p.Name == "Id" || !p.CanWrite || p.GetSetMethod() == null) continue;
				p.SetValue(copy, p.GetValue(this, null), null);
			}
			return copy;
		}

		public virtual XmlElement GetXmlElement(XmlDocument doc) { return MziSerializer.Save(this, doc); }
		public virtual void LoadFromElement(XmlElement el) { MziSerializer.Load(this, el); }
	}

	/// <summary>A registered control type.</summary>
	public class MziControlDescription
	{
		public MziControlDescription(Type type, MziControlAttribute attribute)
		{
			Type = type;
			Attribute = attribute;
		}

		public Type Type { get; private set; }
		public MziControlAttribute Attribute { get; private set; }
		public string Name { get { return Attribute.Name; } }
		public string FullName { get { return Type.FullName; } }

		/// <summary>A new control of this type, registered with the layout's controls.</summary>
		public IMziControl CreateControl()
		{
			return AceControlsManager.Instance.AddNew((IMziControl)Activator.CreateInstance(Type));
		}

		public override string ToString() { return Attribute.Description; }
	}

	/// <summary>The control types found in the loaded assemblies, and the layout's controls.</summary>
	public class AceControlsManager
	{
		static readonly AceControlsManager s_Instance = new AceControlsManager();
		public static AceControlsManager Instance { get { return s_Instance; } }

		readonly Dictionary<string, MziControlDescription> m_Descriptions = new Dictionary<string, MziControlDescription>();
		readonly MziControlCollection m_LoadedControls = new MziControlCollection();

		public MziControlCollection LoadedControls { get { return m_LoadedControls; } }

		public IEnumerable<MziControlDescription> Descriptions { get { return m_Descriptions.Values.OrderBy(d => d.Name); } }

		public void LoadFrom(Assembly a)
		{
			if (a == null) return;
			foreach (Type t in a.GetTypes())
			{
				var attr = t.GetCustomAttributes(typeof(MziControlAttribute), false).OfType<MziControlAttribute>().FirstOrDefault();
				if (attr != null && typeof(IMziControl).IsAssignableFrom(t)) m_Descriptions[t.FullName] = new MziControlDescription(t, attr);
			}
		}

		/// <summary>The controls of a dll; a missing file adds nothing.</summary>
		public void LoadFrom(string dllPath)
		{
			string path = AceFile.FindIgnoreCase(dllPath);
			if (path == null || !File.Exists(path)) return;
			LoadFrom(Assembly.LoadFrom(path));
		}

		/// <summary>A new control joins the layout's controls (and can be referred to by its Id).</summary>
		public IMziControl AddNew(IMziControl c)
		{
			MziSerializer.Register(c);
			m_LoadedControls.Add(c);
			return c;
		}

		public MziControlDescription GetMziControlDescription(string typeFullName)
		{
			MziControlDescription d;
			return m_Descriptions.TryGetValue(typeFullName, out d) ? d : null;
		}
	}

	/// <summary>The undo list.</summary>
	public class AceCommandManager
	{
		static readonly AceCommandManager s_Instance = new AceCommandManager();
		public static AceCommandManager Instance { get { return s_Instance; } }

		readonly Stack<AceCommand> m_Undo = new Stack<AceCommand>();

		public int Count { get { return m_Undo.Count; } }

		public void AddToUndoList(AceCommand cmd, bool execute)
		{
			if (execute) cmd.Execute();
			m_Undo.Push(cmd);
		}

		public void Undo()
		{
			if (m_Undo.Count > 0) m_Undo.Pop().Undo();
		}

		public void Clear() { m_Undo.Clear(); }
	}

	/// <summary>Adds a zone with one notebook window holding one empty page, and selects it.</summary>
	public class NewZoneCommand : AceCommand
	{
		MziZone m_Zone, m_Previous;

		public override void Execute()
		{
			IApplication app = MziGui.Application;
			m_Previous = app.ZoneCollection.SelectedZone;
			m_Zone = new MziZone { Caption = "אזור " + (app.ZoneCollection.Count + 1) };
			var view = new MziNotebookView();
			m_Zone.WindowViewCollection.Add(view);
			view.MziNotebook.InternalAddPage(new MziPage { Caption = "דף 1" }, -1);
			app.ZoneCollection.Add(m_Zone);
			app.ZoneCollection.SelectedZone = m_Zone;
			app.Dirty = true;
		}

		public override void Undo()
		{
			IApplication app = MziGui.Application;
			m_Zone.InternalRemove();
			app.ZoneCollection.Remove(m_Zone);
			app.ZoneCollection.SelectedZone = m_Previous;
		}
	}

	public enum ItemChooserMode { FrameMode, FindMode, GridChaingMode, SelectMode }

	/// <summary>Finds the core's items by symbol or name; the mode (frame, find, grid chain, select) is shown in its caption.</summary>
	[MziControl("ItemChooser", "בחירת נייר", "", MziControlUsage.All, "כלים")]
	public class ItemChooser : AceRTControlBase
	{
		readonly TextBox m_Search = new TextBox { Dock = DockStyle.Top };
		readonly ListBox m_Results = new ListBox { Dock = DockStyle.Fill };
		ItemChooserMode m_Mode;

		public ItemChooser()
		{
			RightToLeft = RightToLeft.Yes;
			Controls.Add(m_Results);
			Controls.Add(m_Search);
			m_Search.TextChanged += (s, e) => Search();
		}

		public ItemChooserMode CurrentMode
		{
			get { return m_Mode; }
			set
			{
				m_Mode = value;
				Form f = FindForm();
				if (f is MziFrameWin) f.Text = Caption;
			}
		}

		public override string Caption
		{
			get
			{
				switch (m_Mode)
				{
					case ItemChooserMode.FindMode: return "בחירת נייר - חיפוש";
					case ItemChooserMode.GridChaingMode: return "בחירת נייר - שרשור לטבלה";
					case ItemChooserMode.SelectMode: return "בחירת נייר - בחירה";
					default: return "בחירת נייר - חלון";
				}
			}
		}

		public TextBox SearchBox { get { return m_Search; } }
		public IEnumerable<Item> Results { get { return m_Results.Items.OfType<Item>(); } }

		/// <summary>The cursor goes to the search box.</summary>
		public void SetFocus()
		{
			Form f = FindForm();
			if (f != null) f.ActiveControl = m_Search;
			m_Search.Focus();
		}

		void Search()
		{
			m_Results.BeginUpdate();
			m_Results.Items.Clear();
			foreach (Item i in CoreClient.SearchItems(m_Search.Text)) m_Results.Items.Add(i);
			m_Results.DisplayMember = "Name";
			m_Results.EndUpdate();
		}
	}

	public enum DetailsWindowType { Details, Snapothot }

	/// <summary>A window with an item's values, or the values of the controls a window shows (a snapshot).</summary>
	public class DetailsWindow
	{
		static readonly DetailsWindow s_Instance = new DetailsWindow();
		public static DetailsWindow Instance { get { return s_Instance; } }

		static readonly string[] s_Fields = { "name", "last", "change", "percentchange", "volume", "high", "low" };

		/// <summary>The window a details view opens in.</summary>
		public class DetailsForm : Form
		{
			public DetailsForm(string title, IEnumerable<string[]> rows)
			{
				Text = title;
				RightToLeft = RightToLeft.Yes;
				RightToLeftLayout = true;
				StartPosition = FormStartPosition.CenterScreen;
				ShowInTaskbar = false;
				Size = new Size(520, 300);
				var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
				list.Columns.Add("", 120);
				foreach (string f in s_Fields) list.Columns.Add(f, 55);
				foreach (string[] r in rows) list.Items.Add(new ListViewItem(r));
				Controls.Add(list);
			}

			public ListView List { get { return (ListView)Controls[0]; } }
		}

		static string[] Row(string title, Item item)
		{
			var client = CoreClient.Instance;
			return new[] { title }.Concat(s_Fields.Select(f => { object v = item == null ? null : client.GetData(item, client.GetField(f), null); return v == null ? "" : v.ToString(); })).ToArray();
		}

		/// <summary>
		/// Details: the values of <paramref name="item"/>; Snapothot: a row for each control shown in
		/// <paramref name="origin"/> that names an Item. <paramref name="modal"/> waits for the window to close.
		/// </summary>
		public DetailsForm Show(Control origin, object item, DetailsWindowType type, bool modal)
		{
			IEnumerable<string[]> rows;
			string title;
			if (type == DetailsWindowType.Snapothot)
			{
				title = "תמונת מצב";
				var controls = origin == null ? Enumerable.Empty<Control>() : All(origin);
				rows = controls.OfType<IMziControl>().Select(c => new { c, p = c.GetType().GetProperty("Item") })
					.Where(x => x.p != null && x.p.PropertyType == typeof(string))
					.Select(x => Row(x.c.Caption, CoreClient.Instance.GetItem((string)x.p.GetValue(x.c, null)))).ToList();
			}
			else
			{
				var i = item as Item ?? CoreClient.Instance.GetItem(item as string);
				title = i == null ? "פריט לא קיים" : i.Name;
				rows = new[] { Row(i == null ? "" : i.Symbol, i) };
			}
			var form = new DetailsForm(title, rows);
			Form owner = origin == null ? null : origin.FindForm();
			if (modal) form.ShowDialog(owner);
			else form.Show(owner);
			return form;
		}

		static IEnumerable<Control> All(Control c)
		{
			foreach (Control child in c.Controls)
			{
				yield return child;
				foreach (Control d in All(child)) yield return d;
			}
		}
	}

	/// <summary>Dims the screen behind the exit question.</summary>
	public static class Dimmer
	{
		public static bool Immediate { get; set; }
		public static Form DimForm { get; private set; }

		public static void Start(object owner, Form target)
		{
			Stop();
			Screen s = target != null && !target.IsDisposed ? Screen.FromControl(target) : Screen.PrimaryScreen;
			DimForm = new Form
			{
				FormBorderStyle = FormBorderStyle.None,
				StartPosition = FormStartPosition.Manual,
				Bounds = s.Bounds,
				BackColor = Color.Black,
				Opacity = Immediate ? 0.5 : 0.3,
				ShowInTaskbar = false,
				TopMost = true
			};
			DimForm.Show();
		}

		public static void Stop()
		{
			if (DimForm == null) return;
			DimForm.Close();
			DimForm = null;
		}
	}

	public enum AceMessagesManagerState { Unknown, Connected, Disconnected, LogOff }

	/// <summary>The state of the message service, as the core reports it.</summary>
	public class AceMessagesManager
	{
		static readonly AceMessagesManager s_Instance = new AceMessagesManager();
		public static AceMessagesManager Instance { get { return s_Instance; } }

		public bool Stopped { get; private set; }

		public AceMessagesManagerState State
		{
			get
			{
				if (Stopped) return AceMessagesManagerState.LogOff;
				if (CoreClient.Instance.GetConnectionStatus() != ConnectionStatus.Connected) return AceMessagesManagerState.Disconnected;
				AceMessagesManagerState s;
				return Enum.TryParse(CoreClient.Instance.GetStatusValue("msg"), true, out s) ? s : AceMessagesManagerState.Unknown;
			}
		}

		public void StopUpdate() { Stopped = true; }
	}

	/// <summary>Pops up the core's news messages.</summary>
	public class AcePopupManager
	{
		static readonly AcePopupManager s_Instance = new AcePopupManager();
		public static AcePopupManager Instance { get { return s_Instance; } }

		int m_LastId;
		DateTime m_Next;
		bool m_Suspended, m_Aborted;

		public List<string> Shown { get; private set; }

		public void Initialize()
		{
			Shown = new List<string>();
			m_LastId = 0;
			m_Next = DateTime.MinValue;
			m_Suspended = m_Aborted = false;
		}

		public void SuspendUpdates() { m_Suspended = true; }
		public void ResumeUpdates() { m_Suspended = false; }
		public void AbortUpdate() { m_Aborted = true; }

		/// <summary>Asks the core for new messages (at most every 5 s) and shows each.</summary>
		public void PopupMessage()
		{
			if (m_Suspended || m_Aborted || Shown == null || DateTime.Now < m_Next) return;
			m_Next = DateTime.Now.AddSeconds(5);
			List<string> messages;
			try
			{
				messages = CoreClient.Instance.GetNews(ref m_LastId);
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "News messages");
				return;
			}
			foreach (var news in messages)
			{
				Shown.Add(news);
				ShowPopup(news);
			}
		}

		static void ShowPopup(string text)
		{
			var area = Screen.PrimaryScreen.WorkingArea;
			var f = new Form
			{
				FormBorderStyle = FormBorderStyle.FixedToolWindow,
				StartPosition = FormStartPosition.Manual,
				Text = "הודעה",
				Size = new Size(300, 120),
				ShowInTaskbar = false,
				TopMost = true,
				RightToLeft = RightToLeft.Yes,
				RightToLeftLayout = true
			};
			f.Location = new Point(area.Right - f.Width - 10, area.Bottom - f.Height - 10);
			f.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
			var close = new Timer { Interval = 8000 };
			close.Tick += (s, e) => { close.Dispose(); f.Close(); };
			close.Start();
			f.Show();
		}
	}

	/// <summary>The alerts: checked against the core's values; those that fire are recorded.</summary>
	public class AlertActionPerformer
	{
		static readonly AlertActionPerformer s_Instance = new AlertActionPerformer();
		public static AlertActionPerformer Instance { get { return s_Instance; } }

		Timer m_Timer;
		readonly List<Alert> m_Occurred = new List<Alert>();

		public IList<Alert> Occurred { get { return m_Occurred; } }

		/// <summary>Checks the alerts after <paramref name="delayMs"/>, then every 10 seconds.</summary>
		public void Start(int delayMs)
		{
			Cleanup();
			m_Timer = new Timer { Interval = Math.Max(delayMs, 1) };
			m_Timer.Tick += (s, e) =>
			{
				m_Timer.Interval = 10000;
				CheckAlerts();
			};
			m_Timer.Start();
		}

		public void CheckAlerts()
		{
			try
			{
				foreach (Alert a in CoreClient.Instance.GetAlerts("", false))
				{
					if (a.IsFired() && !m_Occurred.Any(o => o.Id == a.Id)) m_Occurred.Add(a);
				}
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "Checking alerts");
			}
		}

		public void Cleanup()
		{
			if (m_Timer == null) return;
			m_Timer.Dispose();
			m_Timer = null;
		}

		static Form ListWindow(string title, IEnumerable<Alert> alerts)
		{
			var f = new Form { Text = title, RightToLeft = RightToLeft.Yes, RightToLeftLayout = true, StartPosition = FormStartPosition.CenterScreen, ShowInTaskbar = false, Size = new Size(460, 280) };
			var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, Name = "Alerts" };
			foreach (string c in new[] { "מספר", "תבנית", "נייר", "שדה", "תנאי", "ערך" }) list.Columns.Add(c, 70);
			foreach (Alert a in alerts) list.Items.Add(new ListViewItem(a.ToString().Split('\t')) { Tag = a });
			list.DoubleClick += (s, e) =>
			{
				if (list.SelectedItems.Count == 0) return;
				var a = (Alert)list.SelectedItems[0].Tag;
				Instance.OpenEditor(a.ItemId, a.Id, null);
			};
			f.Controls.Add(list);
			return f;
		}

		/// <summary>The core's alerts; a double click edits one.</summary>
		public void OpenStatusControl()
		{
			ListWindow("רשימת התראות", CoreClient.Instance.GetAlerts("", false)).Show(MziGui.Application.AceBar);
		}

		/// <summary>
		/// Edits the item's alert <paramref name="alertId"/>, or (-1) a new one from the template; OK keeps
		/// it on the core.
		/// </summary>
		public void OpenEditor(string itemId, int alertId, string templateName)
		{
			Alert alert = alertId >= 0 ? CoreClient.Instance.GetAlerts(itemId, false).FirstOrDefault(a => a.Id == alertId) : null;
			if (alert == null) alert = CoreClient.Instance.AlertFromTemplate(itemId, templateName);
			using (var f = new AlertEditor(alert))
			{
				if (f.ShowDialog() == DialogResult.OK) CoreClient.Instance.SaveAlert(alert);
			}
		}

		/// <summary>The alerts that fired since the start.</summary>
		public void OpenOccurredLogControl()
		{
			ListWindow("התראות שהתרחשו", m_Occurred).Show(MziGui.Application.AceBar);
		}

		/// <summary>The alert's condition: field, operator and value.</summary>
		public class AlertEditor : Form
		{
			public AlertEditor(Alert alert)
			{
				Alert = alert;
				Text = (alert.Id < 0 ? "התראה חדשה - " : "התראה " + alert.Id + " - ") + alert.ItemId;
				RightToLeft = RightToLeft.Yes;
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = FormStartPosition.CenterScreen;
				MinimizeBox = MaximizeBox = false;
				ClientSize = new Size(300, 130);
				var field = new TextBox { Name = "Field", Text = alert.Field, Bounds = new Rectangle(12, 12, 100, 22) };
				var op = new ComboBox { Name = "Operator", DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(118, 12, 50, 22) };
				op.Items.AddRange(new object[] { ">", "<" });
				op.SelectedItem = alert.Operator == "<" ? "<" : ">";
				var value = new TextBox { Name = "Value", Text = alert.Value.ToString(System.Globalization.CultureInfo.InvariantCulture), Bounds = new Rectangle(174, 12, 110, 22) };
				var ok = new Button { Text = "אישור", DialogResult = DialogResult.OK, Bounds = new Rectangle(118, 90, 80, 26) };
				var cancel = new Button { Text = "ביטול", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(204, 90, 80, 26) };
				ok.Click += (s, e) =>
				{
					double v;
					Double.TryParse(value.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v);
					alert.Field = field.Text;
					alert.Operator = (string)op.SelectedItem;
					alert.Value = v;
				};
				Controls.AddRange(new Control[] { field, op, value, new Label { Text = "תבנית: " + alert.TemplateId, Bounds = new Rectangle(12, 50, 272, 22) }, ok, cancel });
				AcceptButton = ok;
				CancelButton = cancel;
			}

			public Alert Alert { get; private set; }
		}
	}

	/// <summary>Gives the parameter tree's settings to the core client.</summary>
	public class ParamTreeHelper
	{
		static readonly ParamTreeHelper s_Instance = new ParamTreeHelper();
		public static ParamTreeHelper Instance { get { return s_Instance; } }

		public string Parameters { get; private set; }

		/// <summary>Reads the core's "ParamTree" property (the parameters items can be grouped by).</summary>
		public void UpdateCoreClientParams()
		{
			Parameters = CoreClient.Instance.GetConnectionStatus() == ConnectionStatus.Connected ? CoreClient.Instance.GetCoreProperty("ParamTree") : Parameters;
		}
	}

	/// <summary>Base of the controls that show an HTML page (none is registered in this client).</summary>
	public class HtmlCtrlBase : AceRTControlBase
	{
		static readonly List<HtmlCtrlBase> s_Open = new List<HtmlCtrlBase>();

		public HtmlCtrlBase()
		{
			lock (s_Open) s_Open.Add(this);
			Disposed += (s, e) => { lock (s_Open) s_Open.Remove(this); };
		}

		public int Reloads { get; private set; }

		/// <summary>The page is read again from its source.</summary>
		public virtual void Reload() { Reloads++; }

		public static void ReloadHtmlSource()
		{
			List<HtmlCtrlBase> open;
			lock (s_Open) open = s_Open.ToList();
			foreach (var c in open) c.Reload();
		}
	}

	/// <summary>The HTML controls fed by a cluster.</summary>
	public class HtmlClusterBase : HtmlCtrlBase
	{
		/// <summary>Their clusters send all their cells again.</summary>
		public static void ReloadHtmlClusters() { CoreClient.Instance.RefreshAllClusters(); }
	}

	/// <summary>The machine and process, as the object browser shows them.</summary>
	public class AceEnvironment
	{
		static readonly AceEnvironment s_Instance = new AceEnvironment();
		public static AceEnvironment Instance { get { return s_Instance; } }

		public string MachineName { get { return Environment.MachineName; } }
		public string UserName { get { return Environment.UserName; } }
		public string RunDir { get { return AceFile.Instance.RunDir; } }
		public string UserAppData { get { return AceFile.Instance.UserAppData; } }
		public long WorkingSet { get { return Environment.WorkingSet; } }
	}
}
