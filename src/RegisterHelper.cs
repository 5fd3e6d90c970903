/*
 * Maps hive names to registry roots and wraps common registry work on them: creating, opening and
 * deleting subkeys, and reading or writing a value by hive name, path and value name. Every
 * string-based helper resolves the hive through GetHiveKey, so an unknown hive name fails the same
 * way in each of them. A second group scans HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE in both the
 * 32-bit and 64-bit views. It walks the direct children of one path and matches their values or
 * names by substring. Most errors are logged through LogController or passed to an onFailed
 * callback instead of being thrown, and keys returned by CreateSubKey and OpenSubKey are left for
 * the caller to dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace RalleRa
{
    public static class RegisterHelper
    {
        /// <summary>
        /// 레지스트리 키 가져오기
        /// </summary>
        /// <param name="name">레지스트리 키</param>
        /// <returns></returns>
        [SupportedOSPlatform("windows")]
        public static RegistryKey? GetHiveKey(string name)
        {
            // Matching is case-insensitive. The long name or its short form (HKCR, HKCU, HKLM,
            // HKU) must start the string, so a later segment never selects a hive.
            if (name.ToUpper().StartsWith("HKEY_CLASSES_ROOT") || name.ToUpper().StartsWith("HKCR"))
                return Registry.ClassesRoot;
            else if (name.ToUpper().StartsWith("HKEY_CURRENT_CONFIG"))
                return Registry.CurrentConfig;
            else if (name.ToUpper().StartsWith("HKEY_CURRENT_USER") || name.ToUpper().StartsWith("HKCU"))
                return Registry.CurrentUser;
            else if (name.ToUpper().StartsWith("HKEY_LOCAL_MACHINE") || name.ToUpper().StartsWith("HKLM"))
                return Registry.LocalMachine;
            else if (name.ToUpper().StartsWith("HKEY_PERFORMANCE_DATA"))
                return Registry.PerformanceData;
            else if (name.ToUpper().StartsWith("HKEY_USERS") || name.ToUpper().StartsWith("HKU"))
                return Registry.Users;

            // Null means the string began with no known hive name; the string-based helpers below
            // then return null or false without touching the registry.
            return null;
        }

        /// <summary>
        /// 레지스트리 키 가져오기
        /// </summary>
        /// <param name="name">레지스트리 키</param>
        /// <returns></returns>
        [SupportedOSPlatform("windows")]
        public static RegistryHive? GetRegistryHive(string name)
        {
            // Same tests in the same order as GetHiveKey, but yielding the RegistryHive enum,
            // which RegistryKey.OpenBaseKey takes, instead of an open root key. Only the start of
            // the string is checked, so "HKLM\Software" and "hkey_local_machine" both give
            // LocalMachine.
            if (name.ToUpper().StartsWith("HKEY_CLASSES_ROOT") || name.ToUpper().StartsWith("HKCR"))
                return RegistryHive.ClassesRoot;
            else if (name.ToUpper().StartsWith("HKEY_CURRENT_CONFIG"))
                return RegistryHive.CurrentConfig;
            else if (name.ToUpper().StartsWith("HKEY_CURRENT_USER") || name.ToUpper().StartsWith("HKCU"))
                return RegistryHive.CurrentUser;
            else if (name.ToUpper().StartsWith("HKEY_LOCAL_MACHINE") || name.ToUpper().StartsWith("HKLM"))
                return RegistryHive.LocalMachine;
            else if (name.ToUpper().StartsWith("HKEY_PERFORMANCE_DATA"))
                return RegistryHive.PerformanceData;
            else if (name.ToUpper().StartsWith("HKEY_USERS") || name.ToUpper().StartsWith("HKU"))
                return RegistryHive.Users;

            // A null result means no hive name was recognized, as in GetHiveKey.
            return null;
        }


        /// <summary>
        /// 저장소에 입력한 값을 저장하기 위하여 서브키 생성
        /// </summary>
        /// <param name="hiveKey">HIVE키</param>
        /// <param name="subKey">서브키</param>
        /// <param name="writable">쓰기 작업 상태 여부</param>
        /// <param name="args">인수</param>
        /// <returns></returns>
        [SupportedOSPlatform("windows")]
        public static RegistryKey? CreateSubKey(string hiveKey, string subKey, bool writable = false, params object[] args)
        {
            // An unknown hive name returns null before any path is built, and nothing is logged
            // for it.
            RegistryKey? reg = GetHiveKey(hiveKey);
            if (reg == null)
                return null;

            // The extra arguments are appended as further path levels, one backslash each: subKey
            // "Software" with args "Vendor" and "App" becomes "Software\Vendor\App".
            string sk = subKey;
            if (args != null && args.Length > 0)
            {
                // The foreach casts every element of args to string, so each extra argument must
                // already be a string; this cast runs before the try below.
                foreach (string segment in args)
                {
                    sk = sk + "\\" + segment;
                }
            }

            try
            {
                // RegistryKey.CreateSubKey creates every missing level of the path, or opens it if
                // it already exists. With writable false the returned handle is read-only even for
                // a key it just made. The caller owns the returned key and should dispose it.
                return reg.CreateSubKey(sk, writable);
            }
            catch (Exception ex)
            {
                // Failures such as denied access are only logged; the null that follows looks the
                // same as the unknown-hive case.
                LogController.Error(ex.Message);
            }
            return null;
        }


        /// <summary>
        /// 저장소 키 열기
        /// </summary>
        /// <param name="hiveKey">HIVE키</param>
        /// <param name="subkey">서브키</param>
        /// <param name="args">인수</param>
        /// <param name="writable">쓰기 작업 상태 여부</param>
        /// <returns></returns>
        [SupportedOSPlatform("windows")]
        public static RegistryKey? OpenSubKey(string hiveKey, string subkey, bool writable = false, params object[] args)
        {
            // Mirrors CreateSubKey: an unknown hive gives null, and args are joined into the path
            // the same way.
            RegistryKey? reg = GetHiveKey(hiveKey);
            if (reg == null)
                return null;

            string sk = subkey;
            if (args != null && args.Length > 0)
            {
                foreach (string segment in args)
                {
                    sk = sk + "\\" + segment;
                }
            }

            try
            {
                // OpenSubKey returns null for a path that does not exist, so null here can mean a
                // missing key, an unknown hive or a logged error. A non-null key must be disposed
                // by the caller.
                return reg.OpenSubKey(sk, writable);
            }
            catch (Exception ex)
            {
                LogController.Error(ex.Message);
            }
            return null;
        }


        /// <summary>
        /// 서브 키 제거
        /// </summary>
        /// <param name="hiveKey">HIVE키</param>
        /// <param name="subkey">서브키</param>
        /// <param name="args">인수</param>
        /// <param name="throwOnMissingSubKey">서브키가 해당 키에 없을 경우 강제 종료 반환</param>
        /// <returns>true/false</returns>
        [SupportedOSPlatform("windows")]
        public static bool DeleteSubKey(string hiveKey, string subkey, bool throwOnMissingSubKey = false, params object[] args)
        {
            RegistryKey? reg = GetHiveKey(hiveKey);

            // Path assembly matches CreateSubKey and OpenSubKey, including the string cast of each
            // extra argument.
            string sk = subkey;
            if (args != null && args.Length > 0)
            {
                foreach (string segment in args)
                {
                    sk = sk + "\\" + segment;
                }
            }

            try
            {
                // The key must have no subkeys of its own. Otherwise DeleteSubKey throws, and the
                // error is logged and false is returned.
                reg.DeleteSubKey(sk, throwOnMissingSubKey);
                // True only means no exception was raised: with throwOnMissingSubKey false, a path
                // that does not exist is also reported as deleted.
                return true;
            }
            catch (Exception ex)
            {
                LogController.Error(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 키에서 값 가져오기
        /// </summary>
        /// <param name="name">가져올 키 이름</param>
        /// <returns></returns>
        [SupportedOSPlatform("windows")]
        public static object? GetValue(string hiveKey, string subkey, string name)
        {
            // The subkey is opened just for this read and disposed when the method returns; the
            // hive root is a static Registry field and is not disposed.
            RegistryKey? key = GetHiveKey(hiveKey);
            if (key != null)
            {
                // The key is opened read-only, so a plain read needs no write access.
                using RegistryKey? openKey = key.OpenSubKey(subkey, false);
                // GetValue returns the stored object as its registry kind gives it, for example a
                // string or an int, and null when the value name is absent.
                if (openKey != null)
                    return openKey.GetValue(name);
            }

            // Null covers an unknown hive, a missing subkey and a missing value alike.
            return null;
        }

        /// <summary>
        /// 레지스트리 입력 값 설정 및 저장
        /// </summary>
        /// <param name="name">키 이름</param>
        /// <param name="value">저장할 값</param>
        /// <returns>true/false</returns>
        [SupportedOSPlatform("windows")]
        public static bool SetValue(string hiveKey, string subkey, string name, object value)
        {
            // The subkey must already exist: it is opened for writing, not created, so a missing
            // path returns false. Exceptions from opening or writing, such as denied access, are
            // not caught here and reach the caller.
            RegistryKey? key = GetHiveKey(hiveKey);
            if (key != null)
            {
                using RegistryKey? openKey = key.OpenSubKey(subkey, true);
                if (openKey != null)
                {
                    // The value is always written with RegistryValueKind.String, whatever the type
                    // of value.
                    openKey.SetValue(name, value, RegistryValueKind.String);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 레지스트리 경로 검출
        /// </summary>
        /// <param name="registKey">HIVE 경로</param>
        /// <param name="key">탐색할 Key</param>
        /// <param name="value">탐색할 Value</param>
        /// <param name="returnKey">탐색 완료 후 반환받을 Key</param>
        /// <returns></returns>
        [SupportedOSPlatform("windows")]
        public static List<string> GetRegistryPath(string registKey, string key, string value, string returnKey, Action<string> onFailed)
        {
            // Collects the returnKey value of every direct child of registKey whose key value
            // contains value. Example: with key "DisplayName", value "Game" and returnKey
            // "InstallLocation", a child whose DisplayName is "My Game" adds its InstallLocation.
            List<string> list = new List<string>();
            RegistryHive[] allRegistryHives = new RegistryHive[]
            {
                RegistryHive.CurrentUser,
                RegistryHive.LocalMachine,
            };
            RegistryView[] registryViews = new RegistryView[]
            {
                RegistryView.Registry32,
                RegistryView.Registry64,
            };

            // The passes run HKEY_CURRENT_USER 32-bit, HKEY_CURRENT_USER 64-bit,
            // HKEY_LOCAL_MACHINE 32-bit, then HKEY_LOCAL_MACHINE 64-bit, and results are appended
            // in that order.
            foreach (RegistryHive hive in allRegistryHives)
            {
                foreach (RegistryView view in registryViews)
                {
                    try
                    {
                        using RegistryKey? defaultKey = RegistryKey.OpenBaseKey(hive, view);
                        if (defaultKey == null)
                            continue;

                        using RegistryKey? subKey = defaultKey.OpenSubKey(registKey);
                        // registKey is a path below the hive root; if it is missing in this hive
                        // and view, the pass is skipped without calling onFailed.
                        if (subKey == null)
                            continue;

                        foreach (string subKeyName in subKey.GetSubKeyNames())
                        {
                            if (!string.IsNullOrEmpty(subKeyName))
                            {
                                using RegistryKey? subOpenKey = subKey.OpenSubKey(subKeyName);
                                if (subOpenKey == null)
                                    continue;

                                // The as-cast turns values stored as non-strings, such as DWORDs,
                                // into null, so such children are skipped like ones without the
                                // value.
                                string? itemValue = subOpenKey.GetValue(key) as string;
                                if (string.IsNullOrEmpty(itemValue))
                                    continue;

                                // A child whose key value matches is still skipped when its
                                // returnKey value is missing or empty. The match below is a
                                // case-sensitive substring test, so value "Game" does not match
                                // "game".
                                string? returnValue = subOpenKey.GetValue(returnKey) as string;
                                if (string.IsNullOrEmpty(returnValue))
                                    continue;

                                // 조건을 만족하는 string 추가
                                if (itemValue.Contains(value))
                                    list.Add(returnValue);
                                else
                                    continue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (onFailed != null)
                            onFailed(ex.Message);
                        // The break leaves only the view loop. A failure in the 32-bit pass of
                        // HKEY_CURRENT_USER skips its 64-bit pass, but HKEY_LOCAL_MACHINE is still
                        // scanned. Entries added before the failure stay in the list.
                        break;
                    }
                }
            }

            // ToList hands back a new list. No duplicates are removed, so an entry visible in both
            // views or both hives is returned once per pass.
            return list.ToList<string>();
        }

        /// <summary>
        /// 게임 레지스트리 트리 로드
        /// </summary>
        /// <param name="registKey">HIVE 경로</param>
        /// <param name="key">탐색할 Key</param>
        /// <param name="value">탐색할 Value</param>
        /// <returns></returns>
        [SupportedOSPlatform("windows")]
        public static List<GameRegistry> GetGameRegistry(string registKey, string key, string value, Action<string> onFailed)
        {
            // Runs the same four passes as GetRegistryPath, but for each matching child it builds
            // a GameRegistry from a fixed set of its values instead of returning one string.
            List<GameRegistry> list = new List<GameRegistry>();
            RegistryHive[] allRegistryHives = new RegistryHive[]
            {
                RegistryHive.CurrentUser,
                RegistryHive.LocalMachine,
            };
            RegistryView[] registryViews = new RegistryView[]
            {
                RegistryView.Registry32,
                RegistryView.Registry64,
            };

            foreach (RegistryHive hive in allRegistryHives)
            {
                foreach (RegistryView view in registryViews)
                {
                    try
                    {
                        using RegistryKey? defaultKey = RegistryKey.OpenBaseKey(hive, view);
                        if (defaultKey == null)
                            continue;

                        using RegistryKey? subKey = defaultKey.OpenSubKey(registKey);
                        if (subKey == null)
                            continue;

                        foreach (string subKeyName in subKey.GetSubKeyNames())
                        {
                            if (!string.IsNullOrEmpty(subKeyName))
                            {
                                using RegistryKey? subOpenKey = subKey.OpenSubKey(subKeyName);
                                if (subOpenKey == null)
                                    continue;

                                // Children whose key value is missing, empty or not a string are
                                // skipped. A child whose key value is exactly "RalleRa" is
                                // excluded below even though it contains value.
                                string? itemValue = subOpenKey.GetValue(key) as string;
                                if (string.IsNullOrEmpty(itemValue))
                                    continue;

                                // 조건을 만족
                                if (itemValue.Contains(value) && !"RalleRa".Equals(itemValue))
                                {
                                    GameRegistry registry = new GameRegistry();

                                    // Name is the full path starting with the hive name, followed
                                    // by registKey and the child name; the view the entry came
                                    // from is not stored.
                                    registry.RegKey = subOpenKey.Name;
                                    // Each of these values becomes null when missing or not a
                                    // string; only the key value has to be present for an entry to
                                    // be added.
                                    registry.DisplayName = subOpenKey.GetValue("DisplayName") as string;
                                    registry.DisplayVersion = subOpenKey.GetValue("DisplayVersion") as string;
                                    registry.HelpLink = subOpenKey.GetValue("HelpLink") as string;
                                    registry.InstallLocation = subOpenKey.GetValue("InstallLocation") as string;
                                    registry.URLInfoAbout = subOpenKey.GetValue("URLInfoAbout") as string;
                                    registry.URLUpdateInfo = subOpenKey.GetValue("URLUpdateInfo") as string;

                                    list.Add(registry);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (onFailed != null)
                            onFailed(ex.Message);
                        // As in GetRegistryPath, a failure ends only the current hive's view loop,
                        // and the other hive is still scanned.
                        break;
                    }
                }
            }
            // There is no duplicate check: a child seen in two passes yields two entries.
            return list;
        }

        /// <summary>
        /// 레지스트리 데이터 가져오기
        /// </summary>
        /// <param name="registKey">HIVE 경로</param>
        /// <param name="value">탐색할 Value</param>
        /// <param name="onFailed">실패 처리 함수</param>
        /// <returns></returns>
        public static string GetRegistryData(string registKey, string value, Action<string> onFailed)
        {
            // Reads one string value named value directly from registKey, trying HKEY_CURRENT_USER
            // 32-bit, HKEY_CURRENT_USER 64-bit, HKEY_LOCAL_MACHINE 32-bit and HKEY_LOCAL_MACHINE
            // 64-bit in that order.
            RegistryHive[] allRegistryHives = new RegistryHive[]
            {
                RegistryHive.CurrentUser,
                RegistryHive.LocalMachine
            };
            RegistryView[] registryViews = new RegistryView[]
            {
                RegistryView.Registry32,
                RegistryView.Registry64,
            };

            foreach (RegistryHive hive in allRegistryHives)
            {
                foreach (RegistryView view in registryViews)
                {
                    string result = GetRegistryData(hive, view, registKey, value, onFailed);
                    // The first non-empty result wins. A null from the inner overload counts as
                    // empty, and a failing pass does not stop the search, so onFailed can be
                    // called once per pass.
                    if (!string.IsNullOrEmpty(result))
                        return result;
                }
            }

            // Empty when no pass yielded a non-empty string.
            return string.Empty;
        }

        /// <summary>
        /// 레지스트리 데이터 가져오기
        /// </summary>
        /// <param name="hive">하이브</param>
        /// <param name="view">뷰</param>
        /// <param name="registKey">HIVE 경로</param>
        /// <param name="value">탐색할 Value</param>
        /// <param name="onFailed">실패 처리 함수</param>
        /// <returns></returns>
        public static string GetRegistryData(RegistryHive hive, RegistryView view, string registKey, string value, Action<string> onFailed)
        {
            // Each failure is passed to onFailed, if given, and turned into an empty result;
            // nothing is thrown to the caller.
            try
            {
                using RegistryKey? defaultKey = RegistryKey.OpenBaseKey(hive, view);
                if (defaultKey == null)
                    return string.Empty;

                using RegistryKey? subKey = defaultKey.OpenSubKey(registKey);
                // The lookup below uses an as-cast, so it yields null rather than an empty string
                // when the value is missing or not a string; direct callers of this overload must
                // expect null.
                if (subKey == null)
                    return string.Empty;

                // 조건을 만족
                return subKey.GetValue(value) as string;
            }
            catch (Exception ex)
            {
                if (onFailed != null)
                    onFailed(ex.Message);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// 레지스트리 경로가 있는 경우 체크
        /// </summary>
        /// <param name="registKey">HIVE 경로</param>
        /// <param name="key">탐색할 Key</param>
        /// <returns></returns>
        [SupportedOSPlatform("windows")]
        public static bool IsRegistryPath(string registKey, string key, Action<string> onFailed)
        {
            // Reports whether the name of any direct child key under registKey contains key, in
            // any of the four hive and view passes.
            RegistryHive[] allRegistryHives = new RegistryHive[]
            {
                RegistryHive.CurrentUser,
                RegistryHive.LocalMachine
            };
            RegistryView[] registryViews = new RegistryView[]
            {
                RegistryView.Registry32,
                RegistryView.Registry64,
            };

            foreach (RegistryHive hive in allRegistryHives)
            {
                foreach (RegistryView view in registryViews)
                {
                    try
                    {
                        using RegistryKey? defaultKey = RegistryKey.OpenBaseKey(hive, view);
                        if (defaultKey == null)
                            continue;

                        using RegistryKey? subKey = defaultKey.OpenSubKey(registKey);
                        if (subKey == null)
                            continue;

                        // Only child names are tested, one level deep, with a case-sensitive
                        // substring match: key "Game" matches a child named "MyGame_x64" but not
                        // "mygame".
                        foreach (string subKeyName in subKey.GetSubKeyNames())
                        {
                            // 조건을 만족
                            if (!string.IsNullOrEmpty(subKeyName) && subKeyName.Contains(key))
                                return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (onFailed != null)
                            onFailed(ex.Message);
                        // A failure in any pass returns false at once, so later passes are not
                        // tried, and false can also mean the scan did not finish.
                        return false;
                    }
                }
            }

            return false;
        }
    }
}
