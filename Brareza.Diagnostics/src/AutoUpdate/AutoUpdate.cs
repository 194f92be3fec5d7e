/*
 * Declares a callback signature that reports update progress as bytes retrieved so far out of a
 * total byte count.
 */
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Web.Services.Protocols;


namespace Brareza.Diagnostics.AutoUpdate
{
	public delegate void UpdateProgressCallback(long bytesRetrieved, long bytesTotal);
}
