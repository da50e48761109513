namespace Welririx.CRM.CallCentre
{
	using System;
	using Welririx.Core;

	/// <summary>
	/// An exception class that houses a Welririx.Core.Result object
	/// </summary>
	public class WelririxException : System.ApplicationException
	{
		private Result m_Res;

		/// <summary>
		/// The result object for this exception
		/// </summary>
		public Result Res
		{
			get { return m_Res; } set { m_Res = value; }
		}

		/// <summary>
		/// Overrides the message of the result property
		/// </summary>
		public override string Message
		{
			get { return m_Res.Description; }
		}

		/// <summary>
		/// Constructor for Welririx Exceptions
		/// </summary>
		/// <param name="res">Result object associated with Exception</param>
		public WelririxException(Result res)
		{
			m_Res = res;
		}
	}
}
