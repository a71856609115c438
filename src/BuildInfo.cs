/// <summary>
/// Facts about this build. The release build is not the demo.
/// </summary>
public static class BuildInfo
{
    public const bool IsDemo = false;
}
