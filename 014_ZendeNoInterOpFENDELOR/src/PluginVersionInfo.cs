/// <summary>
/// The program's version, used by AssemblyInfo.cs.
/// </summary>
public static class PluginVersionInfo
{
    public const string Version = "1.0.0.0";
}
