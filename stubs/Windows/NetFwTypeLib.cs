// Stand-in for the Windows firewall interop types (NetFwTypeLib) that melsanix's installer uses; there is no COM
// here, so nothing implements them.
namespace NetFwTypeLib
{
    public enum NET_FW_SCOPE_ { NET_FW_SCOPE_ALL = 0, NET_FW_SCOPE_LOCAL_SUBNET = 1, NET_FW_SCOPE_CUSTOM = 2 }

    public interface INetFwAuthorizedApplication
    {
        string Name { get; set; }
        bool Enabled { get; set; }
        string ProcessImageFileName { get; set; }
        NET_FW_SCOPE_ Scope { get; set; }
    }

    public interface INetFwAuthorizedApplications { void Add(INetFwAuthorizedApplication app); }
    public interface INetFwProfile { INetFwAuthorizedApplications AuthorizedApplications { get; } }
    public interface INetFwPolicy { INetFwProfile CurrentProfile { get; } }
    public interface INetFwMgr { INetFwPolicy LocalPolicy { get; } }
}
