/*
 * Shares OperationProgress values keyed by T through the base shared-dictionary manager, passing
 * mode, name and retry seconds through unchanged.
 */
using Brareza.GroupCommunications;
using Brareza.GroupCommunications.Constructs;


namespace Brareza.NS.StatusMessage
{
    public class InterpocessOperationStatusManager<T> : AsyncSharedDictionaryManager<T, OperationProgress>
    {

        public InterpocessOperationStatusManager( SharedCollectionMode mode, string name, int retrySeconds) : base(mode, name, retrySeconds)
        {
        }

        /// <summary>
        /// The mode argument is not used, so every mode gets the same NS channel.
        /// </summary>
        protected override ITransport CreateTransport(SharedCollectionMode mode)
        {
            var ret = Server.GetNSChannel();
            return ret;
        }
   }


}
