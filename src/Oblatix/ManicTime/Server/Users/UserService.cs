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
		private readonly AsyncLockWithKey _getOrCreateUserLock = new AsyncLockWithKey(true);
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

		private readonly TimeProvider _timeProvider;

		private readonly LicenseResolver _licenseReader;

		public bool CanEditUsers => true;

		public async Task DeleteAsync(int userId, System.Threading.CancellationToken cancellationToken) {
			_logger.LogInformation($"Starting deletion of user {userId} and all their content...");
			var user = await _userDatabase.GetAsync(userId, cancellationToken);
			using (var scope = _userContextScopeFactory.CreateScope(user)) {
				await DeleteAuditLogsAsync(userId);
				foreach (var row in await _teamDatabase.GetTeamsAsync(cancellationToken)) {
					if (row.TeamLead.Any(teamLead => teamLead.Id == userId))
						await _teamDatabase.ResetTeamLeadAsync(row.Id, cancellationToken);
				}
				await _serverRoleDatabase.ResetApproverAsync(userId);
				// first delete things which depend on time periods
				await _leaveService.DeleteLeaveAsync(userId, cancellationToken);
				await _annualLeaveDatabase.DeleteAsync(userId, cancellationToken);
				// then just call Timeline service
				await _timelineService.DeleteUserDataAsync("deleting user", userId);
				await _userDatabase.ResetUserForAllServersAsync(user.Id, cancellationToken);
			}
			// delete last after everything else is deleted
			await _userDatabase.DeleteAsync(userId, cancellationToken);
			_logger.LogInformation($"User {userId} deletion ended");
		}

		public async Task RemoveAllDeletedUserReferencesAsync(System.Threading.CancellationToken cancellationToken) {
			_logger.LogInformation($"Cleanup started");
			var users = (await _userDatabase.GetAllAsync(true, cancellationToken)).Select(u => u.Id).ToArray();

			await _annualLeaveDatabase.RemoveAllDeletedUserReferencesAsync(users, cancellationToken);
			await _leaveService.DeleteOrphanedDbLeavesAsync();
			await _leaveTypeDatabase.RemoveAllDeletedUserReferencesAsync(users, cancellationToken);
			await _serverRoleDatabase.RemoveAllNonExistentUsersAsync(users, cancellationToken);
			await _teamDatabase.RemoveAllNonExistentUsersAsync(users, cancellationToken);
			await _timelineService.RemoveAllDeletedUserReferencesAsync(users, cancellationToken);

			_logger.LogInformation($"Cleanup ended");
		}

		[System.Runtime.Versioning.SupportedOSPlatform("windows")]
		public async Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<Shared.Users.ServerUser> users, System.Threading.CancellationToken cancellationToken) {
			foreach (var row in users) {
				var softwareUser = await _windowsUserFinder.GetSoftwareUserForAsync(row.UserName.UserName, cancellationToken);
				if (softwareUser is null)
					continue;
				if (string.Equals(row.Name.FullName, softwareUser.Name.FullName, StringComparison.OrdinalIgnoreCase))
					continue;

				row.Name.FullName = softwareUser.Name.FullName;
				row.Name.FirstName = softwareUser.Name.FirstName;
				row.Name.LastName = softwareUser.Name.LastName;
				await _userDatabase.SaveAsync(row, true, cancellationToken);
			}
		}

		/// <summary>
		/// Renames from oldest to newest - oldest gets the plain username assigned to it.
		/// </summary>
		[System.Runtime.Versioning.SupportedOSPlatform("windows")]
		public async Task RenameDuplicateUsernamesAsync(System.Threading.CancellationToken cancellationToken) {
			var allUsers = await _userDatabase.GetAllAsync(true, cancellationToken);
			foreach (var (guid, users) in allUsers.GroupBy(u => u.Sid).ToDictionary(grp => grp.Key.ToString(), grp => grp.ToArray()))
				await ProcessDuplicateGuid(guid, users, cancellationToken);
		}

		[System.Runtime.Versioning.SupportedOSPlatform("windows")]
		private async Task ProcessDuplicateGuid(string guid, IReadOnlyCollection<Shared.Users.ServerUser> allUsersWithGuid, System.Threading.CancellationToken cancellationToken) {
			var resolvedUsers = allUsersWithGuid.Where(u => u.UserName.LogonName is not null);
			var unresolvedUsers = allUsersWithGuid.Where(u => u.UserName.LogonName is null);

			if (unresolvedUsers.Count() > 1) {
				var user = unresolvedUsers.Last();
				await TryRenamingUserByDomainAsync(user, cancellationToken);
			}

			if (!resolvedUsers.Any()) {
				_logger.LogTrace($"Users <{string.Join(',', allUsersWithGuid)}> share guid <{guid}>, none of the users were renamed.");
				return;
			}

			// append domain to all users except for the first one
			foreach (var user in resolvedUsers.Skip(1).Where(u => u.UserName.IsUserNameWithMachine)) {
				await TryRenamingUserByDomainAsync(user, cancellationToken);
			}
		}

		[System.Runtime.Versioning.SupportedOSPlatform("windows")]
		private async Task TryRenamingUserByDomainAsync(Shared.Users.ServerUser user, System.Threading.CancellationToken cancellationToken) {
			try {
				_logger.LogTrace($"Resolving {user}...");
				var softwareUser = await _windowsUserFinder.GetSoftwareUserForAsync(user.UserName.UserName, cancellationToken);
				if (!string.Equals(user.UserName.UserName, softwareUser.UserName.UserName, StringComparison.OrdinalIgnoreCase)) {
					_logger.LogWarning($"Renaming {user} to {softwareUser}");
					user.UserName = softwareUser.UserName;
					await _userDatabase.SaveAsync(user, true, cancellationToken);
				}
			} catch (Exception e) {
				_logger.LogError(e, $"Renaming of {user} failed");
			}
		}

		public async Task<Shared.Users.ServerUser[]> GetOrCreateUsersAsync(IEnumerable<Shared.Users.IUserSource> userSources, System.Threading.CancellationToken cancellationToken) {
			using (await _getOrCreateUserLock.LockAsync(cancellationToken)) {
				var userList = new List<Shared.Users.ServerUser>();
				foreach (var row in userSources) {
					userList.Add((await GetOrCreateUserAsync(row, cancellationToken)).User);
				}
				return userList.ToArray();
			}
		}

		public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(Shared.Users.IUserSource userSource, System.Threading.CancellationToken cancellationToken) {
			var user = (await _userDatabase.GetBySidAsync(userSource.Sid.ToString(), cancellationToken)).FirstOrDefault();
			if (user != null)
				return new GetOrCreateUserResult(user, false);
			else
				return new GetOrCreateUserResult(await CreateUserAsync(userSource, cancellationToken), true);
		}

		public async Task<Shared.Users.ServerUser> GetAsync(Shared.Users.IUserSource userSource, System.Threading.CancellationToken cancellationToken) {
			var existing = await _userDatabase.GetBySidAsync(userSource.Sid.ToString(), cancellationToken);
			if (existing.Any())
				return existing.First();
			return existing.First();
		}

		public async Task<Shared.Users.ServerUser> CreateUserAsync(Shared.Users.IUserSource manicTimeUser, System.Threading.CancellationToken cancellationToken) {
			// generate pw hash for the user
			string pwHash = default!;
			if (!string.IsNullOrEmpty(manicTimeUser.PasswordHash))
				pwHash = manicTimeUser.PasswordHash;

			var users = _multitenancySettings.Enabled
				? (await _userDatabase.GetAllAsync(true, cancellationToken))
				: (await _userDatabase.GetPageAsync(null, null, null, null, 0, 50, true, false, null, cancellationToken)).Items;

			if (users.Length > _licenseReader.MaxUsers) {
				throw new System.Security.Authentication.AuthenticationException(Server.Resources.Messages.ExceededMaximumUsers);
			}

			pwHash = pwHash ?? _passwordHasher.HashPassword(manicTimeUser.UserName.UserName);

			// settings to distinguish first-time user synchronization
			var globalSettings = await _globalAppSettings.GetAppSettingsAsync(cancellationToken);
			var settings = new Shared.Users.AppSettings() {
				AllowScreenshotPreview = globalSettings.UserDefaultAllowScreenshotPreview,
				ReportTimeAccuracy = globalSettings.DefaultReportTimeAccuracy,
				ScreenshotPreference = globalSettings.UserDefaultScreenshotPreference,
				MaxCaptureIntervalSeconds = globalSettings.MaxCaptureIntervalSeconds
			};
			var workingHours = await _multitenancySettings.GetContextFromConfigAsync(createIfMissing: true, cancellationToken);
			var user = new Shared.Users.ServerUser(Shared.Users.ServerUser.InvalidId, manicTimeUser.UserName, pwHash, isPasswordExpired: DateTimeOffset.MinValue, Shared.Users.UserRole.Employee, settings, manicTimeUser.Sid) {
				WorkingHours = workingHours
			};
			user.AcceptDefaultHours();
			user.CreateDateTime = _timeProvider.GetUtcNow();
			user.Name = manicTimeUser.Name;
			user.Active = manicTimeUser.SmtpAddress != null;
			user.MailAddress = manicTimeUser.SmtpAddress;
			user.SynchronizationSource = manicTimeUser.Source;
			user = await _userDatabase.SaveAsync(user, cancellationToken);
			user = await _assignmentUpdaterFactory.CreateUpdater().UpdateUserAsync(user);

			// By default, first added user is considered an admin.
			if (users.Length == 0) {
				user.Settings.IsAdmin = true;
				await _userDatabase.SaveAsync(user, false, cancellationToken);
			}

			await _notificationService.NotifyModerators(new Notifications.Messages.ModeratorNotificationMessage {
				Subject = $"Automatic user creation - {user.Name.FullName}",
				HtmlBody = $"Automatic user creation of {user.Name.FullName} occurred. <br> " +
				$"No action required. <br>" +
				$"Administrators can manually manage users in server settings.",
				ShortText = $"Automatic user creation occurred for {user.Name.FullName}",
			}, default);
			return user;
		}

		public async Task<Shared.Users.ServerUser> UnlockUserAsync(Shared.Users.IUserSource user, System.Threading.CancellationToken cancellationToken) {
			var userData = await _userDatabase.GetBySidAsync(user.Sid.ToString(), cancellationToken);
			userData.First().AcceptDefaultHours();
			userData.First().IsLockedOut = false;
			return await _userDatabase.SaveAsync(userData.First(), false, cancellationToken);
		}

		public async Task<Shared.Users.ServerUser> LockUserAsync(Shared.Users.IUserSource user, System.Threading.CancellationToken cancellationToken) {
			var userData = await _userDatabase.GetBySidAsync(user.Sid.ToString(), cancellationToken);
			userData.First().AcceptDefaultHours();
			userData.First().IsLockedOut = true;
			return await _userDatabase.SaveAsync(userData.First(), false, cancellationToken);
		}

		public async Task<Shared.Users.ServerUser> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken = default(CancellationToken)) {
			var userData = await _userDatabase.GetAsync(userId, cancellationToken);
			userData.AcceptDefaultHours();
			userData.TimeIncludeTeamPrimaryId = primaryTeamId;
			return await _userDatabase.SaveAsync(userData, false, cancellationToken);
		}

		public async Task<Shared.Users.ServerUser> ForgetPasswordAsync(Shared.Users.ManicTimeUser manicTimeUser, System.Threading.CancellationToken cancellationToken) {
			var userData = await _userDatabase.GetAsync(manicTimeUser.Id, cancellationToken);
			userData.AcceptDefaultHours();
			userData.PasswordHash = _passwordHasher.HashPassword(userData.UserName.UserName);
			return await _userDatabase.SaveAsync(userData, false, cancellationToken);
		}
	}
}
