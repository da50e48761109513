// Stand-in for the platform: the other modules' business objects and applets that the call centre console
// uses (addresses and the address child's search, contacts and their links to addresses, employees' contacts,
// assets, asset inspections and their window, work orders, billing accounts and the account number lookup, cases,
// incidents), kept in the store. The licence-gated collections are types only: without the
// licence nothing loads them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;

namespace Welririx.Property
{
    public partial interface IAddress : IComponent
    {
        int AddressKey { get; set; }
        double GPSXCoordinate { get; set; }
        double GPSYCoordinate { get; set; }
        Result LoadByKey();
        Result AddTablesToSchema(SchemaLoader loader, string schemaName, string commonId, ref CDBSchema schema);
        Result AsString(out string text);
    }

    public partial class Address : StoreComponent, IAddress
    {
        protected override string TableName { get { return "Address"; } }
        protected override string KeyField { get { return "AddressKey"; } }
        public int AddressKey { get; set; }
        public string StreetNumber { get; set; }
        public string StreetName { get; set; }
        public string City { get; set; }
        public double GPSXCoordinate { get; set; }
        public double GPSYCoordinate { get; set; }

        public Result AddTablesToSchema(SchemaLoader loader, string schemaName, string commonId, ref CDBSchema schema)
        {
            return loader.AddToSchemaByCommonID(schemaName, commonId, ref schema);
        }

        public Result AsString(out string text)
        {
            text = string.Join(" ", new[] { StreetNumber, StreetName, City }.Where(s => !string.IsNullOrEmpty(s)));
            return Result.Success;
        }
    }

    public partial interface IAddressParcelLink { IAddress Address { get; } }
    public partial interface IParcel : IComponent { int ParcelKey { get; set; } Result Load(); List<IAddressParcelLink> AddressParcelLinks { get; } }

    public partial class Parcel : StoreComponent, IParcel
    {
        protected override string TableName { get { return "Parcel"; } }
        protected override string KeyField { get { return "ParcelKey"; } }
        public int ParcelKey { get; set; }
        public List<IAddressParcelLink> AddressParcelLinks { get; } = new List<IAddressParcelLink>();
    }

    public partial interface IPropertyInformation : IComponent { int PropertyKey { get; set; } }

    public partial class PropertyInformation : StoreComponent, IPropertyInformation
    {
        protected override string TableName { get { return "PropertyInformation"; } }
        protected override string KeyField { get { return "PropertyKey"; } }
        public int PropertyKey { get; set; }
    }

    public partial interface IAddressContactLink : IComponent { bool IsOwner { get; } bool IsOccupant { get; } }

    public partial class AddressContactLink : StoreComponent, IAddressContactLink
    {
        protected override string TableName { get { return "AddressContactLink"; } }
        protected override string KeyField { get { return "AddressContactLinkKey"; } }
        public int AddressContactLinkKey { get; set; }
        public int AddressKey { get; set; }
        public int ContactKey { get; set; }
        public bool IsOwner { get; set; }
        public bool IsOccupant { get; set; }
        public Welririx.Resources.IContact Contact { get { return new Welririx.Resources.Contact { ContactKey = ContactKey }; } }
        public IAddress Address { get { return new Address { AddressKey = AddressKey }; } }
    }

    public partial interface IAddressContactLinkCollection : IEnumerable
    {
        int Count { get; }
        IAddressContactLink this[int index] { get; }
        Result Load(DBOperativeCollection wheres);
    }

    public partial class AddressContactLinkCollection : Welririx.CRM.StoreCollection<AddressContactLink>, IAddressContactLinkCollection
    {
        IAddressContactLink IAddressContactLinkCollection.this[int index] { get { return this[index]; } }
    }

    /// <summary>The address finder embedded in the location tab: its key is the address it has loaded.</summary>
    public partial class AddressCompactApplet : ChildVisualApplet
    {
        public object PrimaryKey { get { return GetStateValue("AddressKey") ?? -99; } }
        public bool Required { get; private set; }

        public Result SetRequiredAppearance(bool required) { Required = required; return Result.Success; }
        public Result ClearAddress() { ClearStateValue("AddressKey"); return Result.Success; }
        public Result OnClickReturn() { return Result.Success; }
        public Result DisableAddressControls() { return Result.Success; }
        public Result OnValidate() { return Required && Welririx.Core.Store.ToInt(PrimaryKey) <= 0 ? new Result(0, ResultSeverity.Warning, "An address is required.") : Result.Success; }

