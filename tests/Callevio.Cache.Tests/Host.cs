/*
 * An xUnit fixture that runs the server host as a child mono process and exposes its net.tcp
 * address. Through the "host" collection, ExtensionTests and HelperToolTests share one instance on
 * the default port. RuleTests builds its own hosts on other ports, each running from a temporary
 * copy of the host folder. The constructor blocks until the host prints its start line, and
 * Dispose stops the process and deletes any copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Callevio.Cache.Tests
{
    /// <summary>
    /// Starts the built host with mono from its output folder, stdin kept open, as its user does.
    /// A port other than the configured 48088 runs from a copy of that folder with the port
    /// changed in its config.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Goes five levels up from the test output folder, then into the host project's bin
        /// folder; the middle segment is the name of the output folder's parent, e.g. Debug for
        /// …/bin/Debug/net48.
        /// </summary>
        public static readonly string Folder = Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "Callevio.Cache.Server.CmdHost", "bin",
            new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48"));

        readonly Process _process;
        readonly string _copy;

        public string Address { get; private set; }

        public Host() : this(48088)
        {
        }

        internal Host(int port)
        {
            string folder = Folder;
            if (port != 48088)
            {
                // One temporary folder per port, so several hosts run side by side; files are
                // overwritten in case an earlier run left them.
                _copy = folder = Path.Combine(Path.GetTempPath(), "callevio-host-" + port);
                Directory.CreateDirectory(folder);
                foreach (string file in Directory.GetFiles(Folder))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
                string config = Path.Combine(folder, "Callevio.Cache.Server.CmdHost.exe.config");
                // Only the ":48088/" occurrences in the config are rewritten to the new port.
                File.WriteAllText(config, File.ReadAllText(config).Replace(":48088/", ":" + port + "/"));
            }
            Address = "net.tcp://localhost:" + port + "//cache";
            // Standard input is redirected and never closed, and standard output is redirected so
            // the start line can be read.
            _process = Process.Start(new ProcessStartInfo("mono", "Callevio.Cache.Server.CmdHost.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // ReadLine blocks until the host writes, so no test starts before the server is up.
            Assert.Equal("callevio cache server had start!", _process.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            // Waiting for exit before deleting the copy keeps the host's files from being in use.
            _process.WaitForExit();
            if (_copy != null)
                Directory.Delete(_copy, true);
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<Host>
    {
    }
}
