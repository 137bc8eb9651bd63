/*
 * Saves a range of runs through Run History, the confirmation box and the save file dialog, first
 * cancelling, then saving under a typed name, and checks the file's byte layout, the progress bar
 * and the status line. All walks nested controls, since dialog buttons sit inside inner panels.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using AC200Diagnostics;

[Collection("AC210")]
public class SaveTests
{
    /// <summary>
    /// Depth first: each child comes before its own children.
    /// </summary>
    static IEnumerable<Control> All(Control c)
    {
        return c.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
    }

    static bool Press_button(Form f, string text)
    {
        // First throws when no button has that text, which fails the click step.
        All(f).OfType<Button>().First(b => b.Text == text).PerformClick();
        return true;
    }

    [Fact]
    public void Save_selected_downloads_the_chosen_runs_into_a_file()
    {
        Form1 f = Ui.Connect();
        string file = Path.Combine(Path.GetTempPath(), "ac210_saved_runs.log");
        File.Delete(file);
        File.Delete("AC210_runs_1_to_2.log");
        // Cancel in the file dialog saves nothing
        Ui.Click(f.Controls["btn_run_history"], Ui.Choose("btn_save_selected", 1, 2), box => Press_button(box, "Yes"),
            dialog => Press_button(dialog, "Cancel"));
        Assert.False(File.Exists("AC210_runs_1_to_2.log"));
        Ui.Click(f.Controls["btn_run_history"], Ui.Choose("btn_save_selected", 1, 2, 3), box => Press_button(box, "Yes"),
            dialog =>
            {
                // The file name box starts with the name Save_runs built for runs 1 to 3; typing
                // over it saves to the temp path instead.
                All(dialog).OfType<ComboBox>().First(c => c.Text == "AC210_runs_1_to_3.log").Text = file;
                return Press_button(dialog, "Save");
            });
        byte[] log = File.ReadAllBytes(file);
        // each run from its run-start escape, in order
        Assert.Equal(0, Ui.Index(log, 254, 123, 1, 1, 0));
        Assert.InRange(Ui.Index(log, 254, 123, 1, 2, 0), 1, Ui.Index(log, 254, 123, 1, 3, 0) - 1);
        Assert.Equal(255, log[log.Length - 1]);
        ProgressBar progress = (ProgressBar)f.Controls["progressBar1"];
        // The value equals the log length, so the maximum set from progressLoadBytes was not below
        // it.
        Assert.Equal(Form1.progressLoadBytes, progress.Maximum);
        Assert.Equal(log.Length, progress.Value);
        Assert.Equal("Saved " + file + ", " + log.Length + " bytes", f.Controls["tb_status"].Text);
        f.Close();
    }
}
