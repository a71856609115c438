/// <summary>
/// Facts about this build. This build is the demo.
/// </summary>
public static class BuildInfo
{
    public const bool IsDemo = true;
}
