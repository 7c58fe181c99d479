/*
 * Starts the host example as a separate dotnet process and talks to it the way a user does: it
 * types commands on standard input and reads the text that comes back. A background thread copies
 * standard output into a shared buffer one character at a time and wakes any waiter. Prompt then
 * cuts that buffer at each "> " prompt. Run and Screen send commands and collect the text Prompt
 * returns, and Dispose quits the process. Standard error is gathered only to explain a failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace WELVAVEX.Tests
{
    /// <summary>The host example run as a user runs it: commands in, screen text out.</summary>
    public sealed class HostProcess : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Holds every character of standard output received so far; it also serves as the lock and
        /// monitor shared with the reader thread.
        /// </summary>
        readonly StringBuilder received = new StringBuilder();
        readonly StringBuilder errors = new StringBuilder();
        /// <summary>
        /// Index in received where the text not yet returned by Prompt begins; it only moves
        /// forward.
        /// </summary>
        int read;
        /// <summary>
        /// Set by the reader thread once standard output has ended; read under the received lock.
        /// </summary>
        bool ended;

        public HostProcess(int deviceType, string dataFolder, int box = 0)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // ArgumentList passes each item as its own argument, so a data folder with spaces
            // still arrives whole.
            foreach (string a in new[] { Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"), "--device", deviceType.ToString(), "--box", box.ToString(), "--data", dataFolder })
                start.ArgumentList.Add(a);
            process = Process.Start(start);
            process.ErrorDataReceived += (s, e) => { lock (errors) errors.Append(e.Data).Append('\n'); };
            process.BeginErrorReadLine();
            // Output is read by character rather than by line because the prompt has no line end,
            // so a line reader would never deliver it.
            new Thread(() =>
            {
                int c;
                while ((c = process.StandardOutput.Read()) >= 0)
                    lock (received)
                    {
                        received.Append((char)c);
                        Monitor.PulseAll(received);
                    }
                lock (received)
                {
                    ended = true;
                    Monitor.PulseAll(received);
                }
            }) { IsBackground = true }.Start();
            // Swallows the start-up text, so the first Run returns only what its own command
            // printed.
            Prompt();
        }

        /// <summary>
        /// Each call yields a new name under the temp folder from a GUID in "N" form, so parallel
        /// hosts never share data; the folder itself is not created here.
        /// </summary>
        public static string NewDataFolder()
        {
            return Path.Combine(Path.GetTempPath(), "welvavex-test-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>Types the commands and returns what the host printed for them.</summary>
        public string Run(params string[] commands)
        {
            // Each command waits for its prompt before the next is typed, so outputs never
            // interleave, and the result is their texts in order.
            var text = new StringBuilder();
            foreach (string command in commands)
            {
                process.StandardInput.WriteLine(command);
                text.Append(Prompt());
            }
            return text.ToString();
        }

        /// <summary>Runs the commands, then returns the screen.</summary>
        public string Screen(params string[] commands)
        {
            // The output of the commands themselves is dropped; only the screen command's text is
            // returned.
            Run(commands);
            return Run("screen");
        }

        /// <summary>Waits for the next prompt, "> " at the start of a line; returns what came before it.</summary>
        string Prompt()
        {
            lock (received)
            {
                DateTime end = DateTime.Now.AddSeconds(60);
                while (true)
                {
                    string s = received.ToString();
                    // A "> " counts only at the very start or after a newline. For example, with
                    // "ok\n> " and read 0, it matches at i = 3, returns "ok\n" and sets read to 5.
                    for (int i = read; i + 1 < s.Length; i++)
                        if (s[i] == '>' && s[i + 1] == ' ' && (i == 0 || s[i - 1] == '\n'))
                        {
                            string part = s.Substring(read, i - read);
                            read = i + 2;
                            return part;
                        }
                    // Scanning comes first, so a final prompt printed just before the output ended
                    // is still returned.
                    if (DateTime.Now >= end || ended)
                    {
                        if (ended)
                            process.WaitForExit();
                        lock (errors)
                        {
                            string e = errors.ToString();
                            // Assert.Fail throws, so the loop ends here; only the last 3000
                            // characters of standard error are shown.
                            Assert.Fail("the host did not answer: " + s.Substring(read) + "\nits standard error ends: " + e.Substring(Math.Max(0, e.Length - 3000)));
                        }
                    }
                    // Releases the lock so the reader thread can append; the one-second timeout
                    // means the deadline is checked even when no output arrives.
                    Monitor.Wait(received, 1000);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // Exceptions are ignored, for example when the process has already ended and its
                // input pipe is closed; Dispose runs in every case.
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(10000))
                    process.Kill();
            }
            catch (Exception)
            {
            }
            process.Dispose();
        }
    }
}
