// Stand-in for the maker's "Mzi" layout model: zones of notebook windows, whose tabs (pages) hold a
// mesh of splitter panels, each hosting one control; extra and frame windows; the layout's screens.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Aoc;
using Aoc.Core;

namespace Solvelin.Ace.UI
{
	public class MziZoneCollection : MziCollection<MziZone>
	{
		MziZone m_Selected;

		public event EventHandler PropertyChanged;

		/// <summary>Setting it hides the previous zone's windows and shows the new one's.</summary>
		public MziZone SelectedZone
		{
			get { return m_Selected; }
			set
			{
				if (m_Selected == value)
				{
					if (value != null) value.Show();
					return;
				}
				if (m_Selected != null) m_Selected.Hide();
				m_Selected = value;
				if (value != null) value.Show();
				var h = PropertyChanged;
				if (h != null) h(this, EventArgs.Empty);
			}
		}

		public override void Remove(MziZone item)
		{
			base.Remove(item);
			if (m_Selected == item) m_Selected = null;
		}
	}

	/// <summary>A desktop arrangement of notebook windows.</summary>
	public class MziZone : MziObjectNoId, IMziIdentified
	{
		public MziZone()
		{
			Id = MziSerializer.NewId("zone");
			Caption = "";
			WindowViewCollection = new MziNotebookViewCollection { Zone = this };
		}

		[Saveable] public string Id { get; set; }
		[Saveable] public new string Caption { get; set; }
		[Saveable] public bool IsDefinitionZone { get; set; }
		[Saveable] public MziNotebookViewCollection WindowViewCollection { get; private set; }

		public bool Visible { get; private set; }

		public void Show()
		{
			Visible = true;
			foreach (MziNotebookView v in WindowViewCollection) v.ShowWindow();
		}

		public void Hide()
		{
			Visible = false;
			foreach (MziNotebookView v in WindowViewCollection) v.HideWindow();
		}

		/// <summary>Closes the zone's windows before it is removed; its notebooks and their pages leave the application.</summary>
		public void InternalRemove()
		{
			Visible = false;
			IApplication app = MziGui.Application;
			foreach (MziNotebookView v in WindowViewCollection)
			{
				v.CloseWindow();
				if (app == null) continue;
				app.WindowCollection.Remove(v.MziNotebook);
				foreach (MziPageView pv in v.MziNotebook.PageViewCollection)
				{
					if (pv.MziPage == null) continue;
					pv.MziPage.CloseFrames();
					app.PageCollection.Remove(pv.MziPage);
				}
			}
		}

		/// <summary>
		/// Moves and scales each window from the layout's screen (the list's index = the current
		/// screen's index) to the current screen.
		/// </summary>
		public void AdjustLayoutToScreen(List<AceScreen> layoutScreens)
		{
			Screen[] screens = Screen.AllScreens;
			foreach (MziNotebookView v in WindowViewCollection)
			{
				Rectangle b = v.Bounds;
				int i = Array.FindIndex(screens, s => s.Bounds.IntersectsWith(b));
				if (i < 0) i = 0;
				Rectangle from = i < layoutScreens.Count ? layoutScreens[i].WorkingArea : screens[i].WorkingArea;
				Rectangle to = screens[i].WorkingArea;
				if (from.Width <= 0 || from.Height <= 0) continue;
				double sx = (double)to.Width / from.Width, sy = (double)to.Height / from.Height;
				var nb = new Rectangle(to.X + (int)((b.X - from.X) * sx), to.Y + (int)((b.Y - from.Y) * sy), (int)(b.Width * sx), (int)(b.Height * sy));
				nb.Intersect(to);
				if (nb.Width > 50 && nb.Height > 50) v.Bounds = nb;
				else v.Bounds = new Rectangle(to.X, to.Y, Math.Min(b.Width, to.Width), Math.Min(b.Height, to.Height));
			}
		}
	}

	public class MziNotebookViewCollection : MziCollection<MziNotebookView>
	{
		internal MziZone Zone { get; set; }

		/// <summary>An added view's window shows at once when its zone is shown.</summary>
		public override void Insert(int index, MziNotebookView item)
		{
			base.Insert(index, item);
			item.Zone = Zone;
			if (Zone != null && Zone.Visible) item.ShowWindow();
		}

		public override void Remove(MziNotebookView item)
		{
			base.Remove(item);
			item.CloseWindow();
		}
	}

