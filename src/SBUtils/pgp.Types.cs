using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>Progress report; the handler sets Cancel to stop the operation.</summary>
	[ComVisible(true)]
	public delegate void TSBProgressEvent(object Sender, long Total, long Current, ref bool Cancel);

	/// <summary>A list that owns its items: Clear and Dispose dispose the disposable ones.</summary>
	[ComVisible(true)]
	public class TSBDisposableObjectList : IDisposable
	{
		private readonly ArrayList FItems = new ArrayList();

		public int Count
		{
			get { return FItems.Count; }
		}

		public object this[int Index]
		{
			get { return FItems[Index]; }
		}

		public int Add(object Item)
		{
			return FItems.Add(Item);
		}

		public void Clear()
		{
			foreach (object Item in FItems)
			{
				IDisposable D = Item as IDisposable;
				if (D != null)
					D.Dispose();
			}
			FItems.Clear();
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
