using System;
using System.IO;
using System.Linq;
using System.Threading;
using DebuggerShared.Commands;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using SolvaVex.DebuggerSharedPro.Commands.WebSearch;
using Xunit;

namespace SolvaVex.Tests.Commands
{
    // Process.Start(url) hands the address to xdg-open under Mono; the tests put a recorder of that name first in PATH.
    [Collection("Opens addresses")]
    public class WebSearchCommandsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "solvavex-websearch-" + Guid.NewGuid().ToString("N"));
        private readonly string _path = Environment.GetEnvironmentVariable("PATH");

        public WebSearchCommandsTests()
        {
            Directory.CreateDirectory(_dir);
            string recorder = Path.Combine(_dir, "xdg-open");
            File.WriteAllText(recorder, "#!/bin/sh\nprintf '%s' \"$1\" > \"" + Path.Combine(_dir, "opened") + ".tmp\" && mv \"" + Path.Combine(_dir, "opened") + ".tmp\" \"" + Path.Combine(_dir, "opened") + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + recorder).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", _dir + ":" + _path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", _path);
            Directory.Delete(_dir, true);
        }

        private string Open(OzCommand command, string query)
        {
            command.Execute(new WebSearchContextData(SolvaVexContext.Exceptions) { Query = query, Message = query });
            string opened = Path.Combine(_dir, "opened");
            for (int i = 0; i < 100 && !File.Exists(opened); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllText(opened);
        }

        [Fact]
        public void EachSearchOpensItsSiteWithTheQueryEscapedOnce()
        {
            const string query = "Object reference not set & c#";
            const string escaped = "Object%20reference%20not%20set%20%26%20c%23";
            Assert.Equal("https://www.google.com/search?q=" + escaped, Open(new GoogleSearchCommand(), query));
            File.Delete(Path.Combine(_dir, "opened"));
            Assert.Equal("https://bing.com/search?q=" + escaped, Open(new BingSearchCommand(), query));
            File.Delete(Path.Combine(_dir, "opened"));
            Assert.Equal("https://social.msdn.microsoft.com/search?query=" + escaped, Open(new MsdnSearchCommand(), query));
            File.Delete(Path.Combine(_dir, "opened"));
            Assert.Equal("https://stackoverflow.com/search?q=" + escaped, Open(new StackOverflowSearchCommand(), query));
        }

        [Fact]
        public void SearchMenuOffersNoSearchForAnEmptyQueryAndNamesTheMessage()
        {
            var factory = new SearchMenuFactory(new GoogleSearchMenuItemBuilder(new GoogleSearchCommand()),
                new StackOverflowSearchMenuItemBuilder(new StackOverflowSearchCommand()),
                new MsdnSearchMenuItemBuilder(new MsdnSearchCommand()),
                new BingSearchMenuItemBuilder(new BingSearchCommand()));

            var empty = new WebSearchContextData(SolvaVexContext.Exceptions) { Query = " ", Message = "" };
            Assert.All(factory.GetMenuItems(new[] { empty }), item => Assert.False(item.IsVisible));

            var exception = new WebSearchContextData(SolvaVexContext.Exceptions) { Query = "System.IO.FileNotFoundException", Message = "System.IO.FileNotFoundException" };
            var items = factory.GetMenuItems(new[] { exception }).ToList();
            Assert.All(items, item => Assert.True(item.IsVisible));
            Assert.Equal("Search System.IO.FileNotFoundExcep...", items[0].Header.ToString());
            Assert.Same(exception, items[0].CommandParameter);
            Assert.Equal(new[] { "Google16", "StackOverflow16", "MSDN16", "b16" }, items.Select(i => i.Icon));
        }
    }
}
