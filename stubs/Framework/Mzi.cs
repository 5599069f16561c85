// Stand-in for the maker's "Mzi" UI framework: application statics, the options base, the layout
// serializer, draw styles, skins and the right-to-left message box.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
using Aoc;
using Aoc.Core;

namespace Solvelin.Ace.UI
{
	/// <summary>The application as the framework sees it (AceApplication implements it).</summary>
	public interface IApplication
	{
		XMziBar AceBar { get; }
		string Caption { get; }
		string Name { get; }
		Version Version { get; }
		bool SilentExit { get; set; }
		bool Dirty { get; set; }
		bool IsLoading { get; }
		MziApplicationOptions Options { get; }
		ExtraWindowCollection ExtraWindowCollection { get; }
		MziZoneCollection ZoneCollection { get; }
		MziNotebookCollection WindowCollection { get; }
		MziPageCollection PageCollection { get; }
		event SkinEventHandler CurrentSkinChanged;
		DrawStyle GetDrawStyle(object component);
		DrawStyle GetDrawStyle(string elementsPath);
		void OnAceApplicationEvent(AceApplicationEventType eventType, object data, object data1);
		bool MenuClick(string component, string cmd, string parm);
		void MenuCommand(object sender, string cmd, string parm);
		object GetProperty(string prop);
		AocAttribsList GetMenu(string parm);
		AocAttribsList GetSkinsMenuInfo();
		AocAttribsList GetSkinImagesMenuInfo();
		void SwitchSkin(int idx);
		void SwitchSkinImages(int idx);
		bool ProcessMziKey(object sender, ref Message msg, Keys keyData);
		void ShowPropertiesForObject(object aceObject);
	}

	/// <summary>Framework root: the running application and its options.</summary>
	public class AceBase
	{
		public static IApplication Application { get; set; }

		public static MziApplicationOptions ApplicationOptions { get { return Application == null ? null : Application.Options; } }

		static readonly Dictionary<string, MziObjectTemplate> s_ItemTypeTemplates = new Dictionary<string, MziObjectTemplate>(StringComparer.OrdinalIgnoreCase);
		public static IDictionary<string, MziObjectTemplate> ItemTypeTemplates { get { return s_ItemTypeTemplates; } }

		/// <summary>Reads the templates in the program folder's "ItemTypes" (one per item type, named by the file).</summary>
		public static void LoadItemTypeTemplates()
		{
			s_ItemTypeTemplates.Clear();
			string dir = Path.Combine(AceFile.Instance.RunDir, "ItemTypes");
			if (!Directory.Exists(dir)) return;
			foreach (string f in Directory.GetFiles(dir, "*.ace"))
			{
				s_ItemTypeTemplates[Path.GetFileNameWithoutExtension(f)] = MziObjectTemplate.Load(f);
			}
		}

