// Stand-in for the CRM module's business objects: the service request type, from the store.
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CRM
{
    public partial interface IServiceRequestType : IComponent
    {
        string RequestType { get; set; }
        int RequestTypeKey { get; set; }
        string RequestDescription { get; set; }
        Result LoadByID();
        Result LoadByKey();
    }

    public partial class ServiceRequestType : StoreComponent, IServiceRequestType
    {
        protected override string TableName { get { return "ServiceRequestType"; } }
        protected override string KeyField { get { return "RequestTypeKey"; } }
        public string RequestType { get; set; }
        public int RequestTypeKey { get; set; }
        public string RequestDescription { get; set; }

        /// <summary>Loads the type by its code (RequestType).</summary>
        public Result LoadByID() { return LoadWhere("RequestType", RequestType); }
    }
}
