// Stand-in for the platform: the CRM module's business objects the call centre console uses (service
// requests, customer calls, request type settings, impacts and severities, priorities and other codes,
// associated items, the requests and work orders linked to a request), kept in the store, and the CRM module's to-do list window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.GIS;
using Welririx.Property;
using Welririx.Resources;

namespace Welririx.CRM
{
    /// <summary>A coded value of a request (priority, responsibility, project, resolution), kept by its code.</summary>
    public partial class CodedValue : StoreComponent
    {
        private readonly string m_Table;
        public CodedValue(string table) { m_Table = table; }
        protected override string TableName { get { return m_Table; } }
        protected override string KeyField { get { return "Code"; } }
        public string Code { get; set; } = "";
        public string Description { get; set; }
    }

    #region Service request type
    public partial interface IServiceRequestType
    {
        bool AutoLoad { get; set; }
        bool IsLoaded { get; }
        bool IsEffective { get; }
        bool IsAccountRequired { get; }
        bool IsAddressRequired { get; }
        bool IsCallerInfoRequired { get; }
        bool OverrideGlobalSetting { get; }
        bool NotifyCustomerForSRProgress { get; }
        string IntakeInstructions { get; }
        string Category { get; }
        CodedValue Priority { get; }
        CodedValue Responsibility { get; }
        CodedValue Project { get; }
        CodedValue StandardResolutionCode { get; }
        Result Load();
        bool IsAutoResolve();
        bool IsAutoResolveAfterConfirmation();
        Result CalculateResolveDueDate(DateTime start, ref DateTime due);
        Result CalculateScheduleDueDate(DateTime start, ref DateTime due);
        Result CalculateInspStartDueDate(DateTime start, ref DateTime due);
        Result CalculateInspCompDueDate(DateTime start, ref DateTime due);
    }

    public partial class ServiceRequestType
    {
        private readonly CodedValue m_Priority = new CodedValue("Priority");
        private readonly CodedValue m_Responsibility = new CodedValue("Responsibility");
        private readonly CodedValue m_Project = new CodedValue("Project");
        private readonly CodedValue m_StandardResolutionCode = new CodedValue("Resolution");

        public DateTime EffectiveDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public bool IsEffective { get { return IsLoaded && (EffectiveDate == DateTime.MinValue || EffectiveDate <= DateTime.Now) && (ExpireDate == DateTime.MinValue || ExpireDate > DateTime.Now); } }
        public bool IsAccountRequired { get; set; }
        public bool IsAddressRequired { get; set; }
        public bool IsCallerInfoRequired { get; set; }
        public bool OverrideGlobalSetting { get; set; }
        public bool NotifyCustomerForSRProgress { get; set; }
        public string IntakeInstructions { get; set; }
        public string Category { get; set; }
        public string ResponsibilityCode { get; set; }
        public string ProjectCode { get; set; }
        public string ResolutionCode { get; set; }
        public string AutoResolve { get; set; }
        public int ResolveDays { get; set; }
        public int ScheduleDays { get; set; }
        public int InspectStartDays { get; set; }
        public int InspectCompleteDays { get; set; }
        CodedValue IServiceRequestType.Priority { get { return m_Priority; } }
        public CodedValue Responsibility { get { return m_Responsibility; } }
        public CodedValue Project { get { return m_Project; } }
        public CodedValue StandardResolutionCode { get { return m_StandardResolutionCode; } }

        protected override void FromRow(DataRow row)
        {
            base.FromRow(row);
            Fill(m_Priority, Priority == 0 ? "" : Priority.ToString());
            Fill(m_Responsibility, ResponsibilityCode);
            Fill(m_Project, ProjectCode);
            Fill(m_StandardResolutionCode, ResolutionCode);
        }

        private static void Fill(CodedValue value, string code)
        {
            value.Clear();
            value.Code = code ?? "";
            if (value.Code != "") value.LoadByKey();
        }

        public override Result Clear()
        {
            Result res = base.Clear();
            m_Priority.Clear(); m_Responsibility.Clear(); m_Project.Clear(); m_StandardResolutionCode.Clear();
            return res;
        }

        /// <summary>Loads by the code when one is set, else by the key.</summary>
        public override Result Load() { return string.IsNullOrEmpty(RequestType) ? LoadByKey() : LoadByID(); }

