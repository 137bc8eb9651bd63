/*
 * Views runs in Form2 through Run History and checks the downloaded AMDiags.log, Form2's adjusted
 * AMDiags.tmp, the filter levels, a time units change, repeated views and a garbled download.
 * When_drawn makes a step that waits until Form2's scroll bar range leaves its designer value,
 * then runs the given action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using AC200Diagnostics;

[Collection("AC210")]
public class ViewTests
{
    // Form2 sets its time scroll bar's range (1000 in its designer) once it has read the run
    static int Units(Form f2)
    {
        // The range stands for the chart's time units, so a change of it shows the run was
        // redrawn.
        return ((ScrollBar)f2.Controls["hScrollBar1"]).Maximum;
    }

    // Step: once Form2 has drawn the run
    static Func<Form, bool> When_drawn(Action<Form, int> then)
    {
        return f2 =>
        {
            // Returning false keeps the click on this step, so it is tried again on the next tick.
            if (Units(f2) == 1000)
            {
                return false;
            }
            then(f2, Units(f2));
            return true;
        };
    }

    /// <summary>
    /// Shared by all tests; it holds no state, so each use starts fresh.
    /// </summary>
    static Func<Form, bool> Close_when_drawn = When_drawn((f2, units) => f2.Close());

    [Fact]
    public void View_selected_downloads_the_run_and_draws_it()
    {
        Form1 f = Ui.Connect();
        Ui.Click(f.Controls["btn_run_history"], Ui.Choose("btn_view_selected", 2), Close_when_drawn);
        // The run number Form1 passes to Form2 is the one chosen in Run History.
        Assert.Equal(2, Form1.d_r.run_number);
        byte[] log = File.ReadAllBytes("AMDiags.log");
        // The download starts with run 2's opening bytes and ends with a 255.
        Assert.Equal(new byte[] { 254, 123, 1, 2, 0 }, log.Take(5));
        Assert.Equal(255, log[log.Length - 1]);
        // Form2's adjusted file: the run, with the steady cruise of stubs/runs.csv made a gap
        byte[] adjusted = File.ReadAllBytes("AMDiags.tmp");
        Assert.Equal(new byte[] { 254, 123, 10 }, adjusted.Take(3));
        Assert.True(Ui.Index(adjusted, 254, 123, 11) > 0);
        f.Close();
    }

    [Fact]
    public void Filter_level_0_keeps_every_record_and_2_makes_the_gap()
    {
        Form1 f = Ui.Connect();
        List<string> messages = new List<string>();
        int units2 = 0;
        int units0 = 0;
        Ui.Click(f.Controls["btn_run_history"], Ui.Choose("btn_view_selected", 2),
            When_drawn((f2, units) =>
            {
                units2 = units;
                // Deferred with Later so the message box for the invalid value comes to the next
                // step.
                Ui.Later(f2, () => f2.Controls["tb_filter"].Text = "5");
            }),
            Ui.Answer(messages),
            f2 =>
            {
                f2.Controls["tb_filter"].Text = "0";
                return true;
            },
            f2 =>
            {
                units0 = Units(f2);
                // Waits until the chart range has changed from the level 2 drawing before closing.
                return units0 != units2 && Close_when_drawn(f2);
            });
        Assert.Equal(new[] { "Filter value must be 0,1 or 2" }, messages);
        // Level 0 keeps every record, so the chart spans well more units than with the gap.
        Assert.True(units0 > units2 + 10);
        // With no gap the marker sequence does not appear in the adjusted file.
        Assert.Equal(-1, Ui.Index(File.ReadAllBytes("AMDiags.tmp"), 254, 123, 11));
        f.Close();
    }

    [Fact]
    public void Chart_is_drawn_again_after_a_time_units_change()
    {
        Form1 f = Ui.Connect();
        int units100 = 0;
        int units200 = 0;
        Ui.Click(f.Controls["btn_run_history"], Ui.Choose("btn_view_selected", 2),
            When_drawn((f2, units) =>
            {
                units100 = units;
                ((NumericUpDown)f2.Controls["numTimeIncs"]).Value = 200;
            }),
            f2 =>
            {
                units200 = Units(f2);
                // Waits for the redraw with the new increment before closing.
                return units200 != units100 && Close_when_drawn(f2);
            });
        // Larger time increments need fewer units for the same run.
        Assert.True(units200 < units100);
        f.Close();
    }

    [Fact]
    public void View_works_more_than_once_in_a_session()
    {
        Form1 f = Ui.Connect();
        // run 4 of stubs/runs.csv logs under 1 KB, a single page
        foreach (int run in new[] { 1, 4 })
        {
            // Each view downloads and draws again, and d_r.run_number follows the chosen run.
            Ui.Click(f.Controls["btn_run_history"], Ui.Choose("btn_view_selected", run), Close_when_drawn);
            Assert.Equal(run, Form1.d_r.run_number);
        }
        f.Close();
    }

    [Fact]
    public void A_garbled_log_line_fails_the_view_and_the_link_stays_in_step()
    {
        // One of the scripted log lines does not parse as base64, while the reply still ends with
        // ":A:OK".
        Form1 f = Ui.Connect_scripted(new Dictionary<string, string[]>
        {
            { "ATXHIST=0", new[] { "OK", ":D:DiagsU={1,16320}", ":D:DiagsH2={6,848000000,4,4,0,40,0,0,0,0}", ":A:OK" } },
            { "ATXLOG=6,6", new[] { "OK", ":D:Log=/nt7AQYAAQ==", ":D:Log=/nt", ":D:Log=/w==", ":A:OK" } }
        });
        List<string> messages = new List<string>();
        File.Delete("AMDiags.log");
        Ui.Click(f.Controls["btn_run_history"], Ui.Choose("btn_view_selected", 6), Ui.Answer(messages));
        Assert.Equal(new[] { "Garbled log line from AC210" }, messages);
        // The garbled view writes no file even though the controller reported success.
        Assert.False(File.Exists("AMDiags.log"));
        // A second history request still lists run 6, so Load_log read through to the closing line
        // and the link stayed in step.
        Ui.Click(f.Controls["btn_run_history"], f3 =>
        {
            Assert.Equal("6", ((ListView)f3.Controls["listView1"]).Items[0].Text);
            f3.Close();
            return true;
        });
        f.Close();
    }
}
