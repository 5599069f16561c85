// Stand-in for the maker's main bar, menu framework, object browser and About box.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Solvelin.Ace.UI;
using Solvelin.Ace.Util;

namespace Solvelin.Ace.UI
{
	/// <summary>The main bar: a thin window with the menus and the connection state.</summary>
	public class XMziBar : Form
	{
		public XMziBar()
		{
			RightToLeft = RightToLeft.Yes;
			RightToLeftLayout = true;
		}

		/// <summary>The index in Screen.AllScreens of the bar's screen.</summary>
		public int GetScreenId()
		{
			int i = Array.IndexOf(Screen.AllScreens, Screen.FromControl(this));
			return i < 0 ? 0 : i;
		}
	}

	/// <summary>The main bar with its tray icon; the tray's text is also shown on the bar.</summary>
	public class MziMainForm : XMziBar
	{
		readonly MenuStrip m_Menu = new MenuStrip { Dock = DockStyle.Top };
		readonly Label m_State = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, AutoEllipsis = true };
		readonly NotifyIcon m_Tray = new NotifyIcon();
		readonly Timer m_Blink = new Timer { Interval = 500 };
		List<Icon> m_Icons = new List<Icon>();
		int m_IconIndex;

		public MziMainForm()
		{
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.Manual;
			MinimumSize = new Size(640, 70);
			MaximizeBox = false;
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			Location = new Point(area.Right - 660, area.Top);
			Controls.Add(m_State);
			Controls.Add(m_Menu);
			MainMenuStrip = m_Menu;
			m_Zones.DropDown += (s, e) => FillZones();
			m_Zones.SelectedIndexChanged += (s, e) =>
			{
				var z = m_Zones.SelectedItem as ZoneItem;
				if (z != null && !m_FillingZones) MziGui.Application.ZoneCollection.SelectedZone = z.Zone;
			};
			if (MziGui.Application == null) return;
			MziGui.Application.ZoneCollection.PropertyChanged += (s, e) => FillZones();
			MziGui.Application.CurrentSkinChanged += (s, e) => ApplySkin();
			ApplySkin();
			m_Tray.ContextMenuStrip = new ContextMenuStrip();
			m_Tray.Visible = true;
			m_Blink.Tick += (s, e) =>
			{
				if (m_Icons.Count == 0) return;
				m_IconIndex = (m_IconIndex + 1) % m_Icons.Count;
				m_Tray.Icon = m_Icons[m_IconIndex];
			};
		}

		void ApplySkin()
		{
			if (AceSkinManager.Instance.CurrentSkin != null) DrawStyle.ApplyDrawStyle(this, MziGui.Application.GetDrawStyle(this));
		}

