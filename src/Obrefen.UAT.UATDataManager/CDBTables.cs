namespace Obrefen.UAT.UATDataManager
{
    /// <summary>
    /// Table names of the UAT database.
    /// </summary>
    public class CDBTables
    {
        public const string GROUPS_TABLE = "GROUPS";
        public const string USER_GROUP_TABLE = "USER_GROUP";
        public const string USERS_TABLE = "USERS";
    }

    /// <summary>
    /// Column names of the UAT database.
    /// </summary>
    public class CDBFields
    {
        public const string GROUPID_FIELD = "GROUP_ID";
        public const string GROUPNAME_FIELD = "GROUP_NAME";
        public const string GROUPTYPE_FIELD = "GROUP_TYPE";
        public const string USERNAME_FIELD = "USER_NAME";
    }

    /// <summary>
    /// Values of GROUPS.GROUP_TYPE.
    /// </summary>
    public class GROUP_TYPES
    {
        public const string USER_GROUP = "U";
    }
}
