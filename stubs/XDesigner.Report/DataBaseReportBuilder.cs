/*
 * Stand-in for the XDesigner.Report library, which no package registry serves: only the members
 * that XLineCounter calls. Load reads a template in this stand-in's own plain XML, SetVariable
 * names the objects it reports on, and Refresh builds a ReportDocument of text rows, reading every
 * value by reflection from the member that the template names:
 *   <Report Title="...">
 *     <Fields Variable="v"><Field Member="m" Caption="..." /></Fields>      one row a field
 *     <Table Variable="v" Member="list" TotalCaption="...">                   a caption row, a row
 *       <Column Member="m" Caption="..." Sum="true" /></Table>               an item, a totals row
 *   </Report>
 */
namespace XDesigner.Report
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Xml;

    /// <summary>
    /// The built report: a title and its rows, each row an array of cell texts.
    /// </summary>
    public class ReportDocument
    {
        private string strTitle = null;
        public string Title
        {
            get { return strTitle; }
            set { strTitle = value; }
        }

        private ArrayList myRows = new ArrayList();
        public ArrayList Rows
        {
            get { return myRows; }
        }
    }

    public class DataBaseReportBuilder
    {
        private Hashtable myVariables = new Hashtable();
        private XmlDocument myTemplate = null;
        private ReportDocument myDocument = null;

        public ReportDocument ReportDocument
        {
            get { return myDocument; }
        }

        public void SetVariable(string strName, object[] values)
        {
            myVariables[strName] = values;
        }

        public void Load(string strFileName)
        {
            myTemplate = new XmlDocument();
            myTemplate.Load(strFileName);
        }

        public void Refresh()
        {
            myDocument = new ReportDocument();
            myDocument.Title = myTemplate.DocumentElement.GetAttribute("Title");
            foreach (XmlNode node in myTemplate.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null) continue;
                object[] values = (object[])myVariables[element.GetAttribute("Variable")];
                if (values == null) continue;
                if (element.Name == "Fields")
                {
                    foreach (object instance in values)
                    {
                        foreach (XmlElement field in element.SelectNodes("Field"))
                        {
                            object value = GetMemberValue(instance, field.GetAttribute("Member"));
                            myDocument.Rows.Add(new string[] { field.GetAttribute("Caption"), Convert.ToString(value) });
                        }
                    }
                }
                else if (element.Name == "Table")
                {
                    AddTable(element, values);
                }
            }
        }

        private void AddTable(XmlElement element, object[] values)
        {
            XmlNodeList columns = element.SelectNodes("Column");
            string[] captions = new string[columns.Count];
            string[] totals = new string[columns.Count];
            decimal[] sums = new decimal[columns.Count];
            for (int i = 0; i < columns.Count; i++)
            {
                captions[i] = ((XmlElement)columns[i]).GetAttribute("Caption");
            }
            myDocument.Rows.Add(captions);
            foreach (object instance in values)
            {
                foreach (object item in (IEnumerable)GetMemberValue(instance, element.GetAttribute("Member")))
                {
                    string[] row = new string[columns.Count];
                    for (int i = 0; i < columns.Count; i++)
                    {
                        XmlElement column = (XmlElement)columns[i];
                        object value = GetMemberValue(item, column.GetAttribute("Member"));
                        row[i] = Convert.ToString(value);
                        if (column.GetAttribute("Sum") == "true")
                        {
                            sums[i] += Convert.ToDecimal(value);
                        }
                    }
                    myDocument.Rows.Add(row);
                }
            }
            for (int i = 0; i < columns.Count; i++)
            {
                if (((XmlElement)columns[i]).GetAttribute("Sum") == "true")
                    totals[i] = sums[i].ToString();
                else
                    totals[i] = i == 0 ? element.GetAttribute("TotalCaption") : "";
            }
            myDocument.Rows.Add(totals);
        }

        private static object GetMemberValue(object instance, string strMember)
        {
            PropertyInfo property = instance.GetType().GetProperty(strMember);
            if (property != null) return property.GetValue(instance, null);
            FieldInfo field = instance.GetType().GetField(strMember);
            if (field != null) return field.GetValue(instance);
            throw new ArgumentException("No member " + strMember + " in " + instance.GetType().FullName);
        }
    }
}