        /// <summary>Resolved on save without asking ("Y"), or after the caller confirms ("C").</summary>
        public bool IsAutoResolve() { return AutoResolve == "Y"; }
        public bool IsAutoResolveAfterConfirmation() { return AutoResolve == "C"; }

        public Result CalculateResolveDueDate(DateTime start, ref DateTime due) { due = start.AddDays(ResolveDays); return Result.Success; }
        public Result CalculateScheduleDueDate(DateTime start, ref DateTime due) { due = start.AddDays(ScheduleDays); return Result.Success; }
        public Result CalculateInspStartDueDate(DateTime start, ref DateTime due) { due = start.AddDays(InspectStartDays); return Result.Success; }
        public Result CalculateInspCompDueDate(DateTime start, ref DateTime due) { due = start.AddDays(InspectCompleteDays); return Result.Success; }
    }

    public partial interface IServiceRequestTypeGlobalSetting
    {
        bool NotifyCustomerForSRProgress { get; }
        Result LoadGlobalSettingsInstance();
    }

    public partial class ServiceRequestTypeGlobalSetting : StoreComponent, IServiceRequestTypeGlobalSetting
    {
        protected override string TableName { get { return "ServiceRequestTypeGlobalSetting"; } }
        protected override string KeyField { get { return "SettingKey"; } }
        public int SettingKey { get; set; }
        public bool NotifyCustomerForSRProgress { get; set; }
        public Result LoadGlobalSettingsInstance() { SettingKey = 1; return LoadByKey(); }
    }
    #endregion

    #region Impacts and severities
    public partial interface IServiceRequestImpact : IComponent
    {
        int ServiceRequestImpactKey { get; set; }
        string Code { get; }
        DateTime EffectiveDate { get; }
        DateTime ExpireDate { get; }
        Result LoadByKey();
        Result Clear();
    }

    public partial class ServiceRequestImpact : StoreComponent, IServiceRequestImpact
    {
        protected override string TableName { get { return "ServiceRequestImpact"; } }
        protected override string KeyField { get { return "ServiceRequestImpactKey"; } }
        public int ServiceRequestImpactKey { get; set; }
        public int ServiceRequestType { get; set; }
        public string Code { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ExpireDate { get; set; }
    }

    public partial interface IServiceRequestSeverity : IComponent
    {
        int ServiceRequestSeverityKey { get; set; }
        string Code { get; }
        DateTime EffectiveDate { get; }
        DateTime ExpireDate { get; }
        Result LoadByKey();
        Result Clear();
    }

    public partial class ServiceRequestSeverity : StoreComponent, IServiceRequestSeverity
    {
        protected override string TableName { get { return "ServiceRequestSeverity"; } }
        protected override string KeyField { get { return "ServiceRequestSeverityKey"; } }
        public int ServiceRequestSeverityKey { get; set; }
        public int ServiceRequestType { get; set; }
        public string Code { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ExpireDate { get; set; }
    }

    /// <summary>The store rows that meet the conditions, each loaded into a new business object.</summary>
    public partial class StoreCollection<T> : List<T> where T : StoreComponent, new()
    {
        protected virtual string Table { get { return typeof(T).Name; } }

        public Result Load(DBOperativeCollection wheres)
        {
            Clear();
            foreach (DataRow row in wheres.Select(Table))
            {
                var item = new T();
                item.Fill(row);
                if (DataSource.Meets(item, typeof(T).Name, wheres, Concatinator.AND)) Add(item);
            }
            return Count == 0 ? Result.NoDataFound : Result.Success;
        }
    }

    public partial interface IServiceRequestImpactCollection : IEnumerable { Result Load(DBOperativeCollection wheres); }
    public partial class ServiceRequestImpactCollection : StoreCollection<ServiceRequestImpact>, IServiceRequestImpactCollection { }
    public partial interface IServiceRequestSeverityCollection : IEnumerable { Result Load(DBOperativeCollection wheres); }
    public partial class ServiceRequestSeverityCollection : StoreCollection<ServiceRequestSeverity>, IServiceRequestSeverityCollection { }
    #endregion