        public Result LoadAddress(int addressKey)
        {
            var address = new Address { AddressKey = addressKey };
            Result res = address.LoadByKey();
            if (res.IsSuccess && address.IsLoaded) SaveStateValue("AddressKey", addressKey);
            return res;
        }

        /// <summary>Finds the addresses whose number and street start with what the user typed (nothing typed: no search), and hands them to the applet it is embedded in.</summary>
        public Result PerformSearch(object criteria)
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

namespace Welririx.Resources
{
    public partial class ContactIdentity
    {
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string MiddleName { get; set; } = "";
        public string Title { get; set; } = "";
    }

    public partial interface IContact : IComponent
    {
        int ContactKey { get; set; }
        ContactIdentity Identity { get; }
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string PostalCode { get; set; }
        string Country { get; set; }
        string DayPhone { get; set; }
        string EveningPhone { get; set; }
        string FaxNumber { get; set; }
        string PagerNumber { get; set; }
        string PagerPIN { get; set; }
        string MobileNumber { get; set; }
        string EMailAddress { get; set; }
        Result Load();
        Result LoadByKey();
        Result Update();
        Result CopyFrom(IContact other);
    }

    public partial class Contact : StoreComponent, IContact
    {
        protected override string TableName { get { return "Contact"; } }
        protected override string KeyField { get { return "ContactKey"; } }
        public int ContactKey { get; set; }
        public ContactIdentity Identity { get; } = new ContactIdentity();
        public string FirstName { get { return Identity.FirstName; } set { Identity.FirstName = value; } }
        public string LastName { get { return Identity.LastName; } set { Identity.LastName = value; } }
        public string MiddleName { get { return Identity.MiddleName; } set { Identity.MiddleName = value; } }
        public string Title { get { return Identity.Title; } set { Identity.Title = value; } }
        public string AddressLine1 { get; set; } = "";
        public string AddressLine2 { get; set; } = "";
        public string City { get; set; } = "";
        public string State { get; set; } = "";
        public string PostalCode { get; set; } = "";
        public string Country { get; set; } = "";
        public string DayPhone { get; set; } = "";
        public string EveningPhone { get; set; } = "";
        public string FaxNumber { get; set; } = "";
        public string PagerNumber { get; set; } = "";
        public string PagerPIN { get; set; } = "";
        public string MobileNumber { get; set; } = "";
        public string EMailAddress { get; set; } = "";
        public Result CopyFrom(IContact other) { CopyFields(other); return Result.Success; }
    }

    public partial interface IEmployee : IComponent
    {
        IContact Contact { get; }
        Result Load();
    }

    /// <summary>An employee's contact: the employee's own name.</summary>
    public partial class Employee
    {
        public IContact Contact
        {
            get { var contact = new Contact(); contact.Identity.FirstName = FirstName; contact.Identity.LastName = LastName; return contact; }
        }
    }

    /// <summary>The caller's contact editor embedded in the primary caller tab: its key is the contact it has loaded.</summary>
    public partial class ContactControlApplet : ChildVisualApplet
    {
        public object PrimaryKey { get { return GetStateValue("ContactKey") ?? TypedContact(); } }
        public bool Required { get; private set; }

        public Result SetRequired(bool required) { Required = required; return Result.Success; }

        public Result LoadContact(object contact)
        {
            int key = contact is IContact ? ((IContact)contact).ContactKey : Welririx.Core.Store.ToInt(contact);
            if (key > 0) SaveStateValue("ContactKey", key); else ClearStateValue("ContactKey");
            return Result.Success;
        }

        public Result OnValidate(bool showMessage, bool checkRequired, string caller)
        {
            int key = PrimaryKey is IContact ? ((IContact)PrimaryKey).ContactKey : Welririx.Core.Store.ToInt(PrimaryKey);
            return Required && key <= 0 ? new Result(0, ResultSeverity.Warning, "Customer contact is required.") : Result.Success;
        }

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

namespace Welririx.AssetManagement
{
    public partial class AssetTypeInfo { public int AssetType { get; set; } }
    public partial interface IBaseAsset : IComponent { }
    public partial interface IAssetBase : IComponent { int AssetKey { get; set; } }
    public partial interface IAsset : IBaseAsset, IAssetBase { Result Load(); AssetTypeInfo AssetType { get; } Welririx.Property.IAddress Address { get; } }

