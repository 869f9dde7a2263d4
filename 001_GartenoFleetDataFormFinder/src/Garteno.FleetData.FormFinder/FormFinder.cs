/*
 * Loads a binary-serialised manifest that maps tier names to form-map file names, then reads the
 * chosen tier's form map from the manifest's directory and returns the forms for each requested
 * uiid. One BinaryFormatter reads both files, and its binder accepts only a fixed list of string
 * and collection types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;

namespace Garteno.FleetData.FormFinder
{
	public class FormFinder : IFormFinder
	{
		public IDictionary<string, IEnumerable<string>> FindForms(string manifestFileName, string tierName, IEnumerable<string> uiids)
		{
			var serialisationFormatter = new BinaryFormatter();
			// The binder is set before either Deserialize call, so both the manifest and the form
			// map go through the same allow-list.
			serialisationFormatter.Binder = new ManifestBinder();
			Dictionary<string, string> manifestDict = null;
			using (var manifestStream = new FileStream(manifestFileName, FileMode.Open, FileAccess.Read))
			{
				var deserialised = serialisationFormatter.Deserialize(manifestStream);
				if (!(deserialised is Dictionary<string, string>))
				{
					throw new ArgumentException(nameof(manifestFileName));
				}
				manifestDict = deserialised as Dictionary<string, string>;
			}
			// This throws KeyNotFoundException when the manifest has no entry for tierName.
			var formMapFileName = manifestDict[tierName];
			// The form-map file name is resolved relative to the manifest's directory.
			var basePath = Path.GetDirectoryName(manifestFileName);
			Dictionary<string, IList<string>> formMap = null;
			using (var formMapStream = new FileStream(Path.Combine(basePath, formMapFileName), FileMode.Open, FileAccess.Read))
			{
				var deserialised = serialisationFormatter.Deserialize(formMapStream);
				if (!(deserialised is Dictionary<string, IList<string>>))
				{
					throw new ArgumentException("fileName");
				}
				formMap = deserialised as Dictionary<string, IList<string>>;
			}
			var retDict = new Dictionary<string, IEnumerable<string>>();
			foreach (var uiid in uiids)
			{
				IList<string> forms;
				// Unknown uiids are skipped, and a uiid repeated in the input makes Add throw
				// ArgumentException.
				if (formMap.TryGetValue(uiid, out forms))
				{
					retDict.Add(uiid, forms);
				}
			}
			return retDict;
		}

		private sealed class ManifestBinder : SerializationBinder
		{
			private static readonly Type[] AllowedTypes =
			{
				typeof(string),
				typeof(string[]),
				typeof(List<string>),
				typeof(Dictionary<string, string>),
				typeof(Dictionary<string, IList<string>>),
				typeof(KeyValuePair<string, string>),
				typeof(KeyValuePair<string, string>[]),
				typeof(KeyValuePair<string, IList<string>>),
				typeof(KeyValuePair<string, IList<string>>[]),
				EqualityComparer<string>.Default.GetType()
			};

			public override Type BindToType(string assemblyName, string typeName)
			{
				// Names are compared with assembly details stripped, so a listed type matches
				// whichever assembly name the stream records for it.
				var requested = WithoutAssemblyNames(typeName);
				foreach (var allowed in AllowedTypes)
				{
					if (string.Equals(WithoutAssemblyNames(allowed.FullName), requested, StringComparison.Ordinal))
					{
						return allowed;
					}
				}
				throw new SerializationException("Type not allowed: " + typeName);
			}

			private static string WithoutAssemblyNames(string name)
			{
				// Each comma-led run up to a closing bracket is dropped, e.g.
				// List`1[[System.String, mscorlib]] becomes List`1[[System.String]].
				return Regex.Replace(name ?? string.Empty, @",[^\[\]]*\]", "]");
			}
		}
	}
}
