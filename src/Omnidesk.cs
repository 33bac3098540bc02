using System;

/// <summary>
/// The support page of the Omnidesk help desk for one player: its URL carries the locale and the
/// player's platform, id, device and build, so that a ticket comes in already tagged.
/// </summary>
public class Omnidesk
{
    public const string SUPPORT_HOST = "https://{0}.support.example/";

    public string locale;
    public string platform;
    public string platformId;
    public string projectName;
    public string device;
    public string build;

    public string GetRequestURL()
    {
        return string.Format(SUPPORT_HOST, projectName.ToLowerInvariant())
            + "?locale=" + Escape(locale)
            + "&platform=" + Escape(platform)
            + "&platform_id=" + Escape(platformId)
            + "&device=" + Escape(device)
            + "&build=" + Escape(build);
    }

    private static string Escape(string value)
    {
        return Uri.EscapeDataString(value ?? string.Empty);
    }
}

/// <summary>
/// Builds an Omnidesk support page; every setter returns the builder, and the finished builder
/// converts to the Omnidesk it describes.
/// </summary>
public class OmnideskBuilder
{
    private readonly Omnidesk omnidesk = new Omnidesk();

    public OmnideskBuilder SetLocale(string locale)
    {
        omnidesk.locale = locale;
        return this;
    }

    public OmnideskBuilder SetPlatform(string platform)
    {
        omnidesk.platform = platform;
        return this;
    }

    public OmnideskBuilder SetPlatformID(string platformId)
    {
        omnidesk.platformId = platformId;
        return this;
    }

    public OmnideskBuilder SetProjectName(string projectName)
    {
        omnidesk.projectName = projectName;
        return this;
    }

    public OmnideskBuilder SetDevice(string device)
    {
        omnidesk.device = device;
        return this;
    }

    public OmnideskBuilder SetBuild(string build)
    {
        omnidesk.build = build;
        return this;
    }

    public static explicit operator Omnidesk(OmnideskBuilder builder)
    {
        return builder.omnidesk;
    }
}