    #region Customer call
    public partial interface ICustomerCall : IComponent
    {
        int CustomerCallKey { get; set; }
        int ServiceRequestNumber { get; set; }
        bool IsInitialCaller { get; set; }
        bool IsPrimaryCaller { get; set; }
        string Comments { get; set; }
        DateTime CallDateTime { get; set; }
        int CallDuration { get; set; }
        IContact Contact { get; set; }
        IEmployee TakenBy { get; set; }
        IServiceRequest ServiceRequest { get; set; }
        Result Load();
        Result LoadByKey();
        Result Clear();
        Result Add();
        Result Update();
        Result ClearAgencyChildren();
        Result CopyFrom(ICustomerCall other, bool withKey);
        Result DeleteCustomerCall();
    }

    public partial class CustomerCall : StoreComponent, ICustomerCall
    {
        protected override string TableName { get { return "CustomerCall"; } }
        protected override string KeyField { get { return "CustomerCallKey"; } }
        public int CustomerCallKey { get; set; }
        public int ServiceRequestNumber { get; set; }
        public bool IsInitialCaller { get; set; }
        public bool IsPrimaryCaller { get; set; }
        public string Comments { get; set; } = "";
        public DateTime CallDateTime { get; set; }
        public int CallDuration { get; set; }
        public IContact Contact { get; set; } = new Contact();
        public IEmployee TakenBy { get; set; } = new Employee();
        public IServiceRequest ServiceRequest
        {
            get { var request = new ServiceRequest { ServiceRequestNumber = ServiceRequestNumber }; if (ServiceRequestNumber > 0) request.LoadByKey(); return request; }
            set { ServiceRequestNumber = value == null ? 0 : value.ServiceRequestNumber; }
        }

        protected override void FromRow(DataRow row)
        {
            base.FromRow(row);
            Contact = new Contact { ContactKey = Column(row, "ContactKey") };
            if (Contact.ContactKey > 0) Contact.LoadByKey();
            TakenBy = new Employee { EmployeeID = Text(row, "TakenByEmployeeID") };
            if (TakenBy.EmployeeID != "") TakenBy.LoadByID();
        }

        protected override void ToRow(DataRow row)
        {
            base.ToRow(row);
            SetColumn(row, "ContactKey", Contact == null ? 0 : Contact.ContactKey);
            SetColumn(row, "TakenByEmployeeID", TakenBy == null ? "" : TakenBy.EmployeeID);
        }

        public override Result Clear() { Result res = base.Clear(); Contact = new Contact(); TakenBy = new Employee(); return res; }
        public Result ClearAgencyChildren() { return Result.Success; }

        public Result CopyFrom(ICustomerCall other, bool withKey)
        {
            int key = CustomerCallKey;
            CopyFields(other);
            if (!withKey) CustomerCallKey = key;
            TakenBy = other.TakenBy;
            return Result.Success;
        }

        public Result DeleteCustomerCall() { return Delete(); }
    }
    #endregion

    #region Service request
    public partial interface IServiceRequest : IComponent
    {
        int ServiceRequestNumber { get; set; }
        short NumberOfCallsReceived { get; set; }
        bool HasCase { get; set; }
        bool WasInspected { get; set; }
        bool HasIncompleteWork { get; set; }
        bool IsResolved { get; set; }
        bool ProcessCollectionsRecursively { get; set; }
        string Comments { get; set; }
        string Location { get; set; }
        bool EmailNotice { get; set; }
        string ReferenceNumber { get; set; }
        double XCoordinate { get; set; }
        double YCoordinate { get; set; }
        DateTime IncidentDateTime { get; set; }
        DateTime InitiatedDateTime { get; set; }
        DateTime ResolvedDateTime { get; set; }
        IEmployee TakenBy { get; set; }
        IEmployee Inspector { get; set; }
        IServiceRequestImpact Impact { get; set; }
        IServiceRequestSeverity Severity { get; set; }
        CodedValue Priority { get; }
        CodedValue Resolution { get; }
        CodedValue Responsibility { get; set; }
        CodedValue Project { get; set; }
        IAddress Address { get; set; }
        IParcel Parcel { get; set; }
        Welririx.AssetManagement.IAsset Asset { get; set; }
        IPropertyInformation PropertyKey { get; set; }
        Welririx.Billing.IAccount Account { get; set; }
        CustomerCallCollection CustomerCalls { get; }
        Result Load();
        Result LoadByKey();
        Result Clear();
        Result ClearAgencyChildren();
        Result DuplicateFrom(IServiceRequest other);
        bool LocationValidForRequestType();
        Result CalculateDueDates();
        Result SaveSubmittedRequestAndCustCall(ICustomerCall call);
        Result SaveSubmittedRequestAndCustCall(ICustomerCall call, ref List<AssociatedItems> associatedItems);
        Result GetAssociatedComponentCollections(ref IServiceRequestCollection linkedRequests, ref Welririx.WorkManagement.IWorkOrderCollection workOrders,
            ref Welririx.AssetManagement.IAssetInspectionServiceRequestCollection inspections, ref Welririx.CDR.CodeEnforcement.ICaseCollection cases,
            ref Welririx.Billing.IOOCServiceRequestCollection charges, ref Welririx.Incident.IIncidentCollection incidents, ref int count);
        Result GetAllDetailPageRecords(ref IDetailPageCollection detailPages);
        Result ProcessesDataMiners(string owner, string kind);
    }

