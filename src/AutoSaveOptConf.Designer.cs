namespace Solvelin.Ace.UI
{
    partial class AutoSaveOptConf
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_SaveTimeGroupBox = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_RangeTimeRadio = new System.Windows.Forms.RadioButton();
            this.m_ExactTimeRadio = new System.Windows.Forms.RadioButton();
            this.m_RangeTimePanel = new System.Windows.Forms.Panel();
            this.m_IntervalPicker = new System.Windows.Forms.DateTimePicker();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_RangeEndPicker = new System.Windows.Forms.DateTimePicker();
            this.m_RangeStartPicker = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.m_ExactTimePanel = new System.Windows.Forms.Panel();
            this.m_ExactTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_SaturdayChk = new System.Windows.Forms.CheckBox();
            this.m_FridayChk = new System.Windows.Forms.CheckBox();
            this.m_ThursdayChk = new System.Windows.Forms.CheckBox();
            this.m_WednesdayChk = new System.Windows.Forms.CheckBox();
            this.m_TuesdayChk = new System.Windows.Forms.CheckBox();
            this.m_MondayChk = new System.Windows.Forms.CheckBox();
            this.m_SundayChk = new System.Windows.Forms.CheckBox();
            this.m_FileNameTimeChk = new System.Windows.Forms.CheckBox();
            this.m_OutFolderText = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.m_OkButton = new System.Windows.Forms.Button();
            this.m_CancelButton = new System.Windows.Forms.Button();
            this.m_OpenFolderButton = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.m_DefaultFileTypeCbox = new System.Windows.Forms.ComboBox();
            this.m_SaveTimeGroupBox.SuspendLayout();
            this.panel1.SuspendLayout();
            this.m_RangeTimePanel.SuspendLayout();
            this.m_ExactTimePanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_SaveTimeGroupBox
            // 
            this.m_SaveTimeGroupBox.Controls.Add(this.panel1);
            this.m_SaveTimeGroupBox.Controls.Add(this.m_RangeTimePanel);
            this.m_SaveTimeGroupBox.Controls.Add(this.m_ExactTimePanel);
            this.m_SaveTimeGroupBox.Location = new System.Drawing.Point(215, 12);
            this.m_SaveTimeGroupBox.Name = "m_SaveTimeGroupBox";
            this.m_SaveTimeGroupBox.Size = new System.Drawing.Size(248, 268);
            this.m_SaveTimeGroupBox.TabIndex = 0;
            this.m_SaveTimeGroupBox.TabStop = false;
            this.m_SaveTimeGroupBox.Text = "שעת שמירה";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_RangeTimeRadio);
            this.panel1.Controls.Add(this.m_ExactTimeRadio);
            this.panel1.Location = new System.Drawing.Point(6, 19);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(235, 33);
            this.panel1.TabIndex = 2;
            // 
            // m_RangeTimeRadio
            // 
            this.m_RangeTimeRadio.AutoSize = true;
            this.m_RangeTimeRadio.Checked = true;
            this.m_RangeTimeRadio.Location = new System.Drawing.Point(43, 9);
            this.m_RangeTimeRadio.Name = "m_RangeTimeRadio";
            this.m_RangeTimeRadio.Size = new System.Drawing.Size(84, 17);
            this.m_RangeTimeRadio.TabIndex = 1;
            this.m_RangeTimeRadio.TabStop = true;
            this.m_RangeTimeRadio.Text = "שעה בתחום";
            this.m_RangeTimeRadio.UseVisualStyleBackColor = true;
            this.m_RangeTimeRadio.CheckedChanged += new System.EventHandler(this.m_RangeTimeRadio_CheckedChanged);
            // 
            // m_ExactTimeRadio
            // 
            this.m_ExactTimeRadio.AutoSize = true;
            this.m_ExactTimeRadio.Location = new System.Drawing.Point(133, 9);
            this.m_ExactTimeRadio.Name = "m_ExactTimeRadio";
            this.m_ExactTimeRadio.Size = new System.Drawing.Size(89, 17);
            this.m_ExactTimeRadio.TabIndex = 0;
            this.m_ExactTimeRadio.Text = "שעה מדויקת";
            this.m_ExactTimeRadio.UseVisualStyleBackColor = true;
            this.m_ExactTimeRadio.CheckedChanged += new System.EventHandler(this.m_ExactTimeRadio_CheckedChanged);
            // 
            // m_RangeTimePanel
            // 
            this.m_RangeTimePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_RangeTimePanel.Controls.Add(this.m_IntervalPicker);
            this.m_RangeTimePanel.Controls.Add(this.label5);
            this.m_RangeTimePanel.Controls.Add(this.label4);
            this.m_RangeTimePanel.Controls.Add(this.label3);
            this.m_RangeTimePanel.Controls.Add(this.m_RangeEndPicker);
            this.m_RangeTimePanel.Controls.Add(this.m_RangeStartPicker);
            this.m_RangeTimePanel.Controls.Add(this.label2);
            this.m_RangeTimePanel.Location = new System.Drawing.Point(6, 138);
            this.m_RangeTimePanel.Name = "m_RangeTimePanel";
            this.m_RangeTimePanel.Size = new System.Drawing.Size(235, 121);
            this.m_RangeTimePanel.TabIndex = 1;
            // 
            // m_IntervalPicker
            // 
            this.m_IntervalPicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.m_IntervalPicker.Location = new System.Drawing.Point(83, 87);
            this.m_IntervalPicker.Name = "m_IntervalPicker";
            this.m_IntervalPicker.ShowUpDown = true;
            this.m_IntervalPicker.Size = new System.Drawing.Size(113, 20);
            this.m_IntervalPicker.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(202, 92);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(26, 22);
            this.label5.TabIndex = 6;
            this.label5.Text = "כל";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(202, 67);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 22);
            this.label4.TabIndex = 5;
            this.label4.Text = "עד";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(202, 41);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(26, 22);
            this.label3.TabIndex = 4;
            this.label3.Text = "מ";
            // 
            // m_RangeEndPicker
            // 
            this.m_RangeEndPicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.m_RangeEndPicker.Location = new System.Drawing.Point(83, 61);
            this.m_RangeEndPicker.Name = "m_RangeEndPicker";
            this.m_RangeEndPicker.ShowUpDown = true;
            this.m_RangeEndPicker.Size = new System.Drawing.Size(113, 20);
            this.m_RangeEndPicker.TabIndex = 3;
            // 
            // m_RangeStartPicker
            // 
            this.m_RangeStartPicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.m_RangeStartPicker.Location = new System.Drawing.Point(83, 35);
            this.m_RangeStartPicker.Name = "m_RangeStartPicker";
            this.m_RangeStartPicker.ShowUpDown = true;
            this.m_RangeStartPicker.Size = new System.Drawing.Size(113, 20);
            this.m_RangeStartPicker.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(228, 22);
            this.label2.TabIndex = 1;
            this.label2.Text = "שעת שמירה בתחום:";
            // 
            // m_ExactTimePanel
            // 
            this.m_ExactTimePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_ExactTimePanel.Controls.Add(this.m_ExactTimePicker);
            this.m_ExactTimePanel.Controls.Add(this.label1);
            this.m_ExactTimePanel.Enabled = false;
            this.m_ExactTimePanel.Location = new System.Drawing.Point(6, 58);
            this.m_ExactTimePanel.Name = "m_ExactTimePanel";
            this.m_ExactTimePanel.Size = new System.Drawing.Size(235, 74);
            this.m_ExactTimePanel.TabIndex = 0;
            // 
            // m_ExactTimePicker
            // 
            this.m_ExactTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.m_ExactTimePicker.Location = new System.Drawing.Point(83, 34);
            this.m_ExactTimePicker.Name = "m_ExactTimePicker";
            this.m_ExactTimePicker.ShowUpDown = true;
            this.m_ExactTimePicker.Size = new System.Drawing.Size(113, 20);
            this.m_ExactTimePicker.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(228, 22);
            this.label1.TabIndex = 0;
            this.label1.Text = "שעת שמירה מדויקת:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_SaturdayChk);
            this.groupBox1.Controls.Add(this.m_FridayChk);
            this.groupBox1.Controls.Add(this.m_ThursdayChk);
            this.groupBox1.Controls.Add(this.m_WednesdayChk);
            this.groupBox1.Controls.Add(this.m_TuesdayChk);
            this.groupBox1.Controls.Add(this.m_MondayChk);
            this.groupBox1.Controls.Add(this.m_SundayChk);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(197, 132);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "יום בשבוע";
            // 
            // m_SaturdayChk
            // 
            this.m_SaturdayChk.Location = new System.Drawing.Point(6, 65);
            this.m_SaturdayChk.Name = "m_SaturdayChk";
            this.m_SaturdayChk.Size = new System.Drawing.Size(60, 17);
            this.m_SaturdayChk.TabIndex = 6;
            this.m_SaturdayChk.Text = "שבת";
            this.m_SaturdayChk.UseVisualStyleBackColor = true;
            // 
            // m_FridayChk
            // 
            this.m_FridayChk.Location = new System.Drawing.Point(6, 42);
            this.m_FridayChk.Name = "m_FridayChk";
            this.m_FridayChk.Size = new System.Drawing.Size(60, 17);
            this.m_FridayChk.TabIndex = 5;
            this.m_FridayChk.Text = "שישי";
            this.m_FridayChk.UseVisualStyleBackColor = true;
            // 
            // m_ThursdayChk
            // 
            this.m_ThursdayChk.Location = new System.Drawing.Point(6, 19);
            this.m_ThursdayChk.Name = "m_ThursdayChk";
            this.m_ThursdayChk.Size = new System.Drawing.Size(60, 17);
            this.m_ThursdayChk.TabIndex = 4;
            this.m_ThursdayChk.Text = "חמישי";
            this.m_ThursdayChk.UseVisualStyleBackColor = true;
            // 
            // m_WednesdayChk
            // 
            this.m_WednesdayChk.Location = new System.Drawing.Point(127, 88);
            this.m_WednesdayChk.Name = "m_WednesdayChk";
            this.m_WednesdayChk.Size = new System.Drawing.Size(60, 17);
            this.m_WednesdayChk.TabIndex = 3;
            this.m_WednesdayChk.Text = "רביעי";
            this.m_WednesdayChk.UseVisualStyleBackColor = true;
            // 
            // m_TuesdayChk
            // 
            this.m_TuesdayChk.Location = new System.Drawing.Point(120, 65);
            this.m_TuesdayChk.Name = "m_TuesdayChk";
            this.m_TuesdayChk.Size = new System.Drawing.Size(67, 17);
            this.m_TuesdayChk.TabIndex = 2;
            this.m_TuesdayChk.Text = "שלישי";
            this.m_TuesdayChk.UseVisualStyleBackColor = true;
            // 
            // m_MondayChk
            // 
            this.m_MondayChk.Location = new System.Drawing.Point(127, 42);
            this.m_MondayChk.Name = "m_MondayChk";
            this.m_MondayChk.Size = new System.Drawing.Size(60, 17);
            this.m_MondayChk.TabIndex = 1;
            this.m_MondayChk.Text = "שני";
            this.m_MondayChk.UseVisualStyleBackColor = true;
            // 
            // m_SundayChk
            // 
            this.m_SundayChk.Location = new System.Drawing.Point(127, 19);
            this.m_SundayChk.Name = "m_SundayChk";
            this.m_SundayChk.Size = new System.Drawing.Size(60, 17);
            this.m_SundayChk.TabIndex = 0;
            this.m_SundayChk.Text = "ראשון";
            this.m_SundayChk.UseVisualStyleBackColor = true;
            // 
            // m_FileNameTimeChk
            // 
            this.m_FileNameTimeChk.Location = new System.Drawing.Point(85, 150);
            this.m_FileNameTimeChk.Name = "m_FileNameTimeChk";
            this.m_FileNameTimeChk.Size = new System.Drawing.Size(114, 17);
            this.m_FileNameTimeChk.TabIndex = 6;
            this.m_FileNameTimeChk.Text = "שם קובץ לפי זמן";
            this.m_FileNameTimeChk.UseVisualStyleBackColor = true;
            // 
            // m_OutFolderText
            // 
            this.m_OutFolderText.Location = new System.Drawing.Point(12, 232);
            this.m_OutFolderText.Name = "m_OutFolderText";
            this.m_OutFolderText.Size = new System.Drawing.Size(157, 20);
            this.m_OutFolderText.TabIndex = 10;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(117, 212);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(85, 16);
            this.label7.TabIndex = 9;
            this.label7.Text = "מחיצת שמירה";
            // 
            // m_OkButton
            // 
            this.m_OkButton.Location = new System.Drawing.Point(388, 291);
            this.m_OkButton.Name = "m_OkButton";
            this.m_OkButton.Size = new System.Drawing.Size(75, 23);
            this.m_OkButton.TabIndex = 11;
            this.m_OkButton.Text = "אשר";
            this.m_OkButton.UseVisualStyleBackColor = true;
            this.m_OkButton.Click += new System.EventHandler(this.m_OkButton_Click);
            // 
            // m_CancelButton
            // 
            this.m_CancelButton.Location = new System.Drawing.Point(302, 291);
            this.m_CancelButton.Name = "m_CancelButton";
            this.m_CancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_CancelButton.TabIndex = 12;
            this.m_CancelButton.Text = "בטל";
            this.m_CancelButton.UseVisualStyleBackColor = true;
            this.m_CancelButton.Click += new System.EventHandler(this.m_CancelButton_Click);
            // 
            // m_OpenFolderButton
            // 
            this.m_OpenFolderButton.Location = new System.Drawing.Point(175, 231);
            this.m_OpenFolderButton.Name = "m_OpenFolderButton";
            this.m_OpenFolderButton.Size = new System.Drawing.Size(24, 23);
            this.m_OpenFolderButton.TabIndex = 13;
            this.m_OpenFolderButton.Text = "...";
            this.m_OpenFolderButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.m_OpenFolderButton.UseVisualStyleBackColor = true;
            this.m_OpenFolderButton.Click += new System.EventHandler(this.m_OpenFolderButton_Click);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(143, 184);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(59, 16);
            this.label6.TabIndex = 14;
            this.label6.Text = "סוג קובץ ";
            // 
            // m_DefaultFileTypeCbox
            // 
            this.m_DefaultFileTypeCbox.FormattingEnabled = true;
            this.m_DefaultFileTypeCbox.Items.AddRange(new object[] {
            "Csv",
            "Xlsx"});
            this.m_DefaultFileTypeCbox.Location = new System.Drawing.Point(12, 184);
            this.m_DefaultFileTypeCbox.Name = "m_DefaultFileTypeCbox";
            this.m_DefaultFileTypeCbox.Size = new System.Drawing.Size(121, 21);
            this.m_DefaultFileTypeCbox.TabIndex = 16;
            // 
            // AutoSaveOptConf
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(474, 321);
            this.Controls.Add(this.m_DefaultFileTypeCbox);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.m_OpenFolderButton);
            this.Controls.Add(this.m_CancelButton);
            this.Controls.Add(this.m_OkButton);
            this.Controls.Add(this.m_OutFolderText);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.m_FileNameTimeChk);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.m_SaveTimeGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoSaveOptConf";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "שמירה אוטומטית";
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.AutoSaveOptConf_Shown);
            this.m_SaveTimeGroupBox.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.m_RangeTimePanel.ResumeLayout(false);
            this.m_ExactTimePanel.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox m_SaveTimeGroupBox;
        private System.Windows.Forms.Panel m_RangeTimePanel;
        private System.Windows.Forms.Panel m_ExactTimePanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton m_RangeTimeRadio;
        private System.Windows.Forms.RadioButton m_ExactTimeRadio;
        private System.Windows.Forms.DateTimePicker m_ExactTimePicker;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.DateTimePicker m_RangeEndPicker;
        private System.Windows.Forms.DateTimePicker m_RangeStartPicker;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox m_SaturdayChk;
        private System.Windows.Forms.CheckBox m_FridayChk;
        private System.Windows.Forms.CheckBox m_ThursdayChk;
        private System.Windows.Forms.CheckBox m_WednesdayChk;
        private System.Windows.Forms.CheckBox m_TuesdayChk;
        private System.Windows.Forms.CheckBox m_MondayChk;
        private System.Windows.Forms.CheckBox m_SundayChk;
        private System.Windows.Forms.CheckBox m_FileNameTimeChk;
        private System.Windows.Forms.TextBox m_OutFolderText;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button m_OkButton;
        private System.Windows.Forms.Button m_CancelButton;
        private System.Windows.Forms.DateTimePicker m_IntervalPicker;
        private System.Windows.Forms.Button m_OpenFolderButton;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox m_DefaultFileTypeCbox;
    }
}
