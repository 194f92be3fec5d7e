namespace Brareza.NS.Serialization
{
	using System;
	using System.Collections;

	/// <summary>
	/// The SerializationContext Class provides information
	/// that is needed in the process of serialization.
	/// </summary>
	public class SerializationContext
		: IDisposable
	{
		static private readonly SerializationContext Context = new SerializationContext();
		/// <summary>
		/// dummy dispose
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary> dummy full import check </summary>
		public static bool IsFullImport()
		{
		    return true;
		}

        public static SerializationContext GetContext()
        {
            return Context;
        }

		/// <summary> Dummy mode</summary>
		public SerializationMode Mode
		{
			get
			{
				return SerializationMode.Install;
			}
		}

		/// <summary>
		/// This property allows for persisting custom information during serialization.
		/// </summary>
		public Hashtable Parameters
		{
			get
			{
				return new Hashtable()
                           {
                               {"SqlObjectResetConnectionSettings", true}
                           };
			}
		}
	}
}
