/*
 * Reads a line-based script of KEY=value entries from the Utility folder under an install
 * directory and carries out the one action it names: running a program, copying files or deleting
 * files. Start loads the lines and reads the number after RUNTYPE to choose the action. Afterwards
 * it deletes the script when NODELETE is 0. The action methods read numbered entries through
 * GetString, build paths under dirPath and check each with IsInsideDirectory before using it.
 * Outcomes are reported through the onExited and onFailed callbacks.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace RalleRa
{
    public static class ScriptRunHelper
    {
        /// <summary>
        /// File name that Start looks up under dirPath\Utility; it is a public static field, so
        /// changing it changes which file every later Start reads.
        /// </summary>
        public static string ScriptRunFile = "gbsscrtrun.nsc";

        /// <summary>
        /// 정수가 있는 라인인지 체크
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsInt(string[] lines, string key)
        {
            // A line counts when it contains key anywhere and has at least one digit anywhere, so
            // "RUNTYPE=" alone gives false while "XRUNTYPE=a1" gives true.
            foreach (var line in lines)
            {
                if (line.Contains(key))
                {
                    string pattern = @"(\d+)";
                    Match match = Regex.Match(line, pattern);
                    if (match.Success)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// key에 해당하는 정수 라인에서 정수 추출
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int GetInt(string[] lines, string key)
        {
            // Returns the first run of digits in the first line that contains key and has any
            // digit. The digits can come from the key itself: for key "SOURCE_1" the line
            // "SOURCE_1=a.txt" gives 1. A minus sign is not part of the match, so "X=-5" gives 5.
            foreach (var line in lines)
            {
                if (line.Contains(key))
                {
                    string pattern = @"(\d+)";
                    Match match = Regex.Match(line, pattern);
                    if (match.Success)
                        return Int32.Parse(match.Value);
                }
            }
            // -1 when no line qualifies; in Start this makes a missing RUNTYPE match no case and a
            // missing NODELETE keep the file.
            return -1;
        }

        /// <summary>
        /// 문자열이 있는 라인인지 체크
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsString(string[] lines, string key)
        {
            foreach (var line in lines)
            {
                if (line.Contains(key))
                {
                    // Unlike IsInt, the line must begin with key followed by optional spaces and
                    // '=', so key "SOURCE_1" does not accept "SOURCE_10=x". The key is put into
                    // the pattern unescaped, so characters with regex meaning are read as pattern
                    // syntax.
                    string pattern = "^" + key + @"\s*=\s*(.*)$";
                    Match match = Regex.Match(line, pattern, RegexOptions.IgnoreCase);
                    if (match.Success)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// key에 해당하는 문자열 라인에서 문자열 추출
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetString(string[] lines, string key)
        {
            foreach (var line in lines)
            {
                if (line.Contains(key))
                {
                    // The group takes everything after the '=' that follows the key, and
                    // surrounding whitespace is trimmed: "RUNPATH =  bin " gives "bin". Only the
                    // first matching line counts.
                    string pattern = "^" + key + @"\s*=\s*(.*)$";
                    Match match = Regex.Match(line, pattern, RegexOptions.IgnoreCase);
                    if (match.Success)
                        return match.Groups[1].Value.Trim();
                }
            }
            // Empty when no line matches; callers cannot tell this from a key set to an empty
            // value.
            return string.Empty;
        }

        /// <summary>
        /// ScriptRun 실행
        /// </summary>
        /// <param name="dirPath">경로</param>
        /// <param name="onExited">성공 콜백</param>
        /// <param name="onFailed">실패 처리 함수</param>
        /// <param name="key"></param>
        public static void Start(string dirPath, Action onExited = null, Action<string> onFailed = null, string key = "RUNTYPE")
        {
            try
            {
                // The script is read from dirPath\Utility\ScriptRunFile. With no such file or an
                // empty file, Start returns without calling either callback.
                string filepath = $"{dirPath}\\Utility\\{ScriptRunFile}";
                if (!filepath.FileExists())
                    return;

                string[] lines = File.ReadAllLines(filepath);
                if (lines == null || lines.Length == 0)
                    return;

                // RUNTYPE selects the action: 1 runs a program, 2 copies files and 3 deletes
                // files. Any other number, including -1 for a missing key, does nothing.
                int runType = GetInt(lines, key);
                switch (runType)
                {
                    case 1:
                        ScriptRunTypeExecute(lines, dirPath, onExited, onFailed);
                        break;
                    case 2:
                        ScriptRunTypeCopy(lines, dirPath, onExited, onFailed);
                        break;
                    case 3:
                        ScriptRunTypeRemove(lines, dirPath, onExited, onFailed);
                        break;
                }

                // NODELETE가 0일 경우 실행 파일 삭제
                int nodelete = GetInt(lines, "NODELETE");
                // The script is deleted only when NODELETE is present and its first number is 0; a
                // missing NODELETE yields -1 and keeps the file. Deletion follows the return of
                // the chosen action method, whether that action succeeded or reported a failure.
                if (nodelete == 0 && filepath.FileExists())
                    filepath.FileDelete();
            }
            catch (IOException ex)
            {
                // Only IOException is caught here; the copy and remove methods catch and report
                // their own failures.
                if (onFailed != null)
                    onFailed(ex.Message);
            }
        }

        /// <summary>
        /// ScriptRunTyte Execute(실행)
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="dirPath">경로</param>
        /// <param name="onExited">성공 콜백</param>
        /// <param name="onFailed">실패 처리 함수</param>
        public static void ScriptRunTypeExecute(string[] lines, string dirPath, Action onExited, Action<string> onFailed)
        {
            // RUNTARGET and RUNPATH come from the script, and a missing entry reads as an empty
            // string.
            string target = GetString(lines, "RUNTARGET");
            string path = GetString(lines, "RUNPATH");

            string runPath = $"{dirPath}\\{path}\\{target}";
            // A target that resolves outside dirPath, for example through ".." in RUNPATH, is
            // refused through onFailed, and nothing is started.
            if (!IsInsideDirectory(dirPath, runPath))
            {
                if (onFailed != null)
                    onFailed($"Path is outside the install folder: {runPath}");
                return;
            }

            ProcessHelper.Process(runPath, onExited, onFailed, true);
        }

        /// <summary>
        /// 경로가 기준 폴더 안에 있는지 체크
        /// </summary>
        /// <param name="dirPath">기준 경로</param>
        /// <param name="path">체크할 경로</param>
        /// <returns></returns>
        private static bool IsInsideDirectory(string dirPath, string path)
        {
            try
            {
                // Appending a separator before and after normalizing makes the base end in exactly
                // one separator, so base C:\Game accepts C:\Game\bin\a.exe but not
                // C:\GameData\a.exe.
                string basePath = Path.GetFullPath(dirPath + "\\");
                if (!basePath.EndsWith(Path.DirectorySeparatorChar))
                    basePath += Path.DirectorySeparatorChar;

                // GetFullPath resolves "." and ".." segments before the comparison:
                // C:\Game\bin\..\..\x.exe becomes C:\x.exe and is rejected.
                string fullPath = Path.GetFullPath(path);
                // The comparison ignores case, as Windows paths do; the base folder itself with a
                // trailing separator also passes.
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any error while resolving either path, such as invalid characters, counts as
                // outside.
                return false;
            }
        }

        /// <summary>
        /// ScriptRunTyte Copy(복사)
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="dirPath">경로</param>
        /// <param name="onExited">성공 콜백</param>
        /// <param name="onFailed">실패 처리 함수</param>
        public static void ScriptRunTypeCopy(string[] lines, string dirPath, Action onExited, Action<string> onFailed)
        {
            try
            {
                // Entries are numbered from 0. Index n uses SOURCE_n and SOURCEPATH_n for the file
                // to copy, and TARGET_n and TARGETPATH_n for its destination, all relative to
                // dirPath.
                int count = 0;
                while (true)
                {
                    string source = GetString(lines, $"SOURCE_{count}");
                    string sourcePath = GetString(lines, $"SOURCEPATH_{count}");

                    string target = GetString(lines, $"TARGET_{count}");
                    string targetPath = GetString(lines, $"TARGETPATH_{count}");

                    string sourceFullPath = $"{dirPath}\\{sourcePath}\\{source}";
                    string targetFullPath = $"{dirPath}\\{targetPath}\\{target}";

                    // All three paths are checked before the existence test, so an index that
                    // points outside dirPath aborts the run through onFailed even if its source
                    // file is missing. Copies made at earlier indexes remain.
                    if (!IsInsideDirectory(dirPath, sourceFullPath)
                        || !IsInsideDirectory(dirPath, targetFullPath)
                        || !IsInsideDirectory(dirPath, dirPath + "\\" + targetPath + "\\"))
                        throw new UnauthorizedAccessException($"Path is outside the install folder: {sourceFullPath} -> {targetFullPath}");

                    // The first index whose source fails FileExists ends the loop, so numbering
                    // must have no gaps: with entries 0, 1 and 3, entry 3 is never copied.
                    if (!sourceFullPath.FileExists())
                        break;

                    // The target folder is created before copying when it does not exist.
                    if (!(dirPath + "\\" + targetPath).DirectoryExists())
                        (dirPath + "\\" + targetPath).CreateDirectory();

                    // Copies overwrite an existing target file.
                    sourceFullPath.FileCopy(targetFullPath, true);
                    count++;
                }

                // onExited runs only after the loop ends at a missing source without any
                // exception.
                if (onExited != null)
                    onExited();
            }
            catch (Exception ex)
            {
                // Any failure, including the outside-folder check, stops the run at the index that
                // failed, and onExited is then not called.
                if (onFailed != null)
                    onFailed(ex.Message);
            }

        }

        /// <summary>
        /// ScriptRunTyte Remove(삭제)
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="dirPath">경로</param>
        /// <param name="onExited">성공 콜백</param>
        /// <param name="onFailed">실패 처리 함수</param>
        public static void ScriptRunTypeRemove(string[] lines, string dirPath, Action onExited, Action<string> onFailed)
        {
            try
            {
                int count = 0;
                while (true)
                {
                    string source = GetString(lines, $"SOURCE_{count}");
                    // Each SOURCE_n is a path relative to dirPath itself; unlike the copy action,
                    // it has no separate path entry.
                    string sourcePath = dirPath + "\\" + source;

                    if (!IsInsideDirectory(dirPath, sourcePath))
                        throw new UnauthorizedAccessException($"Path is outside the install folder: {sourcePath}");

                    // Deletion goes through consecutive indexes until one fails FileExists. That
                    // index ends the loop and triggers onExited, so the same no-gaps rule as in
                    // the copy action applies.
                    if (sourcePath.FileExists())
                    {
                        sourcePath.FileDelete();
                    }
                    else
                    {
                        if (onExited != null)
                            onExited();
                        break;
                    }
                    count++;
                }
            }
            catch (Exception ex)
            {
                // An outside path or a failed delete is reported through onFailed. Files deleted
                // at earlier indexes stay deleted, and onExited is not called.
                if (onFailed != null)
                    onFailed(ex.Message);
            }
        }
    }
}
