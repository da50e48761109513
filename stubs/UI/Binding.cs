// Stand-in for the platform: data binding. A control whose Bind names a bound component's field
// ("ServiceRequest.RequestType.RequestType": the CompList ID, then properties) shows that field after
// each user action, and what the user typed goes into the field before the applet handles the next one.
// A value the applet sets on a bound control is kept, as the browser shows it, and posted with the next action.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Controls
{
    public partial class EditBox { public string Bind { get; set; } }
    public partial class CheckBox { public string Bind { get; set; } }
    public partial class DropDownBox { public string Bind { get; set; } }
    public partial class Label { public string Bind { get; set; } }
    public partial class HTMLComments { public string Bind { get; set; } }
}

namespace Welririx.UI.Web
{
    public static partial class AppletHost
    {
        private static void ForEachBound(VisualApplet applet, Action<IValueControl, object, PropertyInfo> action)
        {
            foreach (IValueControl control in AllControls(applet.Page).OfType<IValueControl>())
            {
                PropertyInfo bindProperty = control.GetType().GetProperty("Bind");
                string bind = bindProperty == null ? null : bindProperty.GetValue(control, null) as string;
                if (string.IsNullOrEmpty(bind)) continue;
                string[] path = bind.Split('.');
                object target = applet.CompList.GetByID(path[0]);
                for (int i = 1; i < path.Length - 1 && target != null; i++)
                {
                    PropertyInfo step = target.GetType().GetProperty(path[i]);
                    target = step == null ? null : step.GetValue(target, null);
                }
                PropertyInfo field = target == null || path.Length < 2 ? null : target.GetType().GetProperty(path[path.Length - 1]);
                if (field == null) continue;
                try { action(control, target, field); }
                catch (Exception) { }
            }
        }

        /// <summary>Puts what the user typed in bound controls into the fields they are bound to.</summary>
        internal static void PostBoundValues(VisualApplet applet)
        {
            ForEachBound(applet, (control, target, field) =>
            {
                if (field.CanWrite) field.SetValue(target, Store.ConvertTo(control.Value, field.PropertyType), null);
            });
        }

        private static readonly HashSet<IValueControl> s_SetByApplet = new HashSet<IValueControl>();

        /// <summary>A value the applet gives a control is what the browser shows; the next action posts it into the field.</summary>
        internal static void ValueSetByApplet(IValueControl control) { s_SetByApplet.Add(control); }

        /// <summary>Shows the bound fields in their controls, but for the controls the applet gave a value.</summary>
        internal static void FillBoundControls()
        {
            foreach (VisualApplet applet in s_Applets.Where(a => a.Page != null))
                ForEachBound(applet, (control, target, field) => { if (!s_SetByApplet.Contains(control)) control.Value = field.GetValue(target, null); });
            s_SetByApplet.Clear();
        }
    }
}
