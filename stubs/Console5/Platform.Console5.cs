// Stand-in for the platform: what the console's address, contact, job list, caller and account jobs
// need besides the rest of the stand-in (the search form's columns, store column names, work orders,
// links between addresses and contacts, the address child's search, the account number lookup).
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
    public abstract partial class VisualApplet
    {
        /// <summary>The job list's columns as service request fields, and the request type or number the user typed as criteria.</summary>
        private Result DeriveSearchForm(DBOperativeCollection selects, DBOperativeCollection wheres, bool excludeFormCriteria)
        {
            if (selects.Count == 0)
                foreach (string field in new[] { "ServiceRequestNumber", "RequestType.RequestDescription", "RequestType.Category", "Priority.Code", "InitiatedDateTime", "Address.AddressKey", "Address.GPSXCoordinate", "Address.GPSYCoordinate" })
                    selects.Add(new IDOperativeByCommonID("CRM", "ServiceRequest." + field));
            if (excludeFormCriteria) return Result.Success;
            string[][] criteria = { new[] { "SearchEdit_ebRequestType", "RequestType.RequestType" }, new[] { "SearchEdit_ebServiceRequestNumber", "ServiceRequestNumber" } };
            foreach (string[] criterion in criteria)
            {
                string value = System.Convert.ToString(GetControlValue(GetDecoratedName(criterion[0])));
                if (!string.IsNullOrEmpty(value)) wheres.Add(new IDOperativeByCommonID("CRM", "ServiceRequest." + criterion[1], ComparisonOperator.Equal, value));
            }
            return Result.Success;
        }
    }
}

namespace Welririx.Core.Data
{
    public partial class DataSource
    {
        private static readonly Dictionary<string, string> s_Columns = new Dictionary<string, string>
        {
            { "ServiceRequestNumber", "SERVNO" }, { "WorkOrderNumber", "HISTKEY" }, { "Address.GPSXCoordinate", "GPSX" }, { "Address.GPSYCoordinate", "GPSY" }, { "Priority.Code", "Priority" }
        };

        /// <summary>The database column a select gives: the table's column name where the code reads it by that name, else the field's name.</summary>
        internal static string ColumnName(IDOperativeByCommonID column)
        {
            string path = column.CommonID.Substring(column.CommonID.IndexOf('.') + 1);
            string name;
            return s_Columns.TryGetValue(path, out name) ? name : column.FieldName;
        }
    }
}

namespace Welririx.WorkManagement
{
    /// <summary>A work order; ServiceRequest is the request's number (1 for none), IsCompleted "Y"/"N".</summary>
    public partial class WorkOrder : StoreComponent
    {
        protected override string TableName { get { return "WorkOrder"; } }
        protected override string KeyField { get { return "WorkOrderNumber"; } }
        public int WorkOrderNumber { get; set; }
        public int ServiceRequest { get; set; }
        public string IsCompleted { get; set; }
        public System.DateTime CompletedDateTime { get; set; }
        public System.DateTime InitiatedDateTime { get; set; }
        public string Priority { get; set; }
        public bool IsWaterOff { get; set; }
        public int AddressKey { get; set; }
        public Welririx.Property.IAddress Address { get { var a = new Welririx.Property.Address { AddressKey = AddressKey }; if (AddressKey > 0) a.LoadByKey(); return a; } }
    }
}

namespace Welririx.Property
{
    public partial class AddressContactLink
    {
        public Welririx.Resources.IContact Contact { get { return new Welririx.Resources.Contact { ContactKey = ContactKey }; } }
        public IAddress Address { get { return new Address { AddressKey = AddressKey }; } }
    }

    public partial class AddressCompactApplet
    {
        /// <summary>Finds the addresses whose number and street start with what the user typed (nothing typed: no search), and hands them to the applet it is embedded in.</summary>
        private Result SearchAddresses()
        {
            string number = System.Convert.ToString(GetControlValue("StreetebStNum")) ?? "", street = System.Convert.ToString(GetControlValue("StreetebStName")) ?? "";
            if (number == "" && street == "") return Result.Success;
            var found = new DataTablePager();
            found.Columns.Add("AddressKey", typeof(int));
            found.Columns.Add("Address");
            foreach (DataRow row in Store.Rows("Address").Where(r => r["StreetNumber"].ToString().StartsWith(number) && r["StreetName"].ToString().StartsWith(street, System.StringComparison.OrdinalIgnoreCase)))
                found.Rows.Add(Store.ToInt(row["AddressKey"]), row["StreetNumber"] + " " + row["StreetName"] + ", " + row["City"]);
            var complete = Parent.GetType().GetMethod("PerformAddrSearchComplete", new[] { typeof(DataTablePager) });
            return complete == null ? Result.Success : (Result)complete.Invoke(Parent, new object[] { found });
        }
    }
}

