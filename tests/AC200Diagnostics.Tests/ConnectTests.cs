/*
 * Checks Form1's connect over the network link against the controller run by the AC210 collection
 * fixture: a good ATI reply fills the static state and enables Run History, and a port with no
 * listener shows a message and leaves everything unconnected.
 */
using System.Windows.Forms;
using Xunit;
using AC200Diagnostics;

[Collection("AC210")]
public class ConnectTests
{
    [Fact]
    public void Connect_over_network_link_holds_the_controller_answer()
    {
        Form1 f = Ui.Connect();
        Assert.True(Form1.AC210_Connected);
        Assert.Equal(2, Form1.DataFrom);
        Assert.Equal(Ui.VERSION, Form1.AC200_version_tnum);
        Assert.Equal(16320, Form1.LogCtl.max_pages);
        // Bytes 6 and 7 of the parameter block read as a little-endian 16-bit value.
        Assert.Equal(Ui.TAKEOFF, Form1.ParamBuff[6] | (Form1.ParamBuff[7] << 8));
        Assert.True(f.Controls["btn_run_history"].Enabled);
        Assert.Contains("AC210 firmware " + Ui.VERSION, f.Controls["tb_status"].Text);
        f.Close();
    }

    [Fact]
    public void Port_with_nothing_behind_it_says_so_and_leaves_it_unconnected()
    {
        Form1 f = Ui.Connect();
        string message = null;
        // Free_port returns a port that was just released, so the connect is refused.
        f.Controls["tb_port"].Text = "127.0.0.1:" + Ui.Free_port();
        Ui.Click(f.Controls["btn_connect"], box => { message = Ui.Message(box); box.Close(); return true; });
        Assert.StartsWith("127.0.0.1:", message);
        Assert.False(Form1.AC210_Connected);
        Assert.False(f.Controls["btn_run_history"].Enabled);
        f.Close();
    }
}
