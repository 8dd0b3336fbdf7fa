/*
 * Creates user groups and users, adds and removes group memberships, renames and deletes groups,
 * moves a user between groups and reads the whole group structure back. Every public method
 * follows the same pattern: it builds a CUATDataSet over the tables it touches and gets its
 * DataSet. It then looks rows up with SELECT queries through CUATDatabase, using the connection
 * string read in the constructor, and writes with INSERT, UPDATE or DELETE statements or by
 * handing a table of added rows to ExecuteNonQuery. Every lookup of a group by name also filters
 * on the user-group type, so groups of other types are never matched. A nonzero result from a
 * database call becomes a UATException with an error code, and the CUATDataSet is disposed at the
 * end of the try block and, in the catch block, whenever it is still held.
 */
using System;
using System.Xml.XPath;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;

using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.UATDataManager;

namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// Holds no state between calls other than the connection string; each method creates its own
	/// CUATDataSet and CUATDatabase and releases the data set before returning or rethrowing.
	/// </summary>
	public class	CUsersData
	{
		/// <summary>
		/// Connection string passed to every CUATDatabase call in this class; it is set once, in
		/// the constructor, from CUATConfig.
		/// </summary>
		string	dbConnection;
		public CUsersData()
		{
			CUATConfig	config = new CUATConfig();
			dbConnection = config.GetDBConnectionString();
		}
		/*-----------------------------------------------------------------------------
		// Function Name	:	AddUserGroup
		// 
		// Description		:	Adds a User Group
		//
		// Input Parameters	:	string, containing the name of the Group
		//
		// Output Parameters:	none
		//
		// Return Values	:	none
		//
		// History			:	
		//
		-----------------------------------------------------------------------------*/
		public void	AddUserGroup(string groupName)
		{
			string			sql;
			string			groupID;
			int				retVal;
			DataSet			ds = null;
			CUATDataSet		dataSet = null;
			string[]		tables =	{CDBTables.GROUPS_TABLE};
			
			try
			{
				dataSet = new CUATDataSet(tables);

				CUATDatabase	Database = new CUATDatabase();

				
				// GetDataSet fills ds through the ref parameter; any code other than Success
				// aborts with that same code before any query runs.
				enErrorCodes	ec = dataSet.GetDataSet(ref ds);
				if (ec != enErrorCodes.Success)
				{
					UATException	e = new UATException(ec);
					dataSet = null;
					throw e;
				}
				if (ds == null)
				{
					UATException	e = new UATException(ec);
					throw e;
				}
				DataRow		Row = ds.Tables[CDBTables.GROUPS_TABLE].NewRow();
				
				// Names longer than 255 characters are cut to their first 255, and the shortened
				// name is the one checked and stored; for example, a 300-character name loses its
				// last 45 characters.
				if(groupName.Length > 255)
				{	
						groupName = groupName.Remove(255,(groupName.Length-255));
				}
				
					
				// At exactly 255 characters, including a name just truncated above, the ID is the
				// group-type value followed by only the first 254 characters of the name; shorter
				// names are appended whole, so a 10-character name gives the type value plus all
				// 10 characters.
				if (groupName.Length == 255)
				{ 
					groupID	= GROUP_TYPES.USER_GROUP 
								+ groupName.Substring(0, (groupName.Length-1));
				}
				else
				{
					groupID	= GROUP_TYPES.USER_GROUP + groupName;
				}
				
				// The duplicate check matches on name and user-group type, not on the derived ID,
				// so a group of another type with the same name does not block creation.
				sql = String.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';", 
					CDBTables.GROUPS_TABLE,
					CDBFields.GROUPNAME_FIELD,
					CJobDatabase.FixQuotes(groupName),
					CDBFields.GROUPTYPE_FIELD,
					GROUP_TYPES.USER_GROUP);
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.GROUPS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				// Any existing row with this name and type aborts with GroupExist before anything
				// is written.
				if (ds.Tables[CDBTables.GROUPS_TABLE].Rows.Count != 0)
				{
					UATException	e = new UATException(enErrorCodes.GroupExist);
					throw e;
				}

				sql = String.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES ('{4}', '{5}', '{6}');", 
								CDBTables.GROUPS_TABLE, 
								CDBFields.GROUPID_FIELD, 
								CDBFields.GROUPNAME_FIELD, 
								CDBFields.GROUPTYPE_FIELD, 
								CJobDatabase.FixQuotes(groupID),
								CJobDatabase.FixQuotes(groupName),
								GROUP_TYPES.USER_GROUP);
				retVal = Database.ExecuteNonQuery(this.dbConnection, sql, 
									 CDBTables.GROUPS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}

				// Success-path disposal; the catch block repeats it only when an exception leaves
				// dataSet still set.
				dataSet.Dispose();
				dataSet = null;
			}
			catch
			{
				if (dataSet != null)
				{
					dataSet.Dispose();
					dataSet = null;
				}
				// A bare throw rethrows the original exception with its stack trace once cleanup
				// is done.
				throw;
			}
		}
		/*-----------------------------------------------------------------------------
		// Function Name	:	AddUser
		// 
		// Description		:	Adds a user to the User table
		//
		// Input Parameters	:	string, containing the name of the User
		//
		// Output Parameters:	none
		//
		// Return Values	:	none
		//
		// History			:	
		//
		-----------------------------------------------------------------------------*/
		public void	AddUser(string userName)
		{
			DataSet				ds = null;
			string				sql;
			int					retVal;
			CUATDataSet			dataSet = null;
			string[]			tables =	{CDBTables.USERS_TABLE};
			
			try
			{
				dataSet = new CUATDataSet(tables);

				CUATDatabase	Database = new CUATDatabase();

				
				enErrorCodes	ec = dataSet.GetDataSet(ref ds);
				if (ec != enErrorCodes.Success)
				{
					UATException	e = new UATException(ec);
					dataSet = null;
					throw e;
				}
				if (ds == null)
				{
					UATException	e = new UATException(ec);
					throw e;
				}
				
				//BR56586 Single Quotes need to be fixed.
				//since we need to check for name clash we use DB instead of cashed DS
				
				sql = String.Format("SELECT * FROM {0} WHERE {1} = '{2}';", 
								CDBTables.USERS_TABLE,
								CDBFields.USERNAME_FIELD, 
								CJobDatabase.FixQuotes(userName));
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.USERS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				// An existing user with the same name is not an error: the insert is skipped and
				// the method returns normally, so two calls with one name add one row.
				if (ds.Tables[CDBTables.USERS_TABLE].Rows.Count == 0)
				{
					sql = String.Format("INSERT INTO {0} ({1}) VALUES ('{2}');", 
									CDBTables.USERS_TABLE, 
									CDBFields.USERNAME_FIELD, 
									CJobDatabase.FixQuotes(userName));
					retVal = Database.ExecuteNonQuery(this.dbConnection, sql, 
										CDBTables.USERS_TABLE, ref ds);
					if (retVal != 0)
					{
						UATException	e = new UATException(enErrorCodes.ErDataTable);
						throw e;
					}
				}

				dataSet.Dispose();
				dataSet = null;
			}
			catch
			{
				if (dataSet != null)
				{
					dataSet.Dispose();
					dataSet = null;
				}
				throw;
			}
		}
		/*-----------------------------------------------------------------------------
		// Function Name	:	AddUsersToGroup
		// 
		// Description		:	Adds users to Groups
		//
		// Input Parameters	:	CUserCollection, containg the users
		//						string	containing the name of the group
		//
		// Output Parameters:	none
		//
		// Return Values	:	none
		//
		// History			:	
		//
		-----------------------------------------------------------------------------*/
		public void	AddUsersToGroup(CUserCollection	usrCollection, string	groupName)
		{
			DataSet				ds = null;
			string				sql;
			string				groupID;
			int					retVal;
			int					i;
			bool				userExists = false;
			int					removeIndex = -1;
			CUATDataSet			dataSet = null;
			string[]			tables =	{CDBTables.GROUPS_TABLE,
											 CDBTables.USER_GROUP_TABLE};
			
			try
			{
				dataSet = new CUATDataSet(tables);

				CUATDatabase	Database = new CUATDatabase();

				
				enErrorCodes	ec = dataSet.GetDataSet(ref ds);
				if (ec != enErrorCodes.Success)
				{
					UATException	e = new UATException(ec);
					dataSet = null;
					throw e;
				}
				if (ds == null)
				{
					UATException	e = new UATException(ec);
					throw e;
				}
				
				// The group must exist as a user group, otherwise GroupNotExist is thrown before
				// any link is read or written.
				sql = String.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';", 
					CDBTables.GROUPS_TABLE,
					CDBFields.GROUPNAME_FIELD,
					CJobDatabase.FixQuotes(groupName),
					CDBFields.GROUPTYPE_FIELD,
					GROUP_TYPES.USER_GROUP);
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.GROUPS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				if (ds.Tables[CDBTables.GROUPS_TABLE].Rows.Count == 0)
				{
					UATException	e = new UATException(enErrorCodes.GroupNotExist);
					throw e;
				}
				// If several rows come back, only the first row's ID is used.
				groupID = ds.Tables[CDBTables.GROUPS_TABLE].Rows[0][CDBFields.GROUPID_FIELD].ToString();

				// Loads every link of this group so that members already present can be skipped.
				sql = String.Format("SELECT * FROM {0} WHERE {1} = '{2}';", 
					CDBTables.USER_GROUP_TABLE,
					CDBFields.GROUPID_FIELD,
					CJobDatabase.FixQuotes(groupID));
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.USER_GROUP_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				// Each current member is removed from the caller's usrCollection, so the
				// collection passed in is changed by this call and afterwards holds only the users
				// that were newly added. Names compare with ==, which is case-sensitive: an
				// existing member 'Ann' does not remove 'ann' from the collection.
				foreach (DataRow	dRow in ds.Tables[CDBTables.USER_GROUP_TABLE].Rows)
				{
					removeIndex = -1;
					userExists = false;
					for (i = 0; i < usrCollection.Count; ++i)
					{
						if (usrCollection[i].UserName 
							== dRow[CDBFields.USERNAME_FIELD].ToString())
						{
							userExists = true;
							removeIndex = i;
							break;
						}
					}
					if (userExists)
					{
						usrCollection.RemoveAt(removeIndex);
					}
				}
				// Rows.Clear removes the loaded link rows from the table, so only the rows added
				// in the next loop are in the table when it is handed to ExecuteNonQuery.
				ds.Tables[CDBTables.USER_GROUP_TABLE].Rows.Clear();

				// One new link row per remaining user, all with the same group ID; if every user
				// was already a member, no row is added.
				foreach (CUser	user in usrCollection)
				{
					DataRow	newRow = ds.Tables[CDBTables.USER_GROUP_TABLE].NewRow();
					newRow[CDBFields.GROUPID_FIELD] = groupID;
					newRow[CDBFields.USERNAME_FIELD] = user.UserName;
					ds.Tables[CDBTables.USER_GROUP_TABLE].Rows.Add(newRow);
				}
			
				// Commit the changes
				retVal = Database.ExecuteNonQuery(this.dbConnection, "", 
									 CDBTables.USER_GROUP_TABLE, ref ds);
				// This write passes an empty SQL string together with the filled USER_GROUP table
				// instead of a single INSERT statement.
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				dataSet.Dispose();
				dataSet = null;
			}
			catch
			{
				if (dataSet != null)
				{
					dataSet.Dispose();
					dataSet = null;
				}
				throw;
			}
		}
		/*-----------------------------------------------------------------------------
		// Function Name	:	AddUserToGroups
		// 
		// Description		:	Adds a user to Groups
		//
		// Input Parameters	:	string, containing the name of the user
		//						CUserGroupCollection	containing the groups
		//
		// Output Parameters:	none
		//
		// Return Values	:	none
		//
		// History			:	
		//
		-----------------------------------------------------------------------------*/
		public void	AddUserToGroups(string		userName, 
									CUserGroupCollection	userGroups)
		{
			DataSet				ds = null;
			string				sql;
			string				groupID;
			int					retVal;
			// Collects the IDs of the listed groups the user is not yet linked to; they are
			// written together after the loop.
			StringCollection	groupIDs = new StringCollection();
			CUATDataSet			dataSet = null;
			string[]			tables =	{CDBTables.GROUPS_TABLE,
											 CDBTables.USER_GROUP_TABLE};
			
			try
			{
				dataSet = new CUATDataSet(tables);

				CUATDatabase	Database = new CUATDatabase();

				
				enErrorCodes	ec = dataSet.GetDataSet(ref ds);
				if (ec != enErrorCodes.Success)
				{
					UATException	e = new UATException(ec);
					dataSet = null;
					throw e;
				}
				if (ds == null)
				{
					UATException	e = new UATException(ec);
					throw e;
				}

				// Every group is checked before anything is written, so one name that is not a
				// user group throws GroupNotFound and no link is added for any group in the list.
				foreach (CUserGroup		uGroup in userGroups)
				{
					// Both tables are emptied at the start of each pass, so no row from the
					// previous group remains in them when they are queried and counted again.
					ds.Tables[CDBTables.GROUPS_TABLE].Rows.Clear();
					ds.Tables[CDBTables.USER_GROUP_TABLE].Rows.Clear();
					sql = String.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';", 
						CDBTables.GROUPS_TABLE,
						CDBFields.GROUPNAME_FIELD,
						CJobDatabase.FixQuotes(uGroup.GroupName),
						CDBFields.GROUPTYPE_FIELD,
						GROUP_TYPES.USER_GROUP);
					retVal = Database.ExecuteQuery(this.dbConnection, sql, 
										CDBTables.GROUPS_TABLE, ref ds);
					if (retVal != 0)
					{
						UATException	e = new UATException(enErrorCodes.ErDataTable);
						throw e;
					}
					if (ds.Tables[CDBTables.GROUPS_TABLE].Rows.Count == 0)
					{
						UATException	e = new UATException(enErrorCodes.GroupNotFound);
						throw e;
					}
					groupID = ds.Tables[CDBTables.GROUPS_TABLE].Rows[0][CDBFields.GROUPID_FIELD].ToString();


					sql=String.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';", 
									CDBTables.USER_GROUP_TABLE, 
									CDBFields.GROUPID_FIELD, 
									CJobDatabase.FixQuotes(groupID),
									CDBFields.USERNAME_FIELD, CJobDatabase.FixQuotes(userName));
					retVal = Database.ExecuteQuery(this.dbConnection, sql, 
										CDBTables.USER_GROUP_TABLE, ref ds);
					if (retVal != 0)
					{
						UATException	e = new UATException(enErrorCodes.ErDataTable);
						throw e;
					}
					// A group the user already belongs to is skipped rather than treated as an
					// error.
					if (ds.Tables[CDBTables.USER_GROUP_TABLE].Rows.Count == 0)
					{
						groupIDs.Add(groupID);
					}
				}
				// Clears the lookup rows of the last pass so the table holds only the new links;
				// for example, groups A and B with the user already in B give one new row, for A's
				// ID.
				ds.Tables[CDBTables.USER_GROUP_TABLE].Rows.Clear();
				foreach (string	groupstr in groupIDs)
				{
					DataRow	newRow = ds.Tables[CDBTables.USER_GROUP_TABLE].NewRow();
					newRow[CDBFields.GROUPID_FIELD] = groupstr;
					newRow[CDBFields.USERNAME_FIELD] = userName;
					ds.Tables[CDBTables.USER_GROUP_TABLE].Rows.Add(newRow);
				}

				// Commit the changes
				retVal = Database.ExecuteNonQuery(this.dbConnection, "", 
									 CDBTables.USER_GROUP_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				dataSet.Dispose();
				dataSet = null;
				
			}
			catch
			{
				if (dataSet != null)
				{
					dataSet.Dispose();
					dataSet = null;
				}
				throw;
			}
		}	
		/*-----------------------------------------------------------------------------
		// Function Name	:	RemoveUserFromGroup
		// 
		// Description		:	removes a user from a group
		//
		// Input Parameters	:	string userName 
		//						string group name
		//
		// Output Parameters:	none
		//
		// Return Values	:	none
		//
		// History			:	
		//
		-----------------------------------------------------------------------------*/
		public void RemoveUserFromGroup(string userName, string groupName)
		{
			DataSet				ds		= null;
			string				sql;
			string				groupID;
			int	  				retVal;
			CUATDataSet			dataSet = null; 
			string[]			tables	= {CDBTables.GROUPS_TABLE ,
											 CDBTables.USER_GROUP_TABLE};

			try
			{
				dataSet = new CUATDataSet(tables);

				CUATDatabase	Database = new CUATDatabase();

				
				enErrorCodes	ec = dataSet.GetDataSet(ref ds);
				if (ec != enErrorCodes.Success)
				{
					UATException	e = new UATException(ec);
					dataSet = null;
					throw e;
				}
				if (ds == null)
				{
					UATException	e = new UATException(ec);
					throw e;
				}

	      		// find the group id

				sql = String.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';",
								CDBTables.GROUPS_TABLE,
								CDBFields.GROUPNAME_FIELD,
								CJobDatabase.FixQuotes(groupName),
								CDBFields.GROUPTYPE_FIELD,
								GROUP_TYPES.USER_GROUP);
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.GROUPS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				if (ds.Tables[CDBTables.GROUPS_TABLE].Rows.Count == 0)
				{
					UATException	e = new UATException(enErrorCodes.GroupNotFound);
					throw e;
				}
				groupID = ds.Tables[CDBTables.GROUPS_TABLE].Rows[0][CDBFields.GROUPID_FIELD].ToString();

				sql = String.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';",
								CDBTables.USER_GROUP_TABLE, 
								CDBFields.GROUPID_FIELD, 
								CJobDatabase.FixQuotes(groupID), 
								CDBFields.USERNAME_FIELD, CJobDatabase.FixQuotes(userName));
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.USER_GROUP_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				// A missing link is reported as UserNotFound even if the user belongs to other
				// groups; the delete runs only after this check passes.
				if (ds.Tables[CDBTables.USER_GROUP_TABLE].Rows.Count == 0)
				{
					UATException	e = new UATException(enErrorCodes.UserNotFound);
					throw e;
				}

				//delete User/group link to the group
				sql = String.Format("DELETE FROM {0} WHERE {1} = '{2}' AND {3}='{4}';",
								CDBTables.USER_GROUP_TABLE, 
								CDBFields.GROUPID_FIELD, 
								CJobDatabase.FixQuotes(groupID),
								CDBFields.USERNAME_FIELD, CJobDatabase.FixQuotes(userName));
				// The delete targets only this group and user pair, leaving the user's other group
				// links and the users table unchanged.
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.USER_GROUP_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}

				dataSet.Dispose();
				dataSet = null;
			}
			catch
			{
				if (dataSet != null)
				{
					dataSet.Dispose();
					dataSet = null;
				}
				throw;
			}
		}
		/*-----------------------------------------------------------------------------
		// Function Name	:	RemoveUserGroup
		// 
		// Description		:	removes a group of type U entirely
		//
		// Input Parameters	:	group name
		//
		// Output Parameters:	none
		//
		// Return Values	:	none
		//
		// History			:	
		//
		-----------------------------------------------------------------------------*/
		public void RemoveUserGroup(string groupName)
		{
			DataSet				ds = null;
			string				sql;
			string				groupID;
			int	  				retVal;
			CUATDataSet			dataSet = null;
			string[]			tables	= {CDBTables.GROUPS_TABLE ,
											 CDBTables.USER_GROUP_TABLE};

			try
			{
				dataSet = new CUATDataSet(tables);

				CUATDatabase	Database = new CUATDatabase();

				
				enErrorCodes	ec = dataSet.GetDataSet(ref ds);
				if (ec != enErrorCodes.Success)
				{
					UATException	e = new UATException(ec);
					dataSet = null;
					throw e;
				}
				if (ds == null)
				{
					UATException	e = new UATException(ec);
					throw e;
				}

				sql = String.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';",
								CDBTables.GROUPS_TABLE,
								CDBFields.GROUPNAME_FIELD,
								CJobDatabase.FixQuotes(groupName),
								CDBFields.GROUPTYPE_FIELD,
								GROUP_TYPES.USER_GROUP);
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.GROUPS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				if (ds.Tables[CDBTables.GROUPS_TABLE].Rows.Count == 0)
				{
					UATException	e = new UATException(enErrorCodes.GroupNotFound);
					throw e;
				}
				groupID = ds.Tables[CDBTables.GROUPS_TABLE].Rows[0][CDBFields.GROUPID_FIELD].ToString();

	      		//find entry in USER_GROUPS
				sql = String.Format("SELECT * FROM {0} WHERE {1}='{2}';",
									CDBTables.USER_GROUP_TABLE,
									CDBFields.GROUPID_FIELD,
									CJobDatabase.FixQuotes(groupID));
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.USER_GROUP_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				// A group that still has any member is refused with GroupReferenced, so callers
				// must first remove every user from it, for example with RemoveUserFromGroup.
				if (ds.Tables[CDBTables.USER_GROUP_TABLE].Rows.Count > 0)
				{
					UATException	e = new UATException(enErrorCodes.GroupReferenced);
					throw e;
				}
				// Deletes by the group ID found above rather than by name.
				sql = String.Format("DELETE FROM {0} WHERE {1} = '{2}';",
								CDBTables.GROUPS_TABLE, 
								CDBFields.GROUPID_FIELD, 
								CJobDatabase.FixQuotes(groupID));
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.GROUPS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}

				dataSet.Dispose();
				dataSet = null;
			}
			catch
			{
				if (dataSet != null)
				{
					dataSet.Dispose();
					dataSet = null;
				}
				throw;
			}
		}
		/*-----------------------------------------------------------------------------
		// Function Name	:	RenameUserGroup
		// 
		// Description		:	Renames a user Group
		//
		// Input Parameters	:	string	old group name 
		//						string	new group name.
		//
		// Output Parameters:	none
		//
		// Return Values	:	none
		//
		// History			:	
		//
		-----------------------------------------------------------------------------*/
		public void	RenameUserGroup(string oldGroupName, string newGroupName)
		{
			DataSet				ds = null;
			string				sql;
			string				groupID;
			int					retVal;
			CUATDataSet			dataSet = null;
			string[]			tables =	{CDBTables.GROUPS_TABLE};

			try
			{
				dataSet = new CUATDataSet(tables);

				CUATDatabase	Database = new CUATDatabase();
				
				enErrorCodes	ec = dataSet.GetDataSet(ref ds);
				if (ec != enErrorCodes.Success)
				{
					UATException	e = new UATException(ec);
					dataSet = null;
					throw e;
				}
				if (ds == null)
				{
					UATException	e = new UATException(ec);
					throw e;
				}
				// find the group id
				sql = String.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';", 
										CDBTables.GROUPS_TABLE,
										CDBFields.GROUPNAME_FIELD,
										CJobDatabase.FixQuotes(oldGroupName),
										CDBFields.GROUPTYPE_FIELD,
										GROUP_TYPES.USER_GROUP);
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
										CDBTables.GROUPS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				// A missing old name is reported as GroupRenameFailed rather than GroupNotFound.
				if (ds.Tables[CDBTables.GROUPS_TABLE].Rows.Count == 0)
				{
					UATException	e = new UATException(enErrorCodes.GroupRenameFailed);
					throw e;
				}
				groupID = ds.Tables[CDBTables.GROUPS_TABLE].Rows[0][CDBFields.GROUPID_FIELD].ToString();
				// The old group's row loaded above is removed from the table before the table is
				// queried again for the new name.
				ds.Tables[CDBTables.GROUPS_TABLE].Rows.Clear();

				//check if the new group name is already there
				sql = String.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';", 
										CDBTables.GROUPS_TABLE,
										CDBFields.GROUPNAME_FIELD,
										CJobDatabase.FixQuotes(newGroupName),
										CDBFields.GROUPTYPE_FIELD,
										GROUP_TYPES.USER_GROUP);
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
										CDBTables.GROUPS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}

				// A clash is raised only when the trimmed new name differs from the old name
				// ignoring case and some user group already has the new name. Renaming 'Sales' to
				// 'SALES ' passes even if the lookup returns the group itself, while 'Sales' to
				// 'Support' fails when a 'Support' group exists. The old name is not trimmed.
				if (!newGroupName.Trim().ToLower().Equals(oldGroupName.ToLower())
					&& !newGroupName.Trim().ToUpper().Equals(oldGroupName.ToUpper())
					&& ds.Tables[CDBTables.GROUPS_TABLE].Rows.Count != 0)
				{
					UATException	e = new UATException(enErrorCodes.GroupNameExists);
					throw e;
				}

				// rename the group
				sql = String.Format("UPDATE {0} SET {1} = '{2}' WHERE {3} = '{4}';", 
										CDBTables.GROUPS_TABLE,
										CDBFields.GROUPNAME_FIELD,
										CJobDatabase.FixQuotes(newGroupName),
										CDBFields.GROUPID_FIELD,
										CJobDatabase.FixQuotes(groupID));
				// The stored name is newGroupName as passed, untrimmed; the group ID does not
				// change, so existing user links stay attached to the renamed group.
				retVal = Database.ExecuteNonQuery(this.dbConnection, sql,
									 CDBTables.GROUPS_TABLE, ref ds);
				if(retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				dataSet.Dispose();
				dataSet = null;
			}
			catch
			{
				if (dataSet != null)
				{
					dataSet.Dispose();
					dataSet = null;
				}
				throw;
			}
		}
		/*-----------------------------------------------------------------------------
		// Function Name	:	MoveUser
		// 
		// Description		:	Moves a user from one get to another.
		//
		// Input Parameters	:	string	user name 
		//						string	source group
		//						string	destination group
		//
		// Output Parameters:	none
		//
		// Return Values	:	none
		//
		// History			:	
		//
		-----------------------------------------------------------------------------*/
		public void	MoveUser(string	userName,
							 string	srcGroup,
							 string	dstGroup)
		{
			// Equal names, compared case-sensitively with ==, return at once without touching the
			// database, so moving a user to the same group is a no-op rather than an error.
			if (srcGroup == dstGroup)
			{
				return;
			}
			DataSet				ds = null;
			string				sql;
			string				srcGroupID;
			string				dstGroupID;
			int					retVal;
			bool				userExists = false;
			CUATDataSet			dataSet = null;
			string[]			tables =	{CDBTables.GROUPS_TABLE,
											 CDBTables.USER_GROUP_TABLE};
			
			try
			{
				dataSet = new CUATDataSet(tables);

				CUATDatabase	Database = new CUATDatabase();

				
				enErrorCodes	ec = dataSet.GetDataSet(ref ds);
				if (ec != enErrorCodes.Success)
				{
					UATException	e = new UATException(ec);
					dataSet = null;
					throw e;
				}
				if (ds == null)
				{
					UATException	e = new UATException(ec);
					throw e;
				}

				sql = String.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';", 
										CDBTables.GROUPS_TABLE,
										CDBFields.GROUPNAME_FIELD,
										CJobDatabase.FixQuotes(srcGroup),
										CDBFields.GROUPTYPE_FIELD,
										GROUP_TYPES.USER_GROUP);
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
										CDBTables.GROUPS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				// Failing to find the source group, the user's link to it or the destination group
				// is always reported as MoveUserFailed.
				if (ds.Tables[CDBTables.GROUPS_TABLE].Rows.Count == 0)
				{
					UATException	e = new UATException(enErrorCodes.MoveUserFailed);
					throw e;
				}
				srcGroupID = "";
				// Takes the first returned row whose name equals srcGroup exactly,
				// case-sensitively; if no row matches, srcGroupID stays empty for the lookups
				// below.
				foreach (DataRow	dRow in ds.Tables[CDBTables.GROUPS_TABLE].Rows)
				{
					if (dRow[CDBFields.GROUPNAME_FIELD].ToString() == srcGroup)
					{
						srcGroupID = dRow[CDBFields.GROUPID_FIELD].ToString();
						break;
					}
				}

	       		//check the user
				sql = String.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';",
								CDBTables.USER_GROUP_TABLE, 
								CDBFields.GROUPID_FIELD, 
								CJobDatabase.FixQuotes(srcGroupID), 
								CDBFields.USERNAME_FIELD, 
								CJobDatabase.FixQuotes(userName));
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.USER_GROUP_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				// The user must currently be linked to the source group before anything is
				// deleted.
				if (ds.Tables[CDBTables.USER_GROUP_TABLE].Rows.Count == 0)
				{
					UATException	e = new UATException(enErrorCodes.MoveUserFailed);
					throw e;
				}

				//get the destination group

				ds.Tables[CDBTables.GROUPS_TABLE].Rows.Clear();
				// The groups table is cleared just above, so the source group's row is gone before
				// the destination lookup and the name-matching loop that follows.
				sql = String.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';", 
										CDBTables.GROUPS_TABLE,
										CDBFields.GROUPNAME_FIELD,
										CJobDatabase.FixQuotes(dstGroup),
										CDBFields.GROUPTYPE_FIELD,
										GROUP_TYPES.USER_GROUP);
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.GROUPS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				if (ds.Tables[CDBTables.GROUPS_TABLE].Rows.Count == 0)
				{
					UATException	e = new UATException(enErrorCodes.MoveUserFailed);
					throw e;
				}
				dstGroupID = "";
				// Same exact, case-sensitive name match as for the source group.
				foreach (DataRow	dRow in ds.Tables[CDBTables.GROUPS_TABLE].Rows)
				{
					if (dRow[CDBFields.GROUPNAME_FIELD].ToString() == dstGroup)
					{
						dstGroupID = dRow[CDBFields.GROUPID_FIELD].ToString();
						break;
					}
				}

	       		//check the user
				ds.Tables[CDBTables.USER_GROUP_TABLE].Rows.Clear();
				sql = String.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';",
									CDBTables.USER_GROUP_TABLE, 
									CDBFields.GROUPID_FIELD, 
									CJobDatabase.FixQuotes(dstGroupID), 
									CDBFields.USERNAME_FIELD, 
									CJobDatabase.FixQuotes(userName));
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.USER_GROUP_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				// Records whether the user is already in the destination group; if so, the move
				// only removes the source link, and no duplicate destination link is inserted.
				userExists = false;
				if (ds.Tables[CDBTables.USER_GROUP_TABLE].Rows.Count != 0)
				{
					userExists = true;
				}

	      		// delete the current assosication
				sql = String.Format("DELETE FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';",
									CDBTables.USER_GROUP_TABLE, 
									CDBFields.GROUPID_FIELD, 
									CJobDatabase.FixQuotes(srcGroupID),
									CDBFields.USERNAME_FIELD, 
									CJobDatabase.FixQuotes(userName));
				// The source link is deleted before the destination link is inserted; if the
				// insert then fails, the exception is thrown with the source link already gone.
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.USER_GROUP_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				
				if (!userExists)
				{
					sql = String.Format("INSERT INTO {0} ({1}, {2}) VALUES ('{3}', '{4}');", 
										CDBTables.USER_GROUP_TABLE,
										CDBFields.GROUPID_FIELD, 
										CDBFields.USERNAME_FIELD,
										CJobDatabase.FixQuotes(dstGroupID), 
										CJobDatabase.FixQuotes(userName)); 
					retVal = Database.ExecuteNonQuery(this.dbConnection, sql, 
										CDBTables.USER_GROUP_TABLE, ref ds);
					if (retVal != 0)
					{
						UATException	e = new UATException(enErrorCodes.ErDataTable);
						throw e;
					}
				}

				dataSet.Dispose();
				dataSet = null;
			}
			catch
			{
				if (dataSet != null)
				{
					dataSet.Dispose();
					dataSet = null;
				}
				throw;
			}
		}
		/*-----------------------------------------------------------------------------
		// Function Name	:	GetUserGroups
		// 
		// Description		:	gets an active collection of User groups
		//
		// Input Parameters	:	none
		//
		// Output Parameters:	none
		//
		// Return Values	:	CUserGroupCollection, containig all the groups.
		//
		// History			:	
		//
		-----------------------------------------------------------------------------*/
		public CUserGroupCollection	GetUserGroups()
		{
			string	sql;
			DataSet	ds = null;
			CUserGroupCollection userGroups;
			int		retVal;
			CUserGroup	uGroup;
			CUATDataSet			dataSet = null;
			string[]			tables =	{CDBTables.GROUPS_TABLE,
											 CDBTables.USER_GROUP_TABLE,
											 CDBTables.USERS_TABLE};

			try
			{
				dataSet = new CUATDataSet(tables);

				CUATDatabase	Database = new CUATDatabase();
				
				// Built before any lookup; on failure the exception propagates and no partial
				// collection is returned.
				userGroups = new CUserGroupCollection();

				enErrorCodes	ec = dataSet.GetDataSet(ref ds);
				if (ec != enErrorCodes.Success)
				{
					UATException	e = new UATException(ec);
					dataSet = null;
					throw e;
				}
				if (ds == null)
				{
					UATException	e = new UATException(ec);
					throw e;
				}
				// Groups are read ordered by name, and that order becomes the order of the
				// returned collection.
				sql = String.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3};", 
								CDBTables.GROUPS_TABLE, 
								CDBFields.GROUPTYPE_FIELD, 
								GROUP_TYPES.USER_GROUP,
								CDBFields.GROUPNAME_FIELD);
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.GROUPS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}

				foreach (DataRow dRow in ds.Tables[CDBTables.GROUPS_TABLE].Rows)
				{
					uGroup = new CUserGroup();
					uGroup.GroupID = dRow[CDBFields.GROUPID_FIELD].ToString();
					uGroup.GroupName = dRow[CDBFields.GROUPNAME_FIELD].ToString();
					userGroups.Add(uGroup);
				}
				//USER_GROUPS TABLE
				sql = String.Format("SELECT * FROM {0} ORDER BY {1};", 
								CDBTables.USER_GROUP_TABLE, 
								CDBFields.USERNAME_FIELD);
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.USER_GROUP_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}

				// Links are read ordered by user name, so each group's users end up in name order.
				// Each link is compared with every group's ID, and links whose ID matches no user
				// group are dropped; for example, 3 groups and 10 links make 30 comparisons.
				foreach (DataRow dRow in ds.Tables[CDBTables.USER_GROUP_TABLE].Rows)
				{
					for (int i = 0; i < userGroups.Count; i++)
					{
						if (userGroups[i].GroupID 
							== dRow[CDBFields.GROUPID_FIELD].ToString())
						{
							CUser	tempUser = new CUser();
							tempUser.UserName = dRow[CDBFields.USERNAME_FIELD].ToString();
							userGroups[i].userCollection.Add(tempUser);
						}
					}
				}
				//USERS TABLE
				sql = String.Format("SELECT * FROM {0} ORDER BY {1};", 
								CDBTables.USERS_TABLE, 
								CDBFields.USERNAME_FIELD);
				retVal = Database.ExecuteQuery(this.dbConnection, sql, 
									CDBTables.USERS_TABLE, ref ds);
				if (retVal != 0)
				{
					UATException	e = new UATException(enErrorCodes.ErDataTable);
					throw e;
				}
				// After the real groups, one extra entry with an empty ID and name is appended,
				// holding every user in the users table in name order. It is always the last
				// element, and it is added even when there are no groups or no users.
				uGroup = new CUserGroup();
				uGroup.GroupID = "";
				uGroup.GroupName = "";
				foreach (DataRow dRow in ds.Tables[CDBTables.USERS_TABLE].Rows)
				{
					CUser	tempUser = new CUser();
					tempUser.UserName = dRow[CDBFields.USERNAME_FIELD].ToString();
					uGroup.userCollection.Add(tempUser);
				}
				userGroups.Add(uGroup);

				dataSet.Dispose();
				dataSet = null;
				return userGroups;
			}
			catch
			{
				if (dataSet != null)
				{
					dataSet.Dispose();
					dataSet = null;
				}
				throw;
			}
		}
	}
}
