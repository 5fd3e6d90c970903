namespace RalleRa;

/// <summary>
/// One record of exec.dat: how often the entry passed and the version it last ran for.
/// </summary>
public class ExecData
{
    public string Name { get; set; }
    public int Passed { get; set; }
    public string Version { get; set; }
}
