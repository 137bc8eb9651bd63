using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using AC200Diagnostics;

[Collection("AC210")]
public class SaveTests
{
    static IEnumerable<Control> All(Control c)
    {
        return c.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
    }

    static bool Press(Form f, string text)
    {
        All(f).OfType<Button>().First(b => b.Text == text).PerformClick();
        return true;
    }

    static int Run_start(byte[] log, int run)
    {
        for (int i = 0; i + 4 < log.Length; i++)
        {
            if (log[i] == 254 && log[i + 1] == 123 && log[i + 2] == 1 && log[i + 3] == run && log[i + 4] == 0)
            {
                return i;
            }
        }
        return -1;
    }

    [Fact]
    public void Save_selected_downloads_the_chosen_runs_into_a_file()
    {
        Form1 f = Ui.Connect();
        string file = Path.Combine(Path.GetTempPath(), "ac210_saved_runs.log");
        File.Delete(file);
        File.Delete("AC210_runs_1_to_2.log");
        // Cancel in the file dialog saves nothing
        Ui.Click(f.Controls["btn_run_history"], Ui.Choose("btn_save_selected", 1, 2), box => Press(box, "Yes"),
            dialog => Press(dialog, "Cancel"));
        Assert.False(File.Exists("AC210_runs_1_to_2.log"));
        Ui.Click(f.Controls["btn_run_history"], Ui.Choose("btn_save_selected", 1, 2, 3), box => Press(box, "Yes"),
            dialog =>
            {
                All(dialog).OfType<ComboBox>().First(c => c.Text == "AC210_runs_1_to_3.log").Text = file;
                return Press(dialog, "Save");
            });
        byte[] log = File.ReadAllBytes(file);
        Assert.Equal(0, Run_start(log, 1));
        Assert.InRange(Run_start(log, 2), 1, Run_start(log, 3) - 1);
        Assert.Equal(255, log[log.Length - 1]);
        ProgressBar progress = (ProgressBar)f.Controls["progressBar1"];
        Assert.Equal(Form1.progressLoadBytes, progress.Maximum);
        Assert.Equal(log.Length, progress.Value);
        Assert.Equal("Saved " + file + ", " + log.Length + " bytes", f.Controls["tb_status"].Text);
        f.Close();
    }
}
