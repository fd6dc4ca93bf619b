/*
 * Runs the uninstall watchdog for the assembly path passed as first argument.
 */
using System;

namespace SolvaVex.UninstallWatcher
{
	class Program
	{
		static void Main(string[] args)
		{
			if (args.Length == 0)
			{
				throw new ArgumentNullException("assembly path is required");
			}

			new SolvaVexUninstallWatchdog(args[0]).Start();
		}
	}
}
