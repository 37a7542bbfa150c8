/*
 * Writes log lines and draw commands to standard output, one pipe-separated record per line, each
 * led by a tag such as LOG or SPRITE. Numbers are formatted with the invariant culture, so a
 * decimal comma can't be mistaken for a field boundary. Log forwards to EmitLog with a fixed level
 * name.
 */
namespace Engine;

public static class EngineRuntimeBridge
{
    public static void EmitLog(string level, string message) => Console.WriteLine("LOG|" + level + "|" + Sanitize(message));

    public static void EmitRectangle(float x, float y, float width, float height, Color color) =>
        Console.WriteLine(FormattableString.Invariant($"RECT|{x}|{y}|{width}|{height}|{color.R}|{color.G}|{color.B}"));

    /// <summary>
    /// The flip flags print as True or False.
    /// </summary>
    public static void EmitSprite(float x, float y, float width, float height, Color fallback, string texturePath, bool flipX, bool flipY) =>
        Console.WriteLine(FormattableString.Invariant($"SPRITE|{x}|{y}|{width}|{height}|{fallback.R}|{fallback.G}|{fallback.B}|{Sanitize(texturePath)}|{flipX}|{flipY}"));

    public static void EmitCamera(float x, float y, float zoom, float viewWidth, float viewHeight) =>
        Console.WriteLine(FormattableString.Invariant($"CAMERA|{x}|{y}|{zoom}|{viewWidth}|{viewHeight}"));

    public static void EmitCollider(int entityId, float x, float y, float width, float height) =>
        Console.WriteLine(FormattableString.Invariant($"COLLIDER|{entityId}|{x}|{y}|{width}|{height}"));

    public static void EmitDebugRect(float x, float y, float width, float height, Color color) =>
        Console.WriteLine(FormattableString.Invariant($"DEBUG_RECT|{x}|{y}|{width}|{height}|{color.R}|{color.G}|{color.B}"));

    /// <summary>
    /// Only free text goes through here: line breaks become spaces and '|' becomes '/', so a record
    /// keeps to one line and a fixed field count. For example, "a|b\nc" is written as "a/b c".
    /// </summary>
    private static string Sanitize(string message) => message.Replace('\r', ' ').Replace('\n', ' ').Replace('|', '/');
}

public static class Log
{
    public static void Info(string message) => EngineRuntimeBridge.EmitLog("Info", message);
    public static void Warn(string message) => EngineRuntimeBridge.EmitLog("Warn", message);
    public static void Error(string message) => EngineRuntimeBridge.EmitLog("Error", message);
}
