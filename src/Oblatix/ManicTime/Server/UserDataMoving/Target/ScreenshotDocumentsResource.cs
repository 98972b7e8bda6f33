/*
 * Holds plain data shapes for screenshot documents, screenshot locations and shared reports, with
 * factory methods that fill them.
 */
using System;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.SharedReports;

namespace Oblatix.ManicTime.Server.UserDataMoving.Target
{
	public class ScreenshotDocumentsResource
	{
		public string OpenIdConnectUserId { get; set; }
		public string EnvironmentId { get; set; }
		public DateTimeOffset ScreenshotTime { get; set; }
		public long Sequence { get; set; }

		/// <summary>
		/// In the initializer the left side is the property and the right side is the parameter of
		/// the same name.
		/// </summary>
		public static ScreenshotDocumentsResource Create(string OpenIdConnectUserId, string environmentId, DateTimeOffset screenshotTime, long sequence)
		{
			return new ScreenshotDocumentsResource()
			{
				OpenIdConnectUserId = OpenIdConnectUserId,
				EnvironmentId = environmentId,
				ScreenshotTime = screenshotTime,
				Sequence = sequence
			};
		}
	}

	public class ScreenshotLocationResponse
	{
		public string Location { get; set; }
	}

	public class SharedReportResource
	{
		public int Id { get; set; }

		public string Hash { get; set; }

		public string Name { get; set; }

		public string[] TagCombinations { get; set; }

		public int BillableFilterType { get; set; }

		/// <summary>
		/// A null sharedReport throws NullReferenceException. TagCombinations is assigned as the
		/// same array instance, not a copy.
		/// </summary>
		public static SharedReportResource Create(SharedReport sharedReport)
		{
			return new SharedReportResource()
			{
				Id = sharedReport.Id,
				Hash = sharedReport.Hash,
				Name = sharedReport.Name,
				TagCombinations = sharedReport.TagCombinations,
				BillableFilterType = sharedReport.BillableFilterType
			};
		}
	}
}
