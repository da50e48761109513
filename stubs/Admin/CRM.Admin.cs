// Stand-in for the CRM module's business objects the admin uses: request types and their collection,
// the service request's request type, detail pages and their collection, all from the store.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.CRM
{
    public partial interface IServiceRequestType
    {
        Result Load(DBOperativeCollection wheres);
        Result Clear();
    }

    public partial class ServiceRequestType
    {
        public int Priority { get; set; }

        /// <summary>Loads the first request type that meets the conditions.</summary>
        public Result Load(DBOperativeCollection wheres)
        {
            foreach (DataRow row in wheres.Select(TableName)) { FromRow(row); return Result.Success; }
            IsLoaded = false;
            return Result.NoDataFound;
        }
    }

    public partial interface IServiceRequestTypeCollection : IEnumerable
    {
        Result Load(DBOperativeCollection wheres);
    }

    public partial class ServiceRequestTypeCollection : List<IServiceRequestType>, IServiceRequestTypeCollection
    {
        public Result Load(DBOperativeCollection wheres)
        {
            Clear();
            foreach (DataRow row in wheres.Select("ServiceRequestType"))
            {
                var type = new ServiceRequestType();
                type.PrimaryKey = row["RequestTypeKey"];
                type.LoadByKey();
                Add(type);
            }
            return Count == 0 ? Result.NoDataFound : Result.Success;
        }
    }

    public partial interface IServiceRequest
    {
        IServiceRequestType RequestType { get; set; }
    }

    public partial class ServiceRequest : StoreComponent, IServiceRequest
    {
        private IServiceRequestType m_RequestType = new ServiceRequestType();
        protected override string TableName { get { return "ServiceRequest"; } }
        protected override string KeyField { get { return "ServiceRequestKey"; } }
        public int ServiceRequestKey { get; set; }
        public IServiceRequestType RequestType { get { return m_RequestType; } set { m_RequestType = value; } }
    }

    public partial interface IDetailPage
    {
        int DetailPageKey { get; set; }
        string ClassName { get; set; }
        string ClassDescription { get; set; }
        int DisplayOrder { get; set; }
        IEventHandler EventHandler { get; }
        IAccessItem AccessIDView { get; set; }
        Result Load();
        Result LoadByKey();
        Result Clear();
        Result Add();
        Result Update();
    }

    /// <summary>A detail page class shown for request types; its guard formula is an event handler.</summary>
    public partial class DetailPage : StoreComponent, IDetailPage
    {
        private EventHandler m_EventHandler = new EventHandler();
        protected override string TableName { get { return "DetailPage"; } }
        protected override string KeyField { get { return "DetailPageKey"; } }
        public int DetailPageKey { get; set; }
        public string ClassName { get; set; }
        public string ClassDescription { get; set; }
        public int DisplayOrder { get; set; }
        public int AccessIDViewKey { get; set; }
        public IEventHandler EventHandler { get { return m_EventHandler; } }

        public IAccessItem AccessIDView
        {
            get { var item = new AccessItem(); item.AccessId = AccessIDViewKey; if (AccessIDViewKey > 0) item.Load(); return item; }
            set { AccessIDViewKey = value == null ? 0 : value.AccessId; }
        }

        protected override void FromRow(DataRow row)
        {
            base.FromRow(row);
            m_EventHandler = new EventHandler();
            m_EventHandler.HandlerKey = row.Table.Columns.Contains("HandlerKey") ? Store.ToInt(row["HandlerKey"]) : 0;
            if (m_EventHandler.HandlerKey > 0) m_EventHandler.LoadByKey();
        }

        protected override void ToRow(DataRow row)
        {
            base.ToRow(row);
            if (!row.Table.Columns.Contains("HandlerKey")) row.Table.Columns.Add("HandlerKey");
            row["HandlerKey"] = m_EventHandler.HandlerKey.ToString();
        }

        public override Result Clear() { m_EventHandler = new EventHandler(); return base.Clear(); }
    }

    public partial interface IDetailPageCollection : IEnumerable
    {
        int Count { get; }
        Result Load();
        Result Load(DBOperativeCollection wheres);
    }

    public partial class DetailPageCollection : List<IDetailPage>, IDetailPageCollection
    {
        /// <summary>Loads every detail page, in display order.</summary>
        public Result Load()
        {
            Clear();
            foreach (DataRow row in Store.Rows("DetailPage").OrderBy(r => Store.ToInt(r["DisplayOrder"])))
            {
                var page = new DetailPage();
                page.DetailPageKey = Store.ToInt(row["DetailPageKey"]);
                page.LoadByKey();
                Add(page);
            }
            return Count == 0 ? Result.NoDataFound : Result.Success;
        }

        /// <summary>Loads the pages of the request type links (table RequestTypeDetailPage) that meet the conditions.</summary>
        public Result Load(DBOperativeCollection wheres)
        {
            Clear();
            foreach (DataRow link in wheres.Select("RequestTypeDetailPage"))
            {
                var page = new DetailPage();
                page.DetailPageKey = Store.ToInt(link["DetailPageKey"]);
                page.LoadByKey();
                Add(page);
            }
            return Count == 0 ? Result.NoDataFound : Result.Success;
        }
    }
}
