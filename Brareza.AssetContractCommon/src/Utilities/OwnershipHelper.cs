using System;
using System.Data;
using System.Security.Principal;

namespace Brareza.AssetContractCommon.Utilities
{
    public class OwnershipHelper
    {

        /// <summary>
        /// Determines if the percents of the ownership of an asset total to 100%
        /// </summary>
        /// <param name="dataTable">DataTable representing ownership</param>
        public static bool IsOwnershipPercentageComplete(DataTable dataTable)
        {
            // A table with no rows counts as complete and returns true.
            if (dataTable.Rows.Count != 0)
            {
                //Create percentage endpoints
                decimal lowerPercentEnd = new decimal(99.99);
                // Both bounds are exclusive, so the sum must lie strictly between 99.99 and
                // 100.01; for example 99.995 passes and 99.99 fails.
                decimal upperPercentEnd = new decimal(100.01);

                //Compute percentage value
                object sumValue = dataTable.Compute("sum([Ownership Percentage])", "[Ownership Percentage] is not null");
                if (sumValue == DBNull.Value)
                {
                    return false;
                }
                decimal percentComputed = System.Convert.ToDecimal(sumValue);
                
                //Determine if it is within range
                if (percentComputed <= lowerPercentEnd || percentComputed >= upperPercentEnd)
                {
                    //if not, there is an error
                    return false;
                }
            }
            return true;
        }
    }
}