		/// <summary>The yearly inflation (percent) that index-linked values are calculated with; kept in the registry.</summary>
		public static decimal Inflation
		{
			get
			{
				decimal d;
				return Decimal.TryParse(Solvelin.Ace.Util.AceRegistry.ReadFromRegistry("Calc", "Inflation"), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0;
			}
			set { Solvelin.Ace.Util.AceRegistry.SaveToRegistry("Calc", "Inflation", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		}

		public static void OpenInflationSetDialog()
		{
			using (var f = new Form { Text = "הגדרת אינפלציה", RightToLeft = RightToLeft.Yes, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(260, 90), MinimizeBox = false, MaximizeBox = false })
			{
				var value = new NumericUpDown { DecimalPlaces = 2, Minimum = -100, Maximum = 1000, Value = Inflation, Location = new Point(20, 15), Width = 100, Name = "Inflation" };
				var ok = new Button { Text = "אישור", DialogResult = DialogResult.OK, Location = new Point(20, 52) };
				var cancel = new Button { Text = "ביטול", DialogResult = DialogResult.Cancel, Location = new Point(110, 52) };
				f.Controls.AddRange(new Control[] { new Label { Text = "אינפלציה שנתית (%)", Location = new Point(130, 18), AutoSize = true }, value, ok, cancel });
				f.AcceptButton = ok;
				f.CancelButton = cancel;
				if (f.ShowDialog() == DialogResult.OK) Inflation = value.Value;
			}
		}

		/// <summary>The values of the item named by <paramref name="param"/>; <paramref name="alt"/> keeps the window modal.</summary>
		public static void ExpandItem(Control origin, string param, bool alt)
		{
			DetailsWindow.Instance.Show(origin, param, DetailsWindowType.Details, alt);
		}
	}

	/// <summary>Framework settings and services used all over the UI.</summary>
	public class MziGui
	{
		public static IApplication Application { get { return AceBase.Application; } }
		public static bool PageLeftEdgeToolbars { get; set; }
		public static bool NewPageWithFloatingWindow { get; set; }
		public static bool AllowFramewinCrossings { get; set; }
		public static string SplitterPanelInfoText { get; set; }

		/// <summary>Frame windows are shown at their saved size again before saving.</summary>
		public static void RestoreMaximizedMziControl()
		{
			foreach (var f in System.Windows.Forms.Application.OpenForms.OfType<MziFrameWin>().ToList())
			{
				if (f.WindowState == FormWindowState.Maximized) f.WindowState = FormWindowState.Normal;
			}
		}

		/// <summary>Closes the pop-up windows opened from controls (the details windows).</summary>
		public static void CloseAllJumpouts()
		{
			foreach (var f in System.Windows.Forms.Application.OpenForms.OfType<DetailsWindow.DetailsForm>().ToList()) f.Close();
		}

		public static void OnAceApplicationEvent(AceApplicationEventType type, object data, object data1)
		{
			if (Application != null) Application.OnAceApplicationEvent(type, data, data1);
		}
	}

	public enum AceApplicationEventType
	{
		BeforeLoadCurve, SaveLayoutBegin, SaveLayoutEnd, AppLoaded, ControlsLoaded, BeforeLoadLayout, AfterLoadLayout, ApplicationExit, AfterOptionsSet
	}

	public class AceApplicationEventArgs : EventArgs
	{
		public AceApplicationEventArgs(AceApplicationEventType type, object data, object data1)
		{
			EventType = type;
			Data = data;
			Data1 = data1;
		}

		public AceApplicationEventType EventType { get; private set; }
		public object Data { get; private set; }
		public object Data1 { get; private set; }
	}

	public delegate void AceApplicationEventHandler(object sender, AceApplicationEventArgs e);

	public enum MaximizeType { None, Page, Window }

	/// <summary>Base of objects without an Id that the layout serializer writes and reads.</summary>
	public abstract class MziObjectNoId
	{
		public virtual XmlElement GetXmlElement(XmlDocument doc) { return MziSerializer.Save(this, doc); }
		public virtual void LoadFromElement(XmlElement el) { MziSerializer.Load(this, el); }
		public virtual string Caption { get { return GetType().Name; } }
		public virtual bool IsLoading { get { return false; } }
	}

	/// <summary>A layout object that other objects refer to by Id.</summary>
	public interface IMziIdentified
	{
		string Id { get; }
	}

	/// <summary>An object that writes and reads its own layout element.</summary>
	public interface IMziSerializable
	{
		XmlElement GetXmlElement(XmlDocument doc);
		void LoadFromElement(XmlElement el);
	}

	/// <summary>
	/// The layout serializer: [Saveable] scalars as attributes, references to objects with an Id as
	/// an attribute holding the Id, owned objects and collections as &lt;Property&gt;&lt;Full.Type.Name …&gt;.
	/// Objects with an Id are registered when loaded, so later references resolve.
	/// </summary>
	public static class MziSerializer
	{
		static readonly Dictionary<string, object> s_Registry = new Dictionary<string, object>();
		static readonly Random s_Random = new Random();

		public static void Register(IMziIdentified o)
		{
			if (o != null && !String.IsNullOrEmpty(o.Id)) lock (s_Registry) s_Registry[o.Id] = o;
		}

		public static object Find(string id)
		{
			object o;
			lock (s_Registry) return id != null && s_Registry.TryGetValue(id, out o) ? o : null;
		}

		/// <summary>A fresh "prefix_N" id that nothing registered uses.</summary>
		public static string NewId(string prefix)
		{
			lock (s_Registry)
			{
				string id;
				do id = prefix + "_" + s_Random.Next(100000); while (s_Registry.ContainsKey(id));
				s_Registry[id] = null;
				return id;
			}
		}

		public static bool IsScalar(Type t)
		{
			t = Nullable.GetUnderlyingType(t) ?? t;
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(TimeSpan)
				|| t == typeof(Color) || t == typeof(Point) || t == typeof(Size) || t == typeof(Rectangle) || t == typeof(Version);
		}

		public static string ToText(object v)
		{
			if (v is Version || v is TimeSpan) return v.ToString();
			if (v is DateTime) return ((DateTime)v).ToString("o");
			if (v is Color) return ColorTranslator.ToHtml((Color)v);
			return TypeDescriptor.GetConverter(v.GetType()).ConvertToInvariantString(v);
		}

		public static object FromText(Type t, string s)
		{
			t = Nullable.GetUnderlyingType(t) ?? t;
			if (t == typeof(Version)) return new Version(s);
			if (t == typeof(TimeSpan)) return TimeSpan.Parse(s);
			if (t == typeof(DateTime)) return DateTime.Parse(s, null, System.Globalization.DateTimeStyles.RoundtripKind);
			if (t == typeof(Color)) return ColorTranslator.FromHtml(s);
			return TypeDescriptor.GetConverter(t).ConvertFromInvariantString(s);
		}

		public static IEnumerable<PropertyInfo> SaveableProperties(Type t)
		{
			return t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(SaveableAttribute), true));
		}

		public static Type FindType(string fullName)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(fullName, false);
				if (t != null) return t;
			}
			return null;
		}

