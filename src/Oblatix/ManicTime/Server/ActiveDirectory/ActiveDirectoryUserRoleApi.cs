/*
 * Immutable records for an Active Directory domain, a user identified by SID, and a group listing
 * its member users.
 */
using System.Collections.Generic;

namespace Oblatix.ManicTime.Server.ActiveDirectory;

public record ActiveDirectoryDomain(string Name);

public record ActiveDirectoryUser(string Sid, string Name, string Username)
{
}

public record ActiveDirectoryGroup(string Sid, string Name, IReadOnlyList<ActiveDirectoryUser> Users)
{
}
