using System;
using System.Collections.Generic;

namespace DebuggerHostTarget
{
    public class TargetItem
    {
        public int Index;
    }

    public static class Program
    {
        // Usage: DebuggerHostTarget <count>: keeps <count> TargetItem objects alive, prints "ready", waits for a line.
        public static void Main(string[] args)
        {
            var items = new List<TargetItem>();
            for (var i = 0; i < int.Parse(args[0]); i++)
            {
                items.Add(new TargetItem { Index = i });
            }

            Console.WriteLine("ready");
            Console.ReadLine();
            GC.KeepAlive(items);
        }
    }
}