    public partial class Asset : StoreComponent, IAsset
    {
        protected override string TableName { get { return "Asset"; } }
        protected override string KeyField { get { return "AssetKey"; } }
        public int AssetKey { get; set; }
        public int AddressKey { get; set; }
        public int AssetTypeCode { get { return AssetType.AssetType; } set { AssetType.AssetType = value; } }
        public AssetTypeInfo AssetType { get; } = new AssetTypeInfo();
        public Welririx.Property.IAddress Address { get { var a = new Welririx.Property.Address { AddressKey = AddressKey }; if (AddressKey > 0) a.LoadByKey(); return a; } }
    }

    public partial interface IAssetCollection : IEnumerable { Result Load(DBOperativeCollection wheres); }
    public partial class AssetCollection : Welririx.CRM.StoreCollection<Asset>, IAssetCollection { }
    public partial interface IAssetInspection : IComponent { int CommonInspectionKey { get; set; } string InspectionNumber { get; } AssetTypeInfo AssetType { get; } Result LoadByKey(); }
    public partial interface IAssetInspectionServiceRequestCollection : IEnumerable { }

    /// <summary>An inspection of an asset (table AssetInspection), with the type of the asset inspected.</summary>
    public partial class AssetInspection : StoreComponent, IAssetInspection
    {
        protected override string TableName { get { return "AssetInspection"; } }
        protected override string KeyField { get { return "CommonInspectionKey"; } }
        public int CommonInspectionKey { get; set; }
        public string InspectionNumber { get; set; } = "";
        public int AssetTypeCode { get { return AssetType.AssetType; } set { AssetType.AssetType = value; } }
        public AssetTypeInfo AssetType { get; } = new AssetTypeInfo();
    }

    /// <summary>The asset management module's inspection window (for every asset type): a plain window with no
    /// page, opened with the inspection number; closes with nothing.</summary>
    public partial class AssetInspectionApplet : Welririx.UI.Web.ChildVisualApplet
    {
        public Result InitView(string inspectionNumber) { return OpenModalWindow(null, 800, 600, "Asset Inspection " + inspectionNumber); }

        public Result Close() { return CloseModalView(); }
    }

    public static partial class BaseClassUtil
    {
        public static string GetAssetInspectionAppletMoniker(int assetType, string kind) { return typeof(AssetInspectionApplet).FullName; }
    }
}

namespace Welririx.WorkManagement
{
    public partial interface IWorkOrderCollection : IEnumerable { }
    public partial class WorkOrderCollection : List<object>, IWorkOrderCollection { }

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
        public int AddressKey { get; set; }
        public Welririx.Property.IAddress Address { get { var a = new Welririx.Property.Address { AddressKey = AddressKey }; if (AddressKey > 0) a.LoadByKey(); return a; } }
    }
}
namespace Welririx.CDR.CodeEnforcement { public partial interface ICaseCollection : IEnumerable { } }
namespace Welririx.Incident { public partial interface IIncidentCollection : IEnumerable { } }

namespace Welririx.Billing
{
    public partial interface IOOCServiceRequestCollection : IEnumerable { }
    public partial interface IAccount { int AccountKey { get; set; } }
    public partial class Account : IAccount
    {
        public int AccountKey { get; set; }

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

        public Result Select(string accountKey) { return CloseModalView(new Welririx.UI.Web.Controls.GridState { SelectedKey = accountKey }); }

        public Result Cancel() { return CloseModalView(); }
    }
}

namespace Welririx.GIS
{
    public partial interface IGISMapApplication { }

    public partial class MapState
    {
        public void ClearClientMarkers() { }
    }

    /// <summary>The map behind the "GIS Map Drawer" licence; the console stops at the licence check before using it.</summary>
    public partial class MapApplication : IGISMapApplication
    {
        public MapApplication(Welririx.Core.AccessControl.IAccessUser user) { }
        public bool IgnoreGIS { get; set; }
        public MapState State { get; } = new MapState();
        public Result InitMapState(string source, string filter, List<IComponent> components, bool clear) { return Result.Success; }
    }
}
