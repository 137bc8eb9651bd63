/*
 * Drives Run History through Form3 against the collection fixture's controller and scripted
 * controllers, checking the listed rows, the messages for empty selections and controller errors,
 * and that a history cut off by silence still lists the runs read so far. Rows reads the first
 * eleven columns of each list item as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using AC200Diagnostics;

[Collection("AC210")]
public class RunHistoryTests
{
    [Fact]
    public void Run_history_lists_the_controller_runs_newest_first()
    {
        Form1 f = Ui.Connect();
        string[][] rows = null;
        string flash_size = null;
        Ui.Click(f.Controls["btn_run_history"], f3 =>
        {
            rows = Rows(f3);
            flash_size = f3.Controls["tb_flash_size"].Text;
            f3.Close();
            return true;
        });
        // Rows come newest first, whatever order the controller reports them in.
        Assert.Equal(new[] { "4", "3", "2", "1" }, rows.Select(r => r[0]));
        // run 2 of stubs/runs.csv: 148 s, RPM all along, motor 30 s, one over-current, one open circuit
        string start = new DateTime(2026, 11, 5, 14, 30, 0, DateTimeKind.Utc).ToLocalTime().ToString("yy-MM-dd HH:mm");
        // The percent column is motor time over run time: 30 of 148 seconds gives 20.27.
        Assert.Equal(new[] { "2", start, "0:02:28", "0:02:28", "0:00:30", "20.27", "1068", "1", "1", "", "" }, rows[2]);
        Assert.Equal("16.32", flash_size);
        // Closing Form3 without choosing leaves G_run_number at the 0 Form1 set, so nothing
        // downloads.
        Assert.Equal(0, Form1.G_run_number);
        f.Close();
    }

    [Fact]
    public void No_runs_selected_and_controller_errors_are_shown()
    {
        Form1 f = Ui.Connect();
        List<string> messages = new List<string>();
        File.Delete("AMDiags.log");
        Ui.Click(f.Controls["btn_run_history"],
            Ui.Choose("btn_view_selected"),
            Ui.Answer(messages),
            f3 =>
            {
                // a run the controller does not hold
                ((ListView)f3.Controls["listView1"]).Items[0].Text = "9";
                // Returns the Choose step's own result, so the click moves on to the next message
                // box.
                return Ui.Choose("btn_view_selected", 9)(f3);
            },
            Ui.Answer(messages));
        Assert.Equal(new[] { "No runs selected", "No log for run 9" }, messages);
        // Load_log writes the file only after ":A:OK", so the failed view leaves no file.
        Assert.False(File.Exists("AMDiags.log"));
        f.Close();
    }

    static string[][] Rows(Form f3)
    {
        return ((ListView)f3.Controls["listView1"]).Items.Cast<ListViewItem>()
            .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).Take(11).ToArray()).ToArray();
    }

    [Fact]
    public void A_controller_that_stops_in_the_history_is_said_and_the_runs_so_far_are_listed()
    {
        // The script never sends an ":A:" line, so Form3's read ends on the link timeout.
        Form1 f = Ui.Connect_scripted(new Dictionary<string, string[]>
        {
            { "ATXHIST=0", new[] { "OK", ":D:DiagsU={2,16320}", ":D:DiagsH2={6,848000000,148,148,30,1068,1,1,0,0}" } }
        });
        List<string> messages = new List<string>();
        string[][] rows = null;
        Ui.Click(f.Controls["btn_run_history"], Ui.Answer(messages), f3 =>
        {
            rows = Rows(f3);
            f3.Close();
            return true;
        });
        Assert.Equal(new[] { "No answer from AC210" }, messages);
        Assert.Equal(new[] { "6" }, rows.Select(r => r[0]));
        f.Close();
    }

    [Fact]
    public void Older_history_lines_fill_their_own_columns_and_a_blank_log_size_saves()
    {
        // the older keyword: run, rpm secs, motor secs, log bytes, overcurrent, opencircuit, restarts
        Form1 f = Ui.Connect_scripted(new Dictionary<string, string[]>
        {
            { "ATXHIST=0", new[] { "OK", ":D:DiagsU={2,16320}", ":D:DiagsH={6,148,30,1068,1,1,0,0}", ":D:DiagsH={5,60,0,0,0,0,0,0}", ":A:OK" } }
        });
        string[][] rows = null;
        string proceed = null;
        Ui.Click(f.Controls["btn_run_history"],
            f3 =>
            {
                rows = Rows(f3);
                return Ui.Choose("btn_save_selected", 5, 6)(f3);
            },
            box =>
            {
                proceed = box.Text;
                box.Close();
                return true;
            },
            f3 =>
            {
                f3.Close();
                return true;
            });
        // Older lines have no start time, so the second and third columns stay blank while the
        // rest fill as for newer lines.
        Assert.Equal(new[] { "6", "", "", "0:02:28", "0:00:30", "20.27", "1068", "1", "1", "", "" }, rows[0]);
        // A zero log size shows blank columns instead of "0".
        Assert.Equal(new[] { "5", "", "", "0:01:00", "0:00:00", "0.00", "", "", "", "", "" }, rows[1]);
        // The proceed box still offers the save when run 5 reports no log bytes.
        Assert.Equal("Save runs 5 to 6, filesize: 2K, save time: 0 (secs)", proceed);
        f.Close();
    }
}
