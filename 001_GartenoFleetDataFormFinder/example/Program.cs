/*
 * Runs one lookup through two form finders and prints each result: the first maps each UI id to
 * its forms, and the second returns form and UI id pairs as the rows of a two-column array.
 */
using System;
using System.Linq;

namespace Garteno.FleetData.FormFinder.Example
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.Error.WriteLine("usage: FormFinderExample.exe MANIFEST TIER UIID...");
				return 1;
			}
			// Every argument after the manifest path and the tier is taken as a UI id.
			string[] uiids = args.Skip(2).ToArray();

			Console.WriteLine("Garteno.FleetData.FormFinder.FormFinder (UI id: forms)");
			IFormFinder finder = new FormFinder();
			foreach (var entry in finder.FindForms(args[0], args[1], uiids))
			{
				Console.WriteLine(entry.Key + ": " + string.Join(", ", entry.Value));
			}

			Console.WriteLine("Garteno.Fleetdata.FormFinder.FormFinder, COM (form: UI id)");
			Fleetdata.FormFinder.IFormFinder comFinder = new Fleetdata.FormFinder.FormFinder();
			string[,] pairs = comFinder.FindForms(args[0], args[1], ref uiids);
			for (int i = 0; i < pairs.GetLength(0); i++)
			{
				Console.WriteLine(pairs[i, 0] + ": " + pairs[i, 1]);
			}
			return 0;
		}
	}
}
