/*
 * Lists enrollment outcomes. Accept and Enqueue are single bits, 1 and 2, but Decline is 3, the
 * same value as those two combined. A bitwise test for Accept or Enqueue therefore also matches
 * Decline, so compare these values for equality.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Brareza.NS.AgentManagement.DataAccessLayer;
using Brareza.NS.ClientMessaging;
using Brareza.NS.Configuration;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Security.Cryptography;

namespace Brareza.NS.AgentManagement.Enrollment
{
	using NS.Configuration.Constructs;
	using NS.Utilities;
	using Settings;

	internal enum EnrollmentAction
	{
		Undefined = 0,
		Accept    = 1 << 0,
		Enqueue   = 1 << 1,
		Decline   = 3,
	}
}
