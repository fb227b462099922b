/*
 * Starts the LemonServer executable under mono as a child process, connects to it as a .NET
 * Remoting TCP client, and checks that its console output reports a login, a view mode change and
 * a logout. Output lines arrive on a background thread and go into a shared StringBuilder under a
 * lock, and the printed helper polls that buffer.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Threading;
using RemoteClasses;
using Xunit;

namespace Tests
{
    public class LemonServerTests
    {
        [Fact]
        public void PrintsLoginViewModeChangeAndLogoutOfARemoteClient()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "LemonServer.exe");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            StringBuilder output = new StringBuilder();
            // Polls until the text appears or 30000 ms pass and returns false on timeout, so each
            // Assert fails with the captured output as its message.
            Func<string, bool> printed = text => SpinWait.SpinUntil(() => { lock (output) return output.ToString().Contains(text); }, 30000);

            using (Process process = Process.Start(start))
            {
                try
                {
                    // The handler is attached before BeginOutputReadLine so no early line is lost;
                    // the lock matches the one in printed.
                    process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                    process.BeginOutputReadLine();
                    // Waiting for this prompt keeps the client from connecting before the server
                    // is listening.
                    Assert.True(printed("Press 'q' to exit"), output.ToString());

                    ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                    Server server = (Server)Activator.GetObject(typeof(Server), "tcp://127.0.0.1:9997/Tablet_Server");
                    int id = server.Login("alice");
                    server.ViewMode = ServerViewModes.DemonstrationDemo;
                    server.Logout(id, false);

                    Assert.True(printed("Login: " + id + ": alice"), output.ToString());
                    Assert.True(printed("View mode changed to: DemonstrationDemo"), output.ToString());
                    Assert.True(printed("Logout: " + id), output.ToString());
                }
                finally
                {
                    // Killing in finally stops a failed assert from leaving the server running on
                    // port 9997.
                    process.Kill();
                }
            }
        }
    }
}
