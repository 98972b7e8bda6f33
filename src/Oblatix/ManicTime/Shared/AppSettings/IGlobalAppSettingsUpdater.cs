using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings
{
	/// <summary>
	/// As a snapshot too, the Get extensions and their defaults also work on an updater.
	/// </summary>
	public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
	{
		void SetValue(string key, JToken? value);

		void Delete(string key);

		IEnumerable<string> GetAllRootKeys();

		Task CommitAsync(CancellationToken cancellationToken);
	}
}
