using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrefen.UAT.BusinessObjects
{
    /// <summary>
    /// A column of a usage view; a sort priority of 0 leaves it out of the sort.
    /// </summary>
    public class CUILayoutColumn
    {
        public string m_name = "";
        public int m_sortPriority;
    }

    public class CUILayoutDate
    {
        public DateTime m_dateTime;
    }

    /// <summary>
    /// The weekdays a view shows, 1 for a day that is shown.
    /// </summary>
    public class CUILayoutDayOfWeek
    {
        public int m_sunday;
        public int m_monday;
        public int m_tuesday;
        public int m_wenesday;
        public int m_thursday;
        public int m_friday;
        public int m_saturday;
    }

    /// <summary>
    /// A saved UI layout (view) of the usage data: its columns, date range and weekdays.
    /// </summary>
    public class CUILayout
    {
        public string m_viewName = "";
        public int m_isViewAllRecords;
        public CUILayoutColumn[] m_columns = new CUILayoutColumn[0];
        public CUILayoutDate m_startDate;
        public CUILayoutDate m_endDate;
        public CUILayoutDayOfWeek m_dayOfWeek = new CUILayoutDayOfWeek();

        public string Serialize(string fileName)
        {
            return CXmlHelper.Serialize(this, fileName);
        }

        public static CUILayout DeSerialize(string layout, bool isFile)
        {
            return (CUILayout)CXmlHelper.DeSerialize(typeof(CUILayout), layout, isFile);
        }
    }

    [XmlRoot("views")]
    public class CUILayoutCollection : List<CUILayout>
    {
        public string Serialize(string fileName)
        {
            return CXmlHelper.Serialize(this, fileName);
        }

        public static CUILayoutCollection DeSerialize(string views, bool isFile)
        {
            return (CUILayoutCollection)CXmlHelper.DeSerialize(typeof(CUILayoutCollection), views, isFile);
        }
    }
}
