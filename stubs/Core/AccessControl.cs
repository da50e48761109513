// Stand-in for the platform: users, their access rights and licences, and access items, from the store.
using System;
using System.Data;
using System.Linq;
using Welririx.Core.Business;

namespace Welririx.Core.AccessControl
{
    public partial interface IAccessUser
    {
        string UserName { get; }
        Welririx.Resources.IEmployee Employee { get; }
        bool HasAccess(int accessId);
        bool HasLicense(string licenseName);
    }

    /// <summary>The signed-in user. Access rights come from the store's UserAccess table.
    /// This stand-in is a licence server that refuses: HasLicense always answers false.</summary>
    public partial class AccessUser : IAccessUser
    {
        public AccessUser(string userName) { UserName = userName; }

        public string UserName { get; }

        public Welririx.Resources.IEmployee Employee
        {
            get
            {
                DataRow user = Store.Find("User", "UserName", UserName);
                var employee = new Welririx.Resources.Employee();
                employee.EmployeeID = user == null ? "" : user["EmployeeID"].ToString();
                employee.LoadByID();
                return employee;
            }
        }

        public bool HasAccess(int accessId)
        {
            return Store.Rows("UserAccess").Any(r => Store.Matches(r["UserName"], UserName) && Store.ToInt(r["AccessId"]) == accessId);
        }

        public bool HasLicense(string licenseName) { return false; }
    }

    public partial interface IAccessItem
    {
        int AccessId { get; set; }
        Result Load();
        Result Clear();
    }

    public partial class AccessItem : StoreComponent, IAccessItem
    {
        protected override string TableName { get { return "AccessItem"; } }
        protected override string KeyField { get { return "AccessId"; } }
        public int AccessId { get; set; }
        public string AccessName { get; set; }
    }
}

namespace Welririx.Resources
{
    using Welririx.Core;

    public partial interface IEmployee
    {
        string EmployeeID { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        Result LoadByID();
    }

    public partial class Employee : StoreComponent, IEmployee
    {
        protected override string TableName { get { return "Employee"; } }
        protected override string KeyField { get { return "EmployeeID"; } }
        public string EmployeeID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Result LoadByID() { return LoadByKey(); }
    }
}
