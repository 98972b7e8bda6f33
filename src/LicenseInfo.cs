/// <summary>
/// Models a license as a key paired with entitlement details. A key is either trial or registered,
/// and a registered key has a trimmed name and value. Keys convert to and from one string: a
/// registered key is written as name, two slashes, value, and a trial key as the word Trial.
/// </summary>
internal record LicenseKey(
    LicenseType Kind,
    string? Name,
    string? Value
)
{
    public static readonly LicenseKey Empty = new (
        LicenseType.Trial,
        null,
        null
    );

    /// <summary>
    /// Primary-constructor values are trimmed here, so " Acme " is stored as "Acme"; null stays
    /// null.
    /// </summary>
    public string? Name { get; } = Name?.Trim();

    public string? Value { get; } = Value?.Trim();

    public static LicenseKey Create(string name, string value)
    {
        return new LicenseKey(LicenseType.Registered, name, value);
    }
    
    public string ToKeyString()
    {
        if (Kind == LicenseType.Registered && !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Value))
            return Name + "//" + Value;
        if (Kind == LicenseType.Trial)
            return "Trial";
        // A registered key missing its name or value yields an empty string, which Parse turns
        // back into null.
        return string.Empty;
    }

    public static LicenseKey? Parse(string? licenseString)
    {
        if (string.IsNullOrWhiteSpace(licenseString))
            return null;

        if (licenseString == "Trial")
            return new LicenseKey(LicenseType.Trial, null, null);

        var splits = licenseString.Split("//", StringSplitOptions.None);
        // Input without the separator is rejected; segments after the second are dropped, so
        // "a//b//c" gives name a and value b.
        if (splits.Length < 2)
            return null;

        return new LicenseKey(LicenseType.Registered, splits[0], splits[1]);
    }
}

internal record LicenseDetails(
    bool IsActive,
    DateOnly? ExpiresOn,
    int? SeatCount,
    string Edition
);

public enum LicenseType
{
    Trial = 0,
    Registered = 1
}

internal record LicenseInfo(
    LicenseKey LicenseType,
    LicenseDetails Entitlements
)
{
    /// <summary>
    /// The trial key with no entitlements: inactive, no seats granted.
    /// </summary>
    public static readonly LicenseInfo Invalid = new(LicenseKey.Empty, new LicenseDetails(false, null, null, ""));
}
