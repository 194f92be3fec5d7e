/*
 * A presentation attribute for an integer input that carries an allowed minimum and maximum
 * alongside the string and control guids passed to its base.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.UI.Attributes
{
	[Serializable]
	[Guid( "6ABA9F16-27BE-4189-B953-E2F37F720E2C" )]
	public class IntParamPresentationAttribute : InputParamPresentationAttribute
	{
		public int MinValue
		{
			get { return m_nMinValue; }
			set { m_nMinValue = value; }
		}


		public int MaxValue
		{
			get { return m_nMaxValue; }
			set { m_nMaxValue = value; }
		}


		/// <summary>
		/// The defaults span the whole int range, so the parameterless constructor leaves both
		/// limits at their widest values.
		/// </summary>
		protected int m_nMinValue = Int32.MinValue;
		protected int m_nMaxValue = Int32.MaxValue;

		public IntParamPresentationAttribute()
		{}

		public IntParamPresentationAttribute(Guid stringGuid, Guid controlGuid, int nMinValue, int nMaxValue)
			:base(stringGuid,controlGuid)
		{
			m_nMinValue = nMinValue;
			m_nMaxValue = nMaxValue;
		}
    }
}
