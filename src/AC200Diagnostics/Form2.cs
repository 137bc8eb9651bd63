/*
 * Reads a binary controller log, rewrites it into a filtered temporary copy, and charts the
 * decoded records against time on a scrollable, gap-compressed axis. Unpack_firsttime decodes the
 * original file through ee_getc and Unpack_get_next_entry2, collapses long stretches of
 * near-identical records into GAP_START/GAP_END checkpoint pairs via PackAndWriteEntry2, then
 * Unpack_open2 swaps the temporary file in as the input stream. Gap_CreateTable2 and the other
 * Gap_ helpers turn those pairs into tables that map log ticks to pixels and label the columns.
 * Form1_Paint drives everything on each repaint: it redoes the first pass when the filter or time
 * unit changed, seeks to the first record at the scrolled start time, and draws each record's
 * traces. All decoding shares the 32-byte M8 buffers and the ee_getc_pos cursor, so the order of
 * reads and buffer copies matters.
 */
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace AC200Diagnostics
{
    public partial class Form2 : Form
    {
        /// <summary>
        /// Page buffer for ee_getc: holds the EELOG_PAGESIZE-byte page numbered ee_getc_page of the
        /// input stream; a partially read page is padded with FLASH_EOF.
        /// </summary>
        byte[] eeBuff = new byte[EELOG_PAGESIZE];
        /// <summary>
        /// Output staging buffer for ee_putc; flushed to BinaryStreamOut when full and once more by
        /// Unpack_open2.
        /// </summary>
        byte[] eeBuffOut = new byte[EELOG_PAGESIZE];

        /// <summary>
        /// Raw bytes of a diagnostics record, read by eelog_check_diags_rec and decoded by
        /// UnpackDiagsRec.
        /// </summary>
        byte[] DiagsBuff = new byte[DIAGS_LONG_LEN];
        byte[] temp4Buff = new byte[4];
        /// <summary>
        /// Holds one START or TIMEOUT checkpoint payload: two-byte run number, ticks_per_log,
        /// wrap_cnt, then the 32 M8 bytes, as split by GetCheckpointData2.
        /// </summary>
        byte[] CheckpointBuff = new byte[CHECKPOINT_PKT_SIZE];
        /// <summary>
        /// Absolute byte position of the next ee_getc read; page and in-page offset are derived
        /// from it, so assigning it is how callers seek.
        /// </summary>
        int ee_getc_pos;
        /// <summary>
        /// Position at the start of the entry most recently begun by Unpack_get_next_entry.
        /// </summary>
        int ee_getc_pos_save;
        /// <summary>
        /// Decoded header of the last START or TIMEOUT checkpoint; run is compared with Data_run to
        /// decide whether a later START continues the same run.
        /// </summary>
        public struct Log_checkpoint_T
        {
            public int run;
            public byte ticks_per_log;
            public byte wrap_cnt;
            public byte type;
            public byte[] m8_data;
        };
        Log_checkpoint_T Log_checkpoint;

        /// <summary>
        /// Delta decoding patches only the bytes an entry lists, so this buffer must keep the
        /// previous record's values between reads; bytes 0-3 hold the log tick count.
        /// </summary>
        byte[] M8Data = new byte[M8_SIZE];       // current m8 data
        /// <summary>
        /// Snapshot restored by B64_restore_data so Form1_Paint can restart decoding at
        /// G_time_start_pos with the right state.
        /// </summary>
        byte[] M8SaveData = new byte[M8_SIZE];   // m8 data saved for previous run
        /// <summary>
        /// Scratch copy taken before each read while searching for the start entry; promoted into
        /// M8SaveData only when that entry is still earlier than the start time.
        /// </summary>
        byte[] M8TempData = new byte[M8_SIZE];   // 
        byte[] M8DataOut = new byte[M8_SIZE];    // m8 data for write
        /// <summary>
        /// Baseline that PackAndWriteEntry diffs against; it must mirror what a reader of the
        /// output file would hold in M8Data, so checkpoint writes reset it too.
        /// </summary>
        byte[] M8SaveDataOut = new byte[M8_SIZE];// saved M8 data for write

        /// <summary>
        /// Page currently in eeBuff; -1 means none, forcing the next ee_getc to seek and read.
        /// </summary>
        int ee_getc_page = -1;
        td_stats d_r;
        const int EELOG_START_POS = 0;
        const int EELOG_PAGESIZE = 1024;

        /// <summary>
        /// Entry markers of the log format: ESCAPE1 opens a checkpoint, ESCAPE2 must follow it, the
        /// option byte names the checkpoint type, and ESCAPE3 closes it.
        /// </summary>
        const int EELOG_C_ESCAPE1 = 254;
        const int EELOG_C_ESCAPE2 = 123;
        const int EELOG_C_ESCAPE3 = 125;
        /// <summary>
        /// A byte of 255 where an entry would start ends the log; ee_getc also returns it on a
        /// failed read and ee_getc_read_buffer pads short pages with it.
        /// </summary>
        const int FLASH_EOF = 255;
        /// <summary>
        /// Checkpoint types. START, TIMEOUT and DIAGS are handled on reading; START2, GAP_START and
        /// GAP_END are the types PackAndWriteEntry2 writes into the temporary file.
        /// </summary>
        const int EELOG_C_CHECKPOINT_START = 1;
        const int EELOG_C_CHECKPOINT_TIMEOUT = 2;
        const int EELOG_C_CHECKPOINT_DIAGS = 3;
        const int EELOG_C_CHECKPOINT_START2 = 10;
        const int EELOG_C_CHECKPOINT_GAP_START = 11;
        const int EELOG_C_CHECKPOINT_GAP_END = 12;
        /// <summary>
        /// Decoded form of one 32-byte M8 record, filled by UnpackData; the scaling of each field
        /// follows UnpackData, not the raw byte widths.
        /// </summary>
        public struct AC210_data_T
        {
            public int log_ticks;               // log ticks since start of run(units of 2 ms)
            public ushort actualspeed;
            public ushort setspeed;
            public ushort current;
            public ushort sys_state;
            public byte control_state;
            public byte run_state;
            public byte motor_drive_state;
            public byte pwm_val;
            public byte manual_keys;
            public byte op_mode;
            public byte stops;
            public byte opencircuit;
            public byte overcurrent;
            public byte xoar_status;
            public byte throttle;
            public ushort voltage;
            public byte bl_dac0_v;
            public short bl_angle;
            public ushort bl_voltage;
            public byte bl_temperature;
            public byte bl_line_err_code;
            public byte bl_enc_rpm;
            public ushort deadband;
            public short ac_temperature;
            public byte bl_command;
            public byte bl_speed;
            public byte bl_flags;
            public byte rc_s_mode;
        };
        /// <summary>
        /// Record most recently decoded by UnpackData; Form1_Paint copies it to last_data so each
        /// segment runs from the previous to the current value.
        /// </summary>
        AC210_data_T data_rec;
        const int EELOG_END_CHAIN = -1;
        const int DIAGS_SHORT_LEN = 150;
        /// <summary>
        /// Number of bytes eelog_check_diags_rec reads for one diagnostics record.
        /// </summary>
        public const int DIAGS_LONG_LEN = 248;
        /// <summary>
        /// Value the first two bytes of a diagnostics record must hold for it to be accepted.
        /// </summary>
        public const int DIAGS_REC_CHECK_CODE = 12345;
        /// <summary>
        /// Bytes after the option byte of a START or TIMEOUT checkpoint, before ESCAPE3: 4 header
        /// bytes plus M8_SIZE.
        /// </summary>
        const int CHECKPOINT_PKT_SIZE = 36;
        /// <summary>
        /// Bits of bl_flags tested when Form1_Paint draws the hub flag and DAC bars.
        /// </summary>
        const int BL_NO_FEATHER_BIT = 0x80;
        const int BL_NOT_READY_BIT = 0x40;
        const int BL_MAN_CALIBRATE_COMPLETE_BIT = 0x20;
        const int BL_MOTOR_ENABLED_BIT = 0x10;

        /// <summary>
        /// Static streams: the input switches from the original log to the temporary file in
        /// Unpack_open2, and the output writes that temporary file.
        /// </summary>
        public static BinaryReader BinaryStreamIn;
        public static BinaryWriter BinaryStreamOut;
        int checkpoint_out_count;
        
        /// <summary>
        /// Tick count carried by the last TIMEOUT checkpoint.
        /// </summary>
        int Checkpoint_ltick;
        /// <summary>
        /// Added to the ticks in M8Data2 by Unpack_get_next_entry2; set from the ticks just before
        /// a repeated START of the same run, so ticks keep rising across restarts.
        /// </summary>
        int Data_tick_offset;
        /// <summary>
        /// Copy of Data_tick_offset taken with the saved read position, so a rewind in
        /// Unpack_firsttime restores both together.
        /// </summary>
        int Data_tick_offset_save;

        int Data_checkpoint_start_count;
        /// <summary>
        /// Number of records read in the last pass over the file.
        /// </summary>
        int Data_drecs = 0;
        float Data_start_time;
        float Data_finish_time;
        /// <summary>
        /// Column labels in log-time units produced by Gap_make_time_tbl and read by index in the
        /// time-axis loop of Form1_Paint.
        /// </summary>
        int[] Gap_time_tbl = new int[50];
        /// <summary>
        /// Per-gap time removed from the x axis and the tick at which it takes effect, built by
        /// Gap_make_adj_tbl and summed in Gap_XfromLogTicks.
        /// </summary>
        int[] Gap_adj_tbl = new int[50];
        int[] Gap_lticks_tbl = new int[50];

        const float TICKS_PER_LOG = 5f;
        const float TIME_PER_TICK = 2f;

        int Filter_check_ticks;
        /// <summary>
        /// Input position saved at the start of each group in Unpack_firsttime; the rewind target
        /// when the group is re-read for writing.
        /// </summary>
        int ee_getc_pos_save_in;

        /// <summary>
        /// Number of axis columns for the whole run, and that number less the columns hidden by
        /// gaps; both set at the end of Unpack_firsttime.
        /// </summary>
        int Time_cols;
        int Filtered_cols;

        /// <summary>
        /// Copy of M8Data whose ticks include Data_tick_offset; this is the record that the first
        /// pass compares and writes.
        /// </summary>
        private byte[] M8Data2 = new byte[M8_SIZE];       // current m8 data
        /// <summary>
        /// M8Data2 as it stood at the start of the current group; its ticks are the lower end of a
        /// possible gap.
        /// </summary>
        byte[] M8SaveData2In = new byte[M8_SIZE];   // m8 data saved for previous run
        /// <summary>
        /// M8Data at the start of the current group; Compare_m8_recs_equal measures later records
        /// against it.
        /// </summary>
        byte[] M8SaveDataIn = new byte[M8_SIZE];   // m8 data saved for previous run
        /// <summary>
        /// The record preceding the one being handled, used as the body of the GAP_START and
        /// GAP_END checkpoints.
        /// </summary>
        byte[] M8PrevDataIn = new byte[M8_SIZE];   // m8 data saved for previous run
        /// <summary>
        /// Run number from the first START checkpoint; a later START with a different run ends the
        /// first pass.
        /// </summary>
        int Data_run;
        /// <summary>
        /// Elapsed-tick threshold above which a stretch is collapsed into a gap; reset to ten
        /// columns in Unpack_firsttime.
        /// </summary>
        int Filter_ticks = 500;

        /// <summary>
        /// Log ticks per axis column, from G_time_inc; with the default time unit of 100 and 2 time
        /// units per log tick this is 50.
        /// </summary>
        int Ticks_per_col = 50;   // decides GUI W_inc
        const int I_TIME_PER_TICK = 2; // 2 ms period
        /// <summary>
        /// Gap_lo and Gap_hi hold the start and end ticks of each gap read back from the temporary
        /// file, in file order.
        /// </summary>
        const int GAP_TBL_SIZE = 4000;
        int[] Gap_lo = new int[GAP_TBL_SIZE];
        int[] Gap_hi = new int[GAP_TBL_SIZE];
        /// <summary>
        /// Number of gaps in the tables; -1 means the tables must be rebuilt, which Form1_Paint
        /// checks before drawing.
        /// </summary>
        int Gap_max = -1;
        int Gap_start_pos;
        /// <summary>
        /// Ticks of the first and last record in the temporary file.
        /// </summary>
        int Gap_first_tick;
        int Gap_last_tick;
        /// <summary>
        /// Axis columns left after gaps are removed; becomes the horizontal scroll bar's maximum.
        /// </summary>
        int Gap_units;
        /// <summary>
        /// Index of the first gap at or right of the left edge, and how many gap columns lie left
        /// of it, as set by Gap_Set_X02.
        /// </summary>
        int Gap_start_ix;
        int Gap_ix;
        int Gap_offset_units;
        /// <summary>
        /// Time and tick at the left edge of the plot for the current scroll position.
        /// </summary>
        int Gap_X0_time;
        int Gap_X0_lticks;

        /// <summary>
        /// Number of entries in Gap_adj_tbl and Gap_lticks_tbl.
        /// </summary>
        int Gap_adj_max;
        /// <summary>
        /// Iterator state for Gap_get_next_time2: the gap it is approaching, columns since the last
        /// jump, and the last label time.
        /// </summary>
        int Gap_current_ix;
        int Gap_current_offset_units;
        int Gap_last_time;
        int Gap_start_units;

        /// <summary>
        /// Temporary file holding the filtered log; created by Unpack_open and reopened for reading
        /// by Unpack_open2.
        /// </summary>
        string adj_filename = "./AMDiags.tmp";
        /// <summary>
        /// Set while the original log and temporary file are open from Unpack_open; cleared in
        /// Form1_Paint to force a fresh first pass.
        /// </summary>
        bool binary_open = false;

        /// <summary>
        /// When set, explicit tick values not above Log_check_lticks are raised to it by
        /// Unpack_get_next_entry; Unpack_firsttime and Unpack_open2 both clear it.
        /// </summary>
        bool adjust_mode = false;
        /// <summary>
        /// Ticks of the last decoded entry; reset to 0 by checkpoints handled in
        /// Unpack_handle_escape.
        /// </summary>
        int Log_check_lticks;

        /// <summary>
        /// Option byte of the last checkpoint read.
        /// </summary>
        byte Escape_option;
        /// <summary>
        /// Entry pair format: low 7 bits are a 1-based byte index into M8, the high bit marks the
        /// last pair of the entry. Example: 0x86 writes M8 byte 5 and ends the entry.
        /// </summary>
        const byte M8_HIBIT = 0x80;
        const byte M8_OFFSET_MASK = 0x7F;

        /// <summary>
        /// Consecutive entries that advanced the ticks implicitly.
        /// </summary>
        byte Cnt_no_lticks;

        const int M8_SIZE = 32;

        /// <summary>
        /// Start time of the last positioning pass and the file position of the entry just before
        /// it; -1 forces a search from the beginning.
        /// </summary>
        float G_time_start = -1;
        int G_time_start_pos = -1;
        /// <summary>
        /// Column width in time units, from numTimeIncs; it drives Ticks_per_col, the gap tables
        /// and the axis labels.
        /// </summary>
        float G_time_inc = 100;
        /// <summary>
        /// Time units per log tick: 2 until Gap_CreateTable2 sets it to ticks_per_log times
        /// I_TIME_PER_TICK.
        /// </summary>
        int G_int_time_per_log_tick = 2;

        /// <summary>
        /// Active filter level and the level typed into tb_filter; a difference makes Form1_Paint
        /// redo the first pass. 0 keeps every record, 1 collapses long pauses between consecutive
        /// records, 2 also collapses runs of near-equal records.
        /// </summary>
        int G_filter_val = 2;
        int G_new_filter_val = 2;
        /// <summary>
        /// Values last labelled by DisplayStops; reset at the start of each paint so each caption
        /// appears once where its state begins.
        /// </summary>
        int Last_op_mode = -1;
        int Last_man_fine_coarse = 0;
        int Last_man_feather = 0;
        int Last_xoar_status = 0;
        bool Last_fine_stop = false;
        bool Last_coarse_stop = false;
        bool Last_feather_stop = false;
        bool Last_open_circuit = false;
        bool Last_over_current = false;

        /// <summary>
        /// motor_drive_state values that DisplayPWMbar colours.
        /// </summary>
        const int MD_FEATHER = 0;
        const int MD_FEATHER_REVERSE = 1;
        const int MD_IDLE = 2;
        const int MD_FINER = 3;
        const int MD_COARSER = 4;
        const int MD_BETA = 5;
        const int MD_BETA_HOLD = 6;
        const int MD_BETA_EXIT = 7;
        const int MD_FINE_BRAKE = 8;
        const int MD_COARSE_BRAKE = 9;

        /// <summary>
        /// Mode colours indexed by op_mode; Ini_transparent_colors replaces the eight entries with
        /// translucent versions of COLOR_T.
        /// </summary>
        Brush[] BRUSH_MODE = {
            Brushes.White,
            Brushes.Orange,
            Brushes.LightBlue,
            Brushes.PaleGreen,
            Brushes.Yellow,
            Brushes.Pink,
            Brushes.Violet,
            Brushes.Gray};
        Color[] COLOR_T = {
            Color.Gray,
            Color.Orange,
            Color.LightBlue,
            Color.PaleGreen,
            Color.Yellow,
            Color.Pink,
            Color.Violet,
            Color.White,
        };

        /// <summary>
        /// Mode names indexed by op_mode, in the order of the MODE_ constants.
        /// </summary>
        readonly string[] NAME_T = {
            "Manual",
            "Feather",
            "Hold",
            "Cruise",
            "Climb",
            "Takeoff",
            "Reverse",
            "Start",
        };
        /// <summary>
        /// True until the first pass has run; set again when the filter level or time unit changes.
        /// </summary>
        bool First_time = true;

        /// <summary>
        /// Bits of manual_keys.
        /// </summary>
        const int MKEY_FEATHER = 0x01;
        const int MKEY_COARSE = 0x02;
        const int MKEY_FINE = 0x04;

        const int MODE_MANUAL = 0;
        const int MODE_FEATHER = 1;
        const int MODE_HOLD = 2;
        const int MODE_CRUISE = 3;
        const int MODE_CLIMB = 4;
        const int MODE_TAKEOFF = 5;
        const int MODE_REVERSE = 6;
        const int MODE_STARTUP = 7;

        /// <summary>
        /// Highest xoar_status with an entry in StatusDesc; larger values show as an unknown error.
        /// </summary>
        const int XSTATUS_DESC_MAX = 24;
        readonly string[] StatusDesc = {
          "Idle", // 0XSTATUS_IDLE
          "Pitch decreasing",   // 1
          "Pitch increasing",   // 2
          "Pitch increasing in feather",    // 3
          "No speed signal",    // 4
          "Fine pitch limit",   // 5
          "Coarse pitch limit", // 6
          "Feather pitch limit",    // 7
          "Driving at fine pitch limit",    // 8
          "Driving at coarse pitch limit",  // 9
          "Driving at feather pitch limit", // 10
          "Beta mode engage (step 1)",  // 11
          "Fine pitch limit override (Beta option)",    // 12
          "Coarse pitch limit override (Feather option)",   // 13
          "Over-current while pitch decreasing",    // 14
          "Over-current while pitch increasing",    // 15
          "Over-current while pitch increasing in feather",  // 16
          "Open circuit failure",   // 17
          "Controller software fault",  // 18
          "Pitch decreasing in reverse", // 19
          "In reverse zone",    // 20
          "Driving at reverse pitch limit", // 21
          "Reverse pitch limit",    // 22
          "Slipring error while pitch decreasing",  // 23
          "Slipring error while pitch increasing"   // 24
        };

        Pen redPen = new Pen(Color.Red, 2);
        Pen bluePen = new Pen(Color.Blue, 2);
        Pen greenPen = new Pen(Color.Green, 2);

        /// <summary>
        /// Texts for bl_line_err_code 1 to 5; Form1_Paint handles codes 21, 22, 31 and 32
        /// separately.
        /// </summary>
        readonly string[] Line_err_codes = {
            "",                     // LR_null
            "Missing header",       // LR_missing_header
            "Pkt length < 4",       // LR_pkt_len_lo
            "Short pkt checksum error",    // LR_short_pkt_checksum
            "Pkt length < 8",       // LR_long_pkt_len
            "Long pkt checksum error"  // LR_long_pkt_checksum
        };
       
        /// <summary>
        /// Brushes made by Ini_transparent_colors for DisplayStops; the null check on Green_Brush
        /// in Form1_Paint makes them be created only once.
        /// </summary>
        System.Drawing.Brush Green_Brush;
        System.Drawing.Brush Yellow_Brush;
        System.Drawing.Brush Orange_Brush;
        System.Drawing.Brush Red_Brush;
        System.Drawing.Brush Blue_Brush;

        /// <summary>
        /// Whether the trace checkboxes are shown, toggled by btn_options.
        /// </summary>
        bool Show_options = false;

        /// <summary>
        /// Allocates the checkpoint's M8 array, which the struct default leaves null.
        /// </summary>
        public Form2()
        {
            InitializeComponent();
            Log_checkpoint.m8_data = new byte[M8_SIZE];
        }

        /// <summary>
        /// Sets up painting and reads the takeoff rpm; the first paint then runs the first pass
        /// over the log.
        /// </summary>
        private void Form2_Load(object sender, EventArgs e)
        {
            // Double buffering with the manual Paint handler keeps the frequent timer-driven
            // repaints from flickering.
            this.DoubleBuffered = true;
            this.Paint += new PaintEventHandler(Form1_Paint);
            // Bytes 6-7 of Form1.ParamBuff seed the rpm scale: the first paint sets numRPMmax 200
            // above this value and then clears it.
            Takeoff_RPM = GetUInt16(Form1.ParamBuff, 6);
            Ini_brushes_and_pens();
        }

        private void memset(byte[] b_array, byte value, int len)
        {
            for (int i = 0; i < len; i++)
                b_array[i] = value;
        }

        /// <summary>
        /// Reports a decode inconsistency in a message box; it does not stop the caller, so each
        /// caller decides whether to return.
        /// </summary>
        void DebugAbort(string emsg)
        {
            MessageBox.Show(emsg, "DebugAbort");
        }
       
        /// <summary>
        /// These three helpers keep decoder state while Form1_Paint searches for its start entry:
        /// save before a read, commit when the entry is still too early, restore to resume from the
        /// committed position.
        /// </summary>
        void B64_save_data_to_temp()
        {
            Array.Copy(M8Data, M8TempData, M8_SIZE);
        }
        void B64_save_data_from_temp()
        {
            Array.Copy(M8TempData, M8SaveData, M8_SIZE);
        }
        void B64_restore_data()
        {
            Array.Copy(M8SaveData, M8Data, M8_SIZE);
        }

        /// <summary>
        /// Reads the CHECKPOINT_PKT_SIZE bytes after a START or TIMEOUT option byte, splits the
        /// header into Log_checkpoint and loads the 32-byte snapshot into M8Data, so decoding
        /// restarts from a full record.
        /// </summary>
        void GetCheckpointData2(int ifrom)
        {
            byte rv;
            int i;
            for (i = 0; i < CHECKPOINT_PKT_SIZE; i++)
            {
                CheckpointBuff[i] = ee_getc();
            }
            Log_checkpoint.run = GetUInt16(CheckpointBuff, 0);
            Log_checkpoint.ticks_per_log = CheckpointBuff[2];
            Log_checkpoint.wrap_cnt = CheckpointBuff[3];
            Log_checkpoint.type = (byte)ifrom;
            Array.Copy(CheckpointBuff, 4, M8Data, 0, M8_SIZE);
            // A TIMEOUT sets the tick rate only if nothing has yet set it; a START always resets
            // it.
            if (ifrom == EELOG_C_CHECKPOINT_TIMEOUT)
            {
                Checkpoint_ltick = GetInt32(M8Data, 0);
                if (G_ticks_per_log == 0)
                {
                    G_ticks_per_log = Log_checkpoint.ticks_per_log;
                    G_time_per_log_tick = G_ticks_per_log * TIME_PER_TICK;
                }
            }
            if (ifrom == EELOG_C_CHECKPOINT_START)
            {
                G_ticks_per_log = Log_checkpoint.ticks_per_log;
                G_time_per_log_tick = G_ticks_per_log * TIME_PER_TICK;
            }
            // The payload must be followed by ESCAPE3; a mismatch is reported but decoding carries
            // on from the next byte.
            rv = ee_getc();
            if (rv != EELOG_C_ESCAPE3)
            {
                DebugAbort("DisplayCheckpointData:Expecting ESCAPE3");
            }
        }

        /// <summary>
        /// First pass over the log: opens both files and builds the temporary copy that all later
        /// reads use.
        /// </summary>
        public void Unpack_get_next_ini()
        {
            Unpack_open();
            Unpack_firsttime();
        }

        int GetLogTicksFromData()
        {
            int log_ticks = data_rec.log_ticks;
            return log_ticks;
        }
        /// <summary>
        /// Converts the current record's ticks to time with G_time_per_log_tick, which is the
        /// checkpoint's ticks_per_log times TIME_PER_TICK. Example: 5 ticks per log gives 10, so
        /// 1000 ticks is 10000.
        /// </summary>
        float GetTimeFromData()
        {
            float log_ticks = GetLogTicksFromData();
            float time = log_ticks * G_time_per_log_tick;
            return time;
        }

        /// <summary>
        /// Rewinds decoding to the start of the current input stream.
        /// </summary>
        void Unpack_position_ini()
        {
            ee_getc_pos = EELOG_START_POS;
            adj_tick_offset = 0;
            adj_last_ticks = 0;
            BinaryStreamIn.BaseStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Decides whether the newest record (M8Data2) is close enough to the group's reference
        /// (M8SaveDataIn) to be folded into a gap.
        /// </summary>
        bool Compare_m8_recs_equal()
        {
            ushort m8_timep1 = GetUInt16(M8SaveDataIn, 4);
            ushort m8_timep2 = GetUInt16(M8Data2, 4);
            // Actual speed must stay within 50 either way; the subtraction happens in int, so a
            // reference below 50 does not wrap. Example: reference 2400 accepts 2350 to 2450.
            if ((m8_timep2 > (m8_timep1 + 50)) || (m8_timep2 < (m8_timep1 - 50)))
            {
                return false;
            }
            // Byte 22, which UnpackData reads as bl_voltage, gates the looser checks: when it is
            // non-zero, current may differ by up to 3 and bytes 8, 9 and 22 to 24 are ignored
            // below.
            byte m8_opmode2 = M8Data2[22];
            if (m8_opmode2 != 0)
            {
                ushort curr1 = GetUInt16(M8SaveDataIn, 8);
                ushort curr2 = GetUInt16(M8Data2, 8);
                if (Math.Abs(curr1 - curr2) > 3)
                {
                    return false;
                }
            }
            // Byte 12 is op_mode in UnpackData; when both records have 0 there, the setspeed bytes
            // 6 and 7 are skipped as well, otherwise comparison starts at byte 6.
            byte last_m8p1 = M8SaveDataIn[12];
            byte last_m8p2 = M8Data2[12];
            int can_skip_start = 6;
            int k;
            if (last_m8p1 == 0)
            {
                if (last_m8p2 == last_m8p1)
                {
                    can_skip_start = 8;
                }
            }
            // Any other differing byte from can_skip_start to 31, except byte 19, ends the group.
            for (k = can_skip_start; k < M8_SIZE; k++)
            {
                byte m8p1 = M8SaveDataIn[k];
                byte m8p2 = M8Data2[k];
                if (m8p1 != m8p2)
                {
                    if (k == 19)    // DAC0_V may vary
                    {
                        continue;
                    }
                    if (m8_opmode2 != 0)
                    {
                        switch (k)
                        {
                            case 8:     // current, 9:current
                            case 9:
                            case 22:    // BL_VOLTAGE
                            case 23:    // BL_TEMP
                            case 24:    // BL_LINE_ERR
                                continue;
                        }
                    }
                    return false;

                }
            }
            return true;
        }

        void mh_break()
        {
        }

        /// <summary>
        /// Builds the temporary file: reads the original log group by group, writes short stretches
        /// unchanged, and replaces each long stretch with GAP_START and GAP_END checkpoints around
        /// the records that border it, then switches the input to that file. Every write goes
        /// through PackAndWriteEntry2, which requires rising ticks, so gap checkpoints must sit
        /// strictly between the ticks of the records around them.
        /// </summary>
        void Unpack_firsttime()
        {
            Data_tick_offset = 0;
            Data_tick_offset_save = 0;
            Data_checkpoint_start_count = 0;
            adjust_mode = false;
            Data_drecs = 0;
            Unpack_position_ini();

            // Reads page 0 to check the first four bytes against the magic constant; when they
            // match, entries start at byte 2048, otherwise at byte 0.
            ee_getc_read_buffer();
            int magic_code = GetInt32(eeBuff, 0);
            bool magic_found = magic_code == 123456789; 
            if (!magic_found)
            {
                BinaryStreamIn.BaseStream.Seek(0, SeekOrigin.Begin);
                ee_getc_pos = 0;
            }
            else
            {
                BinaryStreamIn.BaseStream.Seek(2048, SeekOrigin.Begin);
                ee_getc_pos = 2048;
            }

            // Clearing the three buffers makes the first decode and the first comparison start
            // from zeros.
            Array.Clear(M8Data, 0, M8_SIZE);
            Array.Clear(M8Data2, 0, M8_SIZE);
            Array.Clear(M8SaveDataIn, 0, M8_SIZE);
            Check_ticks = 0;
            // The first entry is expected to be the START checkpoint; any other result abandons
            // the pass with both files closed.
            int rv = Unpack_get_next_entry2(0);
            if (rv != 0)
            {
                BinaryStreamIn.Close();
                BinaryStreamOut.Close();
                return;
            }
            Data_run = Log_checkpoint.run;
            // Writes the full first record as START2, giving the temporary file a complete
            // baseline for the delta entries that follow.
            PackAndWriteEntry2(EELOG_C_CHECKPOINT_START2);
            int log_ticks2, log_ticks;
            int loop_count;
            int drec = 0;
            int drec_table = 0;
            int drec_l = 0;
            int dm8;
            int gap_end_ticks;
            int gap_ticks_elapsed;

            // Ticks_per_col converts the column width to ticks and Filter_ticks is ten columns.
            // Example: G_time_inc 100 with 2 units per tick gives 50 and 500.
            int W_inc = (int)G_time_inc;
            Ticks_per_col = GetLogTicksFromTime(W_inc);
            Filter_ticks = Ticks_per_col * 10;
            Filter_check_ticks = 0;
            bool exitloop = false;
            for (dm8 = 0; ; dm8++)
            {
                if (exitloop) break;
                loop_count = 0;
                // Remember the group start, both the decoded buffers and the file position with
                // its tick offset, so the group can be replayed.
                Array.Copy(M8Data, M8SaveDataIn, M8_SIZE);  // save M8 for this tick 
                Array.Copy(M8Data2, M8SaveData2In, M8_SIZE);  // save M8 for this tick 
                ee_getc_pos_save_in = ee_getc_pos;
                Data_tick_offset_save = Data_tick_offset;
                int same_cnt = 0;
                // Reads records while they match the reference; the first non-matching record is
                // still counted in loop_count, so a group always ends with it. Levels 0 and 1 stop
                // after one record.
                while (true)    // Count same entries
                {
                    // A return of 1 means end of data and ends the outer loop after this group;
                    // other non-zero values end only this group.
                    rv = Unpack_get_next_entry2(0);
                    if (rv != 0)
                    {
                        if (rv == 1)
                            exitloop = true;
                        break;
                    }
                    drec++;
                    loop_count++;
                    if (G_filter_val != 2)
                    {
                        break;
                    }
                    if (!Compare_m8_recs_equal())
                        break;
                    same_cnt++;
                }
                // No record at all after the START means there is nothing to chart; both files are
                // closed and the pass ends early.
                if (drec == 0)
                {
                    BinaryStreamIn.Close();
                    BinaryStreamOut.Close();
                    return;
                }
                // An empty group means the stream ended right after the previous group.
                if (loop_count == 0)
                    break;
                // Span of the group in offset ticks, from its reference record to its last record.
                log_ticks2 = GetInt32(M8Data2, 0);
                log_ticks = GetInt32(M8SaveData2In, 0);
                int ticks_elapsed = log_ticks2 - log_ticks;
                if (!(ticks_elapsed > 0))
                {
                    DebugAbort("Unpack_firsttime:ticks_elapsed < 0");
                }
                // Short spans, or filter level 0, are copied as they are.
                if ((ticks_elapsed <= Filter_ticks) || (G_filter_val == 0))
                {
                    // Do not filter
                    if (loop_count == 1)
                    {
                        // With one record the decoded buffers already hold it, so it is written
                        // directly.
                        PackAndWriteEntry2(0);
                    }
                    else
                    {
                        // Several records: rewind to the group start and decode them again one at
                        // a time, because only the last one is still in the buffers.
                        ee_getc_pos = ee_getc_pos_save_in;
                        Array.Copy(M8SaveDataIn, M8Data, M8_SIZE);      // save M8 for this tick 
                        Array.Copy(M8SaveData2In, M8Data2, M8_SIZE);      // save M8 for this tick 
                        Data_tick_offset = Data_tick_offset_save;
                        int i;
                        for (i = 0; i < loop_count; i++)
                        {
                            rv = Unpack_get_next_entry2(0);
                            if (rv != 0)
                            {
                                DebugAbort("Unpack_firsttime:Unexpected eof");
                                return;
                            }
                            PackAndWriteEntry2(0);
                        }
                    }
                }
                else
                {
                    // Filter out entries
                    int gap_start_ticks = log_ticks + Ticks_per_col;
                    // Gap bounds are snapped to mid-column: the start is the middle of the column
                    // after the reference record, the end the middle of the column before the last
                    // record. Example: Ticks_per_col 50 with ticks 1020 and 2000 gives 1075 and
                    // 1975, hiding 18 columns.
                    gap_start_ticks = (gap_start_ticks / Ticks_per_col) * Ticks_per_col;
                    gap_start_ticks += Ticks_per_col / 2;

                    gap_end_ticks = log_ticks2 - Ticks_per_col;
                    gap_end_ticks = (gap_end_ticks / Ticks_per_col) * Ticks_per_col;
                    gap_end_ticks += Ticks_per_col / 2;

                    // The reference record becomes the body of both gap checkpoints, so the gap
                    // carries the values that held before it.
                    Array.Copy(M8SaveData2In, M8PrevDataIn, M8_SIZE);
                    // Single record: write GAP_START and GAP_END with the reference values at
                    // their snapped ticks, then the record itself with its own ticks.
                    if (loop_count == 1)    // only 1 valid entry between end offsets
                    {
                        Array.Copy(M8Data2, M8SaveData2In, M8_SIZE);
                        Array.Copy(M8PrevDataIn, M8Data2, M8_SIZE);
                        PutInt32(gap_start_ticks, M8Data2, 0);
                        PackAndWriteEntry2(EELOG_C_CHECKPOINT_GAP_START);
                        PutInt32(gap_end_ticks, M8Data2, 0);
                        PackAndWriteEntry2(EELOG_C_CHECKPOINT_GAP_END);
                        // Restores the new record after its buffer was borrowed for the two
                        // checkpoints.
                        Array.Copy(M8SaveData2In, M8Data2, M8_SIZE);
                        PackAndWriteEntry2(0);
                        // drec_table counts hidden columns; Filtered_cols subtracts it at the end.
                        gap_ticks_elapsed = (gap_end_ticks - gap_start_ticks) / Ticks_per_col;
                        drec_table += gap_ticks_elapsed;
                    }
                    else                // Several valid entries between gap end offsets
                    {
                        // Several records: replay the group, writing those before gap_start; the
                        // first record at or past it stops the replay and stays in the buffers.
                        int rsave_pos = ee_getc_pos;
                        ee_getc_pos = ee_getc_pos_save_in;
                        Array.Copy(M8SaveDataIn, M8Data, M8_SIZE);  // save M8 for this tick 
                        Array.Copy(M8SaveData2In, M8Data2, M8_SIZE);  // save M8 for this tick 
                        Data_tick_offset = Data_tick_offset_save;

                        for (int i = 0; i < loop_count; i++)
                        {
                            // Keeps the record before each read so it can serve as the GAP_START
                            // body.
                            Array.Copy(M8Data2, M8PrevDataIn, M8_SIZE);  // save M8 for this tick 
                            rv = Unpack_get_next_entry2(0);
                            if (rv != 0)
                            {
                                DebugAbort("Unpack_firsttime:Unexpected eof(2)");
                                return;
                            }
                            int log_ticks3 = GetInt32(M8Data2, 0);
                            if (log_ticks3 >= gap_start_ticks)
                            {
                                break;
                            }
                            else
                            {
                                PackAndWriteEntry2(0);
                            }
                        }
                        // Stash the current record, write GAP_START with the preceding values,
                        // then bring the current record back.
                        Array.Copy(M8Data, M8SaveDataIn, M8_SIZE);  // save M8 for this tick 
                        Array.Copy(M8Data2, M8SaveData2In, M8_SIZE);  // save M8 for this tick 
                        Array.Copy(M8PrevDataIn, M8Data2, M8_SIZE);
                        PutInt32(gap_start_ticks, M8Data2, 0);
                        PackAndWriteEntry2(EELOG_C_CHECKPOINT_GAP_START);
                       
                        Array.Copy(M8SaveDataIn, M8Data, M8_SIZE);  // save M8 for this tick 
                        Array.Copy(M8SaveData2In, M8Data2, M8_SIZE);
                        gap_ticks_elapsed = (gap_end_ticks - gap_start_ticks) / Ticks_per_col;
                        drec_table += gap_ticks_elapsed;
                        bool write_header = true;
                        // Continue the replay up to where the counting loop stopped: records
                        // inside the gap are skipped and counted in drec_l, and the first record
                        // past gap_end is preceded by a single GAP_END carrying the previous
                        // record's values.
                        while (true)
                        {
                            log_ticks2 = GetInt32(M8Data2, 0);
                            if (log_ticks2 > gap_end_ticks)
                            {
                                if (write_header)
                                {
                                    write_header = false;
                                    Array.Copy(M8Data2, M8SaveData2In, M8_SIZE);  // save M8 for this tick 
                                    Array.Copy(M8PrevDataIn, M8Data2, M8_SIZE);
                                    PutInt32(gap_end_ticks, M8Data2, 0);
                                    PackAndWriteEntry2(EELOG_C_CHECKPOINT_GAP_END);
                                    Array.Copy(M8SaveData2In, M8Data2, M8_SIZE);  // save M8 for this tick 
                                }
                                PackAndWriteEntry2(0);
                            }
                            else
                            {
                                drec_l++;
                            }
                            // rsave_pos is the position after the group's last record, so reaching
                            // it means the whole group has been replayed.
                            if (ee_getc_pos >= rsave_pos)
                                break;
                            Array.Copy(M8Data2, M8PrevDataIn, M8_SIZE);  // save M8 for this tick 
                            rv = Unpack_get_next_entry2(0);
                            if (rv != 0)
                            {
                                // End of data exactly at the group's end is normal; anywhere
                                // earlier it is reported.
                                if (ee_getc_pos >= rsave_pos)
                                    break;
                                DebugAbort("Unpack_firsttime:Unexpected eof(2)");
                                return;
                            }
                        }
                        // Checks that the replay consumed exactly the group and that GAP_END was
                        // written; the last record's ticks lie above gap_end by construction of
                        // the snapping, so it triggers the header.
                        if (rsave_pos != ee_getc_pos)
                        {
                            DebugAbort("Unpack_firsttime:save_ee_pos != ee_getc_pos");
                        }
                        if(write_header)
                        {
                            DebugAbort("Unpack_firsttime:write_header==true");
                        }
                    }
                }
            }
            // Finish: record totals, take the finish time from the last decoded record, work out
            // column counts rounded up, and reopen the temporary file as input.
            Data_drecs = drec;
            Data_start_time = 0;
            Data_finish_time = GetTimeFromData();
            int log_ticks_final = GetInt32(M8Data, 0);
            // Example: final ticks 4990 with 50 per column gives 100 columns.
            Time_cols = (log_ticks_final + Ticks_per_col - 1) / Ticks_per_col;
            Filtered_cols = Time_cols - drec_table;
            Unpack_open2();
        }

        /// <summary>
        /// Converts a time to log ticks by integer division, so fractions are dropped. Example: 100
        /// with 2 per tick gives 50.
        /// </summary>
        int GetLogTicksFromTime(int time_in_hundreths)
        {
            return time_in_hundreths / G_int_time_per_log_tick;
        }
        int GetTimeFromLogTicks(int log_ticks)
        {
            return log_ticks * G_int_time_per_log_tick;
        }

        /// <summary>
        /// Maps a log tick to a pixel: time since the left-edge tick, minus the time of gaps
        /// already passed, scaled so one G_time_inc spans G_X_unit pixels. Ticks left of the edge
        /// map to 0.
        /// </summary>
        float Gap_XfromLogTicks(int log_ticks)
        {
            int ticks_elapsed = log_ticks - Gap_X0_lticks;
            if (ticks_elapsed < 0)
                return 0;
            int adj = 0;
            int T = (int)G_time_inc;
            // Each gap whose end tick is at most log_ticks+1 removes its table time less one T,
            // which equals its column span. Example: 1900-100 = 1800, the 18 columns Gap_Set_X02
            // also skips for that gap.
            for (int i = 0; i < Gap_adj_max; i++)
            {
                int lticks = Gap_lticks_tbl[i];
                if ((log_ticks + 1) < lticks)
                    break;
                adj += Gap_adj_tbl[i];
                adj -= T;
            }
            int ms_elapsed = GetTimeFromLogTicks(ticks_elapsed);
            int ms_elapsed2 = ms_elapsed - adj;
            float pixels_elapsed = ms_elapsed2;
            // Example: tick 2400 with the left edge at tick 0, 2 units per tick and the gap above
            // gives 4800-1800 = 3000, so x = G_X0 + 30 columns of G_X_unit.
            float x = G_X0 + pixels_elapsed / G_time_inc * G_X_unit;
            return x;
        }

        /// <summary>
        /// Returns the next column label time. The first call returns the left-edge time; later
        /// calls add T until the next label would pass the start of the next gap, then jump to the
        /// first multiple of T after the gap's end. Gap tick values are doubled to get times.
        /// </summary>
        int Gap_get_next_time2()
        {
            int T = (int)G_time_inc;
            int T_ticks = GetLogTicksFromTime(T);
            if (Gap_ix == 0)
            {
                Gap_current_ix = Gap_start_ix;
                Gap_current_offset_units = Gap_offset_units;
                Gap_last_time = Gap_X0_time;
                Gap_current_offset_units++;
                Gap_ix++;
                return Gap_X0_time;
            }
            // Past the last gap the labels just keep stepping by T.
            if (Gap_current_ix == Gap_max)
            {
                Gap_current_offset_units++;
                Gap_last_time += T;
                return Gap_last_time;
            }
            int t = Gap_last_time + T;
            int gap_start_time = Gap_lo[Gap_current_ix] * 2;
            if (t <= gap_start_time)
            {
                // In valid section
                Gap_current_offset_units++;
                Gap_last_time += T;
                return Gap_last_time;
            }
            // In invalid gap
            int gap_end_time = Gap_hi[Gap_current_ix] * 2;
            // Example: T 100 and gap end tick 1975 give time 3950, which becomes (39+1)*100 =
            // 4000.
            int gap_end_time_u = ((gap_end_time / T) + 1) * T;
            t = gap_end_time_u;
            Gap_current_offset_units = 1;
            Gap_last_time = t;
            Gap_current_ix++;
            return Gap_last_time;
        }

        /// <summary>
        /// Fills 40 labels from the current left edge; Gap_ix 0 restarts the iterator.
        /// </summary>
        void Gap_make_time_tbl()
        {
            Gap_ix = 0;
            for (int i = 0; i < 40; i++)
            {
                Gap_time_tbl[i] = Gap_get_next_time2();
            }
        }

        /// <summary>
        /// Builds the per-gap adjustments used by Gap_XfromLogTicks, starting at the first gap
        /// right of the left edge and stopping after 50 gaps, the size of the tables.
        /// </summary>
        void Gap_make_adj_tbl()
        {
            Gap_adj_max = 0;
            int T = (int)G_time_inc;
            int T_ticks = GetLogTicksFromTime(T);
            int j;
            int k = Gap_max;

            // Skip start gaps
            int i = Gap_start_ix;
            int w;
            for (w = 0, j = i; j < Gap_max; j++)
            {
                if (w++ >= 50)
                    return;
                int gap_start = Gap_lo[j];
                int gap_start2 = gap_start / T_ticks;     // convert to unit index
                int gap_end = Gap_hi[j];
                int gap_end2 = gap_end / T_ticks;
                // Counts the gap in whole columns including both end columns. Example: T_ticks 50
                // and ticks 1075 to 1975 give units 21 to 39, 19 columns, time 1900.
                int n_units = gap_end2 - gap_start2;
                n_units += 1;
                int n_time = n_units * T;
                Gap_adj_tbl[Gap_adj_max] = n_time;
                Gap_lticks_tbl[Gap_adj_max] = gap_end;
                Gap_adj_max++;
            }
        }

        /// <summary>
        /// Turns a scroll position, counted in visible columns, into the left-edge tick and time.
        /// It walks the gaps in order, adding up their hidden columns, and stops at the first gap
        /// whose start column is still at or right of the position.
        /// </summary>
        void Gap_Set_X02(int gap_unit_ix)
        {
            int T = (int)G_time_inc;
            int T_ticks = GetLogTicksFromTime(T);
            int x = gap_unit_ix;
            int offset_units = 0;
            Gap_start_units = Gap_first_tick / T_ticks;      // start_units are units to left of X0
            for (int i = 0; i < Gap_max; i++)
            {
                int gap_start = Gap_lo[i];
                int gap_start2 = gap_start / T_ticks;     // convert to unit index
                int t = gap_start2 - Gap_start_units - offset_units;
                if (x <= t)
                {
                    Gap_start_ix = i;
                    Gap_offset_units = offset_units;
                    // Example: T_ticks 50, first tick 0, one gap over columns 21 to 39; position
                    // 10 stops at that gap and gives tick 500; position 30 passes it, adds 18 and
                    // gives (30+18)*50 = 2400.
                    Gap_X0_lticks = (x + offset_units + Gap_start_units) * T_ticks;
                    Gap_X0_time = Gap_X0_lticks * 2;
                    return;
                }
                int gap_end = Gap_hi[i];
                int gap_end2 = gap_end / T_ticks;
                int n_units = gap_end2 - gap_start2;
                if (n_units > 0)
                {
                    offset_units += n_units;
                }
            }
            // No gap lies to the right: the left edge is past the last one.
            Gap_start_ix = Gap_max;
            Gap_offset_units = offset_units;
            Gap_X0_lticks = (x + offset_units + Gap_start_units) * T_ticks;
            Gap_X0_time = Gap_X0_lticks * 2;
            //  .X0 is last gap end
        }

        /// <summary>
        /// Counts visible columns: the span from the first to the last tick's column, inclusive,
        /// less the columns inside gaps. Example: ticks 0 to 4990 with T_ticks 50 give 100 columns;
        /// one gap over 21 to 39 leaves 82.
        /// </summary>
        void Gap_GetTotalUnits2()
        {
            int T = (int)G_time_inc;
            int T_ticks = GetLogTicksFromTime(T);
            int offset_units = 0;
            for (int i = 0; i < Gap_max; i++)
            {
                int gap_start = Gap_lo[i];
                int gap_start2 = gap_start / T_ticks;     // convert to unit index
                int gap_end = Gap_hi[i];
                int gap_end2 = gap_end / T_ticks;
                int n_units = gap_end2 - gap_start2;
                if (n_units > 0)
                {
                    offset_units += n_units;
                }
            }
            int first_unit = Gap_first_tick / T_ticks;
            int last_unit = Gap_last_tick / T_ticks + 1;
            int n_units2 = last_unit - first_unit;
            n_units2 -= offset_units;
            Gap_units = n_units2;
        }

        /// <summary>
        /// Reads the temporary file from its START2 checkpoint to its end, counting records and
        /// storing each GAP_START/GAP_END pair in Gap_lo and Gap_hi. It also sets
        /// G_int_time_per_log_tick from the checkpoint's ticks_per_log, so later conversions use
        /// the logged rate.
        /// </summary>
        void Gap_CreateTable2(int min_time_units)
        {
            int ticks_per_col = Log_checkpoint.ticks_per_log;
            G_int_time_per_log_tick = ticks_per_col * I_TIME_PER_TICK;
            int T = (int)G_time_inc;
            int T_ticks = GetLogTicksFromTime(T);
            Unpack_position_ini();
            Data_drecs = 0;
            Gap_start_pos = ee_getc_pos;
            Gap_max = 0;
            Gap_first_tick = 0;
            int rv, gap_start_ticks, gap_end_ticks, gap_ticks;
            for (int loop_cnt = 0; ; loop_cnt++)
            {
                // Taken before each read, so at end of file it holds the ticks of the last record.
                Gap_last_tick = GetLogTicksFromData();
                rv = Unpack_get_next_entry(1);
                if (loop_cnt == 0)
                {
                    if (rv != EELOG_C_CHECKPOINT_START2)
                    {
                        DebugAbort("Gap_CreateTable2:Expecting CHECKPOINT_START2");
                    }
                    Gap_first_tick = GetLogTicksFromData();
                    Data_drecs++;
                    continue;
                }
                // 1 is end of file and 0 a data record; a GAP_START must be followed directly by
                // GAP_END, as Unpack_firsttime writes them.
                if (rv == 1)    // Normal EOF, quit building table
                {
                    break;
                }
                Data_drecs++;
                if (rv == 0)
                {
                    continue;
                }
                if (rv == EELOG_C_CHECKPOINT_GAP_START)
                {
                    gap_start_ticks = GetLogTicksFromData();
                    int rv2 = Unpack_get_next_entry(1);
                    if (rv2 != EELOG_C_CHECKPOINT_GAP_END)
                    {
                        DebugAbort("Gap_CreateTable2:Expecting EELOG_C_CHECKPOINT_GAP_END");
                        break;
                    }
                    gap_end_ticks = GetLogTicksFromData();
                    gap_ticks = (gap_end_ticks - gap_start_ticks);
                    // A gap must span more than 50 ticks; Unpack_firsttime creates gaps only for
                    // stretches longer than ten columns.
                    if (!(gap_ticks > (10 * 5)))    // 10 seconds
                    {
                        DebugAbort("Gap_CreateTable2:ticks_elapsed <= 50");
                        break;
                    }
                    Gap_lo[Gap_max] = gap_start_ticks;
                    Gap_hi[Gap_max] = gap_end_ticks;
                    Gap_max++;
                    continue;
                }
                else
                {
                    // Unexpected end of run file
                    DebugAbort("Gap_CreateTable2:Invalid rv");
                }
            }
        }
        
        /// <summary>
        /// Opens the original log for reading and creates the temporary file; binary_open makes
        /// later calls do nothing until Form1_Paint clears it.
        /// </summary>
        void Unpack_open()
        {
            if (binary_open)
                return;
            binary_open = true;
            BinaryStreamIn = new BinaryReader(File.Open(Form1.G_log_chart_filename, FileMode.Open));
            BinaryStreamOut = new BinaryWriter(File.Open(adj_filename, FileMode.Create));
        }

        /// <summary>
        /// Ends the first pass: closes the original, terminates the temporary file with FLASH_EOF,
        /// flushes and closes it, and reopens it as the input. ee_getc_page is reset because eeBuff
        /// still holds a page of the old file.
        /// </summary>
        void Unpack_open2()
        {
            adjust_mode = false;
            BinaryStreamIn.Close();
            // Write EOF to output file
            ee_putc(FLASH_EOF);      
            ee_putc_write_buffer();
            // Write output file as input file
            BinaryStreamOut.Close();
            BinaryStreamIn = new BinaryReader(File.Open(adj_filename, FileMode.Open));
            ee_getc_page = -1;
        }

        /// <summary>
        /// Called after ESCAPE1. Checks ESCAPE2, reads the option and consumes its payload. Returns
        /// 0 to treat the checkpoint as a plain record, 1 to stop, the TIMEOUT code, or the
        /// START2/GAP option so callers can react.
        /// </summary>
        int Unpack_handle_escape(int ifrom)
        {
            byte rv;
            rv = ee_getc();
            if (rv != EELOG_C_ESCAPE2)
            {
                DebugAbort("Unpack_handle_escape:Expecting ESCAPE2");
                return 1;
            }
            rv = ee_getc();
            Escape_option = rv;
            switch (rv)
            {
                case EELOG_C_CHECKPOINT_START:
                    // Ticks before the START overwrites M8Data; used as the tick offset if this
                    // START continues the current run.
                    int save_ticks = data_rec.log_ticks;
                    GetCheckpointData2(EELOG_C_CHECKPOINT_START);
                    // In the first pass (ifrom 0) the first START just begins the run; a later one
                    // with the same run number continues it with offset ticks, and one with
                    // another run number ends the pass.
                    if (ifrom == 0)
                    {
                        if (Data_checkpoint_start_count++ != 0)
                        {
                            if (Log_checkpoint.run == Data_run)
                            {
                                Data_tick_offset = save_ticks;
                                return 0;
                            }
                            return 1;
                        }
                    }
                    break;
                case EELOG_C_CHECKPOINT_TIMEOUT:
                    GetCheckpointData2(EELOG_C_CHECKPOINT_TIMEOUT);
                    return EELOG_C_CHECKPOINT_TIMEOUT;
                // A DIAGS checkpoint carries no payload here and ends decoding.
                case EELOG_C_CHECKPOINT_DIAGS:
                    rv = ee_getc();
                    if (rv != EELOG_C_ESCAPE3)
                    {
                        DebugAbort("Unpack_handle_escape:Expecting ESCAPE3");
                    }
                    return 1;
                // Checkpoints written by PackAndWriteEntry2 carry the full 32 bytes, which replace
                // M8Data.
                case EELOG_C_CHECKPOINT_START2:
                case EELOG_C_CHECKPOINT_GAP_START:
                case EELOG_C_CHECKPOINT_GAP_END:
                    int i;
                    for (i = 0; i < M8_SIZE; i++)
                    {
                        M8Data[i] = ee_getc();
                    }
                    rv = ee_getc();
                    if (rv != EELOG_C_ESCAPE3)
                    {
                        DebugAbort("Unpack_handle_escape:Expecting ESCAPE3(2)");
                    }
                    Log_check_lticks = 0;
                    return Escape_option;
                default:
                    DebugAbort("AC210_check_eelog:Expecting Checkpoint");
                    return 1;
            }
            Log_check_lticks = 0;
            return 0;   // Checkpoint 1
        }

        /// <summary>
        /// Decodes the next entry and copies it into M8Data2 with Data_tick_offset added, so the
        /// first pass works on ticks that rise across restarts of the same run while M8Data keeps
        /// the raw values the deltas build on.
        /// </summary>
        int Unpack_get_next_entry2(int ifrom)
        {
            int rv = Unpack_get_next_entry(ifrom);
            Array.Copy(M8Data, M8Data2, M8_SIZE);
            int log_ticks = GetInt32(M8Data, 0);
            log_ticks += Data_tick_offset;
            PutInt32(log_ticks, M8Data2, 0);
            return rv;
        }
        /// <summary>
        /// Decodes the next entry into M8Data and data_rec. Returns 1 at end of data, 0 for a data
        /// record or a checkpoint treated as one, or a checkpoint option from Unpack_handle_escape.
        /// </summary>
        int Unpack_get_next_entry(int ifrom)
        {
            while (true)
            {
                ee_getc_pos_save = ee_getc_pos;
                byte value = ee_getc();
                if (value == FLASH_EOF)
                {
                    return 1;
                }
                byte offset;
                if (value == EELOG_C_ESCAPE1)     // Entry is checkpoint
                {
                    int log_ticks2 = GetInt32(M8Data, 0);
                    int escape_entry = Unpack_handle_escape(ifrom);
                    if (escape_entry == 1) return 1;
                    UnpackData();
                    Cnt_no_lticks = 0;
                    // A TIMEOUT whose ticks rise counts as a record; one with unchanged ticks is
                    // skipped and the loop reads the next entry; one with falling ticks stops
                    // decoding.
                    if (escape_entry == EELOG_C_CHECKPOINT_TIMEOUT)
                    {
                        int log_ticks3 = GetInt32(M8Data, 0);
                        if (log_ticks3 > log_ticks2)
                            return 0;
                        if(log_ticks3 == log_ticks2)
                        {
                            continue;   // Ignore this checkpoint
                        }
                        DebugAbort("Unpack_get_next_entry: log_ticks < last_ltick");
                        return 1;
                    }
                    return escape_entry;
                }
                // Data entry: read (index, value) pairs and patch M8Data. A pair whose index does
                // not rise above the previous one is skipped along with its value, and the next
                // index byte is read.
                int cnt = 0;
                byte offset2 = offset = (byte)(value & M8_OFFSET_MASK);
                byte save_offset = 0;
                int log_ticks;

                while (true)
                {
                    // More pairs than M8 bytes, or an index beyond 32, stops decoding.
                    if ((++cnt) > M8_SIZE)
                    {
                        DebugAbort("AC210_check_eelog: cnt>20");
                        return 1;
                    }
               
                    offset = (byte)(value & M8_OFFSET_MASK);
                    if (offset > M8_SIZE)
                    {
                        DebugAbort("AC210_check_eelog: offset too high");
                        return 1;
                    }
                    if (offset <= save_offset)
                    {
                        value = ee_getc();
                        value = ee_getc();
                    }
                    else
                    {
                        save_offset = offset;
                        byte value2 = ee_getc();
                        // The index is 1-based. Example: pair 0x03,0x10 sets M8Data[2] to 0x10
                        // and, lacking the high bit, goes on to another pair.
                        M8Data[offset - 1] = value2;
                        if ((value & M8_HIBIT) != 0)
                        {
                            break;
                        }
                        value = ee_getc();
                    }
               }
                // The first index of the entry decides the ticks: above 4 means bytes 0-3 were not
                // sent and the tick count advances by one; otherwise the sent ticks stand.
                // Example: an entry that starts at index 5 after tick 700 becomes tick 701.
                offset = (byte)(offset2 & M8_OFFSET_MASK);

                log_ticks = GetInt32(M8Data, 0);
                if (offset > 4)
                {
                    log_ticks++;
                    PutInt32(log_ticks, M8Data, 0);
                    Cnt_no_lticks++;
                }
                else
                {
                    Cnt_no_lticks = 0;
                    if (adjust_mode)
                    {
                        if (log_ticks <= Log_check_lticks)
                        {
                            log_ticks = Log_check_lticks;
                        }
                    }
                }
                Log_check_lticks = log_ticks;
                UnpackData();
                return 0;
            }
        }

        /// <summary>
        /// Ticks of the last record written; PackAndWriteEntry2 reports any write that does not
        /// rise above it.
        /// </summary>
        int Check_ticks;
        int Pack_count = 0;
        /// <summary>
        /// Writes M8Data2 to the temporary file, either as a delta entry (option 0) or as a full
        /// checkpoint of the given type. Each write must have larger ticks than the one before.
        /// </summary>
        void PackAndWriteEntry2(int option)
        {
            Pack_count++;
            int log_ticks2 = GetInt32(M8Data2, 0);
            if (!(log_ticks2 > Check_ticks))
            {
                DebugAbort("PackAndWriteEntry2:log_ticks <= Check_ticks");
            }
            Check_ticks = log_ticks2;
            switch (option)
            {
                case 0:
                    PackAndWriteEntry();
                    return;
                case EELOG_C_CHECKPOINT_START2:
                case EELOG_C_CHECKPOINT_GAP_START:
                case EELOG_C_CHECKPOINT_GAP_END:
                    ee_putc(EELOG_C_ESCAPE1);
                    ee_putc(EELOG_C_ESCAPE2);
                    ee_putc((byte)option);
                    for (int i = 0; i < M8_SIZE; i++)      // write 32 bytes of M8Data2
                    {
                        ee_putc(M8Data2[i]);
                    }
                    ee_putc(EELOG_C_ESCAPE3);
                    // The reader loads these 32 bytes into M8Data, so the write baseline is set to
                    // the same values to keep later deltas in step.
                    Array.Copy(M8Data2, M8SaveDataOut, M8_SIZE);
                    return;
            }
            DebugAbort("PackAndWriteEntry2:Invalid option");
        }

        /// <summary>
        /// Counts delta entries written by PackAndWriteEntry.
        /// </summary>
        int drec;
        int check_drec;
        /// <summary>
        /// Writes M8Data2 as a delta against M8SaveDataOut: one (index, value) pair per changed
        /// byte, the last with the high bit set. Since ticks rise on every write, some byte among
        /// 0-3 always changes, so every entry written starts at index 4 or less and carries
        /// explicit ticks.
        /// </summary>
        void PackAndWriteEntry()
        {
            drec++;
            Array.Copy(M8Data2, M8DataOut, M8_SIZE);  // save M8 for this tick 
            int start;
            // Finds the last changed byte so its pair can carry the end mark. Example: changes at
            // bytes 0 and 5 write 0x01,v0 then 0x86,v5.
            for (start = 31; start >= 0; start--)
            {
                if (M8DataOut[start] != M8SaveDataOut[start]) break;
            }
            if (start == -1)
            {
                DebugAbort("PackAndWriteEntry:No changes!");
            }
            for (int ix = 0; ix <= start; ix++)
            {
                if (M8DataOut[ix] == M8SaveDataOut[ix]) continue;
                byte ix2 = (byte)(ix + 1);
                if (ix == start)
                    ix2 |= M8_HIBIT;
                byte value = M8DataOut[ix];
                ee_putc(ix2);
                ee_putc(value);
                M8SaveDataOut[ix] = value;
            }
        }

        int adj_tick_offset;
        int adj_last_ticks;


        /// <summary>
        /// Unpacks M8Data into data_rec by fixed byte positions, little-endian, applying scaling
        /// that depends on the version number in Form1.AC200_version_tnum.
        /// </summary>
        void UnpackData()
        {
            data_rec.log_ticks = GetInt32(M8Data, 0);
            data_rec.actualspeed = GetUInt16(M8Data, 4);
            data_rec.setspeed = GetUInt16(M8Data, 6);
            data_rec.current = GetUInt16(M8Data, 8);

            // sys_state bits: 0-3 run_state, 4-7 stops, 8 open circuit, 9 over-current.
            ushort sys_state = GetUInt16(M8Data, 10);
            data_rec.run_state = (byte)(sys_state & 0x0f);
            data_rec.stops = (byte)(sys_state >> 4 & 0x0f);
            byte other_states = (byte)(sys_state >> 8 & 0x0f);
            data_rec.opencircuit = (byte)(other_states & 1);
            data_rec.overcurrent = (byte)(other_states >> 1 & 1);
            data_rec.op_mode = M8Data[12];

            data_rec.manual_keys = M8Data[13];
            data_rec.xoar_status = M8Data[14];
            // control bits: 0-1 control_state, 2-5 motor_drive_state.
            byte control = M8Data[15];
            data_rec.control_state = (byte)(control & 0x3);
            data_rec.motor_drive_state = (byte)(control >> 2 & 0xF);
            data_rec.pwm_val = M8Data[16];
            data_rec.throttle = M8Data[17];
            data_rec.voltage = M8Data[18];
            // Voltage byte scaling: times 2 from version 10138, otherwise times 5. Example: byte
            // 60 gives 120 or 300, shown as 12.0 or 30.0 V.
            if (Form1.AC200_version_tnum >= 10138)
            {
                data_rec.voltage *= 2;
            }
            else
            {
                data_rec.voltage *= 5;
            }
            data_rec.bl_dac0_v = M8Data[19];
            data_rec.bl_angle = GetInt16(M8Data, 20);
            data_rec.bl_voltage = M8Data[22];
            if (Form1.AC200_version_tnum >= 10138)
            {
                data_rec.bl_voltage *= 2;
            }
            else
            {
                // Older hub voltage is the byte times 16 divided by 10.954. Example: 60 gives 87
                // after truncation.
                float V = data_rec.bl_voltage;
                V *= 16;
                V /= 10.954f;
                data_rec.bl_voltage = (ushort)V;
            }
            data_rec.bl_temperature = M8Data[23];
            data_rec.bl_line_err_code = M8Data[24];
            data_rec.bl_enc_rpm = M8Data[25];
            data_rec.deadband = M8Data[26];
            // 1000 marks no controller temperature and Form1_Paint skips it. From version 10149
            // byte 27 holds the temperature plus 50, with 0xff meaning no probe. Example: 75 gives
            // 25.
            data_rec.ac_temperature = 1000;
            if (Form1.AC200_version_tnum >= 10149)
            {
                short ac_temp = M8Data[27];
                if (ac_temp != 0xff)   // Probe abscent
                {
                    data_rec.ac_temperature = (short)(ac_temp - 50);
                }
                
            }
            data_rec.bl_command = M8Data[28];
            data_rec.bl_speed = M8Data[29];
            data_rec.bl_flags = M8Data[30];
            data_rec.rc_s_mode = M8Data[31];
        }

        void PutUInt16(UInt16 val, byte[] bdata, int start_byte)
        {
            bdata[start_byte] = (byte)(val & 0xFF);
            bdata[start_byte + 1] = (byte)(val >> 8);
        }

        /// <summary>
        /// Little-endian 16-bit read, low byte first.
        /// </summary>
        ushort GetUInt16(byte[] bdata, int start_byte)
        {
            int val = bdata[start_byte] + (bdata[start_byte + 1] << 8);
            return ((ushort)val);
        }
        /// <summary>
        /// The short cast keeps the sign. Example: bytes 0x38,0xFF read as -200.
        /// </summary>
        short GetInt16(byte[] bdata, int start_byte)
        {
            int val = bdata[start_byte] |
                        (bdata[start_byte + 1] << 8);
            return ((short)val);
        }
        /// <summary>
        /// Little-endian 32-bit read; the top byte shifted by 24 supplies the sign.
        /// </summary>
        public int GetInt32(byte[] bdata, int start_byte)
        {
            int val = bdata[start_byte] + (bdata[start_byte + 1] << 8) + 
                (bdata[start_byte + 2] << 16) + (bdata[start_byte + 3] << 24);
            return val;
        }

        /// <summary>
        /// Writes the low byte first, shifting right each step, matching GetInt32.
        /// </summary>
        public static void PutInt32(int val, byte[] bdata, int start_byte)
        {
            int val2 = val;
            for (int q = 0; q < 4; q++)
            {
                bdata[start_byte + q] = (byte)((val2) & 0xFF);
                val2 >>= 8;
            }
        }
        bool GetBool(byte[] bdata, int start_byte)
        {
            bool val = (bdata[start_byte] != 0);
            return val;
        }

        public struct td_Error
        {
            // 24 bytes
            public int err_num;
            public ushort run_number;
            public ushort run_secs;
            public UInt16 rpm_secs;
            public UInt16 set_rpm;
            public UInt16 act_rpm;
            public ushort sstate;
            public byte mode;
            public byte cstate;
            public byte coutput;
            public byte mcurrent;
            public byte dstate;
            public byte xoar_status;
            public byte count;
            public byte fill;
        }
        public struct td_Tot_TimeStats
        {
            // 36 bytes
            public int secs;
            public int motor_secs2;
            public td_long_tstats rpmSecs;
            public td_long_tstats motorSecs;
            public td_circuit circuit;
        }
        public struct td_circuit
        {
            public ushort overcurrent_count;
            public ushort overcurrent_secs;
            public ushort opencircuit_count;
            public ushort opencircuit_secs;
        }
        public struct td_long_tstats
        {
            public int tot;
            public int manual;
            public int takeoff;
            public int climb;
            public int cruise;
            public int hold;
            public int other;
        };
        public struct td_short_TimeStats
        {
            // 32 bytes
            public td_short_tstats rpmSecs;
            public td_short_tstats motorSecs;
        }
        public struct td_short_tstats
        {
            public ushort tot;
            public ushort manual;
            public ushort takeoff;
            public ushort climb;
            public ushort cruise;
            public ushort hold;
            public ushort other;
            public ushort fill;
        }

        /// <summary>
        /// Diagnostics header; UnpackDiagsRec fills only check_code, run_number and the two
        /// position fields and file size.
        /// </summary>
        public struct td_stats
        {
            public ushort check_code;
            public ushort log_page;
            public ushort serial;                 // serial number of controller
            public ushort run_number;             // incremented when log file is full.
            public ushort watchdog_restarts;    // note: was log_dec_round
            public ushort abort_restarts;      // note was phase_err_cnt
            public int start_date;              // seconds since 1/1/2020
            public int run_secs;
            public int log_last_diags_pos;
            public int log_start_data_pos;
            public int log_filesize;

            td_Tot_TimeStats tot;
            td_short_TimeStats run;
            td_Error[] err_tbl;
            public int check2;
        }
        /// <summary>
        /// Reads a diagnostics record at ee_getc_pos and returns its last-diags position, or -2
        /// when the check code is wrong.
        /// </summary>
        int eelog_check_diags_rec()
        {
            Console.WriteLine("eelog_check_diags_rec:");
            int rv_pos = ee_getc_pos;
            for (int i = 0; i < DIAGS_LONG_LEN; i++)
                DiagsBuff[i] = ee_getc();
            UnpackDiagsRec();
            if (d_r.check_code != DIAGS_REC_CHECK_CODE)
            {
                DebugAbort("eelog_check_diags_rec: invalid check_code");
                return -2;
            }

            return d_r.log_last_diags_pos;
        }

        /// <summary>
        /// Byte offsets: 0 check code, 6 run number, 0x14 and 0x18 positions, 0x8c file size.
        /// </summary>
        void UnpackDiagsRec()
        {
            d_r.check_code = GetUInt16(DiagsBuff, 0);
            d_r.run_number = GetUInt16(DiagsBuff, 6);
            d_r.log_last_diags_pos = GetInt32(DiagsBuff, 0x14);
            d_r.log_start_data_pos = GetInt32(DiagsBuff, 0x18);

            d_r.log_filesize = GetInt32(DiagsBuff, 0x8c);

        }

        /// <summary>
        /// Fill level of eeBuffOut.
        /// </summary>
        int ee_putc_ix;
        /// <summary>
        /// Writes the filled part of eeBuffOut and empties it; with nothing buffered it writes
        /// nothing.
        /// </summary>
        int ee_putc_write_buffer()
        {
            if (ee_putc_ix > 0)
            {
                BinaryStreamOut.Write(eeBuffOut, 0, ee_putc_ix);
                ee_putc_ix = 0;
            }
            return 0;
        }

        /// <summary>
        /// Buffers one output byte, flushing a full page first.
        /// </summary>
        void ee_putc(byte b)
        {
            if (ee_putc_ix >= EELOG_PAGESIZE)
            {
                ee_putc_write_buffer();
            }
            eeBuffOut[ee_putc_ix++] = b;
        }
        

        /// <summary>
        /// Reads one page into eeBuff. A short read pads the rest with FLASH_EOF so the decoder
        /// sees an end mark; a read of nothing sets G_exit, which makes Form1_Paint close the form
        /// after its loop.
        /// </summary>
        int ee_getc_read_buffer()
        {
            int num_read = BinaryStreamIn.Read(eeBuff, 0, EELOG_PAGESIZE);
            if (num_read != EELOG_PAGESIZE)
            {
                if (num_read == 0)
                {
                    G_exit = true;
                    MessageBox.Show("ee_getc_read_buffer:EOF found");
                }
                else
                {
                    for (int i = num_read; i < EELOG_PAGESIZE; i++)
                        eeBuff[i] = FLASH_EOF;
                }
            }
            return num_read;
        }

        /// <summary>
        /// Seeks the input to the start of a page and records it as current.
        /// </summary>
        void ee_getc_position(int page)
        {
            int page_pos = page * EELOG_PAGESIZE;
            ee_getc_page = page;
            BinaryStreamIn.BaseStream.Seek(page_pos, SeekOrigin.Begin);
        }

        /// <summary>
        /// Returns the byte at ee_getc_pos and advances it, reading a new page only when the
        /// position moves into another one. At end of file it returns FLASH_EOF without advancing.
        /// Example: position 2050 is page 2, offset 2.
        /// </summary>
        byte ee_getc()
        {
            int page = ee_getc_pos / EELOG_PAGESIZE;
            int offset = ee_getc_pos % EELOG_PAGESIZE;
            if (page != ee_getc_page)
            {
                ee_getc_position(page);
                if (ee_getc_read_buffer() == 0)
                    return FLASH_EOF;      // eof
            }
            byte value = eeBuff[offset];
            ee_getc_pos++;
            return value;
        }
        /// <summary>
        /// Plot geometry: left edge and lower baseline, pixels per column and per row, the rpm
        /// range and row step.
        /// </summary>
        float G_X0, G_Y0;
        float G_X_unit, G_Y_unit;
        float G_rpm_hi;
        float G_rpm_lo;
        float G_rpm_inc;
        float time_start;
        float G_time_inc_save;

        float G_ticks_per_log;
        float G_time_per_log_tick;
        float G_time_max;
        float G_rpm_display_top;
        float G_ytop;
        /// <summary>
        /// Set when a page read returns nothing; closes the form after a paint.
        /// </summary>
        bool G_exit;
       
        /// <summary>
        /// Scroll value last applied; a difference makes Form1_Paint recompute the left edge.
        /// </summary>
        int HScrollOldPos;
        /// <summary>
        /// Last signed pwm value and last temperature computed by the Y helpers, reused for hover
        /// labels.
        /// </summary>
        int Delta_rpm_change;
        int Temperature_celcius;

        const float Cf433 = 0.00433f;
        const float Cf1358 = 13.582f;

        int Takeoff_RPM;

        /// <summary>
        /// Rpm rows run downward from G_rpm_display_top at G_ytop, one G_Y_unit per G_rpm_inc.
        /// Example: top 5800, step 200, unit 100 and rpm 5400 give 10+200 = 210.
        /// </summary>
        float GetYfromRPM(int irpm)
        {
            float rpm = irpm;
            float delta = G_rpm_display_top - rpm;
            float y = G_ytop + delta / G_rpm_inc * G_Y_unit;
            return y;
        }

        /// <summary>
        /// The lower traces share a baseline one unit above G_Y0 and rise from it. Current is in
        /// hundredths of an amp, one unit per amp. Example: 150 is 1.5 units up.
        /// </summary>
        float GetYfromCurrent(int current)
        {
            float fcurrent = current * 10;
            float f2 = G_Y0 - G_Y_unit - G_Y_unit * fcurrent / 1000;
            return f2;
        }

        /// <summary>
        /// Tenths of a volt, one unit per 10 V. Example: 120 is 1.2 units up.
        /// </summary>
        float GetYfromVoltage(int ivoltage)
        {
            float voltage = (float)ivoltage / 10;
            float f2 = G_Y0 - G_Y_unit - G_Y_unit * voltage / 10;
            return f2;
        }
        /// <summary>
        /// Throttle percent, one unit per 100. Example: 50 is half a unit up.
        /// </summary>
        float GetYfromThrottle(int ithrottle)
        {
            float throttle = (float)ithrottle / 10;
            float f2 = G_Y0 - G_Y_unit - G_Y_unit * throttle / 10;
            return f2;
        }

        float GetYfromBLVoltage(int ivoltage)
        {
            float voltage = (float)ivoltage / 10;
            float f2 = G_Y0 - G_Y_unit - G_Y_unit * voltage / 10;
            return f2;
        }
        /// <summary>
        /// Angle in tenths of a degree, one unit per 10 degrees. Example: -150 is 1.5 units below
        /// the baseline.
        /// </summary>
        float GetYfromBL_angle(int angle)
        {
            float fangle = angle;
            fangle /= 10;
            float f2 = G_Y0 - G_Y_unit - G_Y_unit * fangle / 10;
            return f2;
        }
        float GetYfromBLLinePercent(byte bl_percent)
        {
            float percent = bl_percent;
            float f2 = G_Y0 - G_Y_unit - G_Y_unit * percent / 100;
            return f2;
        }

        /// <summary>
        /// The byte times 32 is rpm, plotted one unit per 10000 rpm and below the baseline when not
        /// moving coarse. Example: 50 is 1600 rpm, 0.16 units.
        /// </summary>
        float GetYfromBL_enc_rpm(byte bl_enc_rpm, bool dir_coarse)
        {
            float enc_rpm = bl_enc_rpm;
            enc_rpm *= 32;
            float enc_rpm2 = enc_rpm / 100;
            if(!dir_coarse)
                enc_rpm2 = -enc_rpm2;
            float f2 = G_Y0 - G_Y_unit - G_Y_unit * enc_rpm2 / 100;
            return f2;
        }
        
        /// <summary>
        /// Reads pwm_val as a signed byte, plots one unit per 100 and keeps it for the hover label.
        /// Example: 0xF6 is -10, a tenth of a unit below.
        /// </summary>
        float GetYfromBL_pwm_rpm(byte pwm_val)
        {
            int pwm = pwm_val;
            if (pwm >= 0x80)
            {
                pwm -= 256;
            }
            Delta_rpm_change = pwm;
            float pwm2 = pwm;
            float f2 = G_Y0 - G_Y_unit - G_Y_unit * pwm2 / 100;
            return f2;
        }
        
        /// <summary>
        /// Converts the byte to millivolts (times 16, then times 3300 over 4096), to Celsius
        /// through LMT87_convert_millivolts_to_celcius, and plots one unit per 10 degrees. Example:
        /// 100 gives 1600, then 1289 mV, then 97 degrees.
        /// </summary>
        float GetYfromBL_temperature(byte bl_temperature)
        {
            int mvolts = bl_temperature * 16;
            int mvolts2 = (3300 * mvolts) >> 12;      // Millivolts
            Temperature_celcius = LMT87_convert_millivolts_to_celcius(mvolts2);
            float f2 = G_Y0 - G_Y_unit - G_Y_unit * Temperature_celcius / 10;
            return f2;
        }

        float GetYfromAC_temperature(int ac_temperature)
        {
            Temperature_celcius = ac_temperature;
            float f2 = G_Y0 - G_Y_unit - G_Y_unit * Temperature_celcius / 10;
            return f2;
        }

        /// <summary>
        /// Inverts the sensor's quadratic transfer with the constants below, adds 30 and truncates
        /// toward zero.
        /// </summary>
        int LMT87_convert_millivolts_to_celcius(int millivolts)
        {
            int celcius;
            const double c2230dot8 = 2230.8;
            const double c184dot47071838378906 = 184.47071838378906;
            const double c0dot017319999635219574 = 0.017319999635219574;
            const double c13dot581999778747559 = 13.581999778747559;
            const double c008659999817609787 = 0.008659999817609787;

            double milli_volts = millivolts;
            double volts2 = c2230dot8 - milli_volts;
            double sqrt1 = c184dot47071838378906 + c0dot017319999635219574 * volts2;
            double sqrt2 = Math.Sqrt(sqrt1);
            double x1 = c13dot581999778747559 - sqrt2;
            double x2 = x1 / -c008659999817609787;

            int t2 = 30;
            double x3 = (x2) + t2;
            celcius = (int)x3;
            return celcius;
        }

        float GetYfromSliprings(int ival)
        {
            float fval = ival;
            fval /= 10;
            float f2 = G_Y0 - G_Y_unit - G_Y_unit * fval / 10;
            return f2;
        }

        /// <summary>
        /// Bar height as a fraction of one unit: 255 is a full unit, so 128 is about half.
        /// </summary>
        float GetHeightfromPWM(int pwm_val)
        {
            float val = pwm_val;
            val /= 255;
            float height = val * G_Y_unit;
            return height;
        }

        /// <summary>
        /// bl_speed 10 is a full unit.
        /// </summary>
        float GetHeightfrom_bl_speed(int bl_speed)
        {
            float val = bl_speed;
            val /= 10;
            float height = val * G_Y_unit;
            return height;
        }

        /// <summary>
        /// Baseline of the hub and pwm bars, set equal to G_Y0 each paint.
        /// </summary>
        float G_Y_pwm_base;

        // DisplayPWMbar( pwm_val ) Left pixel of bar, height=pwm_val, in color of drive_state
        bool DisplayPWMbar(int log_tick, int log_tick_limit, int pwm_val, int drive_state, PaintEventArgs e)
        {
            // Draws one tick's pwm bar at that tick's x. Returns true once x reaches the x of
            // log_tick_limit, telling the caller's per-tick loop to stop; when log_tick equals the
            // limit the test is skipped. Ticks left of G_X0 draw nothing.
            Brush PWM_BRUSH;
            Pen PWM_PEN;
            float x = Gap_XfromLogTicks(log_tick);
            if (log_tick != log_tick_limit)
            {
                float x2 = Gap_XfromLogTicks(log_tick_limit);
                if (x >= x2)
                {
                    return true;
                }
            }
            // Colour by drive state. In the brake states bit 7 picks the colour and the low 7 bits
            // are doubled. Example: 0x85 is CornflowerBlue with height 10/255 of a unit.
            switch (drive_state)
            {
                case MD_IDLE:
                    PWM_BRUSH = Brushes.Black;
                    PWM_PEN = Pens.Black;
                    break;
                case MD_FINER:
                    PWM_BRUSH = Brushes.Yellow;
                    PWM_PEN = Pens.Yellow;
                    break;
                case MD_COARSER:
                    PWM_BRUSH = Brushes.LightGreen;
                    PWM_PEN = Pens.LightGreen;
                    break;
                case MD_FINE_BRAKE:
                case MD_COARSE_BRAKE:
                    PWM_BRUSH = Brushes.PaleVioletRed;
                    PWM_PEN = Pens.PaleVioletRed;
                    int idir = pwm_val >> 7;
                    pwm_val &= 0x7f;
                    pwm_val += pwm_val;
                    if (idir != 0)
                    {
                        PWM_BRUSH = Brushes.CornflowerBlue;
                        PWM_PEN = Pens.CornflowerBlue;
                    }
                    break;
                case MD_FEATHER:
                    PWM_BRUSH = Brushes.Orange;
                    PWM_PEN = Pens.Orange;
                    break;
                case MD_FEATHER_REVERSE:
                    PWM_BRUSH = Brushes.LightBlue;
                    PWM_PEN = Pens.LightBlue;
                    break;
                default:
                    PWM_BRUSH = Brushes.Red;
                    PWM_PEN = Pens.Red;
                    break;
            }
            float fh = GetHeightfromPWM(pwm_val);
            // Pixels per log tick; at 4 or less a line is drawn, otherwise a bar 2 pixels narrower
            // than the tick leaves space between bars. Example: G_X_unit 100, 10 units per tick
            // and G_time_inc 100 give 10 pixels, a bar 8 wide.
            float unit_width = (G_X_unit * G_time_per_log_tick) / G_time_inc;
            if (x < G_X0)
                return false;
            if (unit_width <= 4)   // was MIN_HEIGHT_PWM_BAR
            {
                e.Graphics.DrawLine(PWM_PEN, x, G_Y_pwm_base, x, (G_Y_pwm_base - fh));
            }
            else
            {
                unit_width -= 2f; //was EXTRA_HEIGHT_PWM_BAR
                e.Graphics.FillRectangle(PWM_BRUSH, x, G_Y_pwm_base - fh,
                     unit_width, fh);
            }
            return false;
        }
        /// <summary>
        /// Draws one tick of the hub command bar, placed one tick earlier than DisplayPWMbar. Idle
        /// '.' and unrecognised commands draw nothing and return true, which ends the caller's loop
        /// as well.
        /// </summary>
        bool Display_bl_command_bar(int log_tick, int log_tick_limit, int bl_speed, int bl_command, PaintEventArgs e)
        {
            Brush PWM_BRUSH;
            Pen PWM_PEN;
            float x = (Gap_XfromLogTicks(log_tick - 1));
            // bl_speed is an ASCII digit, or 0 for full height. Example: '7' (55) gives 7, a bar
            // of 0.7 unit.
            if (bl_speed == 0)
            {
                bl_speed = 10;
            }
            else
            {
                bl_speed -= 48; // '0'
            }
            
            if (log_tick != log_tick_limit)
            {
                float x2 = Gap_XfromLogTicks(log_tick_limit);
                if (x >= x2)
                {
                    return true;
                }
            }
            switch (bl_command)
            {
                case '.':   // Idle
                    PWM_BRUSH = Brushes.Black;
                    PWM_PEN = Pens.Black;
                    return true;
                case '-':   // Decrease
                    PWM_BRUSH = Yellow_brush;
                    PWM_PEN = BL_yellow_pen;
                    break;
                case '+':   // Increase
                    PWM_BRUSH = Green_brush;
                    PWM_PEN = BL_green_pen;
                    break;
                case 'F':   // FeatherIncrease
                    PWM_BRUSH = Brushes.Orange;
                    PWM_PEN = Pens.Orange;
                    break;
                case 'R':   // FeatherPos
                    PWM_BRUSH = Brushes.LightBlue;
                    PWM_PEN = Pens.LightBlue;
                    break;
                default:
                    PWM_BRUSH = Brushes.Red;
                    PWM_PEN = Pens.Red;
                    return true;         
            }
            float fh = GetHeightfrom_bl_speed(bl_speed);
            float unit_width = (G_X_unit * G_time_per_log_tick) / G_time_inc;
            if (x < G_X0)
                return false;
            if (unit_width <= 4)   // was MIN_HEIGHT_PWM_BAR
            {
                e.Graphics.DrawLine(PWM_PEN, x, G_Y_pwm_base, x, (G_Y_pwm_base - fh));
            }
            else
            {
                unit_width -= 2f; //was EXTRA_HEIGHT_PWM_BAR
                e.Graphics.FillRectangle(PWM_BRUSH, x, G_Y_pwm_base - fh,  unit_width, fh);
            }
            return false;
        }

        /// <summary>
        /// Draws a bar a fifth of a unit tall just below the line one unit above the bar baseline;
        /// red when the no-feather bit is set, blue otherwise.
        /// </summary>
        bool Display_bl_flags_bar(int log_tick, int log_tick_limit, int bl_flags, PaintEventArgs e)
        {
            Brush FLAGS_BRUSH;
            Pen FLAGS_PEN;
            float x = (Gap_XfromLogTicks(log_tick - 1));
            if (log_tick != log_tick_limit)
            {
                float x2 = Gap_XfromLogTicks(log_tick_limit);
                if (x >= x2)
                {
                    return true;
                }
            }
            if ((bl_flags & BL_NO_FEATHER_BIT) != 0)
            {
                FLAGS_BRUSH = Red_brush;
                FLAGS_PEN = BL_red_pen;
            }
            else
            {
                FLAGS_BRUSH = Blue_brush;
                FLAGS_PEN = BL_blue_pen;
            }
            float bar_height = (G_Y_unit / 5f);
            float unit_width = (G_X_unit * G_time_per_log_tick) / G_time_inc;
            if (x < G_X0)
                return false;
            float baseY = (G_Y_pwm_base - G_Y_unit);
            if (unit_width <= 4f)   // was MIN_HEIGHT_PWM_BAR
            {
                e.Graphics.DrawLine(FLAGS_PEN, x, baseY, x, baseY + bar_height);
            }
            else
            {
                unit_width -= 2f; //was EXTRA_HEIGHT_PWM_BAR
                e.Graphics.FillRectangle(FLAGS_BRUSH, x, baseY, unit_width, bar_height);
            }
            return false;
        }

        /// <summary>
        /// Height is the byte times 4 over 1024 of a unit, drawn upward from one unit above the bar
        /// baseline. Example: 128 gives 512/1024, half a unit.
        /// </summary>
        bool Display_bl_dac0_v_bar(int log_tick, int log_tick_limit, int bl_dac0_v, PaintEventArgs e)
        {
            Brush B_BRUSH;
            Pen B_PEN;
            float x = (Gap_XfromLogTicks(log_tick - 1));
            int v2;
            float bar_height;
            if (log_tick != log_tick_limit)
            {
                float x2 = Gap_XfromLogTicks(log_tick_limit);
                if (x >= x2)
                {
                    return true;
                }
            }
            B_BRUSH = Dac0_v_brush;
            B_PEN = BL_dac0_pen;
            v2 = (bl_dac0_v << 2);
            bar_height = (G_Y_unit * v2) / 1024;

            float unit_width = (G_X_unit * G_time_per_log_tick) / G_time_inc;
            if (x < G_X0)
                return false;
            float baseY = (G_Y_pwm_base - G_Y_unit);
            if (unit_width <= 4f)   // was MIN_HEIGHT_PWM_BAR
            {
                e.Graphics.DrawLine(B_PEN, x, baseY, x, baseY - bar_height);
            }
            else
            {
                unit_width -= 2f; //was EXTRA_HEIGHT_PWM_BAR
                e.Graphics.FillRectangle(B_BRUSH, x, baseY - bar_height, unit_width, bar_height);
            }
            return false;
        }

        SolidBrush HotPink_brush;
        SolidBrush Green_brush;
        SolidBrush Deadband_brush;
        SolidBrush Violet_brush;
        SolidBrush Orange_brush;
        SolidBrush Line_error_brush;
        SolidBrush Yellow_brush;
        SolidBrush Red_brush;
        SolidBrush Dac0_v_brush;
        SolidBrush Blue_brush;
        Pen BL_voltage_pen;
        Pen BL_temperature_pen;
        Pen BL_line_percent_pen;
        Pen BL_angle_pen;
        Pen BL_green_pen;
        Pen BL_yellow_pen;
        Pen BL_red_pen;
        Pen BL_dac0_pen;
        Pen BL_blue_pen;


        /// <summary>
        /// Creates the translucent hub-trace brushes and pens with alpha from 0 to 255; called from
        /// Form2_Load.
        /// </summary>
        void Ini_brushes_and_pens()
        {
            Color tpc = SetTransparency(70, Color.Violet);
            Violet_brush = new SolidBrush(tpc);
            BL_voltage_pen = new Pen(Violet_brush, 2);

            tpc = SetTransparency(70, Color.HotPink);
            HotPink_brush = new SolidBrush(tpc);
            BL_temperature_pen = new Pen(HotPink_brush, 2);

            tpc = SetTransparency(100, Color.LightGreen);
            Green_brush = new SolidBrush(tpc);
            BL_line_percent_pen = new Pen(Green_brush, 2);
            BL_green_pen = new Pen(Green_brush, 2);

            tpc = SetTransparency(100, Color.Yellow);
            Yellow_brush = new SolidBrush(tpc);
            BL_yellow_pen = new Pen(Yellow_brush, 2);

            tpc = SetTransparency(50, Color.Red);
            Red_brush = new SolidBrush(tpc);
            BL_red_pen = new Pen(Red_brush, 2);

            tpc = SetTransparency(20, Color.Blue);
            Deadband_brush = new SolidBrush(tpc);

            tpc = SetTransparency(50, Color.Blue);
            Blue_brush = new SolidBrush(tpc);
            BL_blue_pen = new Pen(Blue_brush, 2);

            Orange_brush = new SolidBrush(Color.Orange);
            BL_angle_pen = new Pen(Orange_brush, 2);

            tpc = SetTransparency(220, Color.Plum);
            Line_error_brush = new SolidBrush(tpc);

            tpc = SetTransparency(40, Color.LightCoral);
            Dac0_v_brush = new SolidBrush(tpc);
            BL_dac0_pen = new Pen(Dac0_v_brush, 2);
        }

        /// <summary>
        /// Left margin of the plot, and row offsets below G_Y0 for the status strips and their
        /// captions.
        /// </summary>
        const float S_OFFSET = 40f;
        const float YOFF_XSTATUS = 31f;
        const float YOFF_FI_CO = 41f;
        const float YOFF_FE_RV = 51f;
        const float YADJUST_TXT = -2f;

        /// <summary>
        /// Cursor position in client coordinates, refreshed at each paint, for hover labels.
        /// </summary>
        Point Global_p = new Point();
        /// <summary>
        /// Draws the status strips for one segment: stop and fault bars stacked upward in steps of
        /// a tenth unit, the mode band below the baseline, and the manual key and xoar_status
        /// strips. A caption is drawn only where a state turns on, tracked by the Last_ fields that
        /// Form1_Paint resets each paint.
        /// </summary>
        void DisplayStops(PaintEventArgs e, float x, float y, float width, float height,
            AC210_data_T data_rec)
        {
            const float SYOFFSET = 5;
            float bar_height = (height * 2) - 1;
            float YI_CO_OFFSET = G_Y_unit / 10;
            y -= SYOFFSET;
            if ((data_rec.stops & 1) != 0)
            {
                e.Graphics.FillRectangle(Yellow_Brush, x, y, width, height * 2);
                if (!Last_fine_stop)
                {
                    Last_fine_stop = true;
                    e.Graphics.DrawString("Fine.stop", this.Font, Brushes.DarkSlateGray, x + SYOFFSET, y + YADJUST_TXT);
                }
            }
            else
            {
                Last_fine_stop = false;
            }
            if ((data_rec.stops & 2) != 0)
            {
                e.Graphics.FillRectangle(Green_Brush, x, y - YI_CO_OFFSET, width, height * 2);
                if (!Last_coarse_stop)
                {
                    Last_coarse_stop = true;
                    e.Graphics.DrawString("Coarse.stop", this.Font, Brushes.DarkSlateGray,
                        x + SYOFFSET, y - YI_CO_OFFSET + YADJUST_TXT);
                }

            }
            else
            {
                Last_coarse_stop = false;
            }
            if ((data_rec.stops & 4) != 0)
            {
                e.Graphics.FillRectangle(Orange_Brush, x, y - YI_CO_OFFSET * 2, width, height * 2);
                if (!Last_feather_stop)
                {
                    Last_feather_stop = true;
                    e.Graphics.DrawString("Feather.stop", this.Font, Brushes.DarkSlateGray,
                        x + SYOFFSET, y - YI_CO_OFFSET * 2 + YADJUST_TXT);
                }
            }
            else
            {
                Last_feather_stop = false;
            }
            if (data_rec.opencircuit != 0)
            {
                e.Graphics.FillRectangle(Blue_Brush, x, y - YI_CO_OFFSET * 3, width, height * 2);
                if (!Last_open_circuit)
                {
                    Last_open_circuit = true;
                    e.Graphics.DrawString("OpenCircuit", this.Font, Brushes.DarkSlateGray,
                        x + SYOFFSET, y - YI_CO_OFFSET * 3 + YADJUST_TXT);
                }
            }
            else
            {
                Last_open_circuit = false;
            }
            if (data_rec.overcurrent != 0)
            {
                e.Graphics.FillRectangle(Red_Brush, x, y - YI_CO_OFFSET * 4, width, height * 2);
                if (!Last_over_current)
                {
                    Last_over_current = true;
                    e.Graphics.DrawString("OverCurrent", this.Font, Brushes.DarkSlateGray,
                        x + SYOFFSET, y - YI_CO_OFFSET * 4 + YADJUST_TXT);
                }
            }
            else
            {
                Last_over_current = false;
            }
            // op_mode indexes both BRUSH_MODE and NAME_T, which have 8 entries each.
            int op_mode = data_rec.op_mode;
            Brush MODE_BRUSH = BRUSH_MODE[op_mode];
            float ytop = G_Y0 + 60;
            float yheight = height * 4 - 1;
            e.Graphics.FillRectangle(MODE_BRUSH, x, ytop, width, yheight);
            if (op_mode != Last_op_mode)
            {
                Last_op_mode = op_mode;
                string op_name = NAME_T[op_mode];
                e.Graphics.DrawString(op_name, this.Font, Brushes.DarkSlateGray,
                    x + SYOFFSET, ytop + SYOFFSET);
            }

            //  Manual POT settings
            if ((data_rec.manual_keys & MKEY_FEATHER) != 0)
            {
                float ymanu = G_Y0 + YOFF_FE_RV;

                e.Graphics.FillRectangle(Orange_Brush, x, ymanu, width, bar_height);
                if (Last_man_feather != MKEY_FEATHER)
                {
                    Last_man_feather = MKEY_FEATHER;
                    e.Graphics.DrawString("M.Feather", this.Font, Brushes.DarkSlateGray,
                        x + SYOFFSET, ymanu + YADJUST_TXT);
                }
            }
            else
            {
                Last_man_feather = 0;
            }
            if (data_rec.xoar_status != 0)
            {
                float y2 = G_Y0 + YOFF_XSTATUS;
                e.Graphics.FillRectangle(Blue_Brush, x, y2, width, bar_height);
                if (Last_xoar_status != data_rec.xoar_status)
                {
                    Last_xoar_status = data_rec.xoar_status;
                    e.Graphics.DrawString(Last_xoar_status.ToString(), this.Font, Brushes.DarkSlateGray,
                        x, y2 + YADJUST_TXT);
                    // The status description appears when the cursor is within 10 pixels right of
                    // where the status begins, over the strip.
                    if (Global_p.X >= x && Global_p.X < x + 10)
                    {
                        if (Global_p.Y >= y2 && Global_p.Y <= y2 + bar_height)
                        {
                            string desc = "Unknown error";
                            if (Last_xoar_status <= XSTATUS_DESC_MAX)
                            {
                                desc = StatusDesc[Last_xoar_status];
                            }
                            e.Graphics.DrawString(desc, this.Font, Brushes.Blue,
                                x, y2 - 12);
                        }
                    }
                }
            }
            else
            {
                Last_xoar_status = 0;
            }
            // Coarse and fine share one strip; a caption is drawn when the key shown changes, and
            // the state resets only when neither key is pressed.
            if ((data_rec.manual_keys & MKEY_COARSE) != 0)
            {
                float y2 = G_Y0 + YOFF_FI_CO;
                e.Graphics.FillRectangle(Green_Brush, x, y2, width, bar_height);
                if (Last_man_fine_coarse != MKEY_COARSE)
                {
                    Last_man_fine_coarse = MKEY_COARSE;
                    e.Graphics.DrawString("M.Coarse", this.Font, Brushes.DarkSlateGray, x + SYOFFSET, y2 + YADJUST_TXT);
                }
            }
            if ((data_rec.manual_keys & MKEY_FINE) != 0)
            {
                float y2 = G_Y0 + YOFF_FI_CO;
                e.Graphics.FillRectangle(Yellow_Brush, x, y2, width, bar_height);
                if (Last_man_fine_coarse != MKEY_FINE)
                {
                    Last_man_fine_coarse = MKEY_FINE;
                    e.Graphics.DrawString("M.Fine", this.Font, Brushes.DarkSlateGray, x + SYOFFSET, y2 + YADJUST_TXT);
                }
            }
            if ((data_rec.manual_keys & (MKEY_COARSE | MKEY_FINE)) == 0)
            {
                Last_man_fine_coarse = 0;
            }
        }

        public System.Drawing.Drawing2D.PenAlignment Alignment
        {
            get;
            set;
        }

        /// <summary>
        /// Keeps the colour's RGB and replaces its alpha.
        /// </summary>
        private static Color SetTransparency(int A, Color color)
        {
            return Color.FromArgb(A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Creates the translucent brushes for DisplayStops and replaces BRUSH_MODE with COLOR_T at
        /// alpha 100.
        /// </summary>
        void Ini_transparent_colors()
        {
            redPen.Alignment = System.Drawing.Drawing2D.PenAlignment.Center; //draw a border around the rectangle
            Color tpc = SetTransparency(100, Color.Green);
            Green_Brush = new SolidBrush(tpc);
            tpc = SetTransparency(100, Color.Yellow);
            Yellow_Brush = new SolidBrush(tpc);
            tpc = SetTransparency(100, Color.Orange);
            Orange_Brush = new SolidBrush(tpc);
            tpc = SetTransparency(100, Color.Red);
            Red_Brush = new SolidBrush(tpc);
            tpc = SetTransparency(50, Color.Blue);
            Blue_Brush = new SolidBrush(tpc);
            for (int i = 0; i < 8; i++)
            {
                tpc = SetTransparency(100, COLOR_T[i]);
                BRUSH_MODE[i] = new SolidBrush(tpc);
            }
        }
        /// <summary>
        /// Hover test for a segment from (last_x,last_y) to (x,y): true when the cursor is within 2
        /// pixels left of the end and 5 vertically, or anywhere along the segment within 5
        /// vertically if the segment is within a pixel of flat. Example: a segment ending at
        /// (500,200) accepts (499,203).
        /// </summary>
        bool Is_mouse_in_zone(float x, float y, float last_x, float last_y)
        {
            if (Global_p.X >= (x - 2) && Global_p.X <= x)
            {
                if (Global_p.Y >= (y - 5) && Global_p.Y <= (y + 5))
                {
                    return true;
                }
            }
            if (Global_p.Y >= (y - 5) && Global_p.Y <= (y + 5))
            {
                if (Global_p.X >= last_x && Global_p.X <= x)
                {
                    float ydiff = Math.Abs(last_y - y);
                    if (ydiff <= 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        void mh_debug()
        {
        }
        /// <summary>
        /// Data_loaded is set after a successful first pass; paints before that just re-arm the
        /// timer.
        /// </summary>
        int Message_count = 0;
        bool Data_loaded = false;


        /// <summary>
        /// Paint pass: rebuilds data when settings changed, lays out the axes, finds the first
        /// record at the scrolled time and draws every record up to the right edge. The timer is
        /// disabled for the duration and re-enabled at the end, so the next tick repaints after
        /// this one finishes.
        /// </summary>
        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            float x, y;
            AC210_data_T last_data;
            int last_log_ticks;
            // Each flag lets a trace print its hover label, or its label at the first segment,
            // only once per paint.
            bool first_setrpm2 = false;
            bool first_actrpm = false;
            bool first_current = false;
            bool first_current2 = false;
            bool first_voltage = false;
            bool first_voltage2 = false;
            bool first_throttle = false;
            bool first_bl_voltage = false;
            bool first_angle = false;
            bool first_angle2 = false;
            bool first_bl_error = false;
            bool first_bl_temp = false;
            bool first_bl_temp2 = false;
            bool first_ac_temp = false;
            bool first_deltar_rpm = false;
            bool first_hub_rpm = false;


            // Clearing the caption state makes DisplayStops label states afresh on each paint.
            Last_op_mode = -1;
            Last_man_fine_coarse = 0;
            Last_man_feather = 0;
            Last_xoar_status = 0;
            Last_fine_stop = false;
            Last_coarse_stop = false;
            Last_feather_stop = false;
            Last_open_circuit = false;
            Last_over_current = false;
            timerLogDisplay.Enabled = false;
            // Cursor.Position is in screen coordinates; PointToClient makes it comparable with
            // drawing coordinates.
            int mx = Cursor.Position.X;
            int my = Cursor.Position.Y;
            Point p = this.PointToClient(new Point(mx, my));
            Global_p = p;

            // A new filter level or time unit invalidates the temporary file and every table:
            // close the input, clear binary_open and Gap_max, reset the scroll, and let the
            // First_time branch redo the first pass.
            if (((G_new_filter_val) != G_filter_val) || ((G_time_inc) != G_time_inc_save))
            {
                G_filter_val = G_new_filter_val;
                G_time_inc_save = G_time_inc;
                Gap_max = -1;
                First_time = true;
                if (binary_open)
                {
                    BinaryStreamIn.Close();
                }
                binary_open = false;
                G_time_start = -1;
                hScrollBar1.Value = 0;
                HScrollOldPos = 1;
            }
            if (First_time)
            {
                First_time = false;
                // once: later redraws keep the brushes
                if (Green_Brush == null)
                {
                    Ini_transparent_colors();
                }
                if (Message_count++ != 0)
                {
                    x = 0;
                }
                // Builds the temporary file; a finish time of 0 means no records were read.
                Unpack_get_next_ini();
                if(Data_finish_time == 0)
                {
                    MessageBox.Show("No log file for run", "Error");
                    Close();
                    return;
                }
                Data_loaded = true;
            }
            else
            {
                if (!Data_loaded)
                {
                    timerLogDisplay.Enabled = true;
                    return;
                }
            }
            // One-shot: the first paint after load puts the max rpm 200 above Takeoff_RPM.
            // Example: 5700 sets 5900.
            if (Takeoff_RPM > 0)
            {
                numRPMmax.Value = Takeoff_RPM + 200;
                Takeoff_RPM = 0;
            }
            G_rpm_hi = (float)numRPMmax.Value;
            G_rpm_lo = (float)numRPMmin.Value;
            G_rpm_inc = (float)numRPMinc.Value;
            G_time_inc = (float)numTimeIncs.Value;

            float units = 10;// decides GUI size

            // Each column and each rpm row is 100 pixels; the background grid is every 10.
            G_X_unit = units * 10;
            G_Y_unit = units * 10;

            // After a rebuild, read the gap pairs, size the scroll bar and compute the left edge
            // and tables for the start of the run.
            if (-1 == Gap_max)
            {
                Gap_CreateTable2(3);
                Gap_GetTotalUnits2();
                hScrollBar1.Maximum = Gap_units;
                Gap_Set_X02(0);
                Gap_make_time_tbl();
                Gap_make_adj_tbl();
            }
            
            // The vertical scroll slides the top rpm from max at 0 to min at 100, rounded down to
            // a step. Example: max 5900, min 0, scroll 0 give 5900, rounded to 5800 with steps of
            // 200.
            float vscroll_percent = ((100 - vScrollBar1.Value) / 100f);
            float rpm_diff = G_rpm_hi - G_rpm_lo;
            G_rpm_display_top = rpm_diff * vscroll_percent + G_rpm_lo;
            int irpm = (int)G_rpm_display_top;
            int inc = (int)G_rpm_inc;
            irpm = (irpm / inc) * inc;
            G_rpm_display_top = irpm;

            G_Y0 = ((Height - 300)/ 2);
            G_X0 = S_OFFSET;
            G_ytop = 10;
            float ybottom = Height - 40;

            // draw background grid
            G_Y0 = 0;
            for (y = G_ytop; ; )
            {
                e.Graphics.DrawLine(Pens.White, G_X0, y, Width, y);
                y += units;
                if (y > ybottom)
                    break;
            }
            for (x = G_X0; ; )
            {
                e.Graphics.DrawLine(Pens.White, x, 0, x, Height);
                x += units;
                if (x > Width)
                    break;
            }

            // draw horizontal lines and print rpm values
            y = G_ytop;
            // Rows go downward from the top rpm; G_Y0 was zeroed just above, so it takes the first
            // row within two units of the bottom, which becomes the baseline of the lower traces.
            for (float rpm = G_rpm_display_top; rpm >= G_rpm_lo; rpm -= G_rpm_inc)
            {
                e.Graphics.DrawLine(Pens.LightGray, G_X0, y, Width, y);
                string rpm_str = rpm.ToString();
                e.Graphics.DrawString(rpm_str, this.Font, Brushes.DarkSlateGray, G_X0 - 30, y - 6);
                y += G_Y_unit;
                if (y > ybottom - 2 * G_Y_unit)
                {
                    if (G_Y0 == 0)
                        G_Y0 = y;
                    if (y > ybottom)
                    {
                        break;
                    }
                }
            }
            G_Y_pwm_base = G_Y0;
            // Line one unit above G_Y0: the baseline of the lower traces.
            x = (G_Y0 - G_Y_unit);
            e.Graphics.DrawLine(Pens.Gray, G_X0, x, Width, x);

            // print x-axis (time axis)
            if (HScrollOldPos != hScrollBar1.Value || ((G_time_inc) != G_time_inc_save))
            {
                // The scroll bar counts visible columns, so its value goes straight into
                // Gap_Set_X02, and the tables are rebuilt for the new left edge.
                HScrollOldPos = hScrollBar1.Value;
                int new_time_start = hScrollBar1.Value;
                Gap_Set_X02(new_time_start);
                Gap_make_time_tbl();
                Gap_make_adj_tbl();

                time_start = Gap_X0_time;
            }
            // Find the entry to start drawing from: the last one earlier than time_start.
            // Scrolling right resumes from the cached position and its M8 snapshot; scrolling left
            // or a first search starts at byte 0, whose START2 checkpoint reloads M8Data.
            if (time_start != G_time_start)
            {
                if (time_start < G_time_start || G_time_start == -1)
                {
                    ee_getc_pos = 0;
                }
                else
                {
                    ee_getc_pos = G_time_start_pos;
                    B64_restore_data();
                }
                G_time_start_pos = ee_getc_pos;
                // Each step snapshots M8Data before reading; if the entry is still too early, its
                // start position and snapshot become the new cache.
                while (true)
                {
                    int ee_getc_pos_to = ee_getc_pos;
                    B64_save_data_to_temp();
                    int rv = Unpack_get_next_entry(1);
                    if (rv == 1)
                    {
                        DebugAbort("No entries");
                        return;
                    }
                    float ttime = GetTimeFromData();
                    if (ttime >= time_start)
                        break;
                    G_time_start_pos = ee_getc_pos_to;
                    B64_save_data_from_temp();
                }
                G_time_start = time_start;
                // Re-decodes the cached entry so data_rec holds the first record shown.
                ee_getc_pos = G_time_start_pos;
                B64_restore_data();
                int rv2 = Unpack_get_next_entry(1);
                if (rv2 == 1)
                {
                    DebugAbort("No entries (2)");
                    return;
                }
                last_log_ticks = GetLogTicksFromData();
            }

            // draw hash marks on x-axis
            x = G_X0;
            // 40 columns, matching the labels filled by Gap_make_time_tbl.
            G_time_max = S_OFFSET;

            // print vertical annotation lines and grey lines on graph
            for (int stime = 0; stime < G_time_max; stime++)
            {
                e.Graphics.DrawLine(Pens.LightGray, x, 0, x, Height);

                if (stime != 0)
                {
                    bool gap_flag = false;
                    float time_sec = 0;
                    int tix = Gap_time_tbl[stime];
                    int tix1 = Gap_time_tbl[stime - 1];
                    // Adjacent labels more than one step apart mark a gap, drawn as a double line
                    // half a column to the left.
                    if ((tix - tix1) != (int)G_time_inc)
                        gap_flag = true;
                    time_sec = tix;
                    if (gap_flag)
                    {
                        float xx = x - G_X_unit / 2;
                        e.Graphics.DrawLine(Pens.DarkGoldenrod, xx - 1, 0, xx - 1, Height);
                        e.Graphics.DrawLine(Pens.DarkGoldenrod, xx + 1, 0, xx + 1, Height);
                    }
                    // Label: the time divided by 100, split into hours, minutes and seconds.
                    // Example: 372000 gives 3720, shown as 01:02:00.
                    int tenth_secs =   (int)(time_sec / 100);
                    int n_hours = tenth_secs / 3600;
                    int n_mins = (tenth_secs % (3600)) / 60;
                    int n_secs = tenth_secs % 60;
                    string str;
                    if (n_hours == 0)
                    {
                        str = String.Format("     {0:00}:{1:00}", n_mins, n_secs);
                    }
                    else
                    {
                        str = String.Format("{0:00}:{1:00}:{2:00}", n_hours, n_mins, n_secs);
                    }
                    e.Graphics.DrawString(str, this.Font, Brushes.DarkSlateGray,
                       x - 30, G_Y0 + 10);
                }
                x += G_X_unit;
                if (x > Width)
                {
                    break;
                }
            }
            // print mode strings
            {
                e.Graphics.DrawString(" Xstatus", Font, Brushes.DarkSlateGray, 
                    G_X0 - S_OFFSET, G_Y0 + YOFF_XSTATUS + YADJUST_TXT);
                e.Graphics.DrawString("   Fi/Co", Font, Brushes.DarkSlateGray, 
                    G_X0 - S_OFFSET, G_Y0 + YOFF_FI_CO + YADJUST_TXT);
                e.Graphics.DrawString("   Fe/Rv", Font, Brushes.DarkSlateGray,
                    G_X0 - S_OFFSET, G_Y0 + YOFF_FE_RV + YADJUST_TXT);
                 e.Graphics.DrawString("  Mode", Font, Brushes.DarkSlateGray, 
                    G_X0 - S_OFFSET, G_Y0 + 65);
            }

            // print run number at upper left corner
            string s3 = "Run:" + Form1.d_r.run_number.ToString();
            e.Graphics.DrawString(s3, this.Font, Brushes.Black,
                S_OFFSET, 10);

                // Main draw loop
            ee_getc_pos = G_time_start_pos;
            // Restart decoding at the cached entry with its M8 snapshot; this first entry is the
            // previous record of the first segment.
            B64_restore_data();
            int rv3 = Unpack_get_next_entry(1);    // Get first entry;
            if (rv3 == 1)
            {
                DebugAbort( "No entries (2)");
                return;
            }
            last_data = data_rec;
            last_log_ticks = GetLogTicksFromData();
            float last_x = 0;
            int last_hub_motor_angle = 9999;
            int last_bl_command = '.';
            int hub_pwm_reverse = 0;
            bool hub_motor_dir_coarse = false;
            bool latch_dir_pwm = false;
            for (; ; )
            {
                if (Unpack_get_next_entry(1) == 1)
                    break;
                // G_time_inc was just read from numTimeIncs; if it differs from the value the data
                // were built for, return and let the next timer-driven paint rebuild.
                if ((G_time_inc) != G_time_inc_save)
                {
                    timerLogDisplay.Enabled = true;     // repaint with the new time units
                    return;
                }
                int log_ticks = GetLogTicksFromData();

                // x is where the current record starts, ltx where the previous one started
                // (clamped to the left edge), lx the tick before the current one, so traces hold
                // the previous value flat from ltx to lx and then slope to the new value at x.
                x = (Gap_XfromLogTicks(log_ticks));
                last_x = x;
                if (x >= G_X0)
                {
                    float ltx = Gap_XfromLogTicks(last_log_ticks);
                    if (ltx < G_X0) ltx = G_X0;
                    float lx = Gap_XfromLogTicks(log_ticks - 1);
                    if (lx >= x)
                    {
                        DebugAbort( "Form1_Paint:x3 >= x");
                    }
                     
                    if (x > Width)     // x is right side of bar
                        x = Width;
                    // Stop strips sit just above the lower baseline.
                    float ybase = G_Y0 - G_Y_unit;
                    float stops_height = G_Y_unit / 20;
                    float stops_step = G_Y_unit / 10;
                    y = ybase - stops_height - stops_step;
                    // The previous record's span and the current tick each get their own strip
                    // segment.
                    if (ltx < lx)
                    {
                        float w = lx - ltx;
                        DisplayStops(e, ltx, y, w, stops_height, last_data);
                    }
                    if (lx >= G_X0)
                    {
                        float w = x - lx;
                        DisplayStops(e, lx, y, w, stops_height, data_rec);
                    }
                    y = 0;
                    if (lx >= G_X0)
                    {
                        // display bl_voltage w PWM
                        if (data_rec.bl_voltage != 0)
                        {
                            if (data_rec.pwm_val != 0)
                            {
                                mh_debug();
                            }
                            // Delta-rpm trace: the signed pwm value from the previous to the
                            // current record.
                            if (cb_ac_delta_rpm.Checked)
                            {
                                y = GetYfromBL_pwm_rpm(last_data.pwm_val);
                                Pen P_pen = Pens.BlueViolet;
                                float fy2 = GetYfromBL_pwm_rpm(data_rec.pwm_val);
                                e.Graphics.DrawLine(P_pen, ltx, y, x, fy2);
                                if (!first_deltar_rpm)
                                {
                                    if (Is_mouse_in_zone(x, fy2, ltx, y))
                                    {
                                        first_deltar_rpm = true;
                                        string rpm_txt = Delta_rpm_change.ToString();
                                        e.Graphics.DrawString(rpm_txt, this.Font, Brushes.Blue,
                                            Global_p.X, fy2 - 12);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // display PWM without bl_voltage
                            if (last_data.pwm_val != 0)
                            {
                                // Without hub voltage the controller's pwm is drawn as one bar per
                                // tick, holding the previous value across the ticks between
                                // records until a bar reaches the current record's x.
                                for (int ii = last_log_ticks + 1; ii < log_ticks; ii ++)
                                {
                                    if(DisplayPWMbar(ii, log_ticks, last_data.pwm_val, last_data.motor_drive_state, e))
                                        break;
                                }
                            }
                            if (data_rec.pwm_val != 0)
                            {
                                DisplayPWMbar(log_ticks, log_ticks, 
                                    data_rec.pwm_val, data_rec.motor_drive_state, e);
                            }
                        }
                    }
                    // display bl_command/bl_speed bars
                    if (data_rec.bl_voltage != 0)
                    {
                        // The same per-tick filling is used for the hub command bars, the DAC bars
                        // (only with the motor-enabled bit set) and the flag bars.
                        if (last_data.bl_command != 0)
                        {
                            for (int ii = last_log_ticks + 1; ii < log_ticks; ii++)
                            {
                                if (Display_bl_command_bar(ii, log_ticks,
                                    last_data.bl_speed, last_data.bl_command, e))
                                    break;
                            }
                        }
                        if (data_rec.bl_command != 0)
                        {
                            Display_bl_command_bar(log_ticks, log_ticks,
                                data_rec.bl_speed, data_rec.bl_command, e);
                        }
                    }
                    // display bl_dac0_v
                    if (data_rec.bl_voltage != 0)
                    {
                        if (cb_hub_dac.Checked)
                        {
                            if (last_data.bl_dac0_v != 0 && (last_data.bl_flags & BL_MOTOR_ENABLED_BIT) != 0)
                            {
                                for (int ii = last_log_ticks + 1; ii < log_ticks; ii++)
                                {
                                    if (Display_bl_dac0_v_bar(ii, log_ticks,
                                        last_data.bl_dac0_v, e))
                                        break;
                                }
                            }
                            if (data_rec.bl_dac0_v != 0 && (data_rec.bl_flags & BL_MOTOR_ENABLED_BIT) != 0)
                            {
                                Display_bl_dac0_v_bar(log_ticks, log_ticks,
                                    data_rec.bl_dac0_v, e);
                            }
                        }
                    }
                    // display BL_NOT_READY bar
                    if (data_rec.bl_voltage != 0)
                    {
                        if ((last_data.bl_flags & BL_NOT_READY_BIT) != 0)
                        {
                            for (int ii = last_log_ticks + 1; ii < log_ticks; ii++)
                            {
                                if (Display_bl_flags_bar(ii, log_ticks,
                                    last_data.bl_flags, e))
                                    break;
                            }
                        }
                        if ((data_rec.bl_flags & BL_NOT_READY_BIT) != 0)
                        {
                            Display_bl_flags_bar(log_ticks, log_ticks, data_rec.bl_flags, e);
                        }
                    }
                    // display BL_NO_FEATHER bar
                    if (data_rec.bl_voltage != 0)
                    {
                        if ((last_data.bl_flags & BL_NO_FEATHER_BIT) != 0)
                        {
                            for (int ii = last_log_ticks + 1; ii < log_ticks; ii++)
                            {
                                if (Display_bl_flags_bar(ii, log_ticks,
                                    last_data.bl_flags, e))
                                    break;
                            }
                        }
                        if ((data_rec.bl_flags & BL_NO_FEATHER_BIT) != 0)
                        {
                            Display_bl_flags_bar(log_ticks, log_ticks, data_rec.bl_flags, e);
                        }
                    }

                    y = 0;
                    if (lx >= G_X0)
                    {
                        // Set rpm in blue: flat at the previous value, then to the new value; the
                        // slope is drawn only when op_mode is not 0.
                        if (cb_ac_rpm.Checked)
                        {
                            // draw setrpm
                            y = (GetYfromRPM(last_data.setspeed));
                            if (ltx < lx)
                            {
                                e.Graphics.DrawLine(bluePen, ltx, y, lx, y);
                            }
                            if (data_rec.op_mode != 0)
                            {
                                float f2 = (GetYfromRPM(data_rec.setspeed));
                                e.Graphics.DrawLine(bluePen, lx, y, x, f2);
                                if (!first_setrpm2)
                                {
                                    if (Is_mouse_in_zone(x, f2, ltx, y))
                                    {
                                        first_setrpm2 = true;
                                        string rpm_txt = data_rec.setspeed.ToString();
                                        e.Graphics.DrawString(rpm_txt, this.Font, Brushes.Blue,
                                            Global_p.X, f2 - 12);
                                    }
                                }
                            }
                        }
                    }

                    // Translucent band of setspeed plus and minus deadband, for the previous span
                    // and for the current tick.
                    if (data_rec.deadband != 0)
                    {
                        float setrpm_h;
                        float setrpm_l;
                        float ys;
                        if (ltx < lx)
                        {
                            ys = (GetYfromRPM(last_data.setspeed + last_data.deadband));
                            setrpm_l = (GetYfromRPM(last_data.setspeed - last_data.deadband));
                            e.Graphics.FillRectangle(Deadband_brush, ltx, ys, lx - ltx, setrpm_l - ys);
                        }
                        setrpm_h = (GetYfromRPM(data_rec.setspeed + data_rec.deadband));
                        setrpm_l = (GetYfromRPM(data_rec.setspeed - data_rec.deadband));
                        e.Graphics.FillRectangle(Deadband_brush, lx, setrpm_h, x - lx, setrpm_l - setrpm_h);
                    }
                    if (lx >= G_X0 && cb_ac_rpm.Checked)
                    {
                        y = GetYfromRPM(data_rec.actualspeed);
                        float ry = (GetYfromRPM(last_data.actualspeed));
                        e.Graphics.DrawLine(redPen, ltx, ry, x, y);
                        if (!first_actrpm )
                        {
                            if (Is_mouse_in_zone(x, y, ltx, ry))
                            {
                                first_actrpm = true;
                                string rpm_txt = data_rec.actualspeed.ToString();
                                e.Graphics.DrawString(rpm_txt, this.Font, Brushes.Blue,
                                    Global_p.X, y - 12);
                            }
                        }
                    }

                    // Current in brown; besides the hover label, the first segment drawn also
                    // prints a value label at its start.
                    if (lx >= G_X0 && cb_ac_current.Checked)
                    {
                        y = (GetYfromCurrent(data_rec.current));
                        float y2 = (GetYfromCurrent(last_data.current));
                        if (ltx < lx)
                        {
                            e.Graphics.DrawLine(Pens.Brown, ltx, y2, lx, y2);
                        }
                        e.Graphics.DrawLine(Pens.Brown, lx, y2, x, y);
                        if (!first_current)
                        {
                            if (Is_mouse_in_zone(x, y, ltx, y2))
                            {
                                first_current = true;
                                float fcur = data_rec.current;
                                fcur /= 100;
                                string cur_str = fcur.ToString("F1") + "A";
                                e.Graphics.DrawString(cur_str, this.Font, Brushes.Blue,
                                    Global_p.X, y - 12);
                            }
                        }
                        if (!first_current2)
                        {
                            first_current2 = true;
                            float fcur = data_rec.current;
                            fcur /= 100;
                            string cur_str = fcur.ToString("F1") + "A";
                            e.Graphics.DrawString(cur_str, this.Font, Brushes.Blue,
                                ltx, y2 - 12);
                        }
                    }

                    // throttle
                    if (data_rec.throttle != 0xFF && data_rec.throttle != 0)
                    {
                        // Reached only for throttle values other than 0 and 0xFF.
                        if (lx >= G_X0)
                        {
                            y = (GetYfromThrottle(data_rec.throttle));
                            float y2 = (GetYfromThrottle(last_data.throttle));
                            if (ltx < lx)
                            {
                                e.Graphics.DrawLine(greenPen, ltx, y2, lx, y2);
                            }
                            e.Graphics.DrawLine(greenPen, lx, y2, x, y);
                            if (!first_throttle)
                            {
                                if (Is_mouse_in_zone(x, y, ltx, y2))
                                {
                                    first_throttle = true;
                                    int fcur = data_rec.throttle;
                                    string cur_str = fcur.ToString() + "%";
                                    e.Graphics.DrawString(cur_str, this.Font, Brushes.Blue,
                                        Global_p.X, y - 12);
                                }
                            }
                        }
                    }

                    // voltage
                    if (data_rec.voltage != 0 && cb_ac_voltage.Checked)
                    {
                        // Voltage labels show the previous record's value in tenths of a volt.
                        if (lx >= G_X0)
                        {
                            y = (GetYfromVoltage(data_rec.voltage));
                            float y2 = (GetYfromVoltage(last_data.voltage));
                            if (ltx < lx)
                            {
                                e.Graphics.DrawLine(Pens.Violet, ltx, y2, lx, y2);
                            }
                            e.Graphics.DrawLine(Pens.Violet, lx, y2, x, y);
                            if (!first_voltage)
                            {
                                if (Is_mouse_in_zone(x, y, ltx, y2))
                                {
                                    first_voltage = true;
                                    float fcur = last_data.voltage;
                                    fcur /= 10;
                                    string cur_str = fcur.ToString("F1") + "V";
                                    e.Graphics.DrawString(cur_str, this.Font, Brushes.Blue,
                                        Global_p.X, y - 12);
                                }
                            }
                            if (!first_voltage2)
                            {
                                first_voltage2 = true;
                                float fcur = last_data.voltage;
                                fcur /= 10;
                                string cur_str = fcur.ToString("F1") + "V";
                                e.Graphics.DrawString(cur_str, this.Font, Brushes.Blue,
                                    ltx, y2 - 12);
                            }
                        }
                    }

                    // hub voltage
                    if (data_rec.bl_voltage != 0 && cb_hub_voltage.Checked)
                    {
                        if (lx >= G_X0)
                        {
                            y = (GetYfromBLVoltage(data_rec.bl_voltage));
                            float y2 = (GetYfromBLVoltage(last_data.bl_voltage));
                            if (ltx < lx)
                            {
                                e.Graphics.DrawLine(BL_voltage_pen, ltx, y2, lx, y2);
                            }
                            e.Graphics.DrawLine(BL_voltage_pen, lx, y2, x, y);
                            if (!first_bl_voltage)
                            {
                                if (Is_mouse_in_zone(x, y, ltx, y2))
                                {
                                    first_bl_voltage = true;
                                    int ibl_voltage = last_data.bl_voltage;
                                    float fcur = ibl_voltage;
                                    fcur /= 10;
                                    string cur_str = fcur.ToString("F1") + "V";
                                    e.Graphics.DrawString(cur_str, this.Font, Brushes.Blue,
                                        Global_p.X, y - 12);
                                }
                            }
                        }
                    }
                    if (data_rec.bl_angle != 0)
                    {
                        if (lx >= G_X0)
                        {
                            y = (GetYfromBL_angle(data_rec.bl_angle));
                            float y2 = (GetYfromBL_angle(last_data.bl_angle));
                        
                            if (ltx < lx)
                            {
                                e.Graphics.DrawLine(BL_angle_pen, ltx, y2, lx, y2);
                            }
                            e.Graphics.DrawLine(BL_angle_pen, lx, y2, x, y);
                            if (!first_angle)
                            {
                                if (Is_mouse_in_zone(x, y, ltx, y2))
                                {
                                    first_angle = true;
                                    float bl_angle = last_data.bl_angle;
                                    bl_angle /= 10;
                                    string bl_angle_str = bl_angle.ToString("F1") + '\u00b0';
                                    e.Graphics.DrawString(bl_angle_str, this.Font, Brushes.Blue,
                                        Global_p.X, y - 12);
                                }
                            }
                            if (!first_angle2)
                            {
                                first_angle2 = true;
                                float bl_angle = last_data.bl_angle;
                                bl_angle /= 10;
                                string bl_angle_str = bl_angle.ToString("F1") + '\u00b0';
                                e.Graphics.DrawString(bl_angle_str, this.Font, Brushes.Blue,
                                    ltx, y2 - 12);
                            }
                        }
                    }

                    // BL_LINE_ERR
                    if (data_rec.bl_line_err_code != 0 && data_rec.bl_voltage != 0 )
                    {
                        if (lx >= G_X0)
                        {
                            // Line-error block: 100 pixels tall over the current tick. The hover
                            // label shows the code with a text from Line_err_codes or from the
                            // fixed codes below.
                            float h = 100;
                            float w = x - lx;
                            y = G_Y_pwm_base - h;
                            e.Graphics.FillRectangle(Line_error_brush, lx, y, w, h);
                            if (!first_bl_error)
                            {
                                if (Is_mouse_in_zone(x, G_Y_pwm_base, x + 2, G_Y_pwm_base - 5))
                                {
                                    first_bl_error = true;
                                    int err_code = data_rec.bl_line_err_code;
                                    string err_str = "Unknown line error";
                                    if (err_code > 0 && err_code <= 5)
                                    {
                                        err_str = Line_err_codes[err_code];
                                    }
                                    else
                                    {
                                        switch (err_code)
                                        {
                                            case 21:
                                                err_str = "Calib: Expecting 9 bytes";
                                                break;
                                            case 22:
                                                err_str = "Calib:Checksum error";
                                                break;
                                            case 31:
                                                err_str = "Diags:Expecting 9 bytes";
                                                break;
                                            case 32:
                                                err_str = "Diags:Checksum error";
                                                break;
                                        }
                                    }
                                    string rpm_txt = err_code.ToString() + "-" + err_str;
                                    e.Graphics.DrawString(rpm_txt, this.Font, Brushes.Blue,
                                        Global_p.X, G_Y_pwm_base - 12);
                                }
                            }
                        }
                    }

                    // hub temperature
                    if (data_rec.bl_temperature != 0 && data_rec.bl_voltage != 0 
                        && cb_hub_temperature.Checked)
                    {
                        // Temperature_celcius is set by the second GetYfromBL_temperature call, so
                        // the labels show the previous record's temperature.
                        if (lx >= G_X0)
                        {
                            y = (GetYfromBL_temperature(data_rec.bl_temperature));
                            float y2 = (GetYfromBL_temperature(last_data.bl_temperature));

                            if (ltx < lx)
                            {
                                e.Graphics.DrawLine(BL_temperature_pen, ltx, y2, lx, y2);
                            }
                            e.Graphics.DrawLine(BL_temperature_pen, lx, y2, x, y);
                            if (!first_bl_temp)
                            {
                                if (Is_mouse_in_zone(x, y, ltx, y2))
                                {
                                    first_bl_temp = true;
                                    int fcur = Temperature_celcius;
                                    string temperature = fcur.ToString() + '\u00b0' + " C";
                                    e.Graphics.DrawString(temperature, this.Font, Brushes.Blue,
                                        Global_p.X, y - 12);
                                }
                            }
                            if (!first_bl_temp2)
                            {
                                first_bl_temp2 = true;
                                int fcur = Temperature_celcius;
                                string temperature = fcur.ToString() + '\u00b0' + " C";
                                e.Graphics.DrawString(temperature, this.Font, Brushes.Blue,
                                    ltx, y2 - 12);
                            }
                        }
                    }

                    // controller temperature
                    if (data_rec.ac_temperature != 1000 && data_rec.bl_voltage != 0 
                        && cb_ac_temperature.Checked)
                    {
                        if (lx >= G_X0)
                        {
                            y = (GetYfromAC_temperature(data_rec.ac_temperature));
                            float y2 = (GetYfromAC_temperature(last_data.ac_temperature));

                            if (ltx < lx)
                            {
                                e.Graphics.DrawLine(Pens.HotPink, ltx, y2, lx, y2);
                            }
                            e.Graphics.DrawLine(Pens.HotPink, lx, y2, x, y);
                            if (!first_ac_temp)
                            {
                                if (Is_mouse_in_zone(x, y, ltx, y2))
                                {
                                    first_ac_temp = true;
                                    int fcur = data_rec.ac_temperature;
                                    string temperature = fcur.ToString() + '\u00b0' + " C";
                                    e.Graphics.DrawString(temperature, this.Font, Brushes.Blue,
                                        Global_p.X, y - 12);
                                }
                            }
                        }
                    }

                    // hub motor rpm
                    if (data_rec.bl_voltage != 0)
                    {
                        // Direction is inferred for the sign of the trace: when the encoder starts
                        // from zero, from the last non-idle command ('+' or 'F' coarse, '-' or 'R'
                        // fine); while turning, from the sign of the angle change, kept when the
                        // angle is unchanged. latch_dir_pwm keeps the direction from before this
                        // record for the segment's start point.
                        if (lx >= G_X0)
                        {
                            // The first record with hub voltage only sets last_hub_motor_angle.
                            if (last_hub_motor_angle != 9999)
                            {
                                latch_dir_pwm = hub_motor_dir_coarse;
                                if (data_rec.bl_command != '.')
                                    last_bl_command = data_rec.bl_command;
                                hub_pwm_reverse = data_rec.bl_angle - last_data.bl_angle;
                                if (data_rec.bl_enc_rpm != 0)
                                {
                                    if (log_ticks >= 300)
                                    {
                                        mh_debug();
                                    }
                                    if (last_data.bl_enc_rpm == 0)
                                    {
                                        switch (last_bl_command)
                                        {
                                            case '+':
                                            case 'F':
                                                hub_motor_dir_coarse = true;
                                                break;
                                            case '-':
                                            case 'R':
                                                hub_motor_dir_coarse = false;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        if (hub_pwm_reverse != 0)
                                        {
                                            if (hub_pwm_reverse > 0)
                                                hub_motor_dir_coarse = true;
                                            else
                                                hub_motor_dir_coarse = false;
                                        }
                                    }
                                }
                            }
                            last_hub_motor_angle = data_rec.bl_angle;
                            if (cb_hub_rpm.Checked)
                            {
                                y = GetYfromBL_enc_rpm(last_data.bl_enc_rpm,latch_dir_pwm);
                                float fy2 = GetYfromBL_enc_rpm(data_rec.bl_enc_rpm, hub_motor_dir_coarse);
                                e.Graphics.DrawLine(Pens.DarkGreen, ltx, y, x, fy2);
                                if (!first_hub_rpm)
                                {
                                    if (Is_mouse_in_zone(x, fy2, ltx, y))
                                    {
                                        first_hub_rpm = true;
                                        int hub_motor_rpm = data_rec.bl_enc_rpm * 32;
                                        string rpm_txt = hub_motor_rpm.ToString();
                                        e.Graphics.DrawString(rpm_txt, this.Font, Brushes.Blue,
                                            Global_p.X, fy2 - 12);
                                    }
                                }
                            }
                        }
                    } 
                }       // x >= G_X0

                // The current record becomes the previous one; the loop ends at the right edge or
                // at the end of data.
                last_data = data_rec;
                last_log_ticks = log_ticks;
                if (x >= Width)
                    break;
            }           // unpack loop
            // G_exit is set when ee_getc_read_buffer reads nothing.
            if (G_exit)
            {
                Close();
                return;
            }
            // Re-arming the timer schedules the next repaint.
            timerLogDisplay.Enabled = true;          // for interrupt
        }       // main paint

        private void timer1_Tick(object sender, EventArgs e)
        {
            this.Refresh();

        }
        private void numericUpDown1_ValueChanged(object sender, EventArgs e)
        {

        }
        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
        }

        private void numRPMinc_ValueChanged(object sender, EventArgs e)
        {
            G_rpm_inc = (float)numRPMinc.Value;
        }

        private void numTimeIncs_ValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Each tick repaints; no interval is set for this timer, so the Timer default of 100 ms
        /// applies.
        /// </summary>
        private void timerLogDisplay_Tick(object sender, EventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Accepts only 0, 1 or 2; the change takes effect at the next paint, which sees
        /// G_new_filter_val differ and redoes the first pass. An empty box is ignored without a
        /// message.
        /// </summary>
        private void tb_filter_TextChanged(object sender, EventArgs e)
        {
            int new_val;
            if (Int32.TryParse(tb_filter.Text, out new_val))
            {
                if (new_val >= 0 && new_val <= 2)
                {
                    G_new_filter_val = new_val;
                }
                else
                {
                    MessageBox.Show("Filter value must be 0,1 or 2", "Error");
                }
            }
            else
            {
                if(tb_filter.Text != "")
                    MessageBox.Show("Filter value must be 0,1 or 2", "Error");
            }
        }

        private void numTimeIncs_ValueChanged_1(object sender, EventArgs e)
        {
        }

        private void numRPMmax_ValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Toggles the trace checkboxes and the button text; the boxes start hidden and checked.
        /// </summary>
        private void btn_options_Click(object sender, EventArgs e)
        {
            Show_options = !Show_options;
            if (Show_options)
            {
                btn_options.Text = "Hide Select";
                cb_hub_temperature.Visible = true;
                cb_hub_voltage.Visible = true;
                cb_hub_rpm.Visible = true;
                cb_hub_dac.Visible = true;
                cb_ac_temperature.Visible = true;
                cb_ac_voltage.Visible = true;
                cb_ac_rpm.Visible = true;
                cb_ac_delta_rpm.Visible = true;
                cb_ac_current.Visible = true;
            }
            else
            {
                btn_options.Text = "Show Select";
                cb_hub_temperature.Visible = false;
                cb_hub_voltage.Visible = false;
                cb_hub_rpm.Visible = false;
                cb_hub_dac.Visible = false;
                cb_ac_temperature.Visible = false;
                cb_ac_voltage.Visible = false;
                cb_ac_rpm.Visible = false;
                cb_ac_delta_rpm.Visible = false;
                cb_ac_current.Visible = false;
            }
        }
    }
}
