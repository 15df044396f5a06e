// Starts the calendar stand-in: calendar-server <data file> [port]
using System;
using System.Threading;

namespace CalendarServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: calendar-server <data file> [port]");
				Environment.Exit(2);
			}
			using var server = new CalendarServer(CalendarServer.ReadData(args[0]), args.Length > 1 ? int.Parse(args[1]) : 0);
			Console.WriteLine("Serving " + args[0] + " at " + server.Address);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