		/// <summary>The bar keeps its minimum size whatever size it is given.</summary>
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			base.SetBoundsCore(x, y, Math.Max(width, MinimumSize.Width), Math.Max(height, MinimumSize.Height), specified);
		}

		public MenuStrip MenuStrip { get { return m_Menu; } }
		public string TrayText { get; private set; }
		public IList<string> TrayIcons { get; private set; }

		/// <summary>The menus, and at the end the zone chooser.</summary>
		public void SetMenus(IEnumerable<ToolStripItem> items)
		{
			foreach (ToolStripItem old in m_Menu.Items.Cast<ToolStripItem>().Where(i => i != m_Zones).ToList()) m_Menu.Items.Remove(old);
			int at = 0;
			foreach (ToolStripItem item in items) m_Menu.Items.Insert(at++, item);
			if (!m_Menu.Items.Contains(m_Zones)) m_Menu.Items.Add(m_Zones);
			FillZones();
		}

		readonly ToolStripComboBox m_Zones = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Alignment = ToolStripItemAlignment.Right, ToolTipText = "אזור" };
		bool m_FillingZones;

		class ZoneItem
		{
			public MziZone Zone;
			public override string ToString() { return Zone.Caption; }
		}

		/// <summary>The zones, the selected one shown.</summary>
		public void FillZones()
		{
			if (MziGui.Application == null) return;
			m_FillingZones = true;
			MziZoneCollection zones = MziGui.Application.ZoneCollection;
			m_Zones.Items.Clear();
			foreach (MziZone z in zones)
			{
				int i = m_Zones.Items.Add(new ZoneItem { Zone = z });
				if (z == zones.SelectedZone) m_Zones.SelectedIndex = i;
			}
			m_FillingZones = false;
		}

		public void SetTrayInfo(string iconName, string text)
		{
			SetTrayInfo(new List<string> { iconName }, text);
		}

		/// <summary>Several icons blink in turn.</summary>
		public void SetTrayInfo(List<string> iconNames, string text)
		{
			if (TrayIcons == null || !TrayIcons.SequenceEqual(iconNames))
			{
				TrayIcons = iconNames.ToList();
				m_Icons = iconNames.Select(ImageLoader.LoadIcon).ToList();
				m_IconIndex = 0;
				if (m_Icons.Count > 0) m_Tray.Icon = m_Icons[0];
				m_Blink.Enabled = m_Icons.Count > 1;
			}
			TrayText = text;
			m_Tray.Text = text.Length > 63 ? text.Substring(0, 63) : text;
			m_State.Text = text.Replace(Environment.NewLine, " | ");
		}

		public void SetTrayBalloon(string text, int timeoutMs)
		{
			m_Tray.BalloonTipText = text;
			m_Tray.ShowBalloonTip(timeoutMs);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_Blink.Dispose();
				m_Tray.Visible = false;
				m_Tray.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>The property browser of the layout's objects; closing only hides it.</summary>
	public class ObjectBrowser : Form
	{
		readonly PropertyGrid m_Grid = new PropertyGrid { Dock = DockStyle.Fill };

		public ObjectBrowser()
		{
			Text = "סייר האובייקטים";
			Size = new Size(360, 480);
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			Controls.Add(m_Grid);
		}

		public object Target { get { return m_Grid.SelectedObject; } }

		/// <summary>A control shows its [MziProperty] properties only.</summary>
		public void Navigate(object target)
		{
			m_Grid.BrowsableAttributes = new AttributeCollection(target is IMziControl ? (Attribute)new MziPropertyAttribute() : BrowsableAttribute.Yes);
			m_Grid.SelectedObject = target;
		}

		public void Show(Point screenLocation)
		{
			Location = screenLocation;
			Show();
			BringToFront();
		}

		public void NavigateAndShow(object target, PropertyInfo property, Point screenLocation)
		{
			Navigate(target);
			Show(screenLocation);
			GridItem root = m_Grid.SelectedGridItem;
			while (root != null && root.Parent != null) root = root.Parent;
			if (root == null || property == null) return;
			var item = Flatten(root).FirstOrDefault(g => g.PropertyDescriptor != null && g.PropertyDescriptor.Name == property.Name);
			if (item != null) m_Grid.SelectedGridItem = item;
		}

		static IEnumerable<GridItem> Flatten(GridItem g)
		{
			yield return g;
			foreach (GridItem c in g.GridItems) foreach (var d in Flatten(c)) yield return d;
		}
	}

	/// <summary>A "please wait" note; it shows itself.</summary>
	public class NotifyMessage : Form
	{
		public NotifyMessage(string text)
		{
			FormBorderStyle = FormBorderStyle.FixedSingle;
			ControlBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			Size = new Size(260, 80);
			Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
			Show();
			Refresh();
		}
	}
}

namespace Aoc
{
	/// <summary>
	/// Builds the main bar's menus from the menu file:
	/// &lt;AocMenu&gt;&lt;Menu Text=…&gt;&lt;Item Text Command [Parm] [Condition]/&gt;&lt;List Source="GetMenu|Skins|SkinImages" [Parm]/&gt;&lt;Separator/&gt;….
	/// A Condition names a GetProperty value ("!" negates) that must be true for the item to show.
	/// A click goes to MenuClick, else to the application's public method of the command's name
	/// (arguments from the ','-separated parameter), else to MenuCommand.
	/// </summary>
	public class AocMenuManager
	{
		static readonly AocMenuManager s_Instance = new AocMenuManager();
		public static AocMenuManager Instance { get { return s_Instance; } }

		public string MenuFileName { get; set; }

