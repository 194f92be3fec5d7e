using System;

namespace Brareza.DotNetLib
{
	/// <summary>
	/// A value under HKEY_LOCAL_MACHINE that is read again once the given interval has passed.
	/// </summary>
	internal class TimedRegistryValue<T>
	{
		private readonly TimeSpan _interval;
		private readonly string _keyName;
		private readonly string _valueName;
		private readonly T _defaultValue;
		private T _value;
		private DateTime _nextReadUtc = DateTime.MinValue;

		public TimedRegistryValue(TimeSpan interval, string keyName, string valueName, T defaultValue)
		{
			_interval = interval;
			_keyName = keyName;
			_valueName = valueName;
			_defaultValue = defaultValue;
		}

		public T Value
		{
			get
			{
				DateTime now = DateTime.UtcNow;
				if (now >= _nextReadUtc)
				{
					try
					{
						_value = RegistryHelper.ReadValue(_keyName, _valueName, _defaultValue);
					}
					catch (Exception)
					{
						_value = _defaultValue;
					}
					_nextReadUtc = now + _interval;
				}
				return _value;
			}
		}
	}
}
