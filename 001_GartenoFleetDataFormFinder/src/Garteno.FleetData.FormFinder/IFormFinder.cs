/*
 * Contract for finding the forms of each uiid in a named tier.
 */
using System.Collections.Generic;

namespace Garteno.FleetData.FormFinder
{
	public interface IFormFinder
	{
		IDictionary<string, IEnumerable<string>> FindForms(string manifestFileName, string tierName, IEnumerable<string> uiids);
	}
}
