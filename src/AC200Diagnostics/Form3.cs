namespace AC200Diagnostics
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class Form3 : Form
    {
        private int[] kv_t = new int[0x14];
        private string ComportInput;
        private IContainer components = null;
        private string keystring;
        private int k_ix;
        private int keyval;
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
            Form1.G_first_run = 0;
            Form1.G_last_run = 0;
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
            if (this.tb_Diags.Text.Length > 0x1388)
            {
                int index = this.tb_Diags.Text.IndexOf('\n');
                if (index >= 0)
                {
                    this.tb_Diags.Text = this.tb_Diags.Text.Substring(index + 1);
                }
            }
            this.tb_Diags.AppendText(dline);
            this.tb_Diags.AppendText("\r\n");
            this.tb_Diags.Refresh();
        }

        private bool ExtractValuesToTable(int iexpected)
        {
            int startIndex;
            int index;
            string s;
            bool flag = false;
            this.k_ix = 0;
            startIndex = 1;
            while (true)
            {
                index = this.keystring.IndexOf(',', startIndex);
                if (index < 0)
                {
                    index = this.keystring.IndexOf('}', startIndex);
                    if (index < 0)
                    {
                        this.StopError("Could not find \'}\'");
                        return false;
                    }
                    flag = true;
                }
                s = this.keystring.Substring(startIndex, index - startIndex);
                if (!int.TryParse(s, out this.keyval))
                {
                    this.StopError("TryParse fail");
                    return false;
                }
                this.kv_t[this.k_ix++] = this.keyval;
                if (flag)
                {
                    break;
                }
                if (this.k_ix > 0x12)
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

        private bool LoadHistory()
        {
            string[] strArray = new String[12];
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
                            int num2 = this.kv_t[0];
                            int num3 = this.kv_t[1];
                            int num4 = Form1.LogCtl.max_pages;
                            if (num4 <= 0)
                            {
                                num4 = 0x3fc0;
                            }
                            float num5 = num4;
                            float num6 = num5 / 1000f;
                            this.tb_flash_size.Text = $"{num6:0.00}";
                            float num7 = num2 * 0x400;
                            num7 /= 1048576f;
                            this.tb_flash_used.Text = $"{num7:0.00}";
                        }
                        else
                        {
                            this.RTC_expected = false;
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
                                if (!this.ExtractValuesToTable(8))
                                {
                                    return true;
                                }
                                strArray[0] = this.kv_t[0].ToString();
                                strArray[1] = "";
                                strArray[2] = "";
                                int campressed = this.kv_t[1];
                                strArray[3] = Form1.FormatSeconds(campressed);
                                int uncompressed = this.kv_t[2];
                                strArray[4] = Form1.FormatSeconds(uncompressed);
                                strArray[5] = Form1.FormatPercent2(uncompressed, campressed);
                                for (int i = 6; i < 11; i++)
                                {
                                    int val = this.kv_t[i - 3];
                                    string str2 = "";
                                    if (val != 0)
                                    {
                                        str2 = val.ToString();
                                    }
                                    strArray[i] = str2;
                                }
                            }
                            else
                            {
                                if (!this.ExtractValuesToTable(10))
                                {
                                    return true;
                                }
                                strArray[0] = this.kv_t[0].ToString();
                                strArray[1] = Form1.Convert_utc_secs_since_2000_to_displaytime((uint) this.kv_t[1]);
                                int num11 = this.kv_t[2];
                                strArray[2] = Form1.FormatSeconds(num11);
                                int num8 = this.kv_t[3];
                                strArray[3] = Form1.FormatSeconds(num8);
                                int num9 = this.kv_t[4];
                                strArray[4] = Form1.FormatSeconds(num9);
                                strArray[5] = Form1.FormatPercent2(num9, num8);
                                for (int i = 6; i < 11; i++)
                                {
                                    int num12 = this.kv_t[i - 1];
                                    string str3 = "";
                                    if (num12 != 0)
                                    {
                                        str3 = num12.ToString();
                                    }
                                    strArray[i] = str3;
                                }
                            }
                            ListViewItem item = new ListViewItem(strArray);
                            this.listView1.Items.Add(item);
                            Form1.listViewSetTextColour(item, 0);
                        }
                    }
                }
            }
        }

        private void Form3_Load(object sender, EventArgs e)
        {
            this.listView1.Clear();
            this.listView1.View = View.Details;
            this.listView1.GridLines = true;
            this.listView1.FullRowSelect = true;
            int width = 70;
            int num6 = 70;
            int num7 = 10;
            this.listView1.Columns.Add("RunNum", width - 15);
            this.listView1.Columns.Add("Date/Time", width + 20);
            this.listView1.Columns.Add("Run time", width);
            this.listView1.Columns.Add("RPM time", width);
            this.listView1.Columns.Add("Motor time", width);
            this.listView1.Columns.Add("MotorPcnt", width);
            this.listView1.Columns.Add("Log size", width);
            this.listView1.Columns.Add("OverCurrent", num6);
            this.listView1.Columns.Add("OpenCircuit", num6);
            this.listView1.Columns.Add("WdRestarts", num6);
            this.listView1.Columns.Add("ErrRestarts", num6);
            for (int i = 0; i < num7; i++)
            {
                this.listView1.Columns[i].TextAlign = HorizontalAlignment.Right;
            }
            if (Form1.DataFrom == 2)
            {
                Form1.Data_WriteLine("ATXHIST=0");
            }
            else
            {
                Form1.ComPort.WriteLine("ATXHIST=0");
                this.ReceiveSerialNL_timeout();
                if (this.ComportInput != "OK")
                {
                    MessageBox.Show("Invalid Response from AC210", "Error");
                    return;
                }
            }
            if (Form1.DataFrom <= 1)
            {
                Form1.Comport_Change_Baud(0x1c200);
            }
            bool flag = this.LoadHistory();
            if (Form1.DataFrom <= 1)
            {
                Form1.Comport_Change_Baud(0x4b00);
            }
            if (this.ComportInput.StartsWith(":A:ERR:"))
            {
                MessageBox.Show(this.ComportInput.Substring(7), "Error");
            }
        }

        private void ReceiveSerialNL_timeout()
        {
            try
            {
                string str = Form1.ComPort.ReadLine();
                char[] trimChars = new char[] { '\r' };
                this.ComportInput = str.TrimEnd(trimChars);
            }
            catch (TimeoutException)
            {
                this.ComportInput = "!timeout";
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (this.listView1.SelectedItems.Count == 0)
            {
                MessageBox.Show("No runs selected", "Error");
                return;
            }
            string text = this.listView1.SelectedItems[0].SubItems[0].Text;
            int num = int.Parse(text);
            Form1.G_run_number = num;
            this.Close();
        }

        private void btn_save_selected_Click(object sender, EventArgs e)
        {
            int campressed = this.listView1.SelectedItems.Count;
            if (campressed == 0)
            {
                MessageBox.Show("No runs selected", "Error");
            }
            else
            {
                string text = this.listView1.SelectedItems[0].SubItems[0].Text;
                int num2 = int.Parse(text);
                int num3 = num2;
                int num6 = 0;
                for (int i = 0; i < campressed; i++)
                {
                    string str2 = this.listView1.SelectedItems[i].SubItems[6].Text;
                    int.TryParse(str2, out int num8);
                    num6 += num8;
                }
                if (campressed > 1)
                {
                    text = this.listView1.SelectedItems[campressed - 1].SubItems[0].Text;
                    num3 = int.Parse(text);
                }
                int num11 = num6 / 0x400;
                num11++;
                int num10 = (num11 * 10) / 0x37;
                string text2 = $"Save runs {num3} to {num2}, filesize: {num11}K, save time: {num10} (secs)";
                if (MessageBox.Show("Proceed?", text2, MessageBoxButtons.YesNoCancel) == DialogResult.Yes)
                {
                    Form1.G_first_run = num3;
                    Form1.G_last_run = num2;
                    Form1.progressLoadBytes = '\x0400' * num11;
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
            this.listView1.Location = new Point(12, 0x17);
            this.listView1.Name = "listView1";
            this.listView1.Size = new Size(0x30f, 0x1ba);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.btn_view_selected.Location = new Point(0x2bf, 0x1ea);
            this.btn_view_selected.Name = "btn_view_selected";
            this.btn_view_selected.Size = new Size(0x5c, 0x17);
            this.btn_view_selected.TabIndex = 1;
            this.btn_view_selected.Text = "View selected";
            this.btn_view_selected.UseVisualStyleBackColor = true;
            this.btn_view_selected.Click += new EventHandler(this.button1_Click);
            this.tb_flash_size.Enabled = false;
            this.tb_flash_size.Location = new Point(0x6a, 0x1d7);
            this.tb_flash_size.Name = "tb_flash_size";
            this.tb_flash_size.RightToLeft = RightToLeft.Yes;
            this.tb_flash_size.Size = new Size(0x4c, 20);
            this.tb_flash_size.TabIndex = 2;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(0x16, 0x1da);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x4e, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Flash size (MB)";
            this.tb_flash_used.Enabled = false;
            this.tb_flash_used.Location = new Point(0x6a, 0x1f1);
            this.tb_flash_used.Name = "tb_flash_used";
            this.tb_flash_used.RightToLeft = RightToLeft.Yes;
            this.tb_flash_used.Size = new Size(0x4c, 20);
            this.tb_flash_used.TabIndex = 4;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0x16, 500);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x3a, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Flash used";
            this.btn_save_selected.Location = new Point(0x24f, 0x1ea);
            this.btn_save_selected.Name = "btn_save_selected";
            this.btn_save_selected.Size = new Size(0x5c, 0x17);
            this.btn_save_selected.TabIndex = 6;
            this.btn_save_selected.Text = "Save Selected";
            this.btn_save_selected.UseVisualStyleBackColor = true;
            this.btn_save_selected.Click += new EventHandler(this.btn_save_selected_Click);
            this.tb_Diags.Location = new Point(0x19, 0x21b);
            this.tb_Diags.Multiline = true;
            this.tb_Diags.Name = "tb_Diags";
            this.tb_Diags.ReadOnly = true;
            this.tb_Diags.ScrollBars = ScrollBars.Vertical;
            this.tb_Diags.Size = new Size(770, 0x38);
            this.tb_Diags.TabIndex = 7;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(0x16, 0x20b);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x25, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Status";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x327, 0x25a);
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
