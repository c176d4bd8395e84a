/*
 * A foreign key to the Annotation table whose RowUID is a live view of the wrapped range's
 * AnnoRowUID, so writing it changes that range. The table cannot be changed.
 */
using System;
using RALROZA.Common;

namespace RALROZA.Communication
{
	public class AnnotationRangeFKeyOne : IFKey
	{
		private IAnnotationRangeData FKeyData;

		public AnnotationRangeFKeyOne(IAnnotationRangeData fKeyData)
		{
			FKeyData = fKeyData;
		}

		public TableRef TableReference
		{
			get { return TableRef.Annotation; }
			set { throw new NotImplementedException("IFKey does not allow TableRef to be changed"); }
		}

		public string RowUID
		{
			get { return FKeyData.AnnoRowUID; }
			set { FKeyData.AnnoRowUID = value; }
		}
	}
}
