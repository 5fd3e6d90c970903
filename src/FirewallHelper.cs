/*
 * Manages Windows Firewall rules in two ways. The rule methods use the COM firewall policy object,
 * and each lookup scans every rule. AddRule returns true at once if a match exists; otherwise it
 * adds a rule and confirms by looking again. RemoveRule treats an absent rule as already removed.
 * Firewall instead builds a netsh command, choosing the older syntax below Windows major version
 * 6, strips quotes and line breaks from the values and runs it through ProcessHelper.ProcessCmd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;

namespace RalleRa;

public static class FirewallHelper
{
    /// <summary>
    /// Created once from its COM ProgID when the class is initialized, and shared by every rule
    /// lookup, add and remove.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static NetFwTypeLib.INetFwPolicy2 FirewallPolicy { get; } = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

    /// <summary>
    /// Format slots: {0} is the name and {1} the program path; the older syntax places the path
    /// first.
    /// </summary>
    private static readonly string CmdFirewallWinXP = @"netsh firewall add allowedprogram ""{1}"" ""{0}"" ENABLE";
    private static readonly string CmdFirewallWin = @"netsh advfirewall firewall add rule name=""{0}"" dir=in action=allow program=""{1}"" enable=yes";
    /// <summary>
    /// Windows Vista reports major version 6; any lower version gets the older netsh syntax.
    /// </summary>
    private static readonly int VistaMajorVersion = 6;

    public enum Protocol
    {
        TCPUDP = 0x100,  // NET_FW_RULE_PROTOCOL.NET_FW_IP_PROTOCOL_ANY = 256
        TCP = 6,    // NET_FW_IP_PROTOCOL_TCP
        UDP = 17,   // NET_FW_IP_PROTOCOL_UDP
    }
    public enum Direction
    {
        INBOUND = 1,    // NET_FW_RULE_DIRECTION.NET_FW_RULE_DIR_IN,
        OUTBOUND = 2,   // NET_FW_RULE_DIRECTION.NET_FW_RULE_DIR_OUT,
        MAX = 3,
    }
    public enum NetAction
    {
        BLOCK = 0,  // NET_FW_ACTION.NET_FW_ACTION_BLOCK,
        ALLOW = 1,  // NET_FW_ACTION.NET_FW_ACTION_ALLOW
        MAX = 2,
    }

    [SupportedOSPlatform("windows")]
    public static bool IsFindRule(string name, string programFullPath)
    {
        // Names and paths must be exactly equal as strings.
        return FirewallPolicy.Rules.Cast<NetFwTypeLib.INetFwRule>().Any(rule => rule.Name == name && rule.ApplicationName == programFullPath);
    }

    [SupportedOSPlatform("windows")]
    public static bool IsFindRule(string programFullPath)
    {
        return FirewallPolicy.Rules.Cast<NetFwTypeLib.INetFwRule>().Any(rule => rule.ApplicationName == programFullPath);
    }

    [SupportedOSPlatform("windows")]
    public static bool IsFindRule(string name, Protocol protocol)
    {
        return FirewallPolicy.Rules.Cast<NetFwTypeLib.INetFwRule>().Any(rule => rule.Name == name && rule.Protocol == (int)protocol);
    }

    [SupportedOSPlatform("windows")]
    public static bool IsFindRule(string name, Protocol protocol, int port)
    {
        // LocalPorts is compared as text with the port number, so a rule listing several ports or
        // a range does not match one port here.
        return FirewallPolicy.Rules.Cast<NetFwTypeLib.INetFwRule>().Any(rule => rule.Name == name && rule.Protocol == (int)protocol && rule.LocalPorts == port.ToString());
    }

    [SupportedOSPlatform("windows")]
    public static bool AddRule(string name, string programFullPath, Direction direction = Direction.INBOUND, NetAction action = NetAction.ALLOW)
    {
        // Existence is judged by name and path only, so a matching rule with another direction or
        // action still counts as success.
        if (IsFindRule(name, programFullPath))
        {
            return true;
        }

        var model = (NetFwTypeLib.INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
        model.Name = name;
        model.ApplicationName = programFullPath;
        // Program rules always cover any IP protocol.
        model.Protocol = (int)Protocol.TCPUDP;
        model.Direction = (NetFwTypeLib.NET_FW_RULE_DIRECTION_)direction;
        model.Enabled = true;
        model.Action = (NetFwTypeLib.NET_FW_ACTION_)action;
        FirewallPolicy.Rules.Add(model);

        return IsFindRule(name, programFullPath);
    }

    [SupportedOSPlatform("windows")]
    public static bool AddRule(string name, Protocol protocol, int port = -1, Direction direction = Direction.INBOUND, NetAction action = NetAction.ALLOW)
    {
        // The check ignores ports, so an existing rule with this name and protocol is accepted
        // whatever ports it has.
        if (IsFindRule(name, protocol))
        {
            return true;
        }

        var model = (NetFwTypeLib.INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
        model.Name = name;
        model.Protocol = (int)protocol;
        // A port of 0 or the default -1 leaves LocalPorts unset.
        if (port > 0)
        {
            model.LocalPorts = port.ToString();
        }

        model.Direction = (NetFwTypeLib.NET_FW_RULE_DIRECTION_)direction;
        model.Enabled = true;
        model.Action = (NetFwTypeLib.NET_FW_ACTION_)action;
        FirewallPolicy.Rules.Add(model);

        return IsFindRule(name, protocol);
    }

    [SupportedOSPlatform("windows")]
    public static bool RemoveRule(string name, string programFullPath)
    {
        if (!IsFindRule(name, programFullPath))
        {
            return true;
        }

        // The lookup only confirms the rule exists; removal goes by name, and the result is
        // checked again by name and path.
        var rule = FirewallPolicy.Rules.Cast<NetFwTypeLib.INetFwRule>().FirstOrDefault(rule => rule.Name == name && rule.ApplicationName == programFullPath);
        if (rule != null)
        {
            FirewallPolicy.Rules.Remove(name);
        }

        return !IsFindRule(name, programFullPath);
    }

    [SupportedOSPlatform("windows")]
    public static bool RemoveRule(string name, Protocol protocol)
    {
        if (!IsFindRule(name, protocol))
        {
            return true;
        }

        var rule = FirewallPolicy.Rules.Cast<NetFwTypeLib.INetFwRule>().FirstOrDefault(rule => rule.Name == name && rule.Protocol == (int)protocol);
        if (rule != null)
        {
            FirewallPolicy.Rules.Remove(name);
        }

        return !IsFindRule(name, protocol);
    }

    [SupportedOSPlatform("windows")]
    public static bool RemoveRule(string name, Protocol protocol, int port)
    {
        if (!IsFindRule(name, protocol))
        {
            return true;
        }

        // Ports match here by substring of LocalPorts, e.g. port 80 matches "8080". The final
        // check ignores ports.
        var rule = FirewallPolicy.Rules.Cast<NetFwTypeLib.INetFwRule>().FirstOrDefault(rule => rule.Name == name && rule.Protocol == (int)protocol && rule.LocalPorts.Contains(port.ToString()));
        if (rule != null)
        {
            FirewallPolicy.Rules.Remove(name);
        }

        return !IsFindRule(name, protocol);
    }

    public static bool Firewall(string name, string path, Action<string> onResult = null, Action<string> onError = null)
    {
        string cmd = CmdFirewallWinXP;
        if (Environment.OSVersion.Version.Major >= VistaMajorVersion)
        {
            cmd = CmdFirewallWin;
        }

        return Firewall(cmd, name, path, onResult, onError);
    }

    private static bool Firewall(string cmd, string name, string path, Action<string> onResult, Action<string> onError)
    {
        // Returns ProcessCmd's result, which tells whether cmd ran rather than whether netsh added
        // the rule; netsh output reaches onResult and onError.
        return ProcessHelper.ProcessCmd(string.Format(cmd, SanitizeArgument(name), SanitizeArgument(path)), onResult, onError);
    }

    private static string SanitizeArgument(string value)
    {
        // Removing quotes and CR/LF keeps each value inside its quoted field and on the single
        // line sent to cmd. A null value stays null and formats as empty.
        return value?.Replace("\"", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
    }
}
