using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SBUtils
{
	public delegate void TNotifyEvent(object Sender);

	/// <summary>A set of small ordinal values, as the sets of the original code.</summary>
	[ComVisible(true)]
	public class TElSet
	{
		private readonly HashSet<int> FItems = new HashSet<int>();

		public TElSet()
		{
		}

		/// <summary>Values is an array of ordinals (short[], int[], object[] of enums or numbers).</summary>
		public TElSet(object Values)
		{
			if (Values is Array)
				foreach (object v in (Array)Values)
					FItems.Add(Convert.ToInt32(v));
		}

		public static explicit operator TElSet(object[] Values)
		{
			return new TElSet((object)Values);
		}

		public static bool op_In(object Value, TElSet Set)
		{
			return Set != null && Set.FItems.Contains(Convert.ToInt32(Value));
		}
	}

	[ComVisible(true)]
	public enum TSBLicenseType
	{
		ltXML
	}

	[ComVisible(true)]
	public class ESecureBlackboxError : Exception
	{
		public int ErrorCode;

		public ESecureBlackboxError(string Message) : base(Message)
		{
		}

		public ESecureBlackboxError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message)
		{
			ErrorCode = Code;
		}

		public ESecureBlackboxError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake)
			: base(InsertCodeToErrorMessage ? Message + " (error code 0x" + Code.ToString("X") + ")" : Message)
		{
			ErrorCode = Code;
		}
	}

	[ComVisible(true)]
	public class EElLicenseError : ESecureBlackboxError
	{
		public EElLicenseError(string Message) : base(Message)
		{
		}
	}

	/// <summary>Base of the library's components; Owner is kept for the callers that pass one.</summary>
	[ComVisible(true)]
	public class TSBComponentBase : Component
	{
		public TSBComponentBase()
		{
		}

		public TSBComponentBase(TSBComponentBase Owner) : this()
		{
		}
	}

	[ComVisible(true)]
	public class TSBControlBase : TSBComponentBase
	{
		public TSBControlBase()
		{
		}
	}

	[ComVisible(true)]
	public class TSBDisposableBase : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool Disposing)
		{
		}
	}

	public sealed partial class __Global
	{
		/// <summary>
		/// The licence types granted by the licence key. The first commit sets no key, so the set
		/// is empty and the gated calls refuse.
		/// </summary>
		public static TElSet GetLicense()
		{
			return new TElSet();
		}

		/// <summary>Version of the registered key; -1 while no key is registered.</summary>
		public static int GetVersion()
		{
			return -1;
		}

		public static string GetUserName()
		{
			return "";
		}

		public static string GetCompanyName()
		{
			return "";
		}
	}
}
