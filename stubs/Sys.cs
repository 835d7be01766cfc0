// Stand-in for the event-sourcing framework the library is built on (namespace ALBELOR.Sys).
using System.Globalization;

namespace ALBELOR.Sys;

/// <summary>
/// A text in English and German; it reads as German when the current UI culture is German.
/// </summary>
public sealed class InternationalString
{
    private readonly string English;
    private readonly string German;

    private InternationalString(string english, string german)
    {
        English = english;
        German = german;
    }

    public static InternationalString T(string english, string german) => new(english, german);

    public override string ToString()
        => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? German : English;
}

public static class DateOnlyExtensions
{
    public static DateTimeOffset ToOffset(this DateOnly date)
        => new(date.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);
}
