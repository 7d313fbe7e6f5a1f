// The phone's stand-in, started as the README says: it runs the app as the Android head would and
// shows each screen as text; commands come from the keyboard or a pipe.
using System;
using System.Linq;
using StandIns;

namespace TalsaliaHost
{
    static class Program
    {
        static readonly object console = new object();

        static void Say(string text)
        {
            lock (console) Console.WriteLine(text);
        }

        static void Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Phone.Reported += line => Say("! " + line);
            Phone.Asked += d => Say("? " + d.Title + (string.IsNullOrEmpty(d.Message) ? "" : ": " + d.Message) +
                (d.Choices.Length == 0 ? "  (type the answer; an empty line cancels)" :
                "  " + string.Join("  ", d.Choices.Concat(d.Cancel == null ? new string[0] : new[] { d.Cancel }).Select((c, i) => (i + 1) + ") " + c))));
            var host = new Host(args.FirstOrDefault(), Say);
            host.Settle();
            Say(host.Show().ToString());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Say("> " + line);
                string problem = host.Do(line);
                if (problem != null)
                    Say(problem);
                host.Settle();
                if (Phone.Loading != null)
                    Say("(" + Phone.Loading + ")");
                Say(host.Show().ToString());
            }
        }
    }
}
