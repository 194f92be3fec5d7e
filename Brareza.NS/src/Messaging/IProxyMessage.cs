namespace Brareza.NS.Messaging
{
	/// <summary>
	/// IProxyMessage marks a message as being produced by the remote proxy
	/// </summary>
	internal interface IProxyMessage : IRaisableMessage
	{
        /// <summary>
        /// Separates messages produced by the remote proxy from locally created ones.
        /// </summary>
        bool IsProxy { get;}
    }

	/// <summary>
	/// IRaisableMessage ensures a message can be raised.
	/// </summary>
	internal interface IRaisableMessage
	{
		/// <summary>
		/// Implementations decide how and where the message is raised.
		/// </summary>
		void Raise();
	}
}
