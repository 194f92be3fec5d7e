using System.ServiceModel;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.ClientTask.Tickle {
  // The remoting request service through which requests reach the ClientTaskTickleHost.
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
#pragma warning disable 618
  public class ClientTaskTickleHostRemotingRequestService : RemotingRequestService
#pragma warning restore 618
  {
    public ClientTaskTickleHostRemotingRequestService(string name, IRemotingRequestServiceLogic container)
      : base(name, container) {
    }
  }
}
