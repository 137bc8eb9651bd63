/*
 * Shows a table of run history read from a device and lets the user pick runs to view or save. On
 * load, the form builds the list columns, sends ATXHIST=0 through Form1 (either Form1's data-line
 * methods or its serial port), and on the serial path raises the baud rate for the transfer.
 * LoadHistory then reads lines until an ":A:" reply, turning each ":D:" line into flash-usage
 * figures or a table row. Each reading step leaves the line in ComportInput, and
 * ExtractValuesToTable reads keystring and leaves the numbers in kv_t. The buttons pass the chosen
 * run numbers back through Form1's static fields and close the form.
 */
namespace AC200Diagnostics
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class Form3 : Form
    {
        /// <summary>
        /// Parsed numbers from the current reply line; ExtractValuesToTable writes at most 19 of
        /// these 20 slots.
        /// </summary>
        private int[] kv_t = new int[20];
        /// <summary>
        /// Last line read, set by ReceiveSerialNL_timeout or Form1.Data_ReadLine; Form3_Load checks
        /// it after LoadHistory returns, so it then holds the final reply.
        /// </summary>
        private string ComportInput;
        private IContainer components = null;
        /// <summary>
        /// Text after the keyword of the current line, starting at its opening brace, for
        /// ExtractValuesToTable.
        /// </summary>
        private string keystring;
        private int k_ix;
        private int keyval;
        /// <summary>
        /// True when the current line uses the DiagsH2 layout, which has two more values than
        /// DiagsH.
        /// </summary>
        private bool RTC_expected;
        private const bool RTC_enabled = true;
        private ListView listView1;
        private Button btn_view_selected;
        private TextBox tb_flash_size;
        private Label label1;
        private TextBox tb_flash_used;
        private Label label2;
        private Button btn_save_selected;
        private TextBox tb_Diags;
        private Label label3;

        public Form3()
        {
            this.InitializeComponent();
            // Zero run numbers tell the caller that no save range was chosen unless
            // btn_save_selected_Click later overwrites them.
            Form1.G_first_run = 0;
            Form1.G_last_run = 0;
            // Saving is offered only while Form1 reports the device connected; viewing stays
            // available either way.
            if (Form1.AC210_Connected)
            {
                this.btn_save_selected.Enabled = true;
            }
            else
            {
                this.btn_save_selected.Enabled = false;
            }
        }

        private void StopError(string msg)
        {
            MessageBox.Show(msg, "Error");
        }

        public void DiagAddLine(string dline)
        {
            // Once the text passes 5000 characters, only the oldest line is dropped on each call,
            // so the box stays near that size.
            if (this.tb_Diags.Text.Length > 5000)
            {
                int index = this.tb_Diags.Text.IndexOf('\n');
                if (index >= 0)
                {
                    this.tb_Diags.Text = this.tb_Diags.Text.Substring(index + 1);
                }
            }
            this.tb_Diags.AppendText(dline);
            this.tb_Diags.AppendText("\r\n");
            // Repaints at once so the new line shows even while the UI thread is busy.
            this.tb_Diags.Refresh();
        }

        /// <summary>
        /// Parses keystring of the form {a,b,...,z} into kv_t and returns false after showing an
        /// error if a field isn't an integer, the closing brace is missing, or the count differs
        /// from iexpected. For example, "{5,0,7}" gives kv_t[0..2] = 5, 0, 7 and k_ix = 3.
        /// </summary>
        private bool ExtractValuesToTable(int iexpected)
        {
            int startIndex;
            int index;
            string s;
            bool found_end = false;
            this.k_ix = 0;
            // Starts at 1 to skip the opening brace.
            startIndex = 1;
            while (true)
            {
                index = this.keystring.IndexOf(',', startIndex);
                if (index < 0)
                {
                    // With no comma left, the field ends at the closing brace and this is the last
                    // value.
                    index = this.keystring.IndexOf('}', startIndex);
                    if (index < 0)
                    {
                        this.StopError("Could not find '}'");
                        return false;
                    }
                    found_end = true;
                }
                s = this.keystring.Substring(startIndex, index - startIndex);
                // An empty field such as in "{,}" also fails here, because "" does not parse.
                if (!int.TryParse(s, out this.keyval))
                {
                    this.StopError("TryParse fail");
                    return false;
                }
                this.kv_t[this.k_ix++] = this.keyval;
                if (found_end)
                {
                    break;
                }
                // Checked only when more values follow, so up to 19 values fit in the 20-slot
                // table.
                if (this.k_ix > 18)
                {
                    this.StopError("Too many values for table");
                    return false;
                }
                startIndex = index + 1;
            }
            if (this.k_ix != iexpected)
            {
                this.StopError("Incorrect parameter count");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads reply lines until one starts with ":A:" (returns false) or an error occurs
        /// (returns true after a message box). Lines shorter than 4 characters, lines of 4 to 11
        /// characters not starting with ":A:", and lines of 12 or more not starting with ":D:" are
        /// ignored.
        /// </summary>
        private bool LoadHistory()
        {
            // Twelve slots, of which indexes 0 to 10 match the eleven columns set up in
            // Form3_Load.
            string[] row = new string[12];
            while (true)
            {
                if (Form1.DataFrom == 2)
                {
                    this.ComportInput = Form1.Data_ReadLine();
                }
                else
                {
                    this.ReceiveSerialNL_timeout();
                }
                if (this.ComportInput == "!timeout")
                {
                    this.StopError("No answer from AC210");
                    return true;
                }
                if (this.ComportInput.Length >= 4)
                {
                    if (this.ComportInput.Substring(0, 3) == ":A:")
                    {
                        return false;
                    }
                    if (this.ComportInput.Length >= 12)
                    {
                        if (this.ComportInput.Substring(0, 3) != ":D:")
                        {
                            continue;
                        }
                        if (this.ComportInput.Substring(0, 10) == ":D:DiagsU=")
                        {
                            this.keystring = this.ComportInput.Substring(10);
                            if (!this.ExtractValuesToTable(2))
                            {
                                return true;
                            }
                            // kv_t[0] is a page count; the second value is parsed but not used.
                            int used_pages = this.kv_t[0];
                            int flash_pages = Form1.LogCtl.max_pages;
                            if (flash_pages <= 0)
                            {
                                // Used when Form1.LogCtl reports no size.
                                flash_pages = 16320;
                            }
                            // For example, 16320 pages shows as 16.32.
                            float flash_mb = flash_pages / 1000f;
                            this.tb_flash_size.Text = $"{flash_mb:0.00}";
                            // Treats a page as 1024 bytes and converts to MiB, so 2048 pages shows
                            // 2.00.
                            float used_mb = used_pages * 1024;
                            used_mb /= 1048576f;
                            this.tb_flash_used.Text = $"{used_mb:0.00}";
                        }
                        else
                        {
                            this.RTC_expected = false;
                            // Line length is at least 12 here, so the 11-character prefix is
                            // always present; a DiagsH2 line cannot match the 10-character DiagsH=
                            // prefix, because it has '2' where that prefix has '='.
                            if (this.ComportInput.Substring(0, 11) == ":D:DiagsH2=")
                            {
                                this.RTC_expected = true;
                                this.keystring = this.ComportInput.Substring(11);
                            }
                            else if (this.ComportInput.Substring(0, 10) == ":D:DiagsH=")
                            {
                                this.keystring = this.ComportInput.Substring(10);
                            }
                            else
                            {
                                this.StopError("Expecting DiagsH keyword");
                                return true;
                            }
                            if (!this.RTC_expected)
                            {
                                // DiagsH layout: run number, RPM seconds, motor seconds, then five
                                // counts. It has no date or run time, so those columns stay blank.
                                if (!this.ExtractValuesToTable(8))
                                {
                                    return true;
                                }
                                row[0] = this.kv_t[0].ToString();
                                row[1] = "";
                                row[2] = "";
                                int rpm_secs = this.kv_t[1];
                                row[3] = Form1.FormatSeconds(rpm_secs);
                                int motor_secs = this.kv_t[2];
                                row[4] = Form1.FormatSeconds(motor_secs);
                                // Motor time is shown as a share of RPM time.
                                row[5] = Form1.FormatPercent2(motor_secs, rpm_secs);
                                for (int i = 6; i < 11; i++)
                                {
                                    // kv_t[3..7] fill the Log size column and the four count
                                    // columns; zero values are left blank.
                                    int val = this.kv_t[i - 3];
                                    string text = "";
                                    if (val != 0)
                                    {
                                        text = val.ToString();
                                    }
                                    row[i] = text;
                                }
                            }
                            else
                            {
                                // DiagsH2 layout: run number, a seconds-since-2000 timestamp, run
                                // time, RPM seconds, motor seconds, then the same five counts.
                                if (!this.ExtractValuesToTable(10))
                                {
                                    return true;
                                }
                                row[0] = this.kv_t[0].ToString();
                                row[1] = Form1.Convert_utc_secs_since_2000_to_displaytime((uint) this.kv_t[1]);
                                row[2] = Form1.FormatSeconds(this.kv_t[2]);
                                int rpm_secs = this.kv_t[3];
                                row[3] = Form1.FormatSeconds(rpm_secs);
                                int motor_secs = this.kv_t[4];
                                row[4] = Form1.FormatSeconds(motor_secs);
                                row[5] = Form1.FormatPercent2(motor_secs, rpm_secs);
                                for (int i = 6; i < 11; i++)
                                {
                                    // Here the five counts start at kv_t[5], two later than in the
                                    // DiagsH layout.
                                    int val = this.kv_t[i - 1];
                                    string text = "";
                                    if (val != 0)
                                    {
                                        text = val.ToString();
                                    }
                                    row[i] = text;
                                }
                            }
                            ListViewItem item = new ListViewItem(row);
                            this.listView1.Items.Add(item);
                            Form1.listViewSetTextColour(item, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order matters. The command is sent and, on the serial path, its "OK" must be read at
        /// the current speed before the rate is raised. The rate is set back after the history
        /// read.
        /// </summary>
        private void Form3_Load(object sender, EventArgs e)
        {
            this.listView1.Clear();
            this.listView1.View = View.Details;
            this.listView1.GridLines = true;
            this.listView1.FullRowSelect = true;
            int width = 70;
            int count_width = 70;
            // Only the first ten columns get right alignment.
            int right_cols = 10;
            this.listView1.Columns.Add("RunNum", width - 15);
            this.listView1.Columns.Add("Date/Time", width + 20);
            this.listView1.Columns.Add("Run time", width);
            this.listView1.Columns.Add("RPM time", width);
            this.listView1.Columns.Add("Motor time", width);
            this.listView1.Columns.Add("MotorPcnt", width);
            this.listView1.Columns.Add("Log size", width);
            this.listView1.Columns.Add("OverCurrent", count_width);
            this.listView1.Columns.Add("OpenCircuit", count_width);
            this.listView1.Columns.Add("WdRestarts", count_width);
            this.listView1.Columns.Add("ErrRestarts", count_width);
            for (int i = 0; i < right_cols; i++)
            {
                this.listView1.Columns[i].TextAlign = HorizontalAlignment.Right;
            }
            if (Form1.DataFrom == 2)
            {
                // On this path no OK reply is read; LoadHistory starts reading straight away.
                Form1.Data_WriteLine("ATXHIST=0");
            }
            else
            {
                Form1.ComPort.WriteLine("ATXHIST=0");
                this.ReceiveSerialNL_timeout();
                if (this.ComportInput != "OK")
                {
                    MessageBox.Show("Invalid Response from AC210", "Error");
                    // Returns before any baud change, so the port stays at its current rate.
                    return;
                }
            }
            if (Form1.DataFrom <= 1)
            {
                Form1.Comport_Change_Baud(115200);
            }
            this.LoadHistory();
            if (Form1.DataFrom <= 1)
            {
                Form1.Comport_Change_Baud(19200);
            }
            // LoadHistory stops at any ":A:" line; an error reply has its text after ":A:ERR:"
            // shown.
            if (this.ComportInput.StartsWith(":A:ERR:"))
            {
                MessageBox.Show(this.ComportInput.Substring(7), "Error");
            }
        }

        private void ReceiveSerialNL_timeout()
        {
            try
            {
                // SerialPort.ReadLine throws TimeoutException when the port's read timeout passes
                // without a full line.
                this.ComportInput = Form1.ComPort.ReadLine().TrimEnd('\r');
            }
            catch (TimeoutException)
            {
                // A marker that LoadHistory checks in place of a real reply.
                this.ComportInput = "!timeout";
            }
        }

        private void btn_view_selected_Click(object sender, EventArgs e)
        {
            if (this.listView1.SelectedItems.Count == 0)
            {
                MessageBox.Show("No runs selected", "Error");
                return;
            }
            // Column 0 is always filled from a parsed integer, so this parse gets a number. Only
            // the first selected run is used.
            Form1.G_run_number = int.Parse(this.listView1.SelectedItems[0].SubItems[0].Text);
            this.Close();
        }

        /// <summary>
        /// The first selected item gives last_run and the last selected item gives first_run. The
        /// Log size cells are summed to estimate the file size and save time.
        /// </summary>
        private void btn_save_selected_Click(object sender, EventArgs e)
        {
            int count = this.listView1.SelectedItems.Count;
            if (count == 0)
            {
                MessageBox.Show("No runs selected", "Error");
            }
            else
            {
                int last_run = int.Parse(this.listView1.SelectedItems[0].SubItems[0].Text);
                int first_run = last_run;
                int log_bytes = 0;
                for (int i = 0; i < count; i++)
                {
                    // Blank cells (zero sizes) fail to parse and add 0.
                    int.TryParse(this.listView1.SelectedItems[i].SubItems[6].Text, out int run_bytes);
                    log_bytes += run_bytes;
                }
                if (count > 1)
                {
                    first_run = int.Parse(this.listView1.SelectedItems[count - 1].SubItems[0].Text);
                }
                int kbytes = log_bytes / 1024;
                // Rounds up by one K. For example, 100000 bytes gives 97 + 1 = 98K, and the next
                // line gives 980 / 55 = 17 seconds.
                kbytes++;
                int save_secs = (kbytes * 10) / 55;
                string caption = $"Save runs {first_run} to {last_run}, filesize: {kbytes}K, save time: {save_secs} (secs)";
                // Only Yes stores the range and closes; No or Cancel leaves the form open with
                // nothing changed.
                if (MessageBox.Show("Proceed?", caption, MessageBoxButtons.YesNoCancel) == DialogResult.Yes)
                {
                    Form1.G_first_run = first_run;
                    Form1.G_last_run = last_run;
                    // The rounded-up byte count, here 1024 * 98 = 100352, goes to Form1 as the
                    // expected load size.
                    Form1.progressLoadBytes = 1024 * kbytes;
                    this.Close();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls, wires both button Click handlers, and hooks Load to
        /// Form3_Load, which starts the history read.
        /// </summary>
        private void InitializeComponent()
        {
            this.listView1 = new ListView();
            this.btn_view_selected = new Button();
            this.tb_flash_size = new TextBox();
            this.label1 = new Label();
            this.tb_flash_used = new TextBox();
            this.label2 = new Label();
            this.btn_save_selected = new Button();
            this.tb_Diags = new TextBox();
            this.label3 = new Label();
            base.SuspendLayout();
            this.listView1.HideSelection = false;
            this.listView1.Location = new Point(12, 23);
            this.listView1.Name = "listView1";
            this.listView1.Size = new Size(783, 442);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.btn_view_selected.Location = new Point(703, 490);
            this.btn_view_selected.Name = "btn_view_selected";
            this.btn_view_selected.Size = new Size(92, 23);
            this.btn_view_selected.TabIndex = 1;
            this.btn_view_selected.Text = "View selected";
            this.btn_view_selected.UseVisualStyleBackColor = true;
            this.btn_view_selected.Click += new EventHandler(this.btn_view_selected_Click);
            this.tb_flash_size.Enabled = false;
            this.tb_flash_size.Location = new Point(106, 471);
            this.tb_flash_size.Name = "tb_flash_size";
            this.tb_flash_size.RightToLeft = RightToLeft.Yes;
            this.tb_flash_size.Size = new Size(76, 20);
            this.tb_flash_size.TabIndex = 2;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(22, 474);
            this.label1.Name = "label1";
            this.label1.Size = new Size(78, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Flash size (MB)";
            this.tb_flash_used.Enabled = false;
            this.tb_flash_used.Location = new Point(106, 497);
            this.tb_flash_used.Name = "tb_flash_used";
            this.tb_flash_used.RightToLeft = RightToLeft.Yes;
            this.tb_flash_used.Size = new Size(76, 20);
            this.tb_flash_used.TabIndex = 4;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(22, 500);
            this.label2.Name = "label2";
            this.label2.Size = new Size(58, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Flash used";
            this.btn_save_selected.Location = new Point(591, 490);
            this.btn_save_selected.Name = "btn_save_selected";
            this.btn_save_selected.Size = new Size(92, 23);
            this.btn_save_selected.TabIndex = 6;
            this.btn_save_selected.Text = "Save Selected";
            this.btn_save_selected.UseVisualStyleBackColor = true;
            this.btn_save_selected.Click += new EventHandler(this.btn_save_selected_Click);
            this.tb_Diags.Location = new Point(25, 539);
            this.tb_Diags.Multiline = true;
            this.tb_Diags.Name = "tb_Diags";
            this.tb_Diags.ReadOnly = true;
            this.tb_Diags.ScrollBars = ScrollBars.Vertical;
            this.tb_Diags.Size = new Size(770, 56);
            this.tb_Diags.TabIndex = 7;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(22, 523);
            this.label3.Name = "label3";
            this.label3.Size = new Size(37, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Status";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(807, 602);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.tb_Diags);
            base.Controls.Add(this.btn_save_selected);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.tb_flash_used);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.tb_flash_size);
            base.Controls.Add(this.btn_view_selected);
            base.Controls.Add(this.listView1);
            base.Name = "Form3";
            this.Text = "Calvotia:Run History";
            base.Load += new EventHandler(this.Form3_Load);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