    public partial class CustomerCallCollection : StoreCollection<CustomerCall>
    {
        /// <summary>The contact of the calls, as a query names it (CustomerCalls.Contact).</summary>
        public IContact Contact { get { return Count == 0 ? new Contact() : this[0].Contact; } }
    }

    public partial class ServiceRequest
    {
        private IEmployee m_TakenBy = new Employee();
        private IEmployee m_Inspector = new Employee();
        private IServiceRequestImpact m_Impact = new ServiceRequestImpact();
        private IServiceRequestSeverity m_Severity = new ServiceRequestSeverity();
        private readonly CodedValue m_Priority = new CodedValue("Priority");
        private readonly CodedValue m_Resolution = new CodedValue("Resolution");
        private CodedValue m_Responsibility = new CodedValue("Responsibility");
        private CodedValue m_Project = new CodedValue("Project");
        private IAddress m_Address = new Address();

        public int ServiceRequestNumber { get { return ServiceRequestKey; } set { ServiceRequestKey = value; } }
        public short NumberOfCallsReceived { get; set; }
        public bool HasCase { get; set; }
        public bool WasInspected { get; set; }
        public bool HasIncompleteWork { get; set; }
        public bool IsResolved { get; set; }
        public bool ProcessCollectionsRecursively { get; set; }
        public string Comments { get; set; }
        public string Location { get; set; }
        public bool EmailNotice { get; set; }
        public string ReferenceNumber { get; set; }
        public double XCoordinate { get; set; }
        public double YCoordinate { get; set; }
        public DateTime IncidentDateTime { get; set; }
        public DateTime InitiatedDateTime { get; set; }
        public DateTime ResolvedDateTime { get; set; }
        public DateTime ResolveDueDateTime { get; set; }
        public IEmployee TakenBy { get { return m_TakenBy; } set { m_TakenBy = value; } }
        public IEmployee Inspector { get { return m_Inspector; } set { m_Inspector = value; } }
        public IServiceRequestImpact Impact { get { return m_Impact; } set { m_Impact = value; } }
        public IServiceRequestSeverity Severity { get { return m_Severity; } set { m_Severity = value; } }
        public CodedValue Priority { get { return m_Priority; } }
        public CodedValue Resolution { get { return m_Resolution; } }
        public CodedValue Responsibility { get { return m_Responsibility; } set { m_Responsibility = value; } }
        public CodedValue Project { get { return m_Project; } set { m_Project = value; } }
        public IAddress Address { get { return m_Address; } set { m_Address = value; } }
        public IParcel Parcel { get; set; } = new Parcel();
        public Welririx.AssetManagement.IAsset Asset { get; set; } = new Welririx.AssetManagement.Asset();
        public IPropertyInformation PropertyKey { get; set; } = new PropertyInformation();
        public Welririx.Billing.IAccount Account { get; set; } = new Welririx.Billing.Account();

