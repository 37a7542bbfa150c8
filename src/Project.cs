/*
 * Holds the project root and start scene, and resolves asset paths against that root to full
 * paths.
 */
namespace Engine;

public static class Project
{
    public static string RootPath { get; internal set; } = "";
    public static string StartScene { get; internal set; } = "";

    public static string ResolveAssetPath(string relativePath)
        => System.IO.Path.GetFullPath(System.IO.Path.Combine(RootPath, relativePath));
}
