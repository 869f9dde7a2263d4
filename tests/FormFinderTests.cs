/*
 * Tests both form finders against binary-serialized files written to a fresh temp folder for each
 * test. A manifest maps tier names to file names, and the Desktop tier file maps UI ids to lists
 * of forms. The tests check result order, the handling of unknown ids, and the refusal of files
 * whose contents are of the wrong type or fall outside the binders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;
using ComFormFinder = Garteno.Fleetdata.FormFinder.FormFinder;
using FormFinder = Garteno.FleetData.FormFinder.FormFinder;

namespace FleetData.Tests
{
	public class FormFinderTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own random folder, and Dispose deletes it with everything in
		/// it.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly string _manifest;

		public FormFinderTests()
		{
			Directory.CreateDirectory(_folder);
			// The manifest names each tier's file by its bare name; the Strings tier points to a
			// map of single strings instead of form lists, which the refusal test relies on.
			_manifest = Write("manifest.bin", new Dictionary<string, string> { { "Desktop", "desktop.bin" }, { "Strings", "strings.bin" } });
			Write("desktop.bin", new Dictionary<string, IList<string>>
			{
				{ "UI100", new List<string> { "VehicleForm", "ServiceForm" } },
				{ "UI200", new List<string> { "DriverForm", "VehicleForm" } },
				{ "UI300", new List<string> { "InvoiceForm" } }
			});
			Write("strings.bin", new Dictionary<string, string> { { "UI100", "VehicleForm" } });
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// Serializes the object graph with BinaryFormatter into a file in the test folder and
		/// returns that file's full path.
		/// </summary>
		private string Write(string name, object graph)
		{
			string path = Path.Combine(_folder, name);
			using (var stream = File.Create(path))
			{
				new BinaryFormatter().Serialize(stream, graph);
			}
			return path;
		}

		[Fact]
		public void FindForms_ReturnsTheFormsOfEachRequestedIdInTheTierMap()
		{
			// UI999 is not in the tier map, so it is left out, and the ids that are found keep the
			// order they were asked in.
			var found = new FormFinder().FindForms(_manifest, "Desktop", new[] { "UI200", "UI999", "UI100" });

			Assert.Equal(new[] { "UI200", "UI100" }, found.Keys);
			Assert.Equal(new[] { "DriverForm", "VehicleForm" }, found["UI200"]);
			Assert.Equal(new[] { "VehicleForm", "ServiceForm" }, found["UI100"]);
		}

		[Fact]
		public void ComFindForms_ReturnsFormAndIdPairsOrderedByForm()
		{
			string[] uiids = { "UI200", "UI999", "UI100" };

			// Pairs are ordered by form name, and where two pairs share a form they keep the order
			// of the requested ids, as VehicleForm shows with UI200 before UI100.
			string[,] pairs = new ComFormFinder().FindForms(_manifest, "Desktop", ref uiids);

			Assert.Equal(new[,]
			{
				{ "DriverForm", "UI200" },
				{ "ServiceForm", "UI100" },
				{ "VehicleForm", "UI200" },
				{ "VehicleForm", "UI100" }
			}, pairs);

			// Readers that share only reading hold both files, so that opening them for writing fails as on a read-only file.
			using (File.OpenRead(_manifest))
			using (File.OpenRead(Path.Combine(_folder, "desktop.bin")))
			{
				Assert.Equal(pairs, new ComFormFinder().FindForms(_manifest, "Desktop", ref uiids));
			}
		}

		[Fact]
		public void FilesOfTheWrongTypeAreRefused()
		{
			string[] uiids = { "UI100" };
			string wrongManifest = Write("wrong.bin", new Dictionary<string, int> { { "Desktop", 1 } });

			// A manifest of ints gives ArgumentException from the COM finder but
			// SerializationException from the dictionary finder, while a tier file of strings
			// gives ArgumentException from both.
			Assert.Throws<ArgumentException>(() => new ComFormFinder().FindForms(wrongManifest, "Desktop", ref uiids));
			Assert.Throws<SerializationException>(() => new FormFinder().FindForms(wrongManifest, "Desktop", uiids));
			Assert.Throws<ArgumentException>(() => new ComFormFinder().FindForms(_manifest, "Strings", ref uiids));
			Assert.Throws<ArgumentException>(() => new FormFinder().FindForms(_manifest, "Strings", uiids));
		}

		[Fact]
		public void TypesOutsideTheBindersAreRefused()
		{
			string[] uiids = { "UI100" };
			string hashtable = Write("hashtable.bin", new Hashtable { { "Desktop", "desktop.bin" } });

			// Hashtable is not among the types the binders accept, so both finders fail while
			// reading the manifest.
			Assert.Throws<SerializationException>(() => new ComFormFinder().FindForms(hashtable, "Desktop", ref uiids));
			Assert.Throws<SerializationException>(() => new FormFinder().FindForms(hashtable, "Desktop", uiids));
		}
	}
}
