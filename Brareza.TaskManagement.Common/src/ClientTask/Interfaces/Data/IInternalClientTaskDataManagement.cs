using System;

namespace Brareza.TaskManagement.Common.ClientTask.Interfaces.Data
{
	public interface IInternalClientTaskDataManagement : IDisposable
	{
	}
}