		public static XmlElement Save(object o, XmlDocument doc)
		{
			XmlElement el = doc.CreateElement(o.GetType().FullName);
			var collection = o as IEnumerable;
			if (collection != null && !(o is string) && !(o is Control))
			{
				foreach (object item in collection) el.AppendChild(SaveObject(item, doc));
			}
			foreach (PropertyInfo p in SaveableProperties(o.GetType()))
			{
				object v = p.GetValue(o, null);
				if (v == null) continue;
				var referenced = v as IMziIdentified;
				if (IsScalar(p.PropertyType) || IsScalar(v.GetType()))
				{
					el.SetAttribute(p.Name, ToText(v));
				}
				else if (referenced != null)
				{
					el.SetAttribute(p.Name, referenced.Id);
				}
				else
				{
					XmlElement holder = doc.CreateElement(p.Name);
					holder.AppendChild(SaveObject(v, doc));
					el.AppendChild(holder);
				}
			}
			return el;
		}

		static XmlElement SaveObject(object v, XmlDocument doc)
		{
			var own = v as IMziSerializable;
			return own != null ? own.GetXmlElement(doc) : Save(v, doc);
		}

		public static void Load(object o, XmlElement el)
		{
			if (el == null) return;
			var collection = o as IMziCollection;
			if (collection != null)
			{
				foreach (XmlElement child in el.ChildNodes.OfType<XmlElement>())
				{
					object item = Create(child);
					if (item != null) collection.AddLoaded(item);
				}
			}
			foreach (PropertyInfo p in SaveableProperties(o.GetType()))
			{
				if (el.HasAttribute(p.Name))
				{
					string text = el.GetAttribute(p.Name);
					if (!p.CanWrite || p.GetSetMethod() == null) continue;
					if (IsScalar(p.PropertyType)) p.SetValue(o, FromText(p.PropertyType, text), null);
					else p.SetValue(o, Find(text), null);
					continue;
				}
				var holder = el[p.Name];
				var inner = holder == null ? null : holder.ChildNodes.OfType<XmlElement>().FirstOrDefault();
				if (inner == null) continue;
				object existing = p.GetValue(o, null);
				if (existing != null && existing.GetType().FullName == inner.Name && !(p.CanWrite && p.GetSetMethod() != null && !(existing is IMziCollection)))
				{
					LoadInto(existing, inner);
				}
				else if (p.CanWrite && p.GetSetMethod() != null)
				{
					p.SetValue(o, Create(inner), null);
				}
				else if (existing != null)
				{
					LoadInto(existing, inner);
				}
			}
			Register(o as IMziIdentified);
		}

		static void LoadInto(object o, XmlElement el)
		{
			var own = o as IMziSerializable;
			if (own != null) own.LoadFromElement(el);
			else Load(o, el);
		}

