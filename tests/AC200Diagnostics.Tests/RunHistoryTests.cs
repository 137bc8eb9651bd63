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
            rows = ((ListView)f3.Controls["listView1"]).Items.Cast<ListViewItem>()
                .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
            flash_size = f3.Controls["tb_flash_size"].Text;
            f3.Close();
            return true;
        });
        Assert.Equal(new[] { "4", "3", "2", "1" }, rows.Select(r => r[0]));
        // run 2 of stubs/runs.csv: 148 s, RPM all along, motor 30 s, one over-current, one open circuit
        string start = new DateTime(2026, 11, 5, 14, 30, 0, DateTimeKind.Utc).ToLocalTime().ToString("yy-MM-dd HH:mm");
        Assert.Equal(new[] { "2", start, "0:02:28", "0:02:28", "0:00:30", "20.27", "1068", "1", "1", "", "" }, rows[2].Take(11));
        Assert.Equal("16.32", flash_size);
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
                return Ui.Choose("btn_view_selected", 9)(f3);
            },
            Ui.Answer(messages));
        Assert.Equal(new[] { "No runs selected", "No log for run 9" }, messages);
        Assert.False(File.Exists("AMDiags.log"));
        f.Close();
    }
}