	/// <summary>A zone's window showing a notebook; a new view makes a new notebook.</summary>
	public class MziNotebookView : MziObjectNoId
	{
		MziNotebook m_Notebook;
		Rectangle m_Bounds = new Rectangle(100, 100, 700, 450);
		string m_Caption = "";
		NotebookWindow m_Window;

		public MziNotebookView()
		{
			WindowEventsEnabled = true;
		}

		internal MziZone Zone { get; set; }

		[Saveable]
		public MziNotebook MziNotebook
		{
			get
			{
				if (m_Notebook == null)
				{
					m_Notebook = new MziNotebook();
					if (MziGui.Application != null) MziGui.Application.WindowCollection.Add(m_Notebook);
				}
				return m_Notebook;
			}
			set { m_Notebook = value; }
		}

		[Saveable]
		public string Caption
		{
			get { return m_Caption; }
			set
			{
				m_Caption = value ?? "";
				if (m_Window != null) m_Window.Text = m_Caption;
			}
		}

		/// <summary>The window's position and size.</summary>
		[Saveable]
		public Rectangle Bounds
		{
			get { return m_Window != null && m_Window.WindowState == FormWindowState.Normal ? m_Window.Bounds : m_Bounds; }
			set
			{
				m_Bounds = value;
				if (m_Window != null) m_Window.Bounds = value;
			}
		}

		/// <summary>When false, moving or sizing the window does not mark the layout changed.</summary>
		public bool WindowEventsEnabled { get; set; }

		public IEnumerable<MziPageView> PageCollection { get { return MziNotebook.PageViewCollection; } }

		public Form Window { get { return m_Window; } }

		internal void ShowWindow()
		{
			if (m_Window == null || m_Window.IsDisposed)
			{
				m_Window = new NotebookWindow(this);
			}
			if (!m_Window.Visible)
			{
				var bar = MziGui.Application == null ? null : MziGui.Application.AceBar;
				if (bar != null && !bar.IsDisposed) m_Window.Show(bar);
				else m_Window.Show();
			}
		}

		internal void HideWindow()
		{
			if (m_Window != null && !m_Window.IsDisposed) m_Window.Hide();
		}

		internal void CloseWindow()
		{
			if (m_Window == null) return;
			m_Bounds = Bounds;
			m_Window.Controls.Remove(MziNotebook);
			m_Window.Dispose();
			m_Window = null;
		}

		class NotebookWindow : Form
		{
			readonly MziNotebookView m_View;

			public NotebookWindow(MziNotebookView view)
			{
				m_View = view;
				Text = view.Caption;
				RightToLeft = RightToLeft.Yes;
				RightToLeftLayout = true;
				StartPosition = FormStartPosition.Manual;
				ShowInTaskbar = false;
				Bounds = view.m_Bounds;
				view.MziNotebook.Dock = DockStyle.Fill;
				Controls.Add(view.MziNotebook);
				Move += Changed;
				Resize += Changed;
				if (MziGui.Application == null) return;
				SkinEventHandler skin = (s, e) => ApplySkin();
				MziGui.Application.CurrentSkinChanged += skin;
				Disposed += (s, e) => MziGui.Application.CurrentSkinChanged -= skin;
				ApplySkin();
			}

			/// <summary>The window follows the skin's style for notebooks.</summary>
			void ApplySkin()
			{
				if (AceSkinManager.Instance.CurrentSkin == null) return;
				DrawStyle ds = MziGui.Application.GetDrawStyle(m_View.MziNotebook);
				DrawStyle.ApplyDrawStyle(this, ds);
				foreach (TabPage t in m_View.MziNotebook.TabPages) t.BackColor = ds.BackColor;
			}

			void Changed(object sender, EventArgs e)
			{
				if (!m_View.WindowEventsEnabled || !Visible || MziGui.Application == null) return;
				m_View.m_Bounds = Bounds;
				MziGui.Application.Dirty = true;
			}

			/// <summary>Closing a notebook window removes it from its zone.</summary>
			protected override void OnFormClosing(FormClosingEventArgs e)
			{
				base.OnFormClosing(e);
				if (e.CloseReason != CloseReason.UserClosing || m_View.Zone == null) return;
				e.Cancel = true;
				m_View.Zone.WindowViewCollection.Remove(m_View);
				MziGui.Application.Dirty = true;
			}
		}
	}

	public class MziNotebookCollection : MziCollection<MziNotebook>
	{
	}

	/// <summary>A notebook: a tab control of page views. Its keys go to the application's key handling.</summary>
	public class MziNotebook : TabControl, IMziIdentified, IMziSerializable
	{
		public MziNotebook()
		{
			Id = MziSerializer.NewId("book");
			PageViewCollection = new MziPageViewCollection(this);
			RightToLeft = RightToLeft.Yes;
			RightToLeftLayout = true;
		}