        public CustomerCallCollection CustomerCalls
        {
            get
            {
                var calls = new CustomerCallCollection();
                var wheres = new DBOperativeCollection();
                wheres.Add(new IDOperativeByCommonID("CRM", "CustomerCall.ServiceRequestNumber", ComparisonOperator.Equal, ServiceRequestNumber));
                if (ServiceRequestNumber > 0) calls.Load(wheres);
                return calls;
            }
        }

        protected override void FromRow(DataRow row)
        {
            base.FromRow(row);
            ServiceRequestKey = Column(row, "ServiceRequestKey"); // the number is the key; a row added later may carry it in a column of its own
            RequestType = new ServiceRequestType { RequestTypeKey = Column(row, "RequestTypeKey") };
            if (RequestType.RequestTypeKey > 0) RequestType.LoadByKey();
            m_TakenBy = new Employee { EmployeeID = Text(row, "TakenByEmployeeID") };
            if (m_TakenBy.EmployeeID != "") m_TakenBy.LoadByID();
            m_Inspector = new Employee { EmployeeID = Text(row, "InspectorEmployeeID") };
            if (m_Inspector.EmployeeID != "") m_Inspector.LoadByID();
            m_Impact = new ServiceRequestImpact { ServiceRequestImpactKey = Column(row, "ServiceRequestImpactKey") };
            if (m_Impact.ServiceRequestImpactKey > 1) m_Impact.LoadByKey();
            m_Severity = new ServiceRequestSeverity { ServiceRequestSeverityKey = Column(row, "ServiceRequestSeverityKey") };
            if (m_Severity.ServiceRequestSeverityKey > 1) m_Severity.LoadByKey();
            m_Address = new Address { AddressKey = Column(row, "AddressKey") };
            if (m_Address.AddressKey > 0) m_Address.LoadByKey();
            m_Priority.Code = Text(row, "PriorityCode");
            m_Resolution.Code = Text(row, "ResolutionCode");
            m_Responsibility.Code = Text(row, "ResponsibilityCode");
            m_Project.Code = Text(row, "ProjectCode");
        }

        protected override void ToRow(DataRow row)
        {
            base.ToRow(row);
            SetColumn(row, "RequestTypeKey", RequestType == null ? 0 : RequestType.RequestTypeKey);
            SetColumn(row, "TakenByEmployeeID", m_TakenBy == null ? "" : m_TakenBy.EmployeeID);
            SetColumn(row, "InspectorEmployeeID", m_Inspector == null ? "" : m_Inspector.EmployeeID);
            SetColumn(row, "ServiceRequestImpactKey", m_Impact.ServiceRequestImpactKey);
            SetColumn(row, "ServiceRequestSeverityKey", m_Severity.ServiceRequestSeverityKey);
            SetColumn(row, "AddressKey", m_Address == null ? 0 : m_Address.AddressKey);
            SetColumn(row, "PriorityCode", m_Priority.Code);
            SetColumn(row, "ResolutionCode", m_Resolution.Code);
            SetColumn(row, "ResponsibilityCode", m_Responsibility.Code);
            SetColumn(row, "ProjectCode", m_Project.Code);
        }

        public override Result Clear()
        {
            Result res = base.Clear();
            RequestType = new ServiceRequestType();
            m_TakenBy = new Employee(); m_Inspector = new Employee();
            m_Impact = new ServiceRequestImpact(); m_Severity = new ServiceRequestSeverity();
            m_Priority.Clear(); m_Resolution.Clear(); m_Responsibility.Clear(); m_Project.Clear();
            m_Address = new Address(); Parcel = new Parcel(); Asset = new Welririx.AssetManagement.Asset();
            return res;
        }

        public Result ClearAgencyChildren() { return Result.Success; }

        /// <summary>Takes the other request's values (not its number) for a new request.</summary>
        public Result DuplicateFrom(IServiceRequest other)
        {
            CopyFields(other);
            ServiceRequestNumber = 0;
            IsLoaded = false;
            RequestType = new ServiceRequestType { RequestTypeKey = other.RequestType.RequestTypeKey };
            m_TakenBy = other.TakenBy; m_Inspector = other.Inspector; m_Impact = other.Impact; m_Severity = other.Severity;
            m_Address = other.Address; Parcel = other.Parcel; Asset = other.Asset;
            m_Priority.Code = other.Priority.Code; m_Responsibility.Code = other.Responsibility.Code; m_Project.Code = other.Project.Code;
            return Result.Success;
        }

