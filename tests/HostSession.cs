using System;
using System.IO;
using System.Linq;
using Welririx.Host;

namespace Welririx.CRM.CallCentre.Tests
{
    /// <summary>
    /// Runs the module as the start command does: an ASP.NET application host on a copy of the web root
    /// (so a test may write its files), driven by the host's commands.
    /// </summary>
    public sealed class HostSession
    {
        private readonly HostRunner m_Runner;

        public HostSession()
        {
            string source = AppDomain.CurrentDomain.BaseDirectory;
            while (!System.IO.File.Exists(Path.Combine(source, "src", "Welririx", "web.config"))) source = Path.GetDirectoryName(source.TrimEnd('/', '\\'));
            WebRoot = Path.Combine(Path.GetTempPath(), "callcentre-tests", Guid.NewGuid().ToString("N"), "Welririx");
            Copy(Path.Combine(source, "src", "Welririx"), WebRoot);
            m_Runner = HostRunner.Create(WebRoot);
        }

        /// <summary>A session on a copy of the shipped configuration with the given attributes set.</summary>
        public static HostSession WithConfig(params string[] attributesAndValues)
        {
            var session = new HostSession();
            string file = Path.Combine(session.WebRoot, "CallCentre.config");
            string config = System.IO.File.ReadAllText(file);
            for (int i = 0; i < attributesAndValues.Length; i += 2)
                config = System.Text.RegularExpressions.Regex.Replace(config, " " + attributesAndValues[i] + "=\"[^\"]*\"", " " + attributesAndValues[i] + "=\"" + attributesAndValues[i + 1] + "\"");
            System.IO.File.WriteAllText(file, config);
            return session;
        }

        /// <summary>The module started again on the web root of an earlier session, with what that run kept.</summary>
        public HostSession(HostSession earlier)
        {
            WebRoot = earlier.WebRoot;
            m_Runner = HostRunner.Create(WebRoot);
        }

        public string WebRoot { get; }

        /// <summary>Runs the commands in order and returns what the host printed for the last.</summary>
        public string Run(params string[] commands)
        {
            return commands.Select(c => m_Runner.Execute(c)).Last();
        }

        /// <summary>Runs a script of commands, one a line, and returns all that the host printed.</summary>
        public string Script(string script)
        {
            return string.Concat(script.Split('\n').Where(l => l.Trim() != "").Select(l => m_Runner.Execute(l.Trim()))).Replace("\r", "");
        }

        public string File(params string[] path)
        {
            return System.IO.File.ReadAllText(Path.Combine(WebRoot, Path.Combine(path)));
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            // the copy starts its own store from the seed data, not from a run's
            foreach (string file in Directory.GetFiles(from).Where(f => Path.GetFileName(f) != "Store.xml")) System.IO.File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(from)) Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }
}
