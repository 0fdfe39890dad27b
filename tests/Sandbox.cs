using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

// The programs share a pipe name, process names and the stand-ins: run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// Gives this dll a version resource, so it can play the agent exe whose file version 004 reads.
[assembly: AssemblyFileVersion("5.6.7.8")]

namespace Tests
{
    /// <summary>
    /// A temporary folder with its own HOME and a copy of one built program in app/, run under
    /// mono with MONO_IOMAP=all and the stand-ins (stubs/msiexec, stubs/powershell.exe) on PATH.
    /// </summary>
    public class Sandbox : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "sandbox-" + Guid.NewGuid().ToString("N"));
        public readonly ProcessStartInfo Info;
        readonly string exe;

        /// <summary>Without a program, only the HOME and environment (for the agent, run from bin/).</summary>
        public Sandbox(string program = null)
        {
            Directory.CreateDirectory(P("home"));
            Directory.CreateDirectory(App);
            if (program != null)
            {
                exe = Path.Combine(App, program);
                File.Copy(Path.Combine(Root, "bin", program), exe);
            }
            Info = new ProcessStartInfo("mono") { UseShellExecute = false };
            Info.EnvironmentVariables["HOME"] = P("home");
            Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Info.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs", "msiexec") + ":" + Path.Combine(Root, "stubs", "powershell.exe") + ":" + Environment.GetEnvironmentVariable("PATH");
        }

        public string App => P("app");

        public string P(string name) => Path.Combine(Dir, name);

        public void Run(string args)
        {
            Info.Arguments = exe + " " + args;
            Assert.True(Process.Start(Info).WaitForExit(60000));
        }

        /// <summary>The program's log under $HOME/.config/&lt;vendor&gt;/RPAAgent/logs/Other logs.</summary>
        public string Log(string vendor, string file) => File.ReadAllText(Path.Combine(P("home"), ".config", vendor, "RPAAgent", "logs", "Other logs", file));

        /// <summary>Writes an executable shell script.</summary>
        public void Script(string path, string body)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        /// <summary>Text of a file that a process started in the background writes.</summary>
        public string WaitFile(string name)
        {
            for (int i = 0; i < 100 && !File.Exists(P(name)); i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(100);
            return File.ReadAllText(P(name)).Trim();
        }

        public void Dispose()
        {
            // A process ended just before (a browser) may still be writing: try again.
            for (int i = 0; ; i++)
            {
                try
                {
                    Directory.Delete(Dir, true);
                    return;
                }
                catch (IOException) when (i < 10)
                {
                    Thread.Sleep(500);
                }
            }
        }
    }
}
