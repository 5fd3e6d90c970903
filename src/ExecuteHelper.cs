/*
 * Runs the programs listed in a folder's exec.lst, each once per listed version, and records the
 * ones that succeed in exec.dat in the same folder. exec.lst gives each entry a program, version,
 * arguments and expected exit codes; exec.dat keeps, per entry name, the last recorded version and
 * a pass counter. Start first asks IsRunExec whether any entry is unrecorded or newer than its
 * record. It then reloads both files and runs each such entry through RunProcess, one after
 * another. An OK or Passed result is written back by SaveXML, so the entry is skipped until the
 * list raises its version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace RalleRa;

public static class ExecuteHelper
{
    /// <summary>
    /// Both files sit directly in the folder passed to each method and are joined to it with a
    /// backslash; exec.lst is only read, exec.dat is rewritten by SaveXML.
    /// </summary>
    private static string ExecDataFileName = "exec.dat";
    private static string ExecListFileName = "exec.lst";
    /// <summary>
    /// Root element of exec.dat; its child elements are named after list entries.
    /// </summary>
    private static string ExecDataRootTag = "ExecData";

    /// <summary>
    /// Linear search by exact, case-sensitive name where the first match wins; null means the entry
    /// has no record yet, which Start and IsRunExec treat as never run.
    /// </summary>
    public static ExecData GetExecData(string name, List<ExecData> dataList)
    {
        foreach (var iter in dataList)
        {
            if (name.Equals(iter.Name))
            {
                return iter;
            }
        }

        return null;
    }

    public static void Start(string path, Action<string> onFailed = null)
    {
        // Nothing runs and no callback fires when every entry is recorded at its current version,
        // or when exec.lst is missing or empty.
        if (!IsRunExec(path))
        {
            return;
        }

        var dataList = LoadExecData(path);
        // Both files are read again here, and only this read gets onFailed, so invalid list
        // entries and XML errors are reported from Start.
        var execLst = LoadExecLst(path, onFailed);
        foreach (var actData in execLst)
        {
            var data = GetExecData(actData.Name, dataList);
            if (data != null)
            {
                Version versionPiror = new Version(actData.Version);
                Version versionRecord = new Version(data.Version);

                if (versionPiror <= versionRecord)
                {
                    continue;
                }
            }

            // TimeOut is in milliseconds and defaults to 600000 (10 minutes). RunProcess returns
            // -1 on a missing file, a failed start or a timeout.
            var exitCode = RunProcess(path + "\\" + actData.FileName, actData.Command, path, actData.TimeOut, true, onFailed);
            // ExitCode is checked first, so it wins when ExitCode and PassCode are equal. Example:
            // with ExitCode 0 and PassCode 3, a process returning 3 is Passed and one returning 1
            // is Failed. PassCode -1, the default, turns the pass check off.
            RunExecuteProgramResultType result = RunExecuteProgramResultType.RunFailed;
            if (actData.ExitCode == exitCode)
            {
                result = RunExecuteProgramResultType.RunOk;
            }
            else
            {
                if (actData.PassCode != -1 && actData.PassCode == exitCode)
                {
                    result = RunExecuteProgramResultType.RunPassed;
                }
                else
                {
                    result = RunExecuteProgramResultType.RunFailed;
                }
            }

            // OK and Passed outcomes are written to exec.dat; a failed entry stays unrecorded, so it
            // runs again at the next start.
            if (result != RunExecuteProgramResultType.RunFailed)
            {
                SaveXML(result, path, actData);
            }
        }
    }

    /// <summary>
    /// Returns true at the first entry that has no record or whose listed version is above the
    /// recorded one. Otherwise it returns false, including when exec.lst is missing or empty. No
    /// onFailed is passed, so skipped entries and parse errors stay silent here.
    /// </summary>
    public static bool IsRunExec(string path)
    {
        var dataList = LoadExecData(path);
        var execLst = LoadExecLst(path);
        foreach (var actData in execLst)
        {
            var data = GetExecData(actData.Name, dataList);
            if (data == null)
            {
                return true;
            }

            Version versionPiror = new Version(actData.Version);
            Version versionRecord = new Version(data.Version);

            if (versionPiror > versionRecord)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Blocks the caller until the process exits or timeOut milliseconds pass. On timeout the
    /// process is killed and -1 is returned; a failed start also returns -1.
    /// </summary>
    public static int RunProcess(string fileName, string commandLine, string workingDirectory, int timeOut, bool hideConsole, Action<string> onFailed = null)
    {
        // A missing program is reported both through onFailed and in an error message box before
        // -1 is returned.
        if (!File.Exists(fileName))
        {
            var msg = "[Exception] [RunProcess] : File Not Find : " + fileName;

            if (onFailed != null)
            {
                onFailed.Invoke(msg);
            }

            MessageBoxExtension.Error(msg);
            return -1;
        }

        var exitCode = 0;
        try
        {
            // UseShellExecute false starts the file directly as an executable; CreateNoWindow
            // hides its console when hideConsole is true.
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = commandLine,
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                CreateNoWindow = hideConsole
            });

            // Process.Start can return null without throwing; that case returns -1 with no
            // callback.
            if (process == null) { return -1; }

            if (!process.WaitForExit(timeOut))
            {
                process.Kill();
                return -1;
            }

            exitCode = process.ExitCode;
            process.Close();
        }
        catch (Exception ex)
        {
            // Start errors such as access denied reach onFailed only, without a message box.
            var msg = "[Exception] [RunProcess] : " + ex.Message;
            exitCode = -1;

            if (onFailed != null)
            {
                onFailed.Invoke(msg);
            }
        }

        return exitCode;
    }

    public static List<ExecData> LoadExecData(string path)
    {
        List<ExecData> execDataList = new List<ExecData>();
        string fullPath = path + "\\" + ExecDataFileName;
        if (!FileExtension.FileExists(fullPath))
        {
            return execDataList;
        }

        try
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(fullPath);
            // Matches the children of an ExecData element wherever it sits, not only at the
            // document root.
            var execDataNodes = xmlDoc.SelectNodes("//" + ExecDataRootTag + "/*");
            foreach (XmlNode node in execDataNodes)
            {
                var execData = new ExecData()
                {
                    Name = node.Name,
                    Passed = node.Attributes["Passed"] != null ? int.Parse(node.Attributes["Passed"].Value) : 0,
                    Version = node.Attributes["Version"] != null ? node.Attributes["Version"].Value : "0.0.0.0"
                };

                execDataList.Add(execData);
            }
        }
        catch (XmlException xE)
        {
            // Only XmlException is caught. It is written to the console, and the list comes back
            // as filled so far, which is empty when the load itself fails.
            System.Console.WriteLine("[Exception] [LoadExecData] XML Parse : " + xE.Message);
        }

        return execDataList;
    }

    /// <summary>
    /// Builds one ExecInfo per Exec element, named after the top-level element around it. Only
    /// XmlException is caught and passed to onFailed.
    /// </summary>
    public static List<ExecInfo> LoadExecLst(string path, Action<string> onFailed = null)
    {
        List<ExecInfo> execInfoList = new List<ExecInfo>();
        string fullPath = path + "\\" + ExecListFileName;
        if (!FileExtension.FileExists(fullPath))
        {
            return execInfoList;
        }

        try
        {
            var strList = File.ReadAllLines(fullPath);
            // An empty file yields an empty list without calling onFailed.
            if (strList == null || strList.Length == 0)
            {
                return execInfoList;
            }

            // exec.lst may hold several top-level elements. They are wrapped in a single <root>
            // after the XML declaration (or from the start without one) so the text parses as one
            // document, e.g.
            // "<?xml?><A><Exec/></A><B><Exec/></B>" becomes
            // "<?xml?><root><A>…</A><B>…</B></root>".
            var tempDocs = string.Empty;
            // A "<root>" anywhere in any line means the file brings its own wrapper and is used as
            // written.
            bool isExistNode = false;
            foreach (var txt in strList)
            {
                if (txt.Contains("<root>"))
                {
                    isExistNode = true;
                    break;
                }
            }

            if (!isExistNode)
            {
                foreach (var txt in strList)
                {
                    // Lines are joined with no separator, so text broken across lines runs
                    // together.
                    tempDocs += txt;
                    if (txt.Contains("<?xml"))
                    {
                        tempDocs += "<root>";
                    }
                }

                // Without an XML declaration the loop inserted no wrapper, so it goes at the very
                // start.
                if (!tempDocs.Contains("<root>"))
                {
                    tempDocs = "<root>" + tempDocs;
                }

                tempDocs += "</root>";
            }
            else
            {
                tempDocs = string.Concat(strList);
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(tempDocs);
            var rootNodes = xmlDoc.SelectNodes("root/*");
            var execDataNodes = xmlDoc.SelectNodes("//Exec");
            for (int ii = 0; ii < execDataNodes.Count; ++ii)
            {
                XmlNode node = execDataNodes[ii];
                var parserInfo = new ExecInfo()
                {
                    Name = rootNodes[ii].Name,
                    FileName = node.Attributes["FileName"]?.Value,
                    Version = node.Attributes["Version"]?.Value,
                    Command = node.Attributes["Command"] != null ? node.Attributes["Command"].Value : "",
                    Desc = node.Attributes["Desc"] != null ? node.Attributes["Desc"].Value : "",
                    ExitCode = node.Attributes["ExitCode"] != null ? int.Parse(node.Attributes["ExitCode"].Value) : 0,
                    PassCode = node.Attributes["PassCode"] != null ? int.Parse(node.Attributes["PassCode"].Value) : -1,
                    MaxPassed = node.Attributes["MaxPassed"] != null ? int.Parse(node.Attributes["MaxPassed"].Value) : 0,
                    Always = node.Attributes["Always"] != null ? int.Parse(node.Attributes["Always"].Value) : 0,
                    TimeOut = node.Attributes["TimeOut"] != null ? int.Parse(node.Attributes["TimeOut"].Value) : 600000,
                };

                // Start needs FileName to build the program path and Version to compare records,
                // so entries lacking either are reported and left out.
                if (string.IsNullOrEmpty(parserInfo.FileName) || string.IsNullOrEmpty(parserInfo.Version))
                {
                    if (onFailed != null)
                    {
                        onFailed.Invoke($"Name : {parserInfo.Name} / FileName : {parserInfo.FileName} / Version : {parserInfo.Version}");
                    }

                    continue;
                }

                execInfoList.Add(parserInfo);
            }
        }
        catch (XmlException xE)
        {
            var msg = "[Exception] [LoadExecLst] XML Parse : " + xE.Message;

            if (onFailed != null)
            {
                onFailed.Invoke(msg);
            }
        }

        return execInfoList;
    }

    /// <summary>
    /// Creates the file, the ExecData root and the entry's element as needed, then saves the whole
    /// document. Entries with Always 1 return at once and are never recorded, so IsRunExec keeps
    /// finding them unrecorded and Start runs them on every call. Any exception is caught and only
    /// written to the console.
    /// </summary>
    public static void SaveXML(RunExecuteProgramResultType type, string path, ExecInfo execInfo)
    {
        if (execInfo.Always == 1)
        {
            return;
        }

        string passed = string.Empty;
        try
        {
            string fullPath = path + "\\" + ExecDataFileName;
            XmlDocument xmlDoc = new XmlDocument();
            if (FileExtension.FileExists(fullPath))
            {
                xmlDoc.Load(fullPath);
            }

            var rootNode = xmlDoc.SelectSingleNode("//" + ExecDataRootTag);
            if (rootNode == null)
            {
                var newElement = xmlDoc.CreateElement(ExecDataRootTag);
                rootNode = xmlDoc.AppendChild(newElement);
            }

            var targetNode = xmlDoc.SelectSingleNode("//" + ExecDataRootTag + "/" + execInfo.Name);
            if (targetNode == null)
            {
                // The entry name becomes an XML element name; the new element starts with Passed 0
                // and Version 0, both overwritten below.
                var newElement = xmlDoc.CreateElement(execInfo.Name);
                newElement.SetAttribute("Passed", "0");
                newElement.SetAttribute("Version", "0");
                targetNode = rootNode.AppendChild(newElement);
            }

            if (type == RunExecuteProgramResultType.RunPassed)
            {
                // Passed counts consecutive pass results and wraps back to 0 at MaxPassed.
                // MaxPassed comes from the list entry and defaults to 0, which resets at once.
                // With MaxPassed 3 the count goes 0→1→2→0.
                var maxPassed = execInfo.MaxPassed;
                var passedVal = targetNode.Attributes["Passed"] != null ? int.Parse(targetNode.Attributes["Passed"].Value) : 0;
                passedVal += 1;
                if (passedVal >= maxPassed)
                {
                    passedVal = 0;
                }

                passed = passedVal.ToString();
            }
            else
            {
                // An OK result resets the pass counter.
                passed = "0";
            }

            targetNode.Attributes["Passed"].Value = passed;
            // Storing the list's version is what makes later calls skip the entry until exec.lst
            // raises it.
            targetNode.Attributes["Version"].Value = execInfo.Version;
            xmlDoc.Save(fullPath);
        }
        catch (XmlException xE)
        {
            System.Console.WriteLine("[Exception] [LoadExecData] XML Parse : " + xE.Message);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("[Exception] [LoadExecData] XML Parse : " + ex.Message);
        }
    }
}