		[Saveable] public string Id { get; set; }
		[Saveable] public MziPageViewCollection PageViewCollection { get; private set; }

		public XmlElement GetXmlElement(XmlDocument doc) { return MziSerializer.Save(this, doc); }
		public void LoadFromElement(XmlElement el) { MziSerializer.Load(this, el); }

		/// <summary>Adds a tab showing the page (index -1 appends); the page joins the application's pages.</summary>
		public void InternalAddPage(MziPage page, int index)
		{
			var pages = MziGui.Application == null ? null : MziGui.Application.PageCollection;
			if (pages != null && pages.IndexOf(page) < 0) pages.Add(page);
			var view = new MziPageView { MziPage = page };
			PageViewCollection.Insert(index, view);
			view.TabPage.Bounds = DisplayRectangle;
			view.TabPage.PerformLayout();
			MziPage.LastAdded = page;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (MziGui.Application != null && MziGui.Application.ProcessMziKey(this, ref msg, keyData)) return true;
			return base.ProcessCmdKey(ref msg, keyData);
		}
	}

	public class MziPageViewCollection : MziCollection<MziPageView>
	{
		readonly MziNotebook m_Owner;

		public MziPageViewCollection() { }
		internal MziPageViewCollection(MziNotebook owner) { m_Owner = owner; }

		public MziPageView SelectedPageView
		{
			get
			{
				int i = m_Owner == null ? -1 : m_Owner.SelectedIndex;
				return i >= 0 && i < Count ? this[i] : null;
			}
		}

		public override void Insert(int index, MziPageView item)
		{
			base.Insert(index, item);
			item.Owner = this;
			if (m_Owner != null) m_Owner.TabPages.Insert(IndexOf(item), item.TabPage);
		}

		public override void Remove(MziPageView item)
		{
			base.Remove(item);
			if (m_Owner != null) m_Owner.TabPages.Remove(item.TabPage);
		}
	}

	/// <summary>A notebook tab showing a page.</summary>
	public class MziPageView : MziObjectNoId
	{
		MziPage m_Page;
		readonly TabPage m_Tab = new TabPage();

		internal MziPageViewCollection Owner { get; set; }
		internal TabPage TabPage { get { return m_Tab; } }

		[Saveable]
		public MziPage MziPage
		{
			get { return m_Page; }
			set
			{
				m_Page = value;
				m_Tab.Controls.Clear();
				if (value == null) return;
				m_Tab.Text = value.Caption;
				value.Dock = DockStyle.Fill;
				m_Tab.Controls.Add(value);
			}
		}

		public MziMesh MziMesh { get { return m_Page == null ? null : m_Page.MziMesh; } }

		/// <summary>Removes the tab from its notebook.</summary>
		public void PerformRemove()
		{
			if (Owner != null) Owner.Remove(this);
		}
	}

	public class MziPageCollection : MziCollection<MziPage>
	{
	}

	/// <summary>A page: a mesh of splitter panels holding controls.</summary>
	public class MziPage : Panel, IMziIdentified, IMziSerializable
	{
		MziMesh m_Mesh;
		string m_Caption = "";

		public MziPage()
		{
			Id = MziSerializer.NewId("page");
			MziMesh = new MziMesh();
		}

		[Saveable] public string Id { get; set; }

		[Saveable]
		public string Caption
		{
			get { return m_Caption; }
			set
			{
				m_Caption = value ?? "";
				if (Parent is TabPage) Parent.Text = m_Caption;
			}
		}

		[Saveable]
		public MziMesh MziMesh
		{
			get { return m_Mesh; }
			set
			{
				if (m_Mesh != null && m_Mesh.RootPanel != null) Controls.Remove(m_Mesh.RootPanel);
				m_Mesh = value ?? new MziMesh();
				m_Mesh.Page = this;
				m_Mesh.RootPanel.Dock = DockStyle.Fill;
				Controls.Add(m_Mesh.RootPanel);
			}
		}

		public XmlElement GetXmlElement(XmlDocument doc) { return MziSerializer.Save(this, doc); }
		public void LoadFromElement(XmlElement el) { MziSerializer.Load(this, el); }

		public static MziPage GetPage(MziMesh mesh) { return mesh == null ? null : mesh.Page; }

		/// <summary>The page a notebook took last (where templates opened without a page go).</summary>
		public static MziPage LastAdded { get; internal set; }