		public bool LoadMenus()
		{
			string file = AceFile.Instance.GetFile(null, "", MenuFileName);
			var bar = Solvelin.Ace.UI.MziGui.Application == null ? null : Solvelin.Ace.UI.MziGui.Application.AceBar as MziMainForm;
			if (file == null || bar == null) return false;
			var doc = new XmlDocument();
			try
			{
				doc.Load(file);
			}
			catch (XmlException e)
			{
				Logger.WriteException(e, "Bad menu file " + file);
				return false;
			}
			bar.SetMenus(doc.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Menu").Select(BuildMenu));
			ApplyStyles(bar.MenuStrip);
			return true;
		}

		ToolStripMenuItem BuildMenu(XmlElement menu)
		{
			var top = new ToolStripMenuItem(menu.GetAttribute("Text"));
			top.DropDownItems.Add(new ToolStripSeparator());
			top.DropDownOpening += (s, e) => Fill(top, menu);
			return top;
		}

		/// <summary>Conditions and lists are read each time the menu opens.</summary>
		void Fill(ToolStripMenuItem top, XmlElement menu)
		{
			IApplication app = Solvelin.Ace.UI.MziGui.Application;
			top.DropDownItems.Clear();
			foreach (XmlElement e in menu.ChildNodes.OfType<XmlElement>())
			{
				string condition = e.GetAttribute("Condition");
				if (condition != "" && !IsTrue(app, condition)) continue;
				switch (e.Name)
				{
					case "Separator":
						top.DropDownItems.Add(new ToolStripSeparator());
						break;
					case "Menu":
						top.DropDownItems.Add(BuildMenu(e));
						break;
					case "Item":
						top.DropDownItems.Add(MakeItem(e.GetAttribute("Text"), e.GetAttribute("Command"), e.GetAttribute("Parm"), null, true));
						break;
					case "List":
						AocAttribsList list = GetList(app, e.GetAttribute("Source"), e.GetAttribute("Parm"));
						if (list == null) break;
						foreach (var a in list)
						{
							bool available = !a.ContainsKey("available") || (bool)a["available"];
							top.DropDownItems.Add(MakeItem((string)a["text"], (string)a["command"], "", a.ContainsKey("image") ? a["image"] as Image : null, available));
						}
						break;
				}
			}
			ApplyStyles(top.DropDown);
		}

		/// <summary>A condition that cannot be read (no connection) is false.</summary>
		static bool IsTrue(IApplication app, string condition)
		{
			bool negate = condition.StartsWith("!");
			object v;
			try
			{
				v = app.GetProperty(condition.TrimStart('!'));
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "Menu condition " + condition);
				return false;
			}
			return (v is bool && (bool)v) != negate;
		}

		static AocAttribsList GetList(IApplication app, string source, string parm)
		{
			switch (source)
			{
				case "Skins": return app.GetSkinsMenuInfo();
				case "SkinImages": return app.GetSkinImagesMenuInfo();
				default: return app.GetMenu(parm);
			}
		}

		ToolStripMenuItem MakeItem(string text, string cmd, string parm, Image image, bool enabled)
		{
			var item = new ToolStripMenuItem(text, image) { Enabled = enabled, Tag = cmd };
			item.Click += (s, e) => Dispatch(item.OwnerItem == null ? "" : item.OwnerItem.Text, cmd, parm, s);
			return item;
		}

		/// <summary>Runs a menu command as a click would.</summary>
		public void Dispatch(string component, string cmd, string parm, object sender)
		{
			IApplication app = Solvelin.Ace.UI.MziGui.Application;
			try
			{
				Match skin = Regex.Match(cmd, @"^(skinid|skinimagesid)\((\d+)\)$");
				if (skin.Success)
				{
					int idx = Int32.Parse(skin.Groups[2].Value);
					if (skin.Groups[1].Value == "skinid") app.SwitchSkin(idx);
					else app.SwitchSkinImages(idx);
					return;
				}
				if (app.MenuClick(component, cmd, parm)) return;
				string[] args = String.IsNullOrEmpty(parm) ? new string[0] : parm.Split(',').Select(a => a.Trim()).ToArray();
				MethodInfo m = app.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
					.Where(x => x.Name == cmd && !x.IsSpecialName)
					.OrderByDescending(x => x.GetParameters().Length == args.Length)
					.FirstOrDefault(x => x.GetParameters().Length == args.Length || x.GetParameters().Length == 1);
				if (m == null)
				{
					app.MenuCommand(sender, cmd, parm);
					return;
				}
				// A one-parameter method takes the whole parameter ("" when there is none).
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && args.Length != 1) args = new[] { parm ?? "" };
				m.Invoke(app, ps.Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray());
			}
			catch (Exception e)
			{
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				Logger.WriteException(inner, "Menu command " + cmd);
				AceMessageBox.Show("שגיאה", inner.Message);
			}
		}

