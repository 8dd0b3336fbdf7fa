/*
 * Exercises CUserGroupManager against the database. Groups are made, filled, moved between,
 * renamed and removed, and bad input or conflicting state gives the expected answers. Groups come
 * back from GetUserGroups as XML, and UsersOf turns them into sorted member names, so each check
 * compares whole membership. Unique names keep each test's groups and users apart from rows left
 * by other tests. Bad arguments come back as return codes, while conflicts with stored groups are
 * thrown as UATException.
 */
using System.Linq;
using Obrefen.UAT.BusinessObjects;
using Xunit;

namespace Obrefen.UAT.ServerCore.Tests
{
    public class UserGroupManagerTests
    {
        private readonly CUserGroupManager manager = new CUserGroupManager();

        private CUserGroupCollection GetGroups()
        {
            string xml;
            Assert.Equal(0, manager.GetUserGroups(out xml));
            return TestSupport.FromXml<CUserGroupCollection>(xml);
        }

        /// <summary>
        /// Fails the test if the group is missing, and sorts member names so comparisons do not
        /// depend on the order the manager returns them in.
        /// </summary>
        private string[] UsersOf(string groupName)
        {
            CUserGroup group = GetGroups().SingleOrDefault(g => g.GroupName == groupName);
            Assert.NotNull(group);
            return group.userCollection.Select(u => u.UserName).OrderBy(u => u).ToArray();
        }

        [Fact]
        public void UserGroupsAreMadeFilledMovedRenamedAndRemoved()
        {
            CUsersData usersData = new CUsersData();
            string ann = TestSupport.Unique("ann"), bob = TestSupport.Unique("bob");
            usersData.AddUser(ann);
            usersData.AddUser(bob);
            string groupA = TestSupport.Unique("A "), groupB = TestSupport.Unique("B ");

            Assert.Equal(0, manager.AddUserGroup(groupA));
            Assert.Equal(0, manager.AddUserGroup(groupB));
            Assert.Equal(0, manager.AddUsersToGroup(TestSupport.ToXml(new CUserCollection { new CUser { UserName = ann } }), groupA));
            // The groups are sent as XML with only their names filled in.
            CUserGroupCollection groups = new CUserGroupCollection { new CUserGroup { GroupName = groupA }, new CUserGroup { GroupName = groupB } };
            Assert.Equal(0, manager.AddUserToGroups(bob, TestSupport.ToXml(groups)));
            Assert.Equal(new[] { ann, bob }.OrderBy(u => u), UsersOf(groupA));
            // The group list also holds an entry with an empty name, which is expected to include
            // ann.
            Assert.Contains(ann, UsersOf(""));

            // Moving ann takes her out of groupA and into groupB, where bob already is, leaving
            // groupA with bob only.
            Assert.Equal(0, manager.MoveUser(ann, groupA, groupB));
            Assert.Equal(new[] { bob }, UsersOf(groupA));
            Assert.Equal(new[] { ann, bob }.OrderBy(u => u), UsersOf(groupB));

            Assert.Equal(0, manager.RemoveUserFromGroup(bob, groupA));
            Assert.Empty(UsersOf(groupA));
            string renamed = groupA + " renamed";
            // The renamed group keeps its now empty membership, and the old name disappears, as
            // the final check confirms.
            Assert.Equal(0, manager.RenameUserGroup(groupA, renamed));
            Assert.Empty(UsersOf(renamed));
            Assert.Equal(0, manager.RemoveUserGroup(renamed));
            Assert.DoesNotContain(GetGroups(), g => g.GroupName == renamed || g.GroupName == groupA);
        }

        [Fact]
        public void InvalidArgumentsAnswerTheirCode()
        {
            // These bad arguments are answered with return codes, not exceptions.
            Assert.Equal((int)enErrorCodes.INVALID_INPUT_PARAMETER, manager.AddUserGroup(""));
            Assert.Equal((int)enErrorCodes.INVALID_INPUT_PARAMETER, manager.AddUsersToGroup(null, "g"));
            Assert.Equal((int)enErrorCodes.INVALID_INPUT_PARAMETER, manager.MoveUser("u", "g", ""));
            Assert.Equal((int)enErrorCodes.EMPTY_COLLECTION, manager.AddUsersToGroup(TestSupport.ToXml(new CUserCollection()), "g"));
        }

        [Fact]
        public void GroupErrorsRaiseTheirCodes()
        {
            string group = TestSupport.Unique("G "), other = TestSupport.Unique("H ");
            string user = TestSupport.Unique("u");
            Assert.Equal(0, manager.AddUserGroup(group));
            Assert.Equal(0, manager.AddUserGroup(other));
            Assert.Equal(0, manager.AddUsersToGroup(TestSupport.ToXml(new CUserCollection { new CUser { UserName = user } }), group));

            // A differently cased copy of the name also counts as existing, and Single confirms
            // that no second group was added.
            Assert.Equal(enErrorCodes.GroupExist, Assert.Throws<UATException>(() => manager.AddUserGroup(group)).ErrorCode);
            Assert.Equal(enErrorCodes.GroupExist, Assert.Throws<UATException>(() => manager.AddUserGroup(group.ToUpperInvariant())).ErrorCode);
            Assert.Single(GetGroups(), g => g.GroupName == group);
            Assert.Equal(enErrorCodes.GroupNameExists, Assert.Throws<UATException>(() => manager.RenameUserGroup(group, other)).ErrorCode);
            Assert.Equal(enErrorCodes.GroupRenameFailed,
                Assert.Throws<UATException>(() => manager.RenameUserGroup(TestSupport.Unique("none "), "x")).ErrorCode);
            Assert.Equal(enErrorCodes.GroupNotFound, Assert.Throws<UATException>(() => manager.RemoveUserGroup(TestSupport.Unique("none "))).ErrorCode);
            // The group still holds user, so removing it is refused.
            Assert.Equal(enErrorCodes.GroupReferenced, Assert.Throws<UATException>(() => manager.RemoveUserGroup(group)).ErrorCode);
            // user is in group, not in other, so both removing user from other and moving user out
            // of other fail.
            Assert.Equal(enErrorCodes.UserNotFound, Assert.Throws<UATException>(() => manager.RemoveUserFromGroup(user, other)).ErrorCode);
            Assert.Equal(enErrorCodes.MoveUserFailed, Assert.Throws<UATException>(() => manager.MoveUser(user, other, group)).ErrorCode);
        }

        [Fact]
        public void NameWithQuoteRoundTrips()
        {
            // Apostrophes in group and user names have to survive storage and come back unchanged.
            string group = TestSupport.Unique("d'Arcy ");
            string user = TestSupport.Unique("o'neil");
            Assert.Equal(0, manager.AddUserGroup(group));
            Assert.Equal(0, manager.AddUsersToGroup(TestSupport.ToXml(new CUserCollection { new CUser { UserName = user } }), group));
            Assert.Equal(new[] { user }, UsersOf(group));
        }
    }
}
