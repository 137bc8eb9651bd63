namespace AC200Diagnostics
{
    partial class Form2
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.numTimeIncs = new System.Windows.Forms.NumericUpDown();
            this.numRPMinc = new System.Windows.Forms.NumericUpDown();
            this.numRPMmin = new System.Windows.Forms.NumericUpDown();
            this.numRPMmax = new System.Windows.Forms.NumericUpDown();
            this.timerLogDisplay = new System.Windows.Forms.Timer(this.components);
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
            this.label5 = new System.Windows.Forms.Label();
            this.tb_filter = new System.Windows.Forms.TextBox();
            this.cb_hub_temperature = new System.Windows.Forms.CheckBox();
            this.btn_options = new System.Windows.Forms.Button();
            this.cb_hub_voltage = new System.Windows.Forms.CheckBox();
            this.cb_hub_rpm = new System.Windows.Forms.CheckBox();
            this.cb_hub_dac = new System.Windows.Forms.CheckBox();
            this.cb_ac_temperature = new System.Windows.Forms.CheckBox();
            this.cb_ac_voltage = new System.Windows.Forms.CheckBox();
            this.cb_ac_rpm = new System.Windows.Forms.CheckBox();
            this.cb_ac_delta_rpm = new System.Windows.Forms.CheckBox();
            this.cb_ac_current = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.numTimeIncs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRPMinc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRPMmin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRPMmax)).BeginInit();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(1067, 87);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(55, 13);
            this.label4.TabIndex = 17;
            this.label4.Text = "Time units";
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(1067, 61);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 13);
            this.label3.TabIndex = 16;
            this.label3.Text = "RPM units";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(1067, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(51, 13);
            this.label2.TabIndex = 15;
            this.label2.Text = "Min RPM";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(1067, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(54, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Max RPM";
            // 
            // numTimeIncs
            // 
            this.numTimeIncs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numTimeIncs.Increment = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numTimeIncs.Location = new System.Drawing.Point(1127, 85);
            this.numTimeIncs.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numTimeIncs.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numTimeIncs.Name = "numTimeIncs";
            this.numTimeIncs.Size = new System.Drawing.Size(49, 20);
            this.numTimeIncs.TabIndex = 13;
            this.numTimeIncs.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numTimeIncs.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numTimeIncs.ValueChanged += new System.EventHandler(this.numTimeIncs_ValueChanged_1);
            // 
            // numRPMinc
            // 
            this.numRPMinc.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numRPMinc.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numRPMinc.Location = new System.Drawing.Point(1127, 59);
            this.numRPMinc.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numRPMinc.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numRPMinc.Name = "numRPMinc";
            this.numRPMinc.Size = new System.Drawing.Size(49, 20);
            this.numRPMinc.TabIndex = 12;
            this.numRPMinc.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numRPMinc.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
            // 
            // numRPMmin
            // 
            this.numRPMmin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numRPMmin.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numRPMmin.Location = new System.Drawing.Point(1127, 33);
            this.numRPMmin.Maximum = new decimal(new int[] {
            6000,
            0,
            0,
            0});
            this.numRPMmin.Name = "numRPMmin";
            this.numRPMmin.Size = new System.Drawing.Size(49, 20);
            this.numRPMmin.TabIndex = 11;
            this.numRPMmin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // numRPMmax
            // 
            this.numRPMmax.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numRPMmax.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numRPMmax.Location = new System.Drawing.Point(1127, 7);
            this.numRPMmax.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numRPMmax.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numRPMmax.Name = "numRPMmax";
            this.numRPMmax.Size = new System.Drawing.Size(49, 20);
            this.numRPMmax.TabIndex = 10;
            this.numRPMmax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numRPMmax.Value = new decimal(new int[] {
            5900,
            0,
            0,
            0});
            this.numRPMmax.ValueChanged += new System.EventHandler(this.numRPMmax_ValueChanged);
            // 
            // timerLogDisplay
            // 
            this.timerLogDisplay.Enabled = true;
            this.timerLogDisplay.Tick += new System.EventHandler(this.timerLogDisplay_Tick);
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.hScrollBar1.Location = new System.Drawing.Point(-2, 593);
            this.hScrollBar1.Maximum = 1000;
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new System.Drawing.Size(1188, 19);
            this.hScrollBar1.TabIndex = 18;
            // 
            // vScrollBar1
            // 
            this.vScrollBar1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.vScrollBar1.Location = new System.Drawing.Point(1169, 140);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new System.Drawing.Size(17, 432);
            this.vScrollBar1.TabIndex = 19;
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(1069, 113);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(54, 13);
            this.label5.TabIndex = 21;
            this.label5.Text = "Filter level";
            // 
            // tb_filter
            // 
            this.tb_filter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tb_filter.Location = new System.Drawing.Point(1127, 110);
            this.tb_filter.Name = "tb_filter";
            this.tb_filter.Size = new System.Drawing.Size(30, 20);
            this.tb_filter.TabIndex = 22;
            this.tb_filter.Text = "2";
            this.tb_filter.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tb_filter.TextChanged += new System.EventHandler(this.tb_filter_TextChanged);
            // 
            // cb_hub_temperature
            // 
            this.cb_hub_temperature.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_hub_temperature.AutoSize = true;
            this.cb_hub_temperature.Checked = true;
            this.cb_hub_temperature.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_hub_temperature.Location = new System.Drawing.Point(1038, 173);
            this.cb_hub_temperature.Name = "cb_hub_temperature";
            this.cb_hub_temperature.Size = new System.Drawing.Size(119, 17);
            this.cb_hub_temperature.TabIndex = 23;
            this.cb_hub_temperature.Text = "Hub Temperature C";
            this.cb_hub_temperature.UseVisualStyleBackColor = true;
            this.cb_hub_temperature.Visible = false;
            // 
            // btn_options
            // 
            this.btn_options.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_options.Location = new System.Drawing.Point(1072, 136);
            this.btn_options.Name = "btn_options";
            this.btn_options.Size = new System.Drawing.Size(94, 23);
            this.btn_options.TabIndex = 24;
            this.btn_options.Text = "Show Select";
            this.btn_options.UseVisualStyleBackColor = true;
            this.btn_options.Click += new System.EventHandler(this.btn_options_Click);
            // 
            // cb_hub_voltage
            // 
            this.cb_hub_voltage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_hub_voltage.AutoSize = true;
            this.cb_hub_voltage.Checked = true;
            this.cb_hub_voltage.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_hub_voltage.Location = new System.Drawing.Point(1038, 196);
            this.cb_hub_voltage.Name = "cb_hub_voltage";
            this.cb_hub_voltage.Size = new System.Drawing.Size(85, 17);
            this.cb_hub_voltage.TabIndex = 25;
            this.cb_hub_voltage.Text = "Hub Voltage";
            this.cb_hub_voltage.UseVisualStyleBackColor = true;
            this.cb_hub_voltage.Visible = false;
            // 
            // cb_hub_rpm
            // 
            this.cb_hub_rpm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_hub_rpm.AutoSize = true;
            this.cb_hub_rpm.Checked = true;
            this.cb_hub_rpm.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_hub_rpm.Location = new System.Drawing.Point(1038, 219);
            this.cb_hub_rpm.Name = "cb_hub_rpm";
            this.cb_hub_rpm.Size = new System.Drawing.Size(73, 17);
            this.cb_hub_rpm.TabIndex = 26;
            this.cb_hub_rpm.Text = "Hub RPM";
            this.cb_hub_rpm.UseVisualStyleBackColor = true;
            this.cb_hub_rpm.Visible = false;
            // 
            // cb_hub_dac
            // 
            this.cb_hub_dac.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_hub_dac.AutoSize = true;
            this.cb_hub_dac.Checked = true;
            this.cb_hub_dac.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_hub_dac.Location = new System.Drawing.Point(1038, 242);
            this.cb_hub_dac.Name = "cb_hub_dac";
            this.cb_hub_dac.Size = new System.Drawing.Size(71, 17);
            this.cb_hub_dac.TabIndex = 27;
            this.cb_hub_dac.Text = "Hub DAC";
            this.cb_hub_dac.UseVisualStyleBackColor = true;
            this.cb_hub_dac.Visible = false;
            // 
            // cb_ac_temperature
            // 
            this.cb_ac_temperature.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_ac_temperature.AutoSize = true;
            this.cb_ac_temperature.Checked = true;
            this.cb_ac_temperature.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_ac_temperature.Location = new System.Drawing.Point(1038, 279);
            this.cb_ac_temperature.Name = "cb_ac_temperature";
            this.cb_ac_temperature.Size = new System.Drawing.Size(113, 17);
            this.cb_ac_temperature.TabIndex = 28;
            this.cb_ac_temperature.Text = "AC Temperature C";
            this.cb_ac_temperature.UseVisualStyleBackColor = true;
            this.cb_ac_temperature.Visible = false;
            // 
            // cb_ac_voltage
            // 
            this.cb_ac_voltage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_ac_voltage.AutoSize = true;
            this.cb_ac_voltage.Checked = true;
            this.cb_ac_voltage.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_ac_voltage.Location = new System.Drawing.Point(1038, 302);
            this.cb_ac_voltage.Name = "cb_ac_voltage";
            this.cb_ac_voltage.Size = new System.Drawing.Size(79, 17);
            this.cb_ac_voltage.TabIndex = 29;
            this.cb_ac_voltage.Text = "AC Voltage";
            this.cb_ac_voltage.UseVisualStyleBackColor = true;
            this.cb_ac_voltage.Visible = false;
            // 
            // cb_ac_rpm
            // 
            this.cb_ac_rpm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_ac_rpm.AutoSize = true;
            this.cb_ac_rpm.Checked = true;
            this.cb_ac_rpm.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_ac_rpm.Location = new System.Drawing.Point(1038, 325);
            this.cb_ac_rpm.Name = "cb_ac_rpm";
            this.cb_ac_rpm.Size = new System.Drawing.Size(67, 17);
            this.cb_ac_rpm.TabIndex = 30;
            this.cb_ac_rpm.Text = "AC RPM";
            this.cb_ac_rpm.UseVisualStyleBackColor = true;
            this.cb_ac_rpm.Visible = false;
            // 
            // cb_ac_delta_rpm
            // 
            this.cb_ac_delta_rpm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_ac_delta_rpm.AutoSize = true;
            this.cb_ac_delta_rpm.Checked = true;
            this.cb_ac_delta_rpm.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_ac_delta_rpm.Location = new System.Drawing.Point(1038, 348);
            this.cb_ac_delta_rpm.Name = "cb_ac_delta_rpm";
            this.cb_ac_delta_rpm.Size = new System.Drawing.Size(93, 17);
            this.cb_ac_delta_rpm.TabIndex = 31;
            this.cb_ac_delta_rpm.Text = "AC delta RPM";
            this.cb_ac_delta_rpm.UseVisualStyleBackColor = true;
            this.cb_ac_delta_rpm.Visible = false;
            // 
            // cb_ac_current
            // 
            this.cb_ac_current.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_ac_current.AutoSize = true;
            this.cb_ac_current.Checked = true;
            this.cb_ac_current.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_ac_current.Location = new System.Drawing.Point(1038, 371);
            this.cb_ac_current.Name = "cb_ac_current";
            this.cb_ac_current.Size = new System.Drawing.Size(77, 17);
            this.cb_ac_current.TabIndex = 32;
            this.cb_ac_current.Text = "AC Current";
            this.cb_ac_current.UseVisualStyleBackColor = true;
            this.cb_ac_current.Visible = false;
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1183, 609);
            this.Controls.Add(this.cb_ac_current);
            this.Controls.Add(this.cb_ac_delta_rpm);
            this.Controls.Add(this.cb_ac_rpm);
            this.Controls.Add(this.cb_ac_voltage);
            this.Controls.Add(this.cb_ac_temperature);
            this.Controls.Add(this.cb_hub_dac);
            this.Controls.Add(this.cb_hub_rpm);
            this.Controls.Add(this.cb_hub_voltage);
            this.Controls.Add(this.btn_options);
            this.Controls.Add(this.cb_hub_temperature);
            this.Controls.Add(this.tb_filter);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.vScrollBar1);
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numTimeIncs);
            this.Controls.Add(this.numRPMinc);
            this.Controls.Add(this.numRPMmin);
            this.Controls.Add(this.numRPMmax);
            this.Name = "Form2";
            this.Text = "View Log File";
            this.Load += new System.EventHandler(this.Form2_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numTimeIncs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRPMinc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRPMmin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRPMmax)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numTimeIncs;
        private System.Windows.Forms.NumericUpDown numRPMinc;
        private System.Windows.Forms.NumericUpDown numRPMmin;
        private System.Windows.Forms.NumericUpDown numRPMmax;
        private System.Windows.Forms.Timer timerLogDisplay;
        private System.Windows.Forms.HScrollBar hScrollBar1;
        private System.Windows.Forms.VScrollBar vScrollBar1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tb_filter;
        private System.Windows.Forms.CheckBox cb_hub_temperature;
        private System.Windows.Forms.Button btn_options;
        private System.Windows.Forms.CheckBox cb_hub_voltage;
        private System.Windows.Forms.CheckBox cb_hub_rpm;
        private System.Windows.Forms.CheckBox cb_hub_dac;
        private System.Windows.Forms.CheckBox cb_ac_temperature;
        private System.Windows.Forms.CheckBox cb_ac_voltage;
        private System.Windows.Forms.CheckBox cb_ac_rpm;
        private System.Windows.Forms.CheckBox cb_ac_delta_rpm;
        private System.Windows.Forms.CheckBox cb_ac_current;
    }
}
