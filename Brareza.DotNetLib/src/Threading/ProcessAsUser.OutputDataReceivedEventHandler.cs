/*
 * Handler signature for output-data events, taking a sender and
 * ProcessAsUserOutputDataReceivedEventArgs.
 */
namespace Brareza.DotNetLib.Threading
{
    internal delegate void ProcessAsUserOutputDataReceivedEventHandler(object sender, ProcessAsUserOutputDataReceivedEventArgs e);


}
