/*
 * Configuration keyed by enum types. Includes tests a single value, and GetSetting<T> reads the
 * setting for a type.
 */
using System;

using Brareza.Common.Collections.Generic;

namespace Brareza.NS.ResourceManagement.Data
{
	public interface IEnumConfig
	{
		Set<Type> EnumTypes
		{
			get;
		}

		bool Includes( Enum enumSettingValue );

		T GetSetting<T>();
	}
}
