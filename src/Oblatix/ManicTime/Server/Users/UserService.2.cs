/*
 * Adds to the partial user service one factory method that turns a username and optional
 * credential strings into a user source object, without any lookup, validation or storage of its
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Server.Timelines;
using Oblatix.ManicTime.Shared.ProductivityAndCategories;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Microsoft.AspNetCore.WebUtilities;
using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    /// <summary>
    /// Each argument goes unchanged and in the same order to a new ManicTimeUser, which is returned
    /// as IUserSource; any optional value the caller leaves out arrives as null.
    /// </summary>
    public IUserSource CreateUserSource(string username, string displayName = null, string password = null, string token = null, string cookieSecret = null, string lockSecret = null, string passwordResetSecret = null)
        => new ManicTimeUser(username, displayName, password, token, cookieSecret, lockSecret, passwordResetSecret);
}
