/*
 * Keeps ASP.NET Core Data Protection key XML as encrypted files in a "security-key" folder under
 * the configured DataDir. StoreElement encrypts each element with CipherSettings and writes it as
 * "friendlyName.xml". GetAllElements decrypts every top-level .xml file and deletes any file that
 * cannot be restored. The folder path is built again from the settings snapshot on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Logging;

/// <summary>
/// XML repository for ASP.NET Core Data protection system that resolves our app's
/// DataDir location at runtime.
/// </summary>
internal class XmlElementRepository : IXmlRepository
{
    private readonly IGlobalAppSettingsSnapshot _globalAppSettingsSnapshot;
    private readonly ILogger _logger;

    public XmlElementRepository(IGlobalAppSettingsSnapshot globalAppSettingsSnapshot, ILoggerFactory loggerFactory)
    {
        _globalAppSettingsSnapshot = globalAppSettingsSnapshot;
        // The logger uses the ManicTimeAuthenticationModule category, so this repository's
        // messages appear under that category.
        _logger = loggerFactory.CreateLogger<ManicTimeAuthenticationModule>();
    }

    public IReadOnlyCollection<System.Xml.Linq.XElement> GetAllElements()
    {
        var dir = GetDirectoryInfo();

        // A missing folder means no keys have been stored yet, so the result is empty rather than
        // an error.
        if (!dir.Exists)
            return Array.Empty<System.Xml.Linq.XElement>();

        // Only top-level .xml files are read; any entry that fails to decrypt or parse is deleted by
        // ReadElement and left out of the result.
        return dir.EnumerateFiles("*.xml", SearchOption.TopDirectoryOnly)
            .Select(ReadElement)
            .Where(e => e is not null)
            .Cast<System.Xml.Linq.XElement>()
            .ToArray();
    }

    public void StoreElement(System.Xml.Linq.XElement element, string friendlyName)
    {
        if (element is null)
            throw new ArgumentNullException(nameof(element));

        // The name must be non-empty and made only of ASCII letters, digits, '-' or '_'. For
        // example, "key-1a2b" becomes key-1a2b.xml. A name with '.', '/' or '\' cannot leave the
        // folder or change the extension; it reaches the exception instead.
        if (!string.IsNullOrEmpty(friendlyName) && friendlyName.All(c => IsAlphaNumeric(c) || c is '-' or '_'))
        {
            string path;

            var dir = GetDirectoryInfo();
            // Create does nothing if the folder already exists, so the first store creates it.
            dir.Create();
            path = Path.Combine(dir.FullName, $"{friendlyName}.xml");
            // An existing file with the same name is overwritten.
            File.WriteAllBytes(path, CipherSettings.ProtectXmlElement(element));
            _logger.LogInformation($"Stored security key {friendlyName} to {path}");
            return;
        }

        throw new InvalidOperationException($"Invalid character in {friendlyName}; storing decryption info to registry is only allowed.");
    }

    private System.Xml.Linq.XElement? ReadElement(string path)
    {
        try
        {
            return CipherSettings.UnprotectXmlElement(File.ReadAllBytes(path));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to parse security key found at {path}; removing {path}", path, path);
            // The delete runs after the error is logged. If the delete itself throws, that
            // exception leaves GetAllElements.
            File.Delete(path);
        }
        return null;
    }

    private DirectoryInfo GetDirectoryInfo()
        => new(System.IO.Path.Combine(_globalAppSettingsSnapshot.DataDir(), $"security-key"));

    /// <summary>
    /// Lets the FileInfo results from EnumerateFiles go straight to Select as a method group.
    /// </summary>
    private System.Xml.Linq.XElement? ReadElement(FileSystemInfo fileSystemInfo)
        => ReadElement(fileSystemInfo.FullName);

    /// <summary>
    /// Accepts only ASCII letters and digits, so accented or other non-ASCII characters make the
    /// name invalid.
    /// </summary>
    private static bool IsAlphaNumeric(char c)
        => c is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z') or (>= '0' and <= '9');
}