        public bool LocationValidForRequestType() { return !RequestType.IsAddressRequired || (m_Address != null && m_Address.AddressKey > 0); }

        public Result CalculateDueDates()
        {
            DateTime due = DateTime.MinValue;
            Result res = RequestType.CalculateResolveDueDate(InitiatedDateTime == DateTime.MinValue ? ServerApplication.GetDateNow() : InitiatedDateTime, ref due);
            ResolveDueDateTime = due;
            return res;
        }

        public Result SaveSubmittedRequestAndCustCall(ICustomerCall call)
        {
            List<AssociatedItems> items = new List<AssociatedItems>();
            return SaveSubmittedRequestAndCustCall(call, ref items);
        }

        /// <summary>Adds or updates the request, then its customer call. A request added generates the associated items of its
        /// type (table AssociatedItem: AssociatedItemKey, RequestTypeKey, Description).</summary>
        public Result SaveSubmittedRequestAndCustCall(ICustomerCall call, ref List<AssociatedItems> associatedItems)
        {
            bool added = !(ServiceRequestNumber > 0 && Store.Find("ServiceRequest", "ServiceRequestKey", ServiceRequestNumber) != null);
            Result res = added ? Add() : Update();
            if (!res.IsSuccess || call == null) return res;
            call.ServiceRequestNumber = ServiceRequestNumber;
            res += call.CustomerCallKey > 0 && Store.Find("CustomerCall", "CustomerCallKey", call.CustomerCallKey) != null ? call.Update() : call.Add();
            if (associatedItems == null) associatedItems = new List<AssociatedItems>();
            foreach (DataRow row in Store.Rows("AssociatedItem").Where(r => added && Store.ToInt(r["RequestTypeKey"]) == RequestType.RequestTypeKey))
                associatedItems.Add(new AssociatedItems { AssociatedItemKey = Store.ToInt(row["AssociatedItemKey"]), Description = row["Description"].ToString() });
            return res;
        }

        /// <summary>The requests linked to this one (their LinkedServiceRequest) and its work orders.</summary>
        public Result GetAssociatedComponentCollections(ref IServiceRequestCollection linkedRequests, ref Welririx.WorkManagement.IWorkOrderCollection workOrders,
            ref Welririx.AssetManagement.IAssetInspectionServiceRequestCollection inspections, ref Welririx.CDR.CodeEnforcement.ICaseCollection cases,
            ref Welririx.Billing.IOOCServiceRequestCollection charges, ref Welririx.Incident.IIncidentCollection incidents, ref int count)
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

        /// <summary>The detail pages of the request's type (table RequestTypeDetailPage: RequestTypeKey, DetailPageKey).</summary>
        public Result GetAllDetailPageRecords(ref IDetailPageCollection detailPages)
        {
            var pages = new DetailPageCollection();
            foreach (DataRow link in Store.Rows("RequestTypeDetailPage").Where(r => Store.ToInt(r["RequestTypeKey"]) == RequestType.RequestTypeKey))
            {
                var page = new DetailPage { DetailPageKey = Store.ToInt(link["DetailPageKey"]) };
                if (page.LoadByKey().IsSuccess && page.IsLoaded) pages.Add(page);
            }
            detailPages = pages;
            return Result.Success;
        }

        /// <summary>No data miners are defined in this stand-in.</summary>
        public Result ProcessesDataMiners(string owner, string kind) { return Result.Success; }
    }

    public partial interface IServiceRequestCollection : IEnumerable
    {
        int Count { get; }
        Result GetPossibleDuplicateServiceRequests(ref Result result, IGISMapApplication map, IServiceRequest request);
    }

    public partial class ServiceRequestCollection : List<IServiceRequest>, IServiceRequestCollection
    {
        /// <summary>Open requests of the same type at the same address.</summary>
        public Result GetPossibleDuplicateServiceRequests(ref Result result, IGISMapApplication map, IServiceRequest request)
        {
            Clear();
            foreach (DataRow row in Store.Rows("ServiceRequest").Where(r => Store.ToInt(r["RequestTypeKey"]) == request.RequestType.RequestTypeKey
                && request.Address.AddressKey > 0 && Store.ToInt(r["AddressKey"]) == request.Address.AddressKey && !Store.Matches(r["IsResolved"], "true")
                && Store.ToInt(r["ServiceRequestKey"]) != request.ServiceRequestNumber))
            {
                var found = new ServiceRequest { ServiceRequestNumber = Store.ToInt(row["ServiceRequestKey"]) };
                found.LoadByKey();
                Add(found);
            }
            result = Result.Success;
            return result;
        }
    }
    #endregion