		/// <summary>The page's frame windows float over its window while the page shows.</summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			Form owner = FindForm();
			foreach (MziFrameWin f in m_Mesh.AceFrameWinCollection)
			{
				if (Visible && owner != null && owner.Visible)
				{
					if (!f.Visible) f.Show(owner);
				}
				else f.Hide();
			}
		}

		internal void CloseFrames()
		{
			foreach (MziFrameWin f in m_Mesh.AceFrameWinCollection) f.Hide();
		}

		/// <summary>A new control of that kind in a frame window over the page; null when no such control is registered.</summary>
		public IMziControl OpenTool(MziControlDescription description)
		{
			if (description == null) return null;
			IMziControl c = description.CreateControl();
			MziFrameWin frame = m_Mesh.OpenFrame(new MziSplitterPanel { Control = MziArticle.Showing(c) }, Rectangle.Empty);
			frame.Text = c.Caption;
			return c;
		}
	}

	/// <summary>A page's splitter mesh: the root splitter and the floating frame windows.</summary>
	public class MziMesh : MziObjectNoId
	{
		MultiSplitter m_Root;

		public MziMesh()
		{
			RootPanel = new MultiSplitter { Control = new MziSplitterPanel() };
			AceFrameWinCollection = new MziFrameWinCollection();
		}

		internal MziPage Page { get; set; }

		[Saveable] public string ActivePanelId { get; set; }

		[Saveable]
		public MultiSplitter RootPanel
		{
			get { return m_Root; }
			set
			{
				var old = m_Root;
				m_Root = value ?? new MultiSplitter { Control = new MziSplitterPanel() };
				if (Page != null && old != null)
				{
					Page.Controls.Remove(old);
					m_Root.Dock = DockStyle.Fill;
					Page.Controls.Add(m_Root);
				}
			}
		}

		[Saveable] public MziFrameWinCollection AceFrameWinCollection { get; private set; }

		/// <summary>The first panel of the mesh.</summary>
		public MziSplitterPanel SplitterPanel { get { return m_Root.Panels().FirstOrDefault(); } }

		/// <summary>The panel at a point of the page (page coordinates); null if none.</summary>
		public MziSplitterPanel MziSplitterPanelAtPoint(Point p)
		{
			if (Page == null) return null;
			Page.PerformLayout();
			return m_Root.Panels().FirstOrDefault(panel => BoundsInPage(panel).Contains(p));
		}

		Rectangle BoundsInPage(System.Windows.Forms.Control c)
		{
			var r = new Rectangle(Point.Empty, c.Size);
			for (System.Windows.Forms.Control x = c; x != null && x != Page; x = x.Parent) r.Offset(x.Location);
			return r;
		}

		/// <summary>A new floating frame window with an empty panel, over the page's window.</summary>
		public MziFrameWin OpenNewFrameWindow() { return OpenFrame(new MziSplitterPanel(), Rectangle.Empty); }

		/// <summary>A frame window of this mesh at <paramref name="bounds"/> (page coordinates; empty: centred on the page).</summary>
		internal MziFrameWin OpenFrame(MziSplitterPanel panel, Rectangle bounds)
		{
			var frame = new MziFrameWin { MziSplitterPanel = panel };
			Point origin = Page != null && Page.IsHandleCreated ? Page.PointToScreen(Point.Empty) : Point.Empty;
			if (bounds.IsEmpty && Page != null) bounds = new Rectangle(Page.Width / 4, Page.Height / 4, Math.Max(Page.Width / 2, 200), Math.Max(Page.Height / 2, 150));
			bounds.Offset(origin);
			frame.FrameBounds = bounds;
			AceFrameWinCollection.Add(frame);
			Form owner = Page == null ? null : Page.FindForm();
			if (owner != null && owner.Visible) frame.Show(owner);
			if (MziGui.Application != null) MziGui.Application.Dirty = true;
			return frame;
		}
	}

	public class MziPanelCollection : MziCollection<MziSplitterPanel>
	{
	}

	/// <summary>
	/// Splits its area among several panels along Orientation, in proportion to Ratios, or holds a
	/// single panel (Control).
	/// </summary>
	public class MultiSplitter : Panel, IMziSerializable
	{
		MziSplitterPanel m_Single;
		Orientation m_Orientation = Orientation.Horizontal;

		public MultiSplitter()
		{
			MziPanelCollection = new MziPanelCollection();
			Ratios = "";
		}

		[Saveable]
		public Orientation Orientation
		{
			get { return m_Orientation; }
			set { m_Orientation = value; PerformLayout(); }
		}

		/// <summary>The panels' shares of the area, ';'-separated.</summary>
		[Saveable] public string Ratios { get; set; }

		[Saveable] public MziPanelCollection MziPanelCollection { get; private set; }

		[Saveable]
		public MziSplitterPanel Control
		{
			get { return m_Single; }
			set
			{
				m_Single = value;
				Rebuild();
			}
		}

		public XmlElement GetXmlElement(XmlDocument doc)
		{
			SaveRatios();
			XmlElement el = doc.CreateElement(GetType().FullName);
			el.SetAttribute("Orientation", Orientation.ToString());
			if (m_Single != null)
			{
				el.AppendChild(doc.CreateElement("Control")).AppendChild(m_Single.GetXmlElement(doc));
			}
			else
			{
				el.SetAttribute("Ratios", Ratios);
				el.AppendChild(doc.CreateElement("MziPanelCollection")).AppendChild(MziPanelCollection.GetXmlElement(doc));
			}
			return el;
		}

		public void LoadFromElement(XmlElement el)
		{
			MziSerializer.Load(this, el);
			Rebuild();
		}

		/// <summary>Every panel under this splitter, in order.</summary>
		public IEnumerable<MziSplitterPanel> Panels()
		{
			var own = m_Single != null ? new[] { m_Single } : MziPanelCollection.ToArray();
			foreach (MziSplitterPanel p in own)
			{
				var inner = p.Control as MultiSplitter;
				if (inner != null) foreach (var q in inner.Panels()) yield return q;
				else yield return p;
			}
		}

		internal void Rebuild()
		{
			SuspendLayout();
			Controls.Clear();
			if (m_Single != null)
			{
				m_Single.Dock = DockStyle.Fill;
				Controls.Add(m_Single);
			}
			else
			{
				foreach (MziSplitterPanel p in MziPanelCollection)
				{
					p.Dock = DockStyle.None;
					Controls.Add(p);
				}
			}
			ResumeLayout(true);
		}

		double[] Shares()
		{
			int n = MziPanelCollection.Count;
			var parts = (Ratios ?? "").Split(';').Select(s => { double d; return Double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0; }).ToArray();
			if (parts.Length != n || parts.Any(d => d <= 0)) parts = Enumerable.Repeat(1.0, n).ToArray();
			double sum = parts.Sum();
			return parts.Select(d => d / sum).ToArray();
		}

		/// <summary>The panels' current sizes become the ratios (a page never laid out keeps the loaded ones).</summary>
		void SaveRatios()
		{
			if (m_Single != null || MziPanelCollection.Count == 0) return;
			bool horizontal = Orientation == Orientation.Horizontal;
			int[] sizes = MziPanelCollection.Select(p => horizontal ? p.Height : p.Width).ToArray();
			if (sizes.All(x => x > 0)) Ratios = String.Join(";", sizes);
		}

		/// <summary>Horizontal: panels one above the other; Vertical: side by side.</summary>
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			if (m_Single != null || MziPanelCollection.Count == 0) return;
			double[] shares = Shares();
			bool horizontal = Orientation == Orientation.Horizontal;
			int total = horizontal ? ClientSize.Height : ClientSize.Width, pos = 0;
			for (int i = 0; i < shares.Length; i++)
			{
				int size = i == shares.Length - 1 ? total - pos : (int)Math.Round(total * shares[i]);
				var p = MziPanelCollection[i];
				p.Bounds = horizontal ? new Rectangle(0, pos, ClientSize.Width, size) : new Rectangle(pos, 0, size, ClientSize.Height);
				pos += size;
			}
		}
	}

	/// <summary>A panel of a page's mesh, hosting one control (MziArticle) or split again (MultiSplitter).</summary>
	public class MziSplitterPanel : Panel, IMziSerializable
	{
		object m_Content;
		readonly Label m_Info = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

		public MziSplitterPanel()
		{
			PanelId = MziSerializer.NewId("panel");
			BorderStyle = BorderStyle.FixedSingle;
			ContextMenuStrip = new ContextMenuStrip { RightToLeft = RightToLeft.Yes };
			ContextMenuStrip.Opening += (s, e) => FillMenu();
			ShowContent();
		}

		/// <summary>The panel's menu: every registered control to place here, and the shown control's properties.</summary>
		void FillMenu()
		{
			ContextMenuStrip.Items.Clear();
			foreach (MziControlDescription d in AceControlsManager.Instance.Descriptions)
			{
				MziControlDescription description = d;
				ContextMenuStrip.Items.Add(description.ToString(), null, (s, e) => PlaceControl(description));
			}
			ContextMenuStrip.Items.Add(new ToolStripSeparator());
			ContextMenuStrip.Items.Add("בחירת נייר", null, (s, e) => MziGui.Application.MenuCommand(this, "OpenItemChooser", "FrameMode"));
			ContextMenuStrip.Items.Add("חלון צף חדש", null, (s, e) => { var page = FindPage(); if (page != null) page.MziMesh.OpenNewFrameWindow(); });
			ContextMenuStrip.Items.Add("פצל לרוחב", null, (s, e) => SplitAtPoint(new Point(Width / 2, Height / 2), Orientation.Horizontal));
			ContextMenuStrip.Items.Add("פצל לאורך", null, (s, e) => SplitAtPoint(new Point(Width / 2, Height / 2), Orientation.Vertical));
			ContextMenuStrip.Items.Add("תמונת מצב", null, (s, e) => MziGui.Application.MenuCommand(this, "PortfolioSnapshot", ""));
			if (MziControl == null) return;
			var item = MziControl.GetType().GetProperty("Item");
			if (item != null && item.PropertyType == typeof(string))
			{
				ContextMenuStrip.Items.Add("פרטי הנייר", null, (s, e) => MziGui.Application.MenuCommand(this, "ExpandItem", (string)item.GetValue(MziControl, null)));
				ContextMenuStrip.Items.Add("פרטי הנייר (חלון ממתין)", null, (s, e) => MziGui.Application.MenuCommand(this, "ExpandItemAlt", (string)item.GetValue(MziControl, null)));
			}
			ContextMenuStrip.Items.Add("מאפיינים", null, (s, e) => MziGui.Application.ShowPropertiesForObject(MziControl));
		}

		MziPage FindPage()
		{
			System.Windows.Forms.Control c = this;
			while (c != null && !(c is MziPage)) c = c.Parent;
			return c as MziPage;
		}

		/// <summary>A new control of that type replaces the panel's content; its properties open.</summary>
		public IMziControl PlaceControl(MziControlDescription description)
		{
			IMziControl old = MziControl;
			IMziControl c = description.CreateControl();
			Control = MziArticle.Showing(c);
			if (old != null)
			{
				AceControlsManager.Instance.LoadedControls.Remove(old);
				((System.Windows.Forms.Control)old).Dispose();
			}
			if (MziGui.Application == null) return c;
			MziGui.Application.Dirty = true;
			MziGui.Application.ShowPropertiesForObject(c);
			return c;
		}

		[Saveable] public string PanelId { get; set; }

		/// <summary>The panel's content: an MziArticle (a control) or a MultiSplitter; null when empty.</summary>
		[Saveable]
		public object Control
		{
			get { return m_Content; }
			set
			{
				m_Content = value;
				ShowContent();
			}
		}

		/// <summary>The control shown in the panel, if any.</summary>
		public IMziControl MziControl
		{
			get
			{
				var article = m_Content as MziArticle;
				return article == null ? null : article.MziControl;
			}
		}

		void ShowContent()
		{
			Controls.Clear();
			System.Windows.Forms.Control view = m_Content as MultiSplitter;
			if (view == null) view = MziControl as System.Windows.Forms.Control;
			if (view == null)
			{
				m_Info.Text = MziGui.SplitterPanelInfoText;
				view = m_Info;
			}
			if (view.ContextMenuStrip == null && !(view is MultiSplitter)) view.ContextMenuStrip = ContextMenuStrip;
			view.Dock = DockStyle.Fill;
			Controls.Add(view);
		}

		public XmlElement GetXmlElement(XmlDocument doc) { return MziSerializer.Save(this, doc); }
		public void LoadFromElement(XmlElement el) { MziSerializer.Load(this, el); }

		/// <summary>
		/// Opens the template's control in a new frame window of the page given (else of the page added
		/// last) at <paramref name="bounds"/> (page coordinates).
		/// </summary>
		public static void OpenNewTemplate(object owner, MziObjectTemplate template, object page, object mesh, bool floating, Rectangle bounds)
		{
			MziPage target = page as MziPage ?? MziPage.LastAdded;
			MziMesh m = mesh as MziMesh ?? (target == null ? null : target.MziMesh);
			if (m == null) return;
			var panel = new MziSplitterPanel();
			panel.AddNewControlFromTemplate(template);
			m.OpenFrame(panel, bounds);
		}

		/// <summary>
		/// Splits the panel at a point of its own: its content stays in the first part (above, or to the
		/// left), the second part is a new empty panel.
		/// </summary>
		public void SplitAtPoint(Point p, Orientation o)
		{
			bool horizontal = o == Orientation.Horizontal;
			int at = horizontal ? p.Y : p.X, size = horizontal ? Height : Width;
			if (at <= 0 || at >= size) return;
			var moved = MziControl as System.Windows.Forms.Control;
			if (moved != null && moved.ContextMenuStrip == ContextMenuStrip) moved.ContextMenuStrip = null;
			var first = new MziSplitterPanel { Control = m_Content };
			var split = new MultiSplitter { Orientation = o, Ratios = at + ";" + (size - at) };
			split.MziPanelCollection.Add(first);
			split.MziPanelCollection.Add(new MziSplitterPanel());
			split.Rebuild();
			Control = split;
			PerformLayout();
			split.PerformLayout();
			if (MziGui.Application != null) MziGui.Application.Dirty = true;
		}

		/// <summary>The template's control shows in the panel; a null template leaves it as it is.</summary>
		public void AddNewControlFromTemplate(MziObjectTemplate template)
		{
			var c = template == null ? null : template.CreateObject() as IMziControl;
			if (c == null) return;
			Control = MziArticle.Showing(AceControlsManager.Instance.AddNew(c));
		}
	}

	/// <summary>A panel's content showing a control.</summary>
	public class MziArticle : MziObjectNoId
	{
		public MziArticle()
		{
			ControlViewCollection = new MziControlViewCollection();
		}

		[Saveable] public MziControlViewCollection ControlViewCollection { get; private set; }

		/// <summary>A new article showing the control.</summary>
		public static MziArticle Showing(IMziControl c)
		{
			var article = new MziArticle();
			article.ControlViewCollection.Add(new MziControlView { MziControl = c });
			return article;
		}

		public IMziControl MziControl
		{
			get
			{
				var view = ControlViewCollection.FirstOrDefault();
				return view == null ? null : view.MziControl;
			}
		}
	}

	public class MziControlViewCollection : MziCollection<MziControlView>
	{
	}

	public class MziControlView : MziObjectNoId
	{
		[Saveable] public IMziControl MziControl { get; set; }
	}

	public class MziFrameWinCollection : MziCollection<MziFrameWin>
	{
	}

	/// <summary>A floating window of a page holding one splitter panel.</summary>
	public class MziFrameWin : Form, IMziSerializable
	{
		MziSplitterPanel m_Panel;

		public MziFrameWin()
		{
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			RightToLeft = RightToLeft.Yes;
			RightToLeftLayout = true;
			Size = new Size(400, 300);
		}

		[Saveable]
		public MziSplitterPanel MziSplitterPanel
		{
			get { return m_Panel; }
			set
			{
				if (m_Panel != null) Controls.Remove(m_Panel);
				m_Panel = value;
				if (value == null) return;
				value.Dock = DockStyle.Fill;
				Controls.Add(value);
			}
		}

		[Saveable]
		public Rectangle FrameBounds
		{
			get { return Bounds; }
			set { Bounds = value; }
		}

		public XmlElement GetXmlElement(XmlDocument doc) { return MziSerializer.Save(this, doc); }
		public void LoadFromElement(XmlElement el) { MziSerializer.Load(this, el); }

		/// <summary>The frame window hosting the panel; null when the panel is docked in a page.</summary>
		public static System.Windows.Forms.Control GetAceFrameWin(MziSplitterPanel panel)
		{
			return panel == null ? null : panel.FindForm() as MziFrameWin;
		}
	}

	/// <summary>A saved object: &lt;Solvelin.Ace.UI.MziObjectTemplate&gt;&lt;Data&gt;&lt;Type.FullName …/&gt;.</summary>
	public class MziObjectTemplate
	{
		public XmlElement Data { get; private set; }

		public static MziObjectTemplate Load(string fileName)
		{
			var doc = new XmlDocument();
			doc.Load(AceFile.Norm(fileName));
			var t = new MziObjectTemplate();
			t.LoadFromElement(doc.DocumentElement);
			return t;
		}

		public void LoadFromElement(XmlElement el)
		{
			var data = el["Data"];
			Data = data == null ? null : data.ChildNodes.OfType<XmlElement>().FirstOrDefault();
		}

		/// <summary>A new object of the template's type with its saved properties.</summary>
		public object CreateObject()
		{
			return Data == null ? null : MziSerializer.Create(Data);
		}
	}

	public static class MziControlHelper
	{
		/// <summary>The mesh of the shown page under a point of the screen; null if none.</summary>
		public static MziMesh GetMeshAtPoint(Point screenPoint)
		{
			if (MziGui.Application == null) return null;
			foreach (MziNotebook n in MziGui.Application.WindowCollection)
			{
				MziPageView v = n.PageViewCollection.SelectedPageView;
				if (v == null || v.MziPage == null || !v.MziPage.Visible || !v.MziPage.IsHandleCreated) continue;
				if (v.MziPage.RectangleToScreen(v.MziPage.ClientRectangle).Contains(screenPoint)) return v.MziPage.MziMesh;
			}
			return null;
		}
	}

	/// <summary>A monitor as the layout saw it.</summary>
	public class AceScreen
	{
		public AceScreen() { }

		public AceScreen(Screen screen)
		{
			Bounds = screen.Bounds;
			WorkingArea = screen.WorkingArea;
		}

		[Saveable] public Rectangle Bounds { get; set; }
		[Saveable] public Rectangle WorkingArea { get; set; }
	}

	public class AceScreenCollection : MziCollection<AceScreen>
	{
		public override void LoadFromElement(XmlElement el)
		{
			Clear();
			base.LoadFromElement(el);
		}
	}

	/// <summary>A free window kept in the layout.</summary>
	public class ExtraWindow : Form, IMziSerializable
	{
		public enum Status { Closed, Open, Hidden }

		public ExtraWindow()
		{
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			RightToLeft = RightToLeft.Yes;
			RightToLeftLayout = true;
			WindowStatus = Status.Open;
		}

		public Status WindowStatus { get; protected set; }

		[Saveable]
		public Rectangle WindowBounds
		{
			get { return Bounds; }
			set { Bounds = value; }
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			WindowStatus = Status.Closed;
			base.OnFormClosed(e);
		}

		public XmlElement GetXmlElement(XmlDocument doc) { return MziSerializer.Save(this, doc); }
		public void LoadFromElement(XmlElement el) { MziSerializer.Load(this, el); }
	}

	public class ExtraWindowCollection : MziCollection<ExtraWindow>
	{
		public void ShowWindows()
		{
			var bar = MziGui.Application == null ? null : MziGui.Application.AceBar;
			foreach (ExtraWindow w in this)
			{
				if (w.WindowStatus == ExtraWindow.Status.Closed || w.Visible) continue;
				if (bar != null && !bar.IsDisposed) w.Show(bar);
				else w.Show();
			}
		}

		public void CloseAndClearAll()
		{
			foreach (ExtraWindow w in this) w.Close();
			Clear();
		}
	}

	/// <summary>The chat page in an extra window.</summary>
	public class ChatControlWindow : ExtraWindow
	{
		public ChatControlWindow()
		{
			Text = "צ'אט";
			Size = new Size(420, 480);
			Controls.Add(Solvelin.AIEBrowser.aiefarm.CreateBrowser(Aoc.CoreClient.CoreClient.Instance.GetChatUrl()));
		}
	}

	/// <summary>The controls of the layout; loading one registers it with AceControlsManager.LoadedControls.</summary>
	public class MziControlCollection : MziCollection<IMziControl>
	{
		public override void LoadFromElement(XmlElement el)
		{
			if (el == null) return;
			foreach (XmlElement child in el.ChildNodes.OfType<XmlElement>())
			{
				var c = MziSerializer.Create(child) as IMziControl;
				if (c == null) continue;
				MziSerializer.Register(c);
				Add(c);
				var global = AceControlsManager.Instance.LoadedControls;
				if (global != this) global.Add(c);
			}
		}

		/// <summary>Adds the id of every control the page's panels show.</summary>
		public static void SetRequiredControlsFromPage(XmlElement pageElement, HashSet<string> ids)
		{
			foreach (XmlAttribute a in pageElement.SelectNodes(".//@MziControl"))
			{
				if (!String.IsNullOrEmpty(a.Value)) ids.Add(a.Value);
			}
		}

		/// <summary>Releases the controls that no page of the application's notebooks shows.</summary>
		public void CleanOrphans()
		{
			var used = new HashSet<string>();
			var doc = new XmlDocument();
			if (MziGui.Application != null)
			{
				foreach (MziNotebook n in MziGui.Application.WindowCollection)
					foreach (MziPageView v in n.PageViewCollection)
						if (v.MziPage != null) SetRequiredControlsFromPage(v.MziPage.GetXmlElement(doc), used);
			}
			foreach (IMziControl c in this)
			{
				if (used.Contains(c.Id)) continue;
				Remove(c);
				var control = c as System.Windows.Forms.Control;
				if (control != null) control.Dispose();
			}
		}
	}
}
