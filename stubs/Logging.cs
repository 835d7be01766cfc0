// Stand-in for the event-sourcing framework the library is built on (namespace ALBELOR.Logging):
// writes to standard error.
namespace ALBELOR.Logging;

public static class Log
{
    public static void Error(string message) => Console.Error.WriteLine($"ERROR {message}");

    public static void Error(Exception exception) => Error(exception.ToString());

    public static void Info(string message) => Console.Error.WriteLine($"INFO {message}");
}
