namespace RalleRa;

/// <summary>
/// One entry of exec.lst: the program to run once per version and how its exit code is judged.
/// </summary>
public class ExecInfo
{
    public string Name { get; set; }
    public string FileName { get; set; }
    public string Version { get; set; }
    public string Command { get; set; }
    public string Desc { get; set; }
    public int ExitCode { get; set; }
    public int PassCode { get; set; }
    public int MaxPassed { get; set; }
    public int Always { get; set; }
    public int TimeOut { get; set; }
}
