using System;

namespace Brareza.NS.ContextManagement
{
	/// <remarks>
	/// ActionCallback signature doesn't follow guidelines because moving to BCL Action goes quite far
	/// this enables passing "action": general method which carries it self over contexts
	/// </remarks>
	public delegate void ActionCallback();
}
