using System;
using System.Runtime.InteropServices;

using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.Common;

namespace Brareza.SoftwareManagement.Tasks
{
	/// <summary>
	/// Fixed COM identity for this class.
	/// </summary>
	[Guid("F41F46CF-9E5A-478e-A50A-A36F3024A520")]
	public class LongBaseServerTask : BaseServerTask  
	{
        #region Constructors

        /// <summary>
        /// Constructor for the LongBaseServerTask
        /// </summary>
        public LongBaseServerTask()
		{
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Int32.MaxValue minutes gives a time limit that is effectively unlimited, even though
        /// kill-after-max is switched on. The field is marked NonSerialized, so it is not stored
        /// with serialized state and must not be relied on after deserialization.
        /// </summary>
        [NonSerialized]
        private TaskKillProperties _killProperties = new TaskKillProperties
        {
            KillAfterMaxMinutes = true,
            MaxRunTimeInMinutes = Int32.MaxValue
        };

	    /// <summary>
	    /// Provides the properies of the server TaskKillProceesor for use in
	    /// determining what task is running in order to kill it.
	    /// </summary>
	    public override TaskKillProperties TaskKillProperties
	    {
	        get
	        { return _killProperties; }
	    }

	    #endregion Properties
    }
}
