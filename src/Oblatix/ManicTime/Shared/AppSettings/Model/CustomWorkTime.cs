using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings.Model
{
	/// <summary>
	/// An entry of the settings' WorkTime.CustomWorkTime: the users it applies to; its other values are kept as they are.
	/// </summary>
	public class CustomWorkTime
	{
		public List<int> UserIds { get; set; } = new List<int>();

		[JsonExtensionData]
		public IDictionary<string, JToken> OtherValues { get; set; } = new Dictionary<string, JToken>();
	}
}