namespace Welririx.Billing
{
    public partial class Account
    {
        private string m_Typed;

        /// <summary>The number of the account picked (by its key), or what the user typed.</summary>
        public string AccountNumber
        {
            get { DataRow row = AccountKey > 0 ? Store.Find("Account", "AccountKey", AccountKey) : null; return row == null ? m_Typed : row["AccountNumber"].ToString(); }
            set { m_Typed = value; }
        }
    }

    /// <summary>Looks up a billing account by its number; closes with the grid state whose selected key is the account's key.</summary>
    public partial class AccountNumberPopupApplet : ChildVisualApplet
    {
        public Result InitView(string accountNumber)
        {
            foreach (DataRow row in Store.Rows("Account").Where(r => r["AccountNumber"].ToString().StartsWith(accountNumber ?? "")))
                AppletHost.Write("  " + row["AccountKey"] + ": " + row["AccountNumber"] + " " + row["Name"]);
            return OpenModalWindow(null, 500, 300, "Account Number Lookup");
        }

        public Result Select(string accountKey) { return CloseModalView(new GridState { SelectedKey = accountKey }); }

        public Result Cancel() { return CloseModalView(); }
    }
}

namespace Welririx.CRM
{
    public partial class ServiceRequest
    {
        /// <summary>The requests linked to this one (their LinkedServiceRequest) and its work orders.</summary>
        private Result LoadAssociated(ref IServiceRequestCollection linkedRequests, ref Welririx.WorkManagement.IWorkOrderCollection workOrders, ref int count)
        {
            var requests = new ServiceRequestCollection();
            foreach (DataRow row in Store.Rows("ServiceRequest").Where(r => Column(r, "LinkedServiceRequest") == ServiceRequestNumber && ServiceRequestNumber > 1))
            {
                var request = new ServiceRequest();
                request.Fill(row);
                requests.Add(request);
            }
            var orders = new Welririx.WorkManagement.WorkOrderCollection();
            foreach (DataRow row in Store.Rows("WorkOrder").Where(r => Column(r, "ServiceRequest") == ServiceRequestNumber && ServiceRequestNumber > 1))
            {
                var order = new Welririx.WorkManagement.WorkOrder();
                order.Fill(row);
                orders.Add(order);
            }
            linkedRequests = requests;
            workOrders = orders;
            count = requests.Count + orders.Count;
            return Result.Success;
        }
    }
}

namespace Welririx.UI.Web.Controls
{
    public partial class Grid
    {
        /// <summary>A list of business objects as a table: one row an object, its key first, then its simple fields.</summary>
        private static DataTable ToTable(object list)
        {
            var table = new DataTable();
            foreach (object item in (list as System.Collections.IEnumerable) ?? new object[0])
            {
                var fields = item.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType.IsPrimitive || p.PropertyType == typeof(string) || p.PropertyType == typeof(System.DateTime))).ToList();
                foreach (var field in fields.Where(f => !table.Columns.Contains(f.Name))) table.Columns.Add(field.Name, typeof(object));
                table.Rows.Add(table.Columns.Cast<DataColumn>().Select(c => fields.FirstOrDefault(f => f.Name == c.ColumnName)?.GetValue(item, null) ?? System.DBNull.Value).ToArray());
            }
            return table;
        }
    }
}

namespace Welririx.Resources
{
    public partial class ContactControlApplet
    {
        /// <summary>The key of the contact whose last name the user typed in the child's search box, or else the
        /// anonymous contact (-99) with what the user typed.</summary>
        private object TypedContact()
        {
            string lastName = System.Convert.ToString(GetControlValue("ebContactLastName"));
            DataRow row = string.IsNullOrEmpty(lastName) ? null : Store.Find("Contact", "LastName", lastName);
            return row == null ? (object)new Contact { ContactKey = -99, LastName = lastName } : Store.ToInt(row["ContactKey"]);
        }

        public Result OnValidate(string caller) { return OnValidate(true, true, caller); }
    }
}
