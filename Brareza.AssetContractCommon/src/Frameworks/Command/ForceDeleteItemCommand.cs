/*
 * Wraps one item guid in an ICommand, so a forced deletion can be built now and run later through
 * Execute.
 */
using System;
using Brareza.Common;
using Brareza.AssetContractCommon.Utilities;

namespace Brareza.AssetContractCommon.Frameworks.Command
{
    public class ForceDeleteItemCommand : ICommand
    {
        #region private Member Variables
        /// <summary>
        /// Protected, so subclasses can read or replace the target before Execute.
        /// </summary>
        protected Guid m_guid;
        #endregion

        #region Consructors

        public ForceDeleteItemCommand(Guid guid)
        {
            m_guid = guid;
        }
        #endregion

        #region ICommand Members

        public void Execute()
        {
                ResourceModelHelpers.ForceDeleteItem(m_guid);
        }

        #endregion
    }

}
