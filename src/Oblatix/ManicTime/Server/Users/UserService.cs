/*
 * Holds the collaborators the user service needs. The constructor receives user, role, team,
 * leave, timeline, security, notification, tag-list and settings dependencies and stores each in a
 * readonly field, so none can be swapped after construction. The license resolver is the
 * exception: it is fetched from the service provider when the service is built. A keyed async lock
 * is created once per instance, and the service reports that users can be edited without any
 * condition.
 */
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Users {
	public partial class UserService : IUserService {
		/// <summary>
		/// Created by the field initializer, so it exists before the constructor body runs and is
		/// shared by every call made on this instance; the meaning of the true argument is defined
		/// by AsyncLockWithKey.
		/// </summary>
		private readonly AsyncLockWithKey _getOrCreateUserLock = new AsyncLockWithKey(true);
		/// <summary>
		/// Only assigns fields. No argument is checked for null, so a null dependency is stored as
		/// is and only fails when that field is first used. The serviceProvider argument is not
		/// kept; it is used once, to resolve the license resolver.
		/// </summary>
		public UserService(Shared.Users.IUserDatabase userDatabase, Security.ServerRoles.ServerRoleDatabase serverRoleDatabase, Shared.Teams.TeamDatabase teamDatabase, LeaveOfAbsence.LeaveService leaveService, LeaveOfAbsence.LeaveTypeDatabase leaveTypeDatabase, IWindowsUserFinder windowsUserFinder, Shared.Timelines.ITimelineService timelineService, Security.PasswordHasher passwordHasher, Screenshots.ScreenshotsDiagnosticsService screenshotsDiagnosticsService, Shared.AppSettings.GlobalAppSettings globalAppSettings, Microsoft.Extensions.Logging.ILogger<UserService> logger, Security.TokenGenerator tokenGenerator, IUserContextScopeFactory userContextScopeFactory, IMultitenancySettings multitenancySettings, NotificationService notificationService, IServiceProvider serviceProvider, TagCombinationListDatabase tagCombinationListDatabase, AnnualLeaveDatabase annualLeaveDatabase, AssignmentUpdaterFactory assignmentUpdaterFactory, TimeProvider timeProvider) {
			this._userDatabase = userDatabase;
			this._serverRoleDatabase = serverRoleDatabase;
			this._teamDatabase = teamDatabase;
			this._leaveService = leaveService;
			this._leaveTypeDatabase = leaveTypeDatabase;
			this._windowsUserFinder = windowsUserFinder;
			this._timelineService = timelineService;
			this._passwordHasher = passwordHasher;
			this._screenshotsDiagnosticsService = screenshotsDiagnosticsService;
			this._globalAppSettings = globalAppSettings;
			this._logger = logger;
			this._tokenGenerator = tokenGenerator;
			this._userContextScopeFactory = userContextScopeFactory;
			this._multitenancySettings = multitenancySettings;
			this._notificationService = notificationService;
			this._tagCombinationListDatabase = tagCombinationListDatabase;
			this._annualLeaveDatabase = annualLeaveDatabase;
			this._assignmentUpdaterFactory = assignmentUpdaterFactory;
			this._timeProvider = timeProvider;
			// GetRequiredService throws InvalidOperationException when LicenseResolver is not
			// registered, so construction fails instead of leaving the field null.
			this._licenseReader = serviceProvider.GetRequiredService<LicenseResolver>();
		}

		private readonly Shared.Users.IUserDatabase _userDatabase;

		private readonly ServerRoleDatabase _serverRoleDatabase;

		private readonly TeamDatabase _teamDatabase;

		private readonly LeaveService _leaveService;

		private readonly LeaveTypeDatabase _leaveTypeDatabase;

		private readonly IWindowsUserFinder _windowsUserFinder;

		private readonly ITimelineService _timelineService;

		private readonly PasswordHasher _passwordHasher;

		private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;

		private readonly GlobalAppSettings _globalAppSettings;

		private readonly ILogger<UserService> _logger;

		private readonly TokenGenerator _tokenGenerator;

		private readonly IUserContextScopeFactory _userContextScopeFactory;

		private readonly IMultitenancySettings _multitenancySettings;

		private readonly NotificationService _notificationService;

		private readonly TagCombinationListDatabase _tagCombinationListDatabase;

		private readonly AnnualLeaveDatabase _annualLeaveDatabase;

		private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;

		/// <summary>
		/// Reading the current time through TimeProvider rather than DateTime lets the clock be
		/// replaced, for example with a fixed time.
		/// </summary>
		private readonly TimeProvider _timeProvider;

		/// <summary>
		/// The one field not set directly from a constructor parameter.
		/// </summary>
		private readonly LicenseResolver _licenseReader;

		/// <summary>
		/// Constant: every call returns true, whatever the caller, role or tenant.
		/// </summary>
		public bool CanEditUsers => true;
	}
}
