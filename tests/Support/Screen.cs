using System;
using System.Diagnostics;
using System.Threading;

namespace torneTec.SetupGen.Bootstrapper.Tests.Support
{
    /// <summary>
    /// Works the pages of a program on the X display of the tests (Xvfb) with xdotool. Mono's
    /// Windows Forms make every control an X window named after its text ("&amp;Next &gt;",
    /// "OK", a page's title), so a test finds a page by its title and clicks a button by its text.
    /// </summary>
    internal static class Screen
    {
        /// <summary>How long a page may take to appear.</summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Waits until a page whose title matches shows, then clicks its button.
        /// </summary>
        /// <param name="title">regular expression of the page's title (or of any text on it)</param>
        /// <param name="button">regular expression of the button's text</param>
        public static void Click(string title, string button)
        {
            string page = Settled(title);
            DateTime end = DateTime.Now + Timeout;
            // a click that comes while the page is still being set up gets lost: again until the page goes
            do
            {
                Click(WaitFor(button));
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("The page \"" + title + "\" did not go within " + Timeout + ".");
                }
            }
            while (Array.IndexOf(Visible(title), page) >= 0);
        }

        /// <summary>
        /// Waits until a page whose title matches shows and is ready for clicks; gives its title.
        /// </summary>
        public static string Settled(string title)
        {
            string page = WaitFor(title);
            Thread.Sleep(1000);
            return page;
        }

        /// <summary>
        /// Waits until a visible window whose name matches shows; gives the newest one.
        /// </summary>
        public static string WaitFor(string name)
        {
            DateTime end = DateTime.Now + Timeout;
            while (true)
            {
                string newest = null;
                foreach (string id in Visible(name))
                {
                    if (newest == null || long.Parse(id) > long.Parse(newest))
                    {
                        newest = id;
                    }
                }
                if (newest != null)
                {
                    return newest;
                }
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("No window \"" + name + "\" showed within " + Timeout + ".");
                }
                Thread.Sleep(250);
            }
        }

        private static string[] Visible(string name)
        {
            return Xdotool("search", "--onlyvisible", "--name", name).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Clicks into a window near its upper left corner.
        /// </summary>
        public static void Click(string window)
        {
            Xdotool("mousemove", "--window", window, "5", "5", "click", "1");
            // let the page handle the click before the next search
            Thread.Sleep(500);
        }

        private static string Xdotool(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("xdotool", "'" + string.Join("' '", args) + "'");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
