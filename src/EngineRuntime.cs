/*
 * Sets the project paths and resets the scene before it resolves the start type, then turns each
 * host line into time, key, mouse and button input. Each frame runs its phases in a fixed order:
 * input, pending starts, entity updates, physics, late updates, camera, rendering, and then
 * removal of destroyed entities. The profiler times the update, physics and render phases.
 */
using System.Globalization;

namespace Engine;

/// <summary>
/// The runtime's start: spawns the start scene, then runs one frame per line from the host,
/// `FRAME|deltaTime|keys|mouseX|mouseY|buttons`, until input ends.
/// </summary>
public static class EngineRuntime
{
    public static void Run(string rootPath, string startScene, TextReader input)
    {
        Project.RootPath = rootPath;
        Project.StartScene = startScene;
        Scene.Reset();
        // Takes the first loaded assembly that has a type of exactly this full name deriving from
        // Entity; a type with that name that is not an entity counts as not found.
        var sceneType = AppDomain.CurrentDomain.GetAssemblies()
            .Select(assembly => assembly.GetType(startScene))
            .FirstOrDefault(type => type is not null && type.IsSubclassOf(typeof(Entity)));
        if (sceneType is null) { Log.Error("Start scene not found: " + startScene); return; }
        Scene.Spawn((Entity)Activator.CreateInstance(sceneType)!);
        while (input.ReadLine() is { } line)
        {
            // Field 0, the FRAME tag, is never checked; a line with fewer than six fields or a
            // malformed number throws and ends the run.
            var fields = line.Split('|');
            RunFrame(float.Parse(fields[1], CultureInfo.InvariantCulture), Codes(fields[2]),
                new(float.Parse(fields[3], CultureInfo.InvariantCulture), float.Parse(fields[4], CultureInfo.InvariantCulture)), Codes(fields[5]));
        }
    }

    /// <summary>
    /// An empty field gives no codes, and "65,32" gives [65, 32].
    /// </summary>
    private static int[] Codes(string field) => [.. field.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(code => int.Parse(code, CultureInfo.InvariantCulture))];

    private static void RunFrame(float deltaTime, int[] keys, Vector2 mousePosition, int[] buttons)
    {
        Time.SetDeltaTime(deltaTime);
        Input.SetPressedKeys(keys);
        Input.SetMouseState(mousePosition, buttons);
        Scene.StartPending();
        var start = Profiler.StartSection();
        Scene.UpdateEntities(deltaTime);
        Profiler.SetUpdateMs(Profiler.EndSectionMs(start));
        start = Profiler.StartSection();
        Physics2D.AccumulateAndStep(deltaTime);
        Profiler.SetPhysicsMs(Profiler.EndSectionMs(start));
        Scene.LateUpdateEntities(deltaTime);
        Camera.Main.Update(deltaTime);
        start = Profiler.StartSection();
        Scene.RenderEntities();
        Profiler.SetRenderMs(Profiler.EndSectionMs(start));
        Scene.DestroyQueuedEntities();
        Profiler.EndFrame(deltaTime);
    }
}