		/// <summary>A new object of the element's type, loaded from it; null for an unknown type.</summary>
		public static object Create(XmlElement el)
		{
			Type t = FindType(el.Name);
			if (t == null)
			{
				Logger.WriteWarning("Layout: unknown type {0}", el.Name);
				return null;
			}
			object o = Activator.CreateInstance(t);
			LoadInto(o, el);
			return o;
		}
	}

	/// <summary>A collection the serializer fills from the element's children.</summary>
	public interface IMziCollection
	{
		void AddLoaded(object item);
	}

	public class MziCollection<T> : IEnumerable<T>, IMziCollection, IMziSerializable where T : class
	{
		protected readonly List<T> m_Items = new List<T>();

		public int Count { get { return m_Items.Count; } }
		public T this[int index] { get { return m_Items[index]; } }
		public int IndexOf(T item) { return m_Items.IndexOf(item); }

		public void Add(T item) { Insert(m_Items.Count, item); }

		public virtual void Insert(int index, T item)
		{
			m_Items.Insert(index < 0 || index > m_Items.Count ? m_Items.Count : index, item);
		}

		public virtual void Remove(T item) { m_Items.Remove(item); }

		public virtual void Clear()
		{
			foreach (T item in m_Items.ToList()) Remove(item);
		}

		void IMziCollection.AddLoaded(object item)
		{
			T t = item as T;
			if (t != null) Add(t);
		}

		public virtual XmlElement GetXmlElement(XmlDocument doc) { return MziSerializer.Save(this, doc); }
		public virtual void LoadFromElement(XmlElement el) { MziSerializer.Load(this, el); }

		public IEnumerator<T> GetEnumerator() { return m_Items.ToList().GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>Colours and font of a UI element.</summary>
	public class DrawStyle
	{
		public DrawStyle(Color backColor, Color foreColor, Font font)
		{
			BackColor = backColor;
			ForeColor = foreColor;
			Font = font;
		}

		public Color BackColor { get; set; }
		public Color ForeColor { get; set; }
		public Font Font { get; set; }

		public static void ApplyDrawStyle(Control c, DrawStyle ds)
		{
			if (c == null || ds == null) return;
			c.BackColor = ds.BackColor;
			c.ForeColor = ds.ForeColor;
			if (ds.Font != null) c.Font = ds.Font;
		}
	}

	public class SkinEventArgs : EventArgs
	{
		public SkinEventArgs(string skinName) { SkinName = skinName; }
		public string SkinName { get; private set; }
	}

	public delegate void SkinEventHandler(object sender, SkinEventArgs e);

	/// <summary>
	/// A skin file (program folder "Skins", the user's copy in the user folder first):
	/// &lt;Skin Name=…&gt;&lt;Style Area="Mzi|Menu" Path="…" Back="#rrggbb" Fore="#rrggbb" Font="Arial" Size="9"/&gt;….
	/// </summary>
	public class AceSkin
	{
		readonly List<XmlElement> m_Styles;

		public AceSkin(string path)
		{
			SkinPath = path;
			var doc = new XmlDocument();
			doc.Load(path);
			Name = doc.DocumentElement.GetAttribute("Name");
			if (String.IsNullOrEmpty(Name)) Name = Path.GetFileNameWithoutExtension(path);
			m_Styles = doc.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Style").ToList();
		}

		public string Name { get; private set; }
		public string SkinPath { get; private set; }

		public DrawStyle GetDrawStyle(object component)
		{
			return GetDrawStyle("Mzi", null, component == null ? "" : component.GetType().Name, null, null);
		}

		/// <summary>The style of the area for that element path, else the area's default style.</summary>
		public DrawStyle GetDrawStyle(string area, object owner, string elementsPath, object field, object item)
		{
			XmlElement s = m_Styles.FirstOrDefault(e => e.GetAttribute("Area") == area && e.GetAttribute("Path") == (elementsPath ?? ""))
				?? m_Styles.FirstOrDefault(e => e.GetAttribute("Area") == area && e.GetAttribute("Path") == "")
				?? m_Styles.FirstOrDefault();
			if (s == null) return new DrawStyle(SystemColors.Control, SystemColors.ControlText, SystemFonts.DefaultFont);
			float size;
			if (!Single.TryParse(s.GetAttribute("Size"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size)) size = 9;
			string font = s.GetAttribute("Font");
			return new DrawStyle(ColorTranslator.FromHtml(s.GetAttribute("Back")), ColorTranslator.FromHtml(s.GetAttribute("Fore")),
				new Font(String.IsNullOrEmpty(font) ? "Arial" : font, size + AceSkinManager.Instance.FontDelta));
		}

		/// <summary>The skin as CSS for the HTML controls: the user's Skins\css\&lt;name&gt;.css (kept unless <paramref name="force"/>).</summary>
		public string CreateCssSkin(bool force)
		{
			string file = Path.Combine(AceFile.Instance.UserAppData, "Skins", "css", Name + ".css");
			if (File.Exists(file) && !force) return file;
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			var css = new System.Text.StringBuilder();
			foreach (XmlElement st in m_Styles)
			{
				string selector = st.GetAttribute("Area").ToLowerInvariant() + (st.GetAttribute("Path") == "" ? "" : "-" + st.GetAttribute("Path").ToLowerInvariant());
				css.AppendFormat(".{0} {{ background-color: {1}; color: {2}; font-family: {3}; font-size: {4}pt; }}\n",
					selector, st.GetAttribute("Back"), st.GetAttribute("Fore"), st.GetAttribute("Font"), st.GetAttribute("Size"));
			}
			File.WriteAllText(file, css.ToString());
			return file;
		}
	}

	/// <summary>The skins: the options' CurrentSkin names the one in use.</summary>
	public class AceSkinManager
	{
		static readonly AceSkinManager s_Instance = new AceSkinManager();
		public static AceSkinManager Instance { get { s_Instance.Attach(); return s_Instance; } }

		MziApplicationOptions m_Attached;
		AceSkin m_Current;
		bool m_Announced;

		public event SkinEventHandler CurrentSkinChanged;
		public int FontDelta { get; private set; }

		public static string SkinsFolder { get { return Path.Combine(AceFile.Instance.RunDir, "Skins"); } }

		void Attach()
		{
			var options = AceBase.ApplicationOptions;
			if (options == null || options == m_Attached) return;
			m_Attached = options;
			m_Current = null;
			options.PropertyChangedWithInfo += (s, e) =>
			{
				if (e.Name != "CurrentSkin" && e.Name != "SkinImagesName") return;
				m_Current = null;
				RaiseSkinChanged();
			};
		}

		/// <summary>Tells the subscribers which skin is in use now.</summary>
		void RaiseSkinChanged()
		{
			var h = CurrentSkinChanged;
			AceSkin skin = CurrentSkin;
			if (h != null && skin != null) h(this, new SkinEventArgs(skin.Name));
		}

		public List<string> GetAllSkinsNames()
		{
			if (!Directory.Exists(SkinsFolder)) return new List<string>();
			return Directory.GetFiles(SkinsFolder, "*.skin").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
		}

		/// <summary>The folders of the program's "Images" each hold one set of skin images.</summary>
		public List<string> GetSkinImagesList()
		{
			string dir = Path.Combine(AceFile.Instance.RunDir, "Images");
			if (!Directory.Exists(dir)) return new List<string>();
			return Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(n => n).ToList();
		}

		public AceSkin CurrentSkin
		{
			get
			{
				if (m_Current != null) return m_Current;
				var names = GetAllSkinsNames();
				if (names.Count == 0) return null;
				string name = m_Attached == null ? null : m_Attached.CurrentSkin;
				if (!names.Contains(name, StringComparer.OrdinalIgnoreCase)) name = names[0];
				string userCopy = AceFile.FindIgnoreCase(Path.Combine(AceFile.Instance.UserAppData, "Skins", name + ".skin"));
				m_Current = new AceSkin(userCopy ?? Path.Combine(SkinsFolder, names.First(n => String.Equals(n, name, StringComparison.OrdinalIgnoreCase)) + ".skin"));
				if (!m_Announced)
				{
					// The first skin of the run counts as a change from none, so its styles reach the menus.
					m_Announced = true;
					RaiseSkinChanged();
				}
				return m_Current;
			}
		}

		/// <summary>Edits the skin's default colours (the style every element without its own takes).</summary>
		public void ShowColorRefDialog(object target) { EditStyle(""); }

		/// <summary>Edits the style of the object's kind (its type name; the default style for none or a menu item).</summary>
		public void ShowStyleDialog(object target, Aoc.Core.FieldInfo field)
		{
			EditStyle(target == null || target is ToolStripItem ? "" : target.GetType().Name);
		}

		void EditStyle(string path)
		{
			AceSkin skin = CurrentSkin;
			if (skin == null) return;
			DrawStyle ds = skin.GetDrawStyle("Mzi", null, path, null, null);
			using (var dlg = new StyleDialog(path == "" ? "צבעי בסיס" : "סגנון " + path, ds))
			{
				if (dlg.ShowDialog() != DialogResult.OK) return;
				SaveStyle(skin, "Mzi", path, dlg.Style);
			}
		}

		/// <summary>The style goes into the user's copy of the skin (made from the shipped one), which is used from now on.</summary>
		public void SaveStyle(AceSkin skin, string area, string path, DrawStyle style)
		{
			string userCopy = Path.Combine(AceFile.Instance.UserAppData, "Skins", Path.GetFileName(skin.SkinPath));
			Directory.CreateDirectory(Path.GetDirectoryName(userCopy));
			if (!File.Exists(userCopy)) File.Copy(skin.SkinPath, userCopy);
			var doc = new XmlDocument();
			doc.Load(userCopy);
			XmlElement el = doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == "Style" && e.GetAttribute("Area") == area && e.GetAttribute("Path") == path);
			if (el == null) el = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("Style"));
			el.SetAttribute("Area", area);
			el.SetAttribute("Path", path);
			el.SetAttribute("Back", ColorTranslator.ToHtml(style.BackColor));
			el.SetAttribute("Fore", ColorTranslator.ToHtml(style.ForeColor));
			el.SetAttribute("Font", style.Font.FontFamily.Name);
			el.SetAttribute("Size", (style.Font.Size - FontDelta).ToString(System.Globalization.CultureInfo.InvariantCulture));
			doc.Save(userCopy);
			m_Current = null;
			RaiseSkinChanged();
		}

		/// <summary>Colours and font of one style.</summary>
		class StyleDialog : Form
		{
			public StyleDialog(string title, DrawStyle style)
			{
				Style = new DrawStyle(style.BackColor, style.ForeColor, style.Font);
				Text = title;
				RightToLeft = RightToLeft.Yes;
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = FormStartPosition.CenterScreen;
				MinimizeBox = MaximizeBox = false;
				ClientSize = new Size(300, 150);
				var sample = new Label { Text = "דוגמה Sample 123", TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(12, 12, 276, 40) };
				Action show = () => { sample.BackColor = Style.BackColor; sample.ForeColor = Style.ForeColor; sample.Font = Style.Font; };
				show();
				var back = new Button { Text = "רקע...", Bounds = new Rectangle(12, 62, 88, 26) };
				var fore = new Button { Text = "טקסט...", Bounds = new Rectangle(106, 62, 88, 26) };
				var font = new Button { Text = "גופן...", Bounds = new Rectangle(200, 62, 88, 26) };
				back.Click += (s, e) => { using (var d = new ColorDialog { Color = Style.BackColor }) if (d.ShowDialog() == DialogResult.OK) { Style.BackColor = d.Color; show(); } };
				fore.Click += (s, e) => { using (var d = new ColorDialog { Color = Style.ForeColor }) if (d.ShowDialog() == DialogResult.OK) { Style.ForeColor = d.Color; show(); } };
				font.Click += (s, e) => { using (var d = new FontDialog { Font = Style.Font }) if (d.ShowDialog() == DialogResult.OK) { Style.Font = d.Font; show(); } };
				var ok = new Button { Text = "אישור", DialogResult = DialogResult.OK, Bounds = new Rectangle(106, 110, 88, 26) };
				var cancel = new Button { Text = "ביטול", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(200, 110, 88, 26) };
				Controls.AddRange(new Control[] { sample, back, fore, font, ok, cancel });
				AcceptButton = ok;
				CancelButton = cancel;
			}

			public DrawStyle Style { get; private set; }
		}

		/// <summary>The text of the styles and the open windows grows (or shrinks) by <paramref name="delta"/> points.</summary>
		public void ChangeFontSize(int delta)
		{
			if (FontDelta + delta < -6) return;
			FontDelta += delta;
			foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
			{
				f.Font = new Font(f.Font.FontFamily, f.Font.Size + delta, f.Font.Style);
			}
			RaiseSkinChanged();
		}
	}

	public enum AceMessageBoxButtons { Ok, OkCancel, YesNo, YesNoCancel }
	public enum AceMessageBoxResult { None, Ok, Cancel, Yes, No }

	/// <summary>The right-to-left message box.</summary>
	public static class AceMessageBox
	{
		/// <summary>The message box window; its buttons carry their AceMessageBoxResult in Tag.</summary>
		public class AceMessageBoxForm : Form
		{
			public AceMessageBoxForm(AceMessageBoxButtons buttons, AceMessageBoxResult defaultResult, string caption, string text)
			{
				Text = caption;
				RightToLeft = RightToLeft.Yes;
				RightToLeftLayout = false;
				FormBorderStyle = FormBorderStyle.FixedDialog;
				StartPosition = FormStartPosition.CenterScreen;
				MinimizeBox = MaximizeBox = false;
				ShowInTaskbar = false;
				var label = new Label { Text = text, AutoSize = true, MaximumSize = new Size(460, 0), Location = new Point(12, 12) };
				Controls.Add(label);
				Size textSize = label.GetPreferredSize(new Size(460, 0));
				var results = buttons == AceMessageBoxButtons.Ok ? new[] { AceMessageBoxResult.Ok }
					: buttons == AceMessageBoxButtons.OkCancel ? new[] { AceMessageBoxResult.Ok, AceMessageBoxResult.Cancel }
					: buttons == AceMessageBoxButtons.YesNo ? new[] { AceMessageBoxResult.Yes, AceMessageBoxResult.No }
					: new[] { AceMessageBoxResult.Yes, AceMessageBoxResult.No, AceMessageBoxResult.Cancel };
				int width = Math.Max(textSize.Width + 24, results.Length * 90 + 24);
				ClientSize = new Size(width, textSize.Height + 66);
				label.Location = new Point(width - 12 - textSize.Width, 12);
				for (int i = 0; i < results.Length; i++)
				{
					var r = results[i];
					var b = new Button { Text = ButtonText(r), Tag = r, Size = new Size(80, 26), Location = new Point(width - 12 - (i + 1) * 90 + 10, textSize.Height + 28) };
					b.Click += (s, e) => { Result = (AceMessageBoxResult)((Button)s).Tag; Close(); };
					Controls.Add(b);
					if (r == defaultResult) AcceptButton = b;
					if (r == AceMessageBoxResult.Cancel || results.Length == 1) CancelButton = b;
				}
				Result = results.Contains(AceMessageBoxResult.Cancel) ? AceMessageBoxResult.Cancel : results.Last();
			}

			public AceMessageBoxResult Result { get; private set; }

			static string ButtonText(AceMessageBoxResult r)
			{
				switch (r)
				{
					case AceMessageBoxResult.Yes: return "כן";
					case AceMessageBoxResult.No: return "לא";
					case AceMessageBoxResult.Cancel: return "ביטול";
					default: return "אישור";
				}
			}
		}

		public static AceMessageBoxResult Show(string caption, string text, params object[] args)
		{
			if (args != null && args.Length > 0) text = String.Format(text, args);
			return Show(null, AceMessageBoxButtons.Ok, AceMessageBoxResult.Ok, caption, text);
		}

		public static AceMessageBoxResult Show(IWin32Window owner, string caption, string text)
		{
			return Show(owner, AceMessageBoxButtons.Ok, AceMessageBoxResult.Ok, caption, text);
		}

		public static AceMessageBoxResult Show(AceMessageBoxButtons buttons, AceMessageBoxResult defaultResult, string caption, string text)
		{
			return Show(null, buttons, defaultResult, caption, text);
		}

		public static AceMessageBoxResult Show(IWin32Window owner, AceMessageBoxButtons buttons, AceMessageBoxResult defaultResult, string caption, string text)
		{
			// Mono's X11 driver shares its mouse-hover timer among all threads' message loops: a box asked
			// for from another thread shows on the bar's thread.
			var bar = MziGui.Application == null ? null : MziGui.Application.AceBar;
			if (bar != null && !bar.IsDisposed && bar.InvokeRequired)
				return (AceMessageBoxResult)bar.Invoke((Func<AceMessageBoxResult>)(() => Show(owner, buttons, defaultResult, caption, text)));
			Logger.WriteInfo("Message: {0}: {1}", caption, text);
			using (var f = new AceMessageBoxForm(buttons, defaultResult, caption, text))
			{
				var ownerForm = owner as Control;
				if (ownerForm != null && (ownerForm.IsDisposed || !ownerForm.Visible)) owner = null;
				f.ShowDialog(owner);
				return f.Result;
			}
		}
	}

	/// <summary>
	/// Base of the application's options: raises PropertyChanged and PropertyChangedWithInfo when a
	/// value changes and keeps every public read/write property (and its option parts) in an XML file.
	/// </summary>
	public class MziOptionsPart
	{
		public event EventHandler PropertyChanged;
		public event PropertChangedEventHandler PropertyChangedWithInfo;

		protected void SetValue<T>(ref T field, T value, [CallerMemberName] string name = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return;
			field = value;
			OnPropertyChanged(name, value);
		}

		protected virtual void OnPropertyChanged(string name, object value)
		{
			var h = PropertyChanged;
			if (h != null) h(this, EventArgs.Empty);
			var hi = PropertyChangedWithInfo;
			if (hi != null) hi(this, new PropertyEventArgs(name, value));
		}

		/// <summary>Makes a change in a part count as a change of this object.</summary>
		protected T Part<T>(T part) where T : MziOptionsPart
		{
			part.PropertyChangedWithInfo += (s, e) => OnPropertyChanged(e.Name, e.Value);
			return part;
		}

		IEnumerable<PropertyInfo> Stored()
		{
			return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0);
		}

		internal void Write(XmlElement el)
		{
			foreach (PropertyInfo p in Stored())
			{
				object v = p.GetValue(this, null);
				if (v == null) continue;
				if (MziSerializer.IsScalar(p.PropertyType) && p.CanWrite && p.GetSetMethod() != null)
				{
					el.SetAttribute(p.Name, MziSerializer.ToText(v));
				}
				else if (v is MziOptionsPart)
				{
					XmlElement child = el.OwnerDocument.CreateElement(p.Name);
					((MziOptionsPart)v).Write(child);
					el.AppendChild(child);
				}
				else if (v is List<string>)
				{
					XmlElement child = el.OwnerDocument.CreateElement(p.Name);
					foreach (string s in (List<string>)v) child.AppendChild(el.OwnerDocument.CreateElement("Item")).InnerText = s;
					el.AppendChild(child);
				}
			}
		}

		internal void Read(XmlElement el)
		{
			foreach (PropertyInfo p in Stored())
			{
				try
				{
					if (el.HasAttribute(p.Name) && MziSerializer.IsScalar(p.PropertyType) && p.CanWrite && p.GetSetMethod() != null)
					{
						p.SetValue(this, MziSerializer.FromText(p.PropertyType, el.GetAttribute(p.Name)), null);
						continue;
					}
					XmlElement child = el[p.Name];
					object v = p.GetValue(this, null);
					if (child == null || v == null) continue;
					if (v is MziOptionsPart) ((MziOptionsPart)v).Read(child);
					else if (v is List<string>) ((List<string>)v).AddRange(child.ChildNodes.OfType<XmlElement>().Select(e => e.InnerText));
				}
				catch (Exception e)
				{
					Logger.WriteException(e, "Bad option " + p.Name);
				}
			}
		}
	}

	public class MziApplicationOptions : MziOptionsPart
	{
		string m_CurrentSkin = "", m_SkinImagesName = "", m_RemoteCoreDescription = "";
		readonly List<string> m_AnnoyingMessages = new List<string>();

		/// <summary>The file the options are kept in.</summary>
		public string FileName { get; set; }

		/// <summary>The questions the user asked not to see again.</summary>
		public List<string> AnnoyingMessages { get { return m_AnnoyingMessages; } }

		public string CurrentSkin { get { return m_CurrentSkin; } set { SetValue(ref m_CurrentSkin, value); } }
		public string SkinImagesName { get { return m_SkinImagesName; } set { SetValue(ref m_SkinImagesName, value); } }
		public string RemoteCoreDescription { get { return m_RemoteCoreDescription; } set { SetValue(ref m_RemoteCoreDescription, value ?? ""); } }

		public bool SaveOptions()
		{
			try
			{
				var doc = new XmlDocument();
				XmlElement root = doc.CreateElement("Options");
				doc.AppendChild(root);
				Write(root);
				Directory.CreateDirectory(Path.GetDirectoryName(FileName));
				using (var w = XmlWriter.Create(FileName, new XmlWriterSettings { Indent = true, CheckCharacters = false }))
				{
					doc.Save(w);
				}
				return true;
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "Failed to save options " + FileName);
				return false;
			}
		}

		/// <summary>The options kept in the file, or the defaults when there is none.</summary>
		public static T Load<T>(string fileName) where T : MziApplicationOptions, new()
		{
			var options = new T { FileName = fileName };
			if (!File.Exists(fileName)) return options;
			try
			{
				var doc = new XmlDocument();
				using (var r = XmlReader.Create(fileName, new XmlReaderSettings { CheckCharacters = false }))
				{
					doc.Load(r);
				}
				options.Read(doc.DocumentElement);
			}
			catch (Exception e)
			{
				Logger.WriteException(e, "Failed to read options " + fileName);
			}
			return options;
		}
	}
}
