// Stand-in for the host's KTMidas.GroupManager library (not in this repository): the marker
// interface that a plug-in's group manager implements.
namespace KTMidas.GroupManager
{
    public interface IKT_GroupManager { }
}
