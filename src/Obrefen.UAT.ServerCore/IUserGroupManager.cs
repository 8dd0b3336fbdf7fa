/*
 * Contract for managing named user groups and their members; it mirrors the printer group
 * contract, returning an int and reading groups through an out string.
 */
namespace Obrefen.UAT.ServerCore
{
    public interface IUserGroupManager
    {
        int AddUserGroup(string groupName);
        int AddUsersToGroup(string users, string groupName);
        int AddUserToGroups(string userName, string groups);
        int RemoveUserFromGroup(string userName, string groupName);
        int RemoveUserGroup(string groupName);
        int RenameUserGroup(string oldGroupName, string newGroupName);
        int MoveUser(string userName, string srcGroup, string dstGroup);
        int GetUserGroups(out string userGroups);
    }
}
