/*
 * Connects to an AC200 or AC210 controller and downloads its run logs, over a serial port or, when
 * the port text has the form host:port, a TCP link. Connect sends ATI and parses the reply into
 * public static fields, and Run History is enabled only after a good reply. After the Form3 dialog
 * closes, a nonzero G_first_run saves runs G_first_run to G_last_run to a chosen file; otherwise a
 * nonzero G_run_number downloads that one run to AMDiags.log and shows it in Form2. All controller
 * traffic goes through Link_ReadLine and Link_WriteLine, which pick the link by DataFrom.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace AC200Diagnostics
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Holds the log sizes reported by the controller; Connect fills max_pages from the third
        /// ATI field.
        /// </summary>
        public struct td_LogCtl
        {
            public int max_pages;               // flash size in 1 KB pages
        }

        /// <summary>
        /// Opened only for a serial link (DataFrom 0); Link_close closes it but leaves the object
        /// in place.
        /// </summary>
        public static SerialPort ComPort;
        public static int DataFrom;             // 0 serial port, 2 network link
        public static bool AC210_Connected;
        /// <summary>
        /// Set from the second ATI field; it stays unchanged if a later connect fails before
        /// parsing.
        /// </summary>
        public static int AC200_version_tnum;
        /// <summary>
        /// Raw parameter block from the fourth ATI field, two hex digits per byte.
        /// </summary>
        public static byte[] ParamBuff;
        public static td_LogCtl LogCtl;
        /// <summary>
        /// Form1 sets only run_number, just before Form2 opens.
        /// </summary>
        public static Form2.td_stats d_r;

        /// <summary>
        /// Form1 resets this to 0 before Run History and reads it after Form3 closes, together with
        /// G_first_run and G_last_run, to choose between view and save.
        /// </summary>
        public static int G_run_number;
        public static int G_first_run;
        public static int G_last_run;
        /// <summary>
        /// Used as the progress bar maximum when saving a range of runs.
        /// </summary>
        public static int progressLoadBytes;
        /// <summary>
        /// Tells Form2 which downloaded file to chart.
        /// </summary>
        public static string G_log_chart_filename;

        /// <summary>
        /// These three are set only by a network connect; Link_close drops the client but not the
        /// reader or writer.
        /// </summary>
        static TcpClient G_tcp;
        static StreamReader G_tcp_reader;
        static StreamWriter G_tcp_writer;

        /// <summary>
        /// Applied both as the serial ReadTimeout and as the TCP ReceiveTimeout, so a silent
        /// controller ends each read after about 3 s.
        /// </summary>
        const int LINK_TIMEOUT = 3000;  // ms

        public Form1()
        {
            InitializeComponent();
        }

        // "!timeout" when no line comes or the link is closed, as Form3 reads the serial port
        public static string Data_ReadLine()
        {
            string str;
            try
            {
                // On a network link a receive timeout surfaces as an IOException, and a closed
                // link returns null; both become "!timeout".
                str = G_tcp_reader.ReadLine();
            }
            catch (IOException)
            {
                str = null;
            }
            if (str == null)
            {
                return "!timeout";
            }
            // Strips the CR of a CRLF line end, because ReadLine splits only at LF.
            return str.TrimEnd('\r');
        }

        public static void Data_WriteLine(string str)
        {
            G_tcp_writer.WriteLine(str);
        }

        public static void Comport_Change_Baud(int baud)
        {
            ComPort.BaudRate = baud;
        }

        // one line from either link, "!timeout" when none comes
        static string Link_ReadLine()
        {
            try
            {
                if (DataFrom == 2)
                {
                    // Data_ReadLine already turns network timeouts into "!timeout"; the catch
                    // below handles the serial port's TimeoutException.
                    return Data_ReadLine();
                }
                return ComPort.ReadLine().TrimEnd('\r');
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                return "!timeout";
            }
        }

        static void Link_WriteLine(string str)
        {
            if (DataFrom == 2)
            {
                Data_WriteLine(str);
            }
            else
            {
                ComPort.WriteLine(str);
            }
        }

        static void Link_close()
        {
            // Cleared first, so the flag is false even when nothing was open.
            AC210_Connected = false;
            if (ComPort != null && ComPort.IsOpen)
            {
                ComPort.Close();
            }
            if (G_tcp != null)
            {
                G_tcp.Close();
                G_tcp = null;
            }
        }

        void Link_open(string port)
        {
            // The last colon separates host from port; a name with no colon, or one starting with
            // a colon (ix 0), opens a serial port instead.
            int ix = port.LastIndexOf(':');
            if (ix > 0)
            {
                // host:port is the network link
                G_tcp = new TcpClient();
                G_tcp.Connect(port.Substring(0, ix), int.Parse(port.Substring(ix + 1)));
                G_tcp.ReceiveTimeout = LINK_TIMEOUT;
                G_tcp_reader = new StreamReader(G_tcp.GetStream(), Encoding.ASCII);
                G_tcp_writer = new StreamWriter(G_tcp.GetStream(), Encoding.ASCII);
                // Sends each command with a bare LF and flushes it at once, so the controller sees
                // it before the reply is awaited.
                G_tcp_writer.NewLine = "\n";
                G_tcp_writer.AutoFlush = true;
                DataFrom = 2;
            }
            else
            {
                // Serial commands always start at 19200 baud, 8 data bits, no parity, one stop
                // bit; Load_log raises the rate only for the download.
                ComPort = new SerialPort(port, 19200, Parity.None, 8, StopBits.One);
                ComPort.ReadTimeout = LINK_TIMEOUT;
                ComPort.Open();
                DataFrom = 0;
            }
        }

        private void btn_connect_Click(object sender, EventArgs e)
        {
            string port = tb_port.Text.Trim();
            // Closes any earlier link before opening a new one, so a reconnect never leaves two
            // links open.
            Link_close();
            btn_run_history.Enabled = false;
            tb_status.Text = "Not connected";
            try
            {
                Link_open(port);
                Link_WriteLine("ATI");
                // AC210,<firmware number>,<flash pages>,<parameter block as hex>
                string[] ati = Link_ReadLine().Split(',');
                // Accepts both model names but needs at least four fields; any other reply,
                // including "!timeout", is reported as no answer.
                if (ati.Length < 4 || (ati[0] != "AC210" && ati[0] != "AC200"))
                {
                    throw new IOException("No answer from an AC200/AC210");
                }
                AC200_version_tnum = int.Parse(ati[1]);
                LogCtl.max_pages = int.Parse(ati[2]);
                // An odd number of hex digits drops the last one; for example "0A1B" gives the
                // bytes 0x0A and 0x1B.
                ParamBuff = new byte[ati[3].Length / 2];
                for (int i = 0; i < ParamBuff.Length; i++)
                {
                    ParamBuff[i] = Convert.ToByte(ati[3].Substring(i * 2, 2), 16);
                }
                // An AC200 reply connects too, but leaves AC210_Connected false.
                AC210_Connected = ati[0] == "AC210";
                tb_status.Text = ati[0] + " firmware " + ati[1] + " on " + port;
                btn_run_history.Enabled = true;
            }
            catch (Exception ex)
            {
                // Any parse or link failure closes the link again and reports it as "port:
                // message", leaving Run History disabled.
                Link_close();
                MessageBox.Show(port + ": " + ex.Message, "Connect");
            }
        }

        private void btn_run_history_Click(object sender, EventArgs e)
        {
            G_run_number = 0;
            Form3 f3 = new Form3();
            f3.ShowDialog();
            // A nonzero range takes priority over a single run; when neither is set the dialog was
            // closed without a choice and nothing downloads.
            if (G_first_run != 0)
            {
                Save_runs();
            }
            else if (G_run_number != 0)
            {
                View_run();
            }
        }

        // download runs first..last with ATXLOG into the file; false after an error, with no file written
        bool Load_log(int first_run, int last_run, string filename)
        {
            MemoryStream log = new MemoryStream();
            string line;
            bool garbled = false;
            progressBar1.Value = 0;
            Link_WriteLine("ATXLOG=" + first_run + "," + last_run);
            // Only the serial link waits for the OK and switches to 115200 baud; over the network
            // the OK line is skipped by the loop, which ignores lines it does not recognise.
            if (DataFrom <= 1)
            {
                line = Link_ReadLine();
                if (line != "OK")
                {
                    MessageBox.Show("Invalid Response from AC210", "Error");
                    return false;
                }
                Comport_Change_Baud(115200);
            }
            while (true)
            {
                line = Link_ReadLine();
                // Each data line carries base64 after its seven-character prefix; decoded bytes
                // are appended in arrival order.
                if (line.StartsWith(":D:Log="))
                {
                    try
                    {
                        byte[] bytes = Convert.FromBase64String(line.Substring(7));
                        log.Write(bytes, 0, bytes.Length);
                    }
                    catch (FormatException)
                    {
                        // bytes lost: read on to the closing line, then fail
                        garbled = true;
                    }
                    // The bar is capped at its Maximum, so a log longer than the maximum leaves it
                    // full instead of throwing.
                    progressBar1.Value = Math.Min((int)log.Length, progressBar1.Maximum);
                    progressBar1.Refresh();
                }
                else if (line.StartsWith(":A:") || line == "!timeout")
                {
                    // Any ":A:" line or a timeout ends the download; the line left in line decides
                    // success below.
                    break;
                }
            }
            if (DataFrom <= 1)
            {
                // The rate is dropped back after every download, even a failed one, so the next
                // command is sent at the connect rate.
                Comport_Change_Baud(19200);
            }
            if (line != ":A:OK" || garbled)
            {
                // ":A:ERR:" replies show only the text after the prefix, for example ":A:ERR:No
                // log" shows "No log".
                MessageBox.Show(line.StartsWith(":A:ERR:") ? line.Substring(7) : garbled ? "Garbled log line from AC210" : "No answer from AC210", "Error");
                return false;
            }
            // Written only after the closing ":A:OK", so a failed download leaves any existing
            // file unchanged.
            File.WriteAllBytes(filename, log.ToArray());
            return true;
        }

        void View_run()
        {
            // Downloads the one run as the range G_run_number to G_run_number.
            if (!Load_log(G_run_number, G_run_number, "AMDiags.log"))
            {
                return;
            }
            d_r.run_number = (ushort)G_run_number;
            G_log_chart_filename = "AMDiags.log";
            tb_status.Text = "Run " + G_run_number + " downloaded";
            Form2 f2 = new Form2();
            f2.ShowDialog();
            // Form2 leaves its adjusted file open
            if (Form2.BinaryStreamIn != null)
            {
                Form2.BinaryStreamIn.Close();
            }
        }

        void Save_runs()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // For runs 1 to 3 the suggested name is AC210_runs_1_to_3.log; Cancel returns before
            // any command is sent.
            dialog.FileName = "AC210_runs_" + G_first_run + "_to_" + G_last_run + ".log";
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            progressBar1.Maximum = progressLoadBytes;
            if (Load_log(G_first_run, G_last_run, dialog.FileName))
            {
                tb_status.Text = "Saved " + dialog.FileName + ", " + new FileInfo(dialog.FileName).Length + " bytes";
            }
        }

        public static string FormatSeconds(int secs)
        {
            // Hours are not padded or wrapped; 148 gives "0:02:28" and 3725 gives "1:02:05".
            return String.Format("{0}:{1:00}:{2:00}", secs / 3600, (secs % 3600) / 60, secs % 60);
        }

        public static string FormatPercent2(int part, int whole)
        {
            // A zero whole gives an empty string instead of a division by zero.
            if (whole == 0)
            {
                return "";
            }
            // For example 30 of 148 gives "20.27".
            return String.Format("{0:0.00}", part * 100.0 / whole);
        }

        public static string Convert_utc_secs_since_2000_to_displaytime(uint secs)
        {
            // Seconds count from the fixed UTC epoch built here and are shown in local time.
            DateTime dt = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secs);
            return dt.ToLocalTime().ToString("yy-MM-dd HH:mm");
        }

        public static void listViewSetTextColour(ListViewItem item, int colour)
        {
            // Any nonzero colour gives red.
            item.ForeColor = (colour == 0) ? Color.Black : Color.Red;
        }
    }
}