    #region Detail pages
    public partial interface IDetailPage : IComponent
    {
        bool DisplayOnLoad { get; }
    }

    public partial class DetailPage
    {
        public bool DisplayOnLoad { get; set; }
    }

    public partial interface IDetailPageCollection
    {
        void Sort(Comparison<IComponent> comparison);
    }

    public partial class DetailPageCollection
    {
        public void Sort(Comparison<IComponent> comparison) { base.Sort((a, b) => comparison(a, b)); }
    }
    #endregion

    #region Associated items
    /// <summary>An item a save generated: a row of the store's AssociatedItem table.</summary>
    public partial class AssociatedItems
    {
        public int AssociatedItemKey { get; set; }
        public string Description { get; set; }
    }

    /// <summary>The to-do items generated by a save, by key, and the prompt that shows a single one.</summary>
    public partial class AssociatedItemsHandler
    {
        public AssociatedItemsHandler(Welririx.UI.Web.VContext context) { }
        public Hashtable ItemsHash { get; } = new Hashtable();

        public Result SetSRTxGenMatrix(List<AssociatedItems> items)
        {
            foreach (AssociatedItems item in items) ItemsHash[item.AssociatedItemKey] = item.Description;
            return Result.Success;
        }

        public int GetItemsToDisplay(ref int itemCount) { itemCount = ItemsHash.Count; return ItemsHash.Count; }

        public Result ShowSinglePrompt(int count, int itemCount, object callback)
        {
            return Welririx.UI.Web.AppletHost.MessageBox("To do: " + string.Join(", ", ItemsHash.Values.Cast<object>()), Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.OK, null, null);
        }
    }

    /// <summary>The CRM module's to-do list of the items a save generated: a plain window listing them; closes with nothing.</summary>
    public partial class PostSRToDoListApplet : Welririx.UI.Web.ChildVisualApplet
    {
        /// <summary>The items by key; the console passes false for the flag, which changes nothing here.</summary>
        public Result InitView(Hashtable items, bool flag)
        {
            foreach (DictionaryEntry item in items.Cast<DictionaryEntry>().OrderBy(i => i.Key)) Welririx.UI.Web.AppletHost.Write("  " + item.Key + ": " + item.Value);
            return OpenModalWindow(null, 500, 300, "To Do");
        }

        public Result Close() { return CloseModalView(); }
    }
    #endregion

    public static partial class BusinessObjectUtils
    {
        public static string FormatBooleanToString(bool value) { return value ? "1" : "0"; }
    }
}

namespace Welririx.Core.Business
{
    public abstract partial class StoreComponent
    {
        /// <summary>Fills the object from a row of its table (used by the collections).</summary>
        public void Fill(DataRow row) { FromRow(row); }

        protected static int Column(DataRow row, string name) { return row.Table.Columns.Contains(name) ? Store.ToInt(row[name]) : 0; }
        protected static string Text(DataRow row, string name) { return row.Table.Columns.Contains(name) ? Convert.ToString(row[name]) : ""; }

        protected static void SetColumn(DataRow row, string name, object value)
        {
            if (!row.Table.Columns.Contains(name)) row.Table.Columns.Add(name);
            row[name] = value == null ? (object)DBNull.Value : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Copies the simple fields that both objects have.</summary>
        protected void CopyFields(object other)
        {
            foreach (var p in GetType().GetProperties())
            {
                if (!p.CanWrite || p.GetIndexParameters().Length > 0 || !(p.PropertyType.IsValueType || p.PropertyType == typeof(string))) continue;
                var source = other.GetType().GetProperty(p.Name);
                if (source != null && source.CanRead && source.PropertyType == p.PropertyType) p.SetValue(this, source.GetValue(other, null), null);
            }
        }
    }
}
