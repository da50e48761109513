/*
 * Throws a WelririxException when a Result has failed, putting an optional message before the
 * result's description; successful results return without effect.
 */
using System;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
using Welririx.Core;

namespace Welririx.CRM.CallCentre
{
	public class WelririxErrorHandler
	{
		public static void CheckResult(Result res, string Message)
		{
			if (!res.IsSuccess)
			{
				string desc = null;
				// An empty message leaves the description as it is; a null message throws here.
				if (Message.Length > 0)
					desc = Message + "\r\n\r\n"+ res.Description;
				else
					desc = res.Description;
				
				Result result = new Result(
					res.Code, res.Severity, desc, res.Exception );

				result += res;
				
				throw new WelririxException(result);
			}
		}

		public static void CheckResult(Result res)
		{
			CheckResult(res, "");
		}
	}
}
