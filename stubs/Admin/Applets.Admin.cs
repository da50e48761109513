// Stand-in for other modules' applets that the call centre opens: each is a plain modal window with no
// page; the user acts through its public methods (host "call"), and it closes with what its caller reads.
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.CRM
{
    /// <summary>Looks up a request type; closes with its code ({code}), or with nothing when cancelled.</summary>
    public partial class RequestTypeLookupApplet : ChildVisualApplet
    {
        public Result InitView(string code)
        {
            SaveStateValue("Code", code);
            foreach (DataRow row in Store.Rows("ServiceRequestType").Where(r => code == "" || r["RequestType"].ToString().StartsWith(code, System.StringComparison.OrdinalIgnoreCase)))
                AppletHost.Write("  " + row["RequestType"] + ": " + row["RequestDescription"]);
            return OpenModalWindow(null, 400, 300, "Request Type Lookup");
        }

        public Result Select(string code) { return CloseModalView(code); }

        public Result Cancel() { return CloseModalView(); }
    }
}

namespace Welririx.EventMaintenance
{
    using Welririx.Core;

    /// <summary>Edits a formula of an event: new ({owner, event, "component"}) or one of its handlers (…, "", handler key).</summary>
    public partial class CodeEventApplet : ChildVisualApplet
    {
        public Result InitView(string owner, string eventName, string mode) { return InitView(owner, eventName, mode, "", ""); }

        public Result InitView(string owner, string eventName, string mode, string moniker, string handler)
        {
            SaveStateValue("Owner", owner);
            SaveStateValue("Event", eventName);
            SaveStateValue("Handler", handler);
            return OpenModalWindow(null, 700, 500, handler == "" ? "New Formula" : "Edit Formula " + handler);
        }

        /// <summary>Saves the formula once its source compiles, then closes.</summary>
        public Result Save(string displayName, string sourceCode)
        {
            string owner = (string)GetStateValue("Owner"), handlerId = (string)GetStateValue("Handler");
            var welririxEvent = new WelririxEvent { ProductFamilyName = Moniker.GetFamilyName(owner), BusinessObjectName = Moniker.GetCompName(owner), Name = (string)GetStateValue("Event") };
            Result result = welririxEvent.Load();
            if (result.IsNoDataFound) return new Result(0, ResultSeverity.Error, "The event " + welririxEvent.Name + " of " + owner + " does not exist.");
            var handler = new EventHandler();
            int key;
            if (int.TryParse(handlerId, out key)) { handler.HandlerKey = key; result = handler.LoadByKey(); }
            if (!result.IsSuccess) return result;
            bool isNew = !handler.IsLoaded;
            handler.Event = welririxEvent;
            handler.HandlerDisplayName = displayName;
            handler.SourceCode = sourceCode;
            if (isNew)
            {
                handler.Active = true;
                handler.DllName = ServerApplication.AgencyName + "_" + Moniker.GetFamilyName(owner) + "." + Moniker.GetCompName(owner) + ".dll";
                handler.HandlerKey = Store.NextKey("EventHandler", "HandlerKey");
                handler.MethodName = welririxEvent.DefaultMethodPrefix + handler.HandlerKey;
            }
            System.Reflection.Assembly assembly;
            result = FormulaBuilder.Compile(new IEventHandler[] { handler }, null, out assembly);
            if (!result.IsSuccess) return result;
            result = isNew ? handler.Add() : handler.Update();
            if (!result.IsSuccess) return result;
            ServerApplication.ClearAgencyRuleHandlerCache();
            return CloseModalView(handler.HandlerKey);
        }

        public Result Cancel() { return CloseModalView(); }
    }
}

namespace Welririx.Core.AgencyUtils
{
    using Welririx.Core;

    /// <summary>Defines a new page class; closes with {class description (namespace), class name}.</summary>
    public partial class CreateDetailPageWizard : ChildVisualApplet
    {
        public Result InitView(string title, string ownerMoniker, string pageMoniker, string path)
        {
            return OpenModalWindow(null, 600, 400, title);
        }

        public Result Create(string classDescription, string className) { return CloseModalView(classDescription, className); }

        public Result Cancel() { return CloseModalView(); }
    }
}

namespace Welririx.Content.Editor
{
    using Welririx.Core;

    /// <summary>Edits a page class; closes with nothing.</summary>
    public partial class PageEditorApplet : ChildVisualApplet
    {
        public Result InitView(bool isNew, string className, string title, string classDescription)
        {
            return OpenModalWindow(null, 800, 600, title + ": " + classDescription);
        }

        public Result Close() { return CloseModalView(); }
    }
}
