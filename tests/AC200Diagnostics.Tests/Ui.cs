using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using AC200Diagnostics;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The controller stand-in on the network link, for every test class of the collection "AC210"
public class StandIn : IDisposable
{
    public static int Port;
    Process process;

    public StandIn()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test output directory until the folder holding stubs/ac210.py is
        // reached.
        while (!File.Exists(Path.Combine(dir, "stubs", "ac210.py")))
        {
            // TrimEnd makes GetDirectoryName drop a folder rather than only the trailing slash.
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        }
        Port = Ui.Free_port();
        ProcessStartInfo psi = new ProcessStartInfo("python3",
            $"{dir}/stubs/ac210.py --tcp {Port} --version {Ui.VERSION} --takeoff {Ui.TAKEOFF}");
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        process = Process.Start(psi);
        // Tests must not connect before this line arrives, or nothing may be listening yet.
        process.StandardOutput.ReadLine();     // "network link: ..." once it listens
    }

    public void Dispose()
    {
        process.Kill();
    }
}

[CollectionDefinition("AC210")]
public class AC210Collection : ICollectionFixture<StandIn>
{
}

// Form1 as a user drives it, and answers to the dialogs that a click opens
static class Ui
{
    public const int VERSION = 10149;
    public const int TAKEOFF = 5400;

    /// <summary>
    /// Port 0 lets the system pick a free loopback port; the listener is stopped again so the
    /// caller can bind it.
    /// </summary>
    public static int Free_port()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Form1 shown and connected to the stand-in, or to the given port, as a user would do it
    public static Form1 Connect(string port = null)
    {
        Form1 f = new Form1();
        f.Show();
        f.Controls["tb_port"].Text = port ?? "127.0.0.1:" + StandIn.Port;
        ((Button)f.Controls["btn_connect"]).PerformClick();
        return f;
    }

    // Form1 connected to a controller that answers each command with the lines given for it and the rest with
    // nothing, for lines that the stand-in never sends
    public static Form1 Connect_scripted(System.Collections.Generic.Dictionary<string, string[]> answers)
    {
        // Every script gives the same ATI answer, so Connect always gets its reply.
        answers["ATI"] = new[] { "AC210," + VERSION + ",16320,0000000000001815" };
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        System.Threading.Thread controller = new System.Threading.Thread(() =>
        {
            // Serves one connection only; the listener stops once Form1 is in.
            TcpClient client = listener.AcceptTcpClient();
            listener.Stop();
            StreamReader reader = new StreamReader(client.GetStream());
            StreamWriter writer = new StreamWriter(client.GetStream());
            writer.AutoFlush = true;
            string command;
            string[] lines;
            try
            {
                while ((command = reader.ReadLine()) != null)
                {
                    // Commands with no entry get no reply, which is how a test makes Form1 wait.
                    if (answers.TryGetValue(command, out lines))
                    {
                        // Each line ends in CR LF, and all lines for a command go out in one
                        // write.
                        writer.Write(string.Join("", lines.Select(line => line + "\r\n")));
                    }
                }
            }
            catch (IOException)
            {
                // Form1 closed the link
            }
        });
        // Background, so a thread still blocked on the link does not keep the test process alive.
        controller.IsBackground = true;
        controller.Start();
        // The listener is already started, so Connect can reach it before the thread runs.
        return Connect("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
    }

    // Clicks the button; each step gets the topmost dialog while it is open, until the step says it is done.
    // A step that throws, or waits 20 s, fails the click and every dialog left is closed.
    public static void Click(Control button, params Func<Form, bool>[] steps)
    {
        Form owner = button.FindForm();
        int step = 0;
        int ticks = 0;
        Exception failure = null;
        // A WinForms timer ticks on the UI thread, inside the modal loop that the click starts.
        Timer timer = new Timer();
        timer.Interval = 100;
        timer.Tick += (s, e) =>
        {
            // The last opened form is the topmost one; while only the owner is open, the tick does
            // nothing.
            Form top = Application.OpenForms[Application.OpenForms.Count - 1];
            if (top == owner)
            {
                return;
            }
            // 200 ticks of 100 ms make the 20 s limit, counted afresh for each step.
            if (failure == null && step < steps.Length && ++ticks > 200)
            {
                failure = new TimeoutException("step " + step + " waited on " + top.Text);
            }
            // After a failure, or once every step is done, each tick closes the top dialog until
            // the owner is back.
            if (failure != null || step == steps.Length)
            {
                top.Close();
                return;
            }
            try
            {
                if (steps[step](top))
                {
                    step++;
                    ticks = 0;
                }
            }
            catch (Exception ex)
            {
                failure = new Exception("step " + step + " on " + top.Text + " " + (top.GetType().Name == "MessageBoxForm" ? Message(top) : ""), ex);
            }
        };
        timer.Start();
        ((Button)button).PerformClick();
        timer.Stop();
        if (failure != null)
        {
            throw failure;
        }
        // Fails if the dialogs closed before every step had run.
        Assert.Equal(steps.Length, step);
    }

    // Runs the action after the step, so that a dialog it opens comes to the next step
    public static void Later(Form f, Action action)
    {
        // BeginInvoke queues the action, so the step returns and counts as done before any dialog
        // it opens appears.
        f.BeginInvoke(action);
    }

    public static void Press(Form f, string button)
    {
        Later(f, () => ((Button)f.Controls[button]).PerformClick());
    }

    // Step: picks the runs in Run History and presses the button
    public static Func<Form, bool> Choose(string button, params int[] runs)
    {
        return f3 =>
        {
            foreach (ListViewItem item in ((ListView)f3.Controls["listView1"]).Items)
            {
                // Selects exactly the listed runs and clears all others.
                item.Selected = Array.IndexOf(runs, int.Parse(item.Text)) >= 0;
            }
            Press(f3, button);
            return true;
        };
    }

    // Step: the text of a message box, which it closes
    public static Func<Form, bool> Answer(System.Collections.Generic.List<string> messages)
    {
        return box =>
        {
            // Not yet a message box, so the same step is tried again on the next tick.
            if (box.GetType().Name != "MessageBoxForm")
            {
                return false;
            }
            messages.Add(Message(box));
            box.Close();
            return true;
        };
    }

    // Where the bytes first stand in the log, or -1
    public static int Index(byte[] log, params byte[] bytes)
    {
        // The window stays inside the log; an empty pattern gives 0.
        for (int i = 0; i + bytes.Length <= log.Length; i++)
        {
            if (log.Skip(i).Take(bytes.Length).SequenceEqual(bytes))
            {
                return i;
            }
        }
        return -1;
    }

    public static string Message(Form box)
    {
        // The message box text is read from its private msgbox_text field.
        return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
    }
}
