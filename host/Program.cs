// The start: an ASP.NET application host on the module's web root that plays the platform's web
// runtime. It reads one command a line (open, set, call, answer, show) and prints what the platform
// would send to the browser after each.
using System;
using System.IO;
using System.Web.Hosting;
using Welririx.UI.Web;

namespace Welririx.Host
{
    /// <summary>Runs the commands inside the ASP.NET application domain.</summary>
    public class HostRunner : MarshalByRefObject
    {
        /// <summary>Paths the module keeps relative (script pages) resolve from the web root.</summary>
        public HostRunner() { Environment.CurrentDirectory = System.Web.HttpRuntime.AppDomainAppPath; }

        public string Execute(string line) { return AppletHost.Execute(line); }

        public override object InitializeLifetimeService() { return null; }

        /// <summary>Creates the application host on a web root whose bin/ holds this assembly.</summary>
        public static HostRunner Create(string webRoot)
        {
            return (HostRunner)ApplicationHost.CreateApplicationHost(typeof(HostRunner), "/Welririx", Path.GetFullPath(webRoot));
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            string webRoot = args.Length > 0 ? args[0] : Path.GetDirectoryName(Path.GetDirectoryName(typeof(Program).Assembly.Location));
            HostRunner runner = HostRunner.Create(webRoot);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "" || line.TrimStart().StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                Console.Write(runner.Execute(line));
            }
            return 0;
        }
    }
}
