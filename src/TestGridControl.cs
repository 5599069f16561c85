using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Aoc.CoreClient;
using Aoc;
using Aoc.Core;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Each instance subscribes to a randomly chosen cluster with every available field, and paints
    /// all cells itself.
    /// </summary>
    [TypeConverter(typeof(MziControlTypeConverter))]
    // NOTE: In order to make MziControl.ResolveMziControls be able to discover your controls you need to:
    // 1. Add MziControlAttribute attribute to every mzi control you define in your assembly.
    // 2. For reuasbility, you can use MziMzxAttribute to point to existing mzx file.
    // 3. If you want your controls to be location-aware, please derive from LocationAwareMziControl (or implement ILocationAwareControl).
    // 4. If you want your controls to be deploy-time configured, please derive from DeployableMziControl (or implement IDeployableControl).
    // 5. If you want your controls to contain additional properties, please define them as properties with MziPropertyAttribute.
    [MziControl("TestGridControl", "Simple Grid control for testing", "", MziControlUsage.All, "כלים")]
    public class TestGridControl : AceRTControlBase
    {
        DataGridView m_Grid;
        int m_RowsHeight = 20;
        System.Windows.Forms.Timer m_Timer;

        string[] m_AvailableFields = new string[] {
            "updatetime", "name", "base", "last", 
            "bid", "ask", "volume", "value", "high", "low", "tradescount", 
            "open", "official_symbol", "change", "percentchange"
            }; 
        string[] m_AvailableClusters = new string[] {
            "ta25", "ta100", "ta75", "bonds", "ta25-629014", "ta25+ta75-629014", "maofopt",
            "derivatives-maofder",  "FOREX_VS_USD",  "NY_ISRAELI_STOCKS",  "EUROPE_ISRAELI_STOCKS"
            }; 

        List<string> m_Columns = new List<string>();
        // here will be stored cells we need to highlight/clear
        Dictionary<int, Dictionary<int, DateTime>> m_CellsToClearHighlight = new Dictionary<int, Dictionary<int, DateTime>>();

        /// <summary>
        /// default constructor
        /// </summary>
        public TestGridControl()
        {
            this.SetStyle(ControlStyles.ContainerControl | ControlStyles.UserPaint |
                                  ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            InitializeComponent();

            // if control is running in the ui designer (vs) do not init
            if (InDesignMode) return;

            m_Grid.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            m_Grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            m_Grid.AllowUserToResizeRows = true;

            // create a grid row that will be used to set a starting point of the sizes
            var pRow = m_Grid.RowTemplate;
            pRow.Height = m_RowsHeight;
            pRow.MinimumHeight = 10;
            // Columns must exist before OnClusterChanged and before the timer first enables the
            // cluster.
            CreateTestCluster();

            m_Timer = new System.Windows.Forms.Timer();
            m_Timer.Interval = 100;
            m_Timer.Enabled = true;
            m_Timer.Tick += new EventHandler(HandleGuiTimer);

            m_Grid.CellValueNeeded += new DataGridViewCellValueEventHandler(DataGridView_CellValueNeeded);
            m_Grid.CellPainting += new DataGridViewCellPaintingEventHandler(DataGridView_CellPainting);
            OnClusterChanged();
        }

        /// <summary>
        /// created a test cluster to present the time
        /// </summary>
        void CreateTestCluster()
        {
            // Seeding from the hash code makes instances pick different clusters, although the
            // same instance always picks the same one.
            Random rnd = new Random(GetHashCode());

            // in order to have a difference between each run of VS on ctrl, create a different subscription each time
            m_Columns = new List<string>();

            foreach (var f in m_AvailableFields) m_Columns.Add(f);
            string sqlFields = string.Join(",", m_Columns);
            // Next is never negative, so the remainder is a valid index from 0 to Length - 1.
            int clusterNo = rnd.Next() % m_AvailableClusters.Length;
            var guiCluster = CoreClient.CreateCluster("select " + sqlFields + " from " + m_AvailableClusters[clusterNo], this);
            // Stays disabled until the first timer tick has set row bounds, so no updates arrive
            // before the grid is ready.
            guiCluster.Enabled = false; // start disabled, wait untils ui is ready
            this.Cluster = guiCluster;

            m_Grid.SuspendLayout();

            // create colums based on cluster info
            for (int i = 0; i < m_Columns.Count; ++i)
            {
                string f = m_Columns[i];

                DataGridViewTextBoxColumn c = new DataGridViewTextBoxColumn();
                c.SortMode = DataGridViewColumnSortMode.Programmatic;
                c.Name = f;
                c.Width = 50;
                if (i == 0)
                    c.Width = 60; // symbol
                if (i == 1)
                    c.Width = 100;
                c.MinimumWidth = 20;
                c.HeaderText = f;

                c.ReadOnly =            true;
                c.Frozen = i < 3;
                m_Grid.Columns.Add(c);
            }
            {
                // Hidden last column whose Tag carries the row's column-zero update; painting
                // reads its Item to spot branch header rows.
                DataGridViewTextBoxColumn specialColumn = new DataGridViewTextBoxColumn();
                if (specialColumn == null) throw new AceException("cannot create special column");
                specialColumn.Name = "Special";
                specialColumn.Visible = false;
                m_Grid.Columns.Add(specialColumn);

                m_Grid.ResumeLayout();
            }
            
        }

        private void InitializeComponent()
        {
            this.m_Grid = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.m_Grid)).BeginInit();
            this.SuspendLayout();
            // 
            // m_Grid
            // 
            this.m_Grid.AllowUserToAddRows = false;
            this.m_Grid.AllowUserToDeleteRows = false;
            this.m_Grid.AllowUserToOrderColumns = true;
            this.m_Grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_Grid.Location = new System.Drawing.Point(0, 0);
            this.m_Grid.MultiSelect = false;
            this.m_Grid.Name = "m_Grid";
            this.m_Grid.ReadOnly = false;
            this.m_Grid.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.m_Grid.ShowCellToolTips = false;
            this.m_Grid.ShowEditingIcon = false;
            this.m_Grid.Size = new System.Drawing.Size(478, 401);
            this.m_Grid.TabIndex = 0;
            this.m_Grid.VirtualMode = true;
            // 
            // TestGridControl
            // 
            this.Controls.Add(this.m_Grid);
            this.Name = "TestGridControl";
            this.Size = new System.Drawing.Size(424, 150);
            ((System.ComponentModel.ISupportInitialize)(this.m_Grid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// update the symbols used in screen
        /// </summary>
        /// 
        void HandleGuiTimer(object sender, EventArgs e)
        {
            if (Cluster == null) return;
            if (m_Grid == null || m_Grid.IsDisposed) return;

            // Asks only for the visible rows; cluster rows are 1-based because row zero is system,
            // hence the +1 below. For example visible rows 0 to 20 request rows 1 to 21.
            var from = m_Grid.FirstDisplayedScrollingRowIndex;
            var to = m_Grid.FirstDisplayedScrollingRowIndex + m_Grid.DisplayedRowCount(true);
            // Before any rows exist the grid reports -1, so estimate how many rows fit, e.g. (401
            // - 23) / 20 = 18.
            if (to < 0) // rows count is determined later
                to = (m_Grid.Height - m_Grid.ColumnHeadersHeight) / m_RowsHeight;

            Cluster.SetBounds(from + 1, to + 1, 0, 0);
            Cluster.Enabled = true; // enable (and update requeted rows)
            ClearCellsHighlight();
        }

        /// <summary>
        /// handle the cluster update
        /// </summary>
        /// <param name="updates"></param>
        public override void OnClusterUpdate(ClusterUpdates updates)
        {
            base.OnClusterUpdate(updates);
            if (m_Grid == null || m_Grid.IsDisposed) return;
            // A negative count only carries information and never changes the grid.
            if (updates.RowsCount < 0) return; // this message is informative only
            if (updates.Cells == null) return; // no data to update

            // this function can be called from a different thread; the grid changes on its own thread
            if (m_Grid.InvokeRequired)
            {
                Action a = () => OnClusterUpdate(updates);
                m_Grid.Invoke(a);
                return;
            }

            SetRowsCount(updates.RowsCount);

            // Zero rows means no matches; nothing is written to the grid.
            if (updates.RowsCount == 0) return; // this message was to tell us there are no matches

            foreach (ClusterCellUpdate u in updates.Cells)
            {
                if (u.RowIndex == 0)
                {
                    // Row zero is system data with no grid row, so it is skipped.
                    continue; // index zero is system
                }

                int r = u.RowIndex;

                if (r > m_Grid.RowCount) throw new AceException("too many rows");

                int c = u.ColumnIndex;
                // Cluster column zero is routed to the hidden Special column; after the -1 below
                // it lands exactly on that column.
                if (c == 0) c = m_Grid.Columns["Special"].Index + 1;
                if (c <= 0) throw new AceException("bad column index: {0}", u.ColumnIndex);

                // convert from cluster to grid indexing
                r = r - 1; // grid is 0 based
                c = c - 1;

                // set value
                var cell = m_Grid.Rows[r].Cells[c];

                var cd = new Celldata();
                cd.Value = u.Value;
                cd.Item = u.Item;
                cd.Field = u.Field;
                cd.LastUpdate = DateTime.Now;
                cell.Tag = cd;

                // no need to force repaint of symbols and headers
                if (u.ColumnIndex != 0)
                {
                    // this will invoke the CellNeederValue and CellItemPainting (potentially multiple times)
                    m_Grid.InvalidateCell(u.ColumnIndex - 1, u.RowIndex - 1);
                }
            }

            // Runs on every update and on every timer tick, so expired highlights are repainted.
            ClearCellsHighlight();
        }

        /// <summary>
        /// adjust the number of rows to requested size (as much as can) -  show and hide
        /// as needed
        /// </summary>
        /// <param name="newCount"></param>
        void SetRowsCount(int newCount)
        {
            int first = m_Grid.RowCount;
            if (newCount == first) return;
            if (newCount < first)
            {
                // the removed rows' highlights go with them
                lock (m_CellsToClearHighlight)
                    for (int r = newCount; r < first; r++) m_CellsToClearHighlight.Remove(r);
                m_Grid.RowCount = newCount;
                return;
            }

            m_Grid.Rows.Add(newCount - first);
        }

        /// <summary>
        /// draw the grid colums
        /// </summary>
        /// <param name="e"></param>
        private void HandleDrawBranchHeader(string text, System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
        {
            Brush background = new SolidBrush(Color.Navy);

            Brush foreground = new SolidBrush(Color.Yellow);
            Font font = new Font("Arial", 9, FontStyle.Regular);

            // draw background
            e.Graphics.FillRectangle(background, e.CellBounds);
            
            Color c = Color.LightGray;
            using (Pen p = new Pen(c))
            {
                // complete cell
                e.Graphics.DrawLine(p, e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Right, e.CellBounds.Y);
                e.Graphics.DrawLine(p, e.CellBounds.X, e.CellBounds.Bottom, e.CellBounds.Right, e.CellBounds.Bottom);

                // Draw the far  border of the cell - far bottom and far top 
                bool rtl = (m_Grid.RightToLeft == System.Windows.Forms.RightToLeft.Yes);
                bool drawLeftBorder = false;
                bool drawRightBorder = false;
                // The first column gets both side borders; the last visible column (before
                // Special) gets only its outer border, which flips with right-to-left layout.
                if (e.ColumnIndex == 0)
                {
                    drawLeftBorder = drawRightBorder = true;
                }
                if (e.ColumnIndex == m_Grid.ColumnCount-2)
                {
                    drawLeftBorder = !rtl;
                    drawRightBorder = rtl;
                }
                if (drawLeftBorder)
                {
                    e.Graphics.DrawLine(p, e.CellBounds.Right, e.CellBounds.Y, e.CellBounds.Right, e.CellBounds.Bottom);
                }
                if (drawRightBorder)
                {
                    e.Graphics.DrawLine(p, e.CellBounds.Left, e.CellBounds.Y, e.CellBounds.Left, e.CellBounds.Bottom);
                }
            }

            if (e.ColumnIndex == 1)
            {
                // draw text
                StringFormat fmt = new StringFormat(StringFormatFlags.DirectionRightToLeft | StringFormatFlags.NoWrap | StringFormatFlags.NoClip);

                fmt.Alignment = StringAlignment.Near;
                fmt.LineAlignment = StringAlignment.Center;

                string originalText = text;
                // cut the last text
                while (text.Length > 5 && e.Graphics.MeasureString(text, font).Width > e.CellBounds.Width)
                {
                    text = text.Remove(text.Length - 4) + "...";
                }

                DataGridViewCell cellInfo = m_Grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
                if (originalText != text)
                {

                    cellInfo.ToolTipText = originalText;
                }
                else
                {
                    cellInfo.ToolTipText = string.Empty;
                }


                e.Graphics.DrawString(text, font, foreground, e.CellBounds, fmt);
                fmt.Dispose();
            }
            background.Dispose();
            foreground.Dispose();
            font.Dispose();
        }

        private void DataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Row header cells keep default painting because Handled is not set here.
            if (e.ColumnIndex < 0) return; // any row header
            // column header
            if (e.RowIndex < 0)
            {
                DrawColumnHeader(e);
                e.Handled = true;
                return;
            }

            // A row whose Special tag holds an ItemHeader is painted as a branch header across all
            // its cells.
            Celldata sym = m_Grid.Rows[e.RowIndex].Cells["Special"].Tag as Celldata;
            if (sym != null)
            {
                var hdr = sym.Item as ItemHeader;
                if (hdr != null)
                {
                    HandleDrawBranchHeader(hdr.Symbol, e);
                    e.Handled = true;
                    return;
                }
            }

            HandleDrawGridCell(e);
            e.Handled = true;

        }
        /// <summary>
        /// draw the grid column header
        /// </summary>
        /// <param name="e"></param>
        private void DrawColumnHeader(System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
        {
            // Only the listed field columns get a header drawn; the Special column is skipped.
            if (e.ColumnIndex < 0 || e.ColumnIndex >= m_Columns.Count) return;

            StringFormat fmt = new StringFormat(StringFormatFlags.DirectionRightToLeft | StringFormatFlags.NoWrap | StringFormatFlags.NoClip);

            fmt.Alignment = StringAlignment.Center;
            fmt.LineAlignment = StringAlignment.Center;

            string field = m_Columns[e.ColumnIndex];
            // draw background
            Brush background = new SolidBrush(Color.Brown);
            Brush foreground = new SolidBrush(Color.White);
            Pen lines = new Pen(Color.LightGray);
            e.Graphics.FillRectangle(background, e.CellBounds);

            Rectangle r = e.CellBounds;
            r.Inflate(0, -1);
            e.Graphics.DrawRectangle(lines, r);

            Font f = new Font("David", 9, FontStyle.Bold);
            e.Graphics.DrawString(field, f, foreground, e.CellBounds, fmt);

            background.Dispose();
            foreground.Dispose();
            lines.Dispose();
            f.Dispose();
            fmt.Dispose();
            e.Handled = true;
        }

        void DrawRowHeader(System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
        {
        }


        private void m_DataGridView_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            int row;
            row = e.RowIndex;
        }

        private void DataGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            var cell = m_Grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
            var data = cell.Tag as Celldata;
            if (data == null)
            {
                e.Value = null;
                return;
            }

            e.Value = data.Value;
        }



        /// <summary>
        /// draw the grid colums
        /// </summary>
        /// <param name="e"></param>
        private void HandleDrawGridCell(DataGridViewCellPaintingEventArgs e)
        {
            bool selected = m_Grid.Rows[e.RowIndex].Selected;
            var celldata = m_Grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Tag as Celldata;
            // Cells that have never received an update are painted empty.
            if (celldata == null) celldata = new Celldata();

            object v = celldata.Value;
            string value = string.Empty;
            if (v != null)
            {
                if (v.GetType() == typeof(DateTime))
                {
                    value = ((DateTime)v).ToShortTimeString();
                }
                else
                {
                    value = v.ToString();
                }
            }

            Color forecolor = Color.Black;
            Color background = Color.WhiteSmoke;
            Color lines = Color.LightGray;

            if (selected)
            {
                background = Color.LightSalmon;
            }

            // check the cache of cells with last update time
            DateTime tm = celldata.LastUpdate + new TimeSpan(0, 0, 5);
            if (DateTime.Now < tm)
            {
                background = Color.LightCyan;
                // Painting records when the highlight ends, so a later ClearCellsHighlight can
                // repaint the cell in its normal color.
                AddCellHighlight(e.RowIndex, e.ColumnIndex, tm);
            }

            using (Brush backBrush = new SolidBrush(background))
            {
                // draw background
                e.Graphics.FillRectangle(backBrush, e.CellBounds);
            }

            Rectangle r = new Rectangle(e.CellBounds.Location, e.CellBounds.Size);
            // Pulls the last row's bottom line up one pixel so it is drawn inside the cell.
            if (e.RowIndex == m_Grid.RowCount-1) r.Height -= 1;
            // draw inner lines
            using (Pen p = new Pen(lines))
            { e.Graphics.DrawRectangle(p, r); }
            r.Inflate(-1, -1);
            RectangleF rf = r;
            
            StringFormat fmt = new StringFormat(StringFormatFlags.NoWrap);
            fmt.Trimming = StringTrimming.None;
            fmt.Alignment = StringAlignment.Far;
            fmt.LineAlignment = StringAlignment.Center;

            using (Font font = new Font("Arial", 9f, FontStyle.Regular))
            using (Brush foreBrush = new SolidBrush(forecolor))
            {
                e.Graphics.DrawString(value, font, foreBrush, rf, fmt);
            }
            fmt.Dispose();
        }



        /// <summary>
        /// Add a cell to highlist - every so long the control will check cells and remove highlight
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="cleartime"></param>
        private void AddCellHighlight(int row, int col, DateTime cleartime)
        {
            if (row < 0 || col < 0) return;
            // An already expired time is not recorded.
            if (cleartime < DateTime.Now) return;

            lock (m_CellsToClearHighlight)
            {
                Dictionary<int, DateTime> colList;
                if (!m_CellsToClearHighlight.TryGetValue(row, out colList))
                {
                    colList = new Dictionary<int, DateTime>();
                }
                colList[col] = cleartime;
                m_CellsToClearHighlight[row] = colList;
            }
        }

        /// <summary>
        /// here we clear cells from their highlight (they were highlighted as they were updated)
        /// </summary>
        void ClearCellsHighlight()
        {
            lock (m_CellsToClearHighlight)
            {
                foreach (var rows in m_CellsToClearHighlight)
                {
                    // remove them, once done.
                    var removeList = new List<int>();
                    foreach (var cols in rows.Value)
                    {
                        // Expired entries are repainted and removed, but emptied row dictionaries
                        // stay in the map.
                        if (cols.Value <= DateTime.Now)
                        {
                            // InvalidateCell takes column first, then row.
                            m_Grid.InvalidateCell(cols.Key, rows.Key);
                            removeList.Add(cols.Key);
                        }
                    }

                    foreach (var cols in removeList)
                    {
                        rows.Value.Remove(cols);
                    }
                }
            }
        }

        public override string ToString()
        {
            return "גריד נסיון";
        }

        #region IMziControl Members

        public override string Caption
        {
            get
            {
                return "חלון טבלת זמן אמת לבדיקה";
            }
        }

        override public object Clone()
        {
            TestGridControl ctrl = base.Clone() as TestGridControl;
            return ctrl;
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            // Stopping on dispose keeps the timer from ticking into a disposed grid.
            if (disposing && m_Timer != null)
            {
                m_Timer.Stop();
            }

            base.Dispose(disposing);
        }

        #endregion
    }

    class Celldata
    {
        internal DateTime LastUpdate;
        internal object Value; // value
        internal Item Item; // this item
        internal Field Field; // this field
    }
}
