/*
 * Serves user-group operations by checking string arguments, turning XML text into user or group
 * collections, and passing the work to CUsersData. Missing or empty arguments return
 * INVALID_INPUT_PARAMETER and deserialized empty collections return EMPTY_COLLECTION, both without
 * touching CUsersData. Failures inside CUsersData are rethrown to the caller. The private XML
 * helpers run inside lock(this), so calls on one instance do their serialization one at a time,
 * and they wrap parser or serializer failures in a UATException. Reading groups goes the other
 * way, serializing the collection CUsersData returns into XML text.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Obrefen.UAT.UATDataManager;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.ServerCore
{
    /// <summary>
    /// Summary description for CUserGroupManager.
    /// </summary>
    public class CUserGroupManager: IUserGroupManager
    {
        public CUserGroupManager()
        {
        }

        #region Methods Implementing IUserGroupManager.

        /// <summary>
        /// Method to create a new user group.
        /// </summary>
        /// <param name="groupName"></param>
        public int AddUserGroup(string groupName)
        {
            CUsersData objUserData  = null;
            // The argument checks run before a CUsersData is created, so invalid input never
            // reaches the data layer.
            if(groupName == null || groupName == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            try
            {
                objUserData = new CUsersData();
                objUserData.AddUserGroup(groupName);
            }
            catch(UATException exp)
            {
                throw exp;
            }
            catch(Exception exp)
            {
                throw exp;
            }
            return (int)enErrorCodes.UAT_SUCCESS;
        }

        /// <summary>
        /// De-serializes the users from a serialized xml string representation of CUserCollection and adds 
        /// them to a given group. An Exception is thrown when the input string cannot be de-serialzed to a 
        /// CUserCollection.
        /// </summary>
        /// <param name="users"></param>
        /// <param name="groupName"></param>
        public int AddUsersToGroup(string users, string groupName)
        {
            CUsersData      objUserData         = null;
            CUserCollection usersCollection     = null;

            // Both arguments are checked before any parsing, and either missing argument gives the
            // same error code.
            if(users == null || users == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            if(groupName == null || groupName == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            try
            {
                objUserData = new CUsersData();
                // XML that cannot be parsed surfaces as a UATException with EXCEPTION_DESERIALIZE
                // instead of an error code.
                usersCollection = DeSerializeUserCollection(users);
                // Well-formed XML that holds no users is reported as EMPTY_COLLECTION, and nothing
                // is written.
                if ( usersCollection != null && usersCollection.Count != 0)
                    objUserData.AddUsersToGroup(usersCollection, groupName);
                else
                    return (int)enErrorCodes.EMPTY_COLLECTION;
            }
            catch(UATException exp)
            {
                throw exp;
            }
            catch(Exception exp)
            {
                throw exp;
            }
            return (int)enErrorCodes.UAT_SUCCESS;
        }
        
        /// <summary>
        /// A user can in more than one groups. Adds the user to the groups passed in the 
        /// serialized xml string representation of CUserGroupCollection
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="groups"></param>
        public int AddUserToGroups(string userName, string groups)
        {
            CUsersData          objUserData         = null;
            CUserGroupCollection groupCollection    = null;

            if(userName == null || userName == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            if(groups == null || groups == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;

            try
            {
                objUserData = new CUsersData();
                // The same checks apply in the other direction: one user is added to every group
                // listed in the XML, and an empty list returns EMPTY_COLLECTION.
                groupCollection = DeSerializeUserGroupCollection(groups);
                if ( groupCollection != null && groupCollection.Count != 0 )
                    objUserData.AddUserToGroups(userName, groupCollection);
                else
                    return (int)enErrorCodes.EMPTY_COLLECTION;
            }
            catch(UATException exp)
            {
                throw exp;
            }
            catch(Exception exp)
            {
                throw exp;
            }
            return (int)enErrorCodes.UAT_SUCCESS;
        }
        
        /// <summary>
        /// Method to remove a user from a group.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="groupName"></param>
        public int RemoveUserFromGroup(string userName, string groupName)
        {
            CUsersData objUserData  = null;      
            if(userName == null || userName == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            if(groupName == null || groupName == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;

            try
            {
                objUserData = new CUsersData();
                // No check here that the user belongs to the group; that outcome depends on
                // CUsersData.
                objUserData.RemoveUserFromGroup(userName, groupName);
            }
            catch(UATException exp)
            {
                throw exp;
            }
            catch(Exception exp)
            {
                throw exp;
            }
            return (int)enErrorCodes.UAT_SUCCESS;
        }
        
        /// <summary>
        /// Method to remove a user group.
        /// </summary>
        /// <param name="groupName"></param>
        public int RemoveUserGroup(string groupName)
        {
            CUsersData objUserData  = null;                 
            if(groupName == null || groupName == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            try
            {
                objUserData = new CUsersData();
                objUserData.RemoveUserGroup(groupName);
            }
            catch(UATException exp)
            {
                throw exp;
            }
            catch(Exception exp)
            {
                throw exp;
            }
            return (int)enErrorCodes.UAT_SUCCESS;
        }
        
        /// <summary>
        /// Method to rename a user group.
        /// </summary>
        /// <param name="oldGroupName"></param>
        /// <param name="newGroupName"></param>
        public int RenameUserGroup(string oldGroupName, string newGroupName)
        {
            CUsersData objUserData  = null;
            if(oldGroupName == null || oldGroupName == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            if(newGroupName == null || newGroupName == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            // String equality is ordinal and case-sensitive, so renaming Sales to sales passes
            // this check, while renaming Sales to Sales is rejected.
            if(oldGroupName == newGroupName)
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            try
            {
                objUserData = new CUsersData();
                objUserData.RenameUserGroup(oldGroupName, newGroupName);
            }
            catch(UATException exp)
            {
                throw exp;
            }
            catch(Exception exp)
            {
                throw exp;
            }
            return (int)enErrorCodes.UAT_SUCCESS;
        }
        
        /// <summary>
        /// This method moves a user from one group to another.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="srcGroup"></param>
        /// <param name="dstGroup"></param>
        public int MoveUser(string userName, string srcGroup, string dstGroup)
        {
            CUsersData objUserData  = null;
            if(userName == null || userName == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            if(srcGroup == null || srcGroup == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            if(dstGroup == null || dstGroup == "")
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            // Moving a user into the group it comes from is rejected before CUsersData is called,
            // using the same case-sensitive comparison.
            if(srcGroup == dstGroup)
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            try
            {
                objUserData = new CUsersData();
                objUserData.MoveUser(userName, srcGroup, dstGroup);
            }
            catch(UATException exp)
            {
                throw exp;
            }
            catch(Exception exp)
            {
                throw exp;
            }
            return (int)enErrorCodes.UAT_SUCCESS;
        }
        
        /// <summary>
        /// This method retrieves the user Groups from the database and returns a serialzed 
        /// xml string object of CUserGroupCollection. 
        /// </summary>
        /// <param name="userGroups"></param>
        public int GetUserGroups(out string userGroups)
        {
            CUsersData objUserData  = null;
            // This empty collection is replaced by the result from CUsersData and is never
            // serialized itself.
            CUserGroupCollection userGroupCollection = new CUserGroupCollection();
            try
            {
                objUserData = new CUsersData();
                userGroupCollection = objUserData.GetUserGroups();
                // The XML produced here has the same shape that DeSerializeUserGroupCollection
                // reads, so callers can send it back unchanged.
                userGroups = SerializeUserGroupCollection(userGroupCollection);
            }
            catch(UATException exp)
            {
                throw exp;
            }
            catch(Exception exp)
            {
                throw exp;
            }
            return (int)enErrorCodes.UAT_SUCCESS;
        }

        #endregion // Methods Implementing IUserGroupManager.


        /// <summary>
        /// De-Serialezes the user groups string to a CUserGroupCollection .
        /// </summary>
        /// <param name="userGroups"></param>
        private CUserGroupCollection DeSerializeUserGroupCollection(string userGroups)
        {
            CUserGroupCollection    userGroupCollection;
            XmlSerializer           objUATXMLSerializer;
            TextReader              objReader;
            XmlReaderSettings       objSettings;

            // Locking on the instance means concurrent calls on one manager serialize and
            // deserialize one at a time; separate instances do not block each other.
            lock ( this )
            {
                try
                {
                    objUATXMLSerializer = new XmlSerializer(typeof(CUserGroupCollection));
                    objReader = new StringReader(userGroups);
                    objSettings = new XmlReaderSettings();
                    // A DTD in the input causes a parse failure, and the null resolver blocks
                    // external entity lookups.
                    objSettings.DtdProcessing = DtdProcessing.Prohibit;
                    objSettings.XmlResolver = null;
                    
                    //deserializing
                    userGroupCollection = (CUserGroupCollection)objUATXMLSerializer.Deserialize(XmlReader.Create(objReader, objSettings));
                    
                    //close the  texreader
                    objReader.Close();
                }
                catch(Exception exp)
                {
                    // Every failure, including malformed XML or an unexpected root element,
                    // becomes EXCEPTION_DESERIALIZE carrying only the original message.
                    UATException objExp = new UATException(enErrorCodes.EXCEPTION_DESERIALIZE, exp.Message);
                    throw objExp;
                }
            }
            return userGroupCollection;
        }

        /// <summary>
        /// De-Serialezes the users string to a CUserCollection .
        /// </summary>
        /// <param name="users"></param>
        private CUserCollection DeSerializeUserCollection(string users)
        {
            CUserCollection             userCollection;
            XmlSerializer               objUATXMLSerializer;
            TextReader                  objReader;
            XmlReaderSettings           objSettings;

            lock ( this )
            {
                try
                {
                    // This works like the group helper but reads CUserCollection, and returns from
                    // inside the lock.
                    objUATXMLSerializer = new XmlSerializer(typeof(CUserCollection));
                    objReader = new StringReader(users);
                    objSettings = new XmlReaderSettings();
                    objSettings.DtdProcessing = DtdProcessing.Prohibit;
                    objSettings.XmlResolver = null;
                    
                    //deserializing
                    userCollection = (CUserCollection)objUATXMLSerializer.Deserialize(XmlReader.Create(objReader, objSettings));
                    
                    //close the  texreader
                    objReader.Close();
                    return userCollection;
                }
                catch(Exception exp)
                {
                    UATException objExp = new UATException(enErrorCodes.EXCEPTION_DESERIALIZE, exp.Message);
                    // Wrapping the failure lets AddUsersToGroup report bad XML with the same error
                    // code as the group path.
                    throw objExp;
                }
            }
        }

        /// <summary>
        /// Serializes the CUserGroupCollection to a string.
        /// </summary>
        /// <param name="usrGroupCollection"></param>
        private string SerializeUserGroupCollection(CUserGroupCollection usrGroupCollection)
        {
			lock ( this )
			{
				try
				{
					XmlSerializer 	objXMLSerializer 	= new XmlSerializer(typeof(CUserGroupCollection));
					TextWriter 			txtWriter 				= new StringWriter();

					// The collection is written as XML into an in-memory StringWriter.
					objXMLSerializer.Serialize(txtWriter,usrGroupCollection);
					//close the Text Writer
					txtWriter.Close();
					// StringWriter keeps its text after Close, so ToString still returns the full
					// XML.
					return txtWriter.ToString();
				}
				catch(Exception exp)
				{
					// Serializer failures become EXCEPTION_SERIALIZE, matching the serialization
					// helper in the non-supplies cost manager.
					UATException objExp = new UATException(enErrorCodes.EXCEPTION_SERIALIZE, exp.Message);
					throw objExp;
				}
			}
        }
    }
}