		DrawStyle[] m_Styles;

		/// <summary>The menus' colours and font: normal, checked, selected, border.</summary>
		public void SetDrawStyles(DrawStyle normal, DrawStyle checkedStyle, DrawStyle selected, DrawStyle border)
		{
			m_Styles = new[] { normal, checkedStyle, selected, border };
			var bar = Solvelin.Ace.UI.MziGui.Application == null ? null : Solvelin.Ace.UI.MziGui.Application.AceBar as MziMainForm;
			if (bar != null) ApplyStyles(bar.MenuStrip);
		}

		void ApplyStyles(ToolStrip strip)
		{
			if (m_Styles == null || m_Styles.Any(s => s == null)) return;
			strip.Renderer = new ToolStripProfessionalRenderer(new MenuColors(m_Styles));
			strip.BackColor = m_Styles[0].BackColor;
			strip.ForeColor = m_Styles[0].ForeColor;
			strip.Font = m_Styles[0].Font;
			foreach (ToolStripItem i in strip.Items)
			{
				i.ForeColor = m_Styles[0].ForeColor;
				i.BackColor = m_Styles[0].BackColor;
			}
		}

		public DrawStyle[] DrawStyles { get { return m_Styles; } }

		class MenuColors : ProfessionalColorTable
		{
			readonly DrawStyle[] m_S;
			public MenuColors(DrawStyle[] s) { m_S = s; }
			public override Color MenuStripGradientBegin { get { return m_S[0].BackColor; } }
			public override Color MenuStripGradientEnd { get { return m_S[0].BackColor; } }
			public override Color ToolStripDropDownBackground { get { return m_S[0].BackColor; } }
			public override Color ImageMarginGradientBegin { get { return m_S[0].BackColor; } }
			public override Color ImageMarginGradientMiddle { get { return m_S[0].BackColor; } }
			public override Color ImageMarginGradientEnd { get { return m_S[0].BackColor; } }
			public override Color CheckBackground { get { return m_S[1].BackColor; } }
			public override Color MenuItemSelected { get { return m_S[2].BackColor; } }
			public override Color MenuItemSelectedGradientBegin { get { return m_S[2].BackColor; } }
			public override Color MenuItemSelectedGradientEnd { get { return m_S[2].BackColor; } }
			public override Color MenuItemBorder { get { return m_S[3].BackColor; } }
			public override Color MenuBorder { get { return m_S[3].BackColor; } }
		}
	}
}

namespace MziGui
{
	/// <summary>The framework's About box: the loaded assemblies and the data server's status.</summary>
	public class About : Form
	{
		protected Button m_ContinueBtn = new Button();
		protected Label label1 = new Label();
		protected Label label2 = new Label();
		protected ListView m_LoadedAssembliesLV = new ListView();
		protected ColumnHeader columnHeader2 = new ColumnHeader();
		protected Label m_AceFinanceStatusLbl = new Label();
		protected Label m_AceFinanceStatusValueLbl = new Label();
		readonly ColumnHeader m_NameColumn = new ColumnHeader { Text = "רכיב", Width = 200 };

		public About()
		{
			RightToLeft = RightToLeft.Yes;
			RightToLeftLayout = true;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			columnHeader2.Text = "גירסה";
			m_LoadedAssembliesLV.View = View.Details;
			m_LoadedAssembliesLV.Columns.AddRange(new[] { m_NameColumn, columnHeader2 });
			m_ContinueBtn.Click += (s, e) => Close();
			CancelButton = m_ContinueBtn;
			Controls.AddRange(new Control[] { m_ContinueBtn, label1, label2, m_LoadedAssembliesLV, m_AceFinanceStatusLbl, m_AceFinanceStatusValueLbl });
			Load += (s, e) => ListAssemblies();
		}

		protected MziApplicationOptions ApplicationOptions { get { return Solvelin.Ace.UI.AceBase.ApplicationOptions; } }

		void ListAssemblies()
		{
			m_LoadedAssembliesLV.Items.Clear();
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().OrderBy(x => x.GetName().Name))
			{
				AssemblyName n = a.GetName();
				m_LoadedAssembliesLV.Items.Add(new ListViewItem(new[] { n.Name, n.Version.ToString() }));
			}
		}

		protected void SetConnectionStatus(string text)
		{
			m_AceFinanceStatusValueLbl.Text = text;
		}
	}
}
