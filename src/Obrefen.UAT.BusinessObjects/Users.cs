using System.Collections.Generic;

namespace Obrefen.UAT.BusinessObjects
{
    /// <summary>
    /// A user whose print jobs are accounted.
    /// </summary>
    public class CUser
    {
        public string UserName { get; set; } = "";
    }

    public class CUserCollection : List<CUser>
    {
    }

    /// <summary>
    /// A user group and its users.
    /// </summary>
    public class CUserGroup
    {
        public string GroupID { get; set; } = "";
        public string GroupName { get; set; } = "";
        public CUserCollection userCollection = new CUserCollection();
    }

    public class CUserGroupCollection : List<CUserGroup>
    {
    }
}
